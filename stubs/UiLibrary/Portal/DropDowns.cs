// Stand-in for the outside UI library's Syncfusion.Blazor.DropDowns types that the portal uses:
// SfDropDownList<TValue, TItem> with its field settings, events and change args, and FilterType
// (SfMention is in Chat/). A plain <select> over DataSource; the fields name the item properties.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Syncfusion.Blazor.DropDowns;

public enum FilterType { Contains }

public partial class ChangeEventArgs<TValue, TItem>
{
    /// <summary>
    /// These args carry only ItemData; the library's change args also give the new value and the
    /// previous item.
    /// </summary>
    public TItem ItemData { get; set; }
}

public partial class DropDownListFieldSettings : ComponentBase
{
    [CascadingParameter] private IDropDownListParent List { get; set; }
    [Parameter] public string Text { get; set; }
    [Parameter] public string Value { get; set; }

    protected override void OnParametersSet() => List?.SetFields(this);
}

public partial class DropDownListEvents<TValue, TItem> : ComponentBase
{
    [CascadingParameter] private SfDropDownList<TValue, TItem> List { get; set; }
    [Parameter] public EventCallback<ChangeEventArgs<TValue, TItem>> ValueChange { get; set; }

    protected override void OnParametersSet()
    {
        if (List != null) List.Events = this;
    }
}

/// <summary>Lets the non-generic field settings find their list through the list's cascading value.</summary>
internal interface IDropDownListParent
{
    void SetFields(DropDownListFieldSettings fields);
}

public partial class SfDropDownList<TValue, TItem> : ComponentBase, IDropDownListParent
{
    [Parameter] public IEnumerable<TItem> DataSource { get; set; }
    [Parameter] public TValue Value { get; set; }
    [Parameter] public string Placeholder { get; set; }
    [Parameter] public string Width { get; set; }
    /// <summary>
    /// AllowFiltering and FilterType are accepted but ignored: the plain select has no search box,
    /// unlike the library's list, which shows a filter box in its popup when filtering is on.
    /// </summary>
    [Parameter] public bool AllowFiltering { get; set; }
    [Parameter] public FilterType FilterType { get; set; }
    [Parameter] public RenderFragment ChildContent { get; set; }
    [Parameter(CaptureUnmatchedValues = true)] public Dictionary<string, object> HtmlAttributes { get; set; }

    internal DropDownListEvents<TValue, TItem> Events { get; set; }
    private DropDownListFieldSettings _fields;

    // The list draws before its children get their parameters, so the first field settings redraw it.
    void IDropDownListParent.SetFields(DropDownListFieldSettings fields)
    {
        var first = _fields == null;
        _fields = fields;
        if (first) StateHasChanged();
    }

    private string Read(TItem item, string field)
    {
        if (item == null) return null;
        if (string.IsNullOrEmpty(field)) return item.ToString();
        return typeof(TItem).GetProperty(field)?.GetValue(item)?.ToString();
    }

    private async Task OnChange(ChangeEventArgs e)
    {
        var key = e.Value?.ToString();
        var item = (DataSource ?? Enumerable.Empty<TItem>()).FirstOrDefault(i => Read(i, _fields?.Value) == key);
        if (item == null) return;
        var type = Nullable.GetUnderlyingType(typeof(TValue)) ?? typeof(TValue);
        var value = typeof(TItem).GetProperty(_fields?.Value ?? "")?.GetValue(item);
        Value = value is TValue v ? v : (TValue)Convert.ChangeType(value ?? key, type);
        if (Events != null) await Events.ValueChange.InvokeAsync(new ChangeEventArgs<TValue, TItem> { ItemData = item });
    }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenComponent<CascadingValue<SfDropDownList<TValue, TItem>>>(0);
        b.AddComponentParameter(1, "Value", this);
        b.AddComponentParameter(2, "IsFixed", true);
        b.AddComponentParameter(3, "ChildContent", ChildContent);
        b.CloseComponent();
        var selected = Value?.ToString();
        b.OpenElement(4, "select");
        b.AddAttribute(5, "class", PortalRender.Class(HtmlAttributes, "e-control e-dropdownlist e-input"));
        b.AddAttribute(6, "style", PortalRender.Css(HtmlAttributes, PortalRender.Style(Width)));
        b.AddMultipleAttributes(7, PortalRender.Rest(HtmlAttributes));
        b.AddAttribute(8, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnChange));
        b.OpenElement(9, "option");
        b.AddAttribute(10, "value", "");
        b.AddAttribute(11, "disabled", true);
        b.AddAttribute(12, "selected", string.IsNullOrEmpty(selected));
        b.AddContent(13, Placeholder);
        b.CloseElement();
        foreach (var item in DataSource ?? Enumerable.Empty<TItem>())
        {
            var key = Read(item, _fields?.Value);
            b.OpenElement(14, "option");
            b.AddAttribute(15, "value", key);
            b.AddAttribute(16, "selected", key == selected && !string.IsNullOrEmpty(selected));
            b.AddContent(17, Read(item, _fields?.Text));
            b.CloseElement();
        }
        b.CloseElement();
    }
}
