/*
 * Edits one catalogue type by its id and saves the result as an editorial override. Loading copies
 * the type's fields into bindable text properties. Save rebuilds a new BanknoteType from those
 * strings, copies any newly picked image into image storage, and hands the type, the new paths and
 * the removal flags to the override service. The pick and remove commands set four flags that
 * decide, side by side, whether Save copies a file or asks for an image to be removed. Both save
 * and cancel end by navigating to a detail view model for the same id.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BanknoteDesk.App.Services;
using BanknoteDesk.Core;
using BanknoteDesk.Core.BanknoteCatalog;
using BanknoteDesk.Core.Catalogue;
using BanknoteDesk.Core.Entities;
using BanknoteDesk.Core.Images;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;

namespace BanknoteDesk.App.ViewModels;

/// <summary>Formulaire d'édition d'un <see cref="BanknoteType"/> (champs BCE : émetteur, dates, n°, pièces), avec import d'images.</summary>
public partial class CoinTypeEditViewModel : ViewModelBase
{
    /// <summary>
    /// Id of the type being edited; it drives the load, becomes the Id of the rebuilt type on save,
    /// and is passed to the detail view on navigation.
    /// </summary>
    private readonly Guid _id;
    private readonly ICatalogueService _catalogue;
    private readonly IEditorialOverrideService _overrides;
    private readonly IImageStorage _imageStorage;
    private readonly DialogService _dialog;
    private readonly NavigationService _navigation;
    private readonly NotificationService _notifications;
    private readonly IServiceProvider _sp;

    /// <summary>
    /// Picked means the side's path is a user-chosen file that Save must copy; Cleared means the
    /// user removed that side. Pick sets Picked and resets Cleared, Remove does the opposite, so
    /// the two are never both true for a side.
    /// </summary>
    private bool _obversePicked, _reversePicked, _obverseCleared, _reverseCleared;

    /// <summary>
    /// Header texts for display only; Save does not read them.
    /// </summary>
    [ObservableProperty] private string _typeTitle = "";
    [ObservableProperty] private string _typeSubtitle = "";
    /// <summary>
    /// NotifyPropertyChangedFor also raises HasObverseImage, so bindings to it refresh whenever the
    /// path changes.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasObverseImage))] private string? _obverseImagePath;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasReverseImage))] private string? _reverseImagePath;

    [ObservableProperty] private string _title = "";         // titre
    [ObservableProperty] private string _subtitle = "";       // sous-titre
    [ObservableProperty] private string _denomination = "";  // valeur
    [ObservableProperty] private string _material = "";      // métal
    [ObservableProperty] private string _series = "";         // série
    [ObservableProperty] private string _primarySubject = ""; // sujet principal
    [ObservableProperty] private string _typeFormat = "";    // catégorie de pièce
    [ObservableProperty] private string _widthText = "";      // largeur (mm)
    [ObservableProperty] private string _heightText = "";     // hauteur (mm)
    [ObservableProperty] private string _watermarkText = "";  // filigrane
    [ObservableProperty] private string _dateFromText = ""; // début d'émission
    [ObservableProperty] private string _dateToText = "";   // fin d'émission
    [ObservableProperty] private string _description = "";  // résumé catalogue
    [ObservableProperty] private string _obverseDescription = "";
    [ObservableProperty] private string _reverseDescription = "";
    [ObservableProperty] private string _referencePrimary = "";
    [ObservableProperty] private string _notes = "";          // notes du collectionneur

    /// <summary>Métaux proposés dans l'éditeur.</summary>
    public string[] Materials { get; } = MaterialCatalog.Display;

    /// <summary>Dénominations proposées dans l'éditeur.</summary>
    public string[] Denominations { get; } = DenominationCatalog.All;

    /// <summary>
    /// A blank or whitespace-only path counts as no image.
    /// </summary>
    public bool HasObverseImage => !string.IsNullOrWhiteSpace(ObverseImagePath);
    public bool HasReverseImage => !string.IsNullOrWhiteSpace(ReverseImagePath);

    public CoinTypeEditViewModel(Guid id, ICatalogueService catalogue, IEditorialOverrideService overrides, IImageStorage imageStorage, DialogService dialog, NavigationService navigation, NotificationService notifications, IServiceProvider sp)
    {
        _id = id;
        _catalogue = catalogue;
        _overrides = overrides;
        _imageStorage = imageStorage;
        _dialog = dialog;
        _navigation = navigation;
        _notifications = notifications;
        _sp = sp;

        // Loading is started but not awaited, so every field keeps its empty default until the
        // fetch completes; an unknown id leaves them empty.
        _ = LoadAsync();
    }

    /// <summary>Fabrique un ViewModel résolu via le ServiceProvider (pour la navigation).</summary>
    public static CoinTypeEditViewModel Create(IServiceProvider sp, Guid id) =>
        new(id,
            sp.GetRequiredService<ICatalogueService>(),
            sp.GetRequiredService<IEditorialOverrideService>(),
            sp.GetRequiredService<IImageStorage>(),
            sp.GetRequiredService<DialogService>(),
            sp.GetRequiredService<NavigationService>(),
            sp.GetRequiredService<NotificationService>(),
            sp);

    private async Task LoadAsync()
    {
        var type = await _catalogue.GetByIdAsync(_id);
        if (type is null)
            return;

        // The localized title is used only when the raw Title is non-blank; otherwise the
        // localized issuer is used, then a localized fallback label.
        TypeTitle = !string.IsNullOrWhiteSpace(type.Title) ? type.TitleLocalized : type.IssuerLocalized ?? L.T("CteReferenceType");
        // For example, "5 euro" and "France" give "5 euro — France"; blank parts are dropped, so a
        // single value appears with no separator.
        TypeSubtitle = string.Join(" — ", new[] { type.DenominationLocalized, type.CountryLocalized }.Where(s => !string.IsNullOrWhiteSpace(s)));

        // When no medium is marked Front, the first medium of any side is shown on the front, so
        // a single unlabelled picture still appears.
        var obverse = type.Media.FirstOrDefault(i => i.Side == BanknoteSide.Front) ?? type.Media.FirstOrDefault();
        // The back has no fallback, so a type whose only medium is tagged Back shows that same
        // picture on both sides.
        var reverse = type.Media.FirstOrDefault(i => i.Side == BanknoteSide.Back);
        // Paths loaded here leave the Picked flags false, so Save does not copy existing images
        // again.
        ObverseImagePath = obverse?.FilePath;
        ReverseImagePath = reverse?.FilePath;

        Title = type.Title ?? "";
        Subtitle = type.Subtitle ?? "";
        Denomination = type.DenominationDisplay ?? "";
        // The stored material is turned into its display label here, and Save maps the label back
        // with MaterialFromDisplay.
        Material = CatalogTerms.Material(type.Material) ?? "";
        Series = type.SeriesName ?? "";
        PrimarySubject = type.PrimarySubject ?? "";
        TypeFormat = type.TypeName ?? "";
        // Widths are formatted in fr-FR, the same culture ParseInt reads them back with.
        WidthText = type.WidthMm?.ToString(Fr) ?? "";
        HeightText = type.HeightMm?.ToString(Fr) ?? "";
        WatermarkText = type.WatermarkDescription ?? "";
        DateFromText = type.IssueStartDate ?? "";
        DateToText = type.IssueEndDate ?? "";
        Description = type.CatalogSummary ?? "";
        ObverseDescription = type.FrontDescription ?? "";
        ReverseDescription = type.BackDescription ?? "";
        // Only the first reference number is editable; Save puts it back as the type's first.
        ReferencePrimary = type.ReferenceNumbers.FirstOrDefault()?.ReferenceNumber ?? "";
        Notes = type.CollectorNotes ?? "";
    }

    [RelayCommand]
    private async Task Save()
    {
        // Title falls back to "" rather than null, while every other blank text field becomes
        // null. Non-numeric sizes such as "12,5" parse to null. The reference list holds either
        // the one trimmed reference or nothing.
        var type = new BanknoteType
        {
            Id = _id,
            Title = NullIfEmpty(Title) ?? "",
            Subtitle = NullIfEmpty(Subtitle),
            DenominationDisplay = NullIfEmpty(Denomination),
            Material = CatalogTerms.MaterialFromDisplay(NullIfEmpty(Material)),
            SeriesName = NullIfEmpty(Series),
            PrimarySubject = NullIfEmpty(PrimarySubject),
            TypeName = NullIfEmpty(TypeFormat),
            WidthMm = ParseInt(WidthText),
            HeightMm = ParseInt(HeightText),
            WatermarkDescription = NullIfEmpty(WatermarkText),
        IssueStartDate = NullIfEmpty(DateFromText),
        IssueEndDate = NullIfEmpty(DateToText),
            CatalogSummary = NullIfEmpty(Description),
            FrontDescription = NullIfEmpty(ObverseDescription),
            BackDescription = NullIfEmpty(ReverseDescription),
            CollectorNotes = NullIfEmpty(Notes),
            ReferenceNumbers = NullIfEmpty(ReferencePrimary) is { } reference ? [new() { ReferenceNumber = reference }] : []
        };

        // Images are copied before the override is saved. Any exception from a copy or from the
        // save is reported, and the form stays open without navigating.
        try
        {
            string? obversePath = null, reversePath = null;
            // A new image is copied only when it was picked in this session, its path is non-blank
            // and the file still exists; otherwise obversePath stays null.
            if (_obversePicked && !string.IsNullOrWhiteSpace(ObverseImagePath) && File.Exists(ObverseImagePath))
                obversePath = (await _imageStorage.SaveCollectionImageAsync(ObverseImagePath)).LocalPath;
            if (_reversePicked && !string.IsNullOrWhiteSpace(ReverseImagePath) && File.Exists(ReverseImagePath))
                reversePath = (await _imageStorage.SaveCollectionImageAsync(ReverseImagePath)).LocalPath;

            await _overrides.SaveAsync(type, obversePath, reversePath, _obverseCleared, _reverseCleared);
        }
        catch (Exception ex)
        {
            // The notice is the localized failure prefix followed by the exception message.
            _notifications.Notify(L.T("NotifySaveFailed") + " " + ex.Message); return;
        }

        // This is reached only when every step inside the try succeeded.
        _notifications.Notify(L.T("NotifyTypeCorrected"));
        NavigateToDetail();
    }

    [RelayCommand]
    private async Task PickObverse()
    {
        var path = await _dialog.PickImageAsync();
        // A null path means the dialog was dismissed; the current image and flags are left
        // unchanged.
        if (path is null)
            return;
        ObverseImagePath = path;
        _obversePicked = true;
        _obverseCleared = false;
    }

    [RelayCommand]
    private async Task PickReverse()
    {
        var path = await _dialog.PickImageAsync();
        if (path is null)
            return;
        ReverseImagePath = path;
        _reversePicked = true;
        _reverseCleared = false;
    }

    /// <summary>
    /// Removal clears the preview, drops any pending copy and sets Cleared so that Save reports the
    /// removal to the override service.
    /// </summary>
    [RelayCommand] private void RemoveObverse() { ObverseImagePath = null; _obversePicked = false; _obverseCleared = true; }
    [RelayCommand] private void RemoveReverse() { ReverseImagePath = null; _reversePicked = false; _reverseCleared = true; }
    [RelayCommand] private void Cancel() => NavigateToDetail();

    /// <summary>
    /// ActivatorUtilities resolves the detail view model's services from _sp and supplies _id as
    /// the extra constructor argument.
    /// </summary>
    private void NavigateToDetail() => _navigation.Navigate(ActivatorUtilities.CreateInstance<CoinTypeDetailViewModel>(_sp, _id));

    /// <summary>
    /// Whitespace-only input becomes null; other input is returned trimmed.
    /// </summary>
    private static string? NullIfEmpty(string? s) => string.IsNullOrWhiteSpace(s) ? null : s.Trim();

    private static int? ParseYear(string? text) =>
        int.TryParse((text ?? "").Trim(), NumberStyles.Integer, Fr, out var v) ? v : null;

    /// <summary>
    /// With NumberStyles.Integer and fr-FR, " -3 " parses to -3, while "3,0" or "abc" give null.
    /// </summary>
    private static int? ParseInt(string? text) =>
        int.TryParse((text ?? "").Trim(), NumberStyles.Integer, Fr, out var v) ? v : null;

    private static decimal? ParseDecimal(string? text)
    {
        if (string.IsNullOrWhiteSpace(text)) return null;
        var value = text.Trim();
        if (decimal.TryParse(value, NumberStyles.Number, Fr, out var v)) return v;
        if (decimal.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out v)) return v;
        return null;
    }

    /// <summary>
    /// The shared culture for formatting sizes in LoadAsync and parsing them on save.
    /// </summary>
    private static readonly CultureInfo Fr = CultureInfo.GetCultureInfo("fr-FR");
}
