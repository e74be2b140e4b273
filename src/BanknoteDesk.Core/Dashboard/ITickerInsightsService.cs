namespace BanknoteDesk.Core.Dashboard;

/// <summary>
/// Gathers the dashboard ticker's local, offline facts (collection progress per
/// group, plus featured/oldest/largest/most-variants).
/// </summary>
public interface ITickerInsightsService
{
    /// <summary>
    /// Works from local data only, with no network calls.
    /// </summary>
    Task<TickerInsights> GetAsync(CancellationToken ct = default);
}
