using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Cynerel.Launcher.Core.Models;
using Cynerel.Launcher.Core.Services;
using Cynerel.Launcher.ViewModels;

namespace Cynerel.Launcher.Tests;

public class UpdateTests
{
    private const string ManifestUrl = "https://cdn.client-host.example/client/client-manifest.json";
    private const string BaseUrl = "https://cdn.client-host.example/client/files/";

    private class Picker(string? folder) : IFolderPickerService
    {
        public Task<string?> PickFolderAsync(string title) => Task.FromResult(folder);
    }

    private static (MemoryHandler Handler, HttpClient Http) Server()
    {
        var handler = new MemoryHandler();
        var manifest = new ClientManifest { BaseUrl = BaseUrl, OptionalGroups = { ["hd-textures"] = "HD textures", ["hd-models"] = "HD models" } };
        foreach (var (path, group, body) in new[] { ("Wow.exe", null, "exe"), ("Data/common.MPQ", null, "common"), ("Data/tex.MPQ", "hd-textures", "textures!"), ("Data/models.MPQ", "hd-models", "models!!") })
        {
            var bytes = Encoding.UTF8.GetBytes(body);
            manifest.Files.Add(new ManifestFileEntry { Path = path, Group = group, Size = bytes.Length, Sha256 = Convert.ToHexString(SHA256.HashData(bytes)) });
            handler.Files[BaseUrl + path] = bytes;
        }
        handler.Files[ManifestUrl] = JsonSerializer.SerializeToUtf8Bytes(manifest);
        return (handler, new HttpClient(handler));
    }

    private static UpdateViewModel ViewModel(HttpClient http, SettingsViewModel settings, string? picked)
    {
        var manifestService = new ManifestService(http);
        var vm = new UpdateViewModel(new UpdateOrchestrator(manifestService, http), manifestService, settings, new Picker(picked));
        SpinWait.SpinUntil(() => !vm.IsBusy, 5000);
        return vm;
    }

    private static SettingsViewModel Settings() => new(new SettingsService(Path.Combine(MemoryHandler.TempDir(), "settings.json")));

    [Fact]
    public async Task InstallDownloadsTheClientToPlayAndUpdateFetchesOnlyTheChangedFile()
    {
        var (handler, http) = Server();
        var folder = MemoryHandler.TempDir();
        var settings = Settings();
        var vm = ViewModel(http, settings, folder);
        await vm.RefreshCommand.ExecuteAsync(null);
        Assert.Equal(("Install", "HD textures (+9 B)", "HD models (+8 B)"), (vm.PrimaryActionLabel, vm.HdTexturesLabel, vm.HdModelsLabel));

        await vm.PrimaryActionCommand.ExecuteAsync(null);
        Assert.Equal(folder, settings.GameInstallPath);
        Assert.Equal("common", File.ReadAllText(Path.Combine(folder, "Data", "common.MPQ")));
        Assert.Equal("Play", vm.PrimaryActionLabel);

        File.Delete(Path.Combine(folder, "Wow.exe"));
        await vm.RefreshCommand.ExecuteAsync(null);
        Assert.Equal(("Update", "Update available (1 files)."), (vm.PrimaryActionLabel, vm.StatusText));
        handler.Requested.Clear();
        await vm.PrimaryActionCommand.ExecuteAsync(null);
        Assert.Equal([BaseUrl + "Wow.exe"], handler.Requested.Where(u => u.StartsWith(BaseUrl)));
        Assert.Equal("Play", vm.PrimaryActionLabel);
    }

    [Fact]
    public async Task RetryAfterAFailedCheckChecksAgain()
    {
        var (handler, http) = Server();
        var manifest = handler.Files[ManifestUrl];
        handler.Files.Remove(ManifestUrl);
        var settings = Settings();
        settings.GameInstallPath = MemoryHandler.TempDir();
        var vm = ViewModel(http, settings, null);
        Assert.Equal("Retry", vm.PrimaryActionLabel);

        handler.Files[ManifestUrl] = manifest;
        await vm.PrimaryActionCommand.ExecuteAsync(null);

        Assert.Equal("Install", vm.PrimaryActionLabel);
    }

    [Fact]
    public async Task CheckPendsMissingAndChangedFilesOfRequiredAndEnabledGroupsOnly()
    {
        var (_, http) = Server();
        var folder = MemoryHandler.TempDir();
        File.WriteAllText(Path.Combine(folder, "Wow.exe"), "exe");
        Directory.CreateDirectory(Path.Combine(folder, "Data"));
        File.WriteAllText(Path.Combine(folder, "Data", "common.MPQ"), "COMMON");

        var result = await new UpdateOrchestrator(new ManifestService(http), http).CheckAsync(ManifestUrl, folder, new HashSet<string> { "hd-models" });

        Assert.Equal(ClientUpdateState.UpdateAvailable, result.State);
        Assert.Equal(["Data/common.MPQ", "Data/models.MPQ"], result.PendingFiles.Select(f => f.Path));
        Assert.Equal([("hd-textures", 9L), ("hd-models", 8L)], result.OptionalPacks.Select(p => (p.Group, p.TotalSize)));
    }

    [Fact]
    public async Task FailedDownloadFailsTheApply()
    {
        var (handler, http) = Server();
        handler.Files.Remove(BaseUrl + "Data/common.MPQ");
        var orchestrator = new UpdateOrchestrator(new ManifestService(http), http);
        var folder = MemoryHandler.TempDir();
        var none = new HashSet<string>();
        var result = await orchestrator.CheckAsync(ManifestUrl, folder, none);
        Assert.Equal(ClientUpdateState.NoClientInstalled, result.State);

        await Assert.ThrowsAsync<HttpRequestException>(() => orchestrator.ApplyAsync(folder, result.Manifest, result.PendingFiles, none, new Progress<OverallProgressInfo>()));
    }
}
