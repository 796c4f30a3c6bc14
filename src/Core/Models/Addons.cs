using System.Collections.Generic;

namespace Cynerel.Launcher.Core.Models;

/// <summary>The add-on catalogue as served in JSON.</summary>
public class AddonManifest
{
    public List<AddonDefinition> Addons { get; set; } = new();
}

public class AddonDefinition
{
    public string Name { get; set; } = string.Empty;
    public string Version { get; set; } = string.Empty;
    public string Category { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public long Size { get; set; }
    public string Sha256 { get; set; } = string.Empty;
    /// <summary>Where the add-on's zip is downloaded from.</summary>
    public string DownloadUrl { get; set; } = string.Empty;
}

public class InstalledAddons
{
    public List<InstalledAddonRecord> Addons { get; set; } = new();
}

public class InstalledAddonRecord
{
    public string Name { get; set; } = string.Empty;
    public string Sha256 { get; set; } = string.Empty;
    /// <summary>The top-level folders the add-on unpacked under Interface/AddOns.</summary>
    public List<string> Folders { get; set; } = new();
}

public record DownloadProgressInfo(long BytesReceived, long TotalBytes);
