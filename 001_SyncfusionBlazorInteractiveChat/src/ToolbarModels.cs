using Microsoft.AspNetCore.Components.Web;

namespace Syncfusion.Blazor.InteractiveChat
{
    /// <summary>
    /// Represents the model for rendering the items in the interative chat toolbar.
    /// </summary>
    public class ChatToolbarItem : HeaderToolbarItem
    {

    }

    /// <summary>
    /// Represents the event arguments for interative chat toolbar item click.
    /// </summary>
    public class ChatToolbarItemClickedEventArgs
    {
        /// <summary>
        /// Gets or sets the clicked interactive chat toolbar item instance.
        /// </summary>
        public ChatToolbarItem? Item { get; set; }

        /// <summary>
        /// Gets or sets the original DOM event arguments for the toolbar item click action.
        /// </summary>
        /// <seealso cref="MouseEventArgs"/>
        public MouseEventArgs? Event { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the event should be canceled.
        /// </summary>
        /// <value>
        /// <c>True</c> to cancel the click event; otherwise <c>false</c>.
        /// </value>
        public bool Cancel { get; set; }
    }

    /// <summary>
    /// Represents the event arguments for message toolbar item click.
    /// </summary>
    public class MessageToolbarItemClickedEventArgs
    {
        /// <summary>
        /// Gets or sets the clicked interactive chat message toolbar item instance.
        /// </summary>
        public MessageToolbarItem? Item { get; set; }

        /// <summary>
        /// Gets or sets the original DOM event arguments for the toolbar item click action.
        /// </summary>
        /// <seealso cref="MouseEventArgs"/>
        public MouseEventArgs? Event { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the event should be canceled.
        /// </summary>
        /// <value>
        /// <c>True</c> to cancel the click event; otherwise <c>false</c>.
        /// </value>
        public bool Cancel { get; set; }

        /// <summary>
        /// Gets or sets the message object associated with the toolbar action.
        /// </summary>
        public ChatMessage? Message { get; set; }
    }
}
