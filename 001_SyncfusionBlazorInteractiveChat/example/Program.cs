/*
 * Hosts the App component as an interactive server-rendered Blazor app, with antiforgery checks,
 * static assets and a localizer registered as a scoped service.
 */
using Example;
using Syncfusion.Blazor;

var builder = WebApplication.CreateBuilder(args);
builder.WebHost.UseStaticWebAssets(); // the library's chat.js/chat.css when run from the build output
builder.Services.AddRazorComponents().AddInteractiveServerComponents();
builder.Services.AddScoped<ISyncfusionStringLocalizer, NullSyncfusionStringLocalizer>();

var app = builder.Build();
app.UseAntiforgery();
app.MapStaticAssets();
app.MapRazorComponents<App>().AddInteractiveServerRenderMode();
app.Run();
