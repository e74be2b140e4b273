using BanknoteDesk.App.ViewModels;

namespace BanknoteDesk.App.Services;

/// <summary>Shows a screen: the main window puts the navigated view model in its page.</summary>
public sealed class NavigationService
{
    public ViewModelBase? Current { get; private set; }

    public event Action<ViewModelBase>? Navigated;

    public void Navigate(ViewModelBase viewModel)
    {
        Current = viewModel;
        Navigated?.Invoke(viewModel);
    }
}
