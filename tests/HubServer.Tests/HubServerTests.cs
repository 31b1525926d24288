extern alias hub;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using PRITENIX.DATA;
using PRITENIX.HUB;
using PRITENIX.Paths;
using PRITENIX.ReturnValues;
using PRITENIX.Service;
using tech.pritenix.portal;
using Xunit;

namespace PortalHubTests;

/// <summary>The stand-in hub on a loopback port, driven through the portal's own SignalRService.</summary>
public class HubServerTests : IAsyncLifetime
{
    WebApplication _server = null!;
    string _url = "";
    readonly List<ServiceProvider> _clients = new();
    readonly List<string> _dirs = new();

    string Temp()
    {
        _dirs.Add(Directory.CreateTempSubdirectory("hubtest").FullName);
        return _dirs[^1];
    }

    public async Task InitializeAsync()
    {
        _server = hub::HubServer.HubServerApp.Build(["--urls", "http://127.0.0.1:0", "--data-dir", Temp()], _ => { });
        await _server.StartAsync();
        _url = _server.Urls.First();
    }

    public async Task DisposeAsync()
    {
        foreach (var client in _clients) await client.DisposeAsync();
        await _server.DisposeAsync();
        foreach (var dir in _dirs) try { Directory.Delete(dir, true); } catch (IOException) { }
    }

