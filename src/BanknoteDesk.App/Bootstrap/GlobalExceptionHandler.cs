/*
 * Sends unhandled exceptions from the Avalonia UI dispatcher, unobserved tasks and the AppDomain
 * to an appended crash log. UI and task failures also raise a user notification and are marked
 * handled or observed, so the app keeps running. Install must run first because it fills the
 * static fields that logging and notifying read.
 */
using Avalonia.Threading;
using BanknoteDesk.Infrastructure;
using BanknoteDesk.App.Services;

namespace BanknoteDesk.App.Bootstrap;

public static class GlobalExceptionHandler
{
    private static AppPaths? _paths;
    private static NotificationService? _notifications;

    public static void Install(AppPaths paths, NotificationService notifications)
    {
        _paths = paths;
        _notifications = notifications;
        Dispatcher.UIThread.UnhandledException += (_, e) => { Handle(e.Exception, "UI"); e.Handled = true; };
        TaskScheduler.UnobservedTaskException += (_, e) => { Handle(e.Exception, "Task"); e.SetObserved(); };
        AppDomain.CurrentDomain.UnhandledException += (_, e) =>
        {
            if (e.ExceptionObject is Exception ex)
                Log(ex, "AppDomain");
        };
    }

    private static void Handle(Exception ex, string origin)
    {
        Log(ex, origin);
        var message = L.T("CrashAvoided") + " " + Flatten(ex).Message;
        try { _notifications?.Notify(message); } catch { /* no notification surface available */ }
    }

    public static string? LogFatal(Exception ex, string origin)
    {
        Log(ex, origin);
        return _paths?.CrashLogFile;
    }

    private static void Log(Exception ex, string origin)
    {
        // Until Install has run, nothing is logged and LogFatal returns null.
        if (_paths is null) return;
        try
        {
            var entry = $"[{DateTime.Now:O}] ({origin}) {ex}\n\n";
            File.AppendAllText(_paths.CrashLogFile, entry);
        }
        catch { /* never let logging crash the app */ }
    }

    /// <summary>
    /// An AggregateException's InnerException is its first inner exception, so the user sees that
    /// message instead of the wrapper's.
    /// </summary>
    private static Exception Flatten(Exception ex) =>
        ex is AggregateException agg && agg.InnerException is not null ? agg.InnerException : ex;
}
