/*
 * Turns one CollectionItem into fixed display text for a collection list row. Every value is
 * computed once in the constructor, using the item's own data first and its catalog type (bt) as
 * the fallback.
 */
using BanknoteDesk.App.Services;
using BanknoteDesk.Core;
using BanknoteDesk.Core.Entities;

namespace BanknoteDesk.App.ViewModels;

/// <summary>Строка раздела «Коллекция»: личная банкнота пользователя.</summary>
public class CollectionListItem
{
    public Guid Id { get; }
    /// <summary>Id справочной банкноты.</summary>
    public Guid? CoinTypeId { get; }
    public string Authority { get; }
    public string DisplayTitle { get; }
    public string Denomination { get; }
    public string CountryAndDate { get; }
    public string Grade { get; }
    public bool IsFavorite { get; }
    public string? ObverseImagePath { get; }
    public bool HasImage => !string.IsNullOrWhiteSpace(ObverseImagePath);

    public CollectionListItem(CollectionItem c)
    {
        Id = c.Id;
        CoinTypeId = c.CatalogItemId;

        var bt = c.CatalogType;
        // Issuer comes first, then the localized title. With no catalog type, or both blank, the
        // CollToIdentify text from L.T is used.
        Authority = FirstNonEmpty(bt?.IssuerLocalized, bt?.TitleLocalized) ?? L.T("CollToIdentify");
        // Blankness is tested on Title, but TitleLocalized is what gets shown.
        DisplayTitle = string.IsNullOrWhiteSpace(bt?.Title) ? L.T("CollToIdentify")
            : bt!.TitleLocalized;
        Denomination = FirstNonEmpty(bt?.DenominationLocalized) ?? "";

        // The item's own PrintedDate wins; otherwise the catalog issue start and end go to
        // CoinFormat.DateRange.
        var date = !string.IsNullOrWhiteSpace(c.PrintedDate) ? c.PrintedDate
            : CoinFormat.DateRange(bt?.IssueStartDate, bt?.IssueEndDate);
        // Blank parts are dropped, so a missing country gives just the date, with no stray comma.
        CountryAndDate = string.Join(", ", new[]
        {
            bt?.CountryLocalized, date
        }.Where(s => !string.IsNullOrWhiteSpace(s)));

        Grade = CatalogTerms.Grade(c.GradeCode) ?? "";
        IsFavorite = c.IsFavorite;

        // Order: the item's front image, any item image, the catalog's front image, then any
        // catalog image. If none exist the path is null and HasImage is false.
        ObverseImagePath = c.Media.FirstOrDefault(i => i.Side == BanknoteSide.Front)?.FilePath
                           ?? c.Media.FirstOrDefault()?.FilePath
                           ?? bt?.Media.FirstOrDefault(i => i.Side == BanknoteSide.Front)?.FilePath
                           ?? bt?.Media.FirstOrDefault()?.FilePath;
    }

    private static string? FirstNonEmpty(params string?[] values) =>
        values.FirstOrDefault(v => !string.IsNullOrWhiteSpace(v));
}
