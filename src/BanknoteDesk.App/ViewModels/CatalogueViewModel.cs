/*
 * Drives a banknote catalogue browsing screen: filter pickers, paged or free-text results, a
 * detail pane and an image zoom. The constructor starts a load that fills the option lists,
 * applies any preset country, builds the attribute filters for that country, loads the user's own
 * images and wishlist, and then runs the first query. Each filter change resets to the first page
 * and calls ReloadAsync, which builds a CatalogueFilter and fetches either search hits or a count
 * plus one page. Most catalogue and collection queries wait on one single-permit semaphore so they
 * run one at a time. A reload counter lets only the newest reload publish its results.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DeskSuite.Localization;
using BanknoteDesk.App.Services;
using BanknoteDesk.Core;
using BanknoteDesk.Core.BanknoteCatalog;
using BanknoteDesk.Core.Catalogue;
using BanknoteDesk.Core.Collection;
using BanknoteDesk.Core.Entities;
using BanknoteDesk.Core.Search;
using Microsoft.Extensions.DependencyInjection;

namespace BanknoteDesk.App.ViewModels;

public partial class CatalogueViewModel : ViewModelBase
{
    /// <summary>
    /// Caps the free-text search results and doubles as the numeric value of the "100" page size.
    /// </summary>
    private const int SearchLimit = 100;

    private readonly ICatalogueService _catalogue;
    private readonly ISearchService _search;
    private readonly ICollectionService _collection;
    private readonly IWishlistService _wishlist;
    private readonly IServiceProvider _sp;
    private readonly NavigationService _navigation;
    /// <summary>
    /// Maps a catalogue type id to the file path of the user's own front image, taken from their
    /// collection. Result items use it in place of catalogue images.
    /// </summary>
    private readonly Dictionary<Guid, string> _userObv = new();
    /// <summary>
    /// Maps a catalogue type id to the file path of the user's own back image. It is filled
    /// separately from the front map, so each map can have ids the other lacks.
    /// </summary>
    private readonly Dictionary<Guid, string> _userRev = new();
    private HashSet<Guid> _wantedIds = new();
    /// <summary>
    /// Single permit: every catalogue or collection query below waits here first, so two queries
    /// never overlap.
    /// </summary>
    private readonly SemaphoreSlim _dbGate = new(1, 1);

    /// <summary>
    /// Incremented by each ReloadAsync call; a reload that sees a newer value has been superseded
    /// and drops its results.
    /// </summary>
    private int _reloadToken;
    /// <summary>
    /// Zero-based page index; every filter change sets it back to 0.
    /// </summary>
    private int _page;
    /// <summary>
    /// Count returned by the last non-search reload; paging buttons and the summary are computed
    /// from it.
    /// </summary>
    private int _total;
    /// <summary>
    /// Id of the type last loaded into the detail pane, used by the full-sheet and
    /// add-to-collection commands.
    /// </summary>
    private Guid? _detailId;
    private string? _presetCountry;
    /// <summary>
    /// Set once InitAsync has filled the options; until then Preset only stores the country.
    /// </summary>
    private bool _optionsLoaded;

    [ObservableProperty] private string _query = "";
    [ObservableProperty] private bool _isListView;
    [ObservableProperty] private string _resultSummary = "";
    [ObservableProperty] private string _pageInfo = "";
    [ObservableProperty] private bool _canPrev;
    [ObservableProperty] private bool _canNext;
    [ObservableProperty] private bool _isBusy;

    private static readonly BanknoteCategory[] CategoryOrder =
    {
        BanknoteCategory.BanqueDeFrance, BanknoteCategory.Tresor, BanknoteCategory.Assignat,
        BanknoteCategory.NationalIssue, BanknoteCategory.Exceptional, BanknoteCategory.EssaySpecimen,
    };

    /// <summary>
    /// Translates the category picker's display label back to its enum; the "all categories" label
    /// has no entry, so it maps to no category filter.
    /// </summary>
    private readonly Dictionary<string, BanknoteCategory> CategoryMap =
        CategoryOrder.ToDictionary(c => CatalogTerms.Category(c), c => c);

    public ObservableCollection<CountryOption> CountryOptions { get; } = new();

    [ObservableProperty] private CountryOption? _selectedCountryOption;

    public ObservableCollection<AttributeFilterViewModel> AttributeFilters { get; } = new();

    /// <summary>« Plus de filtres » : section repliée par défaut (quelques filtres suffisent souvent).</summary>
    [ObservableProperty] private bool _showMoreFilters;

    /// <summary>Vrai s'il existe au moins un critère libre pour le pays courant.</summary>
    [ObservableProperty] private bool _hasAttributeFilters;

    public ObservableCollection<string> PageSizeOptions { get; } = new()
        { "25", "50", "100", L.T("CatPageSizeAll") };
    [ObservableProperty] private string _selectedPageSize = "25";

    private static string PageSizeAll => L.T("CatPageSizeAll");

    /// <summary>
    /// Example: "50" gives 50, "100" gives SearchLimit (100), the localized "all" label gives
    /// int.MaxValue, and any other text falls back to 25.
    /// </summary>
    private int CurrentPageSize => SelectedPageSize switch
    {
        "50" => 50,
        "100" => SearchLimit,
        _ when SelectedPageSize == PageSizeAll => int.MaxValue,
        _ => 25,
    };

    private static string AllCategories => L.T("CatAllCategories");
    public ObservableCollection<string> CategoryOptions { get; } = new(
        new[] { AllCategories }.Concat(CategoryOrder.Select(c => CatalogTerms.Category(c))));

    [ObservableProperty] private string _selectedCategory = L.T("CatAllCategories");

    private static string AllMaterials => L.T("CatAllMaterials");
    public ObservableCollection<string> MaterialOptions { get; } = new() { AllMaterials };

    [ObservableProperty] private string _selectedMaterial = L.T("CatAllMaterials");

    private static string AllDenominations => L.T("CatAllDenominations");
    public ObservableCollection<string> DenominationOptions { get; } = new() { AllDenominations };

    [ObservableProperty] private string _selectedDenomination = L.T("CatAllDenominations");

    private static string AllAuthorities => L.T("CatAllIssuers");
    public ObservableCollection<AuthorityOption> AuthorityOptions { get; } = new();

    [ObservableProperty] private AuthorityOption? _selectedAuthorityOption;

    private static string AllPeriods => L.T("CatAllPeriods");
    public ObservableCollection<string> PeriodOptions { get; } = new() { AllPeriods };

    [ObservableProperty] private string _selectedPeriod = L.T("CatAllPeriods");

    // Détail
    [ObservableProperty] private bool _detailVisible;
    [ObservableProperty] private int _detailTab;
    [ObservableProperty] private string _detailTitle = "";
    [ObservableProperty] private string _detailSubtitle = "";
    [ObservableProperty] private string _detailDescription = "";
    [ObservableProperty] private bool _hasDetailDescription;
    [ObservableProperty] private string _detailAuthority = "—";
    [ObservableProperty] private string _detailCountry = "—";
    [ObservableProperty] private string _detailDate = "—";
    [ObservableProperty] private string _detailMaterial = "—";
    [ObservableProperty] private string _detailReference = "—";
    [ObservableProperty] private string _detailObverseLegend = "";
    [ObservableProperty] private string _detailReverseLegend = "";
    [ObservableProperty] private string? _detailObverseImagePath;
    [ObservableProperty] private string? _detailReverseImagePath;
    [ObservableProperty] private bool _detailHasReverse;
    [ObservableProperty] private bool _detailHasImage;

    [ObservableProperty] private bool _zoomVisible;
    [ObservableProperty] private string? _zoomImagePath;

    public ObservableCollection<CoinTypeListItem> Items { get; } = new();

    // Dénominations françaises de la base : un libellé affiché n'est connu qu'ici en anglais,
    // or le filtre porte sur la valeur enregistrée. On retrouve donc l'original par correspondance.
    private readonly List<string> _denominationsFr = new();

    /// <summary>
    /// InitAsync is not awaited, so the option lists and first results fill in after construction
    /// returns.
    /// </summary>
    public CatalogueViewModel(ICatalogueService catalogue, ISearchService search,
        ICollectionService collection, IWishlistService wishlist, IServiceProvider sp,
        NavigationService navigation)
    {
        _catalogue = catalogue;
        _search = search;
        _collection = collection;
        _wishlist = wishlist;
        _sp = sp;
        _navigation = navigation;
        _ = InitAsync();
    }

    /// <summary>
    /// Runs once from the constructor; the order matters because the preset needs the country
    /// options, and the first reload needs the filters and image overlays in place.
    /// </summary>
    private async Task InitAsync()
    {
        // Listes fixes : on les seme d'abord, puis on complete avec ce qui est en base.
        AddOptions(MaterialOptions, MaterialCatalog.All.Select(CatalogTerms.Material), Array.Empty<string>());

        // Dénominations : en personnalisées (toujours françaises), sans doublon avec les standard.
        _denominationsFr.AddRange(DenominationCatalog.All.Concat(await _catalogue.GetDenominationsAsync()));
        // Options hold display text, while _denominationsFr keeps the stored values so
        // DenominationFromDisplay can map a chosen label back.
        AddOptions(DenominationOptions, DenominationCatalog.All.Select(d => CatalogTerms.Text(d)),
            (await _catalogue.GetDenominationsAsync()).Select(d => CatalogTerms.Text(d)));
        AddOptions(PeriodOptions, Array.Empty<string>(),
            (await _catalogue.GetPeriodsAsync()).Select(p => CatalogTerms.Period(p)));

        await BuildCountryOptionsAsync();
        await BuildAuthorityOptionsAsync();
        // From here on Preset applies a country immediately instead of waiting.
        _optionsLoaded = true;
        ApplyPreset();
        // The attribute filters are built after the preset country is applied. Setting the country
        // also starts its own rebuild through OnSelectedCountryOptionChanged; the gate runs the two
        // one after the other.
        await _dbGate.WaitAsync();
        try { await RebuildAttributeFiltersAsync(); } finally { _dbGate.Release(); }
        await _dbGate.WaitAsync();
        try { await LoadCollectionOverlaysAsync(); } finally { _dbGate.Release(); }
        await ReloadAsync();
    }

    /// <summary>Choix pays, avec le nombre de types : un pays vide n'apporte rien à l'utilisateur.</summary>
    private async Task BuildCountryOptionsAsync()
    {
        // The list is filled once unordered and then rebuilt, so the "all" entry stays first and
        // only the real countries are sorted.
        CountryOptions.Clear();
        var all = new CountryOption(null, 0, IsAll: true);
        CountryOptions.Add(all);
        foreach (var facet in await _catalogue.GetCountryFacetsAsync())
            CountryOptions.Add(new CountryOption(facet.Value, facet.Count));

        // Les plus garnis d'abord : c'est là qu'est la collection.
        var ordered = CountryOptions.Skip(1)
            .OrderByDescending(o => o.Count)
            .ThenBy(o => o.Label, StringComparer.Create(Localizer.Current.Culture, true))
            .ToList();
        CountryOptions.Clear();
        CountryOptions.Add(all);
        foreach (var option in ordered) CountryOptions.Add(option);
        // When this differs from the current value, the change handler rebuilds the attribute
        // filters and reloads.
        SelectedCountryOption = all;
    }

    /// <summary>Reconstruit les critères libres pour le pays affiché.</summary>
    private async Task RebuildAttributeFiltersAsync()
    {
        AttributeFilters.Clear();
        // A null country value asks for the definitions of the whole catalogue.
        var definitions = await _catalogue.GetFilterableAttributeDefinitionsAsync(SelectedCountryValue);
        foreach (var definition in definitions)
        {
            // Catalogue imposé (point élargi) : ses valeurs autorisées priment sur l'inventaire en base.
            var values = !string.IsNullOrWhiteSpace(definition.AllowedValues)
                ? definition.AllowedValues.Split('|', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                : (await _catalogue.GetAttributeValuesAsync(definition.Key)).ToArray();
            // Each filter gets its own callback, so changing any attribute value goes back to page
            // one and reloads.
            void OnChanged() { _page = 0; _ = ReloadAsync(); }
            AttributeFilters.Add(new AttributeFilterViewModel(definition.Key, definition.LabelLocalized, values, OnChanged));
        }
        HasAttributeFilters = AttributeFilters.Count > 0;
    }

    private async Task LoadCollectionOverlaysAsync()
    {
        _userObv.Clear();
        _userRev.Clear();
        foreach (var item in await _collection.GetAllAsync())
        {
            // Collection items not linked to a catalogue type are skipped.
            if (item.CatalogItemId is not { } id) continue;
            // The first collection item for a type supplies its front image: a front-side image if
            // there is one, or else any image. Later copies do not replace it.
            if (!_userObv.ContainsKey(id))
            {
                var img = item.Media.FirstOrDefault(i => i.Side == BanknoteSide.Front) ?? item.Media.FirstOrDefault();
                if (img is not null) _userObv[id] = img.FilePath;
            }
            // The back image is looked up on its own: if the first copy has no back image, a later
            // copy's back image is used.
            if (!_userRev.ContainsKey(id) &&
                item.Media.FirstOrDefault(i => i.Side == BanknoteSide.Back) is { } rev)
                _userRev[id] = rev.FilePath;
        }

        var wanted = await _wishlist.GetWantedIdsAsync();
        _wantedIds = wanted.ToHashSet();
    }

    private async Task BuildAuthorityOptionsAsync()
    {
        // No fixed issuer list exists, so the options come only from the database.
        var canonical = Array.Empty<string>();
        IReadOnlyList<string> fromDb;
        await _dbGate.WaitAsync();
        try { fromDb = await _catalogue.GetIssuersAsync(); } finally { _dbGate.Release(); }
        var issuers = UnionOrdered(canonical, fromDb, sort: true);

        AuthorityOptions.Clear();
        // The "all issuers" entry stays first; SelectedAuthorityValue turns it into no issuer
        // filter.
        var header = new AuthorityOption(AllAuthorities, IsHeader: false, null, null);
        AuthorityOptions.Add(header);
        foreach (var a in issuers)
            AuthorityOptions.Add(new AuthorityOption(a, false, null, null));
        SelectedAuthorityOption = header;
    }

    /// <summary>Union des valeurs canoniques et de celles déjà en base. Ordre respecté, doublons écartés.</summary>
    private static List<string> UnionOrdered(IEnumerable<string> canonical, IEnumerable<string> fromDb, bool sort)
    {
        // Values are trimmed and compared without case, and the first spelling wins; for example "
        // Banque " and "banque" give the single entry "Banque".
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var ordered = new List<string>();
        foreach (var value in canonical.Concat(fromDb))
        {
            if (string.IsNullOrWhiteSpace(value) || !seen.Add(value.Trim())) continue;
            ordered.Add(value.Trim());
        }
        // The sort uses the current culture and ignores case.
        if (sort)
            ordered.Sort(StringComparer.Create(Localizer.Current.Culture, true));
        return ordered;
    }

    private static void AddOptions(ObservableCollection<string> target, IEnumerable<string> canonical, IEnumerable<string> fromDb)
    {
        // The set starts with what the target already holds, so the leading "all" entry is never
        // added twice. Values are compared untrimmed but without case.
        var seen = new HashSet<string>(target, StringComparer.OrdinalIgnoreCase);
        foreach (var value in canonical.Concat(fromDb))
        {
            if (string.IsNullOrWhiteSpace(value) || !seen.Add(value)) continue;
            target.Add(value);
        }
    }

    private CancellationTokenSource? _debounceCts;

    /// <summary>
    /// Each call cancels the previous wait, so a burst of keystrokes triggers only one reload, 180
    /// ms after the last one.
    /// </summary>
    private async void DebouncedReload()
    {
        _debounceCts?.Cancel();
        var cts = _debounceCts = new CancellationTokenSource();
        try { await Task.Delay(180, cts.Token); }
        catch (TaskCanceledException) { return; }
        // Checks cancellation again, in case a newer call cancelled this source after the delay
        // completed.
        if (!cts.IsCancellationRequested) await ReloadAsync();
    }

    /// <summary>
    /// Only the text query is debounced; picker changes reload immediately.
    /// </summary>
    partial void OnQueryChanged(string value) { _page = 0; DebouncedReload(); }
    partial void OnSelectedCategoryChanged(string value) { _page = 0; _ = ReloadAsync(); }
    partial void OnSelectedMaterialChanged(string value) { _page = 0; _ = ReloadAsync(); }
    partial void OnSelectedDenominationChanged(string value) { _page = 0; _ = ReloadAsync(); }
    partial void OnSelectedAuthorityOptionChanged(AuthorityOption? value) { _page = 0; _ = ReloadAsync(); }
    partial void OnSelectedPeriodChanged(string value) { _page = 0; _ = ReloadAsync(); }

    // Changer de pays reconstruit les critères libres : on attend que ce soit fini
    // avant de relancer la requête, sinon on filtre avec les anciens critères.
    partial void OnSelectedCountryOptionChanged(CountryOption? value)
    {
        _page = 0;
        _ = OnCountryChangedAsync();
    }

    private async Task OnCountryChangedAsync()
    {
        await _dbGate.WaitAsync();
        try { await RebuildAttributeFiltersAsync(); } finally { _dbGate.Release(); }
        await ReloadAsync();
    }

    [RelayCommand]
    private void ToggleMoreFilters() => ShowMoreFilters = !ShowMoreFilters;

    /// <summary>Valeur de pays envoyée au serveur (null = tout le catalogue).</summary>
    private string? SelectedCountryValue => SelectedCountryOption is { IsAll: false } o ? o.Name : null;
    partial void OnSelectedPageSizeChanged(string value) { _page = 0; _ = ReloadAsync(); }

    /// <summary>Critères libres du pays courant, pour le filtre serveur.</summary>
    private IReadOnlyDictionary<string, string>? BuildAttributeFilters()
    {
        var filters = new Dictionary<string, string>();
        foreach (var filter in AttributeFilters)
            if (filter.ActiveValue is { } value) filters[filter.Key] = value;
        return filters.Count > 0 ? filters : null;
    }

    /// <summary>
    /// The header entry and any entry whose text equals the "all issuers" label give no issuer
    /// filter.
    /// </summary>
    private string? SelectedAuthorityValue =>
        SelectedAuthorityOption is { IsHeader: false, Text: var t } && t != AllAuthorities ? t : null;

    private CatalogueFilter BuildFilter()
    {
        // A category or period carried by the selected authority option takes precedence over the
        // category and period pickers.
        var category = SelectedAuthorityOption?.CategoryFilter
                       ?? (CategoryMap.TryGetValue(SelectedCategory, out var c) ? c : (BanknoteCategory?)null);
        return new CatalogueFilter(
            Category: category,
            Country: SelectedCountryValue, Issuer: SelectedAuthorityValue,
            Denomination: SelectedDenomination == AllDenominations ? null : DenominationFromDisplay(SelectedDenomination),
            Period: SelectedAuthorityOption?.PeriodFilter
                    ?? (SelectedPeriod == AllPeriods ? null : CatalogTerms.PeriodFromDisplay(SelectedPeriod)),
            Rarity: null,
            Attributes: BuildAttributeFilters());
    }

    /// <summary>Remonte un libellé affiché vers la valeur de base (le seul cas : les dénominations françaises en anglais).</summary>
    private string DenominationFromDisplay(string display) =>
        CatalogTerms.English
            ? _denominationsFr.FirstOrDefault(d => CatalogTerms.Text(d) == display) ?? display
            : display;

    /// <summary>Applique le pays prévu, dès que les options sont chargées.</summary>
    public void Preset(string country)
    {
        // Before the options are loaded, the country is stored and applied by InitAsync.
        _presetCountry = country;
        if (_optionsLoaded) ApplyPreset();
    }

    private void ApplyPreset()
    {
        // An unknown country leaves the current selection; the preset is cleared either way, so it
        // applies only once.
        if (_presetCountry is { } country)
            SelectedCountryOption =
                CountryOptions.FirstOrDefault(o => o.Name == country) ?? SelectedCountryOption;
        _presetCountry = null;
    }

    [RelayCommand]
    private void ResetFilters()
    {
        // The first country option is the "all" entry. Each setter whose value changes starts its
        // own reload through its change handler.
        SelectedCountryOption = CountryOptions.FirstOrDefault();
        SelectedCategory = AllCategories;
        SelectedMaterial = AllMaterials;
        SelectedDenomination = AllDenominations;
        SelectedAuthorityOption = AuthorityOptions.FirstOrDefault();
        SelectedPeriod = AllPeriods;
        foreach (var filter in AttributeFilters) filter.Reset();
    }

    /// <summary>
    /// A non-blank query ignores every filter and paging and returns up to SearchLimit hits.
    /// Otherwise the filter is counted and one page is fetched.
    /// </summary>
    private async Task ReloadAsync()
    {
        var token = ++_reloadToken;
        IsBusy = true;
        try
        {
            var searching = !string.IsNullOrWhiteSpace(Query);
            var filter = BuildFilter();
            var pageSize = CurrentPageSize;

            // Un DbContext par instance et pas de concurrence autorisée : on sérialise les accès base.
            await _dbGate.WaitAsync();
            IReadOnlyList<BanknoteType> types;
            try
            {
                // Rechecked after the wait, so a superseded call does not query at all.
                if (token != _reloadToken) return;
                if (searching)
                {
                    types = await _search.SearchBanknoteTypesAsync(Query, SearchLimit, 0);
                }
                else
                {
                    _total = await _catalogue.CountAsync(filter);
                    types = await _catalogue.GetPageAsync(_page * pageSize, pageSize, filter);
                }
            }
            finally
            {
                _dbGate.Release();
            }

            // A newer reload may have started while this one awaited the database; only the newest
            // one fills Items.
            if (token != _reloadToken) return;
            Items.Clear();
            foreach (var t in types)
                Items.Add(new CoinTypeListItem(t,
                    _userObv.TryGetValue(t.Id, out var o) ? o : null,
                    _userRev.TryGetValue(t.Id, out var r) ? r : null,
                    _wantedIds.Contains(t.Id)));

            if (searching)
            {
                ResultSummary = L.F("CatResultsForQuery", Items.Count, Query);
                PageInfo = ""; CanPrev = CanNext = false;
                return;
            }

            // Example: 120 types at 50 per page gives Ceiling(2.4) = 3 pages; on page 0 Prev is
            // off and Next is on. A total of 0 still counts as 1 page.
            var pages = Math.Max(1, (int)Math.Ceiling(_total / (double)pageSize));
            ResultSummary = _total.ToString("N0", Localizer.Current.Culture) + " " + L.T("CatTypesInCatalogue");
            PageInfo = pages == 1 ? $"{Items.Count} {L.T("CatShown")}" : L.F("CatPageOf", _page + 1, pages);
            CanPrev = _page > 0;
            CanNext = _page < pages - 1;
        }
        finally
        {
            // Only the newest reload clears the busy flag, so an older one finishing later does
            // not hide the indicator.
            if (token == _reloadToken) IsBusy = false;
        }
    }

    [RelayCommand] private void ShowGrid() => IsListView = false;
    [RelayCommand] private void ShowList() => IsListView = true;

    [RelayCommand]
    private void NextPage()
    {
        if (!CanNext) return;
        _page++;
        _ = ReloadAsync();
    }

    [RelayCommand]
    private void PrevPage()
    {
        if (!CanPrev) return;
        _page--;
        _ = ReloadAsync();
    }

    [RelayCommand]
    private void SelectTab(string? index)
    {
        // Non-numeric tab arguments are ignored.
        if (int.TryParse(index, out var tab)) DetailTab = tab;
    }

    /// <summary>Description utile d'une fiche : la notice d'identification d'abord, à défaut le résumé.</summary>
    private static string DescriptionOf(BanknoteType t)
        => (string.IsNullOrWhiteSpace(t.HistoricalContext) ? t.CatalogSummary : t.HistoricalContext)?.Trim() ?? "";

    /// <summary>
    /// Marks the clicked item as the only selected one, then loads the type and the user's
    /// collection under the gate. If the type no longer exists, the detail pane is left unchanged.
    /// </summary>
    public async Task SelectAsync(CoinTypeListItem item)
    {
        foreach (var i in Items) i.IsSelected = ReferenceEquals(i, item);
        BanknoteType? t;
        IReadOnlyList<CollectionItem> owned;
        await _dbGate.WaitAsync();
        try
        {
            t = await _catalogue.GetByIdAsync(item.Id);
            owned = t is null ? Array.Empty<CollectionItem>() : await _collection.GetAllAsync();
        }
        finally
        {
            _dbGate.Release();
        }
        if (t is null) return;

        _detailId = t.Id;
        DetailDescription = DescriptionOf(t);
        HasDetailDescription = DetailDescription.Length > 0;
        // Opens on the description tab when there is text, otherwise on tab 1.
        DetailTab = HasDetailDescription ? 0 : 1;
        DetailTitle = string.IsNullOrWhiteSpace(t.Title) ? L.T("PdfBanknoteType") : t.TitleLocalized;
        // Blank parts are left out, so a type with no dates shows only its denomination, with no
        // dangling dash.
        DetailSubtitle = string.Join(" — ",
            new[] { t.DenominationLocalized, CoinFormat.DateRange(t.IssueStartDate, t.IssueEndDate) }
                .Where(s => !string.IsNullOrWhiteSpace(s)));
        DetailAuthority = Dash(t.IssuerLocalized);
        DetailCountry = Dash(t.CountryLocalized);
        DetailDate = Dash(CoinFormat.DateRange(t.IssueStartDate, t.IssueEndDate));
        DetailMaterial = Dash(t.MaterialLocalized);
        DetailReference = Dash(t.ReferenceNumbers.FirstOrDefault()?.ReferenceNumber);
        DetailObverseLegend = t.FrontDescription;
        DetailReverseLegend = t.BackDescription;

        var obv = t.Media.FirstOrDefault(i => i.Side == BanknoteSide.Front) ?? t.Media.FirstOrDefault();
        var rev = t.Media.FirstOrDefault(i => i.Side == BanknoteSide.Back);
        DetailObverseImagePath = obv?.FilePath;
        DetailReverseImagePath = rev?.FilePath;
        DetailHasReverse = rev is not null;

        // The user's own copy of this type, if any, overrides the catalogue images. An owned back
        // image also turns on the reverse view.
        var mine = owned.FirstOrDefault(c => c.CatalogItemId == t.Id);
        if (mine is not null)
        {
            var myObv = mine.Media.FirstOrDefault(i => i.Side == BanknoteSide.Front) ?? mine.Media.FirstOrDefault();
            var myRev = mine.Media.FirstOrDefault(i => i.Side == BanknoteSide.Back);
            if (myObv is not null) DetailObverseImagePath = myObv.FilePath;
            if (myRev is not null) { DetailReverseImagePath = myRev.FilePath; DetailHasReverse = true; }
        }
        DetailHasImage = !string.IsNullOrWhiteSpace(DetailObverseImagePath);
        DetailVisible = true;
    }

    [RelayCommand] private void CloseDetail() => DetailVisible = false;

    [RelayCommand]
    private void ShowZoom(string? path)
    {
        if (string.IsNullOrWhiteSpace(path)) return;
        ZoomImagePath = path;
        ZoomVisible = true;
    }

    [RelayCommand] private void CloseZoom() => ZoomVisible = false;

    /// <summary>
    /// Blank or null values show as an em dash.
    /// </summary>
    private static string Dash(string? v) => string.IsNullOrWhiteSpace(v) ? "—" : v!;

    public async Task ToggleWishlistAsync(CoinTypeListItem item)
    {
        var wanted = !item.IsWanted;
        // The flag on the item is set only after the store succeeds. A failure leaves the
        // displayed state unchanged. The wanted set follows, so a reload shows the same state.
        await _wishlist.SetWantedAsync(item.Id, wanted);
        item.IsWanted = wanted;
        if (wanted) _wantedIds.Add(item.Id); else _wantedIds.Remove(item.Id);
    }

    /// <summary>Supprime un type du catalogue, après confirmation.</summary>
    public async Task DeleteTypeAsync(CoinTypeListItem item)
    {
        // The label joins authority and denomination, leaving out blank parts, for the
        // confirmation text.
        var dialogs = _sp.GetRequiredService<DialogService>();
        var label = string.Join(" — ", new[] { item.Authority, item.Denomination }
            .Where(s => !string.IsNullOrWhiteSpace(s)));
        if (!await dialogs.ConfirmAsync(L.T("CatDeleteTitle"), L.F("CatDeleteConfirm", label))) return;

        await _dbGate.WaitAsync();
        try { await _catalogue.DeleteTypeAsync(item.Id); } finally { _dbGate.Release(); }
        // The list, the detail pane and the total are updated in place rather than by a reload.
        // The total is clamped so it never drops below zero.
        Items.Remove(item);
        if (_detailId == item.Id) DetailVisible = false;
        _total = Math.Max(0, _total - 1);
        _sp.GetRequiredService<NotificationService>().Notify(L.T("CatDeleted"));
    }

    [RelayCommand]
    private void OpenFullFiche()
    {
        // Acts on the type last shown in the detail pane; does nothing before any type has been
        // selected.
        if (_detailId is { } id)
            _navigation.Navigate(ActivatorUtilities.CreateInstance<CoinTypeDetailViewModel>(_sp, id));
    }

    [RelayCommand]
    private void AddDetailToCollection()
    {
        // Opens the collection editor prefilled from the type last shown in the detail pane.
        if (_detailId is { } id)
            _navigation.Navigate(CollectionCoinEditViewModel.Create(_sp, fromCoinTypeId: id));
    }
}
