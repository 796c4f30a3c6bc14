/*
 * Drives the launcher's single Install/Update/Play button. RefreshAsync asks the orchestrator to
 * compare the install folder with the remote manifest, then caches the resulting state, pending
 * files and manifest in private fields. PrimaryActionAsync reads those cached fields to launch,
 * pick a folder, retry the check or download through ApplyAsync, and it rechecks after each
 * download attempt. Changes to the install path or the HD pack settings start a fresh check.
 * Optional pack availability is copied into bindable flags and labels.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Cynerel.Launcher.Core.Models;
using Cynerel.Launcher.Core.Services;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Cynerel.Launcher.Services;

namespace Cynerel.Launcher.ViewModels;

public partial class UpdateViewModel : ViewModelBase
{
    private readonly IUpdateOrchestrator _orchestrator;
    private readonly IManifestService _manifestService;
    private readonly SettingsViewModel _settings;
    private readonly IFolderPickerService _folderPicker;

    private ClientUpdateState _state;
    /// <summary>
    /// True only after a check finished without throwing. PrimaryActionAsync treats false as "run
    /// the check again" and does not act on a stale _state.
    /// </summary>
    private bool _hasValidState;
    /// <summary>
    /// These come from the same successful check as _state and are passed as they are to
    /// ApplyAsync, so all three must stay in step.
    /// </summary>
    private IReadOnlyList<ManifestFileEntry> _pendingFiles = [];
    private ClientManifest _manifest = new();

    /// <summary>
    /// Each [ObservableProperty] field generates a bindable property (StatusText, Progress, …) that
    /// raises change notification. Set the generated property, not the field, or the view won't
    /// update.
    /// </summary>
    [ObservableProperty] private string _statusText = "Checking for updates...";
    [ObservableProperty] private double _progress;
    [ObservableProperty] private bool _isBusy;
    [ObservableProperty] private string _primaryActionLabel = "Install";
    [ObservableProperty] private string _primaryActionIcon = "M2 12H4V17H20V12H22V17C22 18.11 21.11 19 20 19H4C2.9 19 2 18.11 2 17V12M12 15L17.55 9.54L16.13 8.13L13 11.25V2H11V11.25L7.88 8.13L6.46 9.55L12 15Z";
    [ObservableProperty] private bool _isPrimaryActionEnabled = true;
    [ObservableProperty] private string _currentFileName = string.Empty;
    [ObservableProperty] private string _currentFileSizeText = string.Empty;
    [ObservableProperty] private string _fileCountText = string.Empty;
    [ObservableProperty] private bool _hasOptionalPacks;
    [ObservableProperty] private bool _hasHdTexturesPack;
    [ObservableProperty] private bool _hasHdModelsPack;
    [ObservableProperty] private string _hdTexturesLabel = string.Empty;
    [ObservableProperty] private string _hdModelsLabel = string.Empty;

    public SettingsViewModel Settings => _settings;

    public UpdateViewModel(IUpdateOrchestrator orchestrator, IManifestService manifestService, SettingsViewModel settings, IFolderPickerService folderPicker)
    {
        _orchestrator = orchestrator;
        _manifestService = manifestService;
        _settings = settings;
        _folderPicker = folderPicker;

        // Any of these three settings changes which files are needed, so the check runs again. The
        // task is discarded, so errors show up only through RefreshAsync's own status handling.
        _settings.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName is nameof(SettingsViewModel.GameInstallPath)
                or nameof(SettingsViewModel.EnableHdTextures)
                or nameof(SettingsViewModel.EnableHdModels))
            {
                _ = RefreshAsync();
            }
        };

        // Constructors can't await, so the first check starts in the background. The default
        // "Checking" text stays until it finishes.
        _ = RefreshAsync();
    }

    [RelayCommand]
    private async Task RefreshAsync()
    {
        // With no folder there is nothing to compare, so the state is set to NoClientInstalled and
        // _hasValidState is left unchanged. The manifest is fetched only to show optional pack
        // sizes.
        if (string.IsNullOrWhiteSpace(_settings.GameInstallPath))
        {
            _state = ClientUpdateState.NoClientInstalled;
            _pendingFiles = [];
            PrimaryActionLabel = "Install";
            PrimaryActionIcon = "M2 12H4V17H20V12H22V17C22 18.11 21.11 19 20 19H4C2.9 19 2 18.11 2 17V12M12 15L17.55 9.54L16.13 8.13L13 11.25V2H11V11.25L7.88 8.13L6.46 9.55L12 15Z";
            StatusText = "Click Install to choose a folder and download the client.";
            IsPrimaryActionEnabled = true;

            // If the fetch fails, the error is ignored: the button stays on Install and the pack
            // info keeps its previous values.
            try
            {
                const string manifestUrl = "https://cdn.client-host.example/client/client-manifest.json";
                var manifest = await _manifestService.FetchAsync(manifestUrl);
                ApplyOptionalPackInfo(OptionalPackInfoBuilder.Build(manifest, _settings.EnabledOptionalGroups));
            }
            catch
            {
            }
            return;
        }

        // The button stays disabled while the check rewrites the cached fields. The finally block
        // re-enables it even after an error.
        IsBusy = true;
        IsPrimaryActionEnabled = false;
        StatusText = "Checking for updates...";

        try
        {
            const string manifestUrl = "https://cdn.client-host.example/client/client-manifest.json";
            var result = await _orchestrator.CheckAsync(manifestUrl, _settings.GameInstallPath, _settings.EnabledOptionalGroups);

            _state = result.State;
            _pendingFiles = result.PendingFiles;
            _manifest = result.Manifest;
            _hasValidState = true;
            ApplyOptionalPackInfo(result.OptionalPacks);

            (string Label, string Icon, string Message) ui = _state switch
            {
                ClientUpdateState.NoClientInstalled => ("Install", "M2 12H4V17H20V12H22V17C22 18.11 21.11 19 20 19H4C2.9 19 2 18.11 2 17V12M12 15L17.55 9.54L16.13 8.13L13 11.25V2H11V11.25L7.88 8.13L6.46 9.55L12 15Z", $"Client not found. Ready to install ({_pendingFiles.Count} files)."),
                ClientUpdateState.UpdateAvailable => ("Update", "M21,10.12H14.22L16.96,7.3C14.23,4.6 9.81,4.5 7.08,7.2C4.35,9.91 4.35,14.28 7.08,17C9.81,19.7 14.23,19.7 16.96,17C18.32,15.65 19,14.08 19,12.1H21C21,14.08 20.12,16.65 18.36,18.39C14.85,21.87 9.15,21.87 5.64,18.39C2.14,14.92 2.11,9.28 5.62,5.81C9.13,2.34 14.76,2.34 18.27,5.81L21,3V10.12M12.5,8V12.25L16,14.33L15.28,15.54L11,13V8H12.5Z", $"Update available ({_pendingFiles.Count} files)."),
                ClientUpdateState.UpToDate => ("Play", "M8,5.14V19.14L19,12.14L8,5.14Z", "Up to date."),
                _ => ("Install", "M2 12H4V17H20V12H22V17C22 18.11 21.11 19 20 19H4C2.9 19 2 18.11 2 17V12M12 15L17.55 9.54L16.13 8.13L13 11.25V2H11V11.25L7.88 8.13L6.46 9.55L12 15Z", "Unknown state.")
            };
            // The default arm gives any other enum value a generic Install label with an "Unknown
            // state." message.
            PrimaryActionLabel = ui.Label;
            PrimaryActionIcon = ui.Icon;
            StatusText = ui.Message;
        }
        catch (Exception ex)
        {
            // Marking the state invalid makes the next press run the check again instead of
            // downloading with stale pending files.
            _hasValidState = false;
            PrimaryActionLabel = "Retry";
            PrimaryActionIcon = "M21,10.12H14.22L16.96,7.3C14.23,4.6 9.81,4.5 7.08,7.2C4.35,9.91 4.35,14.28 7.08,17C9.81,19.7 14.23,19.7 16.96,17C18.32,15.65 19,14.08 19,12.1H21C21,14.08 20.12,16.65 18.36,18.39C14.85,21.87 9.15,21.87 5.64,18.39C2.14,14.92 2.11,9.28 5.62,5.81C9.13,2.34 14.76,2.34 18.27,5.81L21,3V10.12M12.5,8V12.25L16,14.33L15.28,15.54L11,13V8H12.5Z";
            StatusText = "Couldn't check for updates: " + ex.Message;
        }
        finally
        {
            IsBusy = false;
            IsPrimaryActionEnabled = true;
        }
    }

    [RelayCommand]
    private async Task PrimaryActionAsync()
    {
        // Only a confirmed up-to-date check launches the game. After a failed check, _state may
        // still hold UpToDate from earlier, and the _hasValidState test blocks that.
        if (_hasValidState && _state == ClientUpdateState.UpToDate)
        {
            LaunchGame();
            return;
        }

        if (string.IsNullOrWhiteSpace(_settings.GameInstallPath))
        {
            var selected = await _folderPicker.PickFolderAsync("Choose where to install Project Cynerel");
            // A cancelled picker leaves the settings untouched.
            if (string.IsNullOrWhiteSpace(selected))
            {
                return;
            }
            _settings.GameInstallPath = selected;
            // Checks the newly chosen folder, then falls through so its results drive the download
            // below.
            await RefreshAsync();
        }
        // After a failed check the button reads Retry, which checks again.
        else if (!_hasValidState)
        {
            await RefreshAsync();
            return;
        }

        // Guards the fall-through from the picker branch. If that check failed or found the folder
        // already current, nothing is downloaded, and the next press shows Retry or Play.
        if (!_hasValidState || _state == ClientUpdateState.UpToDate)
        {
            return;
        }

        IsBusy = true;
        IsPrimaryActionEnabled = false;

        // Progress<T> posts callbacks to the context captured here, so these property writes run
        // on the UI thread. Example: TotalBytes 0 leaves the size text empty, and FilesCompleted 3
        // with FileCount 10 gives "File 3 of 10 complete".
        var progress = new Progress<OverallProgressInfo>(p =>
        {
            Progress = p.OverallPercent;
            CurrentFileName = p.ActiveFileNames.Count > 0 ? "Downloading client files..." : "Finishing up...";
            CurrentFileSizeText = p.TotalBytes > 0
                ? $"{FormatUtils.FormatBytes(p.BytesReceived)} / {FormatUtils.FormatBytes(p.TotalBytes)}"
                : string.Empty;
            FileCountText = $"File {p.FilesCompleted} of {p.FileCount} complete";
            StatusText = p.ActiveFileNames.Count > 0 ? "Downloading..." : "Finishing up...";
        });

        try
        {
            await _orchestrator.ApplyAsync(_settings.GameInstallPath, _manifest, _pendingFiles, _settings.EnabledOptionalGroups, progress);
            StatusText = "Download complete.";
        }
        catch (Exception ex)
        {
            // The error is shown in the status text. The finally block then checks again, so the
            // button matches whatever was actually applied.
            StatusText = "Update failed: " + ex.Message;
        }
        finally
        {
            // IsPrimaryActionEnabled is still false at this point. The awaited RefreshAsync sets
            // it back to true on either of its paths.
            IsBusy = false;
            CurrentFileName = string.Empty;
            CurrentFileSizeText = string.Empty;
            FileCountText = string.Empty;
            await RefreshAsync();
        }
    }

    /// <summary>
    /// Looks up only the two known group keys and ignores any other groups. If a key appears twice,
    /// the first match wins. Example: a list holding only hd-models sets HasOptionalPacks and
    /// HasHdModelsPack true, HasHdTexturesPack false and HdTexturesLabel empty. An empty list
    /// clears everything.
    /// </summary>
    private void ApplyOptionalPackInfo(IReadOnlyList<OptionalPackInfo> packs)
    {
        var texPack = packs.FirstOrDefault(p => p.Group == "hd-textures");
        var modelsPack = packs.FirstOrDefault(p => p.Group == "hd-models");
        HasOptionalPacks = texPack is not null || modelsPack is not null;
        HasHdTexturesPack = texPack is not null;
        HasHdModelsPack = modelsPack is not null;
        HdTexturesLabel = texPack is not null ? $"{texPack.Label} (+{FormatUtils.FormatBytes(texPack.TotalSize)})" : string.Empty;
        HdModelsLabel = modelsPack is not null ? $"{modelsPack.Label} (+{FormatUtils.FormatBytes(modelsPack.TotalSize)})" : string.Empty;
    }

    private void LaunchGame()
    {
        try
        {
            // The executable is expected directly in the install folder, not in a subfolder.
            var exePath = Path.Combine(_settings.GameInstallPath, "Wow.exe");
            if (!File.Exists(exePath))
            {
                StatusText = "Wow.exe not found in the install folder.";
                return;
            }
            // WorkingDirectory is the install folder, so relative files resolve from there. The
            // process starts separately and the launcher doesn't wait for it.
            Process.Start(new ProcessStartInfo(exePath)
            {
                WorkingDirectory = _settings.GameInstallPath,
                UseShellExecute = true
            });
        }
        catch (Exception ex)
        {
            StatusText = "Couldn't launch the game: " + ex.Message;
        }
    }
}
