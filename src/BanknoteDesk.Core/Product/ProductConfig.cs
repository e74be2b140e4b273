/*
 * Settings for product code, version, trial length, device limit, offline grace period and price;
 * the server URL, signature key and purchase URL stay null unless set.
 */
namespace BanknoteDesk.Core.Product;

// Public product constants.
public class ProductConfig
{
    // The catalog package the product ships with.
    public string BasePackageId { get; set; }

    public string ProductCode { get; set; } = "BANKNOTEDESK";
    public int CurrentMajorVersion { get; set; } = 1;
    public int TrialDays { get; set; } = 7;
    public int MaxDevices { get; set; } = 2;
    public int OfflineGraceDays { get; set; } = 30;
    /// <summary>
    /// Decimal keeps 39.90 exact.
    /// </summary>
    public decimal Price { get; set; } = 39.90m;
    public string PriceCurrency { get; set; } = "EUR";

    public string? LicenseServerUrl { get; set; }
    public string? SignaturePublicKey { get; set; }
    public string? PurchaseUrl { get; set; }
}
