/*
 * Routes /novumczech-chatxcv to a page that shows a fixed 400 by 500 pixel Syncfusion chat window
 * prefilled with a scripted conversation between two users. OnInitialized builds both user models
 * and the message list before the first render. BuildRenderTree then hands the customer and that
 * list to the chat component.
 */
using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Syncfusion.Blazor.InteractiveChat;

namespace tech.pritenix.portal.Components.Pages;

[Route("/novumczech-chatxcv")]
public class Page_T16_Chat : ComponentBase {
    // Define the user and support agent
    private UserModel Customer;
    /// <summary>
    /// Referenced only as the author of messages; it is not passed to the chat component as its
    /// user.
    /// </summary>
    private UserModel SupportAgent;

    // List to hold chat messages
    private List<ChatMessage> ChatMessages;

    [Inject]
    private IJSRuntime JS { get; set; }

    /// <summary>
    /// Reads Customer and ChatMessages, which are set in OnInitialized; Blazor runs that before the
    /// first render, so they are not null here.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder) {
        RenderFragment titleContent = title => title.AddMarkupContent(2, "Chat – WELROVEL Czech");

        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", titleContent);
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\n\n\n\n");

        builder.OpenComponent<SfChatUI>(4);
        // The User parameter marks which participant the chat treats as the local user, here the
        // customer.
        builder.AddComponentParameter(5, "User", Customer);
        builder.AddComponentParameter(6, "HeaderText", "LiveAssist");
        builder.AddComponentParameter(7, "Messages", ChatMessages);
        builder.AddComponentParameter(8, "Width", "400px");
        builder.AddComponentParameter(9, "Height", "500px");
        builder.CloseComponent();
    }

    /// <summary>
    /// Runs once per component instance, so the conversation is rebuilt each time the page is
    /// created instead of being kept between visits.
    /// </summary>
    protected override void OnInitialized() {
        // Initialize users
        Customer = new UserModel { ID = "user-1001", User = "Richard Rose" };
        SupportAgent = new UserModel { ID = "agent-1001", User = "Donald Krish" };

        // Initialize chat messages
        ChatMessages = new List<ChatMessage> {
            new ChatMessage {
                // Messages are listed in time order, one minute apart, with authorship switching
                // between the two models in runs.
                Text = "Hi, I need help with my order.",
                Timestamp = new DateTime(2024, 12, 11, 9, 0, 0),
                Author = Customer
            },
            new ChatMessage {
                Text = "Sure, could you provide your order ID?",
                Timestamp = new DateTime(2024, 12, 11, 9, 1, 0),
                Author = SupportAgent
            },
            new ChatMessage {
                Text = "My order ID is #12345.",
                Timestamp = new DateTime(2024, 12, 11, 9, 2, 0),
                Author = Customer
            },
            new ChatMessage {
                Text = "Thank you. Let me check the details for you.",
                Timestamp = new DateTime(2024, 12, 11, 9, 3, 0),
                Author = SupportAgent
            },
            new ChatMessage {
                Text = "I found it! Your package was delivered yesterday at 3 PM.",
                Timestamp = new DateTime(2024, 12, 11, 9, 4, 0),
                Author = SupportAgent
            },
            new ChatMessage {
                Text = "Oh, I didn’t notice it. Let me check.",
                Timestamp = new DateTime(2024, 12, 11, 9, 5, 0),
                Author = Customer
            },
            new ChatMessage {
                Text = "Found it behind the planter. Thanks for your help!",
                Timestamp = new DateTime(2024, 12, 11, 9, 6, 0),
                Author = Customer
            }
        };
    }
}
