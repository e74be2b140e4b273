namespace BanknoteDesk.Core.BanknoteCatalog;

/// <summary>Standard materials offered by the editors and filters; stored in French.</summary>
public static class MaterialCatalog
{
    public static readonly string[] All =
        { "Papier", "Papier filigrané", "Papier fiduciaire", "Papier de sûreté", "Papier coton", "Polymère", "Hybride", "Carton", "Soie", "Cuir" };

    /// <summary>The same list in the display language.</summary>
    public static string[] Display => All.Select(CatalogTerms.Material).ToArray();
}

/// <summary>Standard franc denominations offered by the editors and filters; stored in French.</summary>
public static class DenominationCatalog
{
    public static readonly string[] All =
    {
        "5 francs", "10 francs", "20 francs", "50 francs", "100 francs", "200 francs", "500 francs", "1000 francs", "5000 francs",
        "5 nouveaux francs", "10 nouveaux francs", "50 nouveaux francs", "100 nouveaux francs", "500 nouveaux francs",
    };
}
