/*
 * Test back-end shared by the portal test classes. The constructor copies the seed files from
 * Data/ into a temp folder, writes the combined user, admin and power-user files, and starts a
 * slim web app with a download endpoint and two SignalR hubs. LoadAsync then does for a portal
 * what the hub client would: it stores a file list with MD5s, the mode and a timestamp in
 * SecureDataService, and runs the GlobalData load. QueueHub answers queued orders and inquiries
 * and records them in BackEnd.Received; DecisionHub accepts anything and records it.
 */
using System.Collections.Concurrent;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using PRITENIX.DATA;
using PRITENIX.HUB;
using PRITENIX.ReturnValues;
using PRITENIX.Service;
using tech.pritenix.portal;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Portal.Tests;

/// <summary>
/// Test back-end on 127.0.0.1: serves the files of Data/ like the download service ("name_md5")
/// and answers queued orders/inquiries with the status their note names (default HOTOVO).
/// </summary>
public sealed class BackEnd : IDisposable
{
    /// <summary>
    /// Static and never cleared, so it collects messages from every test in the run; readers filter
    /// by installation id.
    /// </summary>
    public static readonly ConcurrentQueue<DATA_OBJEDNAVKAPOPTAVKA_SEND_State_GUIDs_Reference> Received = new();
    /// <summary>
    /// Files every mode loads; LoadAsync adds the mode's own files to these.
    /// </summary>
    private static readonly string[] Common = ["welrovel_appsettings_all.json", "welrovel_oznaceni_all.json", "welrovel_pouziti_all.json",
        "welrovel_ucinnelatky_all.json", "welrovel_drzitelpovoleni_all.json", "welrovel_vyrobce_all.json", "welrovel_rozhodnuti_all.json",
        "welrovel_forma_all.json", "welrovel_biologickefunkce_all.json"];

    private readonly WebApplication _app;
    /// <summary>
    /// Initialised before the constructor body runs, so the copy below already has its target
    /// folder.
    /// </summary>
    public string Dir { get; } = Directory.CreateTempSubdirectory("portal-srv").FullName;
    public string Url => _app.Urls.First();

