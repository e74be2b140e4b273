/*
 * Shows one collection banknote read-only and offers commands to zoom its images, edit it, open
 * its catalogue type, export it to PDF and delete it. The constructor starts LoadAsync, which
 * reads the item once and fills the bound strings, using the note's own fields first and its
 * linked catalogue type as fallback, with "—" for blanks. LoadAsync also sets _coinTypeId, which
 * OpenType reads, so OpenType does nothing until loading finishes. ExportPdf reads the item again
 * rather than using the display strings.
 */
using System.Threading.Tasks;
using BanknoteDesk.App.Services;
using BanknoteDesk.Core;
using BanknoteDesk.Core.Collection;
using BanknoteDesk.Core.Entities;
using BanknoteDesk.Core.Pdf;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;

namespace BanknoteDesk.App.ViewModels;

public partial class CollectionCoinDetailViewModel : ViewModelBase
{
    /// <summary>
    /// Identifies the item for every read, edit, export and delete on this screen.
    /// </summary>
    private readonly Guid _coinId;
    private readonly ICollectionService _collection;
    private readonly ICoinPdfGenerator _pdf;
    private readonly DialogService _dialog;
    private readonly NavigationService _navigation;
    private readonly NotificationService _notifications;
    private readonly IServiceProvider _sp;
    /// <summary>
    /// Read on each access, so amounts and dates follow the culture current when LoadAsync runs.
    /// </summary>
    private static System.Globalization.CultureInfo Culture => DeskSuite.Localization.Localizer.Current.Culture;
    [ObservableProperty] private string _title = L.T("CcdMyBanknote");
    [ObservableProperty] private string _subtitle = "";
    [ObservableProperty] private string _inventory = "—";
    [ObservableProperty] private string _authority = "—";
    [ObservableProperty] private string _denomination = "—";
    [ObservableProperty] private string _country = "—";
    [ObservableProperty] private string _date = "—";
    [ObservableProperty] private string _material = "—";
    [ObservableProperty] private string _dimensions = "—";
    [ObservableProperty] private string _watermark = "—";
    [ObservableProperty] private string _grade = "—";
    [ObservableProperty] private string _reference = "—";
    [ObservableProperty] private string? _obverseImagePath;
    [ObservableProperty] private string? _reverseImagePath;
    [ObservableProperty] private bool _hasReverse;
    [ObservableProperty] private string _purchaseText = "—";
    [ObservableProperty] private string _purchaseDateText = "—";
    [ObservableProperty] private string _sellerText = "—";
    [ObservableProperty] private string _estimatedValueText = "—";
    [ObservableProperty] private string? _description;
    [ObservableProperty] private bool _hasDescription;
    [ObservableProperty] private string? _notes;
    [ObservableProperty] private bool _hasNotes;
    [ObservableProperty] private bool _hasLinkedType;
    /// <summary>
    /// The zoom overlay's state: ShowZoom sets both fields, and CloseZoom only hides the overlay,
    /// leaving the last path in place.
    /// </summary>
    [ObservableProperty] private bool _zoomVisible;
    [ObservableProperty] private string? _zoomImagePath;
    /// <summary>
    /// Null before loading finishes and for notes with no catalogue link; OpenType ignores both
    /// cases.
    /// </summary>
    private Guid? _coinTypeId;

    public CollectionCoinDetailViewModel(Guid coinId, ICollectionService collection, ICoinPdfGenerator pdf,
        DialogService dialog, NavigationService navigation, NotificationService notifications, IServiceProvider sp)
    {
        _coinId = coinId;
        _collection = collection;
        _pdf = pdf;
        _dialog = dialog;
        _navigation = navigation;
        _notifications = notifications;
        _sp = sp;
        // Loading is fire-and-forget: the constructor returns with the "—" defaults shown. If the
        // coin no longer exists, the defaults simply stay; a failed read is told by a notification.
        _ = LoadAsync();
    }

