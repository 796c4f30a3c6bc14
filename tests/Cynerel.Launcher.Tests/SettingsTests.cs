using Cynerel.Launcher.Core.Services;
using Cynerel.Launcher.ViewModels;

namespace Cynerel.Launcher.Tests;

public class SettingsTests
{
    [Fact]
    public void SettingsSetInOneViewModelComeBackInANewOneOnTheSameFile()
    {
        var path = Path.Combine(MemoryHandler.TempDir(), "settings.json");
        var first = new SettingsViewModel(new SettingsService(path));
        first.GameInstallPath = "/games/cynerel";
        first.EnableHdTextures = true;
        first.EnableHdModels = true;

        var second = new SettingsViewModel(new SettingsService(path));

        Assert.Equal(("/games/cynerel", true, true), (second.GameInstallPath, second.EnableHdTextures, second.EnableHdModels));
    }

    [Fact]
    public void UnreadableSettingsFileGivesTheDefaults()
    {
        var path = Path.Combine(MemoryHandler.TempDir(), "settings.json");
        File.WriteAllText(path, "{ not json");

        var settings = new SettingsService(path).Load();

        Assert.Equal((string.Empty, false, false), (settings.GameInstallPath, settings.EnableHdTextures, settings.EnableHdModels));
    }

    [Fact]
    public async Task UpdateCheckIsReadyToLaunchWhenNotAVelopackInstall()
    {
        var check = new UpdateCheckViewModel();
        var ready = false;
        check.ReadyToLaunch += () => ready = true;

        await check.RunAsync();

        Assert.True(ready);
    }
}
