using Bunit;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using System.Text.Json;
using PRITENIX.DATA;
using PRITENIX.HUB;
using PRITENIX.ReturnValues;
using tech.pritenix.portal.Components.Pages;
using Xunit;
using static Portal.Tests.BackEnd;

namespace Portal.Tests.Chat;

/// <summary>
/// The chat page (/novumczech-chat) of a customer's portal and a sales rep's portal (own services and data
/// folder each), both talking to the back-end stand-in on a loopback port.
/// </summary>
public class ChatPageTests(HubStandIn hub) : IClassFixture<HubStandIn>
{
    static string Temp() => Directory.CreateTempSubdirectory("chattest").FullName;

    /// <summary>Connects the portal's hub client and, with a code, activates it and waits for its chat threads.</summary>
    static async Task<SignalRService> Connect(IServiceProvider sp, string? code)
    {
        var hubClient = sp.GetRequiredService<SignalRService>();
        await Until(() => sp.GetRequiredService<GlobalData>().MY_ConnectionID != null);
        if (code != null) Assert.Equal(ResultEnum__OK_Error.OK, (await hubClient.ActivateClientAsync_ByCode(code)).Result);
        await Until(() => hubClient.LastThreadsSnapshot != null);
        return hubClient;
    }

    [Fact]
    public async Task Customer_and_sales_rep_exchange_messages_through_the_page_and_keep_the_thread()
    {
        string repDir = Temp();
        var rep = hub.Portal(new ServiceCollection(), repDir).BuildServiceProvider();
        var repHub = await Connect(rep, "OZ01");
        var atRep = new List<ChatMessage_DTO>();
        repHub.IncomingChatMessage += m => { lock (atRep) atRep.Add(m); return Task.CompletedTask; };

        await using var ctx = new BunitContext();
        hub.Portal(ctx.Services, Temp());
        ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        ctx.JSInterop.SetupModule("/scripts/welrovelChat.js");
        var footer = ctx.JSInterop.Setup<string>("sfBlazor.ChatUI.getFooterValue", _ => true);
        await Connect(ctx.Services, "AGRO");
        var thread = () => ctx.Services.GetRequiredService<GlobalData>().CHAT_State.Chats.Single(c => c.ThreadId == "zak-agro");

        var page = ctx.Render<Page_T15_NovumCzechChat>();
        page.WaitForAssertion(() => Assert.Contains("Pište mi sem", page.Markup));
        void Type(string text)
        {
            footer.SetResult(text);
            page.Find(".e-chat-textarea").Input(text);
            page.Find(".e-chat-textarea").KeyDown(new KeyboardEventArgs { Key = "Enter" });
            page.Find(".e-chat-send").Click();
        }

        Type("   ");
        Type("Potřebuji 10 l Herbexu");
        await Until(() => atRep.Count > 0 && thread().Messages.Last().Delivery == ChatDeliveryState.Sent);
        var sent = atRep.Single();
        Assert.Equal(("zak-agro", "U-AGRO", "Jan Novák", "Potřebuji 10 l Herbexu"), (sent.ThreadId, sent.SenderId, sent.SenderName, sent.Text));
        Assert.Equal(2, thread().Messages.Count); // the greeting and the one message: nothing blank went out

        await repHub.SendChatMessage(new ChatMessage_DTO { Id = "r1", ThreadId = "zak-agro", SenderId = "PU01", SenderName = "Petr Svoboda", Text = "Zítra expedujeme." });
        page.WaitForAssertion(() => Assert.Contains("Zítra expedujeme.", page.Markup), TimeSpan.FromSeconds(10));
        // The thread list's search marks what it finds, accented letters too, and leaves the rest of the text as it is.
        Task Search(string text) => page.InvokeAsync(() => page.Find("input[type=search]").Input(text));
        await Search("zítra");
        Assert.Equal("Zítra", page.Find(".ci-snippet mark").TextContent);
        await Search("e");
        Assert.Equal("Zítra expedujeme.", page.Find(".ci-snippet").TextContent);
        await Search("");

        // A reload renders the page anew from the portal's state; a restarted portal gets the thread from the hub.
        await ctx.DisposeComponentsAsync();
        page = ctx.Render<Page_T15_NovumCzechChat>();
        page.WaitForAssertion(() => Assert.Contains("Potřebuji 10 l Herbexu", page.Markup));
        Assert.Contains("Zítra expedujeme.", page.Markup);
        await rep.DisposeAsync();
        await using var restarted = hub.Portal(new ServiceCollection(), repDir).BuildServiceProvider();
        var snapshot = (await Connect(restarted, null)).LastThreadsSnapshot!.Single(t => t.Id == "zak-agro");
        Assert.Equal(["Dobrý den, jsem Váš obchodní zástupce. Pište mi sem.", "Potřebuji 10 l Herbexu", "Zítra expedujeme."], snapshot.Messages.Select(m => m.Text));
    }

    [Fact]
    public async Task A_message_stored_while_the_chat_page_is_closed_is_in_the_thread_when_it_opens()
    {
        await using var rep = hub.Portal(new ServiceCollection(), Temp()).BuildServiceProvider();
        var repHub = await Connect(rep, "OZ01");
        await using var ctx = new BunitContext();
        hub.Portal(ctx.Services, Temp());
        ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        // A message sent while offline waits in the page's cache (the browser's storage) until the page opens again.
        ctx.JSInterop.SetupModule("/scripts/welrovelChat.js").Setup<string>("getItem", "novumczech-chat-state-v1").SetResult(JsonSerializer.Serialize(new CHAT_State
        {
            Chats = [new() { ThreadId = "zak-agro", Messages = [new() { Id = "m_offline", ThreadId = "zak-agro", SenderId = "U-AGRO", Text = "Poslat zítra", CreatedAt = DateTime.Now }] }]
        }));
        var customerHub = await Connect(ctx.Services, "AGRO");

        await repHub.SendChatMessage(new ChatMessage_DTO { Id = "r2", ThreadId = "zak-agro", SenderId = "PU01", SenderName = "Petr Svoboda", Text = "Faktura je v příloze." });
        await Until(() => customerHub.LastThreadsSnapshot!.Single(t => t.Id == "zak-agro").Messages.Any(m => m.Id == "r2"));
        var page = ctx.Render<Page_T15_NovumCzechChat>();
        page.WaitForAssertion(() => Assert.Contains("Faktura je v příloze.", page.Markup));
        Assert.Contains("Poslat zítra", page.Markup);
        var thread = ctx.Services.GetRequiredService<GlobalData>().CHAT_State.Chats.Single(c => c.ThreadId == "zak-agro");
        await Until(() => thread.Messages.Any(m => m.Id == "m_offline" && m.Delivery == ChatDeliveryState.Sent)); // the hub confirmed it
    }
}
