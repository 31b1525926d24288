// Types that go over the hub besides those in IClient.cs: the results of InvokeServerMethod
// (PRITENIX.ReturnValues) and the chat state the client builds from ChatMessage_DTO/ChatThread_DTO.
// The payload classes themselves (senderBase…, DATA_…, AINStatus, RESULT_UNIVERSAL_…, ChatMessage_DTO,
// ChatThread_DTO, ClientMethodRequest/Response) are in IClient.cs.
namespace PRITENIX.SHARED.Models { }

namespace PRITENIX.ReturnValues
{
    /// <summary>
    /// OK is 0, so a result whose Result was never set reads as OK. DeactivationService throws with
    /// Message on anything but OK.
    /// </summary>
    public enum ResultEnum__OK_Error { OK, ERROR }

    public enum ResultEnum__OK_No { OK, No }

    public class ReturnValue__OK_Error
    {
        public ResultEnum__OK_Error Result { get; set; }
        public string? Message { get; set; }
    }

    /// <summary>
    /// Carries a call's value in OkObject beside the OK/ERROR outcome. OkObject holds its default
    /// until it is set.
    /// </summary>
    public class ReturnValue_Property__OK_Error<T> : ReturnValue__OK_Error
    {
        public T? OkObject { get; set; }
    }

    /// <summary>
    /// Same shape as ReturnValue__OK_Error, but the second outcome is No rather than ERROR. Here
    /// too a Result that was never set reads as OK (0).
    /// </summary>
    public class ReturnValues__OK_No
    {
        public ResultEnum__OK_No Result { get; set; }
        public string? Message { get; set; }
    }
}

namespace PRITENIX.HUB
{
    public class CHAT_State
    {
        public List<ChatThread> Chats { get; set; } = new();
        public string? CurrentChatId { get; set; }
    }

    public class ChatThread
    {
        public string ThreadId { get; set; } = "";
        public string ThreadName { get; set; } = "";
        public List<string> Participants { get; set; } = new();
        public List<APP_ChatMessage> Messages { get; set; } = new();
    }

    public class APP_ChatMessage
    {
        public string Id { get; set; } = "";
        public string ThreadId { get; set; } = "";
        public string ThreadNAme { get; set; } = "";
        public string CompanyId { get; set; } = "";
        public string DocumentId { get; set; } = "";
        public string SenderId { get; set; } = "";
        public string SenderName { get; set; } = "";
        public string Text { get; set; } = "";
        /// <summary>
        /// Until it is set, this is DateTime.MinValue.
        /// </summary>
        public DateTime CreatedAt { get; set; }
        /// <summary>
        /// Because this is a set, adding the same reader twice keeps a single entry.
        /// </summary>
        public HashSet<string> ReadBy { get; set; } = new();
        /// <summary>
        /// Starts as Pending, the enum's 0 member, until it is assigned.
        /// </summary>
        public ChatDeliveryState Delivery { get; set; }
        public int SendAttempts { get; set; }
        public DateTime? LastAttemptAt { get; set; }
    }
}
