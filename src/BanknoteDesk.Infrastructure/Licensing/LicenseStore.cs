/*
 * Persists the stored licence as one JSON file. A missing or unparsable file loads as an empty
 * StoredLicense, and clearing deletes the file.
 */
using System.Text.Json;
using BanknoteDesk.Core.Licensing;

namespace BanknoteDesk.Infrastructure.Licensing;

/// <summary><see cref="StoredLicense"/> as JSON in the data folder (license.json).</summary>
public sealed class LicenseStore(AppPaths paths) : ILicenseStore
{
    private string FilePath => Path.Combine(paths.DataDir, "license.json");

    public StoredLicense Load()
    {
        if (!File.Exists(FilePath)) return new();
        try { return JsonSerializer.Deserialize<StoredLicense>(File.ReadAllText(FilePath)) ?? new(); }
        catch (JsonException) { return new(); } // fichier abîmé : comme aucune licence
    }

    public void Save(StoredLicense license)
    {
        // The data folder is created on the first save, and WriteAllText replaces any earlier
        // file.
        Directory.CreateDirectory(paths.DataDir);
        File.WriteAllText(FilePath, JsonSerializer.Serialize(license));
    }

    public void Clear() => File.Delete(FilePath);
}
