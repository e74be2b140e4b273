/*
 * Code-behind for the provenance view; it only loads its XAML layout.
 */
using Avalonia.Controls;

namespace BanknoteDesk.App.Views;

public partial class ProvenanceView : UserControl
{
    public ProvenanceView() => InitializeComponent();
}
