using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Syncfusion.Blazor.Inputs;
using Syncfusion.Blazor.Internal;
using Syncfusion.Blazor.Navigations;
using Syncfusion.Blazor.SplitButtons;
using System.ComponentModel;
using System.Text.RegularExpressions;

namespace Syncfusion.Blazor.InteractiveChat
{
    /// <summary>
    /// Represents the SfAIAssistView component.
    /// </summary>
    public partial class SfAIAssistView : SfBaseComponent
    {
        private const string CONTAINER = "e-control e-aiassistview e-lib";
        private const string SPACE = " ";
        private const string RTL = "e-rtl";
        private string containerClass;
        private bool isLoaded;
        private ElementReference aiAssistView;

        [Inject]
        private ISyncfusionStringLocalizer Localizer { get; set; }

        internal List<CustomView> customViewTemplate { get; set; } = new List<CustomView>();

        internal List<AssistViewToolbarItem> assistToolbarItemViewTemplate { get; set; } = new List<AssistViewToolbarItem>();

        internal List<AssistViewToolbarItem> promptToolbarItemViewTemplate { get; set; } = new List<AssistViewToolbarItem>();

        internal List<AssistViewToolbarItem> responseToolbarItemViewTemplate { get; set; } = new List<AssistViewToolbarItem>();

        private Dictionary<string, List<AssistViewToolbarItem>> promptToolbarItemsState = new Dictionary<string, List<AssistViewToolbarItem>>();
        private Dictionary<string, List<AssistViewToolbarItem>> responseToolbarItemsState = new Dictionary<string, List<AssistViewToolbarItem>>();

        private string dataId = string.Empty;
        private bool showPromptSuggestion = true;
        private string aiAssistStyles = string.Empty;

        private string _prompt = string.Empty;

        /// <summary>
        /// The ID to be applied to the SfAIAssistView component element.
        /// </summary>
        [Parameter]
        public string ID { get; set; }

        /// <summary>
        /// Specifies the default prompt to display within the TextArea of the SfAIAssistView component.
        /// </summary>
        [Parameter]
        public string Prompt { get; set; } = string.Empty;

        /// <summary>
        /// Specifies the message prompt to display within the TextArea of the SfAIAssistView component.
        /// </summary>
        [Parameter]
        public string PromptPlaceholder { get; set; } = "Type prompt for assistance...";

        /// <summary>
        /// Specifies the collection of prompt objects available for selection and display in the AIAssistView.
        /// </summary>
        [Parameter]
        public List<AssistViewPrompt> Prompts { get; set; } = new List<AssistViewPrompt>();

        /// <summary>
        /// Specifies the default suggestions to be displayed in the AIAssistView component.
        /// </summary>
        [Parameter]
        public List<string> PromptSuggestions { get; set; }

        /// <summary>
        /// Specifies the title to display in the prompt suggestions area of the SfAIAssistView component.
        /// </summary>
        [Parameter]
        public string PromptSuggestionsHeader { get; set; } = string.Empty;

        /// <summary>
        /// Specifies the height of the SfAIAssistView component.
        /// Supports both string and number types.
        /// The default value might vary depending on the theme being used.
        /// </summary>
        /// <remarks>
        /// <code>
        /// height: 100%;
        /// </code>
        /// </remarks>
        [Parameter]
        public string Height { get; set; } = "100%";

        /// <summary>
        /// Specifies the width of the SfAIAssistView component with supports both string and number type.
        /// <remarks>
        /// <code>
        /// .Width("700px")
        /// </code>
        /// </remarks>
        /// </summary>
        [Parameter]
        public string Width { get; set; } = "100%";

        /// <summary>
        /// Specifies the CSS class name to customize the rendering of the SfAIAssistView component and its elements.
        /// </summary>
        [Parameter]
        public string CssClass { get; set; } = string.Empty;

        /// <summary>
        /// Specifies the configuration settings related to AI attachments within a AIAssist component.
        /// This property allows customization of various aspects of AI attachments, including the ability to choose between different sources,
        /// define save and remove URLs, and restrict file types.
        /// </summary>
        [Parameter]
        public AssistViewAttachmentSettings AttachmentSettings { get; set; } = new AssistViewAttachmentSettings();

        /// <summary>
        /// Specifies the custom Icon CSS class name applied to user prompt of the SfAIAssistView component.
        /// </summary>
        [Parameter]
        public string PromptIconCss { get; set; } = string.Empty;

        /// <summary>
        /// Specifies the custom Icon CSS class name applied to response of the SfAIAssistView component.
        /// </summary>
        [Parameter]
        public string ResponseIconCss { get; set; } = string.Empty;

        /// <summary>
        /// Specifies whether to display the SfAIAssistView's header section or not. By default, it is enabled.
        /// </summary>
        [Parameter]
        public bool ShowHeader { get; set; } = true;

        /// <summary>
        /// Gets or sets a value indicating which view is currently active/visible in the SfAIAssistView component.
        /// The active view index specifies which view (default or content template views) will be shown in the component.
        /// </summary>
        [Parameter]
        public int ActiveView { get; set; }

        /// <summary>
        /// Triggers whenever the active view of the SfAIAssistView component changes.
        /// </summary>
        [Parameter]
        public EventCallback<int> ActiveViewChanged { get; set; }

        /// <summary>
        /// Specifies a value that indicates whether the AIAssistView element should be enabled for the Right to Left (RTL) mode.
        /// </summary>
        /// <remarks>
        /// When the `EnableRtl` is set to **true**, the AIAssistView will be rendered with a right-to-left text direction.
        /// This setting is especially useful for applications that need to support languages such as Arabic or Hebrew.
        /// @default false
        /// </remarks>
        [Parameter]
        public bool EnableRtl { get; set; }

        /// <summary>
        /// Indicates whether the footer text area currently has focus.
        /// </summary>
        private bool isFocused { get; set; }
        private bool isSuggestionClicked { get; set; }
        private string stopBtnClass { get; set; } = string.Empty;
        private List<AssistViewPrompt> _promptsData { get; set; } = new List<AssistViewPrompt>();
        private string textAreaValue = string.Empty;
        private string FooterClass = "e-footer";
        private string ClearIconClass = "e-icons e-assist-clear-icon e-assist-clear-icon-hide";
        private bool isFileUploadedInFooter { get; set; }

        private Dictionary<string, double> fileUploadProgress = new Dictionary<string, double>();
        private List<Syncfusion.Blazor.Inputs.FileInfo> UploadedFiles { get; set; } = new List<Syncfusion.Blazor.Inputs.FileInfo>();
        private Syncfusion.Blazor.Inputs.SfUploader UploaderInstance { get; set; }
        private bool isFileSizeFailure { get; set; }
        private string uploadFailureText { get; set; }
        private string scrollbarDisplay { get; set; } = "hide-scrollbar";

        internal AssistView? assistviewTemplate { get; set; }
        internal AssistViewToolbar? assistToolbarView { get; set; }
        internal PromptToolbar? promptToolbarView { get; set; }
        internal ResponseToolbar? responseToolbarView { get; set; }
        internal List<AssistViewToolbarItem>? defaultPromptToolbarItem { get; set; }
        internal List<AssistViewToolbarItem>? defaultResponseToolbarItem { get; set; }
        private List<string>? providedSuggestions { get; set; }

