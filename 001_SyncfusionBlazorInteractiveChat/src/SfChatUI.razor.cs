/*
 * Renders a chat panel: a header with an optional toolbar, a pinned-message bar, a virtualized
 * list of messages grouped by consecutive author, a typing indicator, suggestion chips, a
 * scroll-down button and a contenteditable footer with mentions. GroupMessages splits Messages
 * into runs by author ID, with a parallel list of per-message toolbar items, and LoadMessages
 * copies all runs, or only the newest ones when LoadOnDemand is on, into
 * LoadingGroupedMessageAndToolbar.Data, which Virtualize renders. Scrolling, measuring, copying
 * and reading the editor text are done by client script functions keyed by dataId, so the
 * initialize call in the first OnAfterRenderAsync must come before the rest. Sending turns mention
 * chips into numbered placeholders, lets the MessageSend handler edit or cancel the message, then
 * clears the footer and scrolls down. Header and message toolbar definitions reach the component
 * through the internal Update methods on the cascaded instance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Ganss.Xss;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Web.Virtualization;
using Microsoft.JSInterop;
using Syncfusion.Blazor;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.DropDowns;
using Syncfusion.Blazor.Internal;
using Syncfusion.Blazor.Navigations;
using Syncfusion.Blazor.Spinner;
using Syncfusion.Blazor.SplitButtons;

namespace Syncfusion.Blazor.InteractiveChat
{
    /// <summary>
    /// The <c>SfChatUI</c> represents a chat component that displays the messages exchanged between users.
    /// It supports replies, pinned messages, mentions, suggestions, typing indicators and on-demand loading of messages.
    /// </summary>
    public class SfChatUI: SfBaseComponent
    {
        /// <summary>
        /// Specifies the unique identifier for the chat-ui element.
        /// </summary>
        [Parameter]
        public string ID { get; set; } = string.Empty;

        /// <summary>
        /// Base classes of the root element; OnParametersSetAsync rebuilds containerClass from this
        /// on every parameter set, appending CssClass and the RTL class when they apply.
        /// </summary>
        private const string CONTAINER = "e-control e-chat-ui e-lib";
        private const string SPACE = " ";
        private const string FOOTERTEMPLATECLASS = "e-footer-template";
        private const string TYPINGUSERSTEMPLATECLASS = "e-typing-indicator-template";
        private const string RTL = "e-rtl";
        /// <summary>
        /// Header toolbar items added one at a time by UpdateChatToolbarItem;
        /// RenderHeaderToolbarItems turns each into a ToolbarItem, and repeated calls add repeated
        /// entries.
        /// </summary>
        internal List<HeaderToolbarItem> chatToolbarItems { get; set; } = new ();
        /// <summary>
        /// Declared message toolbar items used as templates: GetMessageOptionsToolbarItems copies
        /// them for every message, and when this list is empty the four built-in actions (copy,
        /// reply, pin, delete) are used instead.
        /// </summary>
        internal List<MessageToolbarItem> messageOptionsToolbarItems { get; set; } = new ();
        /// <summary>
        /// Set by UpdateChatHeaderToolbar; the header toolbar is rendered only when this is
        /// non-null, and its ItemClicked callback receives header clicks.
        /// </summary>
        internal HeaderToolbar? chatHeaderToolbar { get; set; }
        /// <summary>
        /// Set by UpdateMessageToolbar; supplies the message toolbar width and the ItemClicked
        /// callback that can cancel the built-in copy, delete, pin and reply actions.
        /// </summary>
        internal MessageToolbar? messageOptionsToolbar { get; set; }
        private string containerClass = string.Empty;
        /// <summary>
        /// CSS class added to the typing indicator once a TypingUsersTemplate is supplied; it is
        /// set in OnParametersSetAsync and never cleared there.
        /// </summary>
        private string typingUsersTemplate = string.Empty;
        /// <summary>
        /// Last footer text read from the client by MessageChanged; MessageSent builds the message
        /// from it, the send icon is "enabled" only while it is non-empty, and it is emptied after
        /// each send.
        /// </summary>
        private string textAreaValue = string.Empty;
        /// <summary>
        /// Class on the editor that updateTextAreaHeight switches between show-scrollbar and
        /// hide-scrollbar from the client's answer.
        /// </summary>
        private string scrollbarDisplay { get; set; } = "hide-scrollbar";
        /// <summary>
        /// Generated id that keys every client script call for this instance; unlike ID it is never
        /// supplied by the caller, so two components with the same ID still get separate client
        /// state.
        /// </summary>
        private string dataId = string.Empty;
        private string chatUiStyles = string.Empty;
        /// <summary>
        /// Number of viewport heights worth of groups to load; it starts at 3 and OnScroll adds 3
        /// each time more history is loaded at the top.
        /// </summary>
        private int multiplier { get; set; } = 3;
        /// <summary>
        /// Assumed pixel height of one group, used to turn a viewport height into a group count.
        /// </summary>
        private int messageItemSize { get; set; } = 60;
        /// <summary>
        /// Number of groups LoadMessages loads when LoadOnDemand is on, computed as viewportHeight
        /// * multiplier / messageItemSize; for a 600 px viewport, 600 * 3 / 60 = 30 groups.
        /// LoadMessages lowers it to the number of groups when fewer exist.
        /// </summary>
        private int loadingMessagesLimit { get; set; }
        /// <summary>
        /// Stays 0 until the first render reads it from the client, so any limit computed before
        /// then is 0.
        /// </summary>
        private int viewportHeight { get; set; }
        private const string SHOWARROW = "e-arrowdown-show";
        private const string HIDEARROW = "e-arrowdown-hide";
        private const string SHOWSUGGESTIONS = "e-show-suggestions";
        private const string HIDESUGGESTIONS = "e-hide-suggestions";
        /// <summary>
        /// Id of the typing and suggestions area, built from ID; fabTargetID is the same id as a
        /// CSS selector so the scroll-down button is placed inside that area.
        /// </summary>
        private string typingSuggestionsID = string.Empty;
        private string fabTargetID = string.Empty;
        private ElementReference chatUIElementReference;
        /// <summary>
        /// Internal copy of AutoScrollToBottom, compared through NotifyPropertyChanges so a change
        /// of the parameter can trigger a scroll.
        /// </summary>
        private bool autoScrollToBottom { get; set; }
        /// <summary>
        /// Timestamp of the last message rendered; RenderMessageGroup compares the next group's
        /// first message with it to decide on a time break, so its value depends on the order
        /// groups are rendered.
        /// </summary>
        DateTime? lastMessageTime;
        private bool isFirstRender { get; set; }
        private bool spinnerVisiblity { get; set; }
        /// <summary>
        /// Set for each group at the start of RenderMessageGroup and read again while rendering
        /// that group's items, choosing the right-aligned own-message layout or the other-user
        /// layout.
        /// </summary>
        private bool isCurrentUser { get; set; }
        /// <summary>
        /// Last answer from the client's checkBottom call; it decides whether the scroll-down
        /// button and suggestions are shown.
        /// </summary>
        private bool isBottom { get; set; }
        /// <summary>
        /// Snapshot of Messages taken at initialization and after growth is seen;
        /// UpdateScrollBehavior compares its count with Messages to notice new messages.
        /// </summary>
        private List<ChatMessage> messages { get; set; } = new List<ChatMessage>();
        /// <summary>
        /// Cancel flag from the last MessageSend event; while it is true, UpdateScrollBehavior
        /// neither scrolls nor refreshes the snapshot.
        /// </summary>
        private bool IsCancel { get; set; }
        /// <summary>
        /// Runs of consecutive messages with the same author ID, rebuilt from scratch by
        /// GroupMessages; GroupedToolbarItems holds the matching toolbar lists at the same indices.
        /// </summary>
        private List<List<ChatMessage>> groupedMessages = new List<List<ChatMessage>>();
        private bool isFocused { get; set; }
        /// <summary>
        /// Class for the scroll-down button: SHOWARROW when new messages from others arrive out of
        /// view, HIDEARROW once the view reaches the bottom.
        /// </summary>
        private string dropdownButtonClass = HIDEARROW;
        /// <summary>
        /// True while the footer shows a reply preview; MessageSent attaches footerRepliedMessage
        /// only while this is set.
        /// </summary>
        private bool isMessageReplied { get; set; }
        /// <summary>
        /// IsPinned controls whether the pinned bar is displayed and PinnedMessageModel is the
        /// message it shows; pinning, unpinning and rendering a pinned message all update both.
        /// </summary>
        private bool IsPinned { get; set; }
        private ChatMessage? PinnedMessageModel { get; set; }
        /// <summary>
        /// Suggestions are hidden while the view is away from the bottom and shown again when it
        /// returns.
        /// </summary>
        private string suggestionsClass = "e-show-suggestions";
        /// <summary>
        /// Running count of messages rendered in the current pass, reset to 0 by
        /// RenderMessageWrapper; it supplies the group key and the Index given to MessageTemplate.
        /// </summary>
        private int messageIndex;
        /// <summary>
        /// Last seen ShowFooter value, used to notice when the footer is switched so the client can
        /// be told to rebind the editor.
        /// </summary>
        private bool isFooter { get; set; }
        /// <summary>
        /// Built up token by token: template or focus-wave-effect once per component, "focused"
        /// while the editor has focus, "expanded" while the client reports an expanded editor. Each
        /// add checks Contains first so tokens are not repeated.
        /// </summary>
        private string FooterClass { get; set; } = "e-footer";
        /// <summary>
        /// Author of the most recently grouped or appended message; GroupMessages and AddNewMessage
        /// compare the next author's ID with it to decide whether to extend the last group.
        /// </summary>
        private UserModel? lastAddedMessageUser { get; set; }
        /// <summary>
        /// Reply preview shown in the footer, filled by UpdateFooterReplyWrapper from the message
        /// being replied to.
        /// </summary>
        private MessageReplyModel footerRepliedMessage { get; set; } = new MessageReplyModel();
        /// <summary>
        /// Debounce state for hover: each mouse event stores the message id and direction here and
        /// restarts the timer, so only the last event within 30 ms reaches the client.
        /// </summary>
        private System.Threading.Timer? _hoverTimer;
        private string? _pendingMessageId;
        private bool _pendingIsMouseOver;

        /// <summary>
        /// Toolbar item of the currently pinned message, whose icon is set back to "Pin" when
        /// another message is pinned or the message is unpinned. It starts as a fresh item so the
        /// null check in HandleMessagePin passes on the first pin.
        /// </summary>
        private MessageToolbarItem? previousPinnedToolbar { get; set; } = new MessageToolbarItem();

        /// <summary>
        /// Per-group, per-message toolbar lists: [g][m] holds the items for message m of group g in
        /// groupedMessages, and LoadMessages pairs them by index.
        /// </summary>
        private List<List<List<MessageToolbarItem>>> GroupedToolbarItems { get; set; } = new List<List<List<MessageToolbarItem>>>();


        /// <summary>
        /// Defines the collection of chat messages displayed in the UI.
        /// Each message can include its content, author, timestamp, and status.
        /// </summary>
        [Parameter]
        public List<ChatMessage> Messages { get; set; } = new List<ChatMessage>();

        /// <summary>
        /// Defines the current user's details.
        /// Typically includes the user's ID, name, and avatar image or initials.
        /// </summary>
        [Parameter]
        public UserModel User { get; set; } = new UserModel();

        /// <summary>
        /// Defines the list of users who are currently typing.
        /// This list is used to update the UI indicator dynamically.
        /// </summary>
        [Parameter]
        public List<UserModel> TypingUsers { get; set; } = new List<UserModel>();

        /// <summary>
        /// Specifies the timestamp format for displaying when messages were sent (e.g., "hh:mm tt").
        /// This format is shared across all messages unless overridden individually.
        /// </summary>
        [Parameter]
        public string TimestampFormat { get; set; } = string.Empty;

        /// <summary>
        /// Specifies whether the timestamp should be shown for messages.
        /// When true, the timestamp will be shown for each message.
        /// </summary>
        [Parameter]
        public bool ShowTimestamp { get; set; } = true;

        /// <summary>
        /// Specifies whether to display timebreak separators between messages.
        /// When true, messages sent on different dates are separated with a timebreak element.
        /// </summary>
        [Parameter]
        public bool ShowTimeBreak { get; set; }

        /// <summary>
        /// Specifies whether the chat should automatically scroll to the most recent message
        /// when new messages appear. When true, the view scrolls to the bottom on new message events.
        /// </summary>
        [Parameter]
        public bool AutoScrollToBottom { get; set; }

        /// <summary>
        /// Defines the title text displayed in the chat UI header section.
        /// </summary>
        [Parameter]
        public string HeaderText { get; set; } = "Chat";

        /// <summary>
        /// Specifies whether background messages should be loaded on scroll for performance optimization.
        /// When true, only visible messages are loaded initially and more are loaded as the user scrolls up.
        /// </summary>
        [Parameter]
        public bool LoadOnDemand { get; set; }

        /// <summary>
        /// Specifies the height of the chat UI container (e.g., "500px", "100%").
        /// </summary>
        [Parameter]
        public string Height { get; set; } = "100%";

        /// <summary>
        /// Specifies the width of the chat UI container (e.g., "500px", "100%").
        /// </summary>
        [Parameter]
        public string Width { get; set; } = "100%";

        /// <summary>
        /// Specifies the CSS classes for a custom icon displayed in the chat header.
        /// </summary>
        [Parameter]
         public string HeaderIconCss { get; set; } = string.Empty;

        /// <summary>
        /// Specifies the placeholder text for the input field in the chat UI footer.
        /// </summary>
        [Parameter]
        public string Placeholder { get; set; } = "Type your message…";

        /// <summary>
        /// Specifies the custom CSS class to be applied to the chat UI container.
        /// </summary>
        [Parameter]
        public string CssClass { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets a value indicating whether header should be shown or not in chat UI.
        /// </summary>
        [Parameter]
        public bool ShowHeader { get; set; } = true;

        /// <summary>
        /// Gets or sets a value indicating whether EnableCompact mode for the chat UI.
        /// </summary>
        [Parameter]
        public bool EnableCompactMode { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether footer should be shown or not in chat UI.
        /// </summary>
        [Parameter]
        public bool ShowFooter { get; set; } = true;

        /// <summary>
        /// Gets or sets a value indicating whether RTL preference for the chat UI.
        /// </summary>
        [Parameter]
        public bool EnableRtl { get; set; }

        /// <summary>
        /// Defines a list of predefined suggestion strings displayed in the suggestions section of the chat UI.
        /// </summary>
        [Parameter]
        public List<string> Suggestions { get; set; } = new List<string>();

        /// <summary>
        /// Defines a list of users that can be mentioned within the chat. When enabled, users can be mentioned by typing the character defined in the MentionChar property followed by the mention text, e.g. “@John”.
        /// </summary>
        [Parameter]
        public List<UserModel>? MentionUsers { get; set; }

        /// <summary>
        /// Specifies the charecter for triggering mention popup.
        /// </summary>
        [Parameter]
        public char MentionChar { get; set; } = '@';

        /// <summary>
        /// Gets or sets a value which specifies the child content which binded with chat UI component.
        /// </summary>
        [Parameter]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public RenderFragment? ChildContent { get; set; }

        /// <summary>
        /// Defines the custom element will be placed the below the chat content and above the footer.
        /// </summary>
        [Parameter]
        public RenderFragment? FooterTemplate { get; set; }

        /// <summary>
        /// Defines a custom element rendered for each suggestion item in the suggestions section.
        /// </summary>
        [Parameter]
        public RenderFragment<SuggestionTemplateContext>? SuggestionTemplate { get; set; }

        /// <summary>
        /// Defines a custom element to display for the typing-users.
        /// </summary>
        [Parameter]
        public RenderFragment<TypingUsersTemplateContext>? TypingUsersTemplate { get; set; }

        /// <summary>
        /// Defines a custom element rendered for each chat message item, allowing full customization of message layout, styling (CSS/SCSS), and behaviors.
        /// </summary>
        [Parameter]
        public RenderFragment<MessageTemplateContext>? MessageTemplate { get; set; }

        /// <summary>
        /// Defines a custom element rendered at the top position of the chat UI, shown before any message items are loaded or displayed.
        /// </summary>
        [Parameter]
        public RenderFragment? EmptyChatTemplate { get; set; }

        /// <summary>
        /// Defines a custom element used to render time break separators between message items.
        /// </summary>
        [Parameter]
        public RenderFragment<TimeBreakTemplateContext>? TimeBreakTemplate { get; set; }

        /// <summary>
        /// Triggered when a message has been submitted or sent through the chat UI.
        /// </summary>
        [Parameter]
        public EventCallback<ChatMessageSendEventArgs> MessageSend { get; set; }

        /// <summary>
        /// Triggered when a user typing status has been triggered or changed in the chat UI.
        /// </summary>
        [Parameter]
        public EventCallback<ChatUserTypingEventArgs> UserTyping { get; set; }

        /// <summary>
        /// Triggered after the chat UI and it's client-side modules have been fully created and initialized.
        /// </summary>
        [Parameter]
        public EventCallback<object> Created { get; set; }

        /// <summary>
        /// Triggered before the mention value is selected.
        /// </summary>
        [Parameter]
        public EventCallback<MentionValueSelectingEventArgs<UserModel>> ValueSelecting { get; set; }

        /// <summary>
        /// Localized texts; where it returns null the English text after ?? is used, and
        /// GetTypingUsersText fills the {0}, {1} and {2} markers of its templates.
        /// </summary>
        [Inject]
        internal ISyncfusionStringLocalizer? Localizer { get; set; }

        /// <summary>
        /// OnInitialized asynchronous method for SfChatui class
        /// </summary>
        /// <returns>Task</returns>
        protected override async Task OnInitializedAsync()
        {
            try
            {
                // The generated id is needed first, because ID falls back to it and every later
                // client call is keyed by it.
                dataId = SfBaseUtils.GenerateID("chat-ui");
                await base.OnInitializedAsync();
                // Tells the base component which script module it needs for this component.
                ScriptModules = Internal.SfScriptModules.ChatUI;
                // An empty ID takes the generated id, so ids derived from ID (message ids, editor
                // id, typing area id) always have a non-empty prefix.
                ID = !string.IsNullOrEmpty(ID) ? ID : dataId;
                typingSuggestionsID = "e-chat-fab-" + ID;
                fabTargetID = "#" + typingSuggestionsID;
                // A copy, not the same list, so later additions to Messages by the parent show up
                // as a count difference in UpdateScrollBehavior.
                messages = new List<ChatMessage>(Messages);
                autoScrollToBottom = AutoScrollToBottom;
                isFooter = ShowFooter;

                // Grouping runs here but nothing is loaded for display yet; LoadMessages is first
                // called in OnParametersSetAsync and again after the viewport is measured.
                GroupMessages();
            }
            catch (NullReferenceException ex)
            {
                // Only these two exception types are caught; they are written to the console and
                // initialization stops at the failing step, leaving the remaining fields at their
                // defaults.
                Console.WriteLine("Null reference error occurred: " + ex.Message);
            }
            catch (InvalidOperationException ex)
            {
                Console.WriteLine("Invalid operation error occurred: " + ex.Message);
            }
        }

        /// <inheritdoc/>
        protected override async Task OnParametersSetAsync()
        {
            try
            {
                await base.OnParametersSetAsync();
                // Rebuilt from CONTAINER each time, so removing CssClass or turning RTL off takes
                // effect on the next parameter set.
                containerClass = !string.IsNullOrEmpty(CssClass) ? $"{CONTAINER}{SPACE}{CssClass}" : CONTAINER;

                // RTL applies when either this component or the global service options ask for it.
                if (EnableRtl || SyncfusionService.options.EnableRtl)
                {
                    containerClass += $"{SPACE}{RTL}";
                }

                // FooterClass is appended to rather than rebuilt, so the Contains checks keep each
                // token from repeating; note the else branch also runs when the template class is
                // already present.
                if (FooterTemplate != null && !FooterClass.Contains(FOOTERTEMPLATECLASS, StringComparison.Ordinal))
                {
                        FooterClass += $"{SPACE}{FOOTERTEMPLATECLASS}";
                }
                else
                {
                    FooterClass += !FooterClass.Contains("focus-wave-effect", StringComparison.Ordinal) ? $"{SPACE}focus-wave-effect" : string.Empty;
                }

                if (TypingUsersTemplate != null)
                {
                    typingUsersTemplate = TYPINGUSERSTEMPLATECLASS;
                }

                // A null User is replaced so later comparisons on User.ID and the typing event
                // always have an object to use.
                if (User == null)
                {
                    User = new UserModel();
                }

                // Null entries among the first four typing users are replaced with empty models;
                // rendering reads at most three avatars and the text reads at most the first two
                // names.
                for(int i =0;i < 4 && i< TypingUsers.Count; i++ )
                {
                    if (TypingUsers[i] == null)
                    {
                        TypingUsers[i]= new UserModel();
                    }
                }

                // Must run before the snapshot and the groups are refreshed, because it compares
                // the old snapshot with the new Messages list to detect new messages.
                await UpdateScrollBehavior();
                // A change of ShowFooter adds or removes the editor element, so the client is
                // asked to look up the editor again.
                if (isFooter != ShowFooter)
                {
                    isFooter = ShowFooter;
                    await InvokeMethod("sfBlazor.ChatUI.updateTextAreaEle", new object[] { dataId });
                }

                // Takes the new parameter value; if any property change is then recorded and
                // auto-scroll is on, the view is scrolled to the bottom.
                autoScrollToBottom = NotifyPropertyChanges(nameof(AutoScrollToBottom), AutoScrollToBottom, autoScrollToBottom);

                if (PropertyChanges.Count > 0 && autoScrollToBottom)
                {
                    await activateScrollToBottom();
                }

                // Recomputed with the stored viewport height; before the first render that height
                // is 0, so with LoadOnDemand nothing is loaded until OnAfterRenderAsync measures
                // it.
                loadingMessagesLimit = viewportHeight * multiplier / messageItemSize;

                // Regrouping on every parameter set picks up messages the parent added or removed
                // in place in the same list instance.
                GroupMessages();
                LoadMessages();

                chatUiStyles = $"width:{Width};height:{Height}";
            }
            catch (InvalidOperationException ex)
            {
                Console.WriteLine("Invalid operation error occurred: " + ex.Message);
            }
        }

        /// <inheritdoc/>
        protected async override Task OnAfterRenderAsync(bool firstRender)
        {
            try
            {
                await base.OnAfterRenderAsync(firstRender);
                // One-time client setup: the element, the .NET reference and the editor id are
                // handed to the script before any other client call depends on them.
                if (firstRender)
                {
                    isFirstRender = true;
                    // textAreaID must equal the id given to the footer editor in RenderFooter, ID
                    // + "-chatTextContainer"; messageTemplate tells the script whether messages
                    // use a custom template.
                    Dictionary<string, object> chatUIObject = new Dictionary<string, object>
                    {
                        { "dataId", dataId },
                        { "element", chatUIElementReference },
                        { "dotNetRef", DotnetObjectReference },
                        { "textAreaID", ID + "-chatTextContainer" },
                        { "messageTemplate", MessageTemplate != null }
                    };
                    await InvokeMethod("sfBlazor.ChatUI.initialize", new object[] { chatUIObject });

                    // Viewport height in pixels; with the default multiplier of 3 and group size
                    // of 60, a 480 px viewport gives 480 * 3 / 60 = 24 groups.
                    viewportHeight = await InvokeMethod<int>("sfBlazor.ChatUI.getViewportHeight", false, new object[] { dataId });
                    loadingMessagesLimit = viewportHeight * multiplier / messageItemSize;

                    // Groups are rebuilt and loaded again now that the limit reflects the real
                    // viewport, then a render is queued and the view is scrolled to the newest
                    // message.
                    GroupMessages();
                    LoadMessages();
                    await InvokeAsync(StateHasChanged);
                    await activateScrollToBottom();

                    // Created is raised once, after the client setup, the first load and the
                    // scroll request.
                    if (Created.HasDelegate)
                    {
                        await Created.InvokeAsync();
                    }
                }
                else
                {
                    isFirstRender = false;
                }
            }
            catch (InvalidOperationException ex)
            {
                Console.WriteLine("Invalid operation error occurred: " + ex.Message);
            }
            catch (NullReferenceException ex)
            {
                Console.WriteLine("Null reference error occurred: " + ex.Message);
            }
            catch (TimeoutException ex)
            {
                Console.WriteLine("TimeoutException occurred: " + ex.Message);
            }
        }

        /// <summary>
        /// Releases the base component, then asks the client to tear down its state for this dataId
        /// only if the component was rendered; as async void, callers do not wait for the client
        /// call.
        /// </summary>
        internal override async void ComponentDispose()
        {
            try
            {
                base.ComponentDispose();
                if (IsRendered)
                {
                    await InvokeMethod("sfBlazor.ChatUI.destroy", new object[] { dataId });
                }
            }
            catch (NullReferenceException ex)
            {
                Console.WriteLine("Null reference error occurred: " + ex.Message);
            }
        }

        /// <summary>
        /// True when every listed property has exactly the listed value, meaning the item
        /// configures nothing; RenderMessageToolbarItems skips such items, so an empty declared
        /// item adds no button.
        /// </summary>
        private static bool IsDefaultToolbarItem(MessageToolbarItem item)
        {
            return string.IsNullOrEmpty(item.Text) &&
                   string.IsNullOrEmpty(item.IconCss) &&
                   item.Type == ItemType.Button &&
                   item.Visible == true &&
                   item.Disabled == false &&
                   string.IsNullOrEmpty(item.Tooltip) &&
                   item.TabIndex == -1 &&
                   string.IsNullOrEmpty(item.CssClass) &&
                   item.Template == null;
        }

        /// <summary>
        /// The built-in action runs directly when no message toolbar or no ItemClicked handler is
        /// declared; with a handler, the handler sees the item and message first and can set Cancel
        /// to stop the built-in action.
        /// </summary>
        private async Task MessageOptionsToolbarItemClick(ClickEventArgs args, ChatMessage currentMessage, MessageToolbarItem messageToolbarItem)
        {
            if (messageOptionsToolbar != null)
            {
                if (messageOptionsToolbar.ItemClicked.HasDelegate)
                {
                    MessageToolbarItemClickedEventArgs eventArgs = new MessageToolbarItemClickedEventArgs
                    {
                        Event = args.OriginalEvent,
                        Cancel = false,
                        Item = messageToolbarItem,
                        Message = currentMessage
                    };
                    await messageOptionsToolbar.ItemClicked.InvokeAsync(eventArgs);

                    if(!eventArgs.Cancel)
                    {
                        await HandleMessageToolbarInteraction(args, currentMessage, messageToolbarItem);
                    }

                }
                else
                {
                    await HandleMessageToolbarInteraction(args, currentMessage, messageToolbarItem);
                }
            }
            else
            {
                await HandleMessageToolbarInteraction(args, currentMessage, messageToolbarItem);
            }
        }

        /// <summary>
        /// Dispatch is by exact PrefixIcon string, so only the four built-in icon strings trigger
        /// actions and an item with any other icon does nothing here. The pin and unpin strings
        /// both lead to the same toggle.
        /// </summary>
        private async Task HandleMessageToolbarInteraction(ClickEventArgs args, ChatMessage currentMessage, MessageToolbarItem messageToolbarItem)
        {
            if(args.Item.PrefixIcon == "e-icons e-chat-copy")
            {
                await HandleMessageCopy(currentMessage, messageToolbarItem);
            }

            if (args.Item.PrefixIcon == "e-icons e-chat-trash")
            {
                await HandleMessageDelete(currentMessage);
            }

            if (args.Item.PrefixIcon == "e-icons e-chat-pin" || args.Item.PrefixIcon == "e-icons e-chat-unpin")
            {
                await UpdatePinnedMessage(currentMessage, messageToolbarItem);
            }

            if (args.Item.PrefixIcon == "e-icons e-chat-reply")
            {
                await UpdateFooterReplyWrapper(currentMessage);
            }
        }

        /// <summary>
        /// "copy" and "pin" match an item in either of its two states (copy/check, pin/unpin) by
        /// substring; any other purpose needs an exact IconCss match. FirstOrDefault gives null
        /// when nothing matches.
        /// </summary>
        private static MessageToolbarItem FindToolbarItemByPurpose(List<MessageToolbarItem> toolbarItems, string purpose)
        {
            if (purpose == "copy")
            {
                return toolbarItems.FirstOrDefault(item => item.IconCss.Contains("e-chat-copy", StringComparison.Ordinal) || item.IconCss.Contains("e-chat-check", StringComparison.Ordinal));
            }
            else if (purpose == "pin")
            {
                return toolbarItems.FirstOrDefault(item => item.IconCss.Contains("e-chat-pin", StringComparison.Ordinal) || item.IconCss.Contains("e-chat-unpin", StringComparison.Ordinal));
            }
            return toolbarItems.FirstOrDefault(item => item.IconCss == purpose);
        }

        /// <summary>
        /// Copies the message as rendered text, with mention placeholders turned back into chips,
        /// through the client, then shows a "Copied" check icon for one second before restoring the
        /// copy icon.
        /// </summary>
        private async Task HandleMessageCopy(ChatMessage currentMessage, MessageToolbarItem messageToolbarItem)
        {
            Dictionary<string, object> copyObject = new Dictionary<string, object>
            {
                { "dataId", dataId },
                { "textToCopy", GetMessageText(currentMessage, null) }
            };

            await InvokeMethod("sfBlazor.ChatUI.handleCopySupport", new object[] { copyObject });

            // Update the copy icon and tooltip
            foreach (var group in LoadingGroupedMessageAndToolbar.Data)
            {
                var messages = group.Item1; // List<ChatMessage>
                var toolbars = group.Item2; // List<List<MessageToolbarItem>>

                for (int i = 0; i < messages.Count; i++)
                {
                    if (messages[i] == currentMessage)
                    {
                        // Toolbar lists are stored parallel to the messages of a group, so index i
                        // gives the items of message i.
                        var toolbarItems = toolbars[i];

                        // Find the index of the copy toolbar item
                        var copyToolbarItem = FindToolbarItemByPurpose(toolbarItems, "copy");
                        var messageToolbarItemValue = GetMessageToolbarItem(messageToolbarItem, "e-chat-check", "Copied");
                        var copyToolbarItemIndex = toolbars[i].IndexOf(copyToolbarItem!);

                        // A new item replaces the list entry rather than editing the shared one,
                        // so messageToolbarItem keeps its original icon and tooltip.
                        toolbars[i][copyToolbarItemIndex] = messageToolbarItemValue;
                        await InvokeAsync(StateHasChanged);

                        // The check icon stays for one second; after the delay the entry at the
                        // same index is replaced with a fresh copy item.
                        await Task.Delay(1000);
                        var originalMessageToolbarItem = GetMessageToolbarItem(messageToolbarItem, "e-chat-copy", "Copy");

                        toolbars[i][copyToolbarItemIndex] = originalMessageToolbarItem;
                        await InvokeAsync(StateHasChanged);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Clones every property of the given item except IconCss and Tooltip, which take the
        /// passed values.
        /// </summary>
        private static MessageToolbarItem GetMessageToolbarItem(MessageToolbarItem currentItem, string iconCss, string tooltip)
        {
            return new MessageToolbarItem
            {
                IconCss = iconCss,
                Tooltip = tooltip,
                CssClass = currentItem.CssClass,
                Disabled = currentItem.Disabled,
                TabIndex = currentItem.TabIndex,
                Template = currentItem.Template,
                Text = currentItem.Text,
                Type = currentItem.Type,
                Visible = currentItem.Visible
            };
        }

        /// <summary>
        /// A pinned message is unpinned first so the pinned bar does not keep showing a deleted
        /// message. Messages is the parent's list instance, so the removal is visible to the
        /// parent; the groups and loaded data are then rebuilt.
        /// </summary>
        private async Task HandleMessageDelete(ChatMessage currentMessage)
        {
            if (currentMessage == PinnedMessageModel)
            {
                await HandleMessageUnPin();
            }
            Messages.Remove(currentMessage);
            GroupMessages();
            LoadMessages();
        }


        /// <summary>
        /// Clicking pin on the message that is already pinned unpins it; any other message replaces
        /// the current pin.
        /// </summary>
        private async Task UpdatePinnedMessage(ChatMessage currentMessage, MessageToolbarItem messageToolbarItem)
        {
            if (currentMessage == PinnedMessageModel)
            {
                await HandleMessageUnPin();
            }
            else
            {
                await HandleMessagePin(currentMessage, messageToolbarItem);
            }
        }

        /// <summary>
        /// The two pinned-bar menu items are identified by the IconCss values set in
        /// RenderPinnedMessage: the view item scrolls to the pinned message and the unpin item
        /// removes the pin.
        /// </summary>
        private async Task PinnedDropdownSelected(MenuEventArgs args)
        {
            if (args.Item.IconCss == "e-icons e-chat-view")
            {
                await ScrollToMessageAsync(PinnedMessageModel!.ID);
            }
            if (args.Item.IconCss == "e-icons e-chat-unpin")
            {
                await HandleMessageUnPin();
            }
        }

        /// <summary>
        /// Changes the icon of the declared template item, not of the per-message copies;
        /// GetMessageOptionsToolbarItems recomputes pin icons from each message's IsPinned flag, so
        /// this does not leak to other messages.
        /// </summary>
        private void UpdatePinnedToolbarIcon(string iconCss, string tooltip)
        {
            if (messageOptionsToolbarItems != null && messageOptionsToolbarItems.Count > 0)
            {
                var messageOptionsToolbarItem = FindToolbarItemByPurpose(messageOptionsToolbarItems, "pin");
                if (messageOptionsToolbarItem != null)
                {
                    UpdateToolbarIcon(messageOptionsToolbarItem, "pin", iconCss, tooltip);
                }
            }
        }

        /// <summary>
        /// At most one message is pinned: the old pinned message loses its flag and its stored
        /// toolbar item goes back to "Pin", while the clicked message's item becomes "Unpin" and is
        /// remembered for the next swap.
        /// </summary>
        private async Task HandleMessagePin(ChatMessage currentMessage, MessageToolbarItem messageToolbar)
        {
            IsPinned = true;
            if (PinnedMessageModel != null)
            {
                PinnedMessageModel.IsPinned = false;
            }
            UpdatePinnedToolbarIcon("e-icons e-chat-unpin", "Unpin");
            if (previousPinnedToolbar != null)
            {
                UpdateToolbarIcon(previousPinnedToolbar, "pin", "e-icons e-chat-pin", "Pin");
                previousPinnedToolbar = messageToolbar;
                UpdateToolbarIcon(messageToolbar, "pin", "e-icons e-chat-unpin", "Unpin");
            }
            // Update current message state
            currentMessage.IsPinned = true;
            PinnedMessageModel = currentMessage;

            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Expects a pinned message to exist; it clears the flag, restores the "Pin" icon on the
        /// remembered item and the template item, and hides the bar by clearing IsPinned and
        /// PinnedMessageModel.
        /// </summary>
        private async Task HandleMessageUnPin()
        {
            IsPinned = false;
            PinnedMessageModel!.IsPinned = false;
            UpdateToolbarIcon(previousPinnedToolbar!, "pin", "e-icons e-chat-pin", "Pin");
            UpdatePinnedToolbarIcon("e-icons e-chat-pin", "Pin");
            PinnedMessageModel = null;
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Edits the given item in place, so every list that holds this instance shows the new icon
        /// and tooltip; a null item is ignored.
        /// </summary>
        private static void UpdateToolbarIcon(MessageToolbarItem toolbarItem, string keyword, string iconCss, string tooltip)
        {
            if (toolbarItem != null)
            {
                toolbarItem.IconCss = iconCss;
                toolbarItem.Tooltip = tooltip;
            }
        }

        /// <summary>
        /// Copies the text, author, mentions, id and timestamp of the message into a new reply
        /// model, so later edits to the reply preview do not touch the original message, then
        /// focuses the editor.
        /// </summary>
        private async Task UpdateFooterReplyWrapper(ChatMessage repliedMessage)
        {
            isMessageReplied = true;
            footerRepliedMessage = new MessageReplyModel();
            footerRepliedMessage.Text = repliedMessage.Text;
            footerRepliedMessage.User = repliedMessage.Author;
            footerRepliedMessage.MentionUsers = repliedMessage.MentionUsers;
            footerRepliedMessage.MessageID = repliedMessage.ID;
            footerRepliedMessage.TimestampFormat = repliedMessage.TimestampFormat;
            footerRepliedMessage.Timestamp = repliedMessage.Timestamp;
            await FocusAsync();
        }

        /// <summary>
        /// Only hides the preview; footerRepliedMessage keeps its data until the next reply
        /// replaces it.
        /// </summary>
        private void RemoveFooterReply()
        {
            isMessageReplied = false;
        }

        private async Task ScrollToRepliedMessage(string messageID)
        {
            await ScrollToMessageAsync(messageID);
        }

        /// <summary>
        /// Acts only when Messages has grown beyond the snapshot. With auto-scroll on it always
        /// scrolls; otherwise, if any new message is by another user, it scrolls only when the view
        /// was already at the bottom and else shows the scroll-down button and hides suggestions.
        /// Messages added only by the current user change neither.
        /// </summary>
        private async Task UpdateScrollBehavior()
        {
            if (IsCancel != true)
            {
                // If the snapshot is null the lifted comparison is false and nothing happens.
                if (messages?.Count < Messages.Count)
                {
                    if (AutoScrollToBottom)
                    {
                        await activateScrollToBottom();
                        isBottom = await InvokeMethod<bool>("sfBlazor.ChatUI.checkBottom", false, new object[] { dataId });
                    }
                    else if (!IsSameUserMessage(messages!, Messages))
                    {
                        isBottom = await InvokeMethod<bool>("sfBlazor.ChatUI.checkBottom", false, new object[] { dataId });
                        if (isBottom)
                        {
                            await activateScrollToBottom();
                        }
                        dropdownButtonClass = isBottom ? HIDEARROW : SHOWARROW;
                        suggestionsClass = isBottom ? SHOWSUGGESTIONS : HIDESUGGESTIONS;
                    }
                    // The snapshot is refreshed only after growth, so a removal leaves it longer
                    // than Messages until enough new messages arrive.
                    messages = new List<ChatMessage>(Messages);
                }
            }
        }

        /// <summary>
        /// Treats list1 as a prefix of list2 and checks only the added tail; with a snapshot of 3
        /// and 5 messages now, indices 3 and 4 must both have the current user's ID for the result
        /// to be true. No growth also counts as true.
        /// </summary>
        private bool IsSameUserMessage(List<ChatMessage> list1, List<ChatMessage> list2)
        {
            if (list1.Count >= list2.Count)
            {
                return true;
            }

            for (int i = list1.Count; i < list2.Count; i++)
            {
                if (list2[i].Author.ID != User.ID)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Rebuilds the loaded data from scratch, which also drops any per-message toolbar swaps
        /// made directly in it. With LoadOnDemand the newest groups are taken: 50 groups and a
        /// limit of 30 load indices 20 to 49; otherwise all groups are loaded.
        /// </summary>
        private void LoadMessages()
        {
            if (loadingMessagesLimit > groupedMessages.Count)
            {
                loadingMessagesLimit = groupedMessages.Count;
            }

            if (LoadOnDemand)
            {
                LoadingGroupedMessageAndToolbar.Data.Clear();
                for (int i = (groupedMessages.Count - loadingMessagesLimit); i <= groupedMessages.Count - 1; i++)
                {
                    LoadingGroupedMessageAndToolbar.Data.Add((groupedMessages[i], GroupedToolbarItems[i]));
                }
            }
            else
            {
                LoadingGroupedMessageAndToolbar.Data.Clear();
                for (int i = 0; i <= groupedMessages.Count - 1; i++)
                {
                    LoadingGroupedMessageAndToolbar.Data.Add((groupedMessages[i], GroupedToolbarItems[i]));
                }
            }
        }

        /// <summary>
        /// Stores the latest hover target and direction, stops the previous timer and starts a
        /// one-shot 30 ms timer, so quick over/out sequences on neighbouring messages send only the
        /// final state to the client.
        /// </summary>
        private async Task HandleMouseOverAndLeave(string messageItemID, bool isMouseOver)
        {
            _pendingMessageId = messageItemID;
            _pendingIsMouseOver = isMouseOver;
            await DisposeAsync();
            _hoverTimer = new System.Threading.Timer(OnHoverTimerElapsed, null, 30, Timeout.Infinite);
        }

        /// <summary>
        /// Releases the current hover timer if there is one; the field still references it until
        /// the next timer is assigned.
        /// </summary>
        private async ValueTask DisposeAsync()
        {
            if (_hoverTimer != null)
            {
                await _hoverTimer.DisposeAsync();
            }
        }

        /// <summary>
        /// Asks the client to show or hide the toolbar of the given message item.
        /// </summary>
        private async Task DisplayMessageToolbar(string messageItemID, bool isMouseOver)
        {
            Dictionary<string, object> messageItemObject = new() { { "dataId", dataId }, { "messageItemID", messageItemID }, { "isMouseOver", isMouseOver } };
            await InvokeMethod("sfBlazor.ChatUI.handleMessageMouseEvents", new object[] { messageItemObject });
        }

        [SuppressMessage("Style", "CA1822:Mark members as static", Justification = "This method intentionally does not use the 'this' pointer.")]
        [SuppressMessage("", "Syncfusion0001", Justification = "Ignored because this is void method and OnAfterRenderAsync is virtual method")]
        private async void OnHoverTimerElapsed(object? state)
        {
            try
            {
                await DisplayMessageToolbar(_pendingMessageId!, _pendingIsMouseOver);
                await InvokeAsync(StateHasChanged); // Safe UI update
            }
            catch (Exception ex)
            {
                Console.WriteLine("Timer callback error: " + ex.Message);
                await InvokeAsync(StateHasChanged);
            }

        }

        /// <summary>
        /// Every scroll hides the message toolbar first. With LoadOnDemand, when the client reports
        /// 0 and groups remain unloaded, it shows the spinner, waits one second, saves the scroll
        /// position, raises the multiplier by 3 and reloads, then restores the position so the
        /// visible messages do not jump.
        /// </summary>
        private async Task OnScroll()
        {
            await InvokeMethod("sfBlazor.ChatUI.hideMessageToolbar", new object[] { dataId });
            if (LoadOnDemand)
            {
                var scrollHeight = await InvokeMethod<double>("sfBlazor.ChatUI.getScrollHeight", false, new object[] { dataId });
                if (scrollHeight == 0 && LoadingGroupedMessageAndToolbar.Data.Count < groupedMessages.Count)
                {
                    spinnerVisiblity = true;
                    await InvokeAsync(StateHasChanged);
                    await Task.Delay(1000);
                    var previousScrollPosition = await InvokeMethod<double>("sfBlazor.ChatUI.getScrollPosition", false, new object[] { dataId });
                    multiplier += 3;
                    // A fresh viewport height goes into a local variable; the field keeps its
                    // earlier value. For a 600 px viewport and the multiplier raised from 3 to 6,
                    // the limit becomes 600 * 6 / 60 = 60 groups.
                    var viewportHeight = await InvokeMethod<int>("sfBlazor.ChatUI.getViewportHeight", false, new object[] { dataId });
                    loadingMessagesLimit = viewportHeight * multiplier / messageItemSize;
                    LoadMessages();
                    Dictionary<string, object> scrollObject = new() { { "dataId", dataId }, { "scrollPosition", previousScrollPosition } };
                    await InvokeMethod("sfBlazor.ChatUI.updateScrollPosition", new object[] { scrollObject });
                    spinnerVisiblity = false;
                }
            }
            // Reaching the bottom while the scroll-down button is shown hides it, shows
            // suggestions again and scrolls fully to the end.
            var isScrolledBottom = await InvokeMethod<bool>("sfBlazor.ChatUI.checkBottom", false, new object[] { dataId });
            isBottom = isScrolledBottom;

            if (isBottom)
            {
                if (dropdownButtonClass == SHOWARROW)
                {
                    dropdownButtonClass = HIDEARROW;
                    suggestionsClass = SHOWSUGGESTIONS;
                    await activateScrollToBottom();
                }
            }
        }

        /// <summary>
        /// Builds a new item list for each message because pin and copy icons depend on that
        /// message's IsPinned and IsCopied flags and the items are edited in place later. Declared
        /// items are copied with those two icon kinds recomputed; without a declared toolbar the
        /// default copy, reply, pin and delete items are used.
        /// </summary>
        private List<MessageToolbarItem> GetMessageOptionsToolbarItems(ChatMessage IndividualMessage)
        {
            bool isToolbarPresent = true;
            if (messageOptionsToolbar == null || messageOptionsToolbarItems == null || messageOptionsToolbarItems.Count == 0)
            {
                isToolbarPresent = false;
            }

            List<MessageToolbarItem> messageToolbarItems = new List<MessageToolbarItem>();

            if (isToolbarPresent)
            {
                foreach (MessageToolbarItem toolbarItem in messageOptionsToolbarItems!)
                {
                    string iconCss = toolbarItem.IconCss;
                    string? tooltip = toolbarItem.Tooltip;
                    if (toolbarItem.IconCss.Contains("e-chat-pin", StringComparison.Ordinal) || toolbarItem.IconCss.Contains("e-chat-unpin", StringComparison.Ordinal))
                    {
                        iconCss = IndividualMessage.IsPinned ? "e-icons e-chat-unpin" : "e-icons e-chat-pin";
                        tooltip = IndividualMessage.IsPinned ? "Unpin" : "Pin";
                    }

                    if (toolbarItem.IconCss.Contains("e-chat-copy", StringComparison.Ordinal) || toolbarItem.IconCss.Contains("e-chat-check", StringComparison.Ordinal))
                    {
                        iconCss = IndividualMessage.IsCopied ? "e-icons e-chat-check" : "e-icons e-chat-copy";
                        tooltip = IndividualMessage.IsCopied ? "Copied" : "Copy";
                    }
                    messageToolbarItems.Add(new MessageToolbarItem
                    {
                        IconCss = iconCss,
                        Text = toolbarItem.Text,
                        Type = toolbarItem.Type,
                        Visible = toolbarItem.Visible,
                        Disabled = toolbarItem.Disabled,
                        Tooltip = tooltip,
                        CssClass = toolbarItem.CssClass,
                        TabIndex = toolbarItem.TabIndex,
                        Template = toolbarItem.Template
                    });
                }
            }
            else
            {
                // The default items set only IconCss and Tooltip; their exact icon strings are
                // what HandleMessageToolbarInteraction compares against PrefixIcon.
                messageToolbarItems = new List<MessageToolbarItem>
                {
                    new MessageToolbarItem
                    {
                        IconCss = IndividualMessage.IsCopied? "e-icons e-chat-check" :"e-icons e-chat-copy",
                        Tooltip = IndividualMessage.IsCopied ? "Copied" : "Copy"
                    },
                    new MessageToolbarItem
                    {
                        IconCss = "e-icons e-chat-reply",
                        Tooltip = "Reply"
                    },
                    new MessageToolbarItem
                    {
                        IconCss = IndividualMessage.IsPinned? "e-icons e-chat-unpin": "e-icons e-chat-pin",
                        Tooltip =  IndividualMessage.IsPinned ? "Unpin" : "Pin"
                    },
                    new MessageToolbarItem
                    {
                        IconCss = "e-icons e-chat-trash",
                        Tooltip ="Delete"
                    }
                };
            }
            return messageToolbarItems;
        }

        /// <summary>
        /// One entry per group: Item1 holds the group's messages and Item2 holds one toolbar list
        /// per message at the same index.
        /// </summary>
        private class ChatData
        {
            public List<(List<ChatMessage>, List<List<MessageToolbarItem>>)> Data { get; set; } = new();
        }

        /// <summary>
        /// The list Virtualize renders; LoadMessages refills it and AddNewMessage appends to it
        /// without regrouping.
        /// </summary>
        private ChatData LoadingGroupedMessageAndToolbar { get; set; } = new ChatData();

        /// <summary>
        /// Groups consecutive messages by author ID: authors A, A, B, A give [A, A], [B], [A]. Each
        /// message gets its toolbar list, missing IDs are filled by position and null authors are
        /// replaced in place; a null entry is grouped as a blank message while the list keeps the
        /// null.
        /// </summary>
        private void GroupMessages()
        {
            groupedMessages.Clear();
            GroupedToolbarItems.Clear();
            if (Messages == null || Messages.Count == 0) return;
            List<ChatMessage> listOfMessages = new List<ChatMessage>();

            List<List<MessageToolbarItem>> listOfToolbar = new List<List<MessageToolbarItem>>();
            // Seeding with the first author means the first message always joins the first run
            // instead of starting with an empty group.
            lastAddedMessageUser = Messages[0]?.Author != null ? Messages[0]!.Author : new UserModel();

            for (int i = 0; i < Messages.Count; i++)
            {
                var currentMessage = Messages[i] != null ? Messages[i] : new ChatMessage();
                if (Messages[i] != null)
                {
                    // A message without an ID gets ID + "-message-" + its 1-based position, so the
                    // third message of a component with ID "chat" becomes "chat-message-3".
                    Messages[i].ID = !string.IsNullOrEmpty(Messages[i].ID) ? Messages[i].ID : ID + "-message-" + (i + 1);
                }
                currentMessage.Author = currentMessage.Author != null ? currentMessage.Author : new UserModel();
                var toolbarItems = GetMessageOptionsToolbarItems(currentMessage);


                // A pinned message met while grouping becomes the remembered pinned toolbar item;
                // the substring "pin" matches both the pin and unpin icons.
                if (currentMessage.IsPinned)
                {
                    UpdateToolbarIcon(previousPinnedToolbar!, "pin", "e-icons e-chat-unpin", "Unpin");
                    previousPinnedToolbar = toolbarItems.FirstOrDefault(item => item.IconCss.Contains("pin", StringComparison.Ordinal));
                }

                // The last message closes the grouping: with the same author it joins the open run
                // and the run is flushed; otherwise the open run is flushed and the message forms
                // its own one-message group. For A, A, B this yields [A, A] then [B].
                if (i == Messages.Count - 1)
                {
                    if (lastAddedMessageUser.ID == currentMessage.Author!.ID)
                    {
                        listOfMessages.Add(currentMessage);
                        groupedMessages.Add(new List<ChatMessage>(listOfMessages));
                        listOfToolbar.Add(toolbarItems);
                        GroupedToolbarItems.Add(new List<List<MessageToolbarItem>>(listOfToolbar));
                        listOfToolbar.Clear();
                        listOfMessages.Clear();
                        lastAddedMessageUser = currentMessage.Author;
                        break;
                    }
                    else
                    {
                        groupedMessages.Add(new List<ChatMessage>(listOfMessages));
                        GroupedToolbarItems.Add(new List<List<MessageToolbarItem>>(listOfToolbar));
                        listOfToolbar.Clear();
                        listOfMessages.Clear();
                        listOfMessages.Add(currentMessage);
                        listOfToolbar.Add(toolbarItems);
                        GroupedToolbarItems.Add(new List<List<MessageToolbarItem>>(listOfToolbar));
                        groupedMessages.Add(new List<ChatMessage>(listOfMessages));
                        listOfToolbar.Clear();
                        listOfMessages.Clear();
                        lastAddedMessageUser = currentMessage.Author;
                        break;
                    }
                }

                // A message with the same author extends the open run; a different author flushes
                // the run as a copy, because the working lists are cleared and reused.
                if (lastAddedMessageUser.ID == currentMessage.Author.ID)
                {
                    listOfMessages.Add(currentMessage);
                    listOfToolbar.Add(toolbarItems);
                }
                else
                {
                    groupedMessages.Add(new List<ChatMessage>(listOfMessages));
                    GroupedToolbarItems.Add(new List<List<MessageToolbarItem>>(listOfToolbar));
                    listOfMessages.Clear();
                    listOfToolbar.Clear();
                    listOfMessages.Add(currentMessage);
                    listOfToolbar.Add(toolbarItems);
                }
                // Updated after every message, so each comparison is with the immediately
                // preceding author.
                lastAddedMessageUser = currentMessage.Author;
            }
        }

        /// <summary>
        /// Header clicks are passed on only when a header toolbar with an ItemClicked handler is
        /// declared; the clicked toolbar item is converted into a ChatToolbarItem with matching
        /// properties.
        /// </summary>
        private async Task ChatHeaderToolbarItemClickHandler(Syncfusion.Blazor.Navigations.ClickEventArgs args)
        {
            if (chatHeaderToolbar != null)
            {
                if (chatHeaderToolbar.ItemClicked.HasDelegate)
                {
                    ChatToolbarItem chatToolbarItem = new ChatToolbarItem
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
                    };

                    ChatToolbarItemClickedEventArgs chatToolbarItemClickedEventArgs = new ChatToolbarItemClickedEventArgs
                    {
                        Item = chatToolbarItem,
                        Event = args.OriginalEvent,
                        Cancel = args.Cancel
                    };
                    await chatHeaderToolbar.ItemClicked.InvokeAsync(chatToolbarItemClickedEventArgs);
                }
            }
        }

        /// <summary>
        /// Adds one header item per call and queues a render; calling it again with the same item
        /// adds a second entry.
        /// </summary>
        internal async Task UpdateChatToolbarItem(HeaderToolbarItem view)
        {
            chatToolbarItems.Add(view);
            await InvokeAsync(StateHasChanged);
        }

        internal async Task UpdateChatHeaderToolbar(HeaderToolbar view)
        {
            chatHeaderToolbar = view;
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Adds a declared message toolbar item; GetMessageOptionsToolbarItems uses the new list
        /// the next time messages are grouped.
        /// </summary>
        internal async Task UpdateMessageToolbarItem(MessageToolbarItem view)
        {
            messageOptionsToolbarItems.Add(view);
            await InvokeAsync(StateHasChanged);
        }

        internal async Task UpdateMessageToolbar(MessageToolbar view)
        {
            messageOptionsToolbar = view;
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Two or more words give the first letters of the first and last words, one word gives its
        /// first character, both uppercased in the current culture: "ann lee" gives "AL", "bob"
        /// gives "B". A blank name gives a string holding a single null character.
        /// </summary>
        private static string GetInitial(string name)
        {
            string[] words = name.Trim().Split(' ');

            if (string.IsNullOrWhiteSpace(name))
                return '\0'.ToString();
            else
            {
                string firstLetter = words.Length > 1 ? $"{words[0][0]}{words[words.Length - 1][0]}" :
                    name.Substring(0, 1);
                return firstLetter.ToUpper(CultureInfo.CurrentCulture);
            }
        }

        /// <summary>
        /// Format precedence: the message's own format, then the component's TimestampFormat, then
        /// "dd/MM/yyyy hh:mm tt". A missing timestamp is shown as the current time, formatted in
        /// the current culture.
        /// </summary>
        private string GetTime(DateTime? time, string timestampFormat)
        {
            string timeString = string.Empty;

            timestampFormat = !string.IsNullOrEmpty(timestampFormat) ? timestampFormat
                : !string.IsNullOrEmpty(TimestampFormat) ? TimestampFormat : "dd/MM/yyyy hh:mm tt";

            if (time.HasValue)
            {
                timeString = time.Value.ToString(timestampFormat, CultureInfo.CurrentCulture);
            }
            else
            {
                timeString = DateTime.Now.ToString(timestampFormat, CultureInfo.CurrentCulture);
            }

            return timeString;
        }


        /// <summary>
        /// A missing timestamp on either side counts as today, and only the date parts are
        /// compared, so two times on the same day match regardless of hour.
        /// </summary>
        private static bool CheckSameDate(DateTime? currentMessageTime, DateTime? lastMessageTime)
        {
            if (!lastMessageTime.HasValue) lastMessageTime = DateTime.Today;
            if (!currentMessageTime.HasValue) currentMessageTime = DateTime.Today;

            if (currentMessageTime.Value.Date == lastMessageTime.Value.Date)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// The string is inserted as raw markup rather than escaped text; message text is passed
        /// through the sanitizer in GetMessageText before it gets here.
        /// </summary>
        private static RenderFragment GetRawContent(string content)
        {
            return builder => { builder.AddMarkupContent(0, content); };
        }

        /// <summary>
        /// Picks a localized template by count and fills {0} and {1} with the first two names and
        /// {2} with the rest: five typing users give "A, B, and 3 others are typing" in the English
        /// fallback. It is only called when at least one user is typing.
        /// </summary>
        private string GetTypingUsersText()
        {
            int totalUsers = TypingUsers.Count;
            string textContent = "";
            if (totalUsers == 1)
            {
                textContent = Localizer?.GetText("ChatUI_OneUserTyping") ?? $"{TypingUsers[0].User} {"is typing"}";
                return textContent.Replace("{0}", TypingUsers[0].User, StringComparison.Ordinal);
            }
            else if (totalUsers == 2)
            {
                textContent = Localizer?.GetText("ChatUI_TwoUserTyping") ?? $"{TypingUsers[0].User} {"and"} {TypingUsers[1].User} {"are typing"}";
                return textContent.Replace("{0}", TypingUsers[0].User, StringComparison.Ordinal).Replace("{1}", TypingUsers[1].User, StringComparison.Ordinal);
            }
            else
            {
                string remainingUsers = (totalUsers - 2).ToString(CultureInfo.InvariantCulture);
                if (totalUsers == 3)
                {
                    textContent = Localizer?.GetText("ChatUI_ThreeUserTyping") ?? $"{TypingUsers[0].User}, {TypingUsers[1].User}, and {remainingUsers} other are typing";
                }
                else
                {

                    textContent = Localizer?.GetText("ChatUI_MultipleUserTyping") ?? $"{TypingUsers[0].User}, {TypingUsers[1].User}, and {remainingUsers} others are typing";
                }
                textContent = textContent.Replace("{0}", TypingUsers[0].User, StringComparison.Ordinal).Replace("{1}", TypingUsers[1].User, StringComparison.Ordinal).Replace("{2}", remainingUsers, StringComparison.Ordinal);
                return textContent;
            }
        }


        /// <summary>
        /// Reads the editor text from the client, raises UserTyping with true while the text is
        /// non-empty and false once it is emptied, and resizes the editor only when asked.
        /// </summary>
        private async Task MessageChanged(bool isInput, bool updateTextarea)
        {
            Dictionary<string, object> textAreaValueObject = new Dictionary<string, object>()
            {
                { "dataId",dataId},
                { "isInput",isInput},
            };
            textAreaValue = await InvokeMethod<string>("sfBlazor.ChatUI.getFooterValue", false, new object[] { textAreaValueObject });
            await CallUserTyping(textAreaValue.Length > 0);

            if (updateTextarea)
            {
                await updateTextAreaHeight();
            }
        }

        /// <summary>
        /// Adds the "focused" token once; the flag prevents repeated focus events from adding it
        /// again.
        /// </summary>
        private async Task HandleFooterFocus()
        {
            if (!isFocused)
            {
                isFocused = true;
                // Add "focused" to container class if not already present
                if (!FooterClass.Contains("focused", StringComparison.Ordinal))
                {
                    FooterClass = string.IsNullOrWhiteSpace(FooterClass) ? "focused" : $"{FooterClass} focused";
                }
            }
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Removes only the exact "focused" token by splitting on spaces, leaving the other footer
        /// classes intact, then reports that the user stopped typing.
        /// </summary>
        private async Task HandleFooterBlur()
        {
            if (isFocused)
            {
                isFocused = false;
                if (FooterClass.Contains("focused", StringComparison.Ordinal))
                {
                    FooterClass = string.Join(" ", FooterClass.Split(' ', StringSplitOptions.RemoveEmptyEntries)
                        .Where(c => c != "focused" ));
                }
            }
            await CallUserTyping(false);
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// The event carries the component's User, so the parent learns who is typing.
        /// </summary>
        private async Task CallUserTyping(bool isTyping)
        {
            ChatUserTypingEventArgs user = new ChatUserTypingEventArgs
            {
                IsTyping = isTyping,
                User = User
            };
            if (UserTyping.HasDelegate)
            {
                await UserTyping.InvokeAsync(user);
            }
        }

        /// <summary>
        /// A suggestion is sent as the message text directly, replacing whatever the editor held in
        /// textAreaValue.
        /// </summary>
        private async Task OnSuggestionClick(string args)
        {
            textAreaValue = args;
            await MessageSent();
        }

        /// <summary>
        /// Enter without Shift on a focused suggestion sends it, like a click.
        /// </summary>
        private async Task HandleSuggestionKeyDown(KeyboardEventArgs e, string suggestion)
        {
            if (e.Key == "Enter" && e.ShiftKey == false)
            {
                await OnSuggestionClick(suggestion);
            }
        }

        /// <summary>
        /// Enter without Shift sends from the editor only when the last read text is non-blank; the
        /// send icon skips that check because MessageSent returns on blank text itself. While the
        /// mention popup is open, Enter belongs to the popup and nothing is sent.
        /// </summary>
        private async Task HandleKeyDownAction(KeyboardEventArgs e, string value)
        {
            if (e.Key == "Enter" && e.ShiftKey != true)
            {
                if ((value == "textarea" && !string.IsNullOrWhiteSpace(textAreaValue) && textAreaValue.Trim() != "\n") || value == "sendicon")
                {
                    var isMentionPopupOpen = await InvokeMethod<bool>("sfBlazor.ChatUI.isMentionPopupOpen", false, new object[] { dataId });
                    // If mention popup is open, don't send message - let mention component handle it
                    if (isMentionPopupOpen)
                    {
                        return;
                    }

                    await MessageSent();
                }
            }
        }

        /// <summary>
        /// Appends a sent message to the loaded data without regrouping: it joins the last group
        /// when its author ID matches the last grouped author and otherwise starts a new group.
        /// </summary>
        private void AddNewMessage(ChatMessage newMessage, List<MessageToolbarItem> messageOptions)
        {
            if (LoadingGroupedMessageAndToolbar.Data.Count == 0)
            {
                LoadingGroupedMessageAndToolbar.Data.Add(
                    (new List<ChatMessage> { newMessage },
                     new List<List<MessageToolbarItem>> { messageOptions }));
            }
            else
            {
                if (lastAddedMessageUser!.ID == newMessage.Author.ID)
                {
                    LoadingGroupedMessageAndToolbar.Data[^1].Item1.Add(newMessage);
                    LoadingGroupedMessageAndToolbar.Data[^1].Item2.Add(messageOptions);
                }
                else
                {
                    LoadingGroupedMessageAndToolbar.Data.Add(
                        (new List<ChatMessage> { newMessage },
                          new List<List<MessageToolbarItem>> { messageOptions }));
                }
            }

            lastAddedMessageUser = newMessage.Author;
        }

        /// <summary>
        /// Starts at the count plus one and moves up while any message or any reply reference
        /// already uses that id; with ID "chat", 4 messages and "chat-message-5" taken, the result
        /// is "chat-message-6".
        /// </summary>
        private string NewMessageId()
        {
            var number = Messages.Count + 1;
            while (Messages.Any(message => message?.ID == ID + "-message-" + number || message?.RepliedTo?.MessageID == ID + "-message-" + number)) number++;
            return ID + "-message-" + number;
        }

        /// <summary>
        /// Builds the message from the editor text, with mention chips turned into placeholders and
        /// the reply attached if one is shown. With a MessageSend handler the message is added
        /// first so the handler sees it in Messages, then rebuilt from the handler's edited
        /// arguments or removed if cancelled; without a handler it is appended to the loaded data
        /// and to Messages.
        /// </summary>
        private async Task MessageSent()
        {

            if (string.IsNullOrWhiteSpace(textAreaValue)) return;
            // The reply is captured before RemoveFooterReply clears the flag at the end of this
            // method.
            MessageReplyModel? repliedMessage = isMessageReplied ? footerRepliedMessage : null;
            var (content, mentionUsers) = GetUserMentionsFromContent(textAreaValue);
            ChatMessage newMessage = CreateChatMessage(content, User, DateTime.Now, NewMessageId(), repliedMessage, false, false, mentionUsers);
            var messageOptions = GetMessageOptionsToolbarItems(newMessage);
            ChatMessageSendEventArgs args = new ChatMessageSendEventArgs
            {
                Cancel = false,
                Message = newMessage
            };
            if (MessageSend.HasDelegate)
            {
                // The slot is remembered so the message rebuilt from the handler's arguments
                // replaces the same position, or is removed from it when cancelled.
                var index = Messages.Count;
                Messages.Add(newMessage);
                await MessageSend.InvokeAsync(args);
                // The handler may have changed the text or mentions; chips still in its text are
                // resolved against the message's MentionUsers, and that list is kept in the
                // result.
                var (updatedContent, updatedMentionUsers) = GetUserMentionsFromContent(args.Message.Text, args.Message.MentionUsers);
                newMessage = CreateChatMessage(updatedContent, args.Message.Author, args.Message.Timestamp, args.Message.ID,
                    args.Message.RepliedTo, args.Message.IsForwarded, args.Message.IsPinned, updatedMentionUsers);

                messageOptions = GetMessageOptionsToolbarItems(newMessage);
                // Kept in IsCancel so UpdateScrollBehavior skips scrolling after a cancelled send.
                IsCancel = args.Cancel;
                if (!IsCancel)
                {
                    Messages[index] = newMessage;
                }
                else
                {
                    Messages.RemoveAt(index);
                }
            }
            else
            {
                var (updatedText, updatedMentionUsers) = GetUserMentionsFromContent(textAreaValue);
                newMessage = CreateChatMessage(updatedText, User, DateTime.Now, NewMessageId(), repliedMessage, false, false, updatedMentionUsers);
                messageOptions = GetMessageOptionsToolbarItems(newMessage);
                AddNewMessage(newMessage, messageOptions);
                Messages.Add(newMessage);
            }
            // After either path the editor is emptied on the client and locally, the reply preview
            // closes, the editor shrinks, typing is reported as stopped and the view scrolls to
            // the newest message.
            await InvokeMethod("sfBlazor.ChatUI.emptyFooterValue", new object[] { dataId });
            textAreaValue = string.Empty;
            RemoveFooterReply();
            await updateTextAreaHeight();
            await CallUserTyping(false);
            await activateScrollToBottom();
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// The client resizes the editor and reports whether its content overflows, which selects
        /// the scrollbar class.
        /// </summary>
        private async Task updateTextAreaHeight()
        {
            bool showScrollBar = await InvokeMethod<bool>("sfBlazor.ChatUI.updateTextArea", false, new object[] { dataId });
            scrollbarDisplay = showScrollBar ? "show-scrollbar" : "hide-scrollbar";
        }

        private async Task activateScrollToBottom()
        {
            await InvokeMethod("sfBlazor.ChatUI.activateScrollToBottom", new object[] { dataId });
        }

        /// <summary>
        /// Finds mention chips (an e-mention-chip span wrapping a user chip with data-user-id) and
        /// replaces each known user with a numbered placeholder in match order: two chips for users
        /// u1 and u2 give "{0}" and "{1}" with [u1, u2] returned. With a list of users given, the
        /// returned list starts as a copy of it with matched users appended; unknown ids keep their
        /// markup.
        /// </summary>
        private (string text, List<UserModel> mentionUsers) GetUserMentionsFromContent(string text, List<UserModel>? availableMentionUsers = null)
        {
            List<UserModel> mentionedUsers;
            if (string.IsNullOrEmpty(text))
            {
                // Empty or null text returns unchanged with a new empty user list.
                return (text, new List<UserModel>());
            }

            if (availableMentionUsers != null)
            {
                mentionedUsers = new List<UserModel>(availableMentionUsers);
            }
            else
            {
                availableMentionUsers = MentionUsers;
                mentionedUsers = new List<UserModel>();
            }

            // Regex to match mention chips: <span class="e-mention-chip ..."><span class="e-chat-mention-user-chip" data-user-id="USER_ID">...</span></span>
            string mentionPattern = @"<span[^>]*class=[""'][^""']*e-mention-chip[^""']*[""'][^>]*>.*?<span[^>]*class=[""'][^""']*e-chat-mention-user-chip[^""']*[""'][^>]*data-user-id=[""']([^""']*)[""'][^>]*>.*?<\/span>.*?<\/span>";

            // Track placeholder indices - start from 0 for new messages
            // For existing messages that already have placeholders, they should already have MentionUsers
            int mentionIndex = 0;

            // Without RegexOptions.Singleline the lazy ".*?" parts do not cross line breaks, so
            // chip markup split across lines is left as it is.
            string processedText = Regex.Replace(text, mentionPattern, match =>
            {
                // Extract the userId from data-user-id attribute
                if (match.Groups.Count > 1)
                {
                    string userId = match.Groups[1].Value;
                    if (!string.IsNullOrEmpty(userId))
                    {
                        // Find user by ID - search in available mention users
                        var user = availableMentionUsers.FirstOrDefault(u => u.ID == userId);
                        if (user != null)
                        {
                            mentionedUsers.Add(user);
                            // Return placeholder instead of user name - the user is kept in the mentioned users list
                            return "{" + mentionIndex++ + "}";
                        }
                    }
                }
                return match.Value; // Return original if mention extraction fails
            });
            return (processedText, mentionedUsers);
        }

        /// <summary>
        /// Text that still contains user chips is converted here with the given users; otherwise
        /// the given list becomes MentionUsers unchanged. Every flag and the reply reference are
        /// copied as passed.
        /// </summary>
        private ChatMessage CreateChatMessage(string text, UserModel author, DateTime? timeStamp, string? id = null, MessageReplyModel? repliedMessage = null,
            bool isForwarded = false, bool isPinned = false, List<UserModel>? availableMentionUsers = null)
        {

            var mentionUsersFromContent = availableMentionUsers;
            if (text != null && text.Contains("e-chat-mention-user-chip", StringComparison.Ordinal))
            {
                var (processedText, extractedUsers) = GetUserMentionsFromContent(text, availableMentionUsers);
                text = processedText;
                mentionUsersFromContent = extractedUsers;
            }

            return new ChatMessage
            {
                Text = text,
                MentionUsers = mentionUsersFromContent,
                Author = author,
                Timestamp = timeStamp,
                ID = id!,
                RepliedTo = repliedMessage,
                IsForwarded = isForwarded,
                IsPinned = isPinned
            };
        }

        /// <summary>
        /// The selecting event is only passed on to the parent's handler; nothing is changed
        /// locally.
        /// </summary>
        private async Task OnMentionValueSelecting(MentionValueSelectingEventArgs<UserModel> args)
        {
            // Handle Mention ValueSelecting if user has subscribed to it
            if (ValueSelecting.HasDelegate && args != null)
            {
                await ValueSelecting.InvokeAsync(args);
            }
        }

        /// <summary>
        /// After a mention is inserted, the editor text is read again and the editor is resized,
        /// because the mention component changes the content without an input event from the
        /// editor.
        /// </summary>
        private async Task OnMentionValueSelect(MentionValueSelectedEventArgs<UserModel> args)
        {
            await MessageChanged(true, true);
        }

        /// <summary>
        /// When message is null the reply model's text and mentions are used; null or empty text
        /// renders as empty markup.
        /// </summary>
        private static RenderFragment GetMessageRenderFragment(ChatMessage message, MessageReplyModel replyMessage)
        {
            var stringMessage = GetMessageText(message, replyMessage);
            return GetRawContent(!string.IsNullOrEmpty(stringMessage) ? stringMessage : "");

        }

        /// <summary>
        /// Sanitizes the stored text first, then puts a mention chip in place of every {n}
        /// placeholder whose index fits the mention list; negative indices count from the end, so
        /// with 3 users {-1} means the third. Placeholders outside the range stay as literal text.
        /// </summary>
        private static string GetMessageText(ChatMessage message, MessageReplyModel replyMessage)
        {
            var userMentions = message != null ? message.MentionUsers : replyMessage.MentionUsers;
            if (userMentions != null && userMentions.Count > 0)
            {
                // Regex to match mention placeholders in text
                Regex placeholderRegex = new Regex(@"\{(-?\d+)\}");
                string messageText = Sanitizer.Sanitize(message != null ? message.Text : replyMessage.Text);
                MatchCollection placeholderMatches = placeholderRegex.Matches(messageText);

                List<(string placeholder, int _index)> mentionMatches = new List<(string, int)>();
                foreach (Match match in placeholderMatches)
                {
                    if (match.Groups.Count > 1)
                    {
                        var placeholder = match.Value;

                        if (int.TryParse(match.Groups[1].Value, out var index))
                        {
                            mentionMatches.Add((placeholder, index));
                        }
                    }
                }

                foreach (var (placeholder, index) in mentionMatches)
                {

                    // The second condition handles negative indices: Count + index must land in 0
                    // to Count - 1.
                    if (index >= 0 && index < userMentions.Count || (((userMentions.Count + index) >= 0) && ((userMentions.Count + index) < userMentions.Count)))
                    {
                        var normalizedIndex = (index >= 0) ? index : userMentions.Count + index;
                        var mentionUser = userMentions[normalizedIndex];
                        if (mentionUser != null)
                        {
                            // Replace changes every occurrence of the same placeholder, so a user
                            // mentioned twice as {0} is expanded both times.
                            messageText = messageText.Replace(placeholder, GetMentionChipElement(mentionUser), StringComparison.Ordinal);
                        }
                    }

                }
                return messageText;
            }
            // Without mention users, placeholders are not expanded and the sanitized text is
            // returned as is.
            return Sanitizer.Sanitize(message != null ? message.Text : replyMessage.Text);
        }

        // Message text is the editor's HTML and is shown as markup: scripts, handlers and other
        // unsafe markup are removed first.
        private static readonly HtmlSanitizer Sanitizer = new HtmlSanitizer();

        /// <summary>
        /// Builds only the inner user chip with the user's ID and display name; without the outer
        /// e-mention-chip span, the pattern in GetUserMentionsFromContent does not match these
        /// rendered chips.
        /// </summary>
        private static string GetMentionChipElement(UserModel user)
        {
            return $"<span class=\"e-chat-mention-user-chip\" data-user-id=\"{user.ID}\">{user.User}</span>";
        }

        /// <summary>
        /// For internal use only - Used to invoke methods from JS.
        /// </summary>
        [JSInvokable]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public async Task FooterClassesHandler(bool IsExpanded, bool IsClientCall)
        {
            // Called from the client when the editor grows or shrinks: "expanded" is added once or
            // removed, including when it is the first token, and the editor text is read again
            // without resizing.
            if (IsExpanded)
            {
                if (!FooterClass.Contains("expanded", StringComparison.Ordinal))
                    FooterClass += " expanded";
            }
            else
            {
                FooterClass = FooterClass
                    .Replace(" expanded", string.Empty, StringComparison.Ordinal)
                    .Replace("expanded", string.Empty, StringComparison.Ordinal)
                    .Trim();
            }
            await MessageChanged(false, false);
        }

        /// <summary>
        /// Allows you to update the chat message with updated content.
        /// </summary>
        /// <param name="Message">The updated chat message content.</param>
        /// <param name="MsgID">The id of the messages which is need to update in UI.</param>
        public async Task UpdateMessageAsync(ChatMessage Message, string MsgID)
        {
            // Finds the first message with the given id and copies ID, text, author, timestamp,
            // format and status into it in place; other fields stay. Nothing happens for a null
            // message or an unknown id, and no regroup or render is started here.
            if (Message != null)
            {
                foreach (var item in Messages)
                {
                    if (item.ID == MsgID)
                    {
                        item.ID = Message.ID;
                        item.Text = Message.Text;
                        item.Author = Message.Author;
                        item.Timestamp = Message.Timestamp;
                        item.TimestampFormat = Message.TimestampFormat;
                        item.Status = Message.Status;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Scrolls the message list view to bottom.
        /// </summary>
        public async Task ScrollToBottomAsync()
        {
            await activateScrollToBottom();
        }

        /// <summary>
        /// Scrolls the message list view to the message via id.
        /// </summary>
        /// <param name="messageId">The scroll id which is need navigate the message.</param>
        public async Task ScrollToMessageAsync(string messageId)
        {
            // The client scrolls to the element whose id is the message id; message item elements
            // use ChatMessage.ID as their id.
            Dictionary<string, object> scrollObject = new() { { "dataId", dataId }, { "messageId", messageId } };
            await InvokeMethod("sfBlazor.ChatUI.scrollToMessage", new object[] { scrollObject });
        }

        /// <summary>
        /// Focuses the chat UI view.
        /// </summary>
        public async Task FocusAsync()
        {
            // Focuses the footer editor through the client; replying uses this to move the caret
            // to the input.
            await InvokeMethod("sfBlazor.ChatUI.setFocus", new object[] { dataId });
        }

        /// <inheritdoc/>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Cascades this instance around all content so nested components in ChildContent can
            // reach the internal registration methods.
            builder.OpenComponent<CascadingValue<SfChatUI>>(0);
            builder.AddAttribute(1, "Value", this);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)RenderChatContainer);
            builder.CloseComponent();
        }

        /// <summary>
        /// ChildContent is rendered before the chat container and adds no visible markup of its own
        /// here; the header and footer are optional while the pinned bar, message list and typing
        /// area are always present.
        /// </summary>
        private void RenderChatContainer(RenderTreeBuilder builder)
        {
            builder.AddContent(0, ChildContent);
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "id", ID);
            builder.AddAttribute(3, "class", containerClass + SPACE + (EnableCompactMode ? "e-compact-mode" : ""));
            builder.AddAttribute(4, "style", chatUiStyles);
            builder.AddElementReferenceCapture(5, value => chatUIElementReference = value);
            if (ShowHeader)
            {
                builder.AddContent(6, (RenderFragment)RenderHeader);
            }
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "e-chat-content");
            // Without a header the content area takes the full height; with one, the height value
            // is left empty for the stylesheet to decide.
            builder.AddAttribute(9, "style", "height: " + (ShowHeader ? "" : "100%"));
            builder.AddContent(10, (RenderFragment)RenderPinnedMessage);
            builder.AddContent(11, (RenderFragment)RenderMessageWrapper);
            builder.AddContent(12, (RenderFragment)RenderTypingSuggestions);
            if (ShowFooter)
            {
                builder.AddContent(13, (RenderFragment)RenderFooter);
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// The user's status icon is nested in the header icon, so it appears only when
        /// HeaderIconCss is set.
        /// </summary>
        private void RenderHeader(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "e-chat-header");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "e-header");
            if (!string.IsNullOrEmpty(HeaderIconCss))
            {
                builder.OpenElement(4, "span");
                builder.AddAttribute(5, "class", "e-icons e-header-icon " + HeaderIconCss);
                if (!string.IsNullOrEmpty(User.StatusIconCss))
                {
                    builder.OpenElement(6, "span");
                    builder.AddAttribute(7, "class", "e-user-status-icon " + User.StatusIconCss);
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "e-header-text");
            // HeaderText is inserted as markup without sanitizing, unlike message text.
            builder.AddContent(10, GetRawContent(HeaderText));
            builder.CloseElement();
            if (chatHeaderToolbar != null)
            {
                builder.OpenComponent<SfToolbar>(11);
                builder.AddAttribute(12, "class", "e-chat-toolbar");
                builder.AddAttribute(13, "Width", string.IsNullOrEmpty(chatHeaderToolbar.Width) ? "auto" : chatHeaderToolbar.Width);
                builder.AddAttribute(14, "ChildContent", (RenderFragment)RenderHeaderToolbarItems);
                builder.CloseComponent();
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Every header item gets the e-chat-ui-toolbar-item class in addition to its own CssClass
        /// and the same click handler, which raises the header toolbar's ItemClicked.
        /// </summary>
        private void RenderHeaderToolbarItems(RenderTreeBuilder builder)
        {
            if (chatToolbarItems != null && chatToolbarItems.Count > 0)
            {
                builder.OpenComponent<ToolbarItems>(0);
                builder.AddAttribute(1, "ChildContent", (RenderFragment)(itemsBuilder =>
                {
                    foreach (HeaderToolbarItem toolbarItem in chatToolbarItems)
                    {
                        itemsBuilder.OpenComponent<ToolbarItem>(2);
                        itemsBuilder.AddAttribute(3, "Text", toolbarItem.Text);
                        itemsBuilder.AddAttribute(4, "PrefixIcon", toolbarItem.IconCss);
                        itemsBuilder.AddAttribute(5, "Type", toolbarItem.Type);
                        itemsBuilder.AddAttribute(6, "Visible", toolbarItem.Visible);
                        itemsBuilder.AddAttribute(7, "Disabled", toolbarItem.Disabled);
                        itemsBuilder.AddAttribute(8, "TooltipText", toolbarItem.Tooltip);
                        itemsBuilder.AddAttribute(9, "CssClass", string.IsNullOrEmpty(toolbarItem.CssClass) ? "e-chat-ui-toolbar-item" : toolbarItem.CssClass + " e-chat-ui-toolbar-item");
                        itemsBuilder.AddAttribute(10, "OnClick", EventCallback.Factory.Create<Syncfusion.Blazor.Navigations.ClickEventArgs>(this, ChatHeaderToolbarItemClickHandler));
                        itemsBuilder.AddAttribute(11, "TabIndex", toolbarItem.TabIndex);
                        if (toolbarItem.Template != null)
                        {
                            itemsBuilder.AddAttribute(12, "Template", (RenderFragment)(templateBuilder => templateBuilder.AddContent(13, toolbarItem.Template)));
                        }
                        itemsBuilder.CloseComponent();
                    }
                }));
                builder.CloseComponent();
            }
        }

        /// <summary>
        /// Always rendered and shown with display flex only while IsPinned; the menu item icons are
        /// the exact strings PinnedDropdownSelected compares.
        /// </summary>
        private void RenderPinnedMessage(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "e-pinned-message-wrapper");
            builder.AddAttribute(2, "style", "display: " + (IsPinned ? "flex" : "none"));
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "e-pinned-message");
            builder.AddMarkupContent(5, "<span class=\"e-icons e-chat-pin\"></span>");
            builder.OpenElement(6, "span");
            builder.AddAttribute(7, "class", "e-pinned-message-text");
            if (PinnedMessageModel != null)
            {
                builder.AddContent(8, GetMessageRenderFragment(PinnedMessageModel, null));
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenComponent<SfDropDownButton>(9);
            builder.AddAttribute(10, "id", "pinnedMessageDropdown");
            builder.AddAttribute(11, "CssClass", "e-pinned-dropdown-popup e-caret-hide");
            builder.AddAttribute(12, "IconCss", "e-icons e-more-vertical-1");
            builder.AddAttribute(13, "ChildContent", (RenderFragment)(dropDownBuilder =>
            {
                dropDownBuilder.OpenComponent<DropDownButtonEvents>(14);
                dropDownBuilder.AddAttribute(15, "ItemSelected", EventCallback.Factory.Create<MenuEventArgs>(this, PinnedDropdownSelected));
                dropDownBuilder.CloseComponent();
                dropDownBuilder.OpenComponent<DropDownMenuItems>(16);
                dropDownBuilder.AddAttribute(17, "ChildContent", (RenderFragment)(menuBuilder =>
                {
                    menuBuilder.OpenComponent<DropDownMenuItem>(18);
                    menuBuilder.AddAttribute(19, "Text", "View in Chat");
                    menuBuilder.AddAttribute(20, "IconCss", "e-icons e-chat-view");
                    menuBuilder.CloseComponent();
                    menuBuilder.OpenComponent<DropDownMenuItem>(21);
                    menuBuilder.AddAttribute(22, "Text", "Unpin");
                    menuBuilder.AddAttribute(23, "IconCss", "e-icons e-chat-unpin");
                    menuBuilder.CloseComponent();
                }));
                dropDownBuilder.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }

        /// <summary>
        /// Scrolling the list runs OnScroll for hiding toolbars and for loading more history. The
        /// empty template shows only when Messages is empty, otherwise Virtualize renders the
        /// loaded groups; messageIndex restarts at 0 for every render of the list.
        /// </summary>
        private void RenderMessageWrapper(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "e-message-wrapper " + (LoadOnDemand ? "e-load-on-demand" : ""));
            builder.AddAttribute(2, "onscroll", EventCallback.Factory.Create<EventArgs>(this, OnScroll));
            builder.AddAttribute(3, "tabindex", "0");
            builder.OpenComponent<SfSpinner>(4);
            builder.AddAttribute(5, "Visible", spinnerVisiblity);
            builder.AddAttribute(6, "VisibleChanged", EventCallback.Factory.Create<bool>(this, (bool value) => { spinnerVisiblity = value; }));
            builder.CloseComponent();
            if ((Messages == null || Messages.Count <= 0) && EmptyChatTemplate != null)
            {
                builder.OpenElement(7, "div");
                builder.AddAttribute(8, "class", "e-empty-chat-template");
                builder.AddContent(9, EmptyChatTemplate);
                builder.CloseElement();
            }
            if (Messages != null && Messages.Count > 0)
            {
                messageIndex = 0;
                builder.OpenComponent<Virtualize<(List<ChatMessage>, List<List<MessageToolbarItem>>)>>(10);
                builder.AddAttribute(11, "Items", LoadingGroupedMessageAndToolbar.Data);
                builder.AddAttribute(12, "ChildContent", (RenderFragment<(List<ChatMessage>, List<List<MessageToolbarItem>>)>)(group => groupBuilder => RenderMessageGroup(groupBuilder, group)));
                builder.CloseComponent();
            }
            builder.CloseElement();
        }

        /// <summary>
        /// Renders one author run. The current user's groups align right unless compact mode is on,
        /// and other users, or everyone in compact mode, get a header with name, time, avatar and
        /// status. Fields such as lastMessageTime, isCurrentUser and messageIndex carry from group
        /// to group in the order groups are rendered.
        /// </summary>
        private void RenderMessageGroup(RenderTreeBuilder builder, (List<ChatMessage>, List<List<MessageToolbarItem>>) group)
        {
            ChatMessage firstMessage = group.Item1[0];
            UserModel author = firstMessage.Author;
            isCurrentUser = User.ID == author.ID;
            bool isSameDate = CheckSameDate(firstMessage.Timestamp, lastMessageTime);
            // A time break goes above the very first message of the list and wherever the date
            // differs from the previously rendered message.
            if (ShowTimeBreak && (firstMessage == Messages[0] || !isSameDate))
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "e-timebreak " + (TimeBreakTemplate != null ? "e-timebreak-template" : ""));
                if (TimeBreakTemplate != null)
                {
                    TimeBreakTemplateContext timeBreakContext = new TimeBreakTemplateContext
                    {
                        MessageDate = firstMessage.Timestamp ?? DateTime.Now
                    };
                    builder.AddContent(2, TimeBreakTemplate(timeBreakContext));
                }
                else
                {
                    builder.OpenElement(3, "span");
                    builder.AddAttribute(4, "class", "e-timestamp");
                    // The built-in break label uses the "MMMM dd, yyyy" format, ignoring the
                    // message's own timestamp format.
                    builder.AddContent(5, GetRawContent(GetTime(firstMessage.Timestamp, "MMMM dd, yyyy")));
                    builder.CloseElement();
                }
                builder.CloseElement();
            }

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "e-message-group " + (!EnableCompactMode && isCurrentUser ? "e-right" : "e-left") + " " + (MessageTemplate != null ? "e-message-item-template" : ""));
            // The group key is the running message index of its first message, so keys shift when
            // earlier messages are removed.
            builder.SetKey(messageIndex);
            if ((!isCurrentUser || EnableCompactMode) && MessageTemplate == null && !string.IsNullOrEmpty(author.User))
            {
                builder.OpenElement(8, "div");
                builder.AddAttribute(9, "class", "e-message-header-container");
                builder.OpenElement(10, "div");
                builder.AddAttribute(11, "class", "e-message-header");
                builder.AddContent(12, author.User);
                builder.CloseElement();
                if (ShowTimestamp)
                {
                    builder.OpenElement(13, "div");
                    builder.AddAttribute(14, "class", "e-time");
                    builder.AddContent(15, GetTime(firstMessage.Timestamp, firstMessage.TimestampFormat));
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.OpenElement(16, "span");
                builder.AddAttribute(17, "class", "e-message-icon " + (!string.IsNullOrEmpty(author.CssClass) ? author.CssClass : ""));
                builder.AddAttribute(18, "style", !string.IsNullOrEmpty(author.AvatarBgColor) ? "background-color: " + author.AvatarBgColor + ";" : "");
                if (!string.IsNullOrEmpty(author.AvatarUrl))
                {
                    builder.OpenElement(19, "img");
                    builder.AddAttribute(20, "src", author.AvatarUrl);
                    builder.AddAttribute(21, "alt", author.User);
                    builder.CloseElement();
                }
                else
                {
                    builder.AddContent(22, GetInitial(author.User));
                }
                // The tooltip maps the known status classes to Available, Away, Busy or Offline;
                // any other status class gets an empty title.
                string statusTitle = string.Empty;
                if (author.StatusIconCss != null)
                {
                    if (author.StatusIconCss.Contains("e-user-online", StringComparison.Ordinal))
                    {
                        statusTitle = "Available";
                    }
                    else if (author.StatusIconCss.Contains("e-user-away", StringComparison.Ordinal))
                    {
                        statusTitle = "Away";
                    }
                    else if (author.StatusIconCss.Contains("e-user-busy", StringComparison.Ordinal))
                    {
                        statusTitle = "Busy";
                    }
                    else if (author.StatusIconCss.Contains("e-user-offline", StringComparison.Ordinal))
                    {
                        statusTitle = "Offline";
                    }
                }
                if (!string.IsNullOrEmpty(author.StatusIconCss))
                {
                    builder.OpenElement(23, "span");
                    builder.AddAttribute(24, "class", "e-user-status-icon " + author.StatusIconCss);
                    builder.AddAttribute(25, "title", statusTitle);
                    builder.CloseElement();
                }
                builder.CloseElement();
            }

            for (int i = 0; i < group.Item1.Count; i++)
            {
                ChatMessage groupMessage = group.Item1[i];
                List<MessageToolbarItem> groupToolbars = group.Item2[i];
                // A pinned message found while rendering sets the pinned bar's state; the bar was
                // built earlier in the tree, so it shows the change on a later render.
                if (groupMessage.IsPinned)
                {
                    IsPinned = true;
                    PinnedMessageModel = groupMessage;
                }
                builder.OpenElement(26, "div");
                builder.AddAttribute(27, "class", "e-message-item");
                builder.AddAttribute(28, "id", groupMessage.ID);
                // Mouse over and out go through the 30 ms debounce, so the message toolbar follows
                // the pointer without a client call on every event.
                builder.AddAttribute(29, "onmouseover", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, (Microsoft.AspNetCore.Components.Web.MouseEventArgs args) => HandleMouseOverAndLeave(groupMessage.ID, true)));
                builder.AddAttribute(30, "onmouseout", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, (Microsoft.AspNetCore.Components.Web.MouseEventArgs args) => HandleMouseOverAndLeave(groupMessage.ID, false)));
                builder.OpenComponent<SfToolbar>(31);
                builder.AddAttribute(32, "CssClass", "e-chat-message-toolbar");
                builder.AddAttribute(33, "Width", messageOptionsToolbar == null || string.IsNullOrEmpty(messageOptionsToolbar.Width) ? "auto" : messageOptionsToolbar.Width);
                builder.AddAttribute(34, "ChildContent", (RenderFragment)(toolbarBuilder => RenderMessageToolbarItems(toolbarBuilder, groupMessage, groupToolbars)));
                builder.CloseComponent();
                // Three layouts: a custom MessageTemplate; the current user's own layout with
                // time, reply or forward marker, text and delivery status; and a plain layout for
                // other users or compact mode.
                if (MessageTemplate != null)
                {
                    MessageTemplateContext messageContext = new MessageTemplateContext { Message = groupMessage, Index = messageIndex };
                    builder.AddContent(35, MessageTemplate(messageContext));
                }
                else if (isCurrentUser && !EnableCompactMode)
                {
                    if (ShowTimestamp)
                    {
                        builder.OpenElement(36, "div");
                        builder.AddAttribute(37, "class", "e-time");
                        builder.AddContent(38, GetTime(groupMessage.Timestamp, groupMessage.TimestampFormat));
                        builder.CloseElement();
                    }
                    builder.OpenElement(39, "div");
                    builder.AddAttribute(40, "class", "e-status-wrapper");
                    builder.OpenElement(41, "div");
                    builder.AddAttribute(42, "class", "e-status-item");
                    builder.OpenElement(43, "div");
                    builder.AddAttribute(44, "class", "e-message-content");
                    if (groupMessage.RepliedTo != null)
                    {
                        // Only the own-message layout makes the reply preview clickable to scroll
                        // to the original message.
                        builder.AddContent(45, (RenderFragment)(replyBuilder => RenderRepliedMessage(replyBuilder, groupMessage.RepliedTo, true)));
                    }
                    else if (groupMessage.IsForwarded)
                    {
                        builder.OpenElement(46, "div");
                        builder.AddAttribute(47, "class", "e-forwarded-indicator");
                        builder.AddMarkupContent(48, "<span class=\"e-icons e-chat-forward\"></span>");
                        builder.OpenElement(49, "div");
                        builder.AddAttribute(50, "class", "e-forward-message");
                        // The own-message layout shows a localized "Forwarded" label, while the
                        // other-user layout uses the fixed English word.
                        builder.AddContent(51, Localizer!.GetText("ChatUI_Forwarded_Message") ?? "Forwarded");
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                    builder.OpenElement(52, "div");
                    builder.AddAttribute(53, "class", "e-text");
                    builder.AddContent(54, GetMessageRenderFragment(groupMessage, null));
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.OpenElement(55, "span");
                    builder.AddAttribute(56, "class", "e-status-icon " + (groupMessage.Status != null ? groupMessage.Status.IconCss : ""));
                    builder.AddAttribute(57, "title", groupMessage.Status != null ? groupMessage.Status.Tooltip : "");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.OpenElement(58, "div");
                    builder.AddAttribute(59, "class", "e-status-text");
                    // Status text is inserted as raw markup.
                    builder.AddContent(60, GetRawContent(groupMessage.Status != null ? groupMessage.Status.Text : ""));
                    builder.CloseElement();
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(61, "div");
                    builder.AddAttribute(62, "class", "e-message-content");
                    if (groupMessage.RepliedTo != null)
                    {
                        builder.AddContent(63, (RenderFragment)(replyBuilder => RenderRepliedMessage(replyBuilder, groupMessage.RepliedTo, false)));
                    }
                    else if (groupMessage.IsForwarded)
                    {
                        builder.OpenElement(64, "div");
                        builder.AddAttribute(65, "class", "e-forwarded-indicator");
                        builder.AddMarkupContent(66, "<span class=\"e-icons e-chat-forward\"></span>");
                        builder.AddContent(67, "Forwarded");
                        builder.CloseElement();
                    }
                    builder.OpenElement(68, "div");
                    builder.AddAttribute(69, "class", "e-text");
                    builder.AddContent(70, GetMessageRenderFragment(groupMessage, null));
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
                // Remembered per message, so the next group's time-break check compares with the
                // last message rendered before it.
                lastMessageTime = groupMessage.Timestamp;
                messageIndex++;
            }
            builder.CloseElement();
        }

        /// <summary>
        /// Items that configure nothing are skipped; each click passes the exact message and item
        /// instances to MessageOptionsToolbarItemClick, which pin and copy handling edit or
        /// replace.
        /// </summary>
        private void RenderMessageToolbarItems(RenderTreeBuilder builder, ChatMessage groupMessage, List<MessageToolbarItem> groupToolbars)
        {
            builder.OpenComponent<ToolbarItems>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(itemsBuilder =>
            {
                if (groupToolbars != null && groupToolbars.Count > 0)
                {
                    foreach (MessageToolbarItem toolbarItem in groupToolbars)
                    {
                        if (IsDefaultToolbarItem(toolbarItem))
                        {
                            continue;
                        }
                        itemsBuilder.OpenComponent<ToolbarItem>(2);
                        itemsBuilder.AddAttribute(3, "Text", toolbarItem.Text);
                        itemsBuilder.AddAttribute(4, "PrefixIcon", toolbarItem.IconCss);
                        itemsBuilder.AddAttribute(5, "Type", toolbarItem.Type);
                        itemsBuilder.AddAttribute(6, "Visible", toolbarItem.Visible);
                        itemsBuilder.AddAttribute(7, "Disabled", toolbarItem.Disabled);
                        itemsBuilder.AddAttribute(8, "TooltipText", toolbarItem.Tooltip);
                        itemsBuilder.AddAttribute(9, "CssClass", toolbarItem.CssClass);
                        itemsBuilder.AddAttribute(10, "TabIndex", toolbarItem.TabIndex);
                        itemsBuilder.AddAttribute(11, "OnClick", EventCallback.Factory.Create<Syncfusion.Blazor.Navigations.ClickEventArgs>(this, (Syncfusion.Blazor.Navigations.ClickEventArgs args) =>
                        {
                            return MessageOptionsToolbarItemClick(args, groupMessage, toolbarItem);
                        }));
                        if (toolbarItem.Template != null)
                        {
                            itemsBuilder.AddAttribute(12, "Template", (RenderFragment)(templateBuilder => templateBuilder.AddContent(13, toolbarItem.Template)));
                        }
                        itemsBuilder.CloseComponent();
                    }
                }
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Shows author, time and text of the replied message; canScrollToMessage adds a click that
        /// scrolls to the original by its message id.
        /// </summary>
        private void RenderRepliedMessage(RenderTreeBuilder builder, MessageReplyModel repliedMessage, bool canScrollToMessage)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "e-reply-wrapper");
            if (canScrollToMessage)
            {
                builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, (Microsoft.AspNetCore.Components.Web.MouseEventArgs args) => ScrollToRepliedMessage(repliedMessage.MessageID)));
            }
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "e-reply-content");
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "e-reply-message-details");
            builder.OpenElement(7, "span");
            builder.AddAttribute(8, "class", "e-reply-message-user");
            builder.AddContent(9, repliedMessage.User.User);
            builder.CloseElement();
            builder.OpenElement(10, "span");
            builder.AddAttribute(11, "class", "e-reply-message-time");
            builder.AddContent(12, GetTime(repliedMessage.Timestamp, repliedMessage.TimestampFormat));
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(13, "span");
            builder.AddAttribute(14, "class", "e-reply-message-text");
            builder.AddContent(15, GetMessageRenderFragment(null, repliedMessage));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// The typing area shows up to three avatars, the typing text and three animated dots, or
        /// the custom template with the full user list. It also holds the scroll-down button placed
        /// by its id and the suggestion list.
        /// </summary>
        private void RenderTypingSuggestions(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "e-typing-suggestions");
            builder.AddAttribute(2, "id", typingSuggestionsID);
            if (TypingUsers != null && TypingUsers.Count > 0)
            {
                builder.OpenElement(3, "div");
                builder.AddAttribute(4, "class", "e-typing-indicator " + typingUsersTemplate);
                if (TypingUsersTemplate != null)
                {
                    TypingUsersTemplateContext typingContext = new TypingUsersTemplateContext { Users = TypingUsers };
                    builder.AddContent(5, TypingUsersTemplate(typingContext));
                }
                else
                {
                    for (int i = 0; i < 3 && i < TypingUsers.Count; i++)
                    {
                        UserModel typingUser = TypingUsers[i];
                        string avatarClass = "e-user-icon " + (!string.IsNullOrEmpty(typingUser.CssClass) ? typingUser.CssClass : "");
                        string avatarStyle = " " + (!string.IsNullOrEmpty(typingUser.AvatarBgColor) ? "background-color: " + typingUser.AvatarBgColor + ";" : "");
                        if (!string.IsNullOrEmpty(typingUser.AvatarUrl))
                        {
                            builder.OpenElement(6, "img");
                            builder.AddAttribute(7, "class", avatarClass);
                            builder.AddAttribute(8, "style", avatarStyle);
                            builder.AddAttribute(9, "src", typingUser.AvatarUrl);
                            builder.AddAttribute(10, "alt", typingUser.User);
                            builder.CloseElement();
                        }
                        else
                        {
                            builder.OpenElement(11, "span");
                            builder.AddAttribute(12, "class", avatarClass);
                            builder.AddAttribute(13, "style", avatarStyle);
                            builder.AddContent(14, GetInitial(typingUser.User));
                            builder.CloseElement();
                        }
                    }
                    builder.OpenElement(15, "span");
                    builder.AddAttribute(16, "class", "e-user-text");
                    builder.AddContent(17, GetTypingUsersText());
                    builder.CloseElement();
                    builder.OpenElement(18, "div");
                    builder.AddAttribute(19, "class", "e-indicator-wrapper");
                    builder.AddContent(20, (MarkupString)string.Join(string.Empty, Enumerable.Repeat("<span class=\"e-indicator\"></span>", 3)));
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            builder.OpenComponent<SfFab>(21);
            builder.AddAttribute(22, "IconCss", "e-icons e-chat-scroll-down");
            // The button is positioned in this area through the "#e-chat-fab-" + ID selector built
            // at initialization.
            builder.AddAttribute(23, "Target", fabTargetID);
            builder.AddAttribute(24, "IsPrimary", false);
            // The class toggles visibility: OnScroll and UpdateScrollBehavior switch it between
            // the show and hide arrow classes.
            builder.AddAttribute(25, "CssClass", dropdownButtonClass);
            builder.AddAttribute(26, "id", "scrollDownButton");
            builder.AddAttribute(27, "Position", FabPosition.BottomRight);
            builder.AddAttribute(28, "tabindex", "0");
            builder.AddAttribute(29, "OnClick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, activateScrollToBottom));
            builder.CloseComponent();
            if (Suggestions != null && Suggestions.Count > 0)
            {
                builder.OpenElement(30, "div");
                builder.AddAttribute(31, "class", "e-suggestions " + (SuggestionTemplate != null ? "e-suggestion-item-template" : "") + " " + suggestionsClass);
                builder.OpenElement(32, "div");
                builder.AddAttribute(33, "class", "e-suggestion-list");
                builder.OpenElement(34, "ul");
                builder.AddAttribute(35, "tabindex", "-1");
                for (int index = 0; index < Suggestions.Count; index++)
                {
                    string suggestion = Suggestions[index];
                    builder.OpenElement(36, "li");
                    builder.AddAttribute(37, "tabindex", "0");
                    // Each iteration captures its own suggestion string, so every item sends its
                    // own text when clicked or when Enter is pressed.
                    builder.AddAttribute(38, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => OnSuggestionClick(suggestion)));
                    builder.AddAttribute(39, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, (KeyboardEventArgs e) => HandleSuggestionKeyDown(e, suggestion)));
                    if (SuggestionTemplate != null)
                    {
                        SuggestionTemplateContext suggestionContext = new SuggestionTemplateContext { Index = index, Suggestions = suggestion };
                        builder.AddContent(40, SuggestionTemplate(suggestionContext));
                    }
                    else
                    {
                        builder.AddContent(41, suggestion);
                    }
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        /// <summary>
        /// A FooterTemplate replaces the whole built-in footer, including the editor, reply preview
        /// and send icon, so none of the editor handlers apply then.
        /// </summary>
        private void RenderFooter(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", FooterClass);
            if (FooterTemplate != null)
            {
                builder.AddContent(2, FooterTemplate);
            }
            else
            {
                if (isMessageReplied)
                {
                    builder.OpenElement(3, "div");
                    builder.AddAttribute(4, "class", "e-reply-wrapper");
                    builder.OpenElement(5, "div");
                    builder.AddAttribute(6, "class", "e-reply-content");
                    builder.OpenElement(7, "div");
                    builder.AddAttribute(8, "class", "e-reply-message-details");
                    builder.OpenElement(9, "span");
                    builder.AddAttribute(10, "class", "e-reply-message-user");
                    builder.AddContent(11, footerRepliedMessage.User.User);
                    builder.CloseElement();
                    builder.OpenElement(12, "span");
                    builder.AddAttribute(13, "class", "e-reply-message-time");
                    builder.AddContent(14, GetTime(footerRepliedMessage.Timestamp, footerRepliedMessage.TimestampFormat));
                    builder.CloseElement();
                    builder.OpenElement(15, "span");
                    builder.AddAttribute(16, "class", "e-chat-close e-icons");
                    // The close icon only hides the reply preview; the message being written is
                    // kept.
                    builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, RemoveFooterReply));
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.OpenElement(18, "span");
                    builder.AddAttribute(19, "class", "e-reply-message-text");
                    builder.AddContent(20, GetMessageRenderFragment(null, footerRepliedMessage));
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.OpenElement(21, "div");
                builder.AddAttribute(22, "class", "e-textarea-icons-wrapper");
                builder.OpenElement(23, "div");
                // This id must match the textAreaID sent to the client in initialize and the
                // mention component's Target, or neither can find the editor.
                builder.AddAttribute(24, "id", ID + "-chatTextContainer");
                builder.AddAttribute(25, "class", "e-chat-textarea " + scrollbarDisplay);
                builder.AddAttribute(26, "contenteditable", "true");
                builder.AddAttribute(27, "placeholder", Placeholder);
                builder.AddAttribute(28, "role", "textbox");
                builder.AddAttribute(29, "aria-multiline", "true");
                builder.AddAttribute(30, "aria-label", Placeholder);
                // Every input reads the editor text back from the client and resizes the editor,
                // since a contenteditable element has no bound value.
                builder.AddAttribute(31, "oninput", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this, (Microsoft.AspNetCore.Components.ChangeEventArgs e) => MessageChanged(true, true)));
                builder.AddAttribute(32, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, (KeyboardEventArgs e) => HandleKeyDownAction(e, "textarea")));
                builder.AddAttribute(33, "onfocus", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.FocusEventArgs>(this, HandleFooterFocus));
                builder.AddAttribute(34, "onblur", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.FocusEventArgs>(this, HandleFooterBlur));
                builder.CloseElement();
                builder.OpenElement(35, "textarea");
                builder.AddAttribute(36, "class", "e-hidden-textarea");
                builder.AddAttribute(37, "name", "userPrompt");
                // A hidden textarea named userPrompt mirrors the last text read, keeping the value
                // in a form field as well.
                builder.AddAttribute(38, "value", textAreaValue);
                builder.CloseElement();
                // The mention popup is attached only when there is at least one user to mention.
                if (MentionUsers?.Count > 0)
                {
                    builder.AddContent(39, (RenderFragment)RenderMention);
                }
                builder.OpenElement(40, "div");
                builder.AddAttribute(41, "class", "e-footer-icons-wrapper");
                builder.OpenElement(42, "div");
                // The send icon's enabled state reflects the last text read from the client, not
                // the live editor content.
                builder.AddAttribute(43, "class", "e-icons e-chat-send " + (!string.IsNullOrEmpty(textAreaValue) ? "enabled" : "disabled"));
                builder.AddAttribute(44, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, MessageSent));
                builder.AddAttribute(45, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, (KeyboardEventArgs e) => HandleKeyDownAction(e, "sendicon")));
                builder.AddAttribute(46, "tabindex", "0");
                builder.AddAttribute(47, "role", "button");
                builder.AddAttribute(48, "aria-label", "Submit");
                builder.AddAttribute(49, "title", Localizer!.GetText("ChatUI_Send") ?? "Send");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        /// <summary>
        /// Attaches a mention popup to the footer editor by its id selector. The chosen user is
        /// inserted as a span with e-chat-mention-user-chip and data-user-id, which is the inner
        /// part the send path's pattern looks for, followed by a non-breaking space.
        /// </summary>
        private void RenderMention(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SfMention<UserModel>>(0);
            builder.AddAttribute(1, "RequireLeadingSpace", false);
            builder.AddAttribute(2, "SuffixText", "\u00A0");
            builder.AddAttribute(3, "ValueSelecting", EventCallback.Factory.Create<MentionValueSelectingEventArgs<UserModel>>(this, OnMentionValueSelecting));
            builder.AddAttribute(4, "ValueSelected", EventCallback.Factory.Create<MentionValueSelectedEventArgs<UserModel>>(this, OnMentionValueSelect));
            builder.AddAttribute(5, "PopupHeight", "200px");
            builder.AddAttribute(6, "PopupWidth", "250px");
            builder.AddAttribute(7, "AllowSpaces", true);
            builder.AddAttribute(8, "CssClass", "e-chat-mention");
            builder.AddAttribute(9, "Target", "#" + ID + "-chatTextContainer");
            builder.AddAttribute(10, "DataSource", (IEnumerable<UserModel>?)MentionUsers);
            builder.AddAttribute(11, "MentionChar", MentionChar);
            builder.AddAttribute(12, "ChildContent", (RenderFragment)(fieldBuilder =>
            {
                fieldBuilder.OpenComponent<MentionFieldSettings>(13);
                // Maps the popup's display and search text to the User property of UserModel.
                fieldBuilder.AddAttribute(14, "Text", "User");
                fieldBuilder.CloseComponent();
            }));
            builder.AddAttribute(15, "NoRecordsTemplate", (RenderFragment)(noRecordsBuilder =>
            {
                noRecordsBuilder.AddContent(16, Localizer?.GetText("ChatUI_MentionNoRecord") ?? "No records found");
            }));
            builder.AddAttribute(17, "ItemTemplate", (RenderFragment<UserModel>)(context => itemBuilder =>
            {
                itemBuilder.OpenElement(18, "div");
                itemBuilder.AddAttribute(19, "class", "e-chat-mention-item-template");
                itemBuilder.OpenElement(20, "span");
                itemBuilder.AddAttribute(21, "class", "e-chat-mention-user-icon " + context.CssClass);
                itemBuilder.AddAttribute(22, "style", "background-color: " + context.AvatarBgColor + ";");
                if (!string.IsNullOrEmpty(context.AvatarUrl))
                {
                    itemBuilder.OpenElement(23, "img");
                    itemBuilder.AddAttribute(24, "src", context.AvatarUrl);
                    itemBuilder.AddAttribute(25, "alt", context.User);
                    itemBuilder.AddAttribute(26, "class", "em-img");
                    itemBuilder.CloseElement();
                }
                else
                {
                    itemBuilder.AddContent(27, GetInitial(context.User));
                }
                itemBuilder.CloseElement();
                itemBuilder.OpenElement(28, "div");
                itemBuilder.AddAttribute(29, "class", "e-chat-mention-user-name");
                itemBuilder.AddContent(30, context.User);
                itemBuilder.CloseElement();
                itemBuilder.CloseElement();
            }));
            builder.AddAttribute(31, "DisplayTemplate", (RenderFragment<UserModel>)(context => displayBuilder =>
            {
                displayBuilder.OpenElement(32, "span");
                displayBuilder.AddAttribute(33, "class", "e-chat-mention-user-chip");
                displayBuilder.AddAttribute(34, "data-user-id", context.ID ?? "");
                displayBuilder.AddContent(35, context.User);
                displayBuilder.CloseElement();
            }));
            builder.CloseComponent();
        }
    }
}
