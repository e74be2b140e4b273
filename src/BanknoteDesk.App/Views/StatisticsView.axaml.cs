/*
 * Code-behind for the statistics view; it only loads its XAML layout.
 */
using Avalonia.Controls;

namespace BanknoteDesk.App.Views;

public partial class StatisticsView : UserControl
{
    public StatisticsView() => InitializeComponent();
}
