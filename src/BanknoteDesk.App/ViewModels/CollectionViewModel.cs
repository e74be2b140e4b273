/*
 * Shows the user's collection as a list. LoadAsync reads every item through ICollectionService,
 * wraps each in a CollectionListItem, and then sets IsEmpty and Summary from the count. Add
 * navigates to an editor for a new item, and Open navigates to the detail view of a chosen row.
 */
using System.Collections.ObjectModel;
using BanknoteDesk.App.Services;
using BanknoteDesk.Core;
using BanknoteDesk.Core.Collection;
using BanknoteDesk.Core.Entities;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;

namespace BanknoteDesk.App.ViewModels;

public partial class CollectionViewModel : ViewModelBase
{
    private readonly ICollectionService _collection;
    private readonly IServiceProvider _sp;
    private readonly NavigationService _navigation;

    public ObservableCollection<CollectionListItem> Items { get; } = new();

    [ObservableProperty] private bool _isEmpty;
    [ObservableProperty] private string _summary = "";

    public CollectionViewModel(ICollectionService collection, IServiceProvider sp,
                               NavigationService navigation)
    {
        _collection = collection;
        _sp = sp;
        _navigation = navigation;
        // Fire-and-forget load from the constructor: items appear later; a failed read is told by a
        // notification and leaves an empty list.
        _ = LoadAsync();
    }

    private async Task LoadAsync()
    {
        IReadOnlyList<CollectionItem> all;
        try { all = await _collection.GetAllAsync(); }
        catch (Exception ex) { all = []; _sp.GetRequiredService<NotificationService>().Notify(L.T("CrashAvoided") + " " + ex.Message); }

        // Clearing first means the list holds only this read's results, and it ends empty after a
        // failed read.
        Items.Clear();
        foreach (var c in all)
            Items.Add(new CollectionListItem(c));

        // Both are set after filling, so they match the final count; for example, zero items gives
        // IsEmpty true.
        IsEmpty = Items.Count == 0;
        Summary = L.F("CollSummary", Items.Count);
    }

    [RelayCommand]
    private void Add()
    {
        _navigation.Navigate(CollectionCoinEditViewModel.Create(_sp, null, null, null));
    }

    [RelayCommand]
    private void Open(CollectionListItem? item)
    {
        // A null item does nothing.
        if (item == null) return;
        // The detail view model is built from the service provider, with item.Id supplied as an
        // extra constructor argument.
        _navigation.Navigate(ActivatorUtilities.CreateInstance<CollectionCoinDetailViewModel>(_sp, item.Id));
    }
}
