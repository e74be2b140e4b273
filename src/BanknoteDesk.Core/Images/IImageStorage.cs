namespace BanknoteDesk.Core.Images;

/// <summary>
/// Stores copies of source images inside the app data folder and manages
/// their lifecycle. Keeps photos portable across computers.
/// Pure domain interface — no UI/framework concepts.
/// </summary>
public interface IImageStorage
{
    /// <summary>
    /// Copies the file at <paramref name="sourcePath"/> into a dated subfolder
    /// of the collection images directory. Returns the stored image metadata
    /// including a path relative to the images folder.
    /// </summary>
    Task<StoredImage> SaveCollectionImageAsync(string sourcePath, CancellationToken ct = default);

    /// <summary>
    /// Does nothing if the file does not exist.
    /// </summary>
    void DeleteIfExists(string localPath);
}
