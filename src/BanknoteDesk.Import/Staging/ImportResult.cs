/*
 * Collects the entities staged by one CSV/JSON import in separate lists, one per entity kind,
 * together with the report for that run, whose Source starts as a fixed label.
 */
using BanknoteDesk.Core.Entities;

namespace BanknoteDesk.Import.Staging;

public class ImportResult
{
    public List<Country> Countries { get; } = new();
    public List<Issuer> Issuers { get; } = new();
    public List<Currency> Currencies { get; } = new();
    public List<HistoricalPeriod> Periods { get; } = new();
    public List<CatalogReference> References { get; } = new();
    public List<Source> Sources { get; } = new();
    public List<SourceLink> SourceLinks { get; } = new();
    public List<BanknoteType> Types { get; } = new();
    public List<AttributeDefinition> AttributeDefinitions { get; } = new();
    public ImportReport Report { get; } = new() { Source = "Import CSV/JSON (§16)" };
}
