// Stand-in for the markup extension of the maker's DeskSuite.Localization library (its Avalonia
// part), which is not to be had here: {l:T Key} gives the string of Key in the loaded table.
using Avalonia.Markup.Xaml;

namespace DeskSuite.Localization.Avalonia;

public sealed class T : MarkupExtension
{
    public T() { }
    public T(string key) => Key = key;

    public string Key { get; set; } = "";

    public override object ProvideValue(IServiceProvider serviceProvider) => Localizer.Current[Key];
}
