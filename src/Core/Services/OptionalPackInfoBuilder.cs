using System.Collections.Generic;
using System.Linq;
using Cynerel.Launcher.Core.Models;

namespace Cynerel.Launcher.Core.Services;

public static class OptionalPackInfoBuilder
{
    /// <summary>
    /// One entry for each optional group the manifest names, whether enabled or not, with the
    /// total size of its files.
    /// </summary>
    public static IReadOnlyList<OptionalPackInfo> Build(ClientManifest manifest, IReadOnlySet<string> enabledGroups) =>
        manifest.OptionalGroups
            .Select(g => new OptionalPackInfo(g.Key, g.Value, manifest.Files.Where(f => f.Group == g.Key).Sum(f => f.Size)))
            .ToList();
}
