namespace BanknoteDesk.App.ViewModels;

public partial class WishlistViewModel : ViewModelBase
{
}
