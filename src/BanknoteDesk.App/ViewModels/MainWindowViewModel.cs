/*
 * Runs the main window. The menu selection and NavigationService feed each other: choosing an
 * entry resolves its screen from the container, and any navigation updates the page and the lit
 * entry. Notifications are added on the UI thread and removed after five seconds; the ticker
 * cycles its lines every eight seconds.
 */
using System.Collections.ObjectModel;
using Avalonia.Threading;
using BanknoteDesk.App.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;

namespace BanknoteDesk.App.ViewModels;

/// <summary>An entry of the navigation menu: a registered screen.</summary>
public record MenuEntry(string Label, Type ViewModelType);

/// <summary>The main window: menu over the screens, current page, notifications, ticker and licence status.</summary>
public partial class MainWindowViewModel : ViewModelBase
{
    private readonly IServiceProvider _sp;
    private readonly NavigationService _navigation;
    private readonly TickerService _ticker;
    /// <summary>
    /// Stays empty until loading succeeds, so OpenTicker passes null until lines exist.
    /// </summary>
    private IReadOnlyList<TickerLine> _tickerLines = Array.Empty<TickerLine>();
    private int _tickerIndex;

    // The screens in the order ServiceConfiguration registers them.
    public IReadOnlyList<MenuEntry> Menu { get; } = new MenuEntry[]
    {
        new(L.T("NavDashboard"), typeof(DashboardViewModel)), new(L.T("NavCatalogue"), typeof(CatalogueViewModel)),
        new(L.T("NavIdentify"), typeof(IdentifyViewModel)), new(L.T("NavCollection"), typeof(CollectionViewModel)),
        new(L.T("NavImportExport"), typeof(ImportExportViewModel)), new(L.T("NavStatistics"), typeof(StatisticsViewModel)),
        new(L.T("NavWishlist"), typeof(WishlistViewModel)), new(L.T("NavSettings"), typeof(SettingsViewModel)),
        new(L.T("NavTrays"), typeof(TraysViewModel)), new(L.T("NavProvenance"), typeof(ProvenanceViewModel)),
        new(L.T("NavExchanges"), typeof(ExchangesViewModel)),
    };

    public ObservableCollection<string> Notifications { get; } = new();
    public LicenseGate License { get; }

    [ObservableProperty] private ViewModelBase? _currentPage;
    [ObservableProperty] private MenuEntry? _selectedMenu;
    [ObservableProperty] private string _tickerText = "";

    public MainWindowViewModel(IServiceProvider sp, NavigationService navigation, NotificationService notifications,
        TickerService ticker, LicenseGate license)
    {
        _sp = sp;
        _navigation = navigation;
        _ticker = ticker;
        License = license;
        navigation.Navigated += vm =>
        {
            CurrentPage = vm;
            // A screen reached from another one lights its menu entry; a sub-page clears it, so every
            // entry, the last one included, leads back.
            SelectedMenu = Menu.FirstOrDefault(m => m.ViewModelType == vm.GetType());
        };
        // Handlers may run off the UI thread, so the change to the bound collection is posted
        // there; removal by value takes out the first equal message.
        notifications.Notified += message => Dispatcher.UIThread.Post(() =>
        {
            Notifications.Add(message);
            DispatcherTimer.RunOnce(() => Notifications.Remove(message), TimeSpan.FromSeconds(5));
        });
        // Selecting the first entry opens the dashboard through OnSelectedMenuChanged, since no
        // page is current yet.
        SelectedMenu = Menu[0];
        _ = LoadTickerAsync();
    }

    partial void OnSelectedMenuChanged(MenuEntry? value)
    {
        // When navigation from elsewhere lights an entry, a page of that type is already current,
        // so this check keeps that instance (e.g. a catalogue preset on a country) instead of
        // resolving another one.
        if (value is not null && CurrentPage?.GetType() != value.ViewModelType)
            _navigation.Navigate((ViewModelBase)_sp.GetRequiredService(value.ViewModelType));
    }

    private async Task LoadTickerAsync()
    {
        try { _tickerLines = await _ticker.GetLinesAsync(); }
        catch (Exception) { return; } // the ticker is an extra: an empty catalogue leaves it blank
        // An empty list leaves the text blank and starts no timer.
        if (_tickerLines.Count == 0) return;
        TickerText = _tickerLines[0].Text;
        DispatcherTimer.Run(() =>
        {
            // Wraps around, e.g. with 3 lines the index goes 1, 2, 0; returning true keeps the
            // timer running.
            _tickerIndex = (_tickerIndex + 1) % _tickerLines.Count;
            TickerText = _tickerLines[_tickerIndex].Text;
            return true;
        }, TimeSpan.FromSeconds(8));
    }

    [RelayCommand]
    private void OpenTicker() => _ticker.Open(_tickerLines.Count > 0 ? _tickerLines[_tickerIndex] : null);
}
