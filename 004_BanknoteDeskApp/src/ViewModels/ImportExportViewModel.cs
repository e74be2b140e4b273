namespace BanknoteDesk.App.ViewModels;

public partial class ImportExportViewModel : ViewModelBase
{
}
