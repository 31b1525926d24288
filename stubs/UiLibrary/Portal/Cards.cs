// Stand-in for the outside UI library's Syncfusion.Blazor.Cards types that the portal uses:
// SfCard, CardHeader and CardContent, plain div wrappers.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Syncfusion.Blazor.Cards;

public partial class SfCard : ComponentBase
{
    [Parameter] public string CssClass { get; set; }
    [Parameter] public RenderFragment ChildContent { get; set; }
    [Parameter(CaptureUnmatchedValues = true)] public Dictionary<string, object> HtmlAttributes { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", PortalRender.Class(HtmlAttributes, "e-card", CssClass));
        b.AddMultipleAttributes(3, PortalRender.Rest(HtmlAttributes));
        b.AddContent(4, ChildContent);
        b.CloseElement();
    }
}

public partial class CardHeader : ComponentBase
{
    /// <summary>
    /// Syncfusion's CardHeader also takes Title and SubTitle; here only child content renders.
    /// </summary>
    [Parameter] public RenderFragment ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        PortalRender.Div(b, 0, "e-card-header", ChildContent);
    }
}

public partial class CardContent : ComponentBase
{
    [Parameter] public RenderFragment ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        PortalRender.Div(b, 0, "e-card-content", ChildContent);
    }
}
