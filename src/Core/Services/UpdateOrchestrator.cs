using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Cynerel.Launcher.Core.Models;

namespace Cynerel.Launcher.Core.Services;

public interface IUpdateOrchestrator
{
    Task<UpdateCheckResult> CheckAsync(string manifestUrl, string installPath, IReadOnlySet<string> enabledGroups);
    Task ApplyAsync(string installPath, ClientManifest manifest, IReadOnlyList<ManifestFileEntry> pendingFiles, IReadOnlySet<string> enabledGroups, IProgress<OverallProgressInfo> progress);
}

public class UpdateOrchestrator(IManifestService manifestService, HttpClient http) : IUpdateOrchestrator
{
    public async Task<UpdateCheckResult> CheckAsync(string manifestUrl, string installPath, IReadOnlySet<string> enabledGroups)
    {
        var manifest = await manifestService.FetchAsync(manifestUrl);
        var wanted = manifest.Files.Where(f => IsWanted(f, enabledGroups)).ToList();
        var pending = new List<ManifestFileEntry>();
        foreach (var file in wanted)
        {
            if (!await IsCurrentAsync(installPath, file)) pending.Add(file);
        }

        // No required file on disk means there is no client here yet, only something to install.
        var state = pending.Count == 0 ? ClientUpdateState.UpToDate
            : wanted.Any(f => f.Group is null && File.Exists(LocalPath(installPath, f))) ? ClientUpdateState.UpdateAvailable
            : ClientUpdateState.NoClientInstalled;
        return new UpdateCheckResult(state, pending, manifest, OptionalPackInfoBuilder.Build(manifest, enabledGroups));
    }

    public async Task ApplyAsync(string installPath, ClientManifest manifest, IReadOnlyList<ManifestFileEntry> pendingFiles, IReadOnlySet<string> enabledGroups, IProgress<OverallProgressInfo> progress)
    {
        var files = pendingFiles.Where(f => IsWanted(f, enabledGroups)).ToList();
        var totalBytes = files.Sum(f => f.Size);
        long received = 0;
        var completed = 0;
        void Report(IReadOnlyList<string> active) => progress.Report(new OverallProgressInfo(
            totalBytes > 0 ? (double)received / totalBytes * 100.0 : 0, active, received, totalBytes, completed, files.Count));

        foreach (var file in files)
        {
            var path = LocalPath(installPath, file);
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            await using (var target = File.Create(path))
            {
                await Downloads.CopyToAsync(http, new Uri(new Uri(manifest.BaseUrl), file.Path).ToString(), target, read =>
                {
                    received += read;
                    Report([file.Path]);
                });
            }
            completed++;
            Report([]);
        }
    }

    private static bool IsWanted(ManifestFileEntry file, IReadOnlySet<string> enabledGroups) =>
        file.Group is null || enabledGroups.Contains(file.Group);

    private static string LocalPath(string installPath, ManifestFileEntry file) =>
        Path.Combine(installPath, file.Path.Replace('/', Path.DirectorySeparatorChar));

    /// <summary>A file is current when it exists with the manifest's size and SHA-256.</summary>
    private static async Task<bool> IsCurrentAsync(string installPath, ManifestFileEntry file)
    {
        var info = new FileInfo(LocalPath(installPath, file));
        if (!info.Exists || info.Length != file.Size) return false;
        await using var stream = info.OpenRead();
        var hash = Convert.ToHexString(await SHA256.HashDataAsync(stream));
        return string.Equals(hash, file.Sha256, StringComparison.OrdinalIgnoreCase);
    }
}
