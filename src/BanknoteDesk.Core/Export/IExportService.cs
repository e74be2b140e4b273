/*
 * Writes the collection as CSV to a path the caller chooses.
 */
namespace BanknoteDesk.Core.Export;

public interface IExportService
{
    Task ExportCollectionCsvAsync(string targetPath, CancellationToken ct = default);
}
