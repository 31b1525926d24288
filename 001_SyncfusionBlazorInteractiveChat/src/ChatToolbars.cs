using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Syncfusion.Blazor.Navigations;

namespace Syncfusion.Blazor.InteractiveChat
{
    /// <summary>
    /// The settings shared by the toolbar items of the chat and AI assist components. Declared inside its parent
    /// component it registers itself there; created with <c>new</c> it is plain data.
    /// </summary>
    public abstract class ToolbarItemModel : ComponentBase
    {
        /// <summary>Gets or sets the text of the item.</summary>
        [Parameter] public string Text { get; set; } = string.Empty;

        /// <summary>Gets or sets the icon classes of the item.</summary>
        [Parameter] public string IconCss { get; set; } = string.Empty;

        /// <summary>Gets or sets the kind of the item.</summary>
        [Parameter] public ItemType Type { get; set; } = ItemType.Button;

        /// <summary>Gets or sets whether the item is shown.</summary>
        [Parameter] public bool Visible { get; set; } = true;

        /// <summary>Gets or sets whether the item is disabled.</summary>
        [Parameter] public bool Disabled { get; set; }

        /// <summary>Gets or sets the tooltip of the item.</summary>
        [Parameter] public string Tooltip { get; set; } = string.Empty;

        /// <summary>Gets or sets the CSS classes of the item.</summary>
        [Parameter] public string CssClass { get; set; } = string.Empty;

        /// <summary>Gets or sets the tab index of the item; -1 keeps the default order.</summary>
        [Parameter] public int TabIndex { get; set; } = -1;

        /// <summary>Gets or sets the content rendered in place of the button.</summary>
        [Parameter] public RenderFragment? Template { get; set; }
    }

    /// <summary>An item of the chat header toolbar, declared inside <see cref="HeaderToolbar"/>.</summary>
    public class HeaderToolbarItem : ToolbarItemModel
    {
        [CascadingParameter] private SfChatUI? Parent { get; set; }

        /// <inheritdoc/>
        protected override Task OnInitializedAsync() => Parent?.UpdateChatToolbarItem(this) ?? Task.CompletedTask;
    }

    /// <summary>An item of the toolbar shown on each message, declared inside <see cref="MessageToolbar"/>.</summary>
    public class MessageToolbarItem : ToolbarItemModel
    {
        [CascadingParameter] private SfChatUI? Parent { get; set; }

        /// <inheritdoc/>
        protected override Task OnInitializedAsync() => Parent?.UpdateMessageToolbarItem(this) ?? Task.CompletedTask;
    }

    /// <summary>Shows a toolbar in the chat header, with the <see cref="HeaderToolbarItem"/>s it contains.</summary>
    public class HeaderToolbar : ComponentBase
    {
        [CascadingParameter] private SfChatUI? Parent { get; set; }

        /// <summary>Gets or sets the width of the toolbar.</summary>
        [Parameter] public string Width { get; set; } = string.Empty;

        /// <summary>Raised when an item of the toolbar is clicked.</summary>
        [Parameter] public EventCallback<ChatToolbarItemClickedEventArgs> ItemClicked { get; set; }

        /// <summary>Gets or sets the items of the toolbar.</summary>
        [Parameter] public RenderFragment? ChildContent { get; set; }

        /// <inheritdoc/>
        protected override Task OnInitializedAsync() => Parent?.UpdateChatHeaderToolbar(this) ?? Task.CompletedTask;

        /// <inheritdoc/>
        protected override void BuildRenderTree(RenderTreeBuilder builder) => builder.AddContent(0, ChildContent);
    }

    /// <summary>Sets the toolbar shown on each message to the <see cref="MessageToolbarItem"/>s it contains.</summary>
    public class MessageToolbar : ComponentBase
    {
        [CascadingParameter] private SfChatUI? Parent { get; set; }

        /// <summary>Gets or sets the width of the toolbar.</summary>
        [Parameter] public string Width { get; set; } = string.Empty;

        /// <summary>Raised when an item is clicked; set Cancel to skip the item's built-in action.</summary>
        [Parameter] public EventCallback<MessageToolbarItemClickedEventArgs> ItemClicked { get; set; }

        /// <summary>Gets or sets the items of the toolbar.</summary>
        [Parameter] public RenderFragment? ChildContent { get; set; }

        /// <inheritdoc/>
        protected override Task OnInitializedAsync() => Parent?.UpdateMessageToolbar(this) ?? Task.CompletedTask;

        /// <inheritdoc/>
        protected override void BuildRenderTree(RenderTreeBuilder builder) => builder.AddContent(0, ChildContent);
    }
}
