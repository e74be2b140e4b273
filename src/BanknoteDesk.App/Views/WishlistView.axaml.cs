/*
 * Code-behind for the wishlist view; it only loads its XAML layout.
 */
using Avalonia.Controls;

namespace BanknoteDesk.App.Views;

public partial class WishlistView : UserControl
{
    public WishlistView() => InitializeComponent();
}