    public BackEnd()
    {
        foreach (var f in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Data")))
            File.Copy(f, Path.Combine(Dir, Path.GetFileName(f)));
        string Read(string f) => File.ReadAllText(Path.Combine(Dir, f));
        // Wraps the single company object in a JSON array, so the user file and the admin's
        // company list both hold exactly that one company.
        File.WriteAllText(Path.Combine(Dir, "welrovel_user_U1.json"), $"[{Read("welrovel_company_C1.json")}]");
        File.WriteAllText(Path.Combine(Dir, "welrovel_users_admin.json"), $"[{Read("welrovel_company_C1.json")}]");
        File.WriteAllText(Path.Combine(Dir, "welrovel_powerusers_admin.json"), $"[{Read("welrovel_poweruser_P1.json")}]");
        // The admin's product file is a plain copy of the shared product file.
        File.WriteAllText(Path.Combine(Dir, "welrovel_produkty_poweruser.json"), Read("welrovel_produkty_all.json"));

        var builder = WebApplication.CreateSlimBuilder();
        builder.WebHost.UseUrls("http://127.0.0.1:0");
        // The Newtonsoft protocol is needed because both hubs take their payload as a JToken.
        builder.Services.AddSignalR().AddNewtonsoftJsonProtocol();
        _app = builder.Build();
        _app.MapGet("/api/download/downloadfile/{name}", (string name) =>
        {
            // Strips everything from the last underscore. A request for
            // "welrovel_forma_all.json_abc" serves "welrovel_forma_all.json"; the suffix itself is
            // never compared with the file.
            var path = Path.Combine(Dir, name[..name.LastIndexOf('_')]);
            return File.Exists(path) ? Results.File(File.ReadAllBytes(path), "application/octet-stream") : Results.NotFound();
        });
        _app.MapHub<QueueHub>("/hub");
        _app.MapHub<DecisionHub>("/decisions");
        // Blocks on start because a fixture constructor cannot be async; Url is usable once this
        // returns.
        _app.StartAsync().GetAwaiter().GetResult();
    }

    /// <summary>The portal's settings: data folder, this back-end's downloads and one of its hubs.</summary>
    public IConfiguration Settings(string root, string hub = "/hub") => new ConfigurationBuilder()
        .AddInMemoryCollection(new Dictionary<string, string> { ["AppDataDirectory"] = root, ["HubUrl"] = Url + hub, ["DownloadsBaseAddress"] = Url })
        .Build();

    /// <summary>
    /// Each call builds a new provider. Passing the same root again simulates a restart on the same
    /// data folder.
    /// </summary>
    public ServiceProvider Services(string root) => MauiProgram.AddPortalServices(new ServiceCollection(), Settings(root)).BuildServiceProvider();

    public async Task<(ServiceProvider Sp, GlobalData Gd)> LoadAsync(AppUserMode mode, string root = null)
    {
        // A null root gives a fresh empty folder, so the portal starts without earlier state.
        var sp = Services(root ?? Directory.CreateTempSubdirectory("portal-app").FullName);
        return (sp, await LoadAsync(sp, mode));
    }

    /// <summary>What the hub client does after the hub's answer: store list, mode, time; then load the data.</summary>
    public async Task<GlobalData> LoadAsync(IServiceProvider sp, AppUserMode mode)
    {
        // Picks the mode's own files. Any mode other than basic or power user, in practice admin,
        // gets the power-user product file and the two admin lists.
        string[] own = mode switch
        {
            AppUserMode.basic_user => ["welrovel_produkty_all.json", "welrovel_user_U1.json"],
            AppUserMode.power_user => ["welrovel_produkty_all.json", "welrovel_poweruser_P1.json", "welrovel_company_C1.json"],
            _ => ["welrovel_produkty_poweruser.json", "welrovel_powerusers_admin.json", "welrovel_users_admin.json"],
        };
        var sds = sp.GetRequiredService<SecureDataService>();
        // Each MD5 is computed from the file as it is now in Dir. Changing a file afterwards makes
        // CheckAndSetAppDataReadyAsync report a mismatch.
        await sds.SaveFileListAsync(Common.Concat(own).ToDictionary(f => f, f => SecureDataService.ComputeMd5(File.ReadAllBytes(Path.Combine(Dir, f)))));
        await sds.UpdateAppModeAsync(mode);
        // The portal checks this timestamp; a list 31 days old is rejected in DataLayerTests.
        await sds.UpdateTimestampAsync(DateTime.UtcNow);
        var gd = sp.GetRequiredService<GlobalData>();
        // The 60-second limit turns a hung load into a failure instead of a stalled run.
        var ret = await gd.InitializeAsync_GlobalData("company-info/").WaitAsync(TimeSpan.FromSeconds(60));
        Assert.Equal(ResultEnum__OK_Error.OK, ret.Result);
        return gd;
    }

    /// <summary>Waits up to 30 s for the condition, then asserts it.</summary>
    public static async Task Until(Func<bool> condition)
    {
        for (int i = 0; i < 300 && !condition(); i++) await Task.Delay(100);
        Assert.True(condition());
    }

    /// <summary>
    /// Blocks for the same reason as the constructor: the fixture's IDisposable has no async form.
    /// </summary>
    public void Dispose() => _app.DisposeAsync().AsTask().GetAwaiter().GetResult();
}

public class QueueHub : Hub
{
    public object InvokeServerMethod(HubMethodType type, JToken data)
    {
        // Any message type except Order and Inquiry is refused with ERROR.
        if (type is not (HubMethodType.FROM_CLIENT__FOR_HUB__Order or HubMethodType.FROM_CLIENT__FOR_HUB__Inquiry))
            return new ReturnValue__OK_Error { Result = ResultEnum__OK_Error.ERROR, Message = "Instalace není aktivována." };
        var message = data.ToObject<DATA_OBJEDNAVKAPOPTAVKA_SEND_State_GUIDs_Reference>();
        BackEnd.Received.Enqueue(message);
        // Status comes from the message's note when it parses as an OrderStatus, otherwise HOTOVO.
        // DocumentNumber uses the queue length after enqueuing, so the first message of the run
        // gets "D-1".
        return new ReturnValue_Property__OK_Error<RESULT_UNIVERSAL_GUID_JSON>
        {
            Result = ResultEnum__OK_Error.OK,
            OkObject = new()
            {
                _GUID_ReferenceNumber = message._GUID_ReferenceNumber,
                Status = Enum.TryParse<OrderStatus>(message.DATA.OBJEDNAVKAPOPTAVKA_poznamka, out var s) ? s : OrderStatus.HOTOVO,
                DocumentNumber = "D-" + BackEnd.Received.Count,
            },
        };
    }

    /// <summary>
    /// An empty handler, so client responses arrive without error.
    /// </summary>
    public void ReceiveClientResponse(ClientMethodResponse response) { }
}

/// <summary>Test hub (BackEnd's /decisions) that accepts every message and keeps the staff decisions it got.</summary>
public class DecisionHub : Hub
{
    /// <summary>
    /// Static like BackEnd.Received, so it keeps decisions across tests.
    /// </summary>
    public static readonly ConcurrentQueue<(HubMethodType Type, JToken Data)> Received = new();

    public object InvokeServerMethod(HubMethodType type, JToken data)
    {
        Received.Enqueue((type, data));
        // An anonymous object with the same Result and OkObject shape as the real return values.
        return new { Result = ResultEnum__OK_Error.OK, OkObject = new JObject() };
    }

    public void ReceiveClientResponse(ClientMethodResponse response) { }
}
