namespace BanknoteDesk.Infrastructure;

/// <summary>Where the program keeps its data: a BanknoteDesk folder in the user's application-data folder.</summary>
public sealed class AppPaths
{
    // DoNotVerify: without it a folder that does not exist yet (a fresh HOME) comes back empty.
    public AppPaths() : this(Path.Combine(Environment.GetFolderPath(
        Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.DoNotVerify), "BanknoteDesk")) { }

    /// <summary>A data folder of its own (tests), so no process-wide HOME has to change.</summary>
    public AppPaths(string dataDir) => DataDir = dataDir;

    public string DataDir { get; }
    /// <summary>The old single database, split once into the catalogue and user files.</summary>
    public string Database => Path.Combine(DataDir, "banknotedesk.db");
    public string CatalogDatabase => Path.Combine(DataDir, "catalog.db");
    public string UserDatabase => Path.Combine(DataDir, "user.db");
    public string StagedCatalogDatabase => Path.Combine(DataDir, "catalog.staged.db");
    public string PendingCatalogVersionFile => Path.Combine(DataDir, "catalog-version.pending");
    public string CatalogVersionFile => Path.Combine(DataDir, "catalog-version.txt");
    public string CatalogHashFile => Path.Combine(DataDir, "catalog-hash.txt");
    public string SettingsFile => Path.Combine(DataDir, "settings.json");
    public string ImagesDir => Path.Combine(DataDir, "images");
    public string ReferenceImagesDir => Path.Combine(ImagesDir, "reference");
    public string CollectionImagesDir => Path.Combine(ImagesDir, "collection");
    public string CrashLogFile => Path.Combine(DataDir, "crash.log");

    public void EnsureDirectories()
    {
        Directory.CreateDirectory(DataDir);
        Directory.CreateDirectory(ImagesDir);
    }
}
