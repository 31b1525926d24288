using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Syncfusion.Blazor.InteractiveChat
{
    /// <summary>
    /// Represents the context for rendering custom suggestion templates.
    /// </summary>
    public class SuggestionTemplateContext
    {
        /// <summary>
        /// Gets or sets the index of the currently clicked suggestion.
        /// </summary>
        /// <value>The zero-based index of the clicked suggestion, or -1 if no suggestion has been clicked.</value>
        public int Index { get; set; } = -1;

        /// <summary>
        /// Gets or sets the suggestion text that was clicked by the user.
        /// </summary>
        /// <value>The text of the clicked suggestion.</value>
        public string Suggestions { get; set; } = string.Empty;
    }

    /// <summary>
    /// Represents the context for rendering typing indicator templates.
    /// </summary>
    public class TypingUsersTemplateContext
    {
        /// <summary>
        /// Gets or sets the list of users who are currently typing.
        /// </summary>
        /// <value>The collection of users who are currently in the process of typing a message.</value>
        public List<UserModel>? Users { get; set; }
    }

    /// <summary>
    /// Represents the context for rendering custom message templates.
    /// </summary>
    public class MessageTemplateContext
    {
        /// <summary>
        /// Gets or sets the message object containing the message content and metadata.
        /// </summary>
        public ChatMessage? Message { get; set; }

        /// <summary>
        /// Gets or sets the index of the message with in the list.
        /// </summary>
        /// <value>The zero-based index of the message in the messages collection.</value>
        public int Index { get; set; } = -1;
    }

    /// <summary>
    /// Represents the context for rendering custom time break templates between messages.
    /// </summary>
    public class TimeBreakTemplateContext
    {
        /// <summary>
        /// Gets or sets the date and time of the message that follows the time break.
        /// </summary>
        /// <value>The timestamp of the next message, or null if unavailable.</value>
        public DateTime? MessageDate { get; set; }
    }

    /// <summary>
    /// Represents the event arguments for the message sending event.
    /// </summary>
    public class ChatMessageSendEventArgs
    {
        /// <summary>
        /// Gets or sets a value indicating whether the send action should be cancelled.
        /// Set this property to <c>true</c> in the event handler to prevent the message from being sent.
        /// </summary>
        public bool Cancel { get; set; }

        /// <summary>
        /// Gets or sets the message object that is about to be sent.
        /// The value of this property represents the message content.
        /// </summary>
        public ChatMessage? Message { get; set; }
    }

    /// <summary>
    /// Represents the event arguments for the user typing indicator event.
    /// </summary>
    public class ChatUserTypingEventArgs
    {
        /// <summary>
        /// Gets or sets the user who is currently typing.
        /// </summary>
        /// <value>The user model representing who is typing.</value>
        public UserModel? User { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the user is actively typing.
        /// </summary>
        /// <value><c>true</c> if the user is typing; otherwise, <c>false</c>.</value>
        public bool IsTyping { get; set; }
    }
}
