namespace BanknoteDesk.Core.Recognition;

/// <summary>
/// Similarity is stored as given; nothing here fixes its range or whether higher means closer.
/// </summary>
public record CoinMatch(Guid CoinTypeId, double Similarity);

// A coin type with the image paths of its two sides
// (obverse = front, reverse = back).
public record CoinSidedEntry(Guid CoinTypeId,
    IReadOnlyList<string> ObversePaths, IReadOnlyList<string> ReversePaths);

// A coin type with one of its image paths.
public record CoinImageEntry(Guid CoinTypeId, string ImagePath);
