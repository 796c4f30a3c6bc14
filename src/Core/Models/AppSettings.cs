namespace Cynerel.Launcher.Core.Models;

public class AppSettings
{
    public string GameInstallPath { get; set; } = string.Empty;
    public bool EnableHdTextures { get; set; }
    public bool EnableHdModels { get; set; }
}
