using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using PRITENIX.DATA;
using PRITENIX.HUB;
using PRITENIX.Service;
using tech.pritenix.portal;

namespace Portal.Tests;

/// <summary>
/// The portal's services in a bunit context (through MauiProgram.AddPortalServices), loaded with the test
/// back-end's data for one user mode; toasts are collected. Staff decisions go to <see cref="DecisionHub"/>.
/// </summary>
public sealed class PortalContext : BunitContext
{
    public List<string> Toasts { get; } = new();
    public GlobalData Gd => Services.GetRequiredService<GlobalData>();

    public static async Task<PortalContext> StartAsync(BackEnd backEnd, AppUserMode mode = AppUserMode.basic_user, bool decisionsHub = false)
    {
        var ctx = new PortalContext();
        ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        MauiProgram.AddPortalServices(ctx.Services, backEnd.Settings(Directory.CreateTempSubdirectory("portal-app").FullName, decisionsHub ? "/decisions" : "/hub"));
        ctx.Services.GetRequiredService<ToastService>().OnShow += (t, m) => ctx.Toasts.Add(t + ": " + m);
        await backEnd.LoadAsync(ctx.Services, mode);
        if (decisionsHub)
        {
            ctx.Services.GetRequiredService<SignalRService>();
            for (var i = 0; i < 100 && !ctx.Gd.IsConnectedToHub; i++) await Task.Delay(100);
        }
        return ctx;
    }

    public ProductItem P(string katalog) => Gd.Products.Single(p => p.Katalog == katalog);

    public IRenderedComponent<T> Open<T>(string url) where T : IComponent
    {
        Services.GetRequiredService<NavigationManager>().NavigateTo(url);
        return Render<T>();
    }

    /// <summary>Clicks the button with this text once it is shown.</summary>
    public static void Click<T>(IRenderedComponent<T> cut, string text) where T : IComponent
    {
        AngleSharp.Dom.IElement button = null;
        cut.WaitForState(() => (button = cut.FindAll("button").FirstOrDefault(b => b.TextContent.Trim() == text)) != null);
        button.Click();
    }
}
