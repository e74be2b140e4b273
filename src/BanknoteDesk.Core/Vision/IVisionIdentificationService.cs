namespace BanknoteDesk.Core.Vision;

/// <summary>
/// Image identification of a banknote from its photos.
/// </summary>
public interface IVisionIdentificationService
{
    /// <summary>
    /// Whether the selected provider is configured.
    /// </summary>
    bool IsConfigured { get; }

    /// <summary>
    /// Display label for the configured provider.
    /// </summary>
    string ProviderLabel { get; }

    /// <summary>
    /// Identify a banknote from its obverse and reverse photos.
    /// </summary>
    Task<VisionResult> IdentifyAsync(string obverseImagePath, string reverseImagePath, CancellationToken ct = default);
}
