namespace BanknoteDesk.Core.Images;

/// <summary>
/// Crops images to temporary files.
/// </summary>
public interface IImageCropper
{
    /// <summary>Crops (relX, relY, relW, relH in [0,1]) to a temp PNG, returns its path.</summary>
    string CropToTemp(string sourcePath, double relX, double relY, double relW, double relH);
}
