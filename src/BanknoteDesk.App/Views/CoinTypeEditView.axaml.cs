/*
 * User control whose constructor loads the layout declared in its markup.
 */
using Avalonia.Controls;
namespace BanknoteDesk.App.Views;
public partial class CoinTypeEditView : UserControl
{
    public CoinTypeEditView() => InitializeComponent();
}
