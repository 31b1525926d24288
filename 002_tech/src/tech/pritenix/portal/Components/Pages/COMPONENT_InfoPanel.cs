using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Syncfusion.Blazor.Notifications;

namespace tech.pritenix.portal.Components.Pages
{
    /// <summary>
    /// The page's info panel: its two header lines (from the page state) while the panel is shown.
    /// Lines per row and font sizes scale the text between the given bounds on each device size.
    /// </summary>
    public class COMPONENT_InfoPanel : ComponentBase
    {
        [Parameter] public string? InfoRow1 { get; set; }
        [Parameter] public string? InfoRow2 { get; set; }
        [Parameter] public MessageSeverity Severity { get; set; } = MessageSeverity.Info;
        [Parameter] public MessageVariant Variant { get; set; } = MessageVariant.Filled;
        [Parameter] public int DesktopLinesPerRow { get; set; } = 1;
        [Parameter] public int TabletLinesPerRow { get; set; } = 2;
        [Parameter] public int MobileLinesPerRow { get; set; } = 3;
        [Parameter] public double MaxFontSizeRem { get; set; } = 1;
        [Parameter] public double MinFontSizeRem { get; set; } = 0.8;
        [Parameter] public bool IsVisible { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (!IsVisible || (string.IsNullOrEmpty(InfoRow1) && string.IsNullOrEmpty(InfoRow2)))
                return;
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", $"info-panel e-{Severity.ToString().ToLowerInvariant()} e-{Variant.ToString().ToLowerInvariant()}");
            builder.AddAttribute(2, "style", $"font-size: clamp({MinFontSizeRem.ToString(System.Globalization.CultureInfo.InvariantCulture)}rem, 2vw, {MaxFontSizeRem.ToString(System.Globalization.CultureInfo.InvariantCulture)}rem)");
            foreach (var (seq, line) in new[] { (3, InfoRow1), (6, InfoRow2) })
            {
                if (string.IsNullOrEmpty(line)) continue;
                builder.OpenElement(seq, "div");
                builder.AddAttribute(seq + 1, "class", "info-line");
                builder.AddContent(seq + 2, line);
                builder.CloseElement();
            }
            builder.CloseElement();
        }
    }

    /// <summary>What a grid shows when it has no rows.</summary>
    public class COMPONENT_EmptyGrid : ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
            => builder.AddMarkupContent(0, "<div class=\"empty-grid\">Žádné záznamy</div>");
    }
}
