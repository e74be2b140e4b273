/*
 * Builds the application's dependency-injection container. First it creates the path layout and
 * prepares the catalog and user SQLite databases through AppDatabaseInitializer. It also points
 * the static image roots of ImagePathResolver and CoinPdfGenerator at the images directory. It
 * then registers the two database contexts, the data, image, recognition, licensing, update and UI
 * services, and the view models. Finally it builds the provider and synchronously initializes the
 * license engine before returning it.
 */
using BanknoteDesk.Core.Images;
using BanknoteDesk.Core.Recognition;
using BanknoteDesk.Core.Search;
using BanknoteDesk.Core.Settings;
using BanknoteDesk.Core.Vision;
using BanknoteDesk.Core.Catalogue;
using BanknoteDesk.Core.Dashboard;
using BanknoteDesk.Core.Collection;
using BanknoteDesk.Core.Export;
using BanknoteDesk.Core.Backup;
using BanknoteDesk.Core.Pdf;
using BanknoteDesk.Core.Trays;
using BanknoteDesk.Data;
using BanknoteDesk.Infrastructure;
using BanknoteDesk.Pdf;
using BanknoteDesk.Services.Search;
using BanknoteDesk.Services.Catalogue;
using BanknoteDesk.Services.Dashboard;
using BanknoteDesk.Services.Collection;
using BanknoteDesk.Services.Export;
using BanknoteDesk.Services.Trays;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using BanknoteDesk.App.Services;
using BanknoteDesk.App.ViewModels;
using BanknoteDesk.Core.Licensing;
using BanknoteDesk.Infrastructure.Licensing;
using BanknoteDesk.Core.Update;
using BanknoteDesk.Infrastructure.Updater;
using BanknoteDesk.Core.Product;

namespace BanknoteDesk.App.Bootstrap;

public static class ServiceConfiguration
{
    /// <summary>Registers everything in services (a new collection when none is given) and builds the provider.</summary>
    public static IServiceProvider Build(IServiceCollection? services = null)
    {
        var paths = new AppPaths();
        // This runs before the provider exists so that staged catalog replacement, the database
        // split, the reference refresh and user schema patches are all done before any DbContext
        // opens the files.
        AppDatabaseInitializer.Initialize(paths);
        // These are static settings, so they are set process-wide here rather than injected.
        ImagePathResolver.ImagesRoot = paths.ImagesDir;
        CoinPdfGenerator.ImagesRoot = paths.ImagesDir;

        // A caller-supplied collection is filled in place, so its own registrations sit beside the
        // ones added here.
        services ??= new ServiceCollection();

        services.AddSingleton(paths);
        // Contexts are transient, so each resolution gets its own context and change tracker. The
        // options are singletons because the connection string is fixed once the paths are known.
        services.AddDbContext<CatalogDbContext>(o => o.UseSqlite($"Data Source={paths.CatalogDatabase}"), ServiceLifetime.Transient, ServiceLifetime.Singleton);
        services.AddDbContext<UserDbContext>(o => o.UseSqlite($"Data Source={paths.UserDatabase}"), ServiceLifetime.Transient, ServiceLifetime.Singleton);

        services.AddTransient<BanknoteDesk.Core.Catalogue.IEditorialOverrideService, EditorialOverrideService>();
        services.AddTransient<CoinTypeResolver>();
        services.AddTransient<ISearchService, CoinSearchService>();
        services.AddTransient<IDashboardService, DashboardService>();
        services.AddTransient<ITickerInsightsService, TickerInsightsService>();
        services.AddTransient<ICatalogueService, CatalogueService>();
        services.AddTransient<IWishlistService, WishlistService>();
        services.AddTransient<ICollectionService, CollectionService>();
        services.AddTransient<IExportService, CsvExportService>();

        services.AddSingleton<IImageStorage, ImageStorage>();
        services.AddSingleton<IImageCropper, ImageCropper>();
        services.AddSingleton<IImageBackgroundRemover, ImageBackgroundRemover>();

        services.AddSingleton<ICoinRecognitionService, CoinRecognitionService>();
        services.AddSingleton<ISettingsStore, SettingsStore>();
        services.AddSingleton<IVisionIdentificationService, VisionIdentificationService>();
        // A factory passes the shared ISettingsStore singleton explicitly into the singleton
        // LanguageService.
        services.AddSingleton(sp => new BanknoteDesk.App.Services.LanguageService(sp.GetRequiredService<ISettingsStore>()));

        services.AddSingleton<IProductConfigProvider, ProductConfigProvider>();
        services.AddSingleton(TimeProvider.System);
        services.AddSingleton<IDeviceFingerprintService, DeviceFingerprintService>();
        services.AddSingleton<ISignatureVerifier, Ed25519SignatureVerifier>();
        services.AddSingleton<ILicenseTokenVerifier, LicenseTokenVerifier>();
        services.AddSingleton<ILicenseStore, LicenseStore>();
        services.AddSingleton<ILicenseServerClient, HttpLicenseServerClient>();
        services.AddSingleton<ILicenseEngine, LicenseEngine>();
        services.AddSingleton<LicenseGate>();
        services.AddSingleton<IBaseUpdateService, BaseUpdateService>();
        services.AddSingleton<IUpdateService, UpdateService>();
        services.AddSingleton<AppUpdateInstaller>();
        services.AddSingleton<AppUpdatePrompt>();
        services.AddSingleton<IBackupService, BackupService>();
        services.AddSingleton<ICoinPdfGenerator, CoinPdfGenerator>();
        services.AddTransient<ITrayService, TrayService>();
        services.AddSingleton<NavigationService>();
        services.AddSingleton<DialogService>();
        services.AddSingleton<NotificationService>();

        services.AddTransient<DashboardViewModel>();
        services.AddTransient<CatalogueViewModel>();
        services.AddTransient<IdentifyViewModel>();
        services.AddTransient<CollectionViewModel>();
        services.AddTransient<ImportExportViewModel>();
        services.AddTransient<StatisticsViewModel>();
        services.AddTransient<WishlistViewModel>();
        services.AddTransient<SettingsViewModel>();
        services.AddTransient<TraysViewModel>();
        services.AddTransient<ProvenanceViewModel>();
        services.AddTransient<ExchangesViewModel>();
        // The ticker and the main window view model are singletons shared app-wide. The page view
        // models above are created anew on each resolution.
        services.AddSingleton<TickerService>();
        services.AddSingleton<MainWindowViewModel>();

        var built = services.BuildServiceProvider();
        // This blocks until InitializeAsync completes, so no caller gets the provider before the
        // license engine has initialized. GetAwaiter().GetResult() rethrows a failure unwrapped
        // out of Build rather than inside an AggregateException.
        built.GetRequiredService<ILicenseEngine>().InitializeAsync().GetAwaiter().GetResult();
        return built;
    }
}
