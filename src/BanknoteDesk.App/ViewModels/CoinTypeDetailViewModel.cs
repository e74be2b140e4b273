/*
 * Shows the full record for one catalogue banknote type, chosen by the id given at construction,
 * and the user's own copies of it. The constructor starts LoadAsync without awaiting it. LoadAsync
 * fetches the type, copies it into observable display strings (blank values become "—"), then
 * reads the whole collection once for ownership and group counts, and finally fetches related
 * types. The loaded entity is kept in _type, which the fault handler, PDF export and print all
 * check. The commands navigate to other pages, add the type to the wishlist, or render a PDF of
 * the kept entity.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using BanknoteDesk.Core;
using BanknoteDesk.Core.Catalogue;
using BanknoteDesk.Core.Collection;
using BanknoteDesk.Core.Entities;
using BanknoteDesk.Core.Pdf;
using BanknoteDesk.App.Services;
using BanknoteDesk.Infrastructure;
using Microsoft.Extensions.DependencyInjection;

namespace BanknoteDesk.App.ViewModels;

/// <summary>Fiche détaillée d'un type de pièce.</summary>
public partial class CoinTypeDetailViewModel : ViewModelBase
{
    /// <summary>
    /// Identifies the displayed type. It is used for the catalogue lookup, for matching owned
    /// items, for the related-types query and for the self-guard in OpenRelated.
    /// </summary>
    private readonly Guid _id;
    private readonly ICatalogueService _catalogue;
    private readonly IWishlistService _wishlist;
    private readonly ICollectionService _collection;
    private readonly ICoinPdfGenerator _pdf;
    private readonly DialogService _dialog;
    private readonly IServiceProvider _sp;
    private readonly NavigationService _navigation;
    private readonly NotificationService _notifications;
    // Id de l'exemplaire de collection si l'utilisateur possède ce type.
    private Guid? _myCoinId;
    // Type courant : gardé pour l'export PDF et l'impression.
    private BanknoteType? _type;

    /// <summary>
    /// Read from the localizer on each access, so prices and dates use the culture that is current
    /// when ownership is loaded.
    /// </summary>
    private static System.Globalization.CultureInfo Culture => DeskSuite.Localization.Localizer.Current.Culture;

    /// <summary>
    /// Starts true so the view shows a loading state until LoadAsync or its fault handler clears
    /// it.
    /// </summary>
    [ObservableProperty] private bool _isLoading = true;
    [ObservableProperty] private bool _notFound;
    [ObservableProperty] private string _breadcrumb = L.T("NavCatalogue");
    [ObservableProperty] private string _title = "";
    [ObservableProperty] private string _subtitle = "";
    /// <summary>
    /// Display fields start as "—", the same placeholder Dash returns, which HasWithdrawal relies
    /// on when it compares against it.
    /// </summary>
    [ObservableProperty] private string _authority = "—";
    [ObservableProperty] private string _country = "—";
    [ObservableProperty] private string _date = "—";
    [ObservableProperty] private string _material = "—";
    [ObservableProperty] private string _denomination = "—";
    [ObservableProperty] private string _typeFormat = "—";
    [ObservableProperty] private string _dimensions = "—";
    [ObservableProperty] private string _height = "—";
    [ObservableProperty] private string _watermark = "—";
    [ObservableProperty] private string _referencePrimary = "—";
    [ObservableProperty] private string? _obverseLegend;
    [ObservableProperty] private string? _reverseLegend;
    [ObservableProperty] private string? _obverseDescription;
    [ObservableProperty] private string? _reverseDescription;
    [ObservableProperty] private string? _generalDescription;
    [ObservableProperty] private bool _hasGeneralDescription;
    [ObservableProperty] private string _colors = "—";
    [ObservableProperty] private string _security = "—";
    [ObservableProperty] private string _designer = "—";
    [ObservableProperty] private string _printer = "—";
    [ObservableProperty] private string _printingProcess = "—";
    [ObservableProperty] private string _subject = "—";
    [ObservableProperty] private string _legalTender = "—";
    [ObservableProperty] private string _withdrawal = "—";
    [ObservableProperty] private bool _hasWithdrawal;
    [ObservableProperty] private string _series = "—";
    [ObservableProperty] private string? _historicalContext;
    [ObservableProperty] private bool _hasHistoricalContext;
    [ObservableProperty] private string? _identificationNotes;
    [ObservableProperty] private bool _hasIdentificationNotes;
    [ObservableProperty] private string? _collectorNotes;
    [ObservableProperty] private bool _hasCollectorNotes;
    [ObservableProperty] private string? _obverseImagePath;
    [ObservableProperty] private string? _reverseImagePath;
    [ObservableProperty] private bool _hasImage;
    [ObservableProperty] private bool _hasReverse;
    [ObservableProperty] private string? _imageLicense;
    [ObservableProperty] private string? _imageCredit;
    [ObservableProperty] private string? _imageSource;
    [ObservableProperty] private string? _sourceName;
    [ObservableProperty] private string? _sourceUrl;
    /// <summary>
    /// LoadAsync replaces this with "—" once a type is found.
    /// </summary>
    [ObservableProperty] private string _dataLicense = "ODbL-1.0";
    [ObservableProperty] private int _selectedTab;
    [ObservableProperty] private bool _isOwned;
    [ObservableProperty] private string _ownedStatus = L.T("DetNotOwned");
    [ObservableProperty] private string? _myNotes;
    [ObservableProperty] private bool _hasNotes;
    [ObservableProperty] private string _purchasePriceText = "—";
    [ObservableProperty] private string _purchaseDateText = "—";
    [ObservableProperty] private string _sellerText = "—";
    [ObservableProperty] private string _estimatedValueText = "—";
    [ObservableProperty] private string _periodLabel = "—";
    [ObservableProperty] private string _groupLabel = "";
    [ObservableProperty] private string _catalogueCountText = "";
    [ObservableProperty] private string _ownedGroupText = "";
    [ObservableProperty] private bool _hasSourceLink;
    [ObservableProperty] private string _relatedTitle = "";
    [ObservableProperty] private bool _hasRelated;
    [ObservableProperty] private bool _hasVariants;

    /// <summary>
    /// Filled from GetRelatedTypesAsync, with at most 14 requested.
    /// </summary>
    public ObservableCollection<RelatedCoinItem> RelatedCoins { get; } = new();
    // Numéros de référence (catalogues usuels) affichés dans l'onglet Info.
    public ObservableCollection<BanknoteReferenceNumber> References { get; } = new();
    // Identifiants externes du type, affichés dans leur propre section.
    public List<BanknoteReferenceNumber> ExternalIdentifiers { get; } = new();
    // Variantes réelles du type (BanknoteVariant), affichées pour toute pièce.
    public ObservableCollection<VariantItem> Variants { get; } = new();

    /// <summary>
    /// The id comes first and is not a service, so creation goes through ActivatorUtilities with
    /// the id supplied explicitly, as OpenRelated does.
    /// </summary>
    public CoinTypeDetailViewModel(Guid id, ICatalogueService catalogue, IWishlistService wishlist, ICollectionService collection,
        ICoinPdfGenerator pdf, DialogService dialog, IServiceProvider sp, NavigationService navigation, NotificationService notifications)
    {
        _id = id; _catalogue = catalogue; _wishlist = wishlist; _collection = collection;
        _pdf = pdf; _dialog = dialog; _sp = sp; _navigation = navigation; _notifications = notifications;
        // A failed lookup ends the loading as a missing type does (or keeps what was shown) and says why.
        _ = LoadAsync().ContinueWith(load =>
        {
            NotFound = _type is null; IsLoading = false;
            // Exception is non-null because the continuation runs only on fault; GetBaseException
            // unwraps the AggregateException so the inner message is shown.
            _notifications.Notify(L.T("CrashAvoided") + " " + load.Exception!.GetBaseException().Message);
        }, CancellationToken.None, TaskContinuationOptions.OnlyOnFaulted | TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
    }

    private async Task LoadAsync()
    {
        IsLoading = true;
        var t = await _catalogue.GetByIdAsync(_id);
        // _type stays null here, so ExportPdf and Print do nothing for a missing type.
        if (t == null) { NotFound = true; IsLoading = false; return; }
        _type = t;

        Breadcrumb = $"{L.T("NavCatalogue")}  ›  {t.CategoryLabel}";
        // The blank-title check reads Title but shows TitleLocalized. Example: title "Cérès",
        // denomination "10 francs", country "" gives "Cérès — 10 francs"; if all three are blank
        // the generic label stands alone.
        Title = string.Join(" — ", new[]
        {
            string.IsNullOrWhiteSpace(t.Title) ? L.T("PdfBanknoteType") : t.TitleLocalized,
            string.Join(", ", new[] { t.DenominationLocalized, t.CountryLocalized }.Where(s => !string.IsNullOrWhiteSpace(s)))
        }.Where(s => !string.IsNullOrWhiteSpace(s)));
        // Unlike Date, the subtitle is not dashed and can be an empty string.
        Subtitle = CoinFormat.DateRange(t.IssueStartDate, t.IssueEndDate);

        Authority = Dash(t.IssuerLocalized);
        Country = Dash(t.CountryLocalized);
        Date = Dash(CoinFormat.DateRange(t.IssueStartDate, t.IssueEndDate));
        Material = Dash(t.MaterialLocalized);
        Denomination = Dash(t.DenominationLocalized);
        // Prefers the type name over the series, while Series below prefers the series; each falls
        // back to the other.
        TypeFormat = Dash(t.TypeNameLocalized ?? t.SeriesLocalized);
        // Both dimensions must be present. A type with only a height shows "—" here, while
        // Height below still shows the height.
        Dimensions = t.WidthMm.HasValue && t.HeightMm.HasValue ? $"{t.WidthMm} × {t.HeightMm} mm" : "—";
        Height = t.HeightMm.HasValue ? $"{t.HeightMm} mm" : "—";
        Watermark = Dash(t.WatermarkDescription);
        // Takes the first reference in the entity's list order, not a preferred catalogue.
        ReferencePrimary = Dash(t.ReferenceNumbers.FirstOrDefault()?.ReferenceNumber);

        // Legend and description properties receive the same front and back texts.
        ObverseLegend = t.FrontDescription;
        ReverseLegend = t.BackDescription;
        ObverseDescription = t.FrontDescription;
        ReverseDescription = t.BackDescription;
        // Falls back to the historical context, so the same text can appear both here and in
        // HistoricalContext.
        GeneralDescription = t.CatalogSummary ?? t.HistoricalContext;
        HasGeneralDescription = !string.IsNullOrWhiteSpace(GeneralDescription);

        Colors = Dash(t.ColorsLocalized);
        Security = Dash(t.SecurityFeatures);
        Designer = Dash(t.DesignerNotes);
        Printer = Dash(t.PrinterNotes);
        PrintingProcess = Dash(t.PrintingProcess);
        Subject = Dash(t.PrimarySubject);
        LegalTender = Dash(t.LegalTenderLocalized);
        Withdrawal = Dash(CoinFormat.DateRange(t.WithdrawalDate, t.DemonetizationDate));
        // True only when either date exists, because DateRange with no dates becomes "—" through
        // Dash.
        HasWithdrawal = Withdrawal != "—";
        Series = Dash(t.SeriesLocalized ?? t.TypeNameLocalized);
        HistoricalContext = t.HistoricalContext;
        HasHistoricalContext = !string.IsNullOrWhiteSpace(t.HistoricalContext);
        IdentificationNotes = t.IdentificationNotes;
        HasIdentificationNotes = !string.IsNullOrWhiteSpace(t.IdentificationNotes);
        CollectorNotes = t.CollectorNotes;
        HasCollectorNotes = !string.IsNullOrWhiteSpace(t.CollectorNotes);

        // Source / licence : pas encore de source canonique stockée dans le modèle → champs vides assumés.
        SourceName = null; SourceUrl = null; HasSourceLink = false; DataLicense = "—";

        // The period and group labels are computed before the related title, which depends on
        // GroupLabel.
        PeriodLabel = PeriodOf(t);
        GroupLabel = GroupNameOf(t);

        // Onglet Image : recto = MediaAsset.FilePath (Side = Front).
        var img = t.Media.FirstOrDefault(i => i.Side == BanknoteSide.Front) ?? t.Media.FirstOrDefault();
        var rev = t.Media.FirstOrDefault(i => i.Side == BanknoteSide.Back);
        // With no media at all, the image fields keep their defaults: null paths and HasImage
        // false.
        if (img != null)
        {
            ObverseImagePath = img.FilePath;
            HasImage = true;
            ImageLicense = img.LicenseType;
            ImageCredit = img.CopyrightHolder ?? img.AttributionText;
            ImageSource = img.Source?.Title;
        }
        ReverseImagePath = rev?.FilePath;
        HasReverse = rev != null;

        // Clearing before filling keeps a repeated load from duplicating entries.
        References.Clear();
        foreach (var r in t.ReferenceNumbers) References.Add(r);
        ExternalIdentifiers.Clear();
        ExternalIdentifiers.AddRange(t.ReferenceNumbers);

        // Variantes réelles depuis BanknoteVariant.
        Variants.Clear();
        foreach (var v in t.Variants)
        {
            // Example: name "Type A" with a blank code gives "Type A". When both are blank, the
            // generic variant label is used instead.
            var name = string.Join(" · ", new[] { v.VariantName, v.VariantCode }.Where(s => !string.IsNullOrWhiteSpace(s)));
            // Blank parts are dropped before joining. An alphabet range with no end repeats the
            // start, so start "A1" alone is formatted as A1 to A1.
            var details = string.Join(" — ", new[]
            {
                v.IssueDate, v.PrintedYear?.ToString(), string.IsNullOrWhiteSpace(v.AlphabetStart) ? null : L.F("DetAlphabets", v.AlphabetStart, v.AlphabetEnd ?? v.AlphabetStart),
                v.ColorVariant, v.WatermarkVariant, v.OverprintText
            }.Where(s => !string.IsNullOrWhiteSpace(s)));
            Variants.Add(new VariantItem(string.IsNullOrWhiteSpace(name) ? L.T("DetVariant") : name, details));
        }
        HasVariants = Variants.Count > 0;

        // Possession + stats de groupe.
        var all = await _collection.GetAllAsync();
        // The collection is read once and reused for both ownership and the owned-in-group count.
        await LoadOwnershipAsync(all);

        // The catalogue total is grouped by category and issuer name, but the owned count below
        // matches on issuer name only, whatever the category.
        var groupTotal = await _catalogue.CountGroupAsync(t.BanknoteCategory, t.Issuer?.Name);
        CatalogueCountText = L.F("DetGroupCatalogueCount", groupTotal);
        var ownedInGroup = all.Count(c => SameGroup(c.CatalogType, t));
        OwnedGroupText = ownedInGroup > 0 ? L.F("DetGroupOwnedCount", ownedInGroup) : L.T("DetGroupOwnedNone");

        // Passes the current id alongside the category and issuer; 14 caps the number of results
        // requested.
        var related = await _catalogue.GetRelatedTypesAsync(_id, t.BanknoteCategory, t.Issuer?.Name, 14);
        RelatedCoins.Clear();
        foreach (var r in related)
        {
            // Thumbnails follow the same front-then-any rule as the main image.
            var thumb = r.Media.FirstOrDefault(i => i.Side == BanknoteSide.Front) ?? r.Media.FirstOrDefault();
            RelatedCoins.Add(new RelatedCoinItem(r.Id, thumb?.FilePath, Dash(r.DenominationLocalized), CoinFormat.DateRange(r.IssueStartDate, r.IssueEndDate)));
        }
        HasRelated = RelatedCoins.Count > 0;
        // Without a group label, a generic "similar" title is used instead of naming the group.
        RelatedTitle = string.IsNullOrWhiteSpace(GroupLabel) ? L.T("DetRelatedSimilar") : L.F("DetRelatedOthers", GroupLabel);

        // Reached only on success; the constructor's fault continuation clears loading when an
        // await throws.
        IsLoading = false;
    }

    /// <summary>Même émetteur (pays simplifié) → même groupe de comptage « Autres dénominations ».</summary>
    private static bool SameGroup(BanknoteType? c, BanknoteType t)
    {
        // Items with no catalogue type never count. A current type with a blank issuer name
        // matches nothing, so its owned count is zero. Names are compared case-insensitively, so
        // "Banque X" and "BANQUE X" match.
        if (c is null) return false;
        var e1 = c.Issuer?.Name;
        var e2 = t.Issuer?.Name;
        return !string.IsNullOrWhiteSpace(e2) && string.Equals(e1, e2, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// The check reads the French name but displays the localized one; without a French name, the
    /// category label is shown.
    /// </summary>
    private static string PeriodOf(BanknoteType t) =>
        string.IsNullOrWhiteSpace(t.HistoricalPeriod?.NameFr) ? t.CategoryLabel : t.HistoricalPeriod!.NameLocalized;

    /// <summary>Nom de l'émetteur du type (repli sur le pays si inconnu).</summary>
    private static string GroupNameOf(BanknoteType t) =>
        (!string.IsNullOrWhiteSpace(t.Issuer?.Name) ? t.Issuer!.NameLocalized : t.CountryLocalized) ?? "";

    private async Task LoadOwnershipAsync(IReadOnlyList<BanknoteDesk.Core.Entities.CollectionItem> all)
    {
        // Matches on CatalogItemId, not on the item's CatalogType used by SameGroup.
        var mine = all.Where(c => c.CatalogItemId == _id).ToList();
        IsOwned = mine.Count > 0;
        // Example: three owned copies give the counted form with 3; exactly one gives the plain
        // owned text.
        OwnedStatus = IsOwned
            ? mine.Count == 1 ? L.T("DetOwned") : L.F("DetOwnedCount", mine.Count)
            : L.T("DetNotOwned");
        // With nothing owned, the personal fields keep their "—" defaults.
        if (mine.Count == 0) return;

        // When several copies are owned, only the first in collection order supplies notes,
        // prices, seller and images.
        var first = mine[0];
        _myCoinId = first.Id;
        MyNotes = first.PersonalNotes;
        HasNotes = !string.IsNullOrWhiteSpace(first.PersonalNotes);
        // "N0" rounds to whole units, and the stored currency code is appended as is. The
        // estimated value below is always labelled EUR.
        PurchasePriceText = first.PurchasePrice.HasValue ? first.PurchasePrice.Value.ToString("N0", Culture) + " " + first.PurchaseCurrency : "—";
        PurchaseDateText = first.PurchaseDate.HasValue ? first.PurchaseDate.Value.ToString("d", Culture) : "—";
        SellerText = Dash(first.Seller);
        EstimatedValueText = first.EstimatedValue.HasValue ? first.EstimatedValue.Value.ToString("N0", Culture) + " EUR" : "—";

        var personalImg = first.Media.FirstOrDefault(i => i.Side == BanknoteSide.Front) ?? first.Media.FirstOrDefault();
        var personalRev = first.Media.FirstOrDefault(i => i.Side == BanknoteSide.Back);
        // The owner's own images replace the catalogue images, each side separately and only when
        // present.
        if (personalImg != null) { ObverseImagePath = personalImg.FilePath; HasImage = true; }
        if (personalRev != null) { ReverseImagePath = personalRev.FilePath; HasReverse = true; }
    }

    /// <summary>
    /// Treats null, empty and whitespace-only text alike, so "  " also shows as "—".
    /// </summary>
    private static string Dash(string? value) => string.IsNullOrWhiteSpace(value) ? "—" : value;

    [RelayCommand]
    private void SelectTab(string index) { if (int.TryParse(index, out var i)) SelectedTab = i; }

    [RelayCommand]
    private void Back() { var catalogue = ActivatorUtilities.CreateInstance<CatalogueViewModel>(_sp); _navigation.Navigate(catalogue); }

    [RelayCommand]
    private void AddToCollection() => _navigation.Navigate(CollectionCoinEditViewModel.Create(_sp, fromCoinTypeId: _id));

    [RelayCommand]
    private async Task AddToFavorites()
    {
        // The notification follows the await, so it appears only after the wishlist call completes
        // without throwing.
        await _wishlist.SetWantedAsync(_id, true);
        _notifications.Notify(L.T("NotifyWishlistAdded"));
    }

    [RelayCommand]
    private void EditType() => _navigation.Navigate(CoinTypeEditViewModel.Create(_sp, _id));

    [RelayCommand]
    private void OpenRelated(Guid id)
    {
        // An empty id or the current type's own id does nothing, so clicking the current type
        // never reloads the page.
        if (id == Guid.Empty || id == _id) return;
        _navigation.Navigate(ActivatorUtilities.CreateInstance<CoinTypeDetailViewModel>(_sp, id));
    }

    [RelayCommand]
    private void OpenSource()
    {
        // Opening through the shell uses the system's default handler. Any failure is caught, and
        // the URL is shown in a notification instead.
        if (string.IsNullOrWhiteSpace(SourceUrl)) return;
        try { Process.Start(new ProcessStartInfo(SourceUrl) { UseShellExecute = true }); }
        catch { _notifications.Notify(L.T("NotifyLink") + " " + SourceUrl); }
    }

    [RelayCommand]
    private async Task ExportPdf()
    {
        if (_type is null) return;
        // The suggested file name uses the raw Title. A null path means the dialog was cancelled.
        var path = await _dialog.SaveFileAsync("BanknoteDesk_" + _type.Title, "pdf", L.T("DialogPdfFileType"));
        if (path == null) return;
        // ResolveImages rewrites the media paths on the kept entity before the generator reads
        // them.
        await _pdf.GenerateBanknoteTypeAsync(ResolveImages(_type), path);
        _notifications.Notify(L.T("NotifyPdfExported"));
    }

    [RelayCommand]
    private async Task Print()
    {
        // Pas de sélection d'imprimante OS fiable → PDF temporaire ouvert via le viewer système.
        if (_type is null) return;
        // "N" formats the id as 32 hex digits without hyphens, so printing the same type again
        // overwrites the same temp file.
        var temp = Path.Combine(Path.GetTempPath(), $"BanknoteDesk_{_type.Id:N}.pdf");
        await _pdf.GenerateBanknoteTypeAsync(ResolveImages(_type), temp);
        // With shell execute the PDF opens in the system viewer; if that fails, the temp path is
        // shown so the user can open it by hand.
        try { Process.Start(new ProcessStartInfo(temp) { UseShellExecute = true }); }
        catch { _notifications.Notify(L.T("NotifyPdfGenerated") + " " + temp); }
    }

    private static BanknoteType ResolveImages(BanknoteType t)
    {
        // Changes FilePath in place on the entity itself, and only when the resolver returns a
        // value. Later exports therefore pass already-resolved paths back to the resolver.
        foreach (var m in t.Media)
            if (ImagePathResolver.Resolve(m.FilePath) is { } u) m.FilePath = u;
        return t;
    }

}
