using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;

using DeskSuite.Localization;
using BanknoteDesk.App.Services;
using BanknoteDesk.Core;

namespace BanknoteDesk.App.ViewModels;

/// <summary>
/// Une option de l'arbre hiérarchique des autorités émettrices.
/// </summary>
public record AuthorityOption(
    string Text,
    bool IsHeader,
    BanknoteCategory? CategoryFilter = null,
    string? PeriodFilter = null)
{
    /// <summary>Libellé canonique traduit via CatalogTerms (fallback sur Text).</summary>
    public string Display => CatalogTerms.Issuer(Text) ?? Text;

    /// <summary>
    /// Un en-tête sans catégorie ni période n'est pas sélectionnable ;
    /// toutes les autres options le sont.
    /// </summary>
    public bool IsSelectable => !IsHeader || CategoryFilter != null || PeriodFilter != null;
}

/// <summary>Une option du filtre par pays du catalogue.</summary>
public record CountryOption(string Name, int Count, bool IsAll = false)
{
    /// <summary>
    /// The "All countries" entry ignores Name and Count; every other entry shows the translated
    /// country name, or the raw name when no translation exists, followed by its count.
    /// </summary>
    public string Label => IsAll ? L.T("CatAllCountries") : $"{CatalogTerms.Country(Name) ?? Name} ({Count})";
}

/// <summary>
/// Filtre de catalogue piloté par une clé d'attribut, généré
/// dynamiquement : les valeurs proposées sont celles du jeu de réponses.
/// </summary>
public partial class AttributeFilterViewModel : ObservableObject
{
    private readonly Action _onChanged;
    /// <summary>
    /// Read on each access, so comparisons use the label of the current language.
    /// </summary>
    private static string AllValues => L.T("CatAttrAll");

    /// <summary>Clé d'attribut.</summary>
    public string Key { get; }

    /// <summary>Libellé affiché du filtre (nom de l'attribut).</summary>
    public string Label { get; }

    /// <summary>Valeurs proposées, "Tous" en tête.</summary>
    public ObservableCollection<string> Options { get; } = new();

    /// <summary>
    /// The initial value must equal the first entry of Options, or the selector would start on a
    /// value missing from the list.
    /// </summary>
    [ObservableProperty]
    private string _selectedValue = L.T("CatAttrAll");

    public AttributeFilterViewModel(string key, string label,
        IEnumerable<string> values, Action onChanged)
    {
        Key = key;
        Label = label;
        _onChanged = onChanged;
        // "All" goes first and maps to a null ActiveValue; a real value equal to this label could
        // not be told apart from it.
        Options.Add(AllValues);
        foreach (var v in values) Options.Add(v);
    }

    /// <summary>Valeur effective du filtre, ou null quand "Tous" est sélectionné.</summary>
    public string? ActiveValue => SelectedValue == AllValues ? null : SelectedValue;

    public void Reset() => SelectedValue = AllValues;

    /// <summary>
    /// Fires on every change, Reset included, so the owner refreshes its results; setting the same
    /// value again does not fire.
    /// </summary>
    partial void OnSelectedValueChanged(string value) => _onChanged();
}
