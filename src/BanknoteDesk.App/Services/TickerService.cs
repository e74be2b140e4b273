/*
 * Turns the ticker insights into translated lines and, when a country line is chosen, opens the
 * catalogue preset on that country. The insights service and the catalogue view model are resolved
 * from the service provider at each call rather than held.
 */
using BanknoteDesk.App.ViewModels;
using BanknoteDesk.Core;
using BanknoteDesk.Core.Dashboard;
using Microsoft.Extensions.DependencyInjection;

namespace BanknoteDesk.App.Services;

/// <summary>A line of the ticker; a country's line opens the catalogue on that country.</summary>
public record TickerLine(string Text, string? Country = null);

/// <summary>The ticker's lines, from the local facts of ITickerInsightsService.</summary>
public sealed class TickerService(IServiceProvider sp, NavigationService navigation)
{
    public async Task<IReadOnlyList<TickerLine>> GetLinesAsync()
    {
        var t = await sp.GetRequiredService<ITickerInsightsService>().GetAsync();
        // The owned-versus-catalogue total always comes first, then country lines, then series
        // lines, then whichever optional facts exist.
        var lines = new List<TickerLine> { new(L.F("TickerOwned", t.OwnedTypes, t.CatalogueTypes)) };
        lines.AddRange(t.Countries.Select(c => new TickerLine(L.F("TickerCountry", CatalogTerms.Country(c.Name), c.OwnedTypes, c.CatalogueTypes), c.Name)));
        lines.AddRange(t.Series.Select(s => new TickerLine(L.F("TickerSeries", CatalogTerms.Text(s.Name), s.OwnedTypes, s.CatalogueTypes))));
        if (t.Featured is { } f) lines.Add(new(L.F("TickerFeatured", f.TitleLocalized)));
        if (t.Oldest is { } o) lines.Add(new(L.F("TickerOldest", o.Type.TitleLocalized, o.Year)));
        if (t.Largest is { } g) lines.Add(new(L.F("TickerLargest", g.Type.TitleLocalized, g.WidthMm, g.HeightMm)));
        if (t.MostVariants is { } v) lines.Add(new(L.F("TickerVariants", v.Type.TitleLocalized, v.Variants)));
        return lines;
    }

    public void Open(TickerLine? line)
    {
        // Only country lines navigate; a null line, or one without a country, does nothing.
        if (line?.Country is not { } country) return;
        var catalogue = sp.GetRequiredService<CatalogueViewModel>();
        catalogue.Preset(country);
        navigation.Navigate(catalogue);
    }
}
