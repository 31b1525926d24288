extern alias hub;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using tech.pritenix.portal;

namespace Portal.Tests;

/// <summary>The real back-end stand-in (stubs/HubServer) on a free port, on its own copy of the seed.</summary>
public sealed class HubStandIn : IDisposable
{
    private readonly WebApplication _app = hub::HubServer.HubServerApp.Build(
        ["--urls", "http://127.0.0.1:0", "--data-dir", Directory.CreateTempSubdirectory("hub-data").FullName], _ => { });
    public string Url { get; }
    public HubStandIn() { _app.StartAsync().GetAwaiter().GetResult(); Url = _app.Urls.First(); }

    /// <summary>The portal's services, registered by the portal's own code, pointed at this hub and at the data folder.</summary>
    public IServiceCollection Portal(IServiceCollection services, string dir) => MauiProgram.AddPortalServices(services,
        new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
        {
            ["AppDataDirectory"] = dir, ["HubUrl"] = Url + "/hub", ["DownloadsBaseAddress"] = Url + "/",
        }).Build());

    public void Dispose() => _app.DisposeAsync().AsTask().GetAwaiter().GetResult();
}
