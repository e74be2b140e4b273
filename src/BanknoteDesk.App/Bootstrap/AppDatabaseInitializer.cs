using BanknoteDesk.Data;
using BanknoteDesk.Infrastructure;
using Microsoft.EntityFrameworkCore;

namespace BanknoteDesk.App.Bootstrap;

public static class AppDatabaseInitializer
{
    public static void Initialize(AppPaths paths)
    {
        paths.EnsureDirectories();
        // Runs before the split so a freshly downloaded catalogue replaces the file the split and
        // the later refresh see; after the databases are opened, pooled handles could keep it
        // locked.
        ApplyStagedCatalogIfPresent(paths);
        // One-time migration to the split data files (Catalog = rebuildable, User = private).
        DbSplitMigrator.SplitIfNeeded(paths.Database, paths.CatalogDatabase, paths.UserDatabase);
        // Runs after the split, so a reference copy overwrites only the rebuildable catalogue file
        // and never the user database.
        RefreshCatalogFromReferenceIfChanged(paths);

        var catalogOptions = new DbContextOptionsBuilder<CatalogDbContext>()
            .UseSqlite("Data Source=" + paths.CatalogDatabase).Options;
        var userOptions = new DbContextOptionsBuilder<UserDbContext>()
            .UseSqlite("Data Source=" + paths.UserDatabase).Options;

        // EnsureCreated is skipped when the catalogue file exists, so a copied reference database
        // is never touched here; it only builds an empty schema when no source supplied one.
        if (!File.Exists(paths.CatalogDatabase))
        {
            using var cctx = new CatalogDbContext(catalogOptions);
            cctx.Database.EnsureCreated();
        }

        using var uctx = new UserDbContext(userOptions);
        uctx.Database.EnsureCreated();
        // EnsureCreated adds nothing to an existing database, so tables and columns added later
        // have to be patched in by hand.
        EnsureUserSchemaPatches(uctx);
    }

    /// <summary>Idempotent additive schema patches for the user database.</summary>
    private static void EnsureUserSchemaPatches(UserDbContext user)
    {
        try
        {
            user.Database.ExecuteSqlRaw(
                """
                CREATE TABLE IF NOT EXISTS "CatalogTypeOverrides" (
                    "Id" TEXT NOT NULL CONSTRAINT "PK_CatalogTypeOverrides" PRIMARY KEY,
                    "CatalogItemId" TEXT NOT NULL,
                    "Title" TEXT NULL, "Subtitle" TEXT NULL, "DenominationDisplay" TEXT NULL,
                    "Material" TEXT NULL, "SeriesName" TEXT NULL, "TypeName" TEXT NULL,
                    "PrimarySubject" TEXT NULL, "WidthMm" INTEGER NULL, "HeightMm" INTEGER NULL,
                    "WatermarkDescription" TEXT NULL, "IssueStartDate" TEXT NULL, "IssueEndDate" TEXT NULL,
                    "CatalogSummary" TEXT NULL, "FrontDescription" TEXT NULL, "BackDescription" TEXT NULL,
                    "CollectorNotes" TEXT NULL, "ObverseImagePath" TEXT NULL, "ReverseImagePath" TEXT NULL,
                    "ObverseImageCleared" INTEGER NOT NULL DEFAULT 0, "ReverseImageCleared" INTEGER NOT NULL DEFAULT 0,
                    "UpdatedAt" TEXT NOT NULL
                );
                """);
            user.Database.ExecuteSqlRaw(
                "CREATE UNIQUE INDEX IF NOT EXISTS \"IX_CatalogTypeOverrides_CatalogItemId\" " +
                "ON \"CatalogTypeOverrides\" (\"CatalogItemId\");");

            // Additive column patches (run each; ignore "column exists" errors).
            // SQLite has no ADD COLUMN IF NOT EXISTS, so each statement is attempted and
            // re-attempts that fail (duplicate column) are tolerated, which keeps this idempotent.
            foreach (var col in new[] { "ObverseImageCleared", "ReverseImageCleared" })
                try
                {
                    user.Database.ExecuteSqlRaw(
                        $"ALTER TABLE \"CatalogTypeOverrides\" ADD COLUMN \"{col}\" INTEGER NOT NULL DEFAULT 0;");
                }
                catch
                {
                    // Column already present on an up-to-date database — expected.
                }

            // The reference number is a text column, added the same way.
            try
            {
                user.Database.ExecuteSqlRaw("ALTER TABLE \"CatalogTypeOverrides\" ADD COLUMN \"ReferenceNumber\" TEXT NULL;");
            }
            catch
            {
                // Column already present on an up-to-date database — expected.
            }

            // Each column gets its own statement and catch, so one that already exists does not
            // stop the rest from being added.
            foreach (var col in new[] { "Authority", "Denomination", "Material", "Description" })
                try
                {
                    user.Database.ExecuteSqlRaw(
                        $"ALTER TABLE \"CollectionItems\" ADD COLUMN \"{col}\" TEXT NULL;");
                }
                catch
                {
                    // Column already present on an up-to-date database — expected.
                }
        }
        catch
        {
            // best-effort: never let a schema patch break startup
        }
    }

    /// <summary>
    /// Applies a downloaded catalog update before the databases are opened.
    /// The staged file only replaces the rebuildable catalog; collections and settings stay untouched.
    /// </summary>
    private static void ApplyStagedCatalogIfPresent(AppPaths paths)
    {
        if (!File.Exists(paths.StagedCatalogDatabase)) return;
        try
        {
            // Pooled connections can keep the catalogue file open; clearing them first lets the
            // deletes below go through.
            Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
            // The old -wal and -shm files are deleted with the main file; a leftover log could
            // otherwise be replayed against the new database.
            foreach (var suffix in new[] { "", "-wal", "-shm" })
            {
                var path = paths.CatalogDatabase + suffix;
                if (File.Exists(path)) File.Delete(path);
            }
            // The version file moves only after the database is in place, so a failed replace
            // leaves the old version recorded and the staged file is tried again next launch.
            File.Move(paths.StagedCatalogDatabase, paths.CatalogDatabase);
            if (File.Exists(paths.PendingCatalogVersionFile))
                File.Move(paths.PendingCatalogVersionFile, paths.CatalogVersionFile, overwrite: true);
        }
        catch
        {
            // Leave the staged copy in place for the next launch if replacement was blocked.
        }
    }

