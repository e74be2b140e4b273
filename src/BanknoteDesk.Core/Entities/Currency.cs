/*
 * Describes a currency, optionally tied to a country, with symbol, ISO code, subunit name and
 * ratio, and start and end dates.
 */
namespace BanknoteDesk.Core.Entities;

public class Currency
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public string Name { get; set; } = string.Empty;
    public Guid? CountryId { get; set; }
    public Country? Country { get; set; }
    public string? Symbol { get; set; }
    public string? IsoCode { get; set; }
    public string? SubunitName { get; set; }
    public int? SubunitRatio { get; set; }
    /// <summary>
    /// Dates are plain strings, not DateTime, so nothing here parses or validates them.
    /// </summary>
    public string? StartDate { get; set; }
    public string? EndDate { get; set; }
    public string? ConversionNotes { get; set; }
}
