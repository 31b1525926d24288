/*
 * Exercises the chat and AI assist components through bUnit by rendering them, typing into their
 * editors, pressing keys and clicking toolbar icons. The editor text is not read from the DOM:
 * each Type call first sets up the JS call that returns the editor's text, then fires the input
 * event. Chat and Assist render a component with fixed parameters plus an optional child fragment
 * for toolbars, and the handlers they attach record sends or cancel them. Assertions read the
 * rendered markup, the bound message or prompt list, or the recorded JS invocations.
 */
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Syncfusion.Blazor;
using Syncfusion.Blazor.InteractiveChat;
using Xunit;

namespace InteractiveChat.Tests;

/// <summary>
/// Deriving from BunitContext gives each test its own renderer, services and JS interop, since
/// xUnit creates a new instance per test.
/// </summary>
public class ChatTests : BunitContext
{
    private const string ChatEditor = ".e-chat-textarea", AssistEditor = ".e-assist-textarea";
    /// <summary>
    /// Me is passed as the chat's User, so messages authored by Me render on the right side
    /// (checked through .e-right) and Ann's on the left.
    /// </summary>
    private static readonly UserModel Me = new() { ID = "me", User = "Me" }, Ann = new() { ID = "ann", User = "Ann" };

    public ChatTests()
    {
        // In loose mode, JS calls with no setup return defaults instead of throwing, so only calls
        // whose result matters need a setup.
        JSInterop.Mode = JSRuntimeMode.Loose;
        // Registers the string localizer service that rendering the components needs from the
        // container.
        Services.AddScoped<ISyncfusionStringLocalizer, NullSyncfusionStringLocalizer>();
    }

    // Types into the component's editor: on input the script hands the editor's text to the component.
    private void Type<T>(IRenderedComponent<T> cut, string editor, string text) where T : IComponent
    {
        // The handler matches any arguments and answers with the typed text. The editor is
        // compared with ChatEditor to pick which component's JS function to answer.
        JSInterop.Setup<string>(editor == ChatEditor ? "sfBlazor.ChatUI.getFooterValue" : "sfBlazor.AIAssistView.getFooterValue", _ => true).SetResult(text);
        cut.Find(editor).Input(text);
    }

    private static void Enter<T>(IRenderedComponent<T> cut, string editor) where T : IComponent =>
        cut.Find(editor).KeyDown(new KeyboardEventArgs { Key = "Enter" });

    /// <summary>
    /// The selector finds the icon element, and the click goes to its parent element.
    /// </summary>
    private static void ClickIcon<T>(IRenderedComponent<T> cut, string icon) where T : IComponent => cut.Find(icon).ParentElement!.Click();

    private IRenderedComponent<SfChatUI> Chat(List<ChatMessage> messages, RenderFragment? child = null, Action<ChatMessageSendEventArgs>? send = null) =>
        Render<SfChatUI>(p =>
        {
            // ShowTimeBreak turns on the day separators that the grouping test counts.
            p.Add(c => c.User, Me).Add(c => c.Messages, messages).Add(c => c.ShowTimeBreak, true);
            if (child != null) p.AddChildContent(child);
            if (send != null) p.Add(c => c.MessageSend, send);
        });

    private IRenderedComponent<SfAIAssistView> Assist(List<AssistViewPrompt>? prompts = null, RenderFragment? child = null, bool cancel = false) =>
        Render<SfAIAssistView>(p =>
        {
            p.Add(c => c.Prompts, prompts ?? new()).Add(c => c.PromptSuggestions, new List<string> { "Suggested" });
            // The reply is derived from the prompt, so "Hi" yields "Answer to Hi". With cancel
            // set, the handler also cancels every request.
            p.Add(c => c.PromptRequested, (AssistViewPromptRequestedEventArgs a) => { a.Response = "Answer to " + a.Prompt; a.Cancel = cancel; });
            if (child != null) p.AddChildContent(child);
        });

    /// <summary>
    /// Text is trimmed, so whitespace around the text in the markup does not affect comparisons.
    /// </summary>
    private static List<string> Texts<T>(IRenderedComponent<T> cut, string selector) where T : IComponent =>
        cut.FindAll(selector).Select(e => e.TextContent.Trim()).ToList();

