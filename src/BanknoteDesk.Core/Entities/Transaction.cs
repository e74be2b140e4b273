/*
 * Two money records tied loosely to a collection item by an optional Guid with no navigation
 * property: Transaction keeps a date, amount, currency and counterparty, while SaleRecord names a
 * buyer and a sales channel instead.
 */
namespace BanknoteDesk.Core.Entities;

public class Transaction
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public Guid? CollectionItemId { get; set; }
    public DateTime? Date { get; set; }
    public decimal? Amount { get; set; }
    public string? Currency { get; set; }
    public string? Counterparty { get; set; }
    public string? Notes { get; set; }
}

public class SaleRecord
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public Guid? CollectionItemId { get; set; }
    public DateTime? Date { get; set; }
    public decimal? Amount { get; set; }
    public string? Currency { get; set; }
    public string? Buyer { get; set; }
    public string? Channel { get; set; }
    public string? Notes { get; set; }
}