        /// <summary>
        /// Indicates whether the response generation should be stopped.
        /// </summary>
        private bool shouldStopResponse { get; set; }

        /// <summary>
        /// Determines whether the next parameter update should skip updating the values.
        /// </summary>
        private bool shouldRestrictValueUpdate { get; set; }

        /// <summary>
        /// Indicates whether the edit icon has been clicked.
        /// </summary>
        private bool isEditIconClicked { get; set; }

        /// <summary>
        /// Invokes the OnInitializedAsync method.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            try
            {
                dataId = SfBaseUtils.GenerateID("ai-assist");
                await base.OnInitializedAsync();
                this.ScriptModules = Internal.SfScriptModules.AIAssistView | Internal.SfScriptModules.ToolbarModule;
                // A caller-supplied ID is kept; otherwise the generated dataId also becomes the
                // element ID.
                this.ID = !string.IsNullOrEmpty(this.ID) ? this.ID : dataId;
                // _prompt remembers the last Prompt value seen, so later parameter sets can tell
                // whether the parent changed it.
                textAreaValue = _prompt = Prompt;

                if (PromptSuggestions != null)
                {
                    providedSuggestions = PromptSuggestions;
                }

                // A copy is taken, so later additions to Prompts show up as a difference in
                // OnAfterRenderAsync.
                _promptsData = new List<AssistViewPrompt>(Prompts);
            }
            catch (NullReferenceException nullRefEx)
            {
                Console.WriteLine("Null reference error occurred: " + nullRefEx.Message);
            }
            catch (InvalidOperationException invalidOpEx)
            {
                Console.WriteLine("Invalid operation error occurred: " + invalidOpEx.Message);
            }
        }

