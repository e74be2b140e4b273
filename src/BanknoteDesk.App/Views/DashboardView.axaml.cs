/*
 * Code-behind for the dashboard view; it only loads its XAML layout.
 */
using Avalonia.Controls;

namespace BanknoteDesk.App.Views;

public partial class DashboardView : UserControl
{
    public DashboardView() => InitializeComponent();
}
