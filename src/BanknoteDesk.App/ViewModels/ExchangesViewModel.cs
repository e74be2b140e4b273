/*
 * Lists the collection entries offered for sale and opens the chosen one's detail screen. Loading
 * starts unawaited in the constructor, so Items fills after the screen exists.
 */
using System.Collections.ObjectModel;
using BanknoteDesk.App.Services;
using BanknoteDesk.Core.Collection;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;

namespace BanknoteDesk.App.ViewModels;

/// <summary>The notes offered for sale or exchange, each opening its sheet.</summary>
public partial class ExchangesViewModel : ViewModelBase
{
    private readonly IServiceProvider _sp;
    private readonly NavigationService _navigation;

    public ObservableCollection<CollectionListItem> Items { get; } = new();

    [ObservableProperty] private bool _isEmpty;

    public ExchangesViewModel(ICollectionService collection, NavigationService navigation, IServiceProvider sp)
    {
        _sp = sp;
        _navigation = navigation;
        _ = LoadAsync(collection);
    }

    private async Task LoadAsync(ICollectionService collection)
    {
        foreach (var c in await collection.GetForSaleAsync())
            Items.Add(new CollectionListItem(c));
        // Set only when loading ends, so IsEmpty stays false while the list loads.
        IsEmpty = Items.Count == 0;
    }

    [RelayCommand]
    private void Open(CollectionListItem? item)
    {
        // Each opening creates a new detail view model, passing the item's Id as a constructor
        // argument.
        if (item != null)
            _navigation.Navigate(ActivatorUtilities.CreateInstance<CollectionCoinDetailViewModel>(_sp, item.Id));
    }
}
