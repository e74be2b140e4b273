using BanknoteDesk.Core.Product;

namespace BanknoteDesk.Infrastructure.Licensing;

/// <summary>
/// The product's constants. No signature public key ships with it, so no licence token verifies.
/// </summary>
public sealed class ProductConfigProvider : IProductConfigProvider
{
    public ProductConfig Get() => new()
    {
        BasePackageId = "banknotedesk-reference",
        LicenseServerUrl = "https://licensing.example/api/v1/",
        PurchaseUrl = "https://store.example/BanknoteDesk",
    };
}
