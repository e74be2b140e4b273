/*
 * Code-behind for the import/export view; it only loads its XAML layout.
 */
using Avalonia.Controls;

namespace BanknoteDesk.App.Views;

public partial class ImportExportView : UserControl
{
    public ImportExportView() => InitializeComponent();
}
