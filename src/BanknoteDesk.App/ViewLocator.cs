/*
 * Builds the view for any ViewModelBase by turning its type name into a view type name and
 * creating that type by reflection.
 */
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using BanknoteDesk.App.Services;
using BanknoteDesk.App.ViewModels;

namespace BanknoteDesk.App;

/// <summary>Finds a screen's view by name: ViewModels.XViewModel → Views.XView.</summary>
public sealed class ViewLocator : IDataTemplate
{
    public Control Build(object? data)
    {
        var name = data!.GetType().FullName!.Replace(".ViewModels.", ".Views.");
        // The last nine characters are cut and "View" appended, e.g.
        // ...ViewModels.WishlistViewModel becomes ...Views.WishlistView.
        name = name[..^"ViewModel".Length] + "View";
        return Type.GetType(name) is { } type
            ? (Control)Activator.CreateInstance(type)!
            : new TextBlock { Text = L.F("ViewNotFound", name), Margin = new Avalonia.Thickness(28) };
    }

    public bool Match(object? data) => data is ViewModelBase;
}
