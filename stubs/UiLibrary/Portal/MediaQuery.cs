// Stand-in for the outside UI library's Syncfusion.Blazor.SfMediaQuery and BreakpointChangedEventArgs:
// reports "Small", "Medium" or "Large" from the window width through wwwroot/portal.js and stays at the
// desktop "Large" where no script can run (prerendering, tests).
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace Syncfusion.Blazor;

public partial class BreakpointChangedEventArgs
{
    public string ActiveBreakpoint { get; set; }
}

public partial class SfMediaQuery : ComponentBase, IAsyncDisposable
{
    [Inject] private IJSRuntime JS { get; set; }
    [Parameter] public string ActiveBreakpoint { get; set; } = "Large";
    [Parameter] public EventCallback<string> ActiveBreakpointChanged { get; set; }
    [Parameter] public EventCallback<BreakpointChangedEventArgs> OnBreakpointChanged { get; set; }

    private DotNetObjectReference<SfMediaQuery> _self;
    private int _listener;

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!firstRender) return;
        _self = DotNetObjectReference.Create(this);
        try
        {
            _listener = await JS.InvokeAsync<int>("sfPortal.mediaQuery.listen", _self);
            await ReportAsync(await JS.InvokeAsync<string>("sfPortal.mediaQuery.current"));
        }
        catch (Exception) { } // no script here: the desktop breakpoint stays
    }

    /// <summary>Called by the script when the window crosses a breakpoint.</summary>
    [JSInvokable]
    public Task BreakpointChangedAsync(string breakpoint) => InvokeAsync(() => ReportAsync(breakpoint));

    private async Task ReportAsync(string breakpoint)
    {
        if (string.IsNullOrEmpty(breakpoint) || breakpoint == ActiveBreakpoint) return;
        ActiveBreakpoint = breakpoint;
        await ActiveBreakpointChanged.InvokeAsync(breakpoint);
        await OnBreakpointChanged.InvokeAsync(new BreakpointChangedEventArgs { ActiveBreakpoint = breakpoint });
    }

    public async ValueTask DisposeAsync()
    {
        try
        {
            if (_listener != 0) await JS.InvokeVoidAsync("sfPortal.mediaQuery.stop", _listener);
        }
        catch (Exception) { } // the circuit or the script is already gone
        _self?.Dispose();
    }
}
