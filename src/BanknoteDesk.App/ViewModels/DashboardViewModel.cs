/*
 * Fills the home dashboard from a single statistics snapshot and keeps a "featured" banknote panel
 * in step with the recent-acquisitions strip. The constructor starts LoadAsync, which formats the
 * snapshot into display strings, stores both catalogue-wide and collection-only breakdowns, and
 * calls ApplyScope to copy the selected pair into the bound collections. The featured panel is
 * filled in two stages: first from the strip item, then from a catalogue type record or from the
 * full collection entry, depending on whether the dashboard is catalogue-based. The two featured
 * ids decide what the open, edit and delete commands act on. Other commands navigate, export a PDF
 * report or start a backup.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BanknoteDesk.App.Services;
using BanknoteDesk.Core;
using BanknoteDesk.Core.Backup;
using BanknoteDesk.Core.Collection;
using BanknoteDesk.Core.Dashboard;
using BanknoteDesk.Core.Entities;
using BanknoteDesk.Core.Licensing;
using BanknoteDesk.Core.Pdf;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DeskSuite.Localization;
using Microsoft.Extensions.DependencyInjection;

namespace BanknoteDesk.App.ViewModels;

/// <summary>
/// Accueil — tableau de bord : bloc Collection (valeur estimée), encart Featured,
/// bloc Collection Overview (« % catalogue »), répartitions par période et par
/// autorité (catalogue entier ou collection), bloc Recent Acquisitions + Quick Access.
///
/// Toutes les valeurs proviennent de <see cref="IDashboardService"/> : Featured +
/// bande Acquisitions récentes = vraie collection, repli catalogue. La vue
/// « Ma collection » n'est disponible que si la collection a des données
/// (<see cref="HasCollectionData"/>).
/// </summary>
public partial class DashboardViewModel : ViewModelBase
{
    /// <summary>
    /// Read on every access, so numbers formatted after a language change use the new culture.
    /// </summary>
    private static CultureInfo Culture => Localizer.Current.Culture;

    private readonly IDashboardService _dashboard;
    private readonly BanknoteDesk.Core.Backup.IBackupService _backup;
    private readonly ICollectionService _collection;
    private readonly ICoinPdfGenerator _pdf;
    private readonly NavigationService _navigation;
    private readonly DialogService _dialog;
    private readonly NotificationService _notifications;
    private readonly System.IServiceProvider _sp;
    /// <summary>
    /// Catalogue type id of the featured item; OpenFeatured and Modifier use it only when
    /// _featuredCollectionCoinId is null.
    /// </summary>
    private System.Guid? _featuredId;
    /// <summary>
    /// Collection entry id of the featured item; when set it takes priority in OpenFeatured and
    /// Modifier, and it is the only id Supprimer will delete.
    /// </summary>
    private System.Guid? _featuredCollectionCoinId;
    /// <summary>
    /// Copied from the last snapshot; it decides whether LoadFeaturedFromItemAsync completes the
    /// panel from the catalogue type or from the collection entry.
    /// </summary>
    private bool _basedOnCatalogue;
    /// <summary>Index dans l'échelle « très récente → plus ancienne », avec retour à zéro à la fin.</summary>
    private int _featuredIndex;

    public DashboardViewModel(IDashboardService dashboard, BanknoteDesk.Core.Backup.IBackupService backup, ICollectionService collection,
        ICoinPdfGenerator pdf, NavigationService navigation, DialogService dialog, NotificationService notifications,
        System.IServiceProvider sp)
    {
        _dashboard = dashboard;
        _backup = backup;
        _collection = collection;
        _pdf = pdf;
        _navigation = navigation;
        _dialog = dialog;
        _notifications = notifications;
        _sp = sp;
        // The trial state is read once here, so the buy banner does not change while this view
        // model lives.
        ShowBuyLicense = _sp.GetRequiredService<ILicenseEngine>().State.TrialExpired;
        // Not awaited: the constructor returns at once and the "—" defaults stay on screen until
        // the statistics arrive.
        LoadAsync();
    }

    // --- Bloc Collection ---

    [ObservableProperty] private string _collectionCount = "—";
    [ObservableProperty] private string _estimatedValue = "—";
    /// <summary>
    /// 0 shows catalogue-wide breakdowns and 1 shows collection-only ones; SelectDistributionScope
    /// and LoadAsync keep it at 0 whenever HasCollectionData is false.
    /// </summary>
    [ObservableProperty] private int _distributionScope;
    [ObservableProperty] private bool _hasCollectionData;
    // --- Bloc Collection Overview ---

    [ObservableProperty] private string _authorityCount = "—";
    [ObservableProperty] private string _mintCount = "—";
    [ObservableProperty] private string _periodCovered = "—";
    [ObservableProperty] private string _catalogueProgress = "—";
    [ObservableProperty] private string _countriesRepresented = "—";
    [ObservableProperty] private string _catalogueCount = "—";
    [ObservableProperty] private bool _isCollectionEmpty = true;
    [ObservableProperty] private string _widgetsSourceLabel = "";
    [ObservableProperty] private string _saveStatus = "";
    [ObservableProperty] private string _distributionCenterValue = "—";
    /// <summary>
    /// The initial label matches scope 0, which shows catalogue types.
    /// </summary>
    [ObservableProperty] private string _distributionCenterLabel = L.T("DashCenterTypes");

    /// <summary>Vues « catalogue entier » ; collection seule replie sur la première quand collection vide.</summary>
    private IReadOnlyList<PeriodSlice> _periodCatalogue = System.Array.Empty<PeriodSlice>();
    /// <summary>
    /// Filled by LoadAsync and read only by ApplyScope, which picks one of each pair.
    /// </summary>
    private IReadOnlyList<PeriodSlice> _periodCollection = System.Array.Empty<PeriodSlice>();
    private IReadOnlyList<LabeledCount> _topCatalogue = System.Array.Empty<LabeledCount>();
    private IReadOnlyList<LabeledCount> _topCollection = System.Array.Empty<LabeledCount>();

    public ObservableCollection<PeriodSlice> PeriodDistribution { get; } = new();
    public ObservableCollection<TopAuthorityItem> TopAuthorities { get; } = new();

    // --- Encart Featured ---

    [ObservableProperty] private bool _hasFeatured;
    [ObservableProperty] private string _featuredTitle = "";
    [ObservableProperty] private string _featuredSubtitle = "";
    [ObservableProperty] private string? _featuredObverseLegend;
    [ObservableProperty] private string? _featuredReverseLegend;
    [ObservableProperty] private string? _featuredDescription;
    [ObservableProperty] private string? _featuredObverseImagePath;
    [ObservableProperty] private string? _featuredReverseImagePath;
    [ObservableProperty] private bool _featuredHasReverse;
    [ObservableProperty] private bool _canNavigateFeatured;
    [ObservableProperty] private bool _zoomVisible;
    [ObservableProperty] private string? _zoomImagePath;
    [ObservableProperty] private string _featuredAuthority = "—";
    [ObservableProperty] private string _featuredCountry = "—";
    [ObservableProperty] private string _featuredDate = "—";
    [ObservableProperty] private string _featuredMaterial = "—";
    [ObservableProperty] private string _featuredDimensions = "—";
    [ObservableProperty] private string _featuredHeight = "—";
    [ObservableProperty] private string _featuredWatermark = "—";
    [ObservableProperty] private string _featuredGrade = "—";
    [ObservableProperty] private string _featuredReference = "—";
    [ObservableProperty] private string _featuredPosition = "";
    [ObservableProperty] private System.Guid? _selectedRecentId;
    [ObservableProperty] private int _selectedTab;

    // --- Bloc Recent Acquisitions ---

    [ObservableProperty] private bool _hasRecentAcquisitions;

    // Bandeau Acheter : affiché lorsque la période d'essai est expirée.
    [ObservableProperty] private bool _showBuyLicense;

    [RelayCommand]
    private void ActivateLicense() => _navigation.Navigate(_sp.GetRequiredService<SettingsViewModel>());
    public ObservableCollection<RecentAcquisition> RecentAcquisitions { get; } = new();

    /// <summary>
    /// Also called after a deletion, so it clears and rebuilds every list instead of adding to it.
    /// </summary>
    private async Task LoadAsync()
    {
        var s = await _dashboard.GetStatsAsync();

        CollectionCount = s.CollectionCount.ToString("N0", Culture);
        // Any total that is not above zero, negatives included, shows as "0 €"; 12345 in fr-FR
        // becomes "12 345 €".
        EstimatedValue = s.EstimatedValueTotal > 0 ? s.EstimatedValueTotal.ToString("N0", Culture) + " €" : "0 €";
        AuthorityCount = s.AuthorityCount.ToString("N0", Culture);
        MintCount = s.MintCount.ToString("N0", Culture);
        // The range is shown only when both ends are known; a single missing bound gives "—".
        PeriodCovered = s.PeriodFrom is not null && s.PeriodTo is not null
            ? $"{s.PeriodFrom} – {s.PeriodTo}"
            : "—";
        CatalogueProgress = s.CataloguePercent.ToString("N0", Culture) + " %";
        CountriesRepresented = s.CountryCount.ToString("N0", Culture);
        CatalogueCount = s.CatalogueTypeCount.ToString("N0", Culture);
        IsCollectionEmpty = s.CollectionCount == 0;
        _basedOnCatalogue = s.BasedOnCatalogue;
        WidgetsSourceLabel = s.BasedOnCatalogue ? L.T("DashBasedOnCatalogue") : "";

        _periodCatalogue = s.PeriodDistribution;
        _periodCollection = s.PeriodDistributionCollection;
        _topCatalogue = s.TopAuthorities;
        _topCollection = s.TopAuthoritiesCollection;
        // Needs both a non-empty collection and at least one non-empty collection breakdown; 3
        // banknotes with no period or authority data still count as "no collection data".
        HasCollectionData = s.CollectionCount > 0 &&
            (s.PeriodDistributionCollection.Count > 0 || s.TopAuthoritiesCollection.Count > 0);
        if (!HasCollectionData)
        {
            // If the scope is already 0 this assignment raises no change, so the explicit
            // ApplyScope below is what refreshes the lists.
            DistributionScope = 0;
        }

        // Must run after CollectionCount and CatalogueCount are set, because ApplyScope copies one
        // of them into the chart centre.
        ApplyScope();

        RecentAcquisitions.Clear();
        foreach (var r in s.RecentAcquisitions)
            RecentAcquisitions.Add(r);
        HasRecentAcquisitions = RecentAcquisitions.Count > 0;
        // The previous/next arrows are only useful when there are at least two items to cycle
        // through.
        CanNavigateFeatured = RecentAcquisitions.Count > 1;

        // Recent acquisitions win over the service's Featured item; with neither, the featured
        // fields keep whatever they held before.
        if (RecentAcquisitions.Count > 0)
            await ShowFeaturedAtAsync(0);
        else if (s.Featured is { } f)
            PopulateFeatured(f);
    }

    /// <summary>Affiche un acquis dans Featured, en bouclant d'un acquis récent au plus ancien.</summary>
    private async Task ShowFeaturedAtAsync(int index)
    {
        if (RecentAcquisitions.Count == 0)
        {
            return;
        }

        var count = RecentAcquisitions.Count;
        // Wraps in both directions: with 5 items, index -1 gives (-1 % 5 + 5) % 5 = 4 and index 5
        // gives 0.
        _featuredIndex = (index % count + count) % count; // boucle même avec un index négatif
        // Each newly shown item opens on the first tab.
        SelectedTab = 0;
        FeaturedPosition = $"{_featuredIndex + 1} / {count}";
        // Highlights the matching thumbnail in the strip.
        SelectedRecentId = RecentAcquisitions[_featuredIndex].CollectionCoinId;
        await LoadFeaturedFromItemAsync(RecentAcquisitions[_featuredIndex]);
    }

    [RelayCommand]
    private Task PreviousFeatured() => ShowFeaturedAtAsync(_featuredIndex - 1);

    [RelayCommand]
    private Task NextFeatured() => ShowFeaturedAtAsync(_featuredIndex + 1);

    [RelayCommand]
    private void ShowZoom(string? path)
    {
        // Blank paths are ignored, so the zoom overlay never opens on an empty image.
        if (string.IsNullOrWhiteSpace(path))
        {
            return;
        }
        ZoomImagePath = path;
        ZoomVisible = true;
    }

    [RelayCommand]
    private void CloseZoom() => ZoomVisible = false;

    [RelayCommand]
    private void SelectTab(string? index)
    {
        // The tab index comes from the view as text; anything that does not parse leaves the tab
        // unchanged.
        if (int.TryParse(index, out var i))
        {
            SelectedTab = i;
        }
    }

    [RelayCommand]
    private void SelectDistributionScope(string? scope)
    {
        if (int.TryParse(scope, out var i))
        {
            // Only "1" with collection data selects the collection view; "2", "0", or "1" without
            // data all give 0. Text that does not parse changes nothing.
            DistributionScope = i == 1 && HasCollectionData ? 1 : 0;
        }
    }

    /// <summary>
    /// The generated hook fires only when the value actually changes, so setting the same scope
    /// again does not rebuild the lists.
    /// </summary>
    partial void OnDistributionScopeChanged(int value) => ApplyScope();

    /// <summary>«Catalogue entier» = périodes et autorités parmi les types du catalogue ;
    /// «Ma collection» = mêmes répartitions ramenées aux billets collectionnés.</summary>
    private void ApplyScope()
    {
        var useCollection = DistributionScope == 1 && HasCollectionData;
        var periodSource = useCollection ? _periodCollection : _periodCatalogue;
        PeriodDistribution.Clear();
        foreach (var item in periodSource)
        {
            PeriodDistribution.Add(item);
        }

        var authoritySource = useCollection ? _topCollection : _topCatalogue;
        TopAuthorities.Clear();
        // Bars are scaled against the largest count: counts 40, 20, 10 give 100, 50 and 25
        // percent. An empty source uses 1 but adds no items, and an all-zero source gives 0
        // percent instead of dividing by zero.
        var max = authoritySource.Count > 0 ? authoritySource.Max(a => a.Count) : 1;
        foreach (var item in authoritySource)
        {
            TopAuthorities.Add(new TopAuthorityItem(item.Label, item.Count, max == 0 ? 0 : 100.0 * item.Count / max));
        }

        // Copies the already formatted count string, so its culture matches the rest of the block.
        DistributionCenterValue = useCollection ? CollectionCount : CatalogueCount;
        DistributionCenterLabel = useCollection ? L.T("DashCenterBanknotes") : L.T("DashCenterTypes");
    }

    private void PopulateFeatured(FeaturedCoin f)
    {
        HasFeatured = true;
        _featuredId = f.Id;
        // Clearing the collection id means edit and delete treat this item as a catalogue type
        // only.
        _featuredCollectionCoinId = null;
        FeaturedTitle = f.Title;
        FeaturedSubtitle = f.Subtitle;
        FeaturedAuthority = Dash(f.Authority);
        FeaturedCountry = Dash(f.Country);
        FeaturedDate = Dash(f.DateText);
        FeaturedMaterial = Dash(f.Material);
        FeaturedDimensions = Dash(f.DimensionsText);
        FeaturedHeight = Dash(f.HeightText);
        FeaturedWatermark = Dash(f.WatermarkText);
        // A catalogue type carries no grade, so the grade is always a dash here.
        FeaturedGrade = "—";
        FeaturedReference = Dash(f.Reference);
        FeaturedObverseLegend = f.ObverseLegend;
        FeaturedReverseLegend = f.ReverseLegend;
        FeaturedDescription = f.ObverseDescription;
        FeaturedObverseImagePath = f.ObverseImagePath;
        FeaturedReverseImagePath = f.ReverseImagePath;
        FeaturedHasReverse = !string.IsNullOrWhiteSpace(f.ReverseImagePath);
    }

    /// <summary>
    /// Turns null, empty or whitespace-only text into the dash placeholder used across the panel.
    /// </summary>
    private static string Dash(string? v) => string.IsNullOrWhiteSpace(v) ? "—" : v;

    /// <summary>
    /// Ouvre un ajout vierge à la collection.
    /// </summary>
    [RelayCommand]
    private void AddPiece() => _navigation.Navigate(
        CollectionCoinEditViewModel.Create(_sp, null, null, null));

    [RelayCommand]
    private void OpenCatalogue() =>
        _navigation.Navigate(_sp.GetRequiredService<CatalogueViewModel>());

    [RelayCommand]
    private void OpenCollection() =>
        _navigation.Navigate(_sp.GetRequiredService<CollectionViewModel>());

    /// <summary>Raccourci Quick Access « Wishlist ».</summary>
    [RelayCommand]
    private void OpenWishlist() =>
        _navigation.Navigate(_sp.GetRequiredService<WishlistViewModel>());

    /// <summary>Raccourci Quick Access « Trays » (plateaux d'exposition).</summary>
    [RelayCommand]
    private void OpenTrays() =>
        _navigation.Navigate(_sp.GetRequiredService<TraysViewModel>());

    /// <summary>
    /// Génère le rapport PDF de la collection à l'emplacement choisi par
    /// l'utilisateur, puis l'ouvre.
    /// </summary>
    [RelayCommand]
    private async Task PrintCollection()
    {
        // Loads the whole collection up front; with no entries the user is told and no file dialog
        // is shown.
        var coins = await _collection.GetAllAsync();
        if (coins.Count == 0)
        {
            _notifications.Notify(L.T("NotifyNothingToPrint"));
            return;
        }

        // The dialog returns null when the user cancels, and then nothing is generated.
        var target = await _dialog.SaveFileAsync("BanknoteDesk_collection", "pdf", L.T("DialogPdfFileType"));
        if (target is null)
        {
            return;
        }

        await _pdf.GenerateCollectionReportAsync(coins, target);
        _notifications.Notify(L.T("NotifyReportGenerated"));
        // The report is opened only after it has been written and the notification shown.
        OpenFile(target);
    }

    private static void OpenFile(string path)
    {
        try
        {
            // Shell execution hands the file to the program the system associates with its type;
            // any failure to start it is swallowed, so the report stays saved.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(path) { UseShellExecute = true });
        }
        catch
        {
            // Aucun lecteur associé pour l'ouverture automatique.
        }
    }

    /// <summary>
    /// Navigue vers la fiche (de collection — avec photos — pour un billet de la
    /// collection, type du catalogue sinon). Sans contenu, reste sur l'accueil.
    /// </summary>
    [RelayCommand]
    private void OpenFeatured()
    {
        if (_featuredCollectionCoinId is { } coinId)
        {
            // The collection detail view is created through the service provider with the entry id
            // as an extra constructor argument.
            _navigation.Navigate(ActivatorUtilities.CreateInstance<CollectionCoinDetailViewModel>(_sp, coinId));
        }
        else if (_featuredId is { } typeId)
        {
            _navigation.Navigate(ActivatorUtilities.CreateInstance<CoinTypeDetailViewModel>(_sp, typeId));
        }
    }

    /// <summary>
    /// Affiche un acquis récent dans l'encart Featured.
    /// </summary>
    [RelayCommand]
    private Task OpenRecent(RecentAcquisition item)
    {
        // A null parameter from the view does nothing.
        if (item is null)
        {
            return Task.CompletedTask;
        }

        var index = RecentAcquisitions.IndexOf(item);
        // An item not found in the strip is still shown, but the position label and index are left
        // unchanged.
        return index < 0 ? LoadFeaturedFromItemAsync(item) : ShowFeaturedAtAsync(index);
    }

    /// <summary>
    /// Affiche l'acquis choisi en reprenant sa vignette et les champs connus de la
    /// bande Acquisitions récentes, puis complète depuis la fiche du type du
    /// catalogue (accueil basé sur le catalogue) ou depuis la fiche de collection.
    /// </summary>
    private async Task LoadFeaturedFromItemAsync(RecentAcquisition item)
    {
        HasFeatured = true;
        _featuredId = null;
        // In catalogue-based mode the strip item is not a collection entry, so edit and delete
        // must not target it.
        _featuredCollectionCoinId = _basedOnCatalogue ? null : item.CollectionCoinId;
        FeaturedTitle = string.IsNullOrWhiteSpace(item.Authority) ? L.T("DashBanknote") : item.Authority;
        // Empty parts are skipped before joining, so a missing date gives "Denomination — Country"
        // with no trailing separator.
        FeaturedSubtitle = string.Join(" — ",
            new[] { item.Denomination, item.Country, CoinFormat.DateRange(item.DateFrom, item.DateTo) }
                .Where(s => !string.IsNullOrWhiteSpace(s)));

        // Champs disponibles tout de suite — la bande d'acquisitions les connaît déjà.
        FeaturedAuthority = Dash(item.Authority);
        FeaturedCountry = Dash(item.Country);
        FeaturedDate = Dash(CoinFormat.DateRange(item.DateFrom, item.DateTo));
        // Fields the strip does not carry are reset, so nothing from the previously featured item
        // stays visible while details load.
        FeaturedMaterial = "—";
        FeaturedDimensions = "—";
        FeaturedHeight = "—";
        FeaturedWatermark = "—";
        FeaturedGrade = "—";
        FeaturedReference = "—";
        FeaturedObverseLegend = null;
        FeaturedReverseLegend = null;
        FeaturedDescription = null;
        // The thumbnail stands in for the front image until the full record replaces it.
        FeaturedObverseImagePath = item.ThumbnailPath;
        FeaturedReverseImagePath = null;
        FeaturedHasReverse = false;

        if (_basedOnCatalogue)
        {
            // Accueil basé sur le catalogue : champs de la fiche du type.
            if (await _dashboard.GetFeaturedAsync(item.CollectionCoinId) is { } featured)
            {
                // PopulateFeatured then sets _featuredId, so OpenFeatured and Modifier work on the
                // catalogue type.
                PopulateFeatured(featured);
            }
        }
        else if (await _collection.GetByIdAsync(item.CollectionCoinId) is { } coin)
        {
            // Collection : grade, photos et champs renseignés dans la fiche de collection.
            PopulateFeaturedFromCoin(coin);
        }
    }

    /// <summary>
    /// Remplit l'encart Featured avec les champs de la fiche renseignés par
    /// l'utilisateur — photos du billet, grade, notes. Le type de catalogue
    /// complète les champs non saisis.
    /// </summary>
    private void PopulateFeaturedFromCoin(CollectionItem c)
    {
        var banknote = c.CatalogType;
        HasFeatured = true;
        _featuredId = c.CatalogItemId;
        _featuredCollectionCoinId = c.Id;
        // The issuer comes first, then the title, then a generic "banknote" label when both are
        // null.
        FeaturedTitle = FirstNonEmpty(banknote?.IssuerLocalized, banknote?.TitleLocalized) ?? L.T("DashBanknote");
        FeaturedSubtitle = string.Join(" — ",
            new[] { banknote?.DenominationLocalized, banknote?.CountryLocalized,
                !string.IsNullOrWhiteSpace(c.PrintedDate) ? c.PrintedDate : CoinFormat.DateRange(banknote?.IssueStartDate, banknote?.IssueEndDate) }
                .Where(s => !string.IsNullOrWhiteSpace(s)));
        FeaturedAuthority = Dash(FirstNonEmpty(banknote?.IssuerLocalized, banknote?.TitleLocalized));
        FeaturedCountry = Dash(banknote?.CountryLocalized);
        FeaturedDate = Dash(!string.IsNullOrWhiteSpace(c.PrintedDate)
            ? c.PrintedDate
            : CoinFormat.DateRange(banknote?.IssueStartDate, banknote?.IssueEndDate));
        FeaturedMaterial = Dash(banknote?.MaterialLocalized);
        // Both measurements must be present: 150 and 75 give "150 × 75 mm", and a missing one
        // gives "—".
        FeaturedDimensions = banknote?.WidthMm is { } l && banknote.HeightMm is { } h ? $"{l} × {h} mm" : "—";
        FeaturedHeight = banknote?.HeightMm is { } d ? $"{d} mm" : "—";
        FeaturedWatermark = Dash(banknote?.WatermarkDescription);
        FeaturedGrade = Dash(BanknoteDesk.Core.CatalogTerms.Grade(c.GradeCode));
        // Only the first reference number is shown.
        FeaturedReference = Dash(banknote?.ReferenceNumbers.FirstOrDefault()?.ReferenceNumber);
        FeaturedObverseLegend = banknote?.FrontDescription;
        FeaturedReverseLegend = banknote?.BackDescription;
        // The owner's personal notes take precedence over the catalogue front description.
        FeaturedDescription = FirstNonEmpty(c.PersonalNotes, banknote?.FrontDescription);

        // Photos : d'abord celles de l'amateur (fiche de collection), sinon du catalogue.
        var obverse = c.Media.FirstOrDefault(i => i.Side == BanknoteSide.Front) ?? c.Media.FirstOrDefault();
        var reverse = c.Media.FirstOrDefault(i => i.Side == BanknoteSide.Back);
        var obverseAsset = banknote?.Media.FirstOrDefault(i => i.Side == BanknoteSide.Front)
                           ?? banknote?.Media.FirstOrDefault();
        var reverseAsset = banknote?.Media.FirstOrDefault(i => i.Side == BanknoteSide.Back);
        FeaturedObverseImagePath = obverse?.FilePath ?? obverseAsset?.FilePath;
        FeaturedReverseImagePath = reverse?.FilePath ?? reverseAsset?.FilePath;
        // Derived from the chosen path, so the reverse tab appears whenever either source supplies
        // a back image.
        FeaturedHasReverse = !string.IsNullOrWhiteSpace(FeaturedReverseImagePath);
    }

    /// <summary>
    /// Only the first argument is checked; the second is returned as is, even if blank.
    /// </summary>
    private static string? FirstNonEmpty(string? a, string? b) =>
        string.IsNullOrWhiteSpace(a) ? b : a;
    /// <summary>
    /// Pour le billet affiché : ouvre sa fiche de collection en édition
    /// (<see cref="CollectionItem"/> existant), sinon un ajout à partir du
    /// type du catalogue affiché.
    /// </summary>
    [RelayCommand]
    private void Modifier()
    {
        if (_featuredCollectionCoinId is { } coinId)
        {
            // An existing entry opens in edit mode; a catalogue type instead opens a new entry for
            // that type.
            _navigation.Navigate(CollectionCoinEditViewModel.Create(_sp, coinId, null, null));
        }
        else if (_featuredId is { } typeId)
        {
            _navigation.Navigate(CollectionCoinEditViewModel.Create(_sp, null, typeId, null));
        }
    }

    /// <summary>
    /// Supprime le billet affiché (avec confirmation) uniquement s'il
    /// provient de la collection — le catalogue n'est jamais supprimé ici.
    /// </summary>
    [RelayCommand]
    private async Task Supprimer()
    {
        // Without a collection id the featured item is a catalogue type, and the user is told it
        // cannot be deleted.
        if (_featuredCollectionCoinId is not { } coinId)
        {
            _notifications.Notify(L.T("NotifyTypeNotDeletable"));
            return;
        }

        if (!await _dialog.ConfirmAsync(L.T("CceDeleteTitle"), L.T("CceDeleteConfirm")))
        {
            return;
        }

        await _collection.DeleteAsync(coinId);
        _notifications.Notify(L.T("NotifyBanknoteDeleted"));
        // Reloading refreshes the counts and the strip, and the featured panel moves back to the
        // first recent item.
        await LoadAsync();
    }

    /// <summary>
    /// Sauvegarde manuelle complète.
    /// </summary>
    [RelayCommand]
    private async Task Backup()
    {
        SaveStatus = L.T("IeBackupInProgress");
        var path = await _backup.CreateBackupAsync();
        // Only the file name of the returned backup path is shown in the status line.
        SaveStatus = $"{L.T("DashBackupCreated")} {System.IO.Path.GetFileName(path)}";
    }
}
