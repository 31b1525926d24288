/*
 * Starts the HubServer app from the hub assembly on a loopback port with its own data folder, and
 * drives it through portal installations built by the portal's own service registration.
 * InitializeAsync starts the server before any test runs. ClientAsync builds one installation per
 * call, waits for its hub connection and can activate it with a code. DisposeAsync disposes every
 * installation before the server, then deletes every temp folder that Temp made. The two tests
 * cover an order and an inquiry sent from the local queue, and a sales rep's decision on a seeded
 * order.
 */
extern alias hub;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using PRITENIX.DATA;
using PRITENIX.HUB;
using PRITENIX.ReturnValues;
using tech.pritenix.portal;
using Xunit;

namespace PortalHubTests;

/// <summary>The stand-in hub on a loopback port, driven through the portal's own SignalRService.</summary>
public class HubServerTests : IAsyncLifetime
{
    WebApplication _server = null!;
    string _url = "";
    /// <summary>
    /// Every provider from ClientAsync, kept so DisposeAsync can dispose each one before the server
    /// stops.
    /// </summary>
    readonly List<ServiceProvider> _clients = new();
    readonly List<string> _dirs = new();

    /// <summary>
    /// Creates a fresh folder and records it for deletion in DisposeAsync; the index ^1 returns the
    /// folder just added.
    /// </summary>
    string Temp()
    {
        _dirs.Add(Directory.CreateTempSubdirectory("hubtest").FullName);
        return _dirs[^1];
    }

    public async Task InitializeAsync()
    {
        // Port 0 lets the system pick a free port, so the real address is only known after
        // StartAsync; that is why _url is read afterwards.
        _server = hub::HubServer.HubServerApp.Build(["--urls", "http://127.0.0.1:0", "--data-dir", Temp()], _ => { });
        await _server.StartAsync();
        _url = _server.Urls.First();
    }

    public async Task DisposeAsync()
    {
        foreach (var client in _clients) await client.DisposeAsync();
        await _server.DisposeAsync();
        // An IOException while deleting is ignored, so a leftover locked file does not fail the
        // teardown.
        foreach (var dir in _dirs) try { Directory.Delete(dir, true); } catch (IOException) { }
    }

