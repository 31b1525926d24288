/*
 * Renders a wrapper div holding two always-visible Syncfusion spinners of different size and type;
 * with no state or parameters, each render produces the same tree.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Syncfusion.Blazor.Spinner;

namespace tech.pritenix.portal.Components.Layout;

public class COMPONENT_Spinner : ComponentBase {
    protected override void BuildRenderTree(RenderTreeBuilder builder) {
        builder.OpenElement(0, "div");
        // Relative positioning makes this div the containing block for any absolutely positioned
        // content inside it.
        builder.AddAttribute(1, "style", "position: relative;");

        builder.OpenComponent<SfSpinner>(2);
        builder.AddComponentParameter(3, "Visible", true);
        // Size is passed as a string: 12 here and 22 for the second spinner.
        builder.AddComponentParameter(4, "Size", "12");
        builder.AddComponentParameter(5, "Type", SpinnerType.Bootstrap);
        builder.CloseComponent();
        builder.AddMarkupContent(6, "\r\n    ");

        builder.OpenComponent<SfSpinner>(7);
        builder.AddComponentParameter(8, "Visible", true);
        builder.AddComponentParameter(9, "Size", "22");
        builder.AddComponentParameter(10, "Type", SpinnerType.Bootstrap4);
        builder.CloseComponent();

        builder.CloseElement();
    }
}
