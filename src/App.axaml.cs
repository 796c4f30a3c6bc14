using System.Net.Http;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using Cynerel.Launcher.Core.Services;
using Cynerel.Launcher.Services;
using Cynerel.Launcher.ViewModels;
using Cynerel.Launcher.Views;

namespace Cynerel.Launcher;

public partial class App : Application
{
    public override void Initialize() => AvaloniaXamlLoader.Load(this);

    public override void OnFrameworkInitializationCompleted()
    {
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            var check = new UpdateCheckViewModel();
            var splash = new UpdateCheckWindow { DataContext = check };
            check.ReadyToLaunch += () => Dispatcher.UIThread.Post(() => ShowMainWindow(desktop, splash));
            splash.Opened += async (_, _) => await check.RunAsync();
            desktop.MainWindow = splash;
        }

        base.OnFrameworkInitializationCompleted();
    }

    private static void ShowMainWindow(IClassicDesktopStyleApplicationLifetime desktop, UpdateCheckWindow splash)
    {
        var http = new HttpClient();
        var settings = new SettingsViewModel(new SettingsService());
        var folderPicker = new FolderPickerService();
        var manifestService = new ManifestService(http);
        var addonsStore = new InstalledAddonsStore();
        var main = new MainWindow();
        main.UpdateTab.DataContext = new UpdateViewModel(new UpdateOrchestrator(manifestService, http), manifestService, settings, folderPicker);
        main.AddonsTab.DataContext = new AddonsViewModel(new AddonManifestService(http), addonsStore, new AddonInstaller(http, addonsStore), settings);
        main.SettingsTab.DataContext = settings;
        folderPicker.Owner = main;
        desktop.MainWindow = main;
        main.Show();
        splash.Close();
    }
}
