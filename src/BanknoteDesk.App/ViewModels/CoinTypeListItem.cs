/*
 * Builds one read-only table row from a BanknoteType entity, computing every display string once
 * in the constructor. Only the selection and wishlist flags can change afterwards, and they raise
 * change notifications through generated properties. Missing data falls back to localized labels
 * from Services.L.T or to empty strings.
 */
using BanknoteDesk.Core;
using BanknoteDesk.Core.Entities;
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Linq;

namespace BanknoteDesk.App.ViewModels
{
    // Table row for the "Coin types" section: image, authority, denomination,
    // country, date, reference, material.
    public partial class CoinTypeListItem : ObservableObject
    {
        [ObservableProperty] private bool _isSelected;

        // Flipping it also refreshes the wishlist tooltip bound to this item.
        [ObservableProperty, NotifyPropertyChangedFor(nameof(WishlistLabel))]
        private bool _isWanted;

        public Guid Id { get; }
        public string Authority { get; }
        public string Denomination { get; }
        public string DisplayTitle { get; }
        public string CountryAndDate { get; }
        public string Reference { get; }
        public string Material { get; }
        public string CategoryLabel { get; }
        public string? ObverseImagePath { get; }
        public string? ReverseImagePath { get; }

        // Thumbnail stays obverse-only.
        public string? ImagePath => ObverseImagePath;
        public bool HasImage => !string.IsNullOrWhiteSpace(ObverseImagePath);
        public bool HasReverse => !string.IsNullOrWhiteSpace(ReverseImagePath);

        // Wishlist tooltip — flips with the membership state.
        public string WishlistLabel => IsWanted ? Services.L.T("WlRemove") : Services.L.T("WlAdd");

        public CoinTypeListItem(BanknoteType t, string? userObverse = null, string? userReverse = null, bool wanted = false)
        {
            Id = t.Id;
            // Blankness is tested on the raw Name but NameLocalized is shown; a null Issuer also
            // counts as blank and gets the fallback label.
            Authority = string.IsNullOrWhiteSpace(t.Issuer?.Name) ? Services.L.T("CatUnknownIssuer") : t.Issuer.NameLocalized;
            Denomination = t.DenominationLocalized ?? "";
            // Falls back to the localized denomination, then to a generic label when both title
            // and denomination are missing.
            DisplayTitle = !string.IsNullOrWhiteSpace(t.Title)
                ? t.TitleLocalized
                : (t.DenominationLocalized ?? Services.L.T("PdfBanknoteType"));
            CountryAndDate = CoinFormat.CountryAndDate(t.CountryLocalized, t.IssueStartDate, t.IssueEndDate);
            // Shows only the first reference number; empty when there are none.
            Reference = t.ReferenceNumbers.FirstOrDefault()?.ReferenceNumber ?? "";
            Material = t.MaterialLocalized ?? "";
            CategoryLabel = CatalogTerms.Category(t.BanknoteCategory);
            // Writing the backing field skips change notification while the row is built.
            _isWanted = wanted;
            // Per-user images take precedence over the shared ones.
            ObverseImagePath = userObverse ?? t.Media.FirstOrDefault(i => i.Side == BanknoteSide.Front)?.FilePath
                               ?? t.Media.FirstOrDefault()?.FilePath;
            // Obverse falls back to any-side media when no Front image exists, reverse does not:
            // media holding one Back image gives that image for both sides.
            ReverseImagePath = userReverse ?? t.Media.FirstOrDefault(i => i.Side == BanknoteSide.Back)?.FilePath;
        }
    }
}
