namespace BanknoteDesk.Core.Licensing;

/// <summary>
/// Persists <see cref="StoredLicense"/> locally.
/// </summary>
public interface ILicenseStore
{
    /// <summary>
    /// Reads the license saved on this device.
    /// </summary>
    StoredLicense Load();
    void Save(StoredLicense license);
    /// <summary>
    /// Removes the stored license.
    /// </summary>
    void Clear();
}
