using PRITENIX.DATA;
using PRITENIX.HUB;
using PRITENIX.MSIX;
using PRITENIX.Paths;
using PRITENIX.Service;
using Syncfusion.Blazor;
using tech.pritenix.portal.Components;

namespace tech.pritenix.portal;

/// <summary>
/// The program's start (the MAUI app's MauiProgram, now a Blazor Server host): registers the
/// services, gives the installation its id and creates the hub client, whose timer connects to
/// the hub and loads the data, and serves the components: the root document App with Routes in
/// interactive server mode, without prerendering (the MAUI web view never prerendered).
/// </summary>
public static class MauiProgram
{
    public static async Task Main(string[] args)
    {
        // The MAUI app ran in its Czech users' system culture (prices in Kč, "1 234,50"); a server's may be invariant.
        System.Globalization.CultureInfo.DefaultThreadCurrentCulture = System.Globalization.CultureInfo.DefaultThreadCurrentUICulture = new("cs-CZ");
        var builder = WebApplication.CreateBuilder(args);
        // Serves the libraries' files (_content/…, _framework/…) when run from the build output in any environment.
        builder.WebHost.UseStaticWebAssets();
        AddPortalServices(builder.Services, builder.Configuration);
        builder.Services.AddRazorComponents().AddInteractiveServerComponents();
        var app = builder.Build();
        app.UseAntiforgery();
        app.MapStaticAssets();
        // Font Awesome, as the build installed it from package.json.
        app.UseStaticFiles(new StaticFileOptions
        {
            FileProvider = new Microsoft.Extensions.FileProviders.PhysicalFileProvider(Path.Combine(app.Environment.ContentRootPath, "node_modules/@fortawesome/fontawesome-free")),
            RequestPath = "/lib/fontawesome",
        });
        app.MapRazorComponents<App>().AddInteractiveServerRenderMode();
        var hubClient = app.Services.GetRequiredService<SignalRService>();
        // Orders and inquiries queued before the last stop are sent again once connected.
        await hubClient.CheckForPendingOrdersAsync();
        await hubClient.CheckForPendingInquiriesAsync();
        await app.RunAsync();
    }

    /// <summary>
    /// Every service as the MAUI app held it: one user per running program, so all singletons.
    /// Settings: HubUrl, DownloadsBaseAddress, AppDataDirectory (default: the user's local app data).
    /// </summary>
    public static IServiceCollection AddPortalServices(IServiceCollection services, IConfiguration config)
    {
        var root = config["AppDataDirectory"] is { Length: > 0 } dir ? dir
            : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Pritenix");
        var paths = new PathsService(root);
        Microsoft.Maui.Storage.Preferences.StorageFile = Path.Combine(root, "preferences.json");

        services.AddSingleton<IPathsService>(paths);
        services.AddSingleton<ToastService>();
        services.AddSingleton<SecureDataService>();
        services.AddSingleton(new HttpClient { BaseAddress = new Uri(config["DownloadsBaseAddress"] ?? "http://127.0.0.1:5100/") });
        services.AddSingleton<IPage_Admin_State, Page_Admin_State>();
        services.AddSingleton<IPage_PowerUser_State, Page_PowerUser_State>();
        services.AddSingleton<IPage_Novinky_State, Page_Novinky_State>();
        services.AddSingleton<IPage_Doporucujeme_State, Page_Doporucujeme_State>();
        services.AddSingleton<IPage_Akce_State, Page_Akce_State>();
        services.AddSingleton<IPage_ObjednavkaPoptavkaNabidka_State, Page_ObjednavkaPoptavkaNabidka_State>();
        services.AddSingleton<IPage_Faktury_State, Page_Faktury_State>();
        services.AddSingleton<IPage_Objednavky_State, Page_Objednavky_State>();
        services.AddSingleton<IPage_Poptavky_State, Page_Poptavky_State>();
        services.AddSingleton<IPage_MojeFirma_State, Page_MojeFirma_State>();
        services.AddSingleton<IPage_WelrovelCzech_State, Page_WelrovelCzech_State>();
        services.AddSingleton<IPage_WelrovelCzechGold_State, Page_WelrovelCzechGold_State>();
        services.AddSingleton<IPage_OchranaRostlin_State, Page_OchranaRostlin_State>();
        services.AddSingleton<IPage_Balicky_State, Page_Balicky_State>();
        services.AddSingleton<IPage_Hnojiva_State, Page_Hnojiva_State>();
        services.AddSingleton<IPage_Biostimulanty_State, Page_Biostimulanty_State>();
        services.AddSingleton<IPage_Osiva_State, Page_Osiva_State>();
        services.AddSingleton<IPage_Komodity_State, Page_Komodity_State>();
        services.AddSingleton<IPage_DlePouziti_State, Page_DlePouziti_State>();
        // The installation id every hub message carries: made once, kept by SecureDataService,
        // set before anything can talk to the hub.
        services.AddSingleton(sp => SetInstallationId(ActivatorUtilities.CreateInstance<GlobalData>(sp), sp.GetRequiredService<SecureDataService>()));
        services.AddSingleton<StoreDataService>();
        services.AddSingleton(sp => ActivatorUtilities.CreateInstance<SignalRService>(sp, config["HubUrl"] ?? "http://127.0.0.1:5100/hub"));
        services.AddSingleton<IMSIXService>(sp => new MSIXService(sp.GetRequiredService<GlobalData>()));
        services.AddSingleton<IDeactivationService, DeactivationService>();
        services.AddSingleton<ISyncfusionStringLocalizer, NullSyncfusionStringLocalizer>();
        services.AddSingleton<BrowserSizeService>();
        // Per browser connection: it opens the link in the user's browser.
        services.AddScoped<ILinkOpener, LinkOpener>();
        return services;
    }

    private static GlobalData SetInstallationId(GlobalData globalData, SecureDataService secureDataService)
    {
        globalData.InstallationId = secureDataService.GetInstallationIdAsync().GetAwaiter().GetResult();
        return globalData;
    }
}