    [Fact]
    public void TypedMessageIsSentWithEnterOrSendButtonAndShown()
    {
        var sent = new List<string>();
        var cut = Chat(new List<ChatMessage>(), send: a => sent.Add(a.Message!.Text));
        Type(cut, ChatEditor, "Hello");
        Enter(cut, ChatEditor);
        Type(cut, ChatEditor, "World");
        cut.Find(".e-chat-send").Click();
        cut.Render(); // the host re-renders after its MessageSend handler
        Assert.Equal(new[] { "Hello", "World" }, sent);
        Assert.Equal(new[] { "Hello", "World" }, Texts(cut, ".e-right .e-text"));
        // Two successful sends, one by Enter and one by the send button, clear the editor through
        // two emptyFooterValue calls.
        JSInterop.VerifyInvoke("sfBlazor.ChatUI.emptyFooterValue", 2);

        // The editor gives typed markup encoded; it stays text, and a handler in pasted markup is removed.
        Type(cut, ChatEditor, "&lt;b&gt;Hi&lt;/b&gt;<img src=\"x\" onerror=\"alert(1)\">");
        Enter(cut, ChatEditor);
        cut.Render();
        var shown = cut.FindAll(".e-right .e-text").Last();
        Assert.Equal("<b>Hi</b>", shown.TextContent.Trim());
        // The img element survives as markup, but its event-handler attribute is gone.
        Assert.Null(shown.QuerySelector("img")!.GetAttribute("onerror"));
    }

    [Fact]
    public void MessagesAreGroupedByAuthorWithTimeBreaksBetweenDays()
    {
        var day = new DateTime(2025, 3, 1, 10, 0, 0);
        var cut = Chat(new List<ChatMessage>
        {
            new() { Author = Ann, Text = "a1", Timestamp = day }, new() { Author = Ann, Text = "a2", Timestamp = day },
            new() { Author = Me, Text = "m1", Timestamp = day }, new() { Author = Ann, Text = "a3", Timestamp = day.AddDays(1) },
        });
        var groups = cut.FindAll(".e-message-group");
        // a1 and a2 are consecutive messages by Ann and form a group of 2. m1 by Me forms a group
        // of 1. a3 is by Ann again but on the next day, so it starts its own group of 1.
        Assert.Equal(new[] { 2, 1, 1 }, groups.Select(g => g.QuerySelectorAll(".e-message-item").Length));
        Assert.Equal(new[] { "e-left", "e-right", "e-left" }, groups.Select(g => g.ClassList.Contains("e-right") ? "e-right" : "e-left"));
        // One break is shown per distinct day, which makes two breaks here.
        Assert.Equal(new[] { "March 01, 2025", "March 02, 2025" }, Texts(cut, ".e-timebreak"));
    }

    [Fact]
    public void MessageToolbarCopiesRepliesPinsAndDeletes()
    {
        var messages = new List<ChatMessage> { new() { ID = "m1", Author = Ann, Text = "First" }, new() { ID = "m2", Author = Me, Text = "Second" } };
        var cut = Chat(messages);
        ClickIcon(cut, "#m1 .e-chat-copy");
        // The copy call's first argument is a dictionary, and its textToCopy entry carries the
        // message text.
        Assert.Equal("First", ((IDictionary<string, object>)JSInterop.VerifyInvoke("sfBlazor.ChatUI.handleCopySupport").Arguments[0]!)["textToCopy"]);
        ClickIcon(cut, "#m2 .e-chat-pin");
        // Pinning shows the pinned wrapper through a flex display style and puts the pinned
        // message's text in it.
        Assert.Contains("flex", cut.Find(".e-pinned-message-wrapper").GetAttribute("style"));
        Assert.Equal("Second", cut.Find(".e-pinned-message-text").TextContent);
        ClickIcon(cut, "#m1 .e-chat-reply");
        Assert.Equal("First", cut.Find(".e-footer .e-reply-message-text").TextContent);
        Type(cut, ChatEditor, "Answer");
        Enter(cut, ChatEditor);
        // Sending while replying appends the new message to the bound list as its third item, with
        // RepliedTo pointing at m1.
        Assert.Equal("m1", messages[2].RepliedTo!.MessageID);
        ClickIcon(cut, "#m2 .e-chat-trash");
        Assert.DoesNotContain(messages, m => m.ID == "m2");
        Assert.Empty(cut.FindAll("#m2"));
        // Deleting the pinned message m2 also hides the pinned wrapper again.
        Assert.Contains("none", cut.Find(".e-pinned-message-wrapper").GetAttribute("style"));

        // An asynchronous click handler is awaited, so the delete that follows it is shown.
        var awaited = Chat(new List<ChatMessage> { new() { ID = "a1", Author = Ann, Text = "Gone" } }, b =>
        {
            b.OpenComponent<MessageToolbar>(0);
            // This handler only awaits a delay, and the delete runs after it completes. That is
            // why the check below polls with WaitForAssertion instead of asserting at once.
            b.AddAttribute(1, nameof(MessageToolbar.ItemClicked), EventCallback.Factory.Create<MessageToolbarItemClickedEventArgs>(this, async _ => await Task.Delay(50)));
            b.AddAttribute(2, nameof(MessageToolbar.ChildContent), (RenderFragment)(i => { i.OpenComponent<MessageToolbarItem>(3); i.AddAttribute(4, "IconCss", "e-icons e-chat-trash"); i.CloseComponent(); }));
            b.CloseComponent();
        });
        ClickIcon(awaited, "#a1 .e-chat-trash");
        awaited.WaitForAssertion(() => Assert.Empty(awaited.FindAll("#a1")));
    }

