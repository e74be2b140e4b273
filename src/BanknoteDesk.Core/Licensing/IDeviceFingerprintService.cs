namespace BanknoteDesk.Core.Licensing;

/// <summary>
/// Identifies this device for licensing.
/// </summary>
public interface IDeviceFingerprintService
{
    /// <summary>
    /// Stable identifier of this device, sent with activation requests.
    /// </summary>
    string Fingerprint();
}
