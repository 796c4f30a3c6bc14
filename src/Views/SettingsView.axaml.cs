/*
 * Lets the user pick a game install folder with the platform folder picker and stores its local
 * path in the bound SettingsViewModel.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using Cynerel.Launcher.ViewModels;
using System.Linq;

namespace Cynerel.Launcher.Views;

public partial class SettingsView : UserControl
{
    public SettingsView() => InitializeComponent();

    async void OnBrowseClicked(object? sender, RoutedEventArgs e)
    {
        TopLevel? top = TopLevel.GetTopLevel(this);
        if (top is null) return;

        IStorageFolder? folder = (await top.StorageProvider.OpenFolderPickerAsync(new FolderPickerOpenOptions
        {
            Title = "Select your WoW install folder",
            AllowMultiple = false,
        })).FirstOrDefault();

        // A cancelled picker gives a null folder, and TryGetLocalPath may also return null; in
        // either case the setting is left unchanged.
        string? path = folder?.TryGetLocalPath();
        if (path is not null && DataContext is SettingsViewModel vm)
            vm.GameInstallPath = path;
    }
}
