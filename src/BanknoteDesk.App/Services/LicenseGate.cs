/*
 * Keeps a translated licence status line in step with the licence engine. It refreshes on each
 * engine state change, posted to the UI thread, and callers can also refresh it.
 */
using Avalonia.Threading;
using BanknoteDesk.Core.Licensing;
using CommunityToolkit.Mvvm.ComponentModel;

namespace BanknoteDesk.App.Services;

/// <summary>The licence status line of the main window, refreshed when the engine's state changes.</summary>
public sealed partial class LicenseGate : ObservableObject
{
    private readonly ILicenseEngine _engine;
    private readonly TimeProvider _time;

    [ObservableProperty] private string _statusText = "";

    public LicenseGate(ILicenseEngine engine, TimeProvider time)
    {
        _engine = engine;
        _time = time;
        _engine.StateChanged += (_, _) => Dispatcher.UIThread.Post(Refresh);
        Refresh();
    }

    /// <summary>
    /// Any mode other than Full or Trial counts as locked; a trial with no days-left figure shows
    /// 0.
    /// </summary>
    public void Refresh() => StatusText = _engine.Mode switch
    {
        LicenseMode.Full => L.T("LicStatusFull"),
        LicenseMode.Trial => L.F("LicStatusTrial", _engine.State.TrialDaysLeft(_time.GetUtcNow().UtcDateTime) ?? 0),
        _ => _engine.State.TrialExpired ? L.T("LicStatusTrialExpired") : L.T("LicStatusLocked"),
    };
}
