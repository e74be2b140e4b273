/*
 * Shows the wanted catalogue types with the user's corrections applied. Each one can be removed
 * from the wish list or opened on its detail screen. Loading starts unawaited in the constructor.
 */
using System.Collections.ObjectModel;
using BanknoteDesk.App.Services;
using BanknoteDesk.Core.Catalogue;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;

namespace BanknoteDesk.App.ViewModels;

/// <summary>Liste de souhaits : les types voulus, à retirer ou à ouvrir.</summary>
public partial class WishlistViewModel : ViewModelBase
{
    private readonly IWishlistService _wishlist;
    private readonly IEditorialOverrideService _overrides;
    private readonly IServiceProvider _sp;
    private readonly NavigationService _navigation;

    public ObservableCollection<CoinTypeListItem> Items { get; } = new();

    [ObservableProperty] private bool _isEmpty;

    public WishlistViewModel(IWishlistService wishlist, IEditorialOverrideService overrides, IServiceProvider sp, NavigationService navigation)
    {
        _wishlist = wishlist; _overrides = overrides; _sp = sp; _navigation = navigation;
        _ = LoadAsync();
    }

    private async Task LoadAsync()
    {
        var wanted = await _wishlist.GetWantedAsync();
        // Le service rend les types tels qu'au catalogue : on y pose les corrections de l'utilisateur.
        await _overrides.ApplyAsync(wanted);
        foreach (var t in wanted) Items.Add(new CoinTypeListItem(t, wanted: true));
        IsEmpty = Items.Count == 0;
    }

    [RelayCommand]
    private async Task Remove(CoinTypeListItem item)
    {
        // The store is updated before the row leaves the list, so a call that throws leaves the
        // row shown.
        await _wishlist.SetWantedAsync(item.Id, false);
        Items.Remove(item);
        IsEmpty = Items.Count == 0;
    }

    /// <summary>
    /// Each opening creates a new detail view model, passing the type's Id as a constructor
    /// argument.
    /// </summary>
    [RelayCommand]
    private void Open(CoinTypeListItem item) =>
        _navigation.Navigate(ActivatorUtilities.CreateInstance<CoinTypeDetailViewModel>(_sp, item.Id));
}
