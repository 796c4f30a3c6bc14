using System;
using System.IO;
using System.Text.Json;
using Cynerel.Launcher.Core.Models;

namespace Cynerel.Launcher.Core.Services;

public interface ISettingsService
{
    AppSettings Load();
    void Save(AppSettings settings);
}

/// <summary>Keeps the settings as JSON in the user's application-data folder.</summary>
public class SettingsService : ISettingsService
{
    private readonly string _path;

    public SettingsService(string? path = null)
    {
        _path = path ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Cynerel.Launcher", "settings.json");
    }

    public AppSettings Load()
    {
        // A missing or unreadable file gives the defaults.
        try
        {
            return JsonSerializer.Deserialize<AppSettings>(File.ReadAllText(_path)) ?? new AppSettings();
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or JsonException)
        {
            return new AppSettings();
        }
    }

    public void Save(AppSettings settings)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
        File.WriteAllText(_path, JsonSerializer.Serialize(settings));
    }
}
