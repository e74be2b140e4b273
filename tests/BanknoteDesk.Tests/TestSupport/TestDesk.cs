/*
 * Builds a throwaway catalogue environment for a test: a unique temp folder, a service container
 * whose two SQLite contexts point at files inside it, and the data services. The constructor must
 * run its steps in order: create the catalogue schema, seed five banknote types, rebuild the
 * search table from the saved rows, then create the user schema. Tests resolve services through
 * Get, and each resolved context is a new instance. Dispose releases the container and pooled
 * connections before deleting the folder, because open SQLite files block the delete.
 */
using BanknoteDesk.Core;
using BanknoteDesk.Core.Catalogue;
using BanknoteDesk.Core.Collection;
using BanknoteDesk.Core.Dashboard;
using BanknoteDesk.Core.Entities;
using BanknoteDesk.Core.Export;
using BanknoteDesk.Core.Search;
using BanknoteDesk.Core.Trays;
using BanknoteDesk.Data;
using BanknoteDesk.Services.Catalogue;
using BanknoteDesk.Services.Collection;
using BanknoteDesk.Services.Dashboard;
using BanknoteDesk.Services.Export;
using BanknoteDesk.Services.Search;
using BanknoteDesk.Services.Trays;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace BanknoteDesk.Tests.TestSupport;

/// <summary>Tests that switch CatalogTerms.IsEnglishProvider run here, one at a time; they restore it.</summary>
[CollectionDefinition(Name, DisableParallelization = true)]
public class EnglishCollection { public const string Name = "CatalogTerms.English"; }

/// <summary>
/// A temp folder with real SQLite catalogue and user files (EnsureCreated), five seeded notes with
/// the search table built, and the data services registered as ServiceConfiguration registers them.
/// Sorted by denomination then title: IT1, CH10, F50, F100, T100 (inserted in another order).
/// </summary>
public sealed class TestDesk : IDisposable
{
    /// <summary>
    /// Ids come from G, so F100 is 00000000-0000-0000-0000-000000000003; SearchServiceTests reads
    /// the last four characters ("0003") back as the number 3.
    /// </summary>
    public static readonly Guid T100 = G(1), F50 = G(2), F100 = G(3), CH10 = G(4), IT1 = G(5);
    /// <summary>
    /// Each TestDesk gets its own new directory, so parallel or repeated instances never share
    /// database files.
    /// </summary>
    public string Folder { get; } = Directory.CreateTempSubdirectory("banknotedesk-tests-").FullName;
    private readonly ServiceProvider _sp;

    public TestDesk()
    {
        var s = new ServiceCollection();
        // Context lifetime Transient, options lifetime Singleton: every Get returns a new context
        // the caller must dispose, while the connection options are built once.
        s.AddDbContext<CatalogDbContext>(o => o.UseSqlite($"Data Source={Path.Combine(Folder, "catalog.sqlite")}"), ServiceLifetime.Transient, ServiceLifetime.Singleton);
        s.AddDbContext<UserDbContext>(o => o.UseSqlite($"Data Source={Path.Combine(Folder, "user.sqlite")}"), ServiceLifetime.Transient, ServiceLifetime.Singleton);
        s.AddTransient<IEditorialOverrideService, EditorialOverrideService>();
        s.AddTransient<CoinTypeResolver>();
        s.AddTransient<ISearchService, CoinSearchService>();
        s.AddTransient<IDashboardService, DashboardService>();
        s.AddTransient<ITickerInsightsService, TickerInsightsService>();
        s.AddTransient<ICatalogueService, CatalogueService>();
        s.AddTransient<IWishlistService, WishlistService>();
        s.AddTransient<ICollectionService, CollectionService>();
        s.AddTransient<IExportService, CsvExportService>();
        s.AddTransient<ITrayService, TrayService>();
        _sp = s.BuildServiceProvider();

        // The using declaration disposes this context when the constructor ends, after seeding and
        // indexing.
        using var catalog = Get<CatalogDbContext>();
        catalog.Database.EnsureCreated();
        Seed(catalog);
        // Runs after Seed has called SaveChanges, so the index is built from rows already written
        // to the file.
        BanknoteTypeSearchIndex.Rebuild(catalog);
        using var user = Get<UserDbContext>();
        user.Database.EnsureCreated();
    }

    /// <summary>
    /// GetRequiredService throws InvalidOperationException for a type that was never registered,
    /// rather than returning null.
    /// </summary>
    public T Get<T>() where T : notnull => _sp.GetRequiredService<T>();

    /// <summary>
    /// A null typeId adds an item that is not linked to any catalogue type; status defaults to
    /// Collection.
    /// </summary>
    public Task<Guid> AddItemAsync(Guid? typeId, CollectionStatus status = CollectionStatus.Collection, decimal? value = null)
        => Get<ICollectionService>().AddAsync(new CollectionItem { CatalogItemId = typeId, Status = status, EstimatedValue = value });

