/*
 * Creates and restores ZIP backups. Creation copies each existing database through SQLite's online
 * backup API into a temp file, then adds the settings file and every image under "images/".
 * Restore maps entries back by file name, clears connection pools and stale -wal/-shm files, and
 * extracts only known names or images that stay inside the images folder.
 */
using System.IO.Compression;
using BanknoteDesk.Core.Backup;
using Microsoft.Data.Sqlite;

namespace BanknoteDesk.Infrastructure;

/// <summary>A backup is a ZIP of both databases, the settings file and the images folder.</summary>
public sealed class BackupService(AppPaths paths) : IBackupService
{
    /// <summary>
    /// The same prefix names new archives and is the file pattern LastBackupAt searches for, so
    /// changing it hides older backups.
    /// </summary>
    private const string Prefix = "BanknoteDesk-backup-";
    private const string ImagesFolder = "images/";

    /// <summary>
    /// DoNotVerify returns the path even before the Documents folder exists; CreateBackupAsync
    /// creates it.
    /// </summary>
    public string BackupDir { get; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments,
        Environment.SpecialFolderOption.DoNotVerify), "BanknoteDesk", "Backups");

    private string[] Databases => [paths.CatalogDatabase, paths.UserDatabase];

    /// <summary>
    /// Runs on the thread pool so the UI stays responsive during large image copies.
    /// </summary>
    public Task<string> CreateBackupAsync(CancellationToken ct = default) => Task.Run(() =>
    {
        Directory.CreateDirectory(BackupDir);
        // Uses the local time to the second, so names sort chronologically.
        var zipPath = Path.Combine(BackupDir, $"{Prefix}{DateTime.Now:yyyyMMdd-HHmmss}.zip");
        using var zip = ZipFile.Open(zipPath, ZipArchiveMode.Create);
        // A database that does not exist yet is skipped rather than failing the backup.
        foreach (var db in Databases.Where(File.Exists))
        {
            // SQLite's online backup gives a consistent copy, -wal content included, while the app runs.
            var tmp = Path.GetTempFileName();
            using (var src = new SqliteConnection($"Data Source={db};Pooling=False"))
            using (var dst = new SqliteConnection($"Data Source={tmp};Pooling=False"))
            {
                src.Open();
                src.BackupDatabase(dst);
            }
            // Databases sit at the archive root under their bare file names, which RestoreAsync
            // relies on to find their targets.
            zip.CreateEntryFromFile(tmp, Path.GetFileName(db));
            File.Delete(tmp);
        }
        if (File.Exists(paths.SettingsFile))
            zip.CreateEntryFromFile(paths.SettingsFile, Path.GetFileName(paths.SettingsFile));
        if (Directory.Exists(paths.ImagesDir))
            foreach (var file in Directory.EnumerateFiles(paths.ImagesDir, "*", SearchOption.AllDirectories))
            {
                // Cancellation is checked between images only, after the databases and settings
                // are already written.
                ct.ThrowIfCancellationRequested();
                // Entry names use '/' whatever the platform, so a backup made on Windows restores
                // under the images folder elsewhere.
                zip.CreateEntryFromFile(file, ImagesFolder + Path.GetRelativePath(paths.ImagesDir, file).Replace('\\', '/'));
            }
        return zipPath;
    }, ct);

    public DateTime? LastBackupAt()
    {
        if (!Directory.Exists(BackupDir)) return null;
        var times = Directory.GetFiles(BackupDir, Prefix + "*.zip").Select(File.GetLastWriteTime).ToList();
        // Uses the archives' last-write times, not the timestamps in their names.
        return times.Count == 0 ? null : times.Max();
    }

    public Task RestoreAsync(string zipPath, CancellationToken ct = default) => Task.Run(() =>
    {
        using var zip = ZipFile.OpenRead(zipPath);
        // Maps an entry name such as "user.db" or "settings.json" to its full destination path.
        var files = Databases.Append(paths.SettingsFile).ToDictionary(p => Path.GetFileName(p), p => p);
        // An archive holding none of the expected database or settings names is rejected before
        // anything is touched.
        if (!zip.Entries.Any(e => files.ContainsKey(e.FullName)))
            throw new InvalidDataException("Not a BanknoteDesk backup: " + zipPath);
        // Pooled connections would keep the database files open.
        SqliteConnection.ClearAllPools();
        paths.EnsureDirectories();
        // A leftover -wal of the replaced database would be replayed against the restored one.
        foreach (var db in Databases.Where(d => zip.GetEntry(Path.GetFileName(d)) is not null))
            foreach (var suffix in new[] { "-wal", "-shm" }) File.Delete(db + suffix);
        // The trailing separator keeps a sibling folder like "images2" from passing the prefix
        // check below.
        var imagesRoot = Path.GetFullPath(paths.ImagesDir) + Path.DirectorySeparatorChar;
        foreach (var entry in zip.Entries)
        {
            ct.ThrowIfCancellationRequested();
            var target = files.GetValueOrDefault(entry.FullName);
            // An empty Name marks a directory entry, which has nothing to extract.
            if (target is null && entry.FullName.StartsWith(ImagesFolder) && entry.Name != "")
            {
                target = Path.GetFullPath(Path.Combine(paths.ImagesDir, entry.FullName[ImagesFolder.Length..]));
                if (!target.StartsWith(imagesRoot)) target = null; // never write outside the images folder
            }
            if (target is null) continue;
            // Creates subfolders such as a month folder under collection before extracting into
            // them.
            Directory.CreateDirectory(Path.GetDirectoryName(target)!);
            entry.ExtractToFile(target, overwrite: true);
        }
    }, ct);
}
