// Stands in for the outside UI library's toolbar (Syncfusion.Blazor.Navigations: SfToolbar, ToolbarItems,
// ToolbarItem, ClickEventArgs, ItemType, OverflowMode). Written from the chat components' calls.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Syncfusion.Blazor.Navigations
{
    public enum ItemType
    {
        Button
    }

    public enum OverflowMode
    {
        Popup
    }

    /// <summary>A row of buttons: <c>div.e-toolbar</c> around its <see cref="ToolbarItems"/>.</summary>
    public partial class SfToolbar : ComponentBase
    {
        [Parameter] public string Width { get; set; } = "auto";
        [Parameter] public string Height { get; set; } = "auto";
        [Parameter] public string CssClass { get; set; } = string.Empty;
        /// <summary>
        /// Accepted but unused: every item stays in one row. The library's SfToolbar, in Popup
        /// mode, moves items that do not fit into an overflow popup.
        /// </summary>
        [Parameter] public OverflowMode OverflowMode { get; set; }
        [Parameter] public RenderFragment ChildContent { get; set; }
        [Parameter(CaptureUnmatchedValues = true)] public Dictionary<string, object> HtmlAttributes { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            var attributes = new Dictionary<string, object>(HtmlAttributes ?? new Dictionary<string, object>());
            attributes["class"] = ("e-toolbar " + CssClass + " " + (attributes.TryGetValue("class", out var c) ? c : "")).Trim();
            attributes["style"] = $"width:{Width};height:{Height}";
            builder.OpenElement(0, "div");
            builder.AddMultipleAttributes(1, attributes);
            builder.AddAttribute(2, "role", "toolbar");
            PortalRender.Div(builder, 3, "e-toolbar-items", ChildContent);
            builder.CloseElement();
        }
    }

    public partial class ToolbarItems : ComponentBase
    {
        [Parameter] public RenderFragment ChildContent { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder) => builder.AddContent(0, ChildContent);
    }

    /// <summary>One button (or its <see cref="Template"/>); a click raises <see cref="OnClick"/> with this item.</summary>
    public partial class ToolbarItem : ComponentBase
    {
        [Parameter] public string Text { get; set; }
        [Parameter] public string PrefixIcon { get; set; }
        [Parameter] public ItemType Type { get; set; }
        [Parameter] public bool Visible { get; set; } = true;
        [Parameter] public bool Disabled { get; set; }
        [Parameter] public string TooltipText { get; set; }
        [Parameter] public string CssClass { get; set; }
        [Parameter] public int TabIndex { get; set; } = -1;
        [Parameter] public RenderFragment Template { get; set; }
        [Parameter] public EventCallback<ClickEventArgs> OnClick { get; set; }
        [Parameter(CaptureUnmatchedValues = true)] public Dictionary<string, object> HtmlAttributes { get; set; }

        private Task Click(MouseEventArgs e) => OnClick.InvokeAsync(new ClickEventArgs { Item = this, OriginalEvent = e });

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (!Visible)
            {
                return;
            }
            builder.OpenElement(0, "div");
            builder.AddMultipleAttributes(1, HtmlAttributes);
            builder.AddAttribute(2, "class", "e-toolbar-item " + (Template != null ? "e-template " : "") + CssClass);
            if (Template != null)
            {
                builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Click));
                builder.AddContent(4, Template);
            }
            else
            {
                builder.OpenElement(5, "button");
                builder.AddAttribute(6, "type", "button");
                builder.AddAttribute(7, "class", "e-tbar-btn");
                builder.AddAttribute(8, "title", TooltipText ?? Text);
                builder.AddAttribute(9, "aria-label", TooltipText ?? Text);
                builder.AddAttribute(10, "disabled", Disabled);
                if (TabIndex >= 0)
                {
                    builder.AddAttribute(11, "tabindex", TabIndex);
                }
                builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Click));
                if (!string.IsNullOrEmpty(PrefixIcon))
                {
                    builder.OpenElement(13, "span");
                    builder.AddAttribute(14, "class", "e-btn-icon " + PrefixIcon);
                    builder.CloseElement();
                }
                if (!string.IsNullOrEmpty(Text))
                {
                    builder.OpenElement(15, "span");
                    builder.AddAttribute(16, "class", "e-tbar-btn-text");
                    builder.AddContent(17, Text);
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            builder.CloseElement();
        }
    }

    public partial class ClickEventArgs
    {
        public ToolbarItem Item { get; set; }
        public MouseEventArgs OriginalEvent { get; set; }
        public bool Cancel { get; set; }
    }
}
