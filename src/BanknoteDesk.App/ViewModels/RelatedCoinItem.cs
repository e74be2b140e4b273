/*
 * Holds one related coin entry as four observable properties, whose toolkit-generated setters
 * raise change notifications so a bound row refreshes when a value changes.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace BanknoteDesk.App.ViewModels;

public partial class RelatedCoinItem : ObservableObject
{
    public RelatedCoinItem(Guid id, string? imagePath, string? title, string? subtitle)
    {
        // Values are stored as given, and a null image path, title or subtitle is accepted.
        Id = id; ImagePath = imagePath; Title = title; Subtitle = subtitle;
    }

    /// <summary>
    /// The key that OpenRelatedCommand receives when this item is opened.
    /// </summary>
    [ObservableProperty]
    public partial Guid Id { get; set; }

    [ObservableProperty]
    public partial string? ImagePath { get; set; }

    [ObservableProperty]
    public partial string? Title { get; set; }

    [ObservableProperty]
    public partial string? Subtitle { get; set; }
}
