/*
 * Code-behind for the exchanges view; it only loads its XAML layout.
 */
using Avalonia.Controls;

namespace BanknoteDesk.App.Views;

public partial class ExchangesView : UserControl
{
    public ExchangesView() => InitializeComponent();
}
