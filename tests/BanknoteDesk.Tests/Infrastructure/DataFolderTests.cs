using Xunit;
using System.Security.Cryptography;
using BanknoteDesk.Core.Settings;
using BanknoteDesk.Infrastructure;
using Microsoft.Data.Sqlite;
using SkiaSharp;

namespace BanknoteDesk.Tests.Infrastructure;

/// <summary>
/// Tests the per-user data folder: stored collection images with their hashes, settings defaults
/// and round trip, and a backup and restore of the user database and images. Tests in the "HOME"
/// collection run one after another, which matters because one test here changes HOME.
/// </summary>
[Collection("HOME")]
public class DataFolderTests
{
    private readonly string _home = Pictures.TempDir();

    [Fact]
    public async Task StoredImage_IsADatedCopyWithItsHash_AndCanBeDeleted()
    {
        var paths = new AppPaths(Path.Combine(_home, "data"));
        var src = Pictures.Note(Path.Combine(_home, "photo.png"), SKColors.DarkGreen, SKColors.Orange);

        var stored = await new ImageStorage(paths).SaveCollectionImageAsync(src);

        var full = Path.Combine(paths.ImagesDir, stored.LocalPath);
        // Stored images land in a folder named by the current local year and month under
        // collection/.
        Assert.StartsWith($"collection/{DateTime.Now:yyyy-MM}/", stored.LocalPath);
        Assert.Equal(File.ReadAllBytes(src), File.ReadAllBytes(full));
        // The recorded hash is the lowercase hex SHA-256 of the source bytes.
        Assert.Equal(Convert.ToHexStringLower(SHA256.HashData(File.ReadAllBytes(src))), stored.Sha256);
        new ImageStorage(paths).DeleteIfExists(stored.LocalPath);
        Assert.False(File.Exists(full));
    }

    [Fact]
    public void Settings_RoundTrip_AndDefaultsWithoutFile()
    {
        var store = new SettingsStore(new AppPaths(Path.Combine(_home, "data")));
        // With no settings file yet, Load gives the defaults, French included.
        Assert.Equal("fr", store.Load().Language);
        store.Save(new AppSettings { Language = "en", VisionProvider = VisionProvider.OpenAI, VisionApiKey = "k" });
        var back = store.Load();
        Assert.Equal(("en", VisionProvider.OpenAI, "k"), (back.Language, back.VisionProvider, back.VisionApiKey));
    }

    [Fact]
    public async Task Backup_ThenRestore_BringsBackTheChangedDatabaseAndImages()
    {
        // The backup folder lies under Documents, which follows HOME.
        Environment.SetEnvironmentVariable("HOME", _home);
        var paths = new AppPaths();
        paths.EnsureDirectories();
        var backup = new BackupService(paths);
        Assert.StartsWith(_home, backup.BackupDir);
        Assert.Null(backup.LastBackupAt());
        Exec(paths, "CREATE TABLE t(v TEXT); INSERT INTO t VALUES ('before');");
        var image = Path.Combine(paths.ImagesDir, "collection", "a.png");
        Directory.CreateDirectory(Path.GetDirectoryName(image)!);
        File.WriteAllText(image, "img");

        // The order matters: the backup captures 'before' and the image, then the database changes
        // and the image goes, and the restore must bring both back.
        var zip = await backup.CreateBackupAsync();
        Exec(paths, "UPDATE t SET v = 'after';");
        File.Delete(image);
        await backup.RestoreAsync(zip);

        Assert.NotNull(backup.LastBackupAt());
        Assert.Equal("before", Exec(paths, "SELECT v FROM t;"));
        Assert.True(File.Exists(image));
    }

    [Fact]
    public async Task Restore_OfAZipWithoutData_Throws()
    {
        // The archive holds only readme.txt and no database, so the restore must throw
        // InvalidDataException.
        var zip = Path.Combine(_home, "other.zip");
        using (var z = System.IO.Compression.ZipFile.Open(zip, System.IO.Compression.ZipArchiveMode.Create))
            z.CreateEntry("readme.txt");
        await Assert.ThrowsAsync<InvalidDataException>(
            () => new BackupService(new AppPaths(Path.Combine(_home, "data"))).RestoreAsync(zip));
    }

    /// <summary>
    /// Opens a new connection for each statement and returns the first column of the first row, or
    /// null when there is none.
    /// </summary>
    private static object? Exec(AppPaths paths, string sql)
    {
        using var c = new SqliteConnection("Data Source=" + paths.UserDatabase);
        c.Open();
        using var cmd = c.CreateCommand();
        cmd.CommandText = sql;
        return cmd.ExecuteScalar();
    }
}
