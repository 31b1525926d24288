// Stand-in helper (not a type of the outside UI library): merges the class, style and other captured
// unmatched attributes that the portal-side stand-in components put on their root element.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Syncfusion.Blazor;

internal static class PortalRender
{
    /// <summary>The root element's class: the given parts and a captured "class".</summary>
    internal static string Class(IDictionary<string, object> captured, params string[] parts)
    {
        object extra = null;
        captured?.TryGetValue("class", out extra);
        var cls = string.Join(" ", parts.Append(extra?.ToString()).Where(c => !string.IsNullOrWhiteSpace(c)));
        return cls.Length == 0 ? null : cls;
    }

    /// <summary>The root element's style: the component's own, then a captured "style".</summary>
    internal static string Css(IDictionary<string, object> captured, string own)
    {
        object extra = null;
        captured?.TryGetValue("style", out extra);
        var css = own + extra;
        return css.Length == 0 ? null : css;
    }

    /// <summary>The other captured attributes (onclick, id …), for AddMultipleAttributes.</summary>
    internal static IEnumerable<KeyValuePair<string, object>> Rest(IDictionary<string, object> captured) =>
        captured?.Where(kv => kv.Key != "class" && kv.Key != "style");

    /// <summary>A size given as a bare number ("150") means pixels; none (null or "") gives null.</summary>
    internal static string Size(string size) => string.IsNullOrEmpty(size) ? null :
        double.TryParse(size, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out _) ? size + "px" : size;

    /// <summary>An inline width/height style, or null (no attribute) when neither is given.</summary>
    internal static string Style(string width, string height = null)
    {
        var s = (string.IsNullOrEmpty(width) ? "" : $"width:{Size(width)};") + (string.IsNullOrEmpty(height) ? "" : $"height:{Size(height)};");
        return s.Length == 0 ? null : s;
    }

    /// <summary>A div of this class around the content, on the sequence numbers seq to seq + 2.</summary>
    internal static void Div(RenderTreeBuilder b, int seq, string cls, RenderFragment content)
    {
        b.OpenElement(seq, "div");
        b.AddAttribute(seq + 1, "class", cls);
        b.AddContent(seq + 2, content);
        b.CloseElement();
    }
}
