// Stand-in for the outside UI library's Syncfusion.Blazor.Popups types that the portal uses:
// SfDialog with DialogTemplates/DialogButtons/DialogEvents, SfTooltip, Position and the open/close args.
// A dialog is a fixed box (over an overlay when modal) drawn while Visible; a tooltip is a CSS hover popup.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Syncfusion.Blazor.Popups;

public partial class OpenEventArgs { }

public partial class CloseEventArgs { }

public partial class SfDialog : ComponentBase
{
    [Parameter] public bool Visible { get; set; }
    [Parameter] public EventCallback<bool> VisibleChanged { get; set; }
    [Parameter] public string Header { get; set; }
    [Parameter] public string Width { get; set; }
    [Parameter] public string Height { get; set; }
    [Parameter] public string CssClass { get; set; }
    /// <summary>
    /// Target and AllowDragging are taken but do nothing in this stub; the library's dialog is
    /// placed within the Target element and can be dragged by its header.
    /// </summary>
    [Parameter] public string Target { get; set; }
    [Parameter] public bool IsModal { get; set; }
    [Parameter] public bool ShowCloseIcon { get; set; }
    [Parameter] public bool AllowDragging { get; set; }
    [Parameter] public bool CloseOnEscape { get; set; } = true;
    [Parameter] public RenderFragment ChildContent { get; set; }
    [Parameter(CaptureUnmatchedValues = true)] public Dictionary<string, object> HtmlAttributes { get; set; }

    /// <summary>Set by a DialogEvents child; kept after the content is removed so that Closed still fires.</summary>
    internal DialogEvents Events { get; set; }
    private bool _shownVisible;

    public async Task ShowAsync()
    {
        if (Visible) return;
        Visible = true;
        StateHasChanged();
        await VisibleChanged.InvokeAsync(true);
    }

    public async Task HideAsync()
    {
        if (!Visible) return;
        Visible = false;
        StateHasChanged();
        await VisibleChanged.InvokeAsync(false);
    }

    private Task OnKeyDown(KeyboardEventArgs e) => CloseOnEscape && e.Key == "Escape" ? HideAsync() : Task.CompletedTask;

    // Opened is raised once the visible content has rendered (a handler focuses an input inside it).
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (_shownVisible == Visible) return;
        _shownVisible = Visible;
        if (Events == null) return;
        if (Visible) await Events.Opened.InvokeAsync(new OpenEventArgs());
        else await Events.Closed.InvokeAsync(new CloseEventArgs());
    }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        if (!Visible) return;
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", IsModal ? "e-dlg-container e-dlg-modal" : "e-dlg-container");
        if (IsModal)
        {
            b.OpenElement(2, "div");
            b.AddAttribute(3, "class", "e-dlg-overlay");
            b.CloseElement();
        }
        b.OpenElement(4, "div");
        b.AddAttribute(5, "role", "dialog");
        b.AddAttribute(6, "tabindex", "-1");
        b.AddAttribute(7, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKeyDown));
        b.AddAttribute(8, "class", PortalRender.Class(HtmlAttributes, "e-control e-dialog e-popup", CssClass));
        b.AddAttribute(9, "style", PortalRender.Css(HtmlAttributes, PortalRender.Style(Width, Height)));
        b.AddMultipleAttributes(10, PortalRender.Rest(HtmlAttributes));
        if (ShowCloseIcon)
        {
            b.OpenElement(12, "button");
            b.AddAttribute(13, "type", "button");
            b.AddAttribute(14, "class", "e-dlg-closeicon-btn");
            b.AddAttribute(15, "title", "Close");
            b.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HideAsync));
            b.AddContent(17, "\u00D7");
            b.CloseElement();
        }
        if (!string.IsNullOrEmpty(Header))
        {
            b.OpenElement(18, "div");
            b.AddAttribute(19, "class", "e-dlg-header-content");
            b.OpenElement(20, "div");
            b.AddAttribute(21, "class", "e-dlg-header");
            b.AddContent(22, Header);
            b.CloseElement();
            b.CloseElement();
        }
        // The template/button children draw their header, content and footer parts in place.
        b.OpenComponent<CascadingValue<SfDialog>>(23);
        b.AddComponentParameter(24, "Value", this);
        b.AddComponentParameter(25, "IsFixed", true);
        b.AddComponentParameter(26, "ChildContent", ChildContent);
        b.CloseComponent();
        b.CloseElement();
        b.CloseElement();
    }
}

