/*
 * Installs add-ons by downloading each zip into memory, unpacking it under the game's
 * Interface/AddOns folder and keeping a saved record of the top-level folders it unpacked.
 * Uninstall and reinstall both go through RemoveRecord, which deletes the recorded folders and
 * saves the store before anything new is extracted.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Cynerel.Launcher.Core.Models;

namespace Cynerel.Launcher.Core.Services;

public interface IAddonInstaller
{
    Task InstallAsync(string gamePath, AddonDefinition addon, IProgress<DownloadProgressInfo> progress);
    void Uninstall(string gamePath, string name);
}

/// <summary>Unpacks add-on zips into the game's Interface/AddOns folder and records what each one unpacked.</summary>
public class AddonInstaller(HttpClient http, IInstalledAddonsStore store) : IAddonInstaller
{
    private static string AddOnsFolder(string gamePath) => Path.Combine(gamePath, "Interface", "AddOns");

    public async Task InstallAsync(string gamePath, AddonDefinition addon, IProgress<DownloadProgressInfo> progress)
    {
        using var zipBytes = new MemoryStream();
        long received = 0;
        // Progress reports a running byte total against the catalogue's Size, not a length read
        // from the response.
        await Downloads.CopyToAsync(http, addon.DownloadUrl, zipBytes, read =>
        {
            received += read;
            progress.Report(new DownloadProgressInfo(received, addon.Size));
        });

        // The stream must be rewound after the download, or ZipArchive would start reading at its
        // end.
        zipBytes.Position = 0;
        using var zip = new ZipArchive(zipBytes);
        // Only the first path segment is kept, after backslashes become slashes; for example,
        // "MyAddon/a.lua" and "myaddon\Libs/b.lua" give just "MyAddon".
        var folders = zip.Entries
            .Select(e => e.FullName.Replace('\\', '/').Split('/')[0])
            .Where(f => f.Length > 0)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();

        // An older copy is removed first, so files dropped from the new version don't linger.
        var installed = RemoveRecord(gamePath, addon.Name, folders.ToArray());
        var root = AddOnsFolder(gamePath);
        Directory.CreateDirectory(root);
        zip.ExtractToDirectory(root, overwriteFiles: true);

        installed.Addons.Add(new InstalledAddonRecord { Name = addon.Name, Sha256 = addon.Sha256, Folders = folders });
        store.Save(gamePath, installed);
    }

    /// <summary>
    /// Only folders already recorded are deleted; a name with no record deletes nothing, but the
    /// store is still saved.
    /// </summary>
    public void Uninstall(string gamePath, string name) => RemoveRecord(gamePath, name);

    /// <summary>
    /// Deletes the add-on's recorded folders and any extra ones given, then drops its record and
    /// gives the records as saved.
    /// </summary>
    private InstalledAddons RemoveRecord(string gamePath, string name, params string[] extraFolders)
    {
        var installed = store.Load(gamePath);
        // The name match ignores case and collects every matching record, so duplicate records all
        // go.
        var records = installed.Addons.Where(a => string.Equals(a.Name, name, StringComparison.OrdinalIgnoreCase)).ToList();
        foreach (var folder in records.SelectMany(r => r.Folders).Concat(extraFolders))
        {
            var path = Path.Combine(AddOnsFolder(gamePath), folder);
            if (Directory.Exists(path)) Directory.Delete(path, recursive: true);
        }
        installed.Addons.RemoveAll(records.Contains);
        store.Save(gamePath, installed);
        return installed;
    }
}
