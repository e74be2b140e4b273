/*
 * Backs the form for adding or editing one collection item. The constructor starts LoadAsync,
 * which fills the fields from a stored item, from a catalogue type, or leaves them empty, and then
 * fills the storage choices. Picking and cropping set the obverse and reverse paths and mark each
 * side as picked, while catalogue pictures fill only empty sides as reference previews. Save waits
 * for loading, builds a CollectionItem from the fields, adds or updates it, and stores only picked
 * images before notifying and navigating back. Delete and ExportPdf act on the stored item through
 * _coinId.
 */
using System.Globalization;
using System.Collections.ObjectModel;
using System.Linq;
using BanknoteDesk.App.Services;
using BanknoteDesk.Core;
using BanknoteDesk.Core.BanknoteCatalog;
using BanknoteDesk.Core.Catalogue;
using BanknoteDesk.Core.Collection;
using BanknoteDesk.Core.Entities;
using BanknoteDesk.Core.Images;
using BanknoteDesk.Core.Pdf;
using BanknoteDesk.Core.Trays;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;

namespace BanknoteDesk.App.ViewModels;

public partial class CollectionCoinEditViewModel : ViewModelBase
{
    private readonly ICollectionService _collection;
    private readonly ICatalogueService _catalogue;
    private readonly IImageStorage _imageStorage;
    private readonly ICoinPdfGenerator _pdf;
    private readonly DialogService _dialog;
    private readonly NavigationService _navigation;
    private readonly NotificationService _notifications;
    private readonly IServiceProvider _sp;

    /// <summary>
    /// Null means a new item. Save sets it from AddAsync's result, so a later save updates the item
    /// instead of adding it again.
    /// </summary>
    private Guid? _coinId;
    /// <summary>
    /// Starts as the constructor's type id, is replaced by the stored item's CatalogItemId in
    /// PopulateFromCoin, and is written back as CatalogItemId on save.
    /// </summary>
    private Guid? _coinTypeId;
    /// <summary>
    /// Set only by PopulateFromCoin. LoadStorageAsync reads it to preselect the matching tray.
    /// </summary>
    private Guid? _storageLocationId;
    /// <summary>
    /// Set only when the user picks or crops an image for that side, or for the initial photo. Save
    /// stores a side's image only when its flag is set, so reference pictures and already stored
    /// images are not stored again.
    /// </summary>
    private bool _obversePicked;
    private bool _reversePicked;

    [ObservableProperty] private string _pageTitle = L.T("CceAddTitle");
    [ObservableProperty] private string _typeTitle = L.T("CollToIdentify");
    [ObservableProperty] private string _typeSubtitle = "";
    [ObservableProperty] private bool _isEdit;

    [ObservableProperty] private string _authority = "";
    [ObservableProperty] private string _denomination = "";
    [ObservableProperty] private string _material = "";
    [ObservableProperty] private string _dateText = "";
    [ObservableProperty] private string _description = "";
    public string[] Materials { get; } = MaterialCatalog.Display;
    public string[] Denominations { get; } = DenominationCatalog.All;

    [ObservableProperty] private string _inventoryNumber = "";
    [ObservableProperty] private string _alphabet = "";
    [ObservableProperty] private string _prefix = "";
    [ObservableProperty] private string _suffix = "";
    [ObservableProperty] private string _gradingCompany = "";
    [ObservableProperty] private string _certificateNumber = "";
    [ObservableProperty] private string _grade = "";
    [ObservableProperty] private string _purchasePriceText = "";
    /// <summary>
    /// Also used when a stored item has no currency.
    /// </summary>
    [ObservableProperty] private string _purchaseCurrency = "EUR";
    [ObservableProperty] private DateTimeOffset? _purchaseDate;
    [ObservableProperty] private string _estimatedValueText = "";
    [ObservableProperty] private string _seller = "";
    [ObservableProperty] private string _notes = "";

    public ObservableCollection<StorageOption> StorageOptions { get; } = new();
    [ObservableProperty] private StorageOption? _selectedStorage;

