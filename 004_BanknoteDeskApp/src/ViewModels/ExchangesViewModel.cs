namespace BanknoteDesk.App.ViewModels;

public partial class ExchangesViewModel : ViewModelBase
{
}
