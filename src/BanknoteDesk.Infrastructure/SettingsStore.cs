/*
 * Loads and saves AppSettings as indented JSON with enums written by name. Default settings are
 * used when the file is missing, is not valid JSON, or hits an I/O error on reading.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using BanknoteDesk.Core.Settings;

namespace BanknoteDesk.Infrastructure;

/// <summary>AppSettings as JSON in the data folder; defaults when there is no (readable) file.</summary>
public sealed class SettingsStore(AppPaths paths) : ISettingsStore
{
    private static readonly JsonSerializerOptions Options = new()
    {
        WriteIndented = true, Converters = { new JsonStringEnumConverter() },
    };

    public AppSettings Load()
    {
        // Only JSON and I/O errors are swallowed. Others, such as UnauthorizedAccessException,
        // still propagate.
        try
        {
            if (File.Exists(paths.SettingsFile))
                return JsonSerializer.Deserialize<AppSettings>(File.ReadAllText(paths.SettingsFile), Options) ?? new();
        }
        catch (Exception e) when (e is JsonException or IOException) { }
        return new AppSettings();
    }

    public void Save(AppSettings settings)
    {
        Directory.CreateDirectory(paths.DataDir);
        File.WriteAllText(paths.SettingsFile, JsonSerializer.Serialize(settings, Options));
    }
}
