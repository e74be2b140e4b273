/*
 * Builds the service container on a classic desktop lifetime, installs the global exception
 * handler, applies the saved language and creates the main window with its view model. The update
 * prompt runs after that window opens. Outside a desktop lifetime only the base completion runs.
 */
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using BanknoteDesk.App.Bootstrap;
using BanknoteDesk.App.Services;
using BanknoteDesk.App.ViewModels;
using BanknoteDesk.App.Views;
using BanknoteDesk.Infrastructure;
using Microsoft.Extensions.DependencyInjection;

namespace BanknoteDesk.App;

public partial class App : Application
{
    public override void Initialize() => AvaloniaXamlLoader.Load(this);

    public override void OnFrameworkInitializationCompleted()
    {
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            var services = ServiceConfiguration.Build();
            GlobalExceptionHandler.Install(services.GetRequiredService<AppPaths>(), services.GetRequiredService<NotificationService>());
            // The language is loaded before any screen is built, as the view models read their texts when built.
            services.GetRequiredService<LanguageService>().Apply();
            var window = new MainWindow { DataContext = services.GetRequiredService<MainWindowViewModel>() };
            // The update check waits for Opened so its questions have a main window to belong to;
            // DialogService answers false without one.
            window.Opened += async (_, _) => await services.GetRequiredService<AppUpdatePrompt>().RunAsync();
            desktop.MainWindow = window;
        }
        base.OnFrameworkInitializationCompleted();
    }
}