    /// <summary>
    /// Re-syncs the private catalog database from the reference DB when its content hash changed.
    /// WAL-aware copy so the -wal data is included.
    /// </summary>
    private static void RefreshCatalogFromReferenceIfChanged(AppPaths paths)
    {
        var reference = TryFindReferenceDb();
        if (reference is null) return;

        string hash;
        // If the reference cannot be read, the existing catalogue is kept and no sync is tried. Its
        // -wal sidecar counts too, since seeded rows may be held there alone.
        try { hash = HashFile(reference) + (File.Exists(reference + "-wal") ? HashFile(reference + "-wal") : ""); } catch { return; }

        var storedHash = File.Exists(paths.CatalogHashFile) ? SafeRead(paths.CatalogHashFile) : null;
        // A missing catalogue forces a copy even when the stored hash matches, for example after
        // the file was deleted by hand.
        if (File.Exists(paths.CatalogDatabase) &&
            string.Equals(storedHash, hash, StringComparison.OrdinalIgnoreCase))
            return; // already in sync

        try
        {
            // Release pooled SQLite handles, then clear every catalog file.
            Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
            foreach (var suffix in new[] { "", "-wal", "-shm" })
            {
                var path = paths.CatalogDatabase + suffix;
                if (File.Exists(path)) File.Delete(path);
            }

            CopyWithWal(reference, paths.CatalogDatabase);
            CopyReferenceImages(reference, paths);
            // The hash is written last, so a copy that fails halfway is retried on the next
            // launch.
            File.WriteAllText(paths.CatalogHashFile, hash);
        }
        catch
        {
            // best-effort sync — if a file is locked keep the existing catalog
        }
    }

    private static string HashFile(string path)
    {
        using var stream = File.OpenRead(path);
        // Hex output is upper case, while the stored value is compared ignoring case.
        return Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(stream));
    }

    private static string? SafeRead(string path)
    {
        try { return File.ReadAllText(path).Trim(); } catch { return null; }
    }

    /// <summary>
    /// Copies the bundled reference photos next to the runtime catalog DB (images/reference).
    /// The seeded rows keep their Obverse/ReverseImagePath (images/reference/&lt;file&gt;), so the
    /// paths resolve against AppPaths.ImagesDir. Once a catalog version file exists only missing
    /// files are copied, so photos already saved to the runtime dir are kept.
    /// </summary>
    private static void CopyReferenceImages(string referenceDb, AppPaths paths)
    {
        var dir = Path.Combine(Path.GetDirectoryName(referenceDb)!, "images", "reference");
        if (!Directory.Exists(dir)) return;

        Directory.CreateDirectory(paths.ReferenceImagesDir);
        var hasCatalogVersion = File.Exists(paths.CatalogVersionFile);
        foreach (var file in Directory.GetFiles(dir))
        {
            var dest = Path.Combine(paths.ReferenceImagesDir, Path.GetFileName(file));
            // Before a catalogue version file exists every photo is overwritten; after that only
            // missing ones are added.
            if (!hasCatalogVersion || !File.Exists(dest))
                File.Copy(file, dest, overwrite: true);
        }
    }

    /// <summary>
    /// Copies a SQLite database including its -wal sidecar so seeded rows are seen.
    /// The runtime catalog DB is opened in WAL mode; copying only the main file would
    /// ignore the seed data held in the paired -wal file.
    /// </summary>
    private static void CopyWithWal(string sourceDb, string targetDb)
    {
        // The -shm file is copied too, and an existing target sidecar is overwritten only when the
        // source has one.
        File.Copy(sourceDb, targetDb, overwrite: true);
        foreach (var suffix in new[] { "-wal", "-shm" })
        {
            var src = sourceDb + suffix;
            if (File.Exists(src))
                File.Copy(src, targetDb + suffix, overwrite: true);
        }
    }

    private static string? TryFindReferenceDb()
    {
        var candidates = new[]
        {
            Path.Combine(AppContext.BaseDirectory, "catalog", "banknotedesk-reference.db"),
            Path.Combine(AppContext.BaseDirectory, "banknotedesk-reference.db"),
        };
        // Installed locations are checked first; walking up the folders only helps when the app
        // runs from a build output.
        foreach (var candidate in candidates)
        {
            if (File.Exists(candidate))
                return candidate;
        }

        for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir is not null; dir = dir.Parent)
        {
            var isSolutionRoot =
                File.Exists(Path.Combine(dir.FullName, "BanknoteDesk.slnx")) ||
                File.Exists(Path.Combine(dir.FullName, "BanknoteDesk.sln"));
            if (!isSolutionRoot)
                continue;

            var catalogCandidate = Path.Combine(
                dir.FullName,
                "tools",
                "BanknoteDesk.DataBuilder",
                "dist",
                "banknotedesk-reference.sqlite");
            if (File.Exists(catalogCandidate))
                return catalogCandidate;

            var seedCandidate = Path.Combine(dir.FullName, "seed", "banknotedesk-reference.db");
            // The walk stops at the first folder holding a solution file, even when neither
            // candidate exists there.
            return File.Exists(seedCandidate) ? seedCandidate : null;
        }
        return null;
    }
}
