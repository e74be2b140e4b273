/*
 * Builds collection statistics by loading every owned item once, at construction, and turning it
 * into formatted totals and chart rows. LoadAsync sets the string properties, then refills the
 * five bound collections using Bars for frequency rankings, ClassifyPeriod for each item's slice,
 * and Fill to replace list contents. All figures use the localizer culture in effect when the load
 * runs.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using BanknoteDesk.Core;
using BanknoteDesk.Core.Catalogue;
using BanknoteDesk.Core.Collection;
using BanknoteDesk.Core.Dashboard;
using CommunityToolkit.Mvvm.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;
using BanknoteDesk.App.Services;
using L = BanknoteDesk.App.Services.L;
using DeskSuite.Localization;
using BanknoteDesk.Core.Entities;

namespace BanknoteDesk.App.ViewModels;

/// <summary>
/// Statistiques de collection : toutes les agrégations sont calculées en mémoire à partir des
/// objets de la collection. Une collection vide donne <see cref="IsEmpty"/> et des totaux à zéro.
/// Les classements ne retiennent que les premières entrées.
/// </summary>
public partial class StatisticsViewModel : ViewModelBase
{
    private readonly ICollectionService _collection;
    private readonly ICatalogueService _catalogue;
    private readonly NavigationService _navigation;
    private readonly IServiceProvider _sp;

    // Couleur stable par catégorie.
    private static readonly Dictionary<BanknoteCategory, string> CategoryColors = new()
    {
        [BanknoteCategory.BanqueDeFrance] = "#2C7FDC",
        [BanknoteCategory.Tresor] = "#86BB78",
        [BanknoteCategory.Assignat] = "#F16D50",
        [BanknoteCategory.NationalIssue] = "#67AEF1",
        [BanknoteCategory.Exceptional] = "#C2A15A",
        [BanknoteCategory.EssaySpecimen] = "#9C7BD1",
        [BanknoteCategory.Unknown] = "#C7CDD6",
    };

    /// <summary>
    /// Read on each access, so every figure uses the culture current when LoadAsync runs.
    /// </summary>
    private static CultureInfo Culture => Localizer.Current.Culture;

    [ObservableProperty] private bool _isEmpty = true;
    [ObservableProperty] private string _collectionCount = "0";
    [ObservableProperty] private string _purchaseTotal = "0 €";
    [ObservableProperty] private string _estimatedTotal = "0 €";
    [ObservableProperty] private string _catalogueCount = "0";
    [ObservableProperty] private string _authorityCount = "0";
    [ObservableProperty] private string _countryCount = "0";

    public ObservableCollection<PeriodSlice> ByPeriod { get; } = new();
    public ObservableCollection<StatBar> ByMetal { get; } = new();
    public ObservableCollection<StatBar> ByDenomination { get; } = new();
    public ObservableCollection<StatBar> TopAuthorities { get; } = new();
    public ObservableCollection<StatBar> ExpensesByYear { get; } = new();

    public StatisticsViewModel(ICollectionService collection, ICatalogueService catalogue, NavigationService navigation, IServiceProvider sp)
    {
        _collection = collection;
        _catalogue = catalogue;
        _navigation = navigation;
        _sp = sp;
        // Not awaited, so the constructor returns at once and properties keep their initial values
        // until loading finishes.
        _ = LoadAsync();
    }

    private async Task LoadAsync()
    {
        var coins = await _collection.GetAllAsync(default);
        // The catalogue count is independent of the collection, so it is filled even when the
        // collection is empty.
        CatalogueCount = (await _catalogue.CountAsync(null, default)).ToString("N0", Culture);

        IsEmpty = coins.Count == 0;
        CollectionCount = coins.Count.ToString("N0", Culture);
        // Sum over nullable decimals skips unpriced items; N0 rounds to whole units, e.g. 12.50 +
        // 7.60 = 20.10 shows as "20".
        PurchaseTotal = (coins.Sum(c => c.PurchasePrice) ?? 0).ToString("N0", Culture) + " €";
        EstimatedTotal = (coins.Sum(c => c.EstimatedValue) ?? 0).ToString("N0", Culture) + " €";

        // Top autorités, pays, métal et dénomination : tout vient du type de catalogue de chaque objet.
        var auth = coins.Select(c => c.CatalogType?.IssuerLocalized).Where(NotEmpty).ToList()!;
        var countries = coins.Select(c => c.CatalogType?.CountryLocalized).Where(NotEmpty).ToList()!;

        // Distinct compares localized strings exactly; items without a catalogue type or with a
        // blank name were already dropped.
        AuthorityCount = auth.Distinct().Count().ToString("N0", Culture);
        CountryCount = countries.Distinct().Count().ToString("N0", Culture);

        Fill(TopAuthorities, Bars(auth!, 6));
        Fill(ByMetal, Bars(coins.Select(c => c.CatalogType?.MaterialLocalized).Where(NotEmpty)!, 6));
        Fill(ByDenomination, Bars(coins.Select(c => c.CatalogType?.DenominationLocalized).Where(NotEmpty)!, 6));

        // Répartition par période historique : période renseignée -> son nom, sinon la catégorie
        // du billet, sinon « non classé ».
        var classified = coins.Select(c => (Section: ClassifyPeriod(c.CatalogType), Item: c)).ToList();
        // Grouping compares the (Label, Color) tuple by value, so items with the same period or
        // category merge into one slice, largest first.
        var byPeriod = classified.GroupBy(x => x.Section).Select(g => (g.Key, Count: g.Count())).OrderByDescending(x => x.Count).ToList();
        var total = byPeriod.Sum(x => x.Count);
        ByPeriod.Clear();
        // Shares are rounded to one decimal, e.g. 1 of 3 items gives 33.3; total is zero only with
        // no items, when nothing is added.
        foreach (var s in byPeriod)
            ByPeriod.Add(new PeriodSlice(s.Key.Label, s.Count, total == 0 ? 0 : Math.Round(100.0 * s.Count / total, 1), s.Key.Color));

        // Dépenses par année : agrégation par année d'acquisition.
        var byYear = coins.Where(c => c.PurchaseDate.HasValue)
            .GroupBy(c => c.PurchaseDate!.Value.Year)
            .Select(g => (Year: g.Key, Total: g.Sum(c => c.PurchasePrice ?? 0m)))
            .OrderBy(x => x.Year).ToList();
        // Undated items are excluded, and an unpriced dated item adds 0 to its year. Checking
        // yearMax avoids a decimal division by zero, which would throw; totals of 500 and 250 give
        // bars of 100 and 50.
        var yearMax = byYear.Count > 0 ? byYear.Max(x => x.Total) : 0m;
        ExpensesByYear.Clear();
        foreach (var y in byYear)
            ExpensesByYear.Add(new StatBar(y.Year.ToString(), y.Total.ToString("N0", Culture) + " €",
                yearMax == 0 ? 0 : (double)(100 * y.Total / yearMax)));
    }

    /// <summary>
    /// Counts identical strings, keeps the most frequent and scales each bar against the top count:
    /// counts 4, 2, 1 give 100, 50, 25. The sort is stable, so ties keep first-seen order.
    /// </summary>
    private static List<StatBar> Bars(IEnumerable<string> values, int take)
    {
        var groups = values.GroupBy(v => v).Select(g => (Key: g.Key, Count: g.Count())).OrderByDescending(x => x.Count).Take(take).ToList();
        var max = groups.Count > 0 ? groups.Max(x => x.Count) : 1;
        return groups.Select(g => new StatBar(g.Key, g.Count.ToString(Culture), max == 0 ? 0 : g.Count * 100.0 / max)).ToList();
    }

    /// <summary>
    /// Clearing then adding one item at a time gives bound views a reset followed by one add
    /// notification per item.
    /// </summary>
    private static void Fill(ObservableCollection<StatBar> target, List<StatBar> items)
    {
        target.Clear();
        foreach (var b in items) target.Add(b);
    }

    private static bool NotEmpty(string? s) => !string.IsNullOrWhiteSpace(s);

    private static string? First(string? a, string? b) => string.IsNullOrWhiteSpace(a) ? b : a;

    // Période historique renseignée -> nom localisé de la période ; sinon, une catégorie connue
    // compte par catégorie ; n'est rangé « non classé » que si rien de tout cela.
    private static (string Label, string Color) ClassifyPeriod(BanknoteType? type)
    {
        // An untyped item shares the unclassified slice with typed items that have no period or
        // category, since both cases return the same tuple.
        if (type is null)
            return (L.T("StatUnknown"), CategoryColors[BanknoteCategory.Unknown]);

        // The test reads the French name but shows the localized one; every period slice uses the
        // Unknown grey.
        if (!string.IsNullOrWhiteSpace(type.HistoricalPeriod?.NameFr))
            return (type.HistoricalPeriod!.NameLocalized, CategoryColors[BanknoteCategory.Unknown]);
        if (type.BanknoteCategory != BanknoteCategory.Unknown)
            return (CatalogTerms.CategoryPlural(type.BanknoteCategory),
                CategoryColors.TryGetValue(type.BanknoteCategory, out var c) ? c : CategoryColors[BanknoteCategory.Unknown]);
        return (L.T("StatUnknown"), CategoryColors[BanknoteCategory.Unknown]);
    }
}