    private async Task LoadAsync()
    {
        CollectionItem? coin;
        // The constructor discards this task, so exceptions are caught here and shown as a
        // notification.
        try { coin = await _collection.GetByIdAsync(_coinId); }
        catch (Exception ex) { _notifications.Notify(L.T("CrashAvoided") + " " + ex.Message); return; }
        if (coin is null) return;

        _coinTypeId = coin.CatalogItemId;
        HasLinkedType = coin.CatalogItemId != null;

        var t = coin.CatalogType;
        var images = coin.Media;
        // Each side takes the note's own image first, else the type's, e.g. a note with only a
        // front photo and a type with a back image shows its own front and the type's back; with
        // several images of one side, the first in list order wins.
        var obverse = images.FirstOrDefault(i => i.Side == BanknoteSide.Front)?.FilePath
                      ?? t?.Media.FirstOrDefault(i => i.Side == BanknoteSide.Front)?.FilePath;
        var reverse = images.FirstOrDefault(i => i.Side == BanknoteSide.Back)?.FilePath
                      ?? t?.Media.FirstOrDefault(i => i.Side == BanknoteSide.Back)?.FilePath;

        ObverseImagePath = obverse;
        ReverseImagePath = reverse;
        HasReverse = reverse != null;

        // The literal last argument keeps the result non-null, which the null-forgiving operator
        // in FirstNonEmpty relies on.
        Title = FirstNonEmpty(t?.TitleLocalized, t?.CountryLocalized, t?.IssuerLocalized, "My banknote");
        // Blank parts are dropped and duplicates merged, so a series equal to the subject appears
        // once; with both blank the subtitle is "".
        Subtitle = string.Join(" / ", new[] { t?.SeriesLocalized, t?.PrimarySubject }.Where(s => !string.IsNullOrWhiteSpace(s)).Distinct());
        Inventory = Dash(coin.SerialNumber);
        // The note's own free-text identification wins over its catalogue type, as in the editor and the PDF.
        Authority = Dash(coin.Authority ?? t?.IssuerLocalized);
        // This chain tests only null, so an empty denomination on the note is shown as empty and
        // does not fall through to the type.
        Denomination = coin.Denomination ?? t?.DenominationLocalized ?? "—";
        Country = Dash(t?.CountryLocalized);
        Date = Dash(!string.IsNullOrWhiteSpace(coin.PrintedDate) ? coin.PrintedDate : CoinFormat.DateRange(t?.IssueStartDate, t?.IssueEndDate));
        Material = Dash(CatalogTerms.Material(coin.Material) ?? t?.MaterialLocalized);
        // Needs both measures: width 150 and height 70 give "150 × 70 mm"; if either is missing
        // the field shows "—".
        Dimensions = Dash(t?.WidthMm is { } w && t.HeightMm is { } h ? $"{w} × {h} mm" : null);
        Watermark = Dash(t?.WatermarkDescription);
        Grade = Dash(CatalogTerms.Grade(coin.GradeCode));
        Reference = Dash(t?.ReferenceNumbers.FirstOrDefault()?.ReferenceNumber);
        // Amounts use two decimals in the current UI culture, e.g. 7.5 shows as "7,50" under a
        // French culture.
        PurchaseText = Dash(coin.PurchasePrice?.ToString("0.00", Culture));
        // "d" is the culture's short date pattern.
        PurchaseDateText = Dash(coin.PurchaseDate?.ToString("d", Culture));
        SellerText = Dash(coin.Seller);
        EstimatedValueText = Dash(coin.EstimatedValue?.ToString("0.00", Culture));
        Description = coin.Description;
        HasDescription = !string.IsNullOrWhiteSpace(coin.Description);
        Notes = coin.PersonalNotes;
        HasNotes = !string.IsNullOrWhiteSpace(coin.PersonalNotes);
    }

    [RelayCommand]
    private void ShowZoom(string? path)
    {
        // A blank path never opens an empty overlay.
        if (string.IsNullOrWhiteSpace(path)) return;
        ZoomImagePath = path;
        ZoomVisible = true;
    }

    [RelayCommand]
    private void CloseZoom() => ZoomVisible = false;

    [RelayCommand]
    private void Back() => _navigation.Navigate(_sp.GetRequiredService<CollectionViewModel>());

    [RelayCommand]
    private void Edit() => _navigation.Navigate(CollectionCoinEditViewModel.Create(_sp, _coinId));

    [RelayCommand]
    private void OpenType()
    {
        if (_coinTypeId is Guid id)
            _navigation.Navigate(ActivatorUtilities.CreateInstance<CoinTypeDetailViewModel>(_sp, id));
    }

    [RelayCommand]
    private async Task ExportPdf()
    {
        var coin = await _collection.GetByIdAsync(_coinId);
        if (coin is null) return;
        // Without a serial number, the name uses the first 8 of the 32 hex digits that the "N"
        // format gives; a null path means the dialog was cancelled.
        var path = await _dialog.SaveFileAsync("BanknoteDesk_" + (coin.SerialNumber ?? coin.Id.ToString("N")[..8]), "pdf", L.T("DialogPdfFileType"));
        if (path is null) return;
        await _pdf.GenerateCollectionItemAsync(coin, path);
        _notifications.Notify(L.T("NotifyPdfExported"));
    }

    [RelayCommand]
    private async Task Delete()
    {
        // The item is deleted only after confirmation, and navigation to the list comes after the
        // deletion and notice.
        if (!await _dialog.ConfirmAsync(L.T("CcdDeleteTitle"), L.T("CcdDeleteConfirm"))) return;
        await _collection.DeleteAsync(_coinId);
        _notifications.Notify(L.T("NotifyBanknoteDeleted"));
        _navigation.Navigate(_sp.GetRequiredService<CollectionViewModel>());
    }

    /// <summary>
    /// Null, empty and whitespace-only values all become "—".
    /// </summary>
    private static string Dash(string? v) => string.IsNullOrWhiteSpace(v) ? "—" : v;
    private static string FirstNonEmpty(params string?[] values) => values.FirstOrDefault(v => !string.IsNullOrWhiteSpace(v))!;
}