    /// <summary>A portal installation, wired by the portal's own registration, connected to the hub.</summary>
    async Task<ServiceProvider> ClientAsync(string? code = null)
    {
        // Each installation gets its own AppDataDirectory, so two clients in one test never share
        // local storage.
        var config = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["HubUrl"] = _url + "/hub", ["DownloadsBaseAddress"] = _url + "/", ["AppDataDirectory"] = Temp(),
        }).Build();
        var client = MauiProgram.AddPortalServices(new ServiceCollection(), config).BuildServiceProvider();
        _clients.Add(client);
        var globalData = client.GetRequiredService<GlobalData>();
        // Resolved only for its effect; the wait below polls GlobalData for the connection id this
        // service produces.
        client.GetRequiredService<SignalRService>();
        await Until(() => globalData.MY_ConnectionID != null); // the timer's start-up (connect, register, load) is over
        if (code != null)
            Assert.Equal(ResultEnum__OK_Error.OK, (await client.GetRequiredService<SignalRService>().ActivateClientAsync_ByCode(code)).Result);
        return client;
    }

    static async Task Until(Func<bool> condition)
    {
        // Polls every 100 ms for at most 300 rounds, about 30 s. The final assert checks the
        // condition again, so a timeout fails the test instead of passing silently.
        for (int i = 0; i < 300 && !condition(); i++) await Task.Delay(100);
        Assert.True(condition());
    }

    [Fact]
    public async Task Queued_order_and_inquiry_reach_the_company_file_and_leave_the_queue()
    {
        var client = await ClientAsync("AGRO");
        var globalData = client.GetRequiredService<GlobalData>();
        var store = client.GetRequiredService<StoreDataService>();
        var signalR = client.GetRequiredService<SignalRService>();
        // The ordered quantity on product 10002 is what GetActualOrderJSON_TOSEND packs into both
        // the order and the inquiry below.
        globalData.Products.Single(p => p.Katalog == "10002").OBJEDNAVKAPOPTAVKA_Objednat = 3;

        await store.SaveOrderAsync(globalData.GetActualOrderJSON_TOSEND(OrderStatus.newOrder).OkObject);
        await store.SaveInquiryAsync(globalData.GetActualOrderJSON_TOSEND().OkObject);
        // Sends the queues directly instead of waiting for a timer, so the empty-queue asserts
        // below are deterministic.
        await signalR.CheckAndSendPendingOrdersAsync();
        await signalR.CheckAndSendPendingInquiriesAsync();

        Assert.Empty(await store.LoadAsync<OBJEDNAVKAPOPTAVKA_SEND_State>(STOREDATA_DATATYPE.Orders));
        Assert.Empty(await store.LoadAsync<OBJEDNAVKAPOPTAVKA_SEND_State>(STOREDATA_DATATYPE.Inquiries));
        // Reloads the company from the hub, so the lists read below come from the hub's company
        // file and not from local state.
        Assert.Equal(ResultEnum__OK_Error.OK, (await signalR.RefreshClientAsync(null, "U-AGRO", "/objednavky/")).Result);
        var order = globalData.ACTIVE_CompanyItem.Objednavky.First();
        Assert.Equal(("10002", 3, StavObjednavky_GLOBAL.OZ_Ceka_na_vyjadreni_Od_OZ),
            (order.Radky.Single().Product_POHODA_Katalog, order.Radky.Single().Mnozstvi, order.StavObjednavky_GLOBAL));
        Assert.Equal(StavPoptavky_GLOBAL.OZ_nova_ceka_na_vyjadreni, globalData.ACTIVE_CompanyItem.Poptavky.First().StavPoptavky_GLOBAL);
        // Fixes the company's inquiry count after the send at three.
        Assert.Equal(3, globalData.ACTIVE_CompanyItem.Poptavky.Count);
    }

    [Fact]
    public async Task Sales_rep_approval_moves_the_order_to_logistics_and_only_logistics_may_decide_there()
    {
        var client = await ClientAsync("OZ01");
        var globalData = client.GetRequiredService<GlobalData>();
        var signalR = client.GetRequiredService<SignalRService>();
        // The sales rep installation must switch to the customer company first; the seeded order
        // is only reachable through ACTIVE_CompanyItem.
        Assert.Equal(ResultEnum__OK_Error.OK, (await signalR.SwitchClientAsync("AGRO", null, "/objednavky/")).Result);
        var id = globalData.ACTIVE_CompanyItem.Objednavky.Single(o => o.Cislo == "OBJ2500001").POHODA_OBJEDNAVKA_ID;

        var answer = await signalR.SEND_FROM_CLIENT__FOR_SERVER_ORDER_OZ_STATE(id, true, "Schváleno", "PU01", "");
        Assert.True(answer.Result == ResultEnum__OK_Error.OK && answer.OkObject.New_Status);
        // Once the rep has approved, the same installation asking for a logistics decision gets
        // ERROR.
        Assert.Equal(ResultEnum__OK_Error.ERROR, (await signalR.SEND_FROM_CLIENT__FOR_SERVER_ORDER_LOGISTIK_STATE(id, true, "", "PU01", "")).Result);

        // Fetches the order again, so the asserted state and text are what the hub stored and not
        // just the answer to the call.
        Assert.Equal(ResultEnum__OK_Error.OK, (await signalR.RefreshClientAsync("AGRO", null, "/objednavky/")).Result);
        var order = globalData.ACTIVE_CompanyItem.Objednavky.Single(o => o.Cislo == "OBJ2500001");
        Assert.Equal((StavObjednavky_GLOBAL.OZ_Potvrzena_CekaNaVyjadreniLOGISTIKA, "Schváleno"), (order.StavObjednavky_GLOBAL, order.OZ_VyjadreniText));
    }
}
