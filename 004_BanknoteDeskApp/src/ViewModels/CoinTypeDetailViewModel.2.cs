using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using BanknoteDesk.Core.Entities;
using System.Collections.ObjectModel;

namespace BanknoteDesk.App.ViewModels;

public partial class CoinTypeDetailViewModel : ObservableObject
{
    [ObservableProperty]
    public partial string? CatalogueCountText { get; set; }

    [ObservableProperty]
    public partial string? OwnedGroupText { get; set; }

    public IRelayCommand OpenSourceCommand { get; }

    [ObservableProperty]
    public partial bool HasSourceLink { get; set; }

    /// <summary>
    /// The parameter arrives as a string, while SelectedTab holds an int.
    /// </summary>
    public IRelayCommand<string> SelectTabCommand { get; }

    [ObservableProperty]
    public partial int SelectedTab { get; set; }

    [ObservableProperty]
    public partial string? GeneralDescription { get; set; }

    /// <summary>
    /// Set on its own and not derived from GeneralDescription, so whoever sets the text also sets
    /// this flag. The same applies to the other Has properties.
    /// </summary>
    [ObservableProperty]
    public partial bool HasGeneralDescription { get; set; }

    [ObservableProperty]
    public partial string? ObverseDescription { get; set; }

    [ObservableProperty]
    public partial string? ReverseDescription { get; set; }

    [ObservableProperty]
    public partial bool HasHistoricalContext { get; set; }

    [ObservableProperty]
    public partial string? HistoricalContext { get; set; }

    [ObservableProperty]
    public partial string? Designer { get; set; }

    [ObservableProperty]
    public partial string? Printer { get; set; }

    [ObservableProperty]
    public partial string? PrintingProcess { get; set; }

    [ObservableProperty]
    public partial string? Security { get; set; }

    [ObservableProperty]
    public partial string? LegalTender { get; set; }

    [ObservableProperty]
    public partial bool HasWithdrawal { get; set; }

    [ObservableProperty]
    public partial string? Withdrawal { get; set; }

    [ObservableProperty]
    public partial bool HasIdentificationNotes { get; set; }

    [ObservableProperty]
    public partial string? IdentificationNotes { get; set; }

    [ObservableProperty]
    public partial bool HasCollectorNotes { get; set; }

    [ObservableProperty]
    public partial string? CollectorNotes { get; set; }

    [ObservableProperty]
    public partial bool HasVariants { get; set; }

    /// <summary>
    /// The collection instance is never replaced, so bindings stay attached; the view follows
    /// changes by observing adds and removes on this same instance.
    /// </summary>
    public ObservableCollection<VariantItem> Variants { get; } = [];

    /// <summary>
    /// A plain List raises no change notifications, so items added after the view binds are not
    /// shown until it rebinds.
    /// </summary>
    public List<BanknoteReferenceNumber> References { get; }

    [ObservableProperty]
    public partial string? SourceName { get; set; }

    [ObservableProperty]
    public partial string? SourceUrl { get; set; }

    [ObservableProperty]
    public partial string? DataLicense { get; set; }

    [ObservableProperty]
    public partial bool HasImage { get; set; }

    [ObservableProperty]
    public partial string? ImageSource { get; set; }

    [ObservableProperty]
    public partial string? ImageLicense { get; set; }

    [ObservableProperty]
    public partial string? ImageCredit { get; set; }

    /// <summary>
    /// A plain List like References, so later changes to its contents are not announced to the
    /// view.
    /// </summary>
    public List<BanknoteReferenceNumber> ExternalIdentifiers { get; }

    [ObservableProperty]
    public partial bool HasRelated { get; set; }

    [ObservableProperty]
    public partial string? RelatedTitle { get; set; }

    /// <summary>
    /// Never replaced, like Variants; related items are added to this same instance.
    /// </summary>
    public ObservableCollection<RelatedCoinItem> RelatedCoins { get; } = [];

    /// <summary>
    /// Takes a Guid, the same type as RelatedCoinItem.Id, so an item's Id can be passed straight in
    /// as the parameter.
    /// </summary>
    public IRelayCommand<Guid> OpenRelatedCommand { get; }

    public IRelayCommand EditTypeCommand { get; }

    public IAsyncRelayCommand PrintCommand { get; }

    public IAsyncRelayCommand ExportPdfCommand { get; }

    public IRelayCommand AddToCollectionCommand { get; }

    /// <summary>
    /// Declared non-nullable with no initializer, so it is expected to be assigned before the view
    /// reads it.
    /// </summary>
    [ObservableProperty]
    public partial string OwnedStatus { get; set; }

    [ObservableProperty]
    public partial string? PurchasePriceText { get; set; }
}
