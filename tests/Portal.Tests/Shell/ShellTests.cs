using System.Collections.Concurrent;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using PRITENIX.DATA;
using PRITENIX.HUB;
using PRITENIX.Service;
using tech.pritenix.portal.Components.Layout;
using tech.pritenix.portal.Components.Pages;
using Xunit;

namespace Portal.Tests.Shell;

/// <summary>The shell as the program joins it: MauiProgram's services, the hub client's start, layout and pages.</summary>
public class ShellTests : BunitContext, IClassFixture<HubStandIn>, IAsyncLifetime
{
    /// <summary>
    /// Thirty seconds, since activation and the data load go through the hub.
    /// </summary>
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(30);
    /// <summary>
    /// A concurrent queue, so toasts can be added while a test enumerates them.
    /// </summary>
    private readonly ConcurrentQueue<string> _toasts = new();
    private readonly GlobalData _gd;

    public ShellTests(HubStandIn hub)
    {
        // Loose mode answers JS calls that have no setup with default values.
        JSInterop.Mode = JSRuntimeMode.Loose;
        hub.Portal(Services, Directory.CreateTempSubdirectory("portal-app").FullName);
        Services.GetRequiredService<ToastService>().OnShow += (title, text) => _toasts.Enqueue(title + ": " + text);
        _gd = Services.GetRequiredService<GlobalData>();
    }

    public Task InitializeAsync() => Task.CompletedTask;
    // The hub client is only asynchronously disposable.
    Task IAsyncLifetime.DisposeAsync() => DisposeAsync().AsTask();

    /// <summary>
    /// The current address, read fresh on each use.
    /// </summary>
    private string Uri => Services.GetRequiredService<NavigationManager>().Uri;

    private IRenderedComponent<MainLayout> Start<TPage>() where TPage : IComponent
    {
        var cut = Render<MainLayout>(p => p.Add(l => l.Body, (RenderFragment)(b => { b.OpenComponent<TPage>(0); b.CloseComponent(); })));
        // The layout's logout service holds the hub client: its timer connects and loads the data;
        // the busy dialog closes once they are loaded.
        cut.WaitForAssertion(() => Assert.True(_gd.FULL_APP_READY_Keys_data && !cut.Markup.Contains("Probíhá")), Wait);
        return cut;
    }

    /// <summary>
    /// Retries until a button with exactly this text exists, then clicks the last such button in
    /// the markup.
    /// </summary>
    private static void Click<T>(IRenderedComponent<T> cut, string text) where T : IComponent =>
        cut.WaitForAssertion(() => cut.FindAll("button").Last(b => b.TextContent.Trim() == text).Click(), Wait);

    [Theory]
    [InlineData("nakup@agrofarma.example", "AGRO", AppUserMode.basic_user, "Agrofarma Novák s.r.o.", false)]
    [InlineData("svoboda@welrovel.example", "OZ01", AppUserMode.power_user, "Petr Svoboda", true)]
    public void ActivationByCodeShowsTheMenuOfTheRole(string email, string code, AppUserMode mode, string shown, bool customers)
    {
        var cut = Start<Page_T14_Activate>();
        Assert.EndsWith("/activate/", Uri);
        Assert.Contains("Přihlásit", cut.Markup);
        Assert.DoesNotContain("Objednávky", cut.Markup);

        cut.Find(".activate-page input").Input(email);
        Click(cut, "Aktivovat");
        cut.WaitForAssertion(() => cut.Find(".code-input input").Input("ZZZZ"), Wait);
        Click(cut, "Spustit aktivaci");
        cut.WaitForAssertion(() => Assert.Contains("status-message error\">Aktivace kódem selhala", cut.Markup), Wait);
        Assert.Contains(_toasts, t => t.Contains("Neplatný aktivační kód."));
        Assert.Equal(AppUserMode.public_user, _gd.MOD_APLIKACE__AppUserMode);

        // The same input field is reused for the valid code.
        cut.Find(".code-input input").Input(code);
        Click(cut, "Spustit aktivaci");
        cut.WaitForAssertion(() =>
        {
            Assert.Equal(mode, _gd.MOD_APLIKACE__AppUserMode);
            Assert.Contains(shown, cut.Markup);
            Assert.Contains("Objednávky", cut.Markup);
            // Only the power user's menu shows Zákazníci.
            Assert.Equal(customers, cut.Markup.Contains("Zákazníci"));
            Assert.EndsWith("/company-info/", Uri);
        }, Wait);
    }

    [Fact]
    public async Task LogoutAndDeactivationReturnToTheUnactivatedState()
    {
        var cut = Start<Page_T14_Activate>();
        var hubClient = Services.GetRequiredService<SignalRService>();
        // The checks shared by logout and deactivation.
        void Unactivated() => cut.WaitForAssertion(() =>
        {
            Assert.Equal(AppUserMode.public_user, _gd.MOD_APLIKACE__AppUserMode);
            Assert.Contains("Přihlásit", cut.Markup);
            Assert.DoesNotContain("Agrofarma", cut.Markup);
            Assert.EndsWith("/activate/", Uri);
        }, Wait);

        // Activated through the hub client directly, without the activation page.
        await hubClient.ActivateClientAsync_ByCode("AGRO");
        Click(cut, "Odhlásit se");
        Click(cut, "Ano");
        Unactivated();

        await hubClient.ActivateClientAsync_ByCode("AGRO");
        cut.WaitForAssertion(() => Assert.Contains("Agrofarma Novák s.r.o.", cut.Markup), Wait);
        // Deactivation has its own page and asks for two confirmations.
        var page = Render<Page_T13_Deactivate>();
        Click(page, "Deaktivovat aplikaci");
        Click(page, "Ano, deaktivovat");
        Unactivated();
        page.WaitForAssertion(() => Assert.Contains("Aplikace byla úspěšně deaktivována.", page.Markup), Wait);
        // Opened after the data load: the start page sends the unactivated installation on.
        Services.GetRequiredService<NavigationManager>().NavigateTo("/");
        Render<Page_00_Start>();
        Assert.EndsWith("/activate/", Uri);
    }
}
