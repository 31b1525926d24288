// Stand-in for the outside UI library's Syncfusion.Blazor.Notifications types that the portal uses:
// SfToast (toasts shown by ShowAsync in a fixed corner, removed after Timeout), ToastPosition, ToastModel,
// and the MessageSeverity/MessageVariant values the portal passes to its own info panel.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Syncfusion.Blazor.Notifications;

/// <summary>
/// Keeps the shown toasts in a list that ShowAsync fills and that a timer or the close button
/// empties, drawn in the corner a ToastPosition child sets. The two message enums hold one value
/// each, where the library's offer several severities and variants.
/// </summary>
public enum MessageSeverity { Info }

public enum MessageVariant { Filled }

public partial class ToastModel
{
    public string Title { get; set; }
    public string Content { get; set; }
}

public partial class ToastPosition : ComponentBase
{
    [CascadingParameter] private SfToast Toast { get; set; }
    [Parameter] public string X { get; set; }
    [Parameter] public string Y { get; set; }

    protected override void OnParametersSet()
    {
        if (Toast == null) return;
        Toast.PositionX = X;
        Toast.PositionY = Y;
    }
}

public partial class SfToast : ComponentBase, IDisposable
{
    [Parameter] public int Timeout { get; set; } = 5000;
    [Parameter] public bool ShowCloseButton { get; set; }
    [Parameter] public RenderFragment ChildContent { get; set; }

    internal string PositionX { get; set; } = "Left";
    internal string PositionY { get; set; } = "Top";
    private readonly List<ToastModel> _toasts = new();
    private bool _disposed;

    /// <summary>Shows the toast until Timeout milliseconds have passed (0 keeps it until closed).</summary>
    public async Task ShowAsync(ToastModel model)
    {
        if (model == null) return;
        await InvokeAsync(() => { _toasts.Add(model); StateHasChanged(); });
        if (Timeout > 0) _ = RemoveLaterAsync(model);
    }

    private async Task RemoveLaterAsync(ToastModel model)
    {
        await Task.Delay(Timeout);
        if (!_disposed) await InvokeAsync(() => Close(model));
    }

    private void Close(ToastModel model)
    {
        if (_toasts.Remove(model)) StateHasChanged();
    }

    public void Dispose() => _disposed = true;

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenComponent<CascadingValue<SfToast>>(0);
        b.AddComponentParameter(1, "Value", this);
        b.AddComponentParameter(2, "IsFixed", true);
        b.AddComponentParameter(3, "ChildContent", ChildContent);
        b.CloseComponent();
        b.OpenElement(4, "div");
        b.AddAttribute(5, "class", $"e-toast-container e-toast-{PositionY?.ToLowerInvariant()} e-toast-{PositionX?.ToLowerInvariant()}");
        foreach (var toast in _toasts)
        {
            b.OpenElement(6, "div");
            b.AddAttribute(7, "class", "e-toast");
            b.AddAttribute(8, "role", "alert");
            if (ShowCloseButton)
            {
                b.OpenElement(9, "button");
                b.AddAttribute(10, "type", "button");
                b.AddAttribute(11, "class", "e-toast-close-icon");
                b.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Close(toast)));
                b.AddContent(13, "\u00D7");
                b.CloseElement();
            }
            b.OpenElement(14, "div");
            b.AddAttribute(15, "class", "e-toast-title");
            b.AddContent(16, toast.Title);
            b.CloseElement();
            b.OpenElement(17, "div");
            b.AddAttribute(18, "class", "e-toast-content");
            b.AddContent(19, toast.Content);
            b.CloseElement();
            b.CloseElement();
        }
        b.CloseElement();
    }
}
