// Stand-in for the outside UI library's Syncfusion.Blazor.Inputs types that the portal uses: SfTextBox,
// SfTextArea, SfNumericTextBox<TValue>, their input args and FloatLabelType (the uploader types are in
// Chat/). Each renders a plain input element, raises its events and is two-way bindable where bound.
using System.Globalization;
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Syncfusion.Blazor.Inputs;

public enum FloatLabelType { Never, Auto }

public partial class InputEventArgs
{
    public string Value { get; set; }
}

public partial class TextAreaInputEventArgs
{
    public string Value { get; set; }
}

public partial class SfTextBox : ComponentBase
{
    [Parameter] public string ID { get; set; }
    [Parameter] public string Value { get; set; }
    [Parameter] public EventCallback<string> ValueChanged { get; set; }
    [Parameter] public Expression<Func<string>> ValueExpression { get; set; }
    [Parameter] public string Placeholder { get; set; }
    [Parameter] public string CssClass { get; set; }
    [Parameter] public string Width { get; set; }
    [Parameter] public bool ShowClearButton { get; set; }
    [Parameter] public bool Multiline { get; set; }
    /// <summary>
    /// FloatLabelType is ignored, so the placeholder always stays a plain placeholder; the library
    /// floats it above the field as a label when this is Auto.
    /// </summary>
    [Parameter] public FloatLabelType FloatLabelType { get; set; }
    /// <summary>The callers pass the limit as a string ("4").</summary>
    [Parameter] public string MaxLength { get; set; }
    /// <summary>Raised on every keystroke with the current text.</summary>
    [Parameter] public EventCallback<InputEventArgs> Input { get; set; }
    [Parameter(CaptureUnmatchedValues = true)] public Dictionary<string, object> HtmlAttributes { get; set; }

    private ElementReference _element;

    public async Task FocusAsync() => await _element.FocusAsync();

    private async Task SetAsync(string value)
    {
        Value = value;
        await ValueChanged.InvokeAsync(value);
        await Input.InvokeAsync(new InputEventArgs { Value = value });
    }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenElement(0, "span");
        b.AddAttribute(2, "class", PortalRender.Class(HtmlAttributes, "e-input-group e-control-wrapper", Multiline ? "e-multi-line-input" : null, CssClass));
        b.AddAttribute(3, "style", PortalRender.Css(HtmlAttributes, PortalRender.Style(Width)));
        b.AddMultipleAttributes(4, PortalRender.Rest(HtmlAttributes));
        b.OpenElement(5, Multiline ? "textarea" : "input");
        b.AddAttribute(6, "id", ID);
        b.AddAttribute(7, "class", "e-control e-textbox e-lib e-input");
        b.AddAttribute(8, "placeholder", Placeholder);
        b.AddAttribute(9, "maxlength", MaxLength);
        b.AddAttribute(10, "value", Value);
        b.AddAttribute(11, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => SetAsync(e.Value?.ToString())));
        b.AddElementReferenceCapture(12, r => _element = r);
        b.CloseElement();
        if (ShowClearButton && !string.IsNullOrEmpty(Value))
        {
            b.OpenElement(13, "span");
            b.AddAttribute(14, "class", "e-clear-icon");
            b.AddAttribute(15, "title", "Clear");
            b.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetAsync("")));
            b.AddContent(17, "\u00D7");
            b.CloseElement();
        }
        b.CloseElement();
    }
}

public partial class SfTextArea : ComponentBase
{
    [Parameter] public string Value { get; set; }
    [Parameter] public string Placeholder { get; set; }
    [Parameter] public int MaxLength { get; set; }
    [Parameter] public int RowCount { get; set; }
    [Parameter] public string Width { get; set; }
    /// <summary>Raised on every keystroke with the current text.</summary>
    [Parameter] public EventCallback<TextAreaInputEventArgs> Input { get; set; }

