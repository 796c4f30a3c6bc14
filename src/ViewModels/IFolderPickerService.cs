using System.Threading.Tasks;

namespace Cynerel.Launcher.ViewModels;

public interface IFolderPickerService
{
    /// <summary>Gives the chosen folder's local path, or null when cancelled.</summary>
    Task<string?> PickFolderAsync(string title);
}
