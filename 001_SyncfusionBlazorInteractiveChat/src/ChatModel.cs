using System;
using System.Collections.Generic;

namespace Syncfusion.Blazor.InteractiveChat
{
    /// <summary>
    /// Represents a chat message with details about the content, metadata, and replies.
    /// </summary>
    public class ChatMessage
    {
        /// <summary>
        /// Gets or sets the ID for the message.
        /// </summary>
        public string ID { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the display text of the message.
        /// </summary>
        public string Text { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the timestamp when the message was sent.
        /// </summary>
        public DateTime? Timestamp { get; set; } 

        /// <summary>
        /// Gets or sets the format of the timestamp string for the messages.
        /// Each message can have a different timestamp format.
        /// </summary>
        /// <value>
        /// Default value is <c>""</c>.
        /// </value>
        public string TimestampFormat { get; set; } = "";

        /// <summary>
        /// Gets or sets the user information of the message author.
        /// </summary>
        /// <value>The user model representing the message sender.</value>
        public UserModel? Author { get; set; }

        /// <summary>
        /// Gets or sets the status of the message (e.g., sent, delivered, read).
        /// </summary>
        /// <value>The message status model with status text and icon.</value>
        public MessageStatusModel? Status { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the message is pinned.
        /// </summary>
        /// <value><c>true</c> if the message is pinned; otherwise, <c>false</c>.</value>
        public bool IsPinned { get; set; }

        /// <summary>
        /// Gets or sets information about the message being replied to.
        /// </summary>
        /// <value>The reply model containing the original message details.</value>
        public MessageReplyModel? RepliedTo { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the message is a forwarded message.
        /// </summary>
        /// <value><c>true</c> if the message is forwarded; otherwise, <c>false</c>.</value>
        public bool IsForwarded { get; set; }

        /// <summary>
        /// Gets or sets the list of users mentioned in the message.
        /// </summary>
        /// <value>A collection of users mentioned in the message.</value>
        public List<UserModel>? MentionUsers { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the message has been copied to clipboard.
        /// </summary>
        /// <value><c>true</c> if the message has been copied; otherwise, <c>false</c>.</value>
        internal bool IsCopied { get; set; }
    }


    /// <summary>
    /// Represents a user model for describing authors in chat messages.
    /// </summary>
    public class UserModel
    {
        /// <summary>
        /// Gets or sets the display name of the user.
        /// </summary>
        /// <value>The name displayed for the user in the chat interface.</value>
        public string User { get; set; } = "Default";

        /// <summary>
        /// Gets or sets the unique identifier for the user.
        /// </summary>
        /// <value>A unique string identifier for the user.</value>
        public string ID { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the URL for the user's avatar image.
        /// </summary>
        /// <value>The URL pointing to the user's avatar image.</value>
        public string AvatarUrl { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the background color of the avatar.
        /// </summary>
        /// <value>Background color applied to the user's avatar.</value>
        public string AvatarBgColor { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the CSS class for styling user information.
        /// </summary>
        /// <value>A CSS class name applied to the user element.</value>
        public string CssClass { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the icon CSS class to show the user online status.
        /// </summary>
        /// <value>An icon CSS class for displaying the user status.</value>
        public string StatusIconCss { get; set; } = string.Empty;
    }

    /// <summary>
    /// Represents the message status (like sent or seen).
    /// </summary>
    public class MessageStatusModel
    {
        /// <summary>
        /// Gets or sets the CSS class name that represents the status of the message.
        /// </summary>
        /// <value>A string that specifies the icon CSS class for the message status.</value>
        public string IconCss { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the display text representing the message status.
        /// </summary>
        /// <value>A string that represents the message status text.</value>
        public string Text { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the tooltip text displayed when hovering over the status icon.
        /// </summary>
        /// <value>A string that specifies the tooltip text for the message status.</value>
        public string Tooltip { get; set; } = string.Empty;
    }

    /// <summary>
    /// Represents the reply information for a message.
    /// </summary>
    public class MessageReplyModel
    {
        /// <summary>
        /// Gets or sets the unique identifier of the message being replied to.
        /// </summary>
        public string MessageID { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the text of the message being replied to.
        /// </summary>
        public string Text { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the user who posted the original message.
        /// </summary>
        public UserModel? User { get; set; }

        /// <summary>
        /// Gets or sets the timestamp of the original message.
        /// </summary>
        public DateTime? Timestamp { get; set; }

        /// <summary>
        /// Gets or sets the format of the timestamp string.
        /// </summary>
        public string TimestampFormat { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the users mentioned in the original message.
        /// </summary>
        public List<UserModel>? MentionUsers { get; set; }
    }
}