    private Task OnInput(ChangeEventArgs e)
    {
        Value = e.Value?.ToString();
        return Input.InvokeAsync(new TextAreaInputEventArgs { Value = Value });
    }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenElement(1, "span");
        b.AddAttribute(2, "class", "e-input-group e-control-wrapper e-multi-line-input");
        b.AddAttribute(3, "style", PortalRender.Style(Width));
        b.OpenElement(4, "textarea");
        b.AddAttribute(5, "class", "e-control e-textarea e-lib e-input");
        b.AddAttribute(6, "placeholder", Placeholder);
        if (MaxLength > 0) b.AddAttribute(7, "maxlength", MaxLength);
        if (RowCount > 0) b.AddAttribute(8, "rows", RowCount);
        b.AddAttribute(9, "value", Value);
        b.AddAttribute(10, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnInput));
        b.CloseElement();
        b.CloseElement();
    }
}

public partial class SfNumericTextBox<TValue> : ComponentBase
{
    private bool _hasMin;

    [Parameter] public TValue Value { get; set; }
    [Parameter] public EventCallback<TValue> ValueChanged { get; set; }
    [Parameter] public Expression<Func<TValue>> ValueExpression { get; set; }
    /// <summary>A lower value typed in is raised to Min.</summary>
    [Parameter] public TValue Min { get; set; }
    [Parameter] public int? Decimals { get; set; }
    /// <summary>
    /// Format and ValidateDecimalOnType are ignored: the field always shows the plain invariant
    /// number, where the library shows the value in the Format pattern (such as n2) while the field
    /// is not focused.
    /// </summary>
    [Parameter] public string Format { get; set; }
    [Parameter] public bool ShowSpinButton { get; set; } = true;
    [Parameter] public bool ValidateDecimalOnType { get; set; }
    [Parameter] public FloatLabelType FloatLabelType { get; set; }
    [Parameter] public string Placeholder { get; set; }
    [Parameter] public string CssClass { get; set; }
    [Parameter] public string Width { get; set; }
    [Parameter(CaptureUnmatchedValues = true)] public Dictionary<string, object> HtmlAttributes { get; set; }

    public override Task SetParametersAsync(ParameterView parameters)
    {
        _hasMin |= parameters.TryGetValue<TValue>(nameof(Min), out _);
        return base.SetParametersAsync(parameters);
    }

    private async Task OnChange(ChangeEventArgs e)
    {
        var text = e.Value?.ToString();
        var type = Nullable.GetUnderlyingType(typeof(TValue)) ?? typeof(TValue);
        TValue value;
        if (string.IsNullOrWhiteSpace(text)) value = default;
        else if (decimal.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var number))
            value = (TValue)Convert.ChangeType(Decimals is int d ? Math.Round(number, d) : number, type, CultureInfo.InvariantCulture);
        else return;
        if (_hasMin && value != null && Comparer<TValue>.Default.Compare(value, Min) < 0) value = Min;
        Value = value;
        await ValueChanged.InvokeAsync(value);
    }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenElement(1, "span");
        b.AddAttribute(2, "class", PortalRender.Class(HtmlAttributes, "e-input-group e-control-wrapper e-numeric", ShowSpinButton ? null : "e-hide-spin", CssClass));
        b.AddAttribute(3, "style", PortalRender.Css(HtmlAttributes, PortalRender.Style(Width)));
        b.AddMultipleAttributes(4, PortalRender.Rest(HtmlAttributes));
        b.OpenElement(5, "input");
        b.AddAttribute(6, "type", "number");
        b.AddAttribute(7, "class", "e-control e-numerictextbox e-lib e-input");
        b.AddAttribute(8, "placeholder", Placeholder);
        if (_hasMin) b.AddAttribute(9, "min", Convert.ToString(Min, CultureInfo.InvariantCulture));
        b.AddAttribute(10, "step", Decimals == 0 ? "1" : "any");
        b.AddAttribute(11, "value", Convert.ToString(Value, CultureInfo.InvariantCulture));
        b.AddAttribute(12, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnChange));
        b.CloseElement();
        b.CloseElement();
    }
}