    /// <summary>A portal installation, wired by the portal's own registration, connected to the hub.</summary>
    async Task<ServiceProvider> ClientAsync(string? code = null)
    {
        var config = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["HubUrl"] = _url + "/hub", ["DownloadsBaseAddress"] = _url + "/", ["AppDataDirectory"] = Temp(),
        }).Build();
        var client = MauiProgram.AddPortalServices(new ServiceCollection(), config).BuildServiceProvider();
        _clients.Add(client);
        var globalData = client.GetRequiredService<GlobalData>();
        client.GetRequiredService<SignalRService>();
        await Until(() => globalData.MY_ConnectionID != null); // the timer's start-up (connect, register, load) is over
        if (code != null)
            Assert.Equal(ResultEnum__OK_Error.OK, (await client.GetRequiredService<SignalRService>().ActivateClientAsync_ByCode(code)).Result);
        return client;
    }

    static async Task Until(Func<bool> condition)
    {
        for (int i = 0; i < 300 && !condition(); i++) await Task.Delay(100);
        Assert.True(condition());
    }

    [Fact]
    public async Task Activation_by_code_gives_the_accounts_level_and_files_and_an_unknown_code_is_refused()
    {
        var client = await ClientAsync();
        var signalR = client.GetRequiredService<SignalRService>();
        var secure = client.GetRequiredService<SecureDataService>();

        Assert.Equal(ResultEnum__OK_Error.ERROR, (await signalR.ActivateClientAsync_ByCode("ZZZZ")).Result);
        Assert.Equal(AppUserMode.public_user, await secure.GetAppModeAsync());

        Assert.Equal(ResultEnum__OK_Error.OK, (await signalR.ActivateClientAsync_ByCode("AGRO")).Result);
        Assert.Equal(AppUserMode.basic_user, await secure.GetAppModeAsync());
        var files = await secure.LoadFileListAsync();
        Assert.Contains("welrovel_user_U-AGRO.json", files.Keys);
        var dir = client.GetRequiredService<IPathsService>().getAppDataDirectory();
        foreach (var (name, md5) in files)
            Assert.Equal(md5, SecureDataService.ComputeMd5(File.ReadAllBytes(Path.Combine(dir, name))));
        Assert.Equal("Agrofarma Novák s.r.o.", client.GetRequiredService<GlobalData>().ACTIVE_CompanyItem.Firma);
    }

    [Fact]
    public async Task Queued_order_and_inquiry_reach_the_company_file_and_leave_the_queue()
    {
        var client = await ClientAsync("AGRO");
        var globalData = client.GetRequiredService<GlobalData>();
        var store = client.GetRequiredService<StoreDataService>();
        var signalR = client.GetRequiredService<SignalRService>();
        globalData.Products.Single(p => p.Katalog == "10002").OBJEDNAVKAPOPTAVKA_Objednat = 3;

        await store.SaveOrderAsync(globalData.GetActualOrderJSON_TOSEND(OrderStatus.newOrder).OkObject);
        await store.SaveInquiryAsync(globalData.GetActualOrderJSON_TOSEND().OkObject);
        await signalR.CheckAndSendPendingOrdersAsync();
        await signalR.CheckAndSendPendingInquiriesAsync();

        Assert.Empty(await store.LoadAsync<OBJEDNAVKAPOPTAVKA_SEND_State>(STOREDATA_DATATYPE.Orders));
        Assert.Empty(await store.LoadAsync<OBJEDNAVKAPOPTAVKA_SEND_State>(STOREDATA_DATATYPE.Inquiries));
        Assert.Equal(ResultEnum__OK_Error.OK, (await signalR.RefreshClientAsync(null, "U-AGRO", "/objednavky/")).Result);
        var order = globalData.ACTIVE_CompanyItem.Objednavky.First();
        Assert.Equal(("10002", 3, StavObjednavky_GLOBAL.OZ_Ceka_na_vyjadreni_Od_OZ),
            (order.Radky.Single().Product_POHODA_Katalog, order.Radky.Single().Mnozstvi, order.StavObjednavky_GLOBAL));
        Assert.Equal(StavPoptavky_GLOBAL.OZ_nova_ceka_na_vyjadreni, globalData.ACTIVE_CompanyItem.Poptavky.First().StavPoptavky_GLOBAL);
        Assert.Equal(3, globalData.ACTIVE_CompanyItem.Poptavky.Count);
    }

    [Fact]
    public async Task Sales_rep_approval_moves_the_order_to_logistics_and_only_logistics_may_decide_there()
    {
        var client = await ClientAsync("OZ01");
        var globalData = client.GetRequiredService<GlobalData>();
        var signalR = client.GetRequiredService<SignalRService>();
        Assert.Equal(ResultEnum__OK_Error.OK, (await signalR.SwitchClientAsync("AGRO", null, "/objednavky/")).Result);
        var id = globalData.ACTIVE_CompanyItem.Objednavky.Single(o => o.Cislo == "OBJ2500001").POHODA_OBJEDNAVKA_ID;

        var answer = await signalR.SEND_FROM_CLIENT__FOR_SERVER_ORDER_OZ_STATE(id, true, "Schváleno", "PU01", "");
        Assert.True(answer.Result == ResultEnum__OK_Error.OK && answer.OkObject.New_Status);
        Assert.Equal(ResultEnum__OK_Error.ERROR, (await signalR.SEND_FROM_CLIENT__FOR_SERVER_ORDER_LOGISTIK_STATE(id, true, "", "PU01", "")).Result);

        Assert.Equal(ResultEnum__OK_Error.OK, (await signalR.RefreshClientAsync("AGRO", null, "/objednavky/")).Result);
        var order = globalData.ACTIVE_CompanyItem.Objednavky.Single(o => o.Cislo == "OBJ2500001");
        Assert.Equal((StavObjednavky_GLOBAL.OZ_Potvrzena_CekaNaVyjadreniLOGISTIKA, "Schváleno"), (order.StavObjednavky_GLOBAL, order.OZ_VyjadreniText));
    }

    [Fact]
    public async Task Chat_message_is_stored_and_reaches_the_other_party()
    {
        var sender = (await ClientAsync("OZ01")).GetRequiredService<SignalRService>();
        var reader = (await ClientAsync("LOG1")).GetRequiredService<SignalRService>();
        await Until(() => reader.LastThreadsSnapshot?.Any(t => t.Id == "agro-objednavky") == true);
        var received = new TaskCompletionSource<ChatMessage_DTO>();
        reader.IncomingChatMessage += m => { received.TrySetResult(m); return Task.CompletedTask; };

        var sent = await sender.SendChatMessage(new ChatMessage_DTO { ThreadId = "agro-objednavky", SenderId = "PU01", SenderName = "Petr Svoboda", Text = "Expedice zítra?" });

        Assert.Equal(ResultEnum__OK_Error.OK, sent.Result);
        var message = await received.Task.WaitAsync(TimeSpan.FromSeconds(10));
        Assert.Equal(("Expedice zítra?", ChatDeliveryState.Sent), (message.Text, message.Delivery));
    }
}