        /// <summary>
        /// Invokes the OnParametersSetAsync method.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            try
            {
                await base.OnParametersSetAsync();
                if (!string.IsNullOrEmpty(this.CssClass))
                {
                    // Example: CssClass "dark" with RTL enabled gives "e-control e-aiassistview
                    // e-lib dark e-rtl".
                    containerClass = CONTAINER + " " + CssClass;
                }
                else
                {
                    containerClass = CONTAINER;
                }
                if (this.EnableRtl || this.SyncfusionService.options.EnableRtl)
                {
                    containerClass += " " + RTL;
                }
                // Example: the defaults give "width:100%;height:100%".
                aiAssistStyles = "width:" + Width + ";height:" + Height;
                if (promptToolbarView == null || promptToolbarItemViewTemplate == null || promptToolbarItemViewTemplate.Count == 0)
                {
                    // We will display the default user prompt toolbar with corresponding default buttons.
                    defaultPromptToolbarItem = new List<AssistViewToolbarItem>
                    {
                        new AssistViewToolbarItem { IconCss = "e-icons e-assist-edit", Tooltip = "Copy"},
                        new AssistViewToolbarItem { IconCss = "e-icons e-assist-copy",  Tooltip = "Edit"},
                    };
                }
                // With no prompts there is nothing awaiting a response, so the loading state is
                // cleared.
                if (Prompts == null || Prompts.Count == 0)
                {
                    isLoaded = false;
                }
                UpdateToolbarItems("prompt");
                if (responseToolbarView == null || responseToolbarItemViewTemplate == null || responseToolbarItemViewTemplate.Count == 0)
                {
                    // We will display the default response toolbar with corresponding default buttons.
                    defaultResponseToolbarItem = new List<AssistViewToolbarItem>
                    {
                        new AssistViewToolbarItem { IconCss = "e-icons e-assist-copy", Tooltip = "Copy" },
                        new AssistViewToolbarItem { IconCss = "e-icons e-assist-like", Tooltip = "Like" },
                        new AssistViewToolbarItem { IconCss = "e-icons e-assist-dislike", Tooltip = "Dislike" },
                    };
                }
                UpdateToolbarItems("response");

                // This sync runs only when no toolbar action or pending request has claimed this
                // render. Otherwise the flag is consumed once, below.
                if (!shouldRestrictValueUpdate)
                {
                    // Newly bound suggestions replace the displayed ones unless the response was stopped.
                    if (!shouldStopResponse && PromptSuggestions != null && providedSuggestions != PromptSuggestions)
                    {
                        providedSuggestions = PromptSuggestions;
                    }

                    // The edit action has already loaded the chosen prompt into the text area, so
                    // a pending parameter value must not replace it.
                    if (!isEditIconClicked && _prompt != Prompt)
                    {
                        // While editing the prompt through a code example, the component model text must be updated.
                        if (isSuggestionClicked)
                        {
                            Prompt = _prompt;
                        }
                        else
                        {
                            textAreaValue = _prompt = Prompt;
                        }
                        await updateTextAreaHeight();
                    }
                }
                else
                {
                    // We have added this check to ensure that the values will not be updated every time other than sending prompts.
                    // For example, when the loading state is re-rendered, or when the edit button is clicked, its value will be updated by the last matched prompt.
                    shouldRestrictValueUpdate = false;
                }
            }
            catch (InvalidOperationException invalidOpEx)
            {
                Console.WriteLine("Invalid operation error occurred: " + invalidOpEx.Message);
            }
        }

        /// <summary>
        /// Invokes the OnAfterRenderAsync method.
        /// </summary>
        /// <param name="firstRender">Indicates whether it is the first render.</param>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            try
            {
                await base.OnAfterRenderAsync(firstRender);
                if (firstRender)
                {
                    // The script instance is keyed by dataId, and every later script call passes
                    // the same key. The text area ID is the component ID plus
                    // "-assistTextContainer", for example "chat1-assistTextContainer".
                    var betaData = new Dictionary<string, object>()
                    {
                        { "dataId", dataId },
                        { "element", aiAssistView },
                        { "textAreaID", ID+"-assistTextContainer" },
                        { "dotNetRef", DotnetObjectReference },
                        { "value", Prompt }
                    };
                    await InvokeMethod("sfBlazor.AIAssistView.initialize", betaData);
                    if (Created.HasDelegate)
                    {
                        await Created.InvokeAsync(null);
                    }
                    // A custom footer template gets its own class. Only the built-in footer gets
                    // the focus wave effect.
                    if (assistviewTemplate != null && assistviewTemplate.FooterTemplate != null)
                    {
                        await AddClassIfMissing("e-footer-template");
                    }
                    else
                    {
                        await AddClassIfMissing("focus-wave-effect");
                    }
                }
                // _promptsData is a snapshot used to notice changes to Prompts. When they differ
                // and nothing is loading, the snapshot is renewed. The code-block copy handlers
                // are unbound before binding, so they never attach twice to the new markup.
                if (!AreListsEqual(_promptsData, Prompts) && !isLoaded)
                {
                    _promptsData = new List<AssistViewPrompt>(Prompts);
                    await InvokeMethod("sfBlazor.AIAssistView.unBindPreTagCopy", dataId);
                    await InvokeMethod("sfBlazor.AIAssistView.bindPreTagCopy", dataId);
                }
            }
            catch (InvalidOperationException invalidOpEx)
            {
                Console.WriteLine("Invalid operation error occurred: " + invalidOpEx.Message);
            }
            catch (NullReferenceException nullRefEx)
            {
                Console.WriteLine("Null reference error occurred: " + nullRefEx.Message);
            }
            catch (TimeoutException timeoutEx)
            {
                Console.WriteLine("TimeoutException occurred: " + timeoutEx.Message);
            }
        }

        /// <summary>
        /// Invokes the ComponentDispose method.
        /// </summary>
        internal async override void ComponentDispose()
        {
            try
            {
                base.ComponentDispose();
                // The script instance exists only after the first render initialized it, so
                // destroy is called only then.
                if (IsRendered)
                {
                    await InvokeMethod("sfBlazor.AIAssistView.destroy", dataId);
                }
            }
            catch (NullReferenceException nullRefEx)
            {
                Console.WriteLine("Null reference error occurred: " + nullRefEx.Message);
            }
        }

        /// <summary>
        /// Generates a RenderFragment for rendering an attached file.
        /// </summary>
        /// <param name="fileData">The file to render.</param>
        /// <param name="isForFooter">Indicates whether the file is rendered in the footer, where it can be removed.</param>
        /// <returns>A RenderFragment for rendering the file.</returns>
        private RenderFragment CreateFileItem(Syncfusion.Blazor.Inputs.FileInfo fileData, bool isForFooter) => builder =>
        {
            var index = 0;
            builder.OpenElement(index++, "div");
            builder.AddAttribute(index++, "class", "e-assist-uploaded-file-item");

            builder.OpenElement(index++, "div");
            builder.AddAttribute(index++, "class", "e-icons e-assist-file-format-icon");
            builder.CloseElement();

            builder.OpenElement(index++, "div");
            builder.AddAttribute(index++, "class", "e-assist-file-details");

            builder.OpenElement(index++, "span");
            builder.AddAttribute(index++, "class", "e-assist-file-name");
            builder.AddContent(index++, fileData.Name);
            builder.CloseElement();

            builder.OpenElement(index++, "span");
            builder.AddAttribute(index++, "class", "e-assist-file-size");
            // Example: a Size of 2048 is shown as "2.00 KB".
            builder.AddContent(index++, $"{(fileData.Size / 1024):F2} KB");
            builder.CloseElement();

            builder.CloseElement();

            // The bar's fill width is the stored percentage. Example: 25 gives "width: 25%;".
            if (fileUploadProgress.TryGetValue(fileData.Name, out double progressWidth))
            {
                builder.OpenElement(index++, "div");
                builder.AddAttribute(index++, "class", $"e-assist-progress-bar");

                builder.OpenElement(index++, "div");
                builder.AddAttribute(index++, "id", $"e-assist-progress-{fileData.Name}");
                builder.AddAttribute(index++, "class", $"e-assist-progress-fill");
                builder.AddAttribute(index++, "style", $"width: {progressWidth}%;");
                builder.CloseElement();

                builder.CloseElement();
            }

            // Only footer items get a clear button. Files already attached to sent prompts are
            // shown without one.
            if (isForFooter)
            {
                builder.OpenElement(index++, "span");
                builder.AddAttribute(index++, "class", "e-icons e-assist-clear-icon");
                builder.AddAttribute(index++, "role", "button");
                builder.AddAttribute(index++, "aria-label", "Clear file");
                builder.AddAttribute(index++, "tabindex", "-1");
                builder.AddAttribute(index++, "onclick", EventCallback.Factory.Create(this, () => RemoveFile(fileData)));
                builder.CloseElement();
            }

            builder.CloseElement();
        };

        private async Task RemoveFile(Syncfusion.Blazor.Inputs.FileInfo fileData)
        {
            await UploaderInstance.RemoveAsync(new Syncfusion.Blazor.Inputs.FileInfo[] { fileData });
            UploadedFiles.Remove(fileData);
            // Progress is keyed by file name, so the file's bar entry is removed by name. The
            // footer flag clears once the last file is gone.
            fileUploadProgress.Remove(fileData.Name);
            if (UploadedFiles.Count == 0)
            {
                isFileUploadedInFooter = false;
            }
        }

        /// <summary>
        /// Handles the click event of the attachment button.
        /// </summary>
        /// <returns>A task that represents the asynchronous operation.</returns>
        private async Task OnAttachmentClick()
        {
            await InvokeMethod("sfBlazor.AIAssistView.initiateUpload", dataId);
        }

        /// <summary>
        /// Handles the upload event for attachments.
        /// </summary>
        /// <param name="args">The upload event arguments.</param>
        /// <returns>A task that represents the asynchronous operation.</returns>
        private async Task OnAttachmentUpload(Syncfusion.Blazor.Inputs.UploadingEventArgs args)
        {
            if (AttachmentUploadStart.HasDelegate)
            {
                await AttachmentUploadStart.InvokeAsync(args);
            }
            // The bar starts at 20 percent as soon as the upload begins, before any progress event
            // arrives.
            fileUploadProgress[args.FileData.Name] = 20;
            UploadedFiles.Add(args.FileData);
            isFileUploadedInFooter = true;
        }

        /// <summary>
        /// Handles the success event for attachments.
        /// </summary>
        /// <param name="args">The success event arguments.</param>
        /// <returns>A task that represents the asynchronous operation.</returns>
        private async Task OnAttachmentUploadSuccess(Syncfusion.Blazor.Inputs.SuccessEventArgs args)
        {
            if (args.Operation == "upload")
            {
                if (AttachmentUploadSuccess.HasDelegate)
                {
                    await AttachmentUploadSuccess.InvokeAsync(args);
                }
                // Removing the entry hides the bar, because CreateFileItem draws a bar only when a
                // progress entry exists.
                fileUploadProgress.Remove(args.File.Name);
                isFileUploadedInFooter = true;
            }
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Handles the value change event for attachments.
        /// </summary>
        /// <param name="args">The upload change event arguments.</param>
        /// <returns>A task that represents the asynchronous operation.</returns>
        private async Task OnAttachmentValueChange(Syncfusion.Blazor.Inputs.UploadChangeEventArgs args)
        {
            if (args.Files == null)
                return;

            // Selected files enter UploadedFiles only when AttachmentUploadChange has a handler.
            if (AttachmentUploadChange.HasDelegate)
            {
                await AttachmentUploadChange.InvokeAsync(args);
                foreach (var arg in args.Files)
                {
                    UploadedFiles.Add(arg.FileInfo);
                }
                isFileUploadedInFooter = true;
            }
        }

        /// <summary>
        /// Handles the removal event for attachments.
        /// </summary>
        /// <param name="args">The removal event arguments.</param>
        /// <returns>A task that represents the asynchronous operation.</returns>
        private async Task OnAttachmentRemove(Syncfusion.Blazor.Inputs.RemovingEventArgs args)
        {
            if (AttachmentRemoved.HasDelegate)
            {
                await AttachmentRemoved.InvokeAsync(args);
            }
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Handles the failure event for attachments.
        /// </summary>
        /// <param name="args">The failure event arguments.</param>
        /// <returns>A task that represents the asynchronous operation.</returns>
        private async Task OnAttachmentUploadFailure(Syncfusion.Blazor.Inputs.FailureEventArgs args)
        {
            if (AttachmentUploadFailed.HasDelegate)
            {
                await AttachmentUploadFailed.InvokeAsync(args);
            }
            // A failed upload shows a full bar. isFileUploadedInFooter is cleared only when no
            // files remain in the list.
            fileUploadProgress[args.File.Name] = 100;
            if (UploadedFiles.Count == 0)
            {
                isFileUploadedInFooter = false;
            }
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Handles the progress event for attachments.
        /// </summary>
        /// <param name="args">The progress event arguments.</param>
        /// <returns>A task that represents the asynchronous operation.</returns>
        private async Task OnAttachmentUploading(Syncfusion.Blazor.Inputs.ProgressEventArgs args)
        {
            // Progress is a percentage of the total bytes. Example: 512 of 2048 loaded gives 25,
            // which is used as the bar width.
            var width = (double)(args.Loaded * 100 / args.Total);
            fileUploadProgress[args.File.Name] = width;
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Handles the action complete event for attachments.
        /// </summary>
        /// <param name="args">The action complete event arguments.</param>
        private async Task OnAttachmentUploadActionComplete(Syncfusion.Blazor.Inputs.ActionCompleteEventArgs args)
        {
            // The first file's status is compared with the localized max-size text. On a match,
            // the alert is shown for three seconds and then closed.
            if (args.FileData[0].Status == Localizer.GetText("Uploader_InvalidMaxFileSize"))
            {
                isFileSizeFailure = true;
                // The fallback text is used only when the localizer returns null.
                uploadFailureText = Localizer.GetText("AssistView_FileSize_Failure") ?? "Upload failed: " + args.FileData[0].Status;
                await Task.Delay(3000);
                HandleFailureClose();
            }
        }

        /// <summary>
        /// Handles the closing of the failure alert.
        /// </summary>
        private void HandleFailureClose()
        {
            isFileSizeFailure = false;
        }

        private async Task AddClassIfMissing(string className)
        {
            // This is a substring test, so a class is not added when its name already appears
            // inside FooterClass.
            if (!FooterClass.Contains(className))
            {
                FooterClass = string.IsNullOrWhiteSpace(FooterClass) ? className : FooterClass + " " + className;
            }
            await RefreshView();
        }

        /// <summary>
        /// Clears the prompt text area in the AI assist view component.
        /// </summary>
        private async Task ClearPrompt()
        {
            Prompt = _prompt = textAreaValue = string.Empty;
            await InvokeMethod("sfBlazor.AIAssistView.emptyFooterValue", dataId);
            await updateTextAreaHeight();
        }

        /// <summary>
        /// Handles the focus event for the footer element.
        /// </summary>
        private async Task HandleFooterFocus()
        {
            // The class and icon change only on a real focus transition; repeated focus events
            // just refresh.
            if (!isFocused)
            {
                isFocused = true;
                if (!FooterClass.Contains("focused"))
                {
                    FooterClass = string.IsNullOrWhiteSpace(FooterClass) ? "focused" : FooterClass + " focused";
                }
                if (ClearIconClass.Contains("e-assist-clear-icon-hide"))
                {
                    UpdateClearIconVisibility(true);
                }
            }
            await RefreshView();
        }

        /// <summary>
        /// Handles the blur event for the footer element.
        /// </summary>
        private async Task HandleFooterBlur()
        {
            if (isFocused)
            {
                isFocused = false;
                if (FooterClass.Contains("focused"))
                {
                    // The class is split into tokens and only exact "focused" tokens are dropped,
                    // so longer class names that contain the word are kept.
                    FooterClass = string.Join(" ", FooterClass.Split(' ', System.StringSplitOptions.RemoveEmptyEntries)
                                              .Where(c => !string.Equals(c, "focused", System.StringComparison.Ordinal)));
                }
                if (!ClearIconClass.Contains("e-assist-clear-icon-hide"))
                {
                    UpdateClearIconVisibility(false);
                }
            }
            await RefreshView();
        }

        /// <summary>
        /// Updates the visibility of the clear icon in the AI assist view component.
        /// </summary>
        private void UpdateClearIconVisibility(bool isFocus)
        {
            // The clear icon is shown only when the footer is focused and holds text; every other
            // case adds the hide class.
            if (isFocus && textAreaValue != null && textAreaValue.Length > 0)
            {
                ClearIconClass = string.Join(" ", ClearIconClass.Split(' ', StringSplitOptions.RemoveEmptyEntries)
                                                                .Where(c => !string.Equals(c, "e-assist-clear-icon-hide", StringComparison.Ordinal)));
            }
            else
            {
                ClearIconClass += " e-assist-clear-icon-hide";
            }
        }

        /// <summary>
        /// Updates the toolbar items based on the specified value.
        /// </summary>
        /// <param name="value">The value indicating which toolbar to update.</param>
        private void UpdateToolbarItems(string value)
        {
            // With no prompts, the stored states are left as they are.
            if (Prompts == null || Prompts.Count == 0)
            {
                return;
            }
            foreach (var JsonData in Prompts)
            {
                if (value == "prompt")
                {
                    // The state key is "prompt-" or "response-" plus the prompt's position, for
                    // example "prompt-2". GetToolbarItemState and UpdateIcon build the same key.
                    // Registered template items are used when present; otherwise each prompt gets
                    // a fresh default list.
                    promptToolbarItemsState[$"prompt-{Prompts.IndexOf(JsonData)}"] = promptToolbarView != null && promptToolbarItemViewTemplate != null && promptToolbarItemViewTemplate.Count > 0
                                                                                     ? promptToolbarItemViewTemplate
                                                                                     : new List<AssistViewToolbarItem>()
                                                                                     {
                                                                                        new AssistViewToolbarItem() { IconCss = "e-icons e-assist-edit", Tooltip = "Edit"},
                                                                                        new AssistViewToolbarItem() { IconCss = "e-icons e-assist-copy",  Tooltip = "Copy"},
                                                                                     };
                }
                else
                {
                    responseToolbarItemsState[$"response-{Prompts.IndexOf(JsonData)}"] = responseToolbarView != null && responseToolbarItemViewTemplate != null && responseToolbarItemViewTemplate.Count > 0
                                                                                         ? responseToolbarItemViewTemplate
                                                                                         : new List<AssistViewToolbarItem>()
                                                                                         {
                                                                                            new AssistViewToolbarItem() { IconCss = "e-icons e-assist-copy", Tooltip = "Copy" },
                                                                                            new AssistViewToolbarItem() { IconCss = "e-icons e-assist-like", Tooltip = "Like" },
                                                                                            new AssistViewToolbarItem() { IconCss = "e-icons e-assist-dislike", Tooltip = "Dislike" }
                                                                                         };
                }
            }
        }

        /// <summary>
        /// Compares two lists of `AssistViewPrompt` objects for equality by checking if all the properties match.
        /// </summary>
        private static bool AreListsEqual(List<AssistViewPrompt> list1, List<AssistViewPrompt> list2)
        {
            // Both lists must be non-null, because Count is read without a guard. Lists of
            // different length are unequal. Otherwise only Prompt, Response and IsResponseHelpful
            // are compared, in order, so a change in AttachedFiles alone counts as equal.
            if (list1.Count != list2.Count)
            {
                return false;
            }

            // Check each object for equality in the requested properties
            for (int i = 0; i < list1.Count; i++)
            {
                if (list1[i].Prompt != list2[i].Prompt ||
                    list1[i].Response != list2[i].Response ||
                    list1[i].IsResponseHelpful != list2[i].IsResponseHelpful)
                {
                    return false; // Lists are not equal because of property mismatch
                }
            }
            return true; // All checked objects have matching properties, so lists are equal
        }

        /// <summary>
        /// Handles the click event on a suggestion in the AIAssistView component.
        /// </summary>
        /// <param name="args">The argument representing the clicked suggestion.</param>
        private async Task OnSuggestionClick(string args)
        {
            showPromptSuggestion = false;
            isSuggestionClicked = true;
            textAreaValue = string.Empty;
            // Setting isSuggestionClicked above keeps this suggestion from being replaced by the
            // old bound Prompt during the next parameter sync. The suggestion is sent at once, and
            // the text area is emptied.
            _prompt = Prompt = args;
            await InvokeMethod("sfBlazor.AIAssistView.emptyFooterValue", dataId);
            await updateTextAreaHeight();
            await FindPrompt(args);
        }

        /// <summary>
        /// Handles the key down event for a suggestion in the AIAssistView component.
        /// </summary>
        /// <param name="e">The key press event arguments.</param>
        /// <param name="suggestion">The suggestion associated with the key press event.</param>
        private async Task HandleKeyDown(KeyboardEventArgs e, string suggestion)
        {
            // Only a plain Enter selects the suggestion; Shift+Enter is ignored.
            if (e.Key == "Enter" && !e.ShiftKey)
            {
                await OnSuggestionClick(suggestion);
            }
        }

        /// <summary>
        /// Stops the response generation and triggers the `ResponseStopped` event if it has a delegate.
        /// </summary>
        private async Task StopResponse()
        {
            // Marks the pending request as stopped, so FindPrompt discards its response and
            // suggestions when the handler returns. The displayed suggestions are cleared now.
            shouldStopResponse = true;
            isLoaded = false;
            stopBtnClass = string.Empty;
            providedSuggestions = null;
            if (ResponseStopped.HasDelegate)
            {
                // DataIndex refers to the last prompt. With no prompts it is -1 and Prompt is
                // empty.
                int count = Prompts.Count - 1;
                var eventArgs = new ResponseStoppedEventArgs()
                {
                    Prompt = count >= 0 ? Prompts[count].Prompt : string.Empty,
                    DataIndex = count
                };
                await ResponseStopped.InvokeAsync(eventArgs);
            }
        }

        /// <summary>
        /// Generates content based on the user prompt.
        /// </summary>
        private async Task GenerateContent()
        {
            if (isLoaded == false)
            {
                showPromptSuggestion = false;
                // The text is captured before the text area is cleared, because clearing resets
                // textAreaValue.
                string userPrompt = textAreaValue;
                textAreaValue = string.Empty;
                await InvokeMethod("sfBlazor.AIAssistView.emptyFooterValue", dataId);
                await updateTextAreaHeight();
                await FindPrompt(userPrompt);
            }
        }

        /// <summary>
        /// Updates the height of the text area in the AIAssistView component.
        /// </summary>
        private async Task updateTextAreaHeight()
        {
            // The script reports whether the resized text area needs a scrollbar, and the matching
            // class is picked from that.
            bool hasScrollbar = await InvokeMethod<bool>("sfBlazor.AIAssistView.updateTextArea", false, dataId);
            scrollbarDisplay = hasScrollbar ? "show-scrollbar" : "hide-scrollbar";
        }

        [JSInvokable]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public async Task FooterClassesHandler(bool IsExpanded, bool IsClientCall)
        {
            // Invoked from script when the text area grows or shrinks. Collapsing removes the
            // token with or without its leading space and trims. Example: "e-footer focused
            // expanded" becomes "e-footer focused".
            if (IsExpanded)
            {
                if (!FooterClass.Contains("expanded"))
                {
                    FooterClass += " expanded";
                }
            }
            else
            {
                FooterClass = FooterClass.Replace(" expanded", string.Empty).Replace("expanded", string.Empty).Trim();
            }
            // Re-reads the footer value so the model matches the text whose height changed,
            // without resizing again.
            await PromptTextChanged(false, false);
            await RefreshView();
        }

        /// <summary>
        /// Handles the key down event for the text area, the send button and the stop button.
        /// </summary>
        /// <param name="e">The key press event arguments.</param>
        /// <param name="value">The element associated with the key press event.</param>
        private async Task HandleKeyDownAction(KeyboardEventArgs e, string value)
        {
            if (e.Key == "Enter" && !e.ShiftKey)
            {
                // From the text area, Enter sends only when nothing is loading and there is
                // non-whitespace text or an attached file. Shift+Enter is left to the text area.
                if (!isLoaded && value == "textarea" && ((!string.IsNullOrWhiteSpace(textAreaValue) && textAreaValue.Trim() != "\n") || isFileUploadedInFooter))
                {
                    await GenerateContent();
                }
                // The send icon relies on GenerateContent's own loading check.
                if (value == "sendicon")
                {
                    await GenerateContent();
                }
                if (value == "stopresponse")
                {
                    await StopResponse();
                }
            }
        }

        /// <summary>
        /// Handles text changes in the prompt text area.
        /// </summary>
        /// <param name="isInput">Indicates whether the change comes from user input.</param>
        /// <param name="updateTextarea">Indicates whether the text area height should be updated.</param>
        private async Task PromptTextChanged(bool isInput, bool updateTextarea)
        {
            // Typing ends suggestion mode, so the bound Prompt can again take precedence on the
            // next sync.
            isSuggestionClicked = false;
            var data = new Dictionary<string, object>()
            {
                { "dataId", dataId },
                { "isInput", isInput }
            };
            // The script's footer value is taken as the source of truth. It is written to Prompt,
            // textAreaValue and _prompt together, so OnParametersSetAsync sees no difference.
            Prompt = textAreaValue = _prompt = await InvokeMethod<string>("sfBlazor.AIAssistView.getFooterValue", false, data);
            UpdateClearIconVisibility(true); // the clear icon is updated based on the text area content.
            if (updateTextarea)
            {
                await updateTextAreaHeight();
            }
            if (PromptChanged.HasDelegate)
            {
                await PromptChanged.InvokeAsync(textAreaValue);
            }
        }

        /// <summary>
        /// The content is emitted as raw markup, not as encoded text.
        /// </summary>
        private static RenderFragment GetRawContent(string content) => builder =>
        {
            builder.AddMarkupContent(0, content);
        };

        /// <summary>
        /// Adds the user prompt and raises the PromptRequested event to obtain its response.
        /// </summary>
        /// <param name="userPrompt">The prompt provided by the user.</param>
        /// <returns>A task representing the asynchronous operation.</returns>
        private async Task FindPrompt(string userPrompt)
        {
            var args = new AssistViewPromptRequestedEventArgs();
            if (PromptRequested.HasDelegate)
            {
                // These flags are set only when a handler exists. Without PromptRequested, no
                // prompt is added, and the state below is simply reset.
                isLoaded = true;
                isFileUploadedInFooter = false;
                // Blocks the next parameter sync, so a parent re-render caused by the handler does
                // not overwrite Prompt or the suggestions. The flag is cleared again at the end of
                // this method.
                shouldRestrictValueUpdate = true;
                stopBtnClass = "e-btn-active";
                args = new AssistViewPromptRequestedEventArgs()
                {
                    Cancel = false,
                    Response = string.Empty,
                    Prompt = userPrompt,
                    PromptSuggestions = PromptSuggestions,
                    ResponseToolbarItems = (responseToolbarView != null && responseToolbarItemViewTemplate != null && responseToolbarItemViewTemplate.Count > 0) ? responseToolbarItemViewTemplate : new List<AssistViewToolbarItem>()
                };
                // Add the AssistViewPrompt with uploaded Files to the Prompts
                var promptWithFiles = new AssistViewPrompt
                {
                    Prompt = userPrompt,
                    AttachedFiles = new List<Syncfusion.Blazor.Inputs.FileInfo>(UploadedFiles)
                };

                // The prompt is added before PromptRequested is awaited, so the user's message is
                // already listed while the response loads. AttachedFiles gets its own copy because
                // UploadedFiles is cleared at the end of this method.
                Prompts.Add(promptWithFiles);
                await ScrollToBottomAsync();
                await PromptRequested.InvokeAsync(args);
                if (userPrompt != Prompt)
                {
                    // Edit available suggestion based on user changes
                    isSuggestionClicked = false;
                }
                if (args.Cancel)
                {
                    // A canceled request leaves the prompt without a response.
                    promptWithFiles.Response = string.Empty;
                }
                else
                {
                    // If StopResponse ran while PromptRequested was awaited, the handler's
                    // response is dropped and the prompt keeps whatever it already holds.
                    if (!shouldStopResponse)
                    {
                        // A response that is already on the prompt is kept unless the handler also
                        // returned a non-empty args.Response. So a reply pushed through
                        // UpdateResponseAsync while the handler ran survives an empty
                        // args.Response.
                        if (string.IsNullOrEmpty(promptWithFiles.Response) || args.Response?.Length > 0)
                        {
                            promptWithFiles.Response = args.Response;
                        }
                    }
                }
            }

            // This reset runs whether or not a handler was invoked. It ends loading, restores
            // suggestions and clears every one-shot flag so the next prompt starts clean.
            isLoaded = false;
            stopBtnClass = string.Empty;
            showPromptSuggestion = true;
            // New suggestions from the handler replace the displayed ones only when the response
            // was not stopped and at least one suggestion was returned.
            if (!shouldStopResponse && args.PromptSuggestions != null && args.PromptSuggestions.Count > 0)
            {
                providedSuggestions = args.PromptSuggestions;
            }
            isEditIconClicked = false;
            shouldRestrictValueUpdate = false;
            shouldStopResponse = false;
            UploadedFiles.Clear();
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Gets or sets the child content of the component.
        /// </summary>
        [Parameter]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public RenderFragment ChildContent { get; set; }

        /// <summary>
        /// Represents a callback method that is triggered when a prompt is requested.
        /// </summary>
        /// <remarks>This property is used to specify a method that will be invoked with the details of
        /// the prompt request. The callback receives an instance of <see
        /// cref="AssistViewPromptRequestedEventArgs"/>, which contains information about the user's request.  This
        /// allows developers to respond to prompts dynamically, such as generating content or handling user
        /// input.</remarks>
        [Parameter]
        public EventCallback<AssistViewPromptRequestedEventArgs> PromptRequested { get; set; }

        /// <summary>
        /// Gets the event callback that is invoked when the prompt is changed.
        /// </summary>
        [Parameter]
        public EventCallback<string> PromptChanged { get; set; }

        /// <summary>
        /// The event is triggered when the component is rendered.
        /// </summary>
        [Parameter]
        public EventCallback<object> Created { get; set; }

        /// <summary>
        /// Represents an event callback that is invoked when a response from an assistant is stopped.
        /// </summary>
        /// <remarks>This event can be used to handle scenarios where the response generation is halted,
        /// allowing for custom behavior or logging.</remarks>
        [Parameter]
        public EventCallback<ResponseStoppedEventArgs> ResponseStopped { get; set; }

        /// <summary>
        /// Triggers before uploading the file to the server.
        /// </summary>
        [Parameter]
        public EventCallback<Syncfusion.Blazor.Inputs.UploadingEventArgs> AttachmentUploadStart { get; set; }

        /// <summary>
        /// Triggers when files are selected by the users either by browsing or drag and drop.
        /// </summary>
        [Parameter]
        public EventCallback<Syncfusion.Blazor.Inputs.UploadChangeEventArgs> AttachmentUploadChange { get; set; }

        /// <summary>
        /// Triggers when the file successfully upload to the server.
        /// </summary>
        [Parameter]
        public EventCallback<Syncfusion.Blazor.Inputs.SuccessEventArgs> AttachmentUploadSuccess { get; set; }

        /// <summary>
        /// Triggers when the file upload to the server failed.
        /// </summary>
        [Parameter]
        public EventCallback<Syncfusion.Blazor.Inputs.FailureEventArgs> AttachmentUploadFailed { get; set; }

        /// <summary>
        /// Triggers when the file is removed from the Upload list.
        /// </summary>
        [Parameter]
        public EventCallback<Syncfusion.Blazor.Inputs.RemovingEventArgs> AttachmentRemoved { get; set; }

        /// <summary>
        /// Handles the click event for the Header view.
        /// </summary>
        /// <param name="args">The event arguments for the click event.</param>
        private async Task OnToolbarHeaderClick(ClickEventArgs args)
        {
            if (args.Item.HtmlAttributes != null && args.Item.HtmlAttributes.TryGetValue("data-index", out var attributeValue))
            {
                // Takes the trailing digits of the data-index attribute. Example: "view-12" gives
                // view index 12. A value without trailing digits is ignored.
                string pattern = @"\d+$";
                Match match = Regex.Match(attributeValue.ToString() ?? string.Empty, pattern);
                if (match.Success && int.TryParse(match.Value, out int viewIndex))
                {
                    ActiveView = viewIndex;
                    await ActiveViewChanged.InvokeAsync(ActiveView);
                    // The script handlers are unbound and then rebound after the view switch, so
                    // the active view's code blocks and text area are wired exactly once.
                    await Task.Delay(10);
                    await InvokeMethod("sfBlazor.AIAssistView.unBindPreTagCopy", dataId);
                    await InvokeMethod("sfBlazor.AIAssistView.bindPreTagCopy", dataId);
                    await InvokeMethod("sfBlazor.AIAssistView.unBindTextAreaEvent", dataId);
                    await InvokeMethod("sfBlazor.AIAssistView.bindTextAreaEvent", dataId);
                }
            }
        }

        /// <summary>
        /// Handles the click event of items in the Assistview Toolbar.
        /// </summary>
        /// <param name="args">The event data for the click event.</param>
        private async Task AssistViewToolbarItemClick(ClickEventArgs args)
        {
            if (assistToolbarView != null)
            {
                if (assistToolbarView.ItemClicked.HasDelegate)
                {
                    AssistViewToolbarItemClickedEventArgs eventArgs = new AssistViewToolbarItemClickedEventArgs
                    {
                        Item = new AssistViewToolbarItem()
                        {
                            IconCss = args.Item.PrefixIcon,
                            Text = args.Item.Text,
                            Type = args.Item.Type,
                            Visible = args.Item.Visible,
                            Disabled = args.Item.Disabled,
                            Tooltip = args.Item.TooltipText,
                            CssClass = args.Item.CssClass,
                            Template = args.Item.Template,
                            TabIndex = args.Item.TabIndex
                        },
                        Event = args.OriginalEvent,
                        Cancel = args.Cancel,
                    };
                    await assistToolbarView.ItemClicked.InvokeAsync(eventArgs);
                }
            }
        }
        /// <summary>
        /// Gets the icon class based on the interaction state of the response toolbar.
        /// </summary>
        /// <param name="Item">The AssistViewToolbarItem representing the toolbar item.</param>
        /// <param name="Prompt">The AssistViewPrompt containing response interaction information.</param>
        /// <returns>The updated icon class based on the interaction state.</returns>
        internal static string GetIconClass(AssistViewToolbarItem Item, AssistViewPrompt Prompt)
        {

            if (Item.IconCss == "e-icons e-assist-like-filled" || Item.IconCss == "e-icons e-assist-like")
            {
                // Like is filled only when IsResponseHelpful is true. Both null and false show the
                // outline icon.
                if (!Prompt.IsResponseHelpful.GetValueOrDefault())
                {
                    return "e-icons e-assist-like";
                }
                else
                {
                    return "e-icons e-assist-like-filled";
                }
            }
            else if (Item.IconCss == "e-icons e-assist-dislike-filled" || Item.IconCss == "e-icons e-assist-dislike")
            {
                // Dislike is filled only when IsResponseHelpful is false. Both null and true show
                // the outline icon.
                if (Prompt.IsResponseHelpful != false)
                {
                    return "e-icons e-assist-dislike";
                }
                else
                {
                    return "e-icons e-assist-dislike-filled";
                }
            }

            // Any item other than like or dislike keeps its own icon class.
            return Item.IconCss;
        }
        internal AssistViewToolbarItem? GetToolbarItemState(int promptIndex, int itemIndex, string value)
        {
            var currentStateDictionary = value == "prompt" ? promptToolbarItemsState : responseToolbarItemsState;
            var key = $"{value}-{promptIndex}";
            // Returns null when the prompt has no stored state yet or itemIndex is past the end of
            // its list.
            if (currentStateDictionary.TryGetValue(key, out var state) && itemIndex < state.Count)
            {
                return state[itemIndex];
            }
            return null;
        }

        private async Task HandlePromptToolbarItemInteraction(ClickEventArgs args, string promptText, int promptIndex, int itemIndex)
        {
            // Toolbar actions must not trigger the Prompt and suggestion sync on the render they
            // cause.
            shouldRestrictValueUpdate = true;
            if (args.Item.PrefixIcon == "e-icons e-assist-copy")
            {
                await InvokeMethod("sfBlazor.AIAssistView.copyHandler", promptText);
                await UpdateIcon(promptIndex, itemIndex, "prompt");
            }
            if (args.Item.PrefixIcon == "e-icons e-assist-edit")
            {
                // Editing copies the prompt's text into the footer and hides the suggestions.
                // isEditIconClicked keeps the parameter sync from replacing this text until the
                // next request completes.
                isEditIconClicked = true;
                isSuggestionClicked = false;
                showPromptSuggestion = false;
                _prompt = Prompt = textAreaValue = promptText;
                var data = new Dictionary<string, object>{
                { "dataId", dataId },
                { "value", promptText }
            };
                await InvokeMethod("sfBlazor.AIAssistView.updateFooterValue", data);
                await updateTextAreaHeight();
                await HandleFooterFocus();
            }
        }

        private async Task HandleResponseToolbarItemInteraction(ClickEventArgs args, AssistViewPrompt PromptData, int responseIndex, int itemIndex)
        {
            shouldRestrictValueUpdate = true;
            var iconCSS = args.Item.PrefixIcon;

            var isLikeInteracted = (iconCSS == "e-icons e-assist-like-filled" || iconCSS == "e-icons e-assist-like");
            var isDislikeInteracted = (iconCSS == "e-icons e-assist-dislike-filled" || iconCSS == "e-icons e-assist-dislike");

            if (iconCSS == "e-icons e-assist-copy")
            {
                await InvokeMethod("sfBlazor.AIAssistView.copyHandler", PromptData.Response);
                await UpdateIcon(responseIndex, itemIndex, "response");
            }
            else if (isLikeInteracted || isDislikeInteracted)
            {
                // Each vote toggles a three-state value. Like sets true, or back to null if it was
                // already true. Dislike sets false, or back to null if it was already false.
                // Example: true, then Like, gives null; true, then Dislike, gives false.
                // GetIconClass draws the icons from this value.
                Prompts[responseIndex].IsResponseHelpful = isLikeInteracted ? PromptData.IsResponseHelpful != true ? true : null : PromptData.IsResponseHelpful != false ? false : null;
            }
        }

        private async Task UpdateIcon(int promptIndex, int itemIndex, string value)
        {
            var toolbarItemsStateDictionary = value == "prompt" ? promptToolbarItemsState : responseToolbarItemsState;

            if (toolbarItemsStateDictionary.TryGetValue($"{value}-{promptIndex}", out var toolbarItemsState))
            {
                // The items are copied into a new list before the copy icon is swapped. The stored
                // list can be the shared template list, and changing it in place would change
                // every prompt's toolbar.
                var individualItemsList = toolbarItemsState.Select(item => new AssistViewToolbarItem
                {
                    IconCss = item.IconCss,
                    Text = item.Text,
                    Tooltip = item.Tooltip,
                    Disabled = item.Disabled,
                    Visible = item.Visible,
                    TabIndex = item.TabIndex
                }).ToList();

                // itemIndex must lie within the stored list; the indexer throws otherwise.
                var currentItem = individualItemsList[itemIndex];

                // Only the copy item changes. It shows the check icon for about one second, then
                // reverts to the copy icon.
                if (currentItem.IconCss == "e-icons e-assist-copy")
                {
                    var copyIcon = new AssistViewToolbarItem
                    {
                        IconCss = "e-icons e-assist-check",
                        Text = currentItem.Text,
                        Tooltip = currentItem.Tooltip,
                        Disabled = currentItem.Disabled,
                        Visible = currentItem.Visible,
                        TabIndex = currentItem.TabIndex
                    };

                    individualItemsList[itemIndex] = copyIcon;
                    toolbarItemsStateDictionary[$"{value}-{promptIndex}"] = individualItemsList;
                    await RefreshView();

                    //This delay ensures the 'copyIcon' is displayed for the specified duration after it's been copied to the clipboard.
                    await Task.Delay(1000);

                    var resetIcon = new AssistViewToolbarItem
                    {
                        IconCss = "e-icons e-assist-copy",
                        Text = currentItem.Text,
                        Tooltip = currentItem.Tooltip,
                        Disabled = currentItem.Disabled,
                        Visible = currentItem.Visible,
                        TabIndex = currentItem.TabIndex
                    };

                    individualItemsList[itemIndex] = resetIcon;
                    toolbarItemsStateDictionary[$"{value}-{promptIndex}"] = individualItemsList;
                    // Set again because the refresh before the one-second delay already used up
                    // the earlier flag. This refresh must not resync Prompt either.
                    shouldRestrictValueUpdate = true;
                    await RefreshView();
                }
            }
        }

        internal async Task PromptViewToolbarItemClick(ClickEventArgs args, string promptText, int promptIndex, int itemIndex)
        {
            if (promptToolbarView != null && promptToolbarView.ItemClicked.HasDelegate)
            {
                AssistViewToolbarItemClickedEventArgs eventArgs = new AssistViewToolbarItemClickedEventArgs
                {
                    Item = new AssistViewToolbarItem
                    {
                        IconCss = args.Item.PrefixIcon,
                        Text = args.Item.Text,
                        Type = args.Item.Type,
                        Visible = args.Item.Visible,
                        Disabled = args.Item.Disabled,
                        Tooltip = args.Item.TooltipText,
                        CssClass = args.Item.CssClass,
                        Template = args.Item.Template,
                        TabIndex = args.Item.TabIndex,
                    },
                    Event = args.OriginalEvent,
                    Cancel = args.Cancel,
                    DataIndex = promptIndex
                };
                await promptToolbarView.ItemClicked.InvokeAsync(eventArgs);
                // The ItemClicked handler can cancel the built-in copy or edit action. Without a
                // handler, the built-in action always runs.
                if (!eventArgs.Cancel)
                {
                    await HandlePromptToolbarItemInteraction(args, promptText, promptIndex, itemIndex);
                }
            }
            else
            {
                await HandlePromptToolbarItemInteraction(args, promptText, promptIndex, itemIndex);
            }
        }

        internal async Task ResponseViewToolbarItemClick(ClickEventArgs args, AssistViewPrompt PromptData, int responseIndex, int itemIndex)
        {
            if (responseToolbarView != null)
            {
                if (responseToolbarView.ItemClicked.HasDelegate)
                {
                    AssistViewToolbarItemClickedEventArgs eventArgs = new AssistViewToolbarItemClickedEventArgs
                    {
                        Item = new AssistViewToolbarItem()
                        {
                            IconCss = args.Item.PrefixIcon,
                            Text = args.Item.Text,
                            Type = args.Item.Type,
                            Visible = args.Item.Visible,
                            Disabled = args.Item.Disabled,
                            Tooltip = args.Item.TooltipText,
                            CssClass = args.Item.CssClass,
                            Template = args.Item.Template,
                            TabIndex = args.Item.TabIndex
                        },
                        Event = args.OriginalEvent,
                        Cancel = args.Cancel,
                        DataIndex = responseIndex
                    };
                    await responseToolbarView.ItemClicked.InvokeAsync(eventArgs);

                    // As with the prompt toolbar, a canceled click skips the built-in copy or
                    // vote. No handler means the built-in action always runs.
                    if (!eventArgs.Cancel)
                    {
                        await HandleResponseToolbarItemInteraction(args, PromptData, responseIndex, itemIndex);
                    }
                }
                else
                {
                    await HandleResponseToolbarItemInteraction(args, PromptData, responseIndex, itemIndex);
                }
            }
            else
            {
                await HandleResponseToolbarItemInteraction(args, PromptData, responseIndex, itemIndex);
            }
        }

        /// <summary>
        /// Refreshes the view.
        /// </summary>
        private async Task RefreshView()
        {
            await InvokeAsync(StateHasChanged);
        }

        internal async Task UpdateViewProperties(AssistView view)
        {
            assistviewTemplate = view;
            await RefreshView();
        }

        internal async Task UpdateAssistToolbarItemViewTemplate(AssistViewToolbarItem view)
        {
            assistToolbarItemViewTemplate.Add(view);
            await RefreshView();
        }

        internal async Task UpdateAIAssistToolbarView(AssistViewToolbar view)
        {
            assistToolbarView = view;
            await RefreshView();
        }

        internal async Task UpdateCustomViewProperties(CustomView view)
        {
            customViewTemplate.Add(view);
            await RefreshView();
        }

        internal async Task UpdatePromptToolbarView(PromptToolbar view)
        {
            promptToolbarView = view;
            await RefreshView();
        }

        internal async Task UpdatePromptToolbarViewTemplate(PromptToolbarItem view)
        {
            promptToolbarItemViewTemplate.Add(view);
            await RefreshView();
            // The toolbar state is rebuilt after each registered item, so existing prompts pick up
            // the custom items.
            UpdateToolbarItems("prompt");
        }

        internal async Task UpdateResponseToolbarView(ResponseToolbar view)
        {
            responseToolbarView = view;
            await RefreshView();
        }

        internal async Task UpdateResponseToolbarViewTemplate(ResponseToolbarItem view)
        {
            responseToolbarItemViewTemplate.Add(view);
            await RefreshView();
            UpdateToolbarItems("response");
        }

        /// <summary>
        /// Executes a prompt and updates the AI response view based on the user input.
        /// </summary>
        public async Task ExecutePromptAsync(string Prompt)
        {
            // Empty or null prompts are ignored. A programmatic prompt does not count as a footer
            // attachment send.
            if (!string.IsNullOrEmpty(Prompt))
            {
                isFileUploadedInFooter = false;
                await FindPrompt(Prompt);
                if (UploadedFiles.Count > 0)
                {
                    isFileUploadedInFooter = true;
                }
            }
        }

        /// <summary>
        /// Scrolls to the bottom of the AIAssistView componentand asynchronously pauses execution until the operation is complete.
        /// </summary>
        public async Task ScrollToBottomAsync()
        {
            await InvokeMethod("sfBlazor.AIAssistView.updateScrollPosition", dataId);
        }

        /// <summary>
        /// Updates the response text for the last item in the AIAssistView component.
        /// </summary>
        public async Task UpdateResponseAsync(string response)
        {
            // Only the last prompt is updated, and loading ends. With no prompts, nothing happens.
            if (Prompts.Count != 0)
            {
                int count = Prompts.Count - 1;
                isLoaded = false;
                Prompts[count].Response = response;
                await InvokeAsync(StateHasChanged);
            }
        }
    }
}
