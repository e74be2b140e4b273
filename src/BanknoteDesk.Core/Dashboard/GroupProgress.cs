/*
 * Pairs a group name with owned and catalogue type counts, unvalidated.
 */
namespace BanknoteDesk.Core.Dashboard;

public record GroupProgress(string Name, int OwnedTypes, int CatalogueTypes);
