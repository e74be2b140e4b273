namespace BanknoteDesk.Core;

/// <summary>
/// Product identity.
/// </summary>
public static class AppInfo
{
    /// <summary>
    /// Display name of the product.
    /// </summary>
    public const string ProductName = "BanknoteDesk";

    /// <summary>
    /// Version string of this build, compared against the release manifest.
    /// </summary>
    public const string Version = "0.2.3";

    /// <summary>
    /// Where the app looks for newer releases.
    /// </summary>
    public const string UpdateEndpoint =
        "https://updates.example/installers/manifests/BanknoteDesk-latest.json";
}
