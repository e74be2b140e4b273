using CommunityToolkit.Mvvm.ComponentModel;

namespace BanknoteDesk.App.ViewModels;

/// <summary>Base of every screen view model; the view locator finds its view by name.</summary>
public abstract class ViewModelBase : ObservableObject
{
}
