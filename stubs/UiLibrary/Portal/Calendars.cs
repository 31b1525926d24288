// Stand-in for the outside UI library's Syncfusion.Blazor.Calendars type that the portal uses:
// SfDatePicker<TValue>, a plain date input, two-way bindable.
using System.Globalization;
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Syncfusion.Blazor.Calendars;

public partial class SfDatePicker<TValue> : ComponentBase
{
    [Parameter] public TValue Value { get; set; }
    [Parameter] public EventCallback<TValue> ValueChanged { get; set; }
    [Parameter] public Expression<Func<TValue>> ValueExpression { get; set; }
    [Parameter] public string Width { get; set; }
    [Parameter] public string CssClass { get; set; }
    [Parameter(CaptureUnmatchedValues = true)] public Dictionary<string, object> HtmlAttributes { get; set; }

    private async Task OnChange(ChangeEventArgs e)
    {
        var text = e.Value?.ToString();
        object date = DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d : null;
        // An emptied field keeps a DateTime value and clears a DateTime? one.
        if (date == null && default(TValue) != null) return;
        Value = (TValue)date;
        await ValueChanged.InvokeAsync(Value);
    }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenElement(0, "span");
        b.AddAttribute(1, "class", PortalRender.Class(HtmlAttributes, "e-input-group e-control-wrapper e-date-wrapper", CssClass));
        b.AddAttribute(2, "style", PortalRender.Css(HtmlAttributes, PortalRender.Style(Width)));
        b.AddMultipleAttributes(3, PortalRender.Rest(HtmlAttributes));
        b.OpenElement(4, "input");
        // The browser's own date input replaces the library's text field and popup calendar, so
        // the shown date format follows the browser, not the library's culture or Format settings.
        b.AddAttribute(5, "type", "date");
        b.AddAttribute(6, "class", "e-control e-datepicker e-lib e-input");
        b.AddAttribute(7, "value", Value is DateTime d && d != default ? d.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) : null);
        b.AddAttribute(8, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnChange));
        b.CloseElement();
        b.CloseElement();
    }
}
