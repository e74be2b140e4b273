/*
 * Starts the Avalonia desktop app. A failure that escapes startup or the run loop is logged as
 * fatal and written to standard error, with the crash log path when there is one.
 */
using Avalonia;
using Avalonia.Dialogs;
using BanknoteDesk.App.Bootstrap;

namespace BanknoteDesk.App;

public static class Program
{
    [STAThread]
    public static void Main(string[] args)
    {
        try
        {
            BuildAvaloniaApp().StartWithClassicDesktopLifetime(args);
        }
        catch (Exception ex)
        {
            var log = GlobalExceptionHandler.LogFatal(ex, "Main");
            Console.Error.WriteLine(ex);
            if (log is not null) Console.Error.WriteLine("Crash log: " + log);
            // Rethrown after logging, so the process still ends with the original failure.
            throw;
        }
    }

    public static AppBuilder BuildAvaloniaApp()
    {
        var builder = AppBuilder.Configure<App>().UsePlatformDetect().WithInterFont().LogToTrace();
        // Without a desktop session bus there is no file-chooser portal: Avalonia's own dialogs are used.
        return OperatingSystem.IsLinux() && Environment.GetEnvironmentVariable("DBUS_SESSION_BUS_ADDRESS") is null
            ? builder.UseManagedSystemDialogs()
            : builder;
    }
}