    public void Dispose()
    {
        // The provider is disposed first so that its contexts release their connections before the
        // pools are cleared.
        _sp.Dispose();
        // Pooled connections keep the SQLite files open, and while they are open the recursive
        // delete below can fail.
        SqliteConnection.ClearAllPools();
        Directory.Delete(Folder, true);
    }

    /// <summary>
    /// D12 pads n to twelve digits, e.g. 4 becomes 000000000004; a number with more than twelve
    /// digits makes the string too long, and the Guid constructor throws.
    /// </summary>
    private static Guid G(int n) => new($"00000000-0000-0000-0000-{n:D12}");

    private static void Seed(CatalogDbContext db)
    {
        // Only Switzerland has an English name, which the search test matches with "switzerland";
        // Italy is inactive.
        Country fr = new() { NameFr = "France" }, ch = new() { NameFr = "Suisse", NameEn = "Switzerland" };
        Country es = new() { NameFr = "Espagne" }, it = new() { NameFr = "Italie", IsActive = false };
        Issuer bdf = new() { Name = "Banque de France" }, tresor = new() { Name = "Trésor" };
        Issuer bns = new() { Name = "Banque nationale suisse" }, rit = new() { Name = "Royaume d'Italie" };
        // The large-format period sorts first (SortOrder 0) although it is declared second.
        HistoricalPeriod small = new() { NameFr = "Billets petit format (depuis 1929)", SortOrder = 1 };
        HistoricalPeriod large = new() { NameFr = "Billets grand format (avant 1929)", SortOrder = 0 };
        // Spain has no banknote type and is added on its own; the other countries, issuers and
        // periods are saved because EF Core tracks every entity reachable from the added types and
        // definitions.
        db.Countries.Add(es);
        // signature is searchable and tied to France, so "gargam" finds F50 and F100; couleur is
        // filterable only, so "jaune" finds nothing; papier is neither.
        db.AttributeDefinitions.AddRange(
            new AttributeDefinition { Key = "signature", LabelFr = "Signature", Country = fr, IsFilterable = true, IsSearchable = true, SortOrder = 1 },
            new AttributeDefinition { Key = "couleur", LabelFr = "Couleur", IsFilterable = true },
            new AttributeDefinition { Key = "papier", LabelFr = "Papier" });
        BanknoteAttribute A(string k, string v) => new() { Key = k, Value = v };
        // The types are inserted as T100, F50, F100, CH10, IT1, which differs from the
        // denomination-then-title order, so tests that expect sorted results depend on the sort
        // rather than on insertion order.
        db.BanknoteTypes.AddRange(
            new BanknoteType { Id = T100, Title = "Bon du Trésor", Country = fr, Issuer = tresor, BanknoteCategory = BanknoteCategory.Tresor,
                DenominationValue = 100, DenominationDisplay = "100 francs", IssueStartDate = "1871", HistoricalPeriod = large,
                PrimarySubject = "Marianne", RarityLevel = RarityLevel.Rare },
            new BanknoteType { Id = F50, Title = "50 francs Henri IV", Country = fr, Issuer = bdf, DenominationValue = 50,
                DenominationDisplay = "50 francs", IssueStartDate = "1959", HistoricalPeriod = small, SeriesName = "Bonaparte",
                PrimarySubject = "Henri IV", WidthMm = 150, HeightMm = 80,
                Attributes = [A("signature", "Gargam")], Variants = [new() { VariantCode = "A" }] },
            new BanknoteType { Id = F100, Title = "100 francs Bonaparte", Country = fr, Issuer = bdf, DenominationValue = 100,
                DenominationDisplay = "100 francs", IssueStartDate = "1959", IssueEndDate = "1964", HistoricalPeriod = small,
                SeriesName = "Bonaparte", PrimarySubject = "Bonaparte", WidthMm = 172, HeightMm = 92, Material = "Papier",
                Attributes = [A("signature", "Gargam"), A("couleur", "bleu")],
                Variants = [new() { VariantCode = "A" }, new() { VariantCode = "B" }],
                ReferenceNumbers = [new() { ReferenceNumber = "F.37", CatalogReference = new() { Name = "Fayette" } }],
                Media = [new() { Side = BanknoteSide.Front, FilePath = "f100-front.jpg" }, new() { Side = BanknoteSide.Back, FilePath = "f100-back.jpg" }] },
            new BanknoteType { Id = CH10, Title = "10 francs Le Corbusier", Country = ch, Issuer = bns, BanknoteCategory = BanknoteCategory.NationalIssue,
                DenominationValue = 10, DenominationDisplay = "10 francs", IssueStartDate = "1997-2016", WidthMm = 126, HeightMm = 74,
                Attributes = [A("couleur", "jaune")], Media = [new() { Side = BanknoteSide.Back, FilePath = "ch10-back.jpg" }] },
            new BanknoteType { Id = IT1, Title = "1 lira", Country = it, Issuer = rit, BanknoteCategory = BanknoteCategory.NationalIssue,
                DenominationValue = 1, DenominationDisplay = "1 lira", IssueStartDate = "1894", RarityLevel = RarityLevel.Rare });
        // A single SaveChanges writes the whole graph in one transaction.
        db.SaveChanges();
    }
}
