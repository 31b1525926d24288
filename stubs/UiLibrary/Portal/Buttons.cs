// Stand-in for the outside UI library's Syncfusion.Blazor.Buttons types that the portal uses:
// SfButton, SfIcon and their enums (SfFab is in Chat/). Plain HTML buttons and icon spans.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Syncfusion.Blazor.Buttons;

public partial class SfButton : ComponentBase
{
    [Parameter] public string ID { get; set; }
    [Parameter] public string Content { get; set; }
    [Parameter] public RenderFragment ChildContent { get; set; }
    [Parameter] public string CssClass { get; set; }
    [Parameter] public string IconCss { get; set; }
    [Parameter] public string Title { get; set; }
    [Parameter] public string TooltipText { get; set; }
    [Parameter] public bool IsPrimary { get; set; }
    [Parameter] public bool Disabled { get; set; }
    [Parameter] public EventCallback<MouseEventArgs> OnClick { get; set; }
    [Parameter(CaptureUnmatchedValues = true)] public Dictionary<string, object> HtmlAttributes { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenElement(0, "button");
        b.AddAttribute(1, "type", "button");
        b.AddAttribute(2, "id", ID);
        b.AddAttribute(3, "title", Title ?? TooltipText);
        b.AddAttribute(4, "disabled", Disabled);
        if (OnClick.HasDelegate) b.AddAttribute(5, "onclick", OnClick);
        // Captured attributes come last, so a lower-case onclick given by the caller is the one that fires.
        b.AddAttribute(6, "class", PortalRender.Class(HtmlAttributes, "e-control e-btn e-lib", CssClass, IsPrimary ? "e-primary" : null,
            string.IsNullOrEmpty(IconCss) || Content != null || ChildContent != null ? null : "e-icon-btn"));
        b.AddMultipleAttributes(8, PortalRender.Rest(HtmlAttributes));
        if (!string.IsNullOrEmpty(IconCss))
        {
            b.OpenElement(9, "span");
            b.AddAttribute(10, "class", "e-btn-icon " + IconCss);
            b.CloseElement();
        }
        b.AddContent(11, Content);
        b.AddContent(12, ChildContent);
        b.CloseElement();
    }
}

public enum IconName { Warning, Check, Clock }

public enum IconSize { Large }

public partial class SfIcon : ComponentBase
{
    [Parameter] public IconName Name { get; set; }
    [Parameter] public IconSize Size { get; set; }
    [Parameter] public string Title { get; set; }
    [Parameter] public string Class { get; set; }
    [Parameter(CaptureUnmatchedValues = true)] public Dictionary<string, object> HtmlAttributes { get; set; }

    // No icon font ships with the stand-in, so each named icon is drawn as a text glyph.
    private static string Glyph(IconName name) => name switch
    {
        IconName.Warning => "\u26A0",
        IconName.Check => "\u2714",
        _ => "\u23F2",
    };

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenElement(1, "span");
        b.AddAttribute(2, "title", Title);
        b.AddAttribute(3, "aria-label", Title);
        b.AddAttribute(4, "class", PortalRender.Class(HtmlAttributes, "e-icons", "e-" + Name.ToString().ToLowerInvariant(), "e-" + Size.ToString().ToLowerInvariant(), Class));
        b.AddMultipleAttributes(6, PortalRender.Rest(HtmlAttributes));
        b.AddContent(7, Glyph(Name));
        b.CloseElement();
    }
}