    [Fact]
    public void EachReplyKeepsTheQuoteItWasSentWith()
    {
        var cut = Chat(new List<ChatMessage> { new() { ID = "m1", Author = Ann, Text = "First" }, new() { ID = "m2", Author = Ann, Text = "Second" } });
        foreach (var id in new[] { "m1", "m2" })
        {
            ClickIcon(cut, $"#{id} .e-chat-reply");
            Type(cut, ChatEditor, "Re " + id);
            Enter(cut, ChatEditor);
        }
        // Each sent reply shows the quote of the message it answered, so the second reply shows
        // "Second" and not the first reply's "First".
        Assert.Equal(new[] { "First", "Second" }, Texts(cut, ".e-message-item .e-reply-message-text"));
    }

    [Fact]
    public void MessageSentAfterADeleteGetsAnIdOfItsOwn()
    {
        var messages = new List<ChatMessage> { new() { Author = Ann, Text = "a" }, new() { Author = Ann, Text = "b" }, new() { Author = Me, Text = "c" } };
        var cut = Chat(messages);
        // The selector uses messages[1].ID even though the test gave no IDs. It relies on the
        // component having filled one in after rendering.
        ClickIcon(cut, $"#{messages[1].ID} .e-chat-trash");
        Type(cut, ChatEditor, "d");
        Enter(cut, ChatEditor);
        // After b is deleted, the items are a, c and d, and their three ids must differ, so d does
        // not reuse an id that is still present.
        Assert.Equal(3, cut.FindAll(".e-message-item").Select(e => e.Id).Distinct().Count());

        // Deleting the only message leaves an empty list, and a message sent afterwards is then
        // the single item shown.
        var only = Chat(new List<ChatMessage> { new() { ID = "o1", Author = Ann, Text = "Only" } });
        ClickIcon(only, "#o1 .e-chat-trash");
        Type(only, ChatEditor, "New");
        Enter(only, ChatEditor);
        Assert.Equal(new[] { "New" }, Texts(only, ".e-message-item .e-text"));
    }

    [Fact]
    public void HeaderToolbarItemRaisesItsClick()
    {
        ChatToolbarItemClickedEventArgs? clicked = null;
        var cut = Chat(new List<ChatMessage>(), b =>
        {
            b.OpenComponent<HeaderToolbar>(0);
            b.AddAttribute(1, nameof(HeaderToolbar.ItemClicked), EventCallback.Factory.Create<ChatToolbarItemClickedEventArgs>(this, a => clicked = a));
            b.AddAttribute(2, nameof(HeaderToolbar.ChildContent), (RenderFragment)(i => { i.OpenComponent<HeaderToolbarItem>(3); i.AddAttribute(4, "Text", "Call"); i.CloseComponent(); }));
            b.CloseComponent();
        });
        // The header toolbar item with Text "Call" renders as a toolbar button, and clicking it
        // passes that item to ItemClicked.
        cut.Find(".e-chat-toolbar .e-tbar-btn").Click();
        Assert.Equal("Call", clicked!.Item!.Text);
    }

    [Fact]
    public void TypedPromptAndClickedSuggestionGetTheirResponses()
    {
        var cut = Assist();
        Type(cut, AssistEditor, "Hi");
        Enter(cut, AssistEditor);
        // Clicking the one suggestion sends "Suggested" as a prompt, and it gets its response from
        // the same handler as a typed prompt.
        cut.Find(".e-suggestion-list li").Click();
        Assert.Equal(new[] { "Hi", "Suggested" }, Texts(cut, ".e-prompt-text"));
        Assert.Equal(new[] { "Answer to Hi", "Answer to Suggested" }, Texts(cut, ".e-content-body"));
    }

