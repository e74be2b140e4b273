/*
 * Renders an owned item, a catalogue banknote type, or a list of items as one report, each written
 * to a target path.
 */
using BanknoteDesk.Core.Entities;

namespace BanknoteDesk.Core.Pdf;

public interface ICoinPdfGenerator
{
    Task GenerateCollectionItemAsync(CollectionItem item, string targetPath, CancellationToken ct = default);
    Task GenerateBanknoteTypeAsync(BanknoteType type, string targetPath, CancellationToken ct = default);
    Task GenerateCollectionReportAsync(IReadOnlyList<CollectionItem> items, string targetPath, CancellationToken ct = default);
}
