using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;

namespace BanknoteDesk.Data;

/// <summary>
/// One-time move from the old single database (BanknoteDeskDbContext) to the catalogue and user
/// files: each gets a copy of the old file without the other side's tables.
/// </summary>
public static class DbSplitMigrator
{
    public static void SplitIfNeeded(string combinedPath, string catalogPath, string userPath)
    {
        if (!File.Exists(combinedPath)) return;
        if (File.Exists(catalogPath) && File.Exists(userPath)) return;

        using (var old = new SqliteConnection($"Data Source={combinedPath}"))
        {
            // Fold the WAL into the old file so the copies hold every row.
            old.Open();
            using var cmd = old.CreateCommand();
            cmd.CommandText = "PRAGMA wal_checkpoint(TRUNCATE);";
            cmd.ExecuteNonQuery();
        }
        SqliteConnection.ClearAllPools();

        var catalogTables = TableNames(new CatalogDbContext(
            new DbContextOptionsBuilder<CatalogDbContext>().UseSqlite("Data Source=:memory:").Options));
        var userTables = TableNames(new UserDbContext(
            new DbContextOptionsBuilder<UserDbContext>().UseSqlite("Data Source=:memory:").Options));

        if (!File.Exists(catalogPath)) CopyWithout(combinedPath, catalogPath, userTables);
        if (!File.Exists(userPath)) CopyWithout(combinedPath, userPath, catalogTables.Append("BanknoteTypeSearch"));
    }

    private static List<string> TableNames(DbContext ctx)
    {
        using (ctx)
            return ctx.Model.GetEntityTypes().Select(e => e.GetTableName()).OfType<string>().Distinct().ToList();
    }

    private static void CopyWithout(string source, string target, IEnumerable<string> tables)
    {
        var temp = target + ".tmp";
        File.Copy(source, temp, overwrite: true);
        using (var conn = new SqliteConnection($"Data Source={temp};Pooling=False"))
        {
            conn.Open();
            using var cmd = conn.CreateCommand();
            cmd.CommandText = "PRAGMA foreign_keys = OFF;";
            cmd.ExecuteNonQuery();
            foreach (var t in tables)
            {
                cmd.CommandText = $"DROP TABLE IF EXISTS \"{t}\";";
                cmd.ExecuteNonQuery();
            }
            cmd.CommandText = "VACUUM;";
            cmd.ExecuteNonQuery();
        }
        // The target appears only once complete, so an interrupted split is redone next start.
        File.Move(temp, target);
    }
}
