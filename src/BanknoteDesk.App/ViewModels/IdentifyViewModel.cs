/*
 * Drives a photo identification screen where the user picks front and back images, can crop or
 * strip their background, then matches them against catalogue entries that have media, or asks a
 * vision service for a text description. The picked paths live in ObversePhotoPath and
 * ReversePhotoPath. A crop command copies one of them into CropImagePath and records in
 * _cropTarget which face to write back, and ApplyCrop or CommitCrop returns the result through
 * SetFace. Identify fills Candidates with ranked matches, and SelectCandidate opens the detail
 * view for one of them.
 */
using BanknoteDesk.Core.Catalogue;
using BanknoteDesk.Core.Entities;
using BanknoteDesk.Core.Images;
using BanknoteDesk.Core.Recognition;
using BanknoteDesk.Core.Vision;
using BanknoteDesk.App.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using System.Collections.ObjectModel;

namespace BanknoteDesk.App.ViewModels;

public partial class IdentifyViewModel : ViewModelBase
{
    private readonly ICatalogueService _catalogue;
    private readonly ICoinRecognitionService _recognition;
    private readonly IVisionIdentificationService _vision;
    private readonly IImageCropper _cropper;
    private readonly DialogService _dialog;
    private readonly NavigationService _navigation;
    private readonly IServiceProvider _sp;

    /// <summary>
    /// Cleared at the start of each Identify run, then filled in the order the matcher returns its
    /// matches.
    /// </summary>
    public ObservableCollection<RecognitionCandidate> Candidates { get; } = new();

    // Which face the cropper targets (0 = obverse, 1 = reverse).
    private int _cropTarget;

    [ObservableProperty] private bool _cropVisible;
    [ObservableProperty] private string? _cropImagePath;

    [ObservableProperty] private string? _obversePhotoPath;
    [ObservableProperty] private string? _reversePhotoPath;
    [ObservableProperty][NotifyPropertyChangedFor(nameof(HasAnyPhoto))]private bool _hasObverse;
    [ObservableProperty][NotifyPropertyChangedFor(nameof(HasAnyPhoto))] private bool _hasReverse;

    [ObservableProperty] private bool _isRecognizing;
    [ObservableProperty] private bool _hasCandidates;
    [ObservableProperty] private bool _noMatch;
    [ObservableProperty] private string _status = L.T("IdStatusStart");

    // — Identify-by-photo (AI vision) —
    [ObservableProperty] private bool _aiEnabled;
    [ObservableProperty] private string _aiProviderLabel = "";
    [ObservableProperty] private bool _aiBusy;
    [ObservableProperty] private bool _hasAiResult;
    [ObservableProperty] private string _aiResultText = "";
    [ObservableProperty] private string _aiError = "";
    [ObservableProperty] private bool _hasAiError;

    public IdentifyViewModel(
        ICatalogueService catalogue,
        ICoinRecognitionService recognition,
        IVisionIdentificationService vision,
        IImageCropper cropper,
        DialogService dialog,
        NavigationService navigation,
        IServiceProvider sp)
    {
        _catalogue = catalogue;
        _recognition = recognition;
        _vision = vision;
        _cropper = cropper;
        _dialog = dialog;
        _navigation = navigation;
        _sp = sp;
        // This is only a snapshot taken at construction; RefineWithAi reads both values again on
        // every run.
        AiEnabled = _vision.IsConfigured;
        AiProviderLabel = _vision.ProviderLabel;
    }

    /// <summary>
    /// Computed with no backing field, so the NotifyPropertyChangedFor attributes on HasObverse and
    /// HasReverse raise its change notification.
    /// </summary>
    public bool HasAnyPhoto => HasObverse || HasReverse;

