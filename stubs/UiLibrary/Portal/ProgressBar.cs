// Stand-in for the outside UI library's Syncfusion.Blazor.ProgressBar types that the portal uses:
// SfProgressBar (a plain linear bar filled to Value percent) and ProgressType.
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Syncfusion.Blazor.ProgressBar;

/// <summary>
/// Draws a linear bar whose fill is Value clamped to 0–100 percent wide, so a Value of 150 fills it
/// completely. Unlike the library's, ProgressType has only Linear, and there is no Minimum or
/// Maximum.
/// </summary>
public enum ProgressType { Linear }

public partial class SfProgressBar : ComponentBase
{
    [Parameter] public ProgressType Type { get; set; }
    [Parameter] public double Value { get; set; }
    [Parameter] public string Height { get; set; }
    [Parameter] public bool ShowProgressValue { get; set; }
    [Parameter] public string TrackThickness { get; set; }
    [Parameter] public string ProgressThickness { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        var percent = Math.Clamp(Value, 0, 100);
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "e-progressbar e-linear");
        b.AddAttribute(2, "role", "progressbar");
        b.AddAttribute(3, "aria-valuenow", percent.ToString(CultureInfo.InvariantCulture));
        b.AddAttribute(4, "style", PortalRender.Style(null, Height));
        b.OpenElement(5, "div");
        b.AddAttribute(6, "class", "e-progressbar-track");
        b.AddAttribute(7, "style", PortalRender.Style(null, TrackThickness));
        b.OpenElement(8, "div");
        b.AddAttribute(9, "class", "e-progressbar-value");
        b.AddAttribute(10, "style", FormattableString.Invariant($"width:{percent}%;") + PortalRender.Style(null, ProgressThickness));
        b.CloseElement();
        b.CloseElement();
        if (ShowProgressValue)
        {
            b.OpenElement(11, "span");
            b.AddAttribute(12, "class", "e-progressbar-label");
            b.AddContent(13, FormattableString.Invariant($"{Math.Round(percent)}%"));
            b.CloseElement();
        }
        b.CloseElement();
    }
}
