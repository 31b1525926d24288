using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Syncfusion.Blazor.InteractiveChat
{
    /// <summary>A prompt of the AI assist conversation and its response.</summary>
    public class AssistViewPrompt
    {
        /// <summary>Gets or sets the prompt text.</summary>
        public string Prompt { get; set; } = string.Empty;

        /// <summary>Gets or sets the response to the prompt.</summary>
        public string Response { get; set; } = string.Empty;

        /// <summary>Gets or sets the files attached to the prompt.</summary>
        public List<Syncfusion.Blazor.Inputs.FileInfo>? AttachedFiles { get; set; }

        /// <summary>Gets or sets whether the user liked (true) or disliked (false) the response.</summary>
        public bool? IsResponseHelpful { get; set; }
    }

    /// <summary>The settings of the prompt attachments.</summary>
    public class AssistViewAttachmentSettings
    {
        /// <summary>Gets or sets whether files can be attached.</summary>
        public bool Enable { get; set; }

        /// <summary>Gets or sets the allowed file extensions, comma separated.</summary>
        public string AllowedFileTypes { get; set; } = string.Empty;

        /// <summary>Gets or sets the largest file size in bytes; 0 allows any size.</summary>
        public double MaxFileSize { get; set; }

        /// <summary>Gets or sets the URL the files are posted to.</summary>
        public string SaveUrl { get; set; } = string.Empty;

        /// <summary>Gets or sets the URL told of removed files.</summary>
        public string RemoveUrl { get; set; } = string.Empty;
    }

    /// <summary>Configures the default view of <see cref="SfAIAssistView"/>.</summary>
    public class AssistView : ComponentBase
    {
        [CascadingParameter] private SfAIAssistView? Parent { get; set; }

        /// <summary>Gets or sets the header text of the view.</summary>
        [Parameter] public string Header { get; set; } = "AI Assist";

        /// <summary>Gets or sets the icon classes of the view.</summary>
        [Parameter] public string IconCss { get; set; } = string.Empty;

        /// <summary>Gets or sets the content that replaces the whole view.</summary>
        [Parameter] public RenderFragment? ViewTemplate { get; set; }

        /// <summary>Gets or sets the banner shown above the conversation.</summary>
        [Parameter] public RenderFragment? BannerTemplate { get; set; }

        /// <summary>Gets or sets the template of each prompt.</summary>
        [Parameter] public RenderFragment<PromptItemTemplateContext>? PromptItemTemplate { get; set; }

        /// <summary>Gets or sets the template of each response.</summary>
        [Parameter] public RenderFragment<ResponseItemTemplateContext>? ResponseItemTemplate { get; set; }

        /// <summary>Gets or sets the template of each prompt suggestion.</summary>
        [Parameter] public RenderFragment<PromptSuggestionItemTemplateContext>? PromptSuggestionItemTemplate { get; set; }

        /// <summary>Gets or sets the content that replaces the footer.</summary>
        [Parameter] public RenderFragment? FooterTemplate { get; set; }

        /// <summary>Gets or sets whether the footer shows a button that clears the prompt.</summary>
        [Parameter] public bool ShowClearButton { get; set; }

        /// <inheritdoc/>
        protected override Task OnInitializedAsync() => Parent?.UpdateViewProperties(this) ?? Task.CompletedTask;
    }

    /// <summary>An extra view of <see cref="SfAIAssistView"/>, opened from its own header item.</summary>
    public class CustomView : ComponentBase
    {
        [CascadingParameter] private SfAIAssistView? Parent { get; set; }

        /// <summary>Gets or sets the header text of the view.</summary>
        [Parameter] public string Header { get; set; } = string.Empty;

        /// <summary>Gets or sets the icon classes of the view.</summary>
        [Parameter] public string IconCss { get; set; } = string.Empty;

        /// <summary>Gets or sets the content of the view.</summary>
        [Parameter] public RenderFragment? ViewTemplate { get; set; }

        /// <inheritdoc/>
        protected override Task OnInitializedAsync() => Parent?.UpdateCustomViewProperties(this) ?? Task.CompletedTask;
    }

    /// <summary>An item of the header toolbar of <see cref="SfAIAssistView"/>, declared inside <see cref="AssistViewToolbar"/>.</summary>
    public class AssistViewToolbarItem : ToolbarItemModel
    {
        [CascadingParameter] private SfAIAssistView? Parent { get; set; }

        /// <inheritdoc/>
        protected override Task OnInitializedAsync() => Parent != null ? Register(Parent) : Task.CompletedTask;

        /// <summary>Adds the item to the toolbar of the parent that it belongs to.</summary>
        private protected virtual Task Register(SfAIAssistView parent) => parent.UpdateAssistToolbarItemViewTemplate(this);
    }

    /// <summary>An item of the toolbar under each prompt, declared inside <see cref="PromptToolbar"/>.</summary>
    public class PromptToolbarItem : AssistViewToolbarItem
    {
        private protected override Task Register(SfAIAssistView parent) => parent.UpdatePromptToolbarViewTemplate(this);
    }

    /// <summary>An item of the toolbar under each response, declared inside <see cref="ResponseToolbar"/>.</summary>
    public class ResponseToolbarItem : AssistViewToolbarItem
    {
        private protected override Task Register(SfAIAssistView parent) => parent.UpdateResponseToolbarViewTemplate(this);
    }

    /// <summary>The header toolbar of <see cref="SfAIAssistView"/>, holding <see cref="AssistViewToolbarItem"/>s.</summary>
    public class AssistViewToolbar : ComponentBase
    {
        [CascadingParameter] private SfAIAssistView? Parent { get; set; }

        /// <summary>Raised when an item of the toolbar is clicked.</summary>
        [Parameter] public EventCallback<AssistViewToolbarItemClickedEventArgs> ItemClicked { get; set; }

        /// <summary>Gets or sets the items of the toolbar.</summary>
        [Parameter] public RenderFragment? ChildContent { get; set; }

        /// <inheritdoc/>
        protected override Task OnInitializedAsync() => Parent?.UpdateAIAssistToolbarView(this) ?? Task.CompletedTask;

        /// <inheritdoc/>
        protected override void BuildRenderTree(RenderTreeBuilder builder) => builder.AddContent(0, ChildContent);
    }

    /// <summary>The toolbar under each prompt, holding <see cref="PromptToolbarItem"/>s.</summary>
    public class PromptToolbar : ComponentBase
    {
        [CascadingParameter] private SfAIAssistView? Parent { get; set; }

        /// <summary>Gets or sets the width of the toolbar.</summary>
        [Parameter] public string Width { get; set; } = string.Empty;

        /// <summary>Raised when an item is clicked; set Cancel to skip the item's built-in action.</summary>
        [Parameter] public EventCallback<AssistViewToolbarItemClickedEventArgs> ItemClicked { get; set; }

        /// <summary>Gets or sets the items of the toolbar.</summary>
        [Parameter] public RenderFragment? ChildContent { get; set; }

        /// <inheritdoc/>
        protected override Task OnInitializedAsync() => Parent?.UpdatePromptToolbarView(this) ?? Task.CompletedTask;

        /// <inheritdoc/>
        protected override void BuildRenderTree(RenderTreeBuilder builder) => builder.AddContent(0, ChildContent);
    }

    /// <summary>The toolbar under each response, holding <see cref="ResponseToolbarItem"/>s.</summary>
    public class ResponseToolbar : ComponentBase
    {
        [CascadingParameter] private SfAIAssistView? Parent { get; set; }

        /// <summary>Gets or sets the width of the toolbar.</summary>
        [Parameter] public string Width { get; set; } = string.Empty;

        /// <summary>Raised when an item is clicked; set Cancel to skip the item's built-in action.</summary>
        [Parameter] public EventCallback<AssistViewToolbarItemClickedEventArgs> ItemClicked { get; set; }

        /// <summary>Gets or sets the items of the toolbar.</summary>
        [Parameter] public RenderFragment? ChildContent { get; set; }

        /// <inheritdoc/>
        protected override Task OnInitializedAsync() => Parent?.UpdateResponseToolbarView(this) ?? Task.CompletedTask;

        /// <inheritdoc/>
        protected override void BuildRenderTree(RenderTreeBuilder builder) => builder.AddContent(0, ChildContent);
    }

    /// <summary>The context of <see cref="AssistView.PromptItemTemplate"/>.</summary>
    public class PromptItemTemplateContext
    {
        /// <summary>Gets or sets the prompt text.</summary>
        public string Prompt { get; set; } = string.Empty;

        /// <summary>Gets or sets the items of the prompt toolbar.</summary>
        public List<AssistViewToolbarItem>? ToolbarItems { get; set; }

        /// <summary>Gets or sets the index of the prompt.</summary>
        public int Index { get; set; }

        /// <summary>Gets or sets the files attached to the prompt.</summary>
        public List<Syncfusion.Blazor.Inputs.FileInfo>? AttachedFiles { get; set; }
    }

    /// <summary>The context of <see cref="AssistView.ResponseItemTemplate"/>.</summary>
    public class ResponseItemTemplateContext
    {
        /// <summary>Gets or sets the prompt text.</summary>
        public string Prompt { get; set; } = string.Empty;

        /// <summary>Gets or sets the response text.</summary>
        public string Response { get; set; } = string.Empty;

        /// <summary>Gets or sets the items of the response toolbar.</summary>
        public List<AssistViewToolbarItem>? ToolbarItems { get; set; }

        /// <summary>Gets or sets the index of the response.</summary>
        public int Index { get; set; }
    }

    /// <summary>The context of <see cref="AssistView.PromptSuggestionItemTemplate"/>.</summary>
    public class PromptSuggestionItemTemplateContext
    {
        /// <summary>Gets or sets the index of the suggestion.</summary>
        public int Index { get; set; }

        /// <summary>Gets or sets the suggestion text.</summary>
        public string PromptSuggestion { get; set; } = string.Empty;
    }

    /// <summary>The arguments of <see cref="SfAIAssistView.PromptRequested"/>: the handler fills Response or sets Cancel.</summary>
    public class AssistViewPromptRequestedEventArgs
    {
        /// <summary>Gets or sets whether the request is cancelled; the prompt then gets no response.</summary>
        public bool Cancel { get; set; }

        /// <summary>Gets or sets the prompt text.</summary>
        public string Prompt { get; set; } = string.Empty;

        /// <summary>Gets or sets the response to show.</summary>
        public string Response { get; set; } = string.Empty;

        /// <summary>Gets or sets the suggestions to show after the response.</summary>
        public List<string>? PromptSuggestions { get; set; }

        /// <summary>Gets or sets the items of the response toolbar.</summary>
        public List<AssistViewToolbarItem>? ResponseToolbarItems { get; set; }
    }

    /// <summary>The arguments of <see cref="SfAIAssistView.ResponseStopped"/>.</summary>
    public class ResponseStoppedEventArgs
    {
        /// <summary>Gets or sets the prompt whose response was stopped.</summary>
        public string Prompt { get; set; } = string.Empty;

        /// <summary>Gets or sets the index of that prompt.</summary>
        public int DataIndex { get; set; }
    }

    /// <summary>The arguments of a click on an item of the AI assist toolbars.</summary>
    public class AssistViewToolbarItemClickedEventArgs
    {
        /// <summary>Gets or sets the clicked item.</summary>
        public AssistViewToolbarItem? Item { get; set; }

        /// <summary>Gets or sets the original mouse event.</summary>
        public MouseEventArgs? Event { get; set; }

        /// <summary>Gets or sets whether the item's built-in action is skipped.</summary>
        public bool Cancel { get; set; }

        /// <summary>Gets or sets the index of the prompt or response of the clicked toolbar.</summary>
        public int DataIndex { get; set; }
    }
}