    [Fact]
    public void ResponseAndPromptToolbarsCopyRateAndEdit()
    {
        var prompts = new List<AssistViewPrompt> { new() { Prompt = "Q", Response = "A" } };
        var cut = Assist(prompts);
        ClickIcon(cut, ".e-output-container .e-assist-copy");
        ClickIcon(cut, ".e-prompt-container .e-assist-copy");
        // Invocations keep call order: the response copy gives "A" first, then the prompt copy
        // gives "Q".
        Assert.Equal(new[] { "A", "Q" }, JSInterop.Invocations["sfBlazor.AIAssistView.copyHandler"].Select(i => i.Arguments[0]));
        ClickIcon(cut, ".e-assist-like");
        Assert.True(prompts[0].IsResponseHelpful);
        // A like sets IsResponseHelpful to true and swaps in the filled like icon. A dislike then
        // sets it to false.
        Assert.Single(cut.FindAll(".e-assist-like-filled"));
        ClickIcon(cut, ".e-assist-dislike");
        Assert.False(prompts[0].IsResponseHelpful);
        ClickIcon(cut, ".e-prompt-container .e-assist-edit");
        // Edit puts the prompt's text back into the editor through updateFooterValue, under the
        // key "value".
        Assert.Equal("Q", ((IDictionary<string, object>)JSInterop.VerifyInvoke("sfBlazor.AIAssistView.updateFooterValue").Arguments[0]!)["value"]);
    }

    [Fact]
    public void BlankMessageOrPromptIsNotSent()
    {
        var sent = 0;
        var chat = Chat(new List<ChatMessage>(), send: _ => sent++);
        Type(chat, ChatEditor, "  ");
        Enter(chat, ChatEditor);
        chat.Find(".e-chat-send").Click();
        var assist = Assist();
        Type(assist, AssistEditor, " ");
        Enter(assist, AssistEditor);
        // Whitespace-only text raises no MessageSend, whether sent by Enter or by the send button,
        // and adds no prompt.
        Assert.Equal(0, sent);
        Assert.Empty(assist.Instance.Prompts);
    }

    [Fact]
    public void CancelInAnEventStopsItsAction()
    {
        var cancelled = 0;
        var messages = new List<ChatMessage> { new() { ID = "m1", Author = Me, Text = "Keep" } };
        var chat = Chat(messages, b =>
        {
            b.OpenComponent<MessageToolbar>(0);
            // ++cancelled > 0 is true on every call, so this sets Cancel and counts the clicks in
            // one step.
            b.AddAttribute(1, nameof(MessageToolbar.ItemClicked), EventCallback.Factory.Create<MessageToolbarItemClickedEventArgs>(this, a => a.Cancel = ++cancelled > 0));
            b.AddAttribute(2, nameof(MessageToolbar.ChildContent), (RenderFragment)(i => { i.OpenComponent<MessageToolbarItem>(3); i.AddAttribute(4, "IconCss", "e-icons e-chat-trash"); i.CloseComponent(); }));
            b.CloseComponent();
        });
        ClickIcon(chat, "#m1 .e-chat-trash");
        Assert.Single(messages);
        var refused = Chat(new List<ChatMessage>(), send: a => a.Cancel = true);
        Type(refused, ChatEditor, "Not this");
        Enter(refused, ChatEditor);
        refused.Render();
        // A send cancelled in MessageSend leaves both the bound list and the markup without the
        // message.
        Assert.Empty(refused.Instance.Messages);
        Assert.Empty(refused.FindAll(".e-message-item"));

        var prompts = new List<AssistViewPrompt> { new() { Prompt = "Q", Response = "A" } };
        var assist = Assist(prompts, b =>
        {
            b.OpenComponent<ResponseToolbar>(0);
            b.AddAttribute(1, nameof(ResponseToolbar.ItemClicked), EventCallback.Factory.Create<AssistViewToolbarItemClickedEventArgs>(this, a => a.Cancel = ++cancelled > 0));
            b.CloseComponent();
        }, cancel: true);
        ClickIcon(assist, ".e-assist-like");
        Assert.Null(prompts[0].IsResponseHelpful);
        // One cancel came from the message toolbar's delete and one from the response toolbar's
        // like, giving 2.
        Assert.Equal(2, cancelled);
        Type(assist, AssistEditor, "Q2");
        Enter(assist, AssistEditor);
        // Because PromptRequested cancels, the prompt Q2 is still shown, but no response is added
        // for it; only the given "A" remains.
        Assert.Equal(new[] { "Q", "Q2" }, Texts(assist, ".e-prompt-text"));
        Assert.Equal(new[] { "A" }, Texts(assist, ".e-content-body"));
    }
}