    [RelayCommand]
    private async Task RefineWithAi()
    {
        AiEnabled = _vision.IsConfigured;
        AiProviderLabel = _vision.ProviderLabel;
        // Returns before AiBusy is set, so a missing configuration shows an error without a busy
        // state.
        if (!AiEnabled) { AiError = L.T("IdAiNotConfigured"); HasAiError = true; HasAiResult = false; return; }
        // Without any photo, the command returns silently and leaves earlier results in place.
        if (!HasAnyPhoto) return;

        AiBusy = true;
        // Clears the previous outcome first, so an old result or error is not shown while the call
        // runs.
        AiError = ""; HasAiError = false; HasAiResult = false;
        // The finally resets AiBusy both on the early return after a failed result and when the
        // call throws.
        try
        {
            var r = await _vision.IdentifyAsync(ObversePhotoPath, ReversePhotoPath);
            if (!r.Success)
            {
                AiError = r.Error ?? L.T("IdAiFailed");
                HasAiError = true;
                return;
            }

            var lines = new List<string>();
            // Adds a line only for non-blank values. For example, if only Authority and Confidence
            // are filled, AiResultText ends up as two lines joined by a newline.
            void add(string label, string? value) { if (!string.IsNullOrWhiteSpace(value)) lines.Add(L.F("IdAiLine", label, value)); }
            add(L.T("PdfIssuer"), r.Authority);
            add(L.T("PdfDenomination"), r.Denomination);
            add(L.T("PdfCountry"), r.Mint);
            add(L.T("PdfMaterial"), r.Material);
            add(L.T("PdfDate"), r.DateText);
            add(L.T("IdAiFrontText"), r.ObverseLegend);
            add(L.T("IdAiBackText"), r.ReverseLegend);
            add(L.T("IdAiConfidence"), r.Confidence);
            add(L.T("PdfDescription"), r.Description);

            AiResultText = lines.Count > 0 ? string.Join("\n", lines) : L.T("IdAiNothing");
            HasAiResult = true;
        }
        finally { AiBusy = false; }
    }

    [RelayCommand]
    private async Task ImportObverse()
    {
        var path = await _dialog.PickImageAsync();
        // A cancelled dialog returns null, which keeps the earlier photo and its flag unchanged.
        if (path is null) return;
        ObversePhotoPath = path;
        HasObverse = true;
        Status = L.T("IdStatusFrontReady");
    }

    [RelayCommand]
    private async Task ImportReverse()
    {
        var path = await _dialog.PickImageAsync();
        if (path is null) return;
        ReversePhotoPath = path;
        HasReverse = true;
        Status = L.T("IdStatusBackReady");
    }

    [RelayCommand]
    private void CropObverse()
    {
        if (!HasObverse) return;
        _cropTarget = 0;
        CropImagePath = ObversePhotoPath;
        CropVisible = true;
    }

    [RelayCommand]
    private void CropReverse()
    {
        if (!HasReverse) return;
        _cropTarget = 1;
        CropImagePath = ReversePhotoPath;
        CropVisible = true;
    }

    [RelayCommand]
    private void CancelCrop() => CropVisible = false;

    [RelayCommand]
    private void DetourInCrop()
    {
        if (string.IsNullOrWhiteSpace(CropImagePath)) return;
        // The background remover is resolved from the provider each time it is used, not injected.
        var det = _sp.GetRequiredService<BanknoteDesk.Core.Images.IImageBackgroundRemover>();
        var outPath = det.RemoveBackgroundToTemp(CropImagePath);
        // On success, the cropper keeps showing the background-stripped temp file, so a later
        // ApplyCrop or CommitCrop uses that file. On failure, the cropper stays open on the
        // previous image.
        if (outPath is not null) CropImagePath = outPath;
        else Status = L.T("NotifyDetourFailed");
    }

    public void ApplyCrop(double relX, double relY, double relW, double relH)
    {
        // The four values are fractions of the image size that are passed through to the cropper.
        if (string.IsNullOrWhiteSpace(CropImagePath)) { CropVisible = false; return; }
        var cropped = _cropper.CropToTemp(CropImagePath, relX, relY, relW, relH);
        // If the cropper returns null, the uncropped image is assigned to the face instead.
        SetFace(cropped ?? CropImagePath);
    }

