/*
 * Code-behind for the collection view; it only loads its XAML layout.
 */
using Avalonia.Controls;

namespace BanknoteDesk.App.Views;

public partial class CollectionView : UserControl
{
    public CollectionView() => InitializeComponent();
}
