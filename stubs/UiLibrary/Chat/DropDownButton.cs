// Stands in for the outside UI library's drop-down button (Syncfusion.Blazor.SplitButtons: SfDropDownButton,
// DropDownButtonEvents, DropDownMenuItems, DropDownMenuItem, MenuEventArgs). Written from the chat's calls.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Syncfusion.Blazor.SplitButtons
{
    /// <summary>An icon button that opens the list of its menu items; choosing one raises ItemSelected.</summary>
    public partial class SfDropDownButton : ComponentBase
    {
        [Parameter] public string CssClass { get; set; } = string.Empty;
        [Parameter] public string IconCss { get; set; } = string.Empty;
        [Parameter] public RenderFragment ChildContent { get; set; }
        [Parameter(CaptureUnmatchedValues = true)] public Dictionary<string, object> HtmlAttributes { get; set; }

        internal List<DropDownMenuItem> Items { get; } = new List<DropDownMenuItem>();
        internal DropDownButtonEvents Events { get; set; }
        private bool isOpen;

        private async Task Select(DropDownMenuItem item)
        {
            isOpen = false;
            if (Events != null)
            {
                await Events.ItemSelected.InvokeAsync(new MenuEventArgs { Item = item });
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<CascadingValue<SfDropDownButton>>(0);
            builder.AddAttribute(1, "Value", this);
            builder.AddAttribute(2, "IsFixed", true);
            builder.AddAttribute(3, "ChildContent", ChildContent);
            builder.CloseComponent();
            builder.OpenElement(4, "button");
            builder.AddMultipleAttributes(5, HtmlAttributes);
            builder.AddAttribute(6, "type", "button");
            builder.AddAttribute(7, "class", "e-dropdown-btn e-btn " + CssClass + (isOpen ? " e-active" : ""));
            // Only this button toggles the list, and choosing an item closes it. In the library's
            // SfDropDownButton a click elsewhere on the page also closes the popup; this stub
            // leaves the list open then.
            builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => isOpen = !isOpen));
            builder.OpenElement(9, "span");
            builder.AddAttribute(10, "class", "e-btn-icon " + IconCss);
            builder.CloseElement();
            builder.CloseElement();
            if (isOpen)
            {
                builder.OpenElement(11, "ul");
                builder.AddAttribute(12, "class", "e-dropdown-popup e-popup-open");
                builder.AddAttribute(13, "role", "menu");
                foreach (var item in Items)
                {
                    builder.OpenElement(14, "li");
                    builder.AddAttribute(15, "class", "e-item");
                    builder.AddAttribute(16, "role", "menuitem");
                    builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Select(item)));
                    builder.OpenElement(18, "span");
                    builder.AddAttribute(19, "class", "e-menu-icon " + item.IconCss);
                    builder.CloseElement();
                    builder.AddContent(20, item.Text);
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
        }
    }

    public partial class DropDownButtonEvents : ComponentBase
    {
        [CascadingParameter] internal SfDropDownButton Parent { get; set; }
        [Parameter] public EventCallback<MenuEventArgs> ItemSelected { get; set; }

        protected override void OnInitialized()
        {
            if (Parent != null)
            {
                Parent.Events = this;
            }
        }
    }

    public partial class DropDownMenuItems : ComponentBase
    {
        [Parameter] public RenderFragment ChildContent { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder) => builder.AddContent(0, ChildContent);
    }

    public partial class DropDownMenuItem : ComponentBase, IDisposable
    {
        [CascadingParameter] internal SfDropDownButton Parent { get; set; }
        [Parameter] public string Text { get; set; }
        [Parameter] public string IconCss { get; set; }

        protected override void OnInitialized() => Parent?.Items.Add(this);

        public void Dispose() => Parent?.Items.Remove(this);
    }

    public partial class MenuEventArgs
    {
        public DropDownMenuItem Item { get; set; }
    }
}
