/*
 * Supplies dashboard stats and one featured entry by type id, or null.
 */
using BanknoteDesk.Core.Entities;

namespace BanknoteDesk.Core.Dashboard;

public interface IDashboardService
{
    Task<DashboardStats> GetStatsAsync(CancellationToken ct = default);
    Task<FeaturedCoin?> GetFeaturedAsync(Guid coinTypeId, CancellationToken ct = default);
}
