/*
 * Wraps one manifest addon for display, working out its install and update state from an optional
 * installed record and running install or delete through the injected installer. Both commands
 * need the game install path from the shared settings. On success they call the owner's callback,
 * which re-reads installed state and calls ApplyInstalledState again. Failures are shown in
 * StatusText instead of being thrown.
 */
using System;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Cynerel.Launcher.Core.Models;
using Cynerel.Launcher.Core.Services;

namespace Cynerel.Launcher.ViewModels;

public partial class AddonItemViewModel : ViewModelBase
{
    private readonly AddonDefinition _definition;
    private readonly IAddonInstaller _installer;
    private readonly SettingsViewModel _settings;
    private readonly Action _onChanged;

    [ObservableProperty] private bool _isInstalled;
    [ObservableProperty] private bool _isUpdateAvailable;
    [ObservableProperty] private bool _isPrimaryActionVisible = true;
    [ObservableProperty] private string _primaryActionLabel = "Install";
    [ObservableProperty] private string _stateText = "Available";
    [ObservableProperty] private bool _isBusy;
    [ObservableProperty] private double _progress;
    [ObservableProperty] private string _statusText = string.Empty;

    public string Name => _definition.Name;
    public string Version => _definition.Version;
    public string Category => _definition.Category;
    public string Description => _definition.Description;
    public string SizeText => FormatUtils.FormatBytes(_definition.Size);

    public AddonItemViewModel(AddonDefinition definition, InstalledAddonRecord? installedRecord, IAddonInstaller installer, SettingsViewModel settings, Action onChanged)
    {
        _definition = definition;
        _installer = installer;
        _settings = settings;
        _onChanged = onChanged;
        ApplyInstalledState(installedRecord);
    }

    public void ApplyInstalledState(InstalledAddonRecord? record)
    {
        IsInstalled = record != null;
        // An update is flagged only when a record exists and its hash differs from the manifest
        // hash, ignoring case, so "ABC" and "abc" count as equal; Version is never compared.
        IsUpdateAvailable = record != null && !string.Equals(record.Sha256, _definition.Sha256, StringComparison.OrdinalIgnoreCase);
        // The button is hidden only for an installed addon whose hash matches.
        IsPrimaryActionVisible = !IsInstalled || IsUpdateAvailable;
        PrimaryActionLabel = IsUpdateAvailable ? "Update" : "Install";
        StateText = IsUpdateAvailable ? "Update available" : IsInstalled ? "Installed" : "Available";
    }

    [RelayCommand]
    private async Task InstallAsync()
    {
        if (string.IsNullOrWhiteSpace(_settings.GameInstallPath))
        {
            StatusText = "Install the game first from the Play/Update tab.";
            return;
        }

        IsBusy = true;
        Progress = 0;
        StatusText = "Downloading...";

        // Turns byte counts into a 0–100 percentage: 512 of 2048 bytes gives 25.0. An unknown
        // total of 0 leaves the bar at 0 instead of dividing by zero.
        var progress = new Progress<DownloadProgressInfo>(p =>
        {
            Progress = p.TotalBytes > 0 ? (double)p.BytesReceived / p.TotalBytes * 100.0 : 0;
        });

        try
        {
            await _installer.InstallAsync(_settings.GameInstallPath, _definition, progress);
            StatusText = string.Empty;
            // This item's flags are not changed here; the callback reloads the installed store and
            // reapplies state, which may also move the item between lists.
            _onChanged();
        }
        catch (Exception ex)
        {
            StatusText = $"Install failed: {ex.Message}";
        }
        finally
        {
            // Runs on failure too, so the item never stays busy after an exception.
            IsBusy = false;
        }
    }

    [RelayCommand]
    private void Delete()
    {
        if (string.IsNullOrWhiteSpace(_settings.GameInstallPath))
        {
            StatusText = "Game install path is not set.";
            return;
        }

        try
        {
            // Removal is keyed by name only, not by hash or version.
            _installer.Uninstall(_settings.GameInstallPath, _definition.Name);
            StatusText = string.Empty;
            _onChanged();
        }
        catch (Exception ex)
        {
            StatusText = $"Couldn't remove: {ex.Message}";
        }
    }
}
