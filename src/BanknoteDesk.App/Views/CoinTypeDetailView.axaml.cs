/*
 * Code-behind that only loads the view's XAML markup.
 */
using Avalonia.Controls;

namespace BanknoteDesk.App.Views;

public partial class CoinTypeDetailView : UserControl
{
    public CoinTypeDetailView() => InitializeComponent();
}
