namespace BanknoteDesk.App.ViewModels;

public partial class ProvenanceViewModel : ViewModelBase
{
}
