using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using BanknoteDesk.App.ViewModels;

namespace BanknoteDesk.App.Views;

/// <summary>
/// Каталог монет: карточки видов с меню, выбором, «сердцем» и удалением.
/// </summary>
public partial class CatalogueView : UserControl
{
    public CatalogueView()
    {
        InitializeComponent();
    }

    private void OnMenuClicked(object? sender, RoutedEventArgs e)
    {
        // Клик по "..." — показываем прикреплённый flyout у кнопки-источника.
        e.Handled = true;
        // The event is already marked handled, so a non-control sender still never reaches the
        // card.
        if (sender is Control control)
        {
            FlyoutBase.ShowAttachedFlyout(control);
        }
    }

    private void OnCardClicked(object? sender, RoutedEventArgs e)
    {
        // ЛКМ-клик по карточке — открывает редактор этого типа.
        if (sender is Control { DataContext: CoinTypeListItem item }
            && DataContext is CatalogueViewModel vm)
        {
            _ = vm.SelectAsync(item);
        }
    }

    /// <summary>
    /// Тумблер «сердце» (wishlist) плитки — обратимый выбор в отдельный список
    /// желаемого.
    /// </summary>
    private void OnHeartClicked(object? sender, RoutedEventArgs e)
    {
        // Marking the click handled stops it bubbling up to the card, so toggling the heart does
        // not also open the editor.
        e.Handled = true;
        // Nothing happens unless the button's data context is a list item and the view's is the
        // catalogue view model.
        if (sender is Control { DataContext: CoinTypeListItem item }
            && DataContext is CatalogueViewModel vm)
        {
            // The task is discarded, so the handler returns before the toggle finishes and this
            // code never observes its errors.
            _ = vm.ToggleWishlistAsync(item);
        }
    }

    /// <summary>
    /// Клик по корзине плитки — удаляет вид. Событие помечается обработанным,
    /// чтобы не всплыть в <see cref="OnCardClicked"/>.
    /// </summary>
    private void OnDeleteClicked(object? sender, RoutedEventArgs e)
    {
        e.Handled = true;
        if (sender is Control { DataContext: CoinTypeListItem item }
            && DataContext is CatalogueViewModel vm)
        {
            _ = vm.DeleteTypeAsync(item);
        }
    }
}
