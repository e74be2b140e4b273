namespace BanknoteDesk.Infrastructure;

/// <summary>Turns stored image paths (relative to the images folder) into absolute ones.</summary>
public static class ImagePathResolver
{
    /// <summary>The images folder (AppPaths.ImagesDir), set at start-up.</summary>
    public static string? ImagesRoot { get; set; }

    public static string? Resolve(string? path)
    {
        if (string.IsNullOrWhiteSpace(path)) return null;
        if (Path.IsPathRooted(path) || ImagesRoot is null) return path;
        return Path.GetFullPath(Path.Combine(ImagesRoot, path));
    }
}