    [ObservableProperty] private bool _isFavorite;
    /// <summary>
    /// Defaults to owned, so a new item saves as Collection unless the user changes it.
    /// </summary>
    [ObservableProperty] private bool _isOwned = true;
    [ObservableProperty] private bool _isForSale;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasObverseUserPhoto))]
    private string? _obverseImagePath;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasReverseUserPhoto))]
    private string? _reverseImagePath;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasObverseUserPhoto))]
    private bool _obverseIsReference;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasReverseUserPhoto))]
    private bool _reverseIsReference;

    /// <summary>
    /// True only for a picture that is not a catalogue reference. CropObverse requires it, so
    /// reference pictures cannot be cropped. The NotifyPropertyChangedFor attributes on both source
    /// fields keep it refreshed.
    /// </summary>
    public bool HasObverseUserPhoto =>
        !string.IsNullOrWhiteSpace(ObverseImagePath) && !ObverseIsReference;

    public bool HasReverseUserPhoto =>
        !string.IsNullOrWhiteSpace(ReverseImagePath) && !ReverseIsReference;

    /// <summary>
    /// Catalogue picture paths from SetReferenceImages. ApplyReferencePreview shows them only on
    /// sides that have no picture.
    /// </summary>
    private string? _obverseRefPath;
    private string? _reverseRefPath;
    private readonly string? _initialObversePhotoPath;
    private readonly Task _loading;

    /// <summary>
    /// 0 targets the obverse and 1 the reverse. It is set by CropObverse or CropReverse and read by
    /// SetFace, which sends any value other than 0 to the reverse.
    /// </summary>
    private int _cropTarget;
    [ObservableProperty] private bool _cropVisible;
    [ObservableProperty] private string? _cropImagePath;

    public CollectionCoinEditViewModel(Guid? coinId, Guid? fromCoinTypeId,
        ICollectionService collection, ICatalogueService catalogue, IImageStorage imageStorage,
        ICoinPdfGenerator pdf, DialogService dialog, NavigationService navigation,
        NotificationService notifications, IServiceProvider sp,
        string? initialObversePhotoPath = null)
    {
        _coinId = coinId;
        _coinTypeId = fromCoinTypeId;
        _initialObversePhotoPath = initialObversePhotoPath;
        _collection = collection;
        _catalogue = catalogue;
        _imageStorage = imageStorage;
        _pdf = pdf;
        _dialog = dialog;
        _navigation = navigation;
        _notifications = notifications;
        _sp = sp;

        // Not awaited, so the constructor returns before fields are filled. Save awaits it first,
        // so it never writes a form that is not loaded, and a load failure comes out there.
        _loading = LoadAsync();
    }

    /// <summary>
    /// Resolves every dependency from the provider and passes the provider itself on for later
    /// lookups.
    /// </summary>
    public static CollectionCoinEditViewModel Create(IServiceProvider sp, Guid? coinId = null, Guid? fromCoinTypeId = null, string? initialObversePhotoPath = null) =>
        new(coinId, fromCoinTypeId, sp.GetRequiredService<ICollectionService>(), sp.GetRequiredService<ICatalogueService>(),
           sp.GetRequiredService<IImageStorage>(), sp.GetRequiredService<ICoinPdfGenerator>(), sp.GetRequiredService<DialogService>(),
           sp.GetRequiredService<NavigationService>(), sp.GetRequiredService<NotificationService>(), sp, initialObversePhotoPath);

    private async Task LoadAsync()
    {
        // IsEdit and the edit title are set even when no item is found; the fields then keep their
        // defaults.
        if (_coinId is { } id)
        {
            var coin = await _collection.GetByIdAsync(id, default);
            if (coin is not null)
            {
                PopulateFromCoin(coin);
            }
            IsEdit = true;
            PageTitle = L.T("CceEditTitle");

            // If the item was found, this is its CatalogItemId. Otherwise it is the constructor's
            // value. The stored photos set by PopulateFromCoin stay, because ApplyReferencePreview
            // only fills empty sides.
            if (_coinTypeId is { } tid)
            {
                var type = await _catalogue.GetByIdAsync(tid, default);
                if (type is not null)
                {
                    SetReferenceImages(type);
                }
            }
        }
        else if (_coinTypeId is { } typeId)
        {
            // From a catalogue type: the header, the identification fields and the reference
            // pictures all come from that type.
            InventoryNumber = "";
            var type = await _catalogue.GetByIdAsync(typeId, default);
            if (type is not null)
            {
                SetTypeHeader(type);
                PrefillIdentification(type);
                SetReferenceImages(type);
            }
        }
        else
        {
            InventoryNumber = "";
        }

        // Runs after loading, so the initial photo replaces any stored obverse. It counts as
        // picked, so Save stores it. The reference preview runs afterwards and reaches only sides
        // that are still empty.
        if (!string.IsNullOrWhiteSpace(_initialObversePhotoPath))
        {
            ObverseImagePath = _initialObversePhotoPath;
            ObverseIsReference = false;
            _obversePicked = true;
        }
        ApplyReferencePreview();

        // Runs last because _storageLocationId is known only after PopulateFromCoin.
        await LoadStorageAsync();
    }

    private async Task LoadStorageAsync()
    {
        var trays = await _sp.GetRequiredService<ITrayService>().GetAllAsync();
        StorageOptions.Clear();
        // The first option has a null Id. The selection falls back to it when _storageLocationId
        // is null or matches no tray.
        StorageOptions.Add(new StorageOption(null, L.T("CceNoStorage")));
        foreach (var tray in trays)
        {
            StorageOptions.Add(new StorageOption(tray.Id, tray.Name));
        }
        SelectedStorage = StorageOptions.FirstOrDefault(o => o.Id == _storageLocationId) ?? StorageOptions[0];
    }

    private void SetReferenceImages(BanknoteType type)
    {
        // The obverse takes a Front picture, or else the first picture of any side. The reverse
        // takes only a Back picture. For example, a type with a single Back picture shows it on
        // both sides.
        _obverseRefPath = (type.Media.FirstOrDefault(i => i.Side == BanknoteSide.Front) ?? type.Media.FirstOrDefault())?.FilePath;
        _reverseRefPath = type.Media.FirstOrDefault(i => i.Side == BanknoteSide.Back)?.FilePath;
    }

    private void ApplyReferencePreview()
    {
        // The IsReference flags mark these sides as previews, so HasObverseUserPhoto stays false
        // and AttachImageIfPicked skips them.
        if (string.IsNullOrWhiteSpace(ObverseImagePath) && !string.IsNullOrWhiteSpace(_obverseRefPath))
        {
            ObverseImagePath = _obverseRefPath;
            ObverseIsReference = true;
        }
        if (string.IsNullOrWhiteSpace(ReverseImagePath) && !string.IsNullOrWhiteSpace(_reverseRefPath))
        {
            ReverseImagePath = _reverseRefPath;
            ReverseIsReference = true;
        }
    }

    private void PopulateFromCoin(CollectionItem coin)
    {
        _coinTypeId = coin.CatalogItemId;
        _storageLocationId = coin.StorageLocationId;

        if (coin.CatalogType is not null)
        {
            SetTypeHeader(coin.CatalogType);
        }

        var type = coin.CatalogType;
        // The item's own value comes first, then the catalogue fallbacks. For example, a blank
        // authority and a null issuer with title "X" give "X".
        Authority = FirstNonEmpty(coin.Authority, type?.Issuer?.Name, type?.Title) ?? "";
        Denomination = FirstNonEmpty(coin.Denomination, type?.DenominationDisplay) ?? "";
        Material = CatalogTerms.Material(FirstNonEmpty(coin.Material, type?.Material)) ?? "";
        // Only a null PrintedDate falls back to the type's date range; an empty string is kept as
        // it is.
        DateText = coin.PrintedDate ?? (type is not null ? CoinFormat.DateRange(type.IssueStartDate, type.IssueEndDate) : "");
        Description = FirstNonEmpty(coin.Description, type?.FrontDescription) ?? "";

        InventoryNumber = coin.SerialNumber ?? "";
        Alphabet = coin.Alphabet ?? "";
        Prefix = coin.Prefix ?? "";
        Suffix = coin.Suffix ?? "";
        GradingCompany = coin.GradingCompany ?? "";
        CertificateNumber = coin.CertificateNumber ?? "";
        Grade = coin.GradeCode ?? "";
        // Shown in the current culture; Save reads the text back through ParseDecimal.
        PurchasePriceText = coin.PurchasePrice?.ToString(CultureInfo.CurrentCulture) ?? "";
        PurchaseCurrency = coin.PurchaseCurrency ?? "EUR";
        // The stored DateTime is marked Local, so the DateTimeOffset gets the local offset. Save
        // reads it back through .DateTime.
        PurchaseDate = coin.PurchaseDate is { } pd ? new DateTimeOffset(DateTime.SpecifyKind(pd, DateTimeKind.Local)) : null;
        EstimatedValueText = coin.EstimatedValue?.ToString(CultureInfo.CurrentCulture) ?? "";
        Seller = coin.Seller ?? "";
        Notes = coin.PersonalNotes ?? "";

        IsFavorite = coin.IsFavorite;
        // Duplicate counts as owned here but is written back as Collection.
        IsOwned = coin.Status is CollectionStatus.Collection or CollectionStatus.Duplicate;
        IsForSale = coin.Status == CollectionStatus.ForSale;

        // A side with no stored picture stays null here and may later receive the reference
        // preview.
        ObverseImagePath = coin.Media.FirstOrDefault(i => i.Side == BanknoteSide.Front)?.FilePath;
        ReverseImagePath = coin.Media.FirstOrDefault(i => i.Side == BanknoteSide.Back)?.FilePath;
    }

    private void SetTypeHeader(BanknoteType type)
    {
        // A non-blank Title gives TitleLocalized. Otherwise the title is IssuerLocalized, or the
        // text for "PdfBanknoteType" when that is null.
        TypeTitle = !string.IsNullOrWhiteSpace(type.Title) ? type.TitleLocalized : (type.IssuerLocalized ?? L.T("PdfBanknoteType"));
        // Blank parts are dropped. For example, a denomination and a country with no dates give "A
        // — B".
        TypeSubtitle = string.Join(" — ", new[] { type.DenominationLocalized, type.CountryLocalized, CoinFormat.DateRange(type.IssueStartDate, type.IssueEndDate) }
            .Where(s => !string.IsNullOrWhiteSpace(s)));
    }

    private void PrefillIdentification(BanknoteType type)
    {
        // Uses catalogue values only. Unlike PopulateFromCoin, there are no item values to prefer.
        Authority = type.Issuer?.Name ?? type.Title ?? "";
        Denomination = type.DenominationDisplay ?? "";
        Material = CatalogTerms.Material(type.Material) ?? "";
        DateText = CoinFormat.DateRange(type.IssueStartDate, type.IssueEndDate);
        Description = type.FrontDescription ?? "";
    }

    [RelayCommand]
    private async Task PickObverse()
    {
        // A null path means the dialog was cancelled, so the current picture and flags stay.
        var path = await _dialog.PickImageAsync();
        if (path is null)
        {
            return;
        }
        ObverseImagePath = path;
        ObverseIsReference = false;
        _obversePicked = true;
    }

    [RelayCommand]
    private async Task PickReverse()
    {
        var path = await _dialog.PickImageAsync();
        if (path is null)
        {
            return;
        }
        ReverseImagePath = path;
        ReverseIsReference = false;
        _reversePicked = true;
    }

    [RelayCommand]
    private void CropObverse()
    {
        // Reference previews and empty sides cannot be cropped; the command does nothing for them.
        if (!HasObverseUserPhoto)
        {
            return;
        }
        _cropTarget = 0;
        CropImagePath = ObverseImagePath;
        CropVisible = true;
    }

    [RelayCommand]
    private void CropReverse()
    {
        if (!HasReverseUserPhoto)
        {
            return;
        }
        _cropTarget = 1;
        CropImagePath = ReverseImagePath;
        CropVisible = true;
    }

    [RelayCommand]
    private void CancelCrop()
    {
        CropVisible = false;
    }

    [RelayCommand]
    private void DetourInCrop()
    {
        // Replaces the crop image with a copy that has its background removed and keeps the crop
        // view open. A null result leaves the image unchanged and shows a notification.
        if (string.IsNullOrWhiteSpace(CropImagePath))
        {
            return;
        }

        var result = _sp.GetRequiredService<IImageBackgroundRemover>().RemoveBackgroundToTemp(CropImagePath);
        if (result is not null)
        {
            CropImagePath = result;
            return;
        }

        _notifications.Notify(L.T("NotifyDetourFailed"));
    }

    /// <summary>
    /// The relative rectangle goes to the cropper. If it returns null, the uncropped crop image is
    /// used instead, and the side is still set and marked picked.
    /// </summary>
    public void ApplyCrop(double relX, double relY, double relW, double relH)
    {
        if (string.IsNullOrWhiteSpace(CropImagePath))
        {
            CropVisible = false;
            return;
        }

        var cropped = _sp.GetRequiredService<IImageCropper>().CropToTemp(CropImagePath, relX, relY, relW, relH);
        SetFace(cropped ?? CropImagePath);
    }

    /// <summary>
    /// Uses the crop image as it stands, for example after a background removal, without cutting
    /// it.
    /// </summary>
    public void CommitCrop()
    {
        if (!string.IsNullOrWhiteSpace(CropImagePath))
        {
            SetFace(CropImagePath);
        }
        else
        {
            CropVisible = false;
        }
    }

    /// <summary>
    /// Every crop path ends here: the target side gets the path, loses its reference flag, is
    /// marked picked, and the crop view closes.
    /// </summary>
    private void SetFace(string path)
    {
        if (_cropTarget == 0)
        {
            ObverseImagePath = path;
            ObverseIsReference = false;
            _obversePicked = true;
        }
        else
        {
            ReverseImagePath = path;
            ReverseIsReference = false;
            _reversePicked = true;
        }
        CropVisible = false;
    }

    [RelayCommand]
    private async Task Save()
    {
        await _loading;
        // ForSale wins over IsOwned. An owned item saves as Collection, so a loaded Duplicate
        // status is not kept through save.
        var status = IsForSale
            ? CollectionStatus.ForSale
            : (IsOwned ? CollectionStatus.Collection : CollectionStatus.Wanted);

        // A new item gets a fresh Guid here, but the id returned by AddAsync is the one used for
        // its images. EstimatedValueDate is set to the current UTC time whenever the estimate
        // parses, even on an edit where the value is unchanged.
        var coin = new CollectionItem
        {
            Id = _coinId ?? Guid.NewGuid(),
            CatalogItemId = _coinTypeId,
            SerialNumber = NullIfEmpty(InventoryNumber),
            Alphabet = NullIfEmpty(Alphabet),
            Prefix = NullIfEmpty(Prefix),
            Suffix = NullIfEmpty(Suffix),
            GradingCompany = NullIfEmpty(GradingCompany),
            CertificateNumber = NullIfEmpty(CertificateNumber),
            Status = status,
            GradeCode = NullIfEmpty(Grade),
            PurchasePrice = ParseDecimal(PurchasePriceText),
            PurchaseCurrency = NullIfEmpty(PurchaseCurrency),
            PurchaseDate = PurchaseDate?.DateTime,
            EstimatedValue = ParseDecimal(EstimatedValueText),
            EstimatedValueDate = ParseDecimal(EstimatedValueText) is not null ? DateTime.UtcNow : null,
            Seller = NullIfEmpty(Seller),
            PrintedDate = NullIfEmpty(DateText),
            PersonalNotes = NullIfEmpty(Notes),
            IsFavorite = IsFavorite,
            StorageLocationId = SelectedStorage?.Id,
            Authority = NullIfEmpty(Authority),
            Denomination = NullIfEmpty(Denomination),
            Material = CatalogTerms.MaterialFromDisplay(NullIfEmpty(Material)),
            Description = NullIfEmpty(Description)
        };

        // A new item passes the picked flags to AttachImageIfPicked. An edit checks the same flags
        // before calling it, so unpicked sides keep their stored images.
        var isNew = _coinId is null;
        if (isNew)
        {
            var newId = await _collection.AddAsync(coin);
            _coinId = newId;
            await AttachImageIfPicked(_coinId.Value, BanknoteSide.Front, ObverseImagePath, _obversePicked);
            await AttachImageIfPicked(_coinId.Value, BanknoteSide.Back, ReverseImagePath, _reversePicked);
        }
        else
        {
            await _collection.UpdateAsync(coin);
            if (_obversePicked) await AttachImageIfPicked(coin.Id, BanknoteSide.Front, ObverseImagePath, true);
            if (_reversePicked) await AttachImageIfPicked(coin.Id, BanknoteSide.Back, ReverseImagePath, true);
        }

        // The notification names the item by its serial number, or by the type title when there is
        // none.
        var label = string.IsNullOrWhiteSpace(coin.SerialNumber) ? TypeTitle : coin.SerialNumber;
        _notifications.Notify(isNew ? L.F("NotifyBanknoteSaved", label) : L.F("NotifyBanknoteUpdated", label));
        NavigateToCollection();
    }

    /// <summary>
    /// Copies the picked file through the image storage and links the returned stored path to the
    /// item's side.
    /// </summary>
    private async Task AttachImageIfPicked(Guid coinId, BanknoteSide side, string? path, bool picked)
    {
        if (!picked || string.IsNullOrWhiteSpace(path))
        {
            return;
        }

        var stored = await _imageStorage.SaveCollectionImageAsync(path);
        await _collection.AddImageAsync(coinId, side, stored);
    }

    [RelayCommand]
    private void Cancel() => NavigateToCollection();

    [RelayCommand]
    private async Task Delete()
    {
        // An item that was never saved has nothing to delete, so Delete only leaves the form.
        if (_coinId is not { } id)
        {
            NavigateToCollection();
            return;
        }

        if (!await _dialog.ConfirmAsync(L.T("CceDeleteTitle"), L.T("CceDeleteConfirm")))
        {
            return;
        }

        await _collection.DeleteAsync(id);
        _notifications.Notify(L.T("NotifyBanknoteDeleted"));
        NavigateToCollection();
    }

    [RelayCommand]
    private async Task ExportPdf()
    {
        if (_coinId is null)
        {
            return;
        }

        // Exports the stored item, not the unsaved form fields.
        var coin = await _collection.GetByIdAsync(_coinId.Value);
        if (coin is null)
        {
            return;
        }

        // Without a serial number, the name uses the first 8 of the Id's 32 "N" hex digits, for
        // example "BanknoteDesk_" followed by those 8 digits.
        var suggested = "BanknoteDesk_" + (coin.SerialNumber ?? coin.Id.ToString("N")[..8]);
        var target = await _dialog.SaveFileAsync(suggested, "pdf", L.T("DialogPdfFileType"));
        if (target is null)
        {
            return;
        }

        await _pdf.GenerateCollectionItemAsync(coin, target);
        _notifications.Notify(L.T("NotifyPdfExported"));
    }

    /// <summary>
    /// The target view model is resolved from the provider on each navigation.
    /// </summary>
    private void NavigateToCollection() => _navigation.Navigate(_sp.GetRequiredService<CollectionViewModel>());

    /// <summary>
    /// Blank text becomes null and any other text is trimmed. For example, "  ab " gives "ab".
    /// </summary>
    private static string? NullIfEmpty(string? s) => string.IsNullOrWhiteSpace(s) ? null : s.Trim();

    /// <summary>
    /// Returns null when every value is null or blank.
    /// </summary>
    private static string? FirstNonEmpty(params string?[] values) =>
        values.FirstOrDefault(v => !string.IsNullOrWhiteSpace(v));

    /// <summary>
    /// Returns null for blank or unparsable text, so the amount is saved as absent.
    /// </summary>
    private static decimal? ParseDecimal(string? text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return null;
        }

        var trimmed = text.Trim();
        // French format is tried first, so "12,50" gives 12.50. "12.50" and "1,234.5" fail there
        // and then parse in invariant format as 12.50 and 1234.5.
        if (decimal.TryParse(trimmed, NumberStyles.Number, CultureInfo.GetCultureInfo("fr-FR"), out var fr))
        {
            return fr;
        }
        if (decimal.TryParse(trimmed, NumberStyles.Number, CultureInfo.InvariantCulture, out var inv))
        {
            return inv;
        }
        return null;
    }
}
