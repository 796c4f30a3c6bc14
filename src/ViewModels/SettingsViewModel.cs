/*
 * Holds the launcher settings as observable properties, loads them once through the settings
 * service in the constructor and saves them all back whenever any one of them changes. Each
 * generated change hook calls Persist, which stays inert until the constructor has finished
 * copying the loaded values.
 */
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Cynerel.Launcher.Core.Models;
using Cynerel.Launcher.Core.Services;

namespace Cynerel.Launcher.ViewModels;

public partial class SettingsViewModel : ViewModelBase
{
    private readonly ISettingsService _settingsService;
    private readonly bool _isLoaded;

    [ObservableProperty]
    private string _gameInstallPath = string.Empty;

    [ObservableProperty]
    private bool _enableHdTextures;

    [ObservableProperty]
    private bool _enableHdModels;

    /// <summary>
    /// Builds a new set from the two HD flags on each read, so turning on textures but not models
    /// gives only "hd-textures".
    /// </summary>
    public IReadOnlySet<string> EnabledOptionalGroups
    {
        get
        {
            var groups = new HashSet<string>();
            if (EnableHdTextures) groups.Add("hd-textures");
            if (EnableHdModels) groups.Add("hd-models");
            return groups;
        }
    }

    public SettingsViewModel(ISettingsService settingsService)
    {
        _settingsService = settingsService;
        var settings = _settingsService.Load();
        GameInstallPath = settings.GameInstallPath;
        EnableHdTextures = settings.EnableHdTextures;
        EnableHdModels = settings.EnableHdModels;
        _isLoaded = true;
    }

    private void Persist()
    {
        // The loads in the constructor fire these hooks, and without this guard the first one
        // would save an AppSettings whose other fields are not yet loaded.
        if (!_isLoaded) return;
        _settingsService.Save(new AppSettings
        {
            GameInstallPath = GameInstallPath,
            EnableHdTextures = EnableHdTextures,
            EnableHdModels = EnableHdModels,
        });
    }

    partial void OnGameInstallPathChanged(string value) => Persist();
    partial void OnEnableHdTexturesChanged(bool value) => Persist();
    partial void OnEnableHdModelsChanged(bool value) => Persist();
}
