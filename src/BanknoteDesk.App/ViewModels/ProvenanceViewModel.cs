using BanknoteDesk.Data;
using Microsoft.EntityFrameworkCore;

namespace BanknoteDesk.App.ViewModels;

/// <summary>Where the catalogue's data comes from: its sources, and the credits and licences of its images.</summary>
public partial class ProvenanceViewModel : ViewModelBase
{
    public IReadOnlyList<SourceInfo> Sources { get; }
    public IReadOnlyList<SourceInfo> ImageCredits { get; }

    public ProvenanceViewModel(CatalogDbContext db)
    {
        Sources = db.Sources.AsNoTracking().OrderBy(s => s.Title).AsEnumerable()
            .Select(s => new SourceInfo(s.AuthorOrOrganization is { Length: > 0 } a ? $"{s.Title} ({a})" : s.Title,
                s.LicenseOrRights ?? "", s.Url ?? "")).ToList();
        // One row per holder and licence, with the number of images it covers.
        ImageCredits = db.MediaAssets.AsNoTracking().Select(m => new { m.CopyrightHolder, m.AttributionText, m.LicenseType, Url = m.Source!.Url })
            .AsEnumerable()
            .GroupBy(m => (Holder: m.AttributionText ?? m.CopyrightHolder ?? "", License: m.LicenseType ?? "", Url: m.Url ?? ""))
            .OrderByDescending(g => g.Count())
            .Select(g => new SourceInfo(Services.L.F("ProvImageCount", g.Key.Holder, g.Count()), g.Key.License, g.Key.Url)).ToList();
    }
}
