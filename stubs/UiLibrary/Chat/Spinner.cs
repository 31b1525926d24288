// Stands in for the outside UI library's spinner (Syncfusion.Blazor.Spinner.SfSpinner): a busy indicator shown
// while Visible. Other parts of the program add their parameters to this partial class; they may give the root
// element more classes through AddRootClass.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Syncfusion.Blazor.Spinner
{
    public partial class SfSpinner : ComponentBase
    {
        [Parameter] public bool Visible { get; set; } = true;
        [Parameter] public EventCallback<bool> VisibleChanged { get; set; }

        partial void AddRootClass(ref string css);

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (!Visible)
            {
                return;
            }
            var css = "e-spinner-pane e-spin-show";
            AddRootClass(ref css);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", css);
            builder.AddAttribute(2, "role", "progressbar");
            builder.AddMarkupContent(3, "<div class=\"e-spinner-inner\"><span class=\"e-spin\"></span></div>");
            builder.CloseElement();
        }
    }
}
