/*
 * Copies a chosen photo into the collection images folder and reports its relative path with a
 * SHA-256 of its bytes; DeleteIfExists removes such a file by the same relative or absolute path.
 */
using System.Security.Cryptography;
using BanknoteDesk.Core.Images;

namespace BanknoteDesk.Infrastructure;

public sealed class ImageStorage(AppPaths paths) : IImageStorage
{
    public async Task<StoredImage> SaveCollectionImageAsync(string sourcePath, CancellationToken ct = default)
    {
        var bytes = await File.ReadAllBytesAsync(sourcePath, ct);
        // Files are grouped into one folder per month, such as collection/yyyy-MM.
        var dir = Path.Combine(paths.CollectionImagesDir, DateTime.Now.ToString("yyyy-MM"));
        Directory.CreateDirectory(dir);
        // A random GUID name avoids clashes between photos with the same source name; the
        // extension is lower-cased.
        var dest = Path.Combine(dir, Guid.NewGuid().ToString("N") + Path.GetExtension(sourcePath).ToLowerInvariant());
        await File.WriteAllBytesAsync(dest, bytes, ct);
        // Stored relative to ImagesDir with '/' so the path resolves on any computer (ImagePathResolver).
        var relative = Path.GetRelativePath(paths.ImagesDir, dest).Replace('\\', '/');
        // The hash covers the same bytes that were written, as lower-case hex.
        return new StoredImage(relative, Convert.ToHexStringLower(SHA256.HashData(bytes)));
    }

    public void DeleteIfExists(string localPath)
    {
        if (string.IsNullOrWhiteSpace(localPath)) return;
        // Relative paths are resolved against ImagesDir, matching what SaveCollectionImageAsync
        // returns.
        var full = Path.IsPathRooted(localPath) ? localPath : Path.Combine(paths.ImagesDir, localPath);
        if (File.Exists(full)) File.Delete(full);
    }
}
