/*
 * Checks a fixed web source for a newer launcher build. It raises ReadyToLaunch when the app isn't
 * installed through Velopack, when no update is found or when any step throws. Otherwise it
 * downloads the update with progress and restarts into it.
 */
using System;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using Velopack;
using Velopack.Sources;

namespace Cynerel.Launcher.ViewModels;

public partial class UpdateCheckViewModel : ViewModelBase
{
    public event Action? ReadyToLaunch;

    [ObservableProperty]
    private string _statusText = "Checking for updates...";

    [ObservableProperty]
    private double _progress;

    [ObservableProperty]
    private bool _isIndeterminate = true;

    public async Task RunAsync()
    {
        try
        {
            var source = new SimpleWebSource("https://cdn.game-updates.example/launcher-releases");
            var manager = new UpdateManager(source);

            if (!manager.IsInstalled)
            {
                ReadyToLaunch?.Invoke();
                return;
            }

            var newVersion = await manager.CheckForUpdatesAsync();
            if (newVersion is null)
            {
                ReadyToLaunch?.Invoke();
                return;
            }

            StatusText = "Downloading update...";
            IsIndeterminate = false;
            // The callback writes each reported value into Progress, which now drives a
            // determinate bar.
            await manager.DownloadUpdatesAsync(newVersion, p => Progress = p);
            StatusText = "Restarting...";
            // This call ends the process to apply the update, so ReadyToLaunch is not raised on
            // this path.
            manager.ApplyUpdatesAndRestart(newVersion.TargetFullRelease);
        }
        catch
        {
            // Any failure falls back to launching the current version instead of leaving the
            // launcher stuck.
            ReadyToLaunch?.Invoke();
        }
    }
}
