using System.IO;
using System.Text.Json;
using Cynerel.Launcher.Core.Models;

namespace Cynerel.Launcher.Core.Services;

public interface IInstalledAddonsStore
{
    InstalledAddons Load(string gamePath);
    void Save(string gamePath, InstalledAddons addons);
}

/// <summary>Keeps the installed add-on records as JSON in the game folder.</summary>
public class InstalledAddonsStore : IInstalledAddonsStore
{
    private static string FilePath(string gamePath) => Path.Combine(gamePath, "installed-addons.json");

    public InstalledAddons Load(string gamePath)
    {
        var path = FilePath(gamePath);
        return File.Exists(path)
            ? JsonSerializer.Deserialize<InstalledAddons>(File.ReadAllText(path)) ?? new InstalledAddons()
            : new InstalledAddons();
    }

    public void Save(string gamePath, InstalledAddons addons)
    {
        Directory.CreateDirectory(gamePath);
        File.WriteAllText(FilePath(gamePath), JsonSerializer.Serialize(addons));
    }
}
