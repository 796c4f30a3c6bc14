using System.IO.Compression;
using System.Text.Json;
using Cynerel.Launcher.Core.Models;
using Cynerel.Launcher.Core.Services;
using Cynerel.Launcher.ViewModels;

namespace Cynerel.Launcher.Tests;

public class AddonsTests
{
    private static byte[] Zip(params string[] entries)
    {
        using var bytes = new MemoryStream();
        using (var zip = new ZipArchive(bytes, ZipArchiveMode.Create))
        {
            foreach (var entry in entries)
            {
                using var writer = new StreamWriter(zip.CreateEntry(entry).Open());
                writer.Write(entry);
            }
        }
        return bytes.ToArray();
    }

    /// <summary>Serves a catalogue holding one add-on with the given zip and checksum.</summary>
    private static AddonDefinition Serve(MemoryHandler handler, byte[] zip, string sha256)
    {
        var addon = new AddonDefinition { Name = "QuestHelper", Version = "1.0", Size = zip.Length, Sha256 = sha256, DownloadUrl = "https://addons.example/addons/QuestHelper.zip" };
        handler.Files[addon.DownloadUrl] = zip;
        handler.Files["https://addons.example/addons.json"] = JsonSerializer.SerializeToUtf8Bytes(new AddonManifest { Addons = { addon } });
        return addon;
    }

    [Fact]
    public async Task InstallMovesTheAddonToInstalledAChangedChecksumOffersUpdateAndRemoveMovesItBack()
    {
        var handler = new MemoryHandler();
        Serve(handler, Zip("QuestHelper/QuestHelper.toc"), "aa");
        var http = new HttpClient(handler);
        var store = new InstalledAddonsStore();
        var settings = new SettingsViewModel(new SettingsService(Path.Combine(MemoryHandler.TempDir(), "settings.json")));
        var game = MemoryHandler.TempDir();
        settings.GameInstallPath = game;
        var vm = new AddonsViewModel(new AddonManifestService(http), store, new AddonInstaller(http, store), settings);
        SpinWait.SpinUntil(() => !vm.IsBusy, 5000);
        var item = Assert.Single(vm.AvailableAddons);

        await item.InstallCommand.ExecuteAsync(null);
        var toc = Path.Combine(game, "Interface", "AddOns", "QuestHelper", "QuestHelper.toc");
        Assert.True(File.Exists(toc));
        Assert.Same(item, Assert.Single(vm.InstalledAddons));
        Assert.Equal("Installed", item.StateText);

        Serve(handler, Zip("QuestHelper/QuestHelper.toc"), "bb");
        await vm.LoadCommand.ExecuteAsync(null);
        item = Assert.Single(vm.InstalledAddons);
        Assert.Equal(("Update available", "Update"), (item.StateText, item.PrimaryActionLabel));

        item.DeleteCommand.Execute(null);
        Assert.False(File.Exists(toc));
        Assert.Same(item, Assert.Single(vm.AvailableAddons));
    }

    [Fact]
    public void OpenAddOnsFolderOnAnUnwritableInstallReportsItInsteadOfThrowing()
    {
        var settings = new SettingsViewModel(new SettingsService(Path.Combine(MemoryHandler.TempDir(), "settings.json")));
        // A path below a plain file can't be created, as on a removed or write-protected drive.
        var file = Path.Combine(MemoryHandler.TempDir(), "not-a-folder");
        File.WriteAllText(file, "");
        settings.GameInstallPath = Path.Combine(file, "game");
        var http = new HttpClient(new MemoryHandler());
        var vm = new AddonsViewModel(new AddonManifestService(http), new InstalledAddonsStore(), new AddonInstaller(http, new InstalledAddonsStore()), settings);
        SpinWait.SpinUntil(() => !vm.IsBusy, 5000);

        vm.OpenAddOnsFolderCommand.Execute(null);
        Assert.StartsWith("Couldn't open the AddOns folder:", vm.StatusText);
    }

    [Fact]
    public async Task ReinstallDropsTheOlderCopysFoldersAndKeepsOneRecord()
    {
        var handler = new MemoryHandler();
        var http = new HttpClient(handler);
        var store = new InstalledAddonsStore();
        var installer = new AddonInstaller(http, store);
        var game = MemoryHandler.TempDir();
        Assert.Empty(store.Load(game).Addons);

        await installer.InstallAsync(game, Serve(handler, Zip("QuestHelper/old.lua", "QuestHelper_Extra/extra.lua"), "aa"), new Progress<DownloadProgressInfo>());
        await installer.InstallAsync(game, Serve(handler, Zip("QuestHelper/new.lua"), "bb"), new Progress<DownloadProgressInfo>());

        var addOns = Path.Combine(game, "Interface", "AddOns");
        Assert.Equal(["QuestHelper"], Directory.GetDirectories(addOns).Select(Path.GetFileName));
        Assert.Equal(["new.lua"], Directory.GetFiles(Path.Combine(addOns, "QuestHelper")).Select(Path.GetFileName));
        var record = Assert.Single(store.Load(game).Addons);
        Assert.Equal("bb", record.Sha256);
    }
}
