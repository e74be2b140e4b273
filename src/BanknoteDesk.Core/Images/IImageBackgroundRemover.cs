namespace BanknoteDesk.Core.Images;

/// <summary>
/// Removes the background of a catalog image and writes the result as a PNG with
/// transparency. Pure domain interface — no UI/framework concepts.
/// </summary>
public interface IImageBackgroundRemover
{
    /// <summary>
    /// Returns the path of the temporary PNG; the source file is left untouched.
    /// </summary>
    string RemoveBackgroundToTemp(string sourcePath);
}
