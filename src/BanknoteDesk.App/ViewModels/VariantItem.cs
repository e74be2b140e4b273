/*
 * Holds a nullable name and details pair; the toolkit generates setters that raise change
 * notifications when either value changes.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace BanknoteDesk.App.ViewModels;

public partial class VariantItem : ObservableObject
{
    public VariantItem(string? name, string? details) { Name = name; Details = details; }

    [ObservableProperty]
    public partial string? Name { get; set; }

    [ObservableProperty]
    public partial string? Details { get; set; }
}
