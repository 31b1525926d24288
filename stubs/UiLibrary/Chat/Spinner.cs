// Stands in for the outside UI library's spinner (Syncfusion.Blazor.Spinner: SfSpinner, SpinnerType): a busy
// indicator shown while Visible. The chat components and the portal both use it.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Syncfusion.Blazor.Spinner
{
    public enum SpinnerType { Bootstrap, Bootstrap4 }

    public partial class SfSpinner : ComponentBase
    {
        [Parameter] public bool Visible { get; set; } = true;
        [Parameter] public EventCallback<bool> VisibleChanged { get; set; }
        /// <summary>Diameter in pixels, given as a string ("12", "22"); accepted, the stylesheet sizes the spinner.</summary>
        [Parameter] public string Size { get; set; }
        [Parameter] public SpinnerType Type { get; set; }
        [Parameter] public string CssClass { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (!Visible)
            {
                return;
            }
            var css = "e-spinner-pane e-spin-show";
            if (!string.IsNullOrWhiteSpace(CssClass)) css += " " + CssClass;
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", css);
            builder.AddAttribute(2, "role", "progressbar");
            builder.AddMarkupContent(3, "<div class=\"e-spinner-inner\"><span class=\"e-spin\"></span></div>");
            builder.CloseElement();
        }
    }
}
