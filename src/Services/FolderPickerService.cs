/*
 * Opens a single-folder picker through the storage provider of Owner's top-level window and
 * returns the chosen local path, or null when there is no owner or provider.
 */
namespace Cynerel.Launcher.Services;

using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Platform.Storage;
using Cynerel.Launcher.ViewModels;

public class FolderPickerService : IFolderPickerService
{
    public Window? Owner { get; set; }

    public async Task<string?> PickFolderAsync(string title)
    {
        var storageProvider = Owner is not null
            ? TopLevel.GetTopLevel(Owner)?.StorageProvider
            : null;

        if (storageProvider is null) return null;

        var folders = await storageProvider.OpenFolderPickerAsync(new()
        {
            Title = title,
            AllowMultiple = false,
        });

        // Null also results from a cancelled dialog or a folder with no local path.
        return folders.FirstOrDefault()?.TryGetLocalPath();
    }
}
