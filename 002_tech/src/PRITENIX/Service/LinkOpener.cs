using Microsoft.JSInterop;

namespace PRITENIX.Service;

/// <summary>Opens an outside link (a URL that is not one of the app's pages) for the user.</summary>
public interface ILinkOpener
{
    Task OpenAsync(string url);
}

/// <summary>
/// The MAUI app handed the link to the system browser; served to a browser, the link opens in a
/// new tab of the user's own browser.
/// </summary>
public class LinkOpener(IJSRuntime js) : ILinkOpener
{
    public async Task OpenAsync(string url) => await js.InvokeVoidAsync("open", url, "_blank");
}
