using System.Collections.Generic;

namespace Cynerel.Launcher.Core.Models;

public enum ClientUpdateState
{
    NoClientInstalled,
    UpdateAvailable,
    UpToDate,
}

/// <summary>
/// The client manifest as served in JSON. File paths are relative to the install folder and are
/// downloaded from BaseUrl joined with the path.
/// </summary>
public class ClientManifest
{
    public string BaseUrl { get; set; } = string.Empty;
    /// <summary>Optional group name to the label shown for its pack.</summary>
    public Dictionary<string, string> OptionalGroups { get; set; } = new();
    public List<ManifestFileEntry> Files { get; set; } = new();
}

/// <summary>A file of the client; a null Group means the file is always required.</summary>
public class ManifestFileEntry
{
    public string Path { get; set; } = string.Empty;
    public long Size { get; set; }
    public string Sha256 { get; set; } = string.Empty;
    public string? Group { get; set; }
}

public record UpdateCheckResult(ClientUpdateState State, IReadOnlyList<ManifestFileEntry> PendingFiles, ClientManifest Manifest, IReadOnlyList<OptionalPackInfo> OptionalPacks);

public record OptionalPackInfo(string Group, string Label, long TotalSize);

public record OverallProgressInfo(double OverallPercent, IReadOnlyList<string> ActiveFileNames, long BytesReceived, long TotalBytes, int FilesCompleted, int FileCount);
