using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using PRITENIX.DATA;
using PRITENIX.HUB;
using tech.pritenix.portal;
using Xunit;

namespace Portal.Tests.Products;

/// <summary>A bunit context whose services come from MauiProgram.AddPortalServices, with the data of the test back-end loaded.</summary>
public sealed class PortalContext : BunitContext
{
    public GlobalData Gd { get; private set; }

    public static async Task<PortalContext> LoadAsync(BackEnd backEnd, AppUserMode mode = AppUserMode.basic_user)
    {
        var root = Directory.CreateTempSubdirectory("portal-app").FullName;
        await backEnd.LoadAsync(mode, root);            // downloads the data files into root
        var ctx = new PortalContext();
        ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        MauiProgram.AddPortalServices(ctx.Services, new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
            { ["AppDataDirectory"] = root, ["HubUrl"] = backEnd.Url + "/hub", ["DownloadsBaseAddress"] = backEnd.Url }).Build());
        ctx.Gd = ctx.Services.GetRequiredService<GlobalData>();
        await ctx.Gd.InitializeAsync_GlobalData("company-info/");
        return ctx;
    }

    public ProductItem P(string katalog) => Gd.Products.Single(p => p.Katalog == katalog);

    public IRenderedComponent<T> Open<T>(string url) where T : IComponent
    {
        Services.GetRequiredService<NavigationManager>().NavigateTo(url);
        return Render<T>();
    }
}
