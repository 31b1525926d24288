// Stand-in for the portal's back-end server (the real one is not available here): a small ASP.NET Core
// app with the SignalR hub that SignalRService talks to (InvokeServerMethod / HandleClientMethod,
// Newtonsoft protocol) and the download service GlobalData fetches the welrovel_*.json data files and
// the encrypted attachments from. It works on a copy of the seed in Data/ (a runtime folder, setting
// "data-dir", default <temp>/pritenix-hubserver) and listens on 127.0.0.1 only.
// Start: dotnet run --project stubs/HubServer --urls http://127.0.0.1:5100
using HubServer;

var app = HubServerApp.Build(args);
app.Run();

namespace HubServer
{
    public static class HubServerApp
    {
        public const string HubPath = "/hub";
        public const string DownloadPath = "/api/download/downloadfile/";

        public static WebApplication Build(string[] args, Action<string>? log = null)
        {
            var builder = WebApplication.CreateBuilder(args);
            var urls = builder.Configuration["urls"];
            if (string.IsNullOrEmpty(urls) || !urls.Split(';').All(u => u.Contains("://127.0.0.1:")))
                builder.WebHost.UseUrls("http://127.0.0.1:5100");

            string dataDir = builder.Configuration["data-dir"] ?? Path.Combine(Path.GetTempPath(), "pritenix-hubserver");
            var store = new HubStore(Path.Combine(AppContext.BaseDirectory, "Data"), dataDir, log ?? Console.WriteLine);
            builder.Services.AddSingleton(store);
            builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
            builder.Services.AddSignalR().AddNewtonsoftJsonProtocol();

            var app = builder.Build();
            app.MapHub<PortalHub>(HubPath);
            // Data files are asked for as "<name>_<md5>", attachments by their own stored name.
            app.MapGet(DownloadPath + "{name}", (string name) =>
            {
                var bytes = store.ReadServedFile(name);
                return bytes == null ? Results.NotFound() : Results.File(bytes, "application/octet-stream");
            });
            return app;
        }
    }
}