    /// <summary>Keeps the image as-is.</summary>
    public void CommitCrop()
    {
        // If DetourInCrop ran, CropImagePath already points at its output, so that file becomes
        // the face.
        if (!string.IsNullOrWhiteSpace(CropImagePath)) SetFace(CropImagePath);
        else CropVisible = false;
    }

    private void SetFace(string path)
    {
        // Any value other than 0 writes to the reverse photo.
        if (_cropTarget == 0) ObversePhotoPath = path; else ReversePhotoPath = path;
        Status = L.T("IdStatusPhotoUpdated");
        CropVisible = false;
    }

    [RelayCommand]
    private async Task Identify()
    {
        // Needs at least one face; a single side is matched with the other passed as whatever path
        // it holds.
        if (!HasObverse && !HasReverse) return;

        IsRecognizing = true;
        HasCandidates = false;
        NoMatch = false;
        Candidates.Clear();
        Status = HasObverse && HasReverse ? L.T("IdStatusAnalysingBoth") : L.T("IdStatusAnalysing");

        // Capture the picked photos as plain strings before leaving the UI thread.
        string? obv = ObversePhotoPath;
        string? rev = ReversePhotoPath;

        try
        {
            var total = await _catalogue.CountAsync();
            // Loads the whole catalogue as one page; Math.Max keeps the page size at 1 when the
            // count is 0.
            var all = await _catalogue.GetPageAsync(0, Math.Max(1, total));
            var withImages = all.Where(t => t.Media.Count > 0).ToList();

            // The obverse list takes every media item not marked Back and the reverse list every
            // item not marked Front. An item with any other side value therefore appears in both
            // lists. Blank file paths are dropped.
            var entries = withImages
            .Select(t => new CoinSidedEntry(
                t.Id,
                t.Media.Where(i => i.Side != BanknoteDesk.Core.BanknoteSide.Back)
                        .Select(i => i.FilePath).Where(p => !string.IsNullOrWhiteSpace(p)).ToList(),
                t.Media.Where(i => i.Side != BanknoteDesk.Core.BanknoteSide.Front)
                        .Select(i => i.FilePath).Where(p => !string.IsNullOrWhiteSpace(p)).ToList()))
            .ToList();

            // Match off the UI thread so the spinner keeps animating.
            var matches = await Task.Run(
                () => _recognition.MatchTwoSided(obv, rev, entries, topN: 6));

            // ToDictionary throws on a repeated Id, and that exception ends in the catch below.
            var byId = withImages.ToDictionary(t => t.Id);

            foreach (var m in matches)
            {
                // Matches whose id has no entry in the dictionary are skipped.
                if (byId.TryGetValue(m.CoinTypeId, out var t))
                    Candidates.Add(new RecognitionCandidate(t, m.Similarity));
            }

            HasCandidates = Candidates.Count > 0;
            NoMatch = !HasCandidates;
            Status = HasCandidates
                ? (HasObverse && HasReverse ? L.T("IdStatusClosestBoth") : L.T("IdStatusClosest"))
                : L.T("IdStatusNoMatch");
        }
        catch
        {
            // Any exception from loading the catalogue, matching or mapping ends here and leaves
            // Candidates empty or partly filled.
            Status = L.T("IdStatusFailed");
        }
        finally
        {
            IsRecognizing = false;
        }
    }

    [RelayCommand]
    private void SelectCandidate(RecognitionCandidate? candidate)
    {
        if (candidate is null) return;
        // ActivatorUtilities resolves the view model's other constructor arguments from _sp and
        // supplies CoinTypeId as the extra argument.
        _navigation.Navigate(ActivatorUtilities.CreateInstance<CoinTypeDetailViewModel>(
            _sp, candidate.CoinTypeId));
    }
}
