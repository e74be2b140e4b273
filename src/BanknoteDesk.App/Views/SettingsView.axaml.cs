/*
 * Code-behind for the settings view; it only loads its XAML layout.
 */
using Avalonia.Controls;

namespace BanknoteDesk.App.Views;

public partial class SettingsView : UserControl
{
    public SettingsView() => InitializeComponent();
}
