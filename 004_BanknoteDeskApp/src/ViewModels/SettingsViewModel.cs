namespace BanknoteDesk.App.ViewModels;

public partial class SettingsViewModel : ViewModelBase
{
}
