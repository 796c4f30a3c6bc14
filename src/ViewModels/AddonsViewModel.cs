/*
 * Fetches the addon manifest, pairs each entry with its installed record by case-insensitive name,
 * and keeps every item in one master list that feeds two observable lists split by install state.
 * A change to the game install path, or an install or delete reported by any item through the
 * refresh callback, re-reads the installed store and rebuilds both lists. Loading starts without
 * awaiting from the constructor and can be repeated through the load command.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.IO;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Cynerel.Launcher.Core.Services;

namespace Cynerel.Launcher.ViewModels;

public partial class AddonsViewModel : ViewModelBase
{
    private readonly IAddonManifestService _addonManifestService;
    private readonly IInstalledAddonsStore _installedAddonsStore;
    private readonly IAddonInstaller _installer;
    private readonly SettingsViewModel _settings;
    /// <summary>
    /// Master list in manifest order; the two public collections are always rebuilt from it and
    /// never edited on their own.
    /// </summary>
    private readonly List<AddonItemViewModel> _allAddons = new();

    [ObservableProperty] private bool _isBusy;
    [ObservableProperty] private string _statusText = "Loading addons...";
    [ObservableProperty] private bool _hasInstalledAddons;
    [ObservableProperty] private bool _hasAvailableAddons;

    public ObservableCollection<AddonItemViewModel> InstalledAddons { get; } = new();
    public ObservableCollection<AddonItemViewModel> AvailableAddons { get; } = new();

    public AddonsViewModel(IAddonManifestService addonManifestService, IInstalledAddonsStore installedAddonsStore, IAddonInstaller installer, SettingsViewModel settings)
    {
        _addonManifestService = addonManifestService;
        _installedAddonsStore = installedAddonsStore;
        _installer = installer;
        _settings = settings;
        _settings.PropertyChanged += (_, e) =>
        {
            // Only a path change triggers a refresh; other settings changes are ignored.
            if (e.PropertyName == nameof(SettingsViewModel.GameInstallPath)) RefreshInstalledState();
        };
        // The task is discarded, but LoadAsync catches its own exceptions and reports them in
        // StatusText.
        _ = LoadAsync();
    }

    [RelayCommand]
    private async Task LoadAsync()
    {
        IsBusy = true;
        StatusText = "Loading addons...";
        try
        {
            var manifest = await _addonManifestService.FetchAsync("https://addons.example/addons.json");
            // With no path set, an empty record set is used, so every addon shows as available.
            var installed = string.IsNullOrWhiteSpace(_settings.GameInstallPath)
                ? new Cynerel.Launcher.Core.Models.InstalledAddons()
                : _installedAddonsStore.Load(_settings.GameInstallPath);

            // Cleared first so a repeated load replaces the items instead of adding duplicates.
            _allAddons.Clear();
            foreach (var addon in manifest.Addons)
            {
                // If the store holds several records with the same name, the first one wins.
                var installedRecord = installed.Addons.FirstOrDefault(a => string.Equals(a.Name, addon.Name, StringComparison.OrdinalIgnoreCase));
                _allAddons.Add(new AddonItemViewModel(addon, installedRecord, _installer, _settings, RefreshInstalledState));
            }

            Resplit();
            StatusText = _allAddons.Count == 0 ? "No addons available yet." : string.Empty;
        }
        catch (Exception ex)
        {
            StatusText = $"Couldn't load addons: {ex.Message}";
        }
        finally
        {
            IsBusy = false;
        }
    }

    [RelayCommand]
    private void OpenAddOnsFolder()
    {
        if (string.IsNullOrWhiteSpace(_settings.GameInstallPath))
        {
            StatusText = "Install the game first from the Play/Update tab.";
            return;
        }

        try
        {
            var folder = Path.Combine(_settings.GameInstallPath, "Interface", "AddOns");
            // Creating the folder first gives the shell an existing path to open; it does nothing
            // if the folder already exists.
            Directory.CreateDirectory(folder);
            // UseShellExecute is needed for a folder path to open in the system file browser
            // instead of being run as a program.
            Process.Start(new ProcessStartInfo(folder) { UseShellExecute = true });
        }
        catch (Exception ex)
        {
            StatusText = $"Couldn't open the AddOns folder: {ex.Message}";
        }
    }

    private void RefreshInstalledState()
    {
        if (string.IsNullOrWhiteSpace(_settings.GameInstallPath))
        {
            // Without a path, every item is reset to not installed.
            foreach (var item in _allAddons) item.ApplyInstalledState(null);
            Resplit();
            return;
        }

        // Reads the store again on each refresh, so changes written by the installer are picked
        // up.
        var installed = _installedAddonsStore.Load(_settings.GameInstallPath);
        foreach (var item in _allAddons)
        {
            var record = installed.Addons.FirstOrDefault(a => string.Equals(a.Name, item.Name, StringComparison.OrdinalIgnoreCase));
            item.ApplyInstalledState(record);
        }

        Resplit();
    }

    private void Resplit()
    {
        // Both lists are emptied and refilled in master order, so an item that changes state moves
        // lists but keeps its relative position.
        InstalledAddons.Clear();
        AvailableAddons.Clear();
        foreach (var item in _allAddons)
        {
            (item.IsInstalled ? InstalledAddons : AvailableAddons).Add(item);
        }
        // These flags change only here, after every change to the lists.
        HasInstalledAddons = InstalledAddons.Count > 0;
        HasAvailableAddons = AvailableAddons.Count > 0;
    }
}
