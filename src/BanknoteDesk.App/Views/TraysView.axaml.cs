/*
 * Forwards clicks on trays, slots and coin chips to TraysViewModel, passing the item bound to the
 * clicked control.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using BanknoteDesk.App.ViewModels;

namespace BanknoteDesk.App.Views;

public partial class TraysView : UserControl
{
    public TraysView() => InitializeComponent();

    /// <summary>
    /// Throws if the DataContext is not a TraysViewModel, so the view must be bound before any
    /// click.
    /// </summary>
    private TraysViewModel Vm => (TraysViewModel)DataContext!;

    /// <summary>
    /// Each clicked control carries its row item as DataContext, so the cast type must match what
    /// the template binds.
    /// </summary>
    private static T Item<T>(object? sender) => (T)((Control)sender!).DataContext!;

    private async void TrayClick(object? sender, RoutedEventArgs e) => await Vm.SelectTrayAsync(Item<TrayItem>(sender));

    private void SlotClick(object? sender, RoutedEventArgs e) => Vm.SlotClicked(Item<TraySlot>(sender));

    private async void RemoveClick(object? sender, RoutedEventArgs e) => await Vm.RemoveFromTrayAsync(Item<TraySlot>(sender));

    private async void PickClick(object? sender, RoutedEventArgs e) => await Vm.PickCoinAsync(Item<CoinChip>(sender));
}
