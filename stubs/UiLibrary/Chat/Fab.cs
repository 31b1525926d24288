// Stands in for the outside UI library's floating action button (Syncfusion.Blazor.Buttons: SfFab, FabPosition).
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Syncfusion.Blazor.Buttons
{
    public enum FabPosition
    {
        BottomRight
    }

    /// <summary>A round icon button placed in a corner of its container; CssClass may hide it.</summary>
    public partial class SfFab : ComponentBase
    {
        [Parameter] public string IconCss { get; set; }
        /// <summary>
        /// Target and Position are accepted but unused, and the classes always place the button
        /// bottom right. The library places it by Position within the Target container.
        /// </summary>
        [Parameter] public string Target { get; set; }
        [Parameter] public bool IsPrimary { get; set; } = true;
        [Parameter] public string CssClass { get; set; }
        [Parameter] public FabPosition Position { get; set; }
        [Parameter] public EventCallback<MouseEventArgs> OnClick { get; set; }
        [Parameter(CaptureUnmatchedValues = true)] public Dictionary<string, object> HtmlAttributes { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "button");
            builder.AddMultipleAttributes(1, HtmlAttributes);
            builder.AddAttribute(2, "type", "button");
            builder.AddAttribute(3, "class", "e-fab e-btn e-fab-bottom e-fab-right " + (IsPrimary ? "e-primary " : "") + CssClass);
            builder.AddAttribute(4, "onclick", OnClick);
            builder.OpenElement(5, "span");
            builder.AddAttribute(6, "class", "e-btn-icon " + IconCss);
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
