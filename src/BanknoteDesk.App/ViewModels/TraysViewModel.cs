/*
 * Drives the trays screen: it loads the tray list, and opening a tray fills Slots with that tray's
 * items plus one trailing empty slot. Opening a tray also fills Unassigned with the items that
 * GetUnassignedAsync returns. Every command that changes data calls ITrayService first, then
 * reloads the slots and the tray list so that counts and pickers stay current. _selectedTrayId is
 * the shared state: SelectTrayAsync sets it, DeleteTray clears it, and each tray-specific action
 * returns early while it is null.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using BanknoteDesk.App.Services;
using BanknoteDesk.Core.Trays;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;

namespace BanknoteDesk.App.ViewModels;

/// <summary>Banknote trays — numbered slots with a drill-down contents view (each tray is a storage location).</summary>
public partial class TraysViewModel : ViewModelBase
{
    private readonly ITrayService            _trays;
    private readonly NavigationService        _navigation;
    private readonly DialogService       _dialog;
    private readonly NotificationService  _notifications;
    private readonly IServiceProvider      _sp;

    public ObservableCollection<TrayItem>  Trays { get; } = new();
    public ObservableCollection<TraySlot>  Slots { get; } = new();   // contents of the selected tray
    public ObservableCollection<CoinChip>  Unassigned { get; } = new();   // pick-from list

    /// <summary>
    /// Null while no tray is open.
    /// </summary>
    private Guid? _selectedTrayId;
    [ObservableProperty] private bool   _hasTrays;
    [ObservableProperty] private bool   _hasSelection;               // a tray is open
    [ObservableProperty] private bool      _showPicker;
    [ObservableProperty] private bool       _zoomVisible;
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(HasZoomImage))]
    private string           _zoomImagePath = "";                 // obverse
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(HasZoomBack))]
    private string           _zoomBackImagePath = "";                 // reverse

    public bool HasZoomImage => !string.IsNullOrWhiteSpace(ZoomImagePath);
    public bool HasZoomBack => !string.IsNullOrWhiteSpace(ZoomBackImagePath);
    [ObservableProperty] private string _selectedTrayName  = "", _editTrayName = "", _editTrayLocation = "";
    [ObservableProperty] private int    _gridColumns       = 5;   // tray grid width
    [ObservableProperty] private string _newTrayName       = "", _newTrayLocation = "";
    [ObservableProperty] private string _zoomLabel         = "";

    public TraysViewModel(ITrayService trays, NavigationService navigation, DialogService dialog,
                          NotificationService notifications, IServiceProvider sp)
    {
        _trays = trays; _navigation = navigation; _dialog = dialog; _notifications = notifications; _sp = sp;
        // The returned task is discarded, so the constructor does not wait and Trays stays empty
        // until the first load finishes.
        _ = LoadTraysAsync();
    }

    private async Task LoadTraysAsync()
    {
        var all = await _trays.GetAllAsync();
        Trays.Clear();
        foreach (var l in all)
            Trays.Add(new TrayItem(l.Id, l.Name, l.Description, L.F("TrBanknoteCount", l.Items.Count)));
        HasTrays = Trays.Count > 0;
    }

    [RelayCommand]
    private async Task CreateTray()
    {
        // The location is trimmed, or null when blank; the name is passed as typed and is not
        // validated here.
        var id = await _trays.CreateAsync(NewTrayName, NullIfEmpty(NewTrayLocation));
        NewTrayName = NewTrayLocation = "";
        await LoadTraysAsync();
        var created = Trays.FirstOrDefault(t => t.Id == id);
        // The list is reloaded first so the new tray exists in Trays; if the id is not found, no
        // tray is opened.
        if (created != null) await SelectTrayAsync(created);   // open the new tray
    }

    /// <summary>Open a tray — shows its contents (slot grid).</summary>
    public async Task SelectTrayAsync(TrayItem tray)
    {
        _selectedTrayId = tray.Id;
        // The edit fields are seeded from the tray so the rename form starts with its current
        // values, and a null location shows as empty.
        SelectedTrayName = tray.Name; EditTrayName = tray.Name; EditTrayLocation = tray.Location ?? "";
        HasSelection = true;
        // Closing the picker stops it staying open from a previously selected tray.
        ShowPicker = false;
        await RefreshSlotsAsync();
    }
    [RelayCommand]
    private async Task RenameTray()
    {
        if (_selectedTrayId is not { } id) return;
        if (string.IsNullOrWhiteSpace(EditTrayName)) { _notifications.Notify(L.T("NotifyTrayNameEmpty")); return; }
        await _trays.RenameAsync(id, EditTrayName, NullIfEmpty(EditTrayLocation));
        // The header shows the trimmed name right away, and the reload then refreshes the card in
        // the list.
        SelectedTrayName = EditTrayName.Trim();
        await LoadTraysAsync();
        _notifications.Notify(L.T("NotifyTrayRenamed"));
    }
    [RelayCommand]
    private async Task DeleteTray()
    {
        if (_selectedTrayId is not { } id) return;
        // If the user declines, nothing is deleted and the selection stays.
        if (!await _dialog.ConfirmAsync(L.T("TrDeleteTitle"), L.F("TrDeleteConfirm", SelectedTrayName))) return;
        await _trays.DeleteAsync(id);
        // The selection is cleared before the reload so the view falls back to the tray list.
        _selectedTrayId = null; HasSelection = false; Slots.Clear();
        await LoadTraysAsync();
        _notifications.Notify(L.T("NotifyTrayDeleted"));
    }

    /// <summary>Slots of the open tray: numbered, with a coin or "+".</summary>
    private async Task RefreshSlotsAsync()
    {
        if (_selectedTrayId is not { } id) return;
        var items = await _trays.GetItemsAsync(id);
        Slots.Clear();
        // Positions are zero-based in the order the service returns. For example, three items give
        // slots 0, 1 and 2, and the empty slot gets position 3.
        var pos = 0;
        foreach (var it in items) Slots.Add(new TraySlot(pos++, it.Id, FrontImage(it), BackImage(it), Label(it), false));
        Slots.Add(new TraySlot(pos, null, null, null, "", true));    // the next empty slot
        // The picker list is rebuilt together with the slots, so an assign or remove updates both.
        var free = await _trays.GetUnassignedAsync();
        Unassigned.Clear();
        foreach (var c in free) Unassigned.Add(new CoinChip(c.Id, Label(c), FrontImage(c)));
    }

    /// <summary>Slot tap: an empty slot opens the coin picker; a filled slot zooms the coin.</summary>
    public void SlotClicked(TraySlot slot)
    {
        if (_selectedTrayId is not { } trayId) return;
        // An empty slot opens the picker only when there are unassigned coins; otherwise the tap
        // has no visible effect.
        if (slot.IsEmpty) { ShowPicker = Unassigned.Count > 0; return; }
        // Either path may be null; HasZoomImage and HasZoomBack then report false.
        ZoomImagePath = slot.ImagePath; ZoomBackImagePath = slot.BackImagePath;
        ZoomLabel = slot.Label; ZoomVisible = true;
    }
    /// <summary>◀ on a slot: remove the coin from the tray (it's not deleted).</summary>
    public async Task RemoveFromTrayAsync(TraySlot slot)
    {
        // The trailing empty slot has a null CoinId, so removing it does nothing.
        if (slot.CoinId is not { } id) return;
        await _trays.UnassignAsync(id);
        await RefreshSlotsAsync();
        // The tray list is reloaded so the count on the tray card drops.
        await LoadTraysAsync();
    }
    [RelayCommand] private void CloseZoom() => ZoomVisible = false;

    /// <summary>Add a coin from the picker to the open tray.</summary>
    public async Task PickCoinAsync(CoinChip chip)
    {
        if (_selectedTrayId is not { } id) return;
        await _trays.AssignAsync(chip.Id, id);
        ShowPicker = false;
        await RefreshSlotsAsync();
        await LoadTraysAsync();
    }
    [RelayCommand]
    private void CancelPick() => ShowPicker = false;

    /// <summary>
    /// Falls back from issuer, to title, to serial number, to a generic localized label.
    /// </summary>
    private static string Label(Core.Entities.CollectionItem c) => c.CatalogType?.IssuerLocalized ?? c.CatalogType?.TitleLocalized ?? c.SerialNumber ?? L.T("DashBanknote");
    // Obverse → any own image → the catalog type's images.
    private static string? FrontImage(Core.Entities.CollectionItem c) =>
        c.Media.FirstOrDefault(i => i.Side == Core.BanknoteSide.Front)?.FilePath
        ?? c.Media.FirstOrDefault()?.FilePath
        ?? c.CatalogType?.Media.FirstOrDefault(i => i.Side == Core.BanknoteSide.Front)?.FilePath
        ?? c.CatalogType?.Media.FirstOrDefault()?.FilePath;

    /// <summary>
    /// Unlike FrontImage, there is no "any image" step, so an item with only front images yields
    /// null here.
    /// </summary>
    private static string? BackImage(Core.Entities.CollectionItem c) =>
        c.Media.FirstOrDefault(i => i.Side == Core.BanknoteSide.Back)?.FilePath
        ?? c.CatalogType?.Media.FirstOrDefault(i => i.Side == Core.BanknoteSide.Back)?.FilePath;
    /// <summary>
    /// Whitespace-only input becomes null; any other input is trimmed.
    /// </summary>
    private static string? NullIfEmpty(string s) => string.IsNullOrWhiteSpace(s) ? null : s.Trim();
}
