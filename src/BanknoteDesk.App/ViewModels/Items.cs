using BanknoteDesk.Core.Entities;

namespace BanknoteDesk.App.ViewModels;

/// <summary>A bar of a chart: label, shown value, width in percent of the largest.</summary>
public record StatBar(string Label, string Value, double Percent);

/// <summary>An issuer with its count and bar width in percent of the largest.</summary>
public record TopAuthorityItem(string Label, int Count, double Percent);

public record TrayItem(Guid Id, string Name, string? Location, string CountText);

/// <summary>A numbered place of a tray: a note, or the empty place to add into.</summary>
public record TraySlot(int Position, Guid? CoinId, string? ImagePath, string? BackImagePath, string Label, bool IsEmpty)
{
    public int Number => Position + 1;
}

/// <summary>A note not yet in a tray, offered by the picker.</summary>
public record CoinChip(Guid Id, string Label, string? ImagePath);

/// <summary>A catalogue type close to the photo, with its similarity.</summary>
public record RecognitionCandidate(BanknoteType Type, double Similarity)
{
    public Guid CoinTypeId => Type.Id;
    public string Title => Type.TitleLocalized ?? "";
    public string Subtitle => string.Join(" — ", new[] { Type.DenominationLocalized, Type.CountryLocalized }.Where(s => !string.IsNullOrWhiteSpace(s)));
    public string? ImagePath => (Type.Media.FirstOrDefault(m => m.Side == Core.BanknoteSide.Front) ?? Type.Media.FirstOrDefault())?.FilePath;
    public string SimilarityText => $"{Similarity:P0}";
}
