/*
 * Hands out the current ProductConfig through one synchronous call.
 */
namespace BanknoteDesk.Core.Product;

public interface IProductConfigProvider
{
    ProductConfig Get();
}