public partial class DialogTemplates : ComponentBase
{
    [Parameter] public RenderFragment Header { get; set; }
    [Parameter] public RenderFragment Content { get; set; }
    [Parameter] public RenderFragment FooterTemplate { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        if (Header != null)
        {
            b.OpenElement(0, "div");
            b.AddAttribute(1, "class", "e-dlg-header-content");
            b.OpenElement(2, "div");
            b.AddAttribute(3, "class", "e-dlg-header");
            b.AddContent(4, Header);
            b.CloseElement();
            b.CloseElement();
        }
        if (Content != null) PortalRender.Div(b, 5, "e-dlg-content", Content);
        if (FooterTemplate != null) PortalRender.Div(b, 8, "e-footer-content", FooterTemplate);
    }
}

public partial class DialogButtons : ComponentBase
{
    [Parameter] public RenderFragment ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        PortalRender.Div(b, 1, "e-footer-content", ChildContent);
    }
}

public partial class DialogButton : ComponentBase
{
    [Parameter] public string Content { get; set; }
    [Parameter] public bool IsPrimary { get; set; }
    [Parameter] public bool Disabled { get; set; }
    [Parameter] public string IconCss { get; set; }
    [Parameter] public EventCallback<MouseEventArgs> OnClick { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenElement(1, "button");
        b.AddAttribute(2, "type", "button");
        b.AddAttribute(3, "class", IsPrimary ? "e-control e-btn e-flat e-primary" : "e-control e-btn e-flat");
        b.AddAttribute(4, "disabled", Disabled);
        b.AddAttribute(5, "onclick", OnClick);
        if (!string.IsNullOrEmpty(IconCss))
        {
            b.OpenElement(6, "span");
            b.AddAttribute(7, "class", "e-btn-icon " + IconCss);
            b.CloseElement();
        }
        b.AddContent(8, Content);
        b.CloseElement();
    }
}

public partial class DialogEvents : ComponentBase
{
    [CascadingParameter] private SfDialog Dialog { get; set; }
    [Parameter] public EventCallback<OpenEventArgs> Opened { get; set; }
    [Parameter] public EventCallback<CloseEventArgs> Closed { get; set; }

    protected override void OnParametersSet()
    {
        if (Dialog != null) Dialog.Events = this;
    }
}

/// <summary>
/// Only three of the library's positions exist here, and the tooltip only tells TopLeft (tip on
/// top) from the rest (tip on the bottom).
/// </summary>
public enum Position { TopLeft, BottomLeft, BottomCenter }

public partial class SfTooltip : ComponentBase
{
    [Parameter] public string ID { get; set; }
    [Parameter] public string Target { get; set; }
    [Parameter] public string Content { get; set; }
    [Parameter] public RenderFragment ContentTemplate { get; set; }
    [Parameter] public RenderFragment ChildContent { get; set; }
    [Parameter] public Position Position { get; set; }
    [Parameter] public double OpenDelay { get; set; }
    [Parameter] public double CloseDelay { get; set; }
    /// <summary>
    /// OpensOn and Target are ignored: the popup opens only on hover over the wrapper, where the
    /// library also opens on click or focus and attaches to the Target elements.
    /// </summary>
    [Parameter] public string OpensOn { get; set; }
    [Parameter] public string CssClass { get; set; }

    // The popup sits beside the wrapped content (the Target) and the stylesheet shows it while the pointer
    // is over the wrapper, after OpenDelay and until CloseDelay.
    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenElement(1, "div");
        b.AddAttribute(2, "id", ID);
        b.AddAttribute(3, "class", "e-tooltip-host");
        b.AddContent(4, ChildContent);
        if (ContentTemplate != null || !string.IsNullOrEmpty(Content))
        {
            b.OpenElement(5, "div");
            b.AddAttribute(6, "role", "tooltip");
            b.AddAttribute(7, "class", $"e-tooltip-wrap e-popup {(Position == Position.TopLeft ? "e-tip-top" : "e-tip-bottom")} {CssClass}");
            b.AddAttribute(8, "style", FormattableString.Invariant($"--e-tip-open:{OpenDelay}ms;--e-tip-close:{CloseDelay}ms"));
            b.OpenElement(9, "div");
            b.AddAttribute(10, "class", "e-tip-content");
            if (ContentTemplate != null) b.AddContent(11, ContentTemplate);
            else b.AddContent(12, Content);
            b.CloseElement();
            b.CloseElement();
        }
        b.CloseElement();
    }
}
