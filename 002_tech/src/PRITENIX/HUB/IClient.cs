/*
 * Defines the data shapes exchanged through the hub: connection and activation requests, order and
 * inquiry state updates, company notes, chat messages and threads, and generic request, response
 * and result wrappers. The request and update wrappers derive from senderBase, which carries three
 * GUIDs, or from senderBase_Version, which adds a version string, so each wrapper carries that
 * identity alongside its own DATA or fields. The order, inquiry and note payloads are marked with
 * short Newtonsoft.Json property names, which makes those keys, not the C# names, the JSON format.
 * The classes hold no logic beyond defaults and one copying constructor.
 */
using PRITENIX.SHARED.Models;
using System;
using System.Collections.Generic;

namespace PRITENIX.HUB;

/// <summary>
/// Every string starts as string.Empty, so a new instance never yields null for these fields unless
/// a caller assigns null.
/// </summary>
public class CompanyInfo
{
    public string ObchodniJmeno { get; set; } = string.Empty;
    public string Ico { get; set; } = string.Empty;
    public string Dic { get; set; } = string.Empty;
    public string TextovaAdresa { get; set; } = string.Empty;
}

/// <summary>
/// It has no JsonProperty attributes, so its JSON uses the property names exactly as written.
/// </summary>
public class RESULT_UNIVERSAL_STATE_JSON
{
    public string? POHODA_ID { get; set; }
    public bool New_Status { get; set; }
}

public class RESULT_UNIVERSAL_GUID_JSON
{
    public Guid _GUID_ReferenceNumber { get; set; }
    public OrderStatus Status { get; set; }
    public string? DocumentNumber { get; set; }

}

/// <summary>
/// DataKeys starts as an empty dictionary, so callers can add entries or iterate without a null
/// check; TimeStamp has no initializer and stays DateTime.MinValue until set.
/// </summary>
public class AINStatus
{
    public ASINStatusType Status { get; set; }
    public Dictionary<string, string> DataKeys { get; set; } = new();
    public ASINAccessLevel AccessLevel { get; set; }
    public DateTime TimeStamp { get; set; }
}

/// <summary>
/// Data is typed as object, so nothing here fixes its shape and the reader must cast or convert it
/// to the type it expects; a response matches its request only if the caller copies the request's
/// CorrelationId into it.
/// </summary>
public class ClientMethodResponse
{
    public string? CorrelationId { get; set; }
    public object? Data { get; set; }
}

public class ClientMethodRequest
{
    public string? CorrelationId { get; set; }
    public HubMethodType MethodType { get; set; }
    public object? Data { get; set; }
}

public class ErrorResponse
{
    public string? Message { get; set; }
}

public class DATA_COMPANY_INTERNAL_NOTE_EDIT_DATA
{
    /// <summary>
    /// The JSON key for each property is the string in its JsonProperty attribute, so renaming a C#
    /// property leaves the JSON unchanged, while changing a key makes data that uses the old key go
    /// unread; System.Text.Json ignores these attributes.
    /// </summary>
    [Newtonsoft.Json.JsonProperty("a")]
    public string? POHODA_ID_Firmy { get; set; }

    [Newtonsoft.Json.JsonProperty("b")]
    public string? CompanyInternalNote { get; set; }

}

/// <summary>
/// Shares its key layout with POPTAVKA_SEND_Order_OZ_State and differs only in which name the "4"
/// key carries. For example, with Newtonsoft.Json an instance whose OBJEDNAVKAPOPTAVKA_POHODA_ID is
/// "123" and whose OBJEDNAVKAPOPTAVKA_Confirmed is true serializes as {"a":"123","b":true,...}.
/// </summary>
public class POPTAVKA_SEND_Order_LOGISTIK_State
{
    [Newtonsoft.Json.JsonProperty("a")]
    public string? OBJEDNAVKAPOPTAVKA_POHODA_ID { get; set; }

    [Newtonsoft.Json.JsonProperty("b")]
    public bool OBJEDNAVKAPOPTAVKA_Confirmed { get; set; }

    [Newtonsoft.Json.JsonProperty("c")]
    public DateTime OBJEDNAVKAPOPTAVKA_Datum { get; set; }

    [Newtonsoft.Json.JsonProperty("d")]
    public string? OBJEDNAVKAPOPTAVKA_Vyjadreni { get; set; }

    [Newtonsoft.Json.JsonProperty("4")]
    public string? OBJEDNAVKAPOPTAVKA_LOGISTIK_Name { get; set; }

    [Newtonsoft.Json.JsonProperty("f")]
    public string? OBJEDNAVKAPOPTAVKA_Vyjadreni_Interni { get; set; }

}

public class POPTAVKA_SEND_Order_OZ_State
{
    [Newtonsoft.Json.JsonProperty("a")]
    public string? OBJEDNAVKAPOPTAVKA_POHODA_ID { get; set; }

    [Newtonsoft.Json.JsonProperty("b")]
    public bool OBJEDNAVKAPOPTAVKA_Confirmed { get; set; }

    [Newtonsoft.Json.JsonProperty("c")]
    public DateTime OBJEDNAVKAPOPTAVKA_Datum { get; set; }

    [Newtonsoft.Json.JsonProperty("d")]
    public string? OBJEDNAVKAPOPTAVKA_Vyjadreni { get; set; }

    [Newtonsoft.Json.JsonProperty("4")]
    public string? OBJEDNAVKAPOPTAVKA_OZ_Name { get; set; }

    [Newtonsoft.Json.JsonProperty("f")]
    public string? OBJEDNAVKAPOPTAVKA_Vyjadreni_Interni { get; set; }

}

/// <summary>
/// Holds only keys "a" to "d" of the inquiry and order state shapes and has no name or
/// internal-statement fields.
/// </summary>
public class POPTAVKA_SEND_Inquiry_Customer_State
{
    [Newtonsoft.Json.JsonProperty("a")]
    public string? OBJEDNAVKAPOPTAVKA_POHODA_ID { get; set; }

    [Newtonsoft.Json.JsonProperty("b")]
    public bool OBJEDNAVKAPOPTAVKA_Confirmed { get; set; }

    [Newtonsoft.Json.JsonProperty("c")]
    public DateTime OBJEDNAVKAPOPTAVKA_Datum { get; set; }

    [Newtonsoft.Json.JsonProperty("d")]
    public string? OBJEDNAVKAPOPTAVKA_Vyjadreni { get; set; }

}

/// <summary>
/// Uses "e" for the name where both order-state classes use "4", so code that maps between these
/// shapes cannot assume identical keys.
/// </summary>
public class POPTAVKA_SEND_Inquiry_OZ_State
{
    [Newtonsoft.Json.JsonProperty("a")]
    public string? OBJEDNAVKAPOPTAVKA_POHODA_ID { get; set; }

    [Newtonsoft.Json.JsonProperty("b")]
    public bool OBJEDNAVKAPOPTAVKA_Confirmed { get; set; }

    [Newtonsoft.Json.JsonProperty("c")]
    public DateTime OBJEDNAVKAPOPTAVKA_Datum { get; set; }

    [Newtonsoft.Json.JsonProperty("d")]
    public string? OBJEDNAVKAPOPTAVKA_Vyjadreni { get; set; }

    [Newtonsoft.Json.JsonProperty("e")]
    public string? OBJEDNAVKAPOPTAVKA_OZ_Name { get; set; }

    [Newtonsoft.Json.JsonProperty("f")]
    public string? OBJEDNAVKAPOPTAVKA_Vyjadreni_Interni { get; set; }

}

/// <summary>
/// Keys must stay unique within this class, because Newtonsoft.Json will not build a contract in
/// which two members share a JSON name. Here "a", "b" and "c" stand for different members than in
/// the smaller state classes. Members initialized with null! are declared non-nullable but hold
/// null on a new instance until they are assigned or deserialized.
/// </summary>
public class OBJEDNAVKAPOPTAVKA_SEND_State
{
    [Newtonsoft.Json.JsonProperty("s")]
    public OrderStatus OBJEDNAVKAPOPTAVKA_stav { get; set; }

    [Newtonsoft.Json.JsonProperty("e")]
    public string? OBJEDNAVKAPOPTAVKA_pohodacislo { get; set; }

    [Newtonsoft.Json.JsonProperty("r")]
    public Guid OBJEDNAVKAPOPTAVKA_reference { get; set; }

    [Newtonsoft.Json.JsonProperty("n")]
    public string OBJEDNAVKAPOPTAVKA_poznamka { get; set; } = null!;

    [Newtonsoft.Json.JsonProperty("d")]
    public DateTime OBJEDNAVKAPOPTAVKA_pozadovaneDatum { get; set; }

    /// <summary>
    /// Products are keyed by string, and the dictionary starts as null, so code that builds an
    /// instance must create it before adding entries.
    /// </summary>
    [Newtonsoft.Json.JsonProperty("p")]
    public Dictionary<string, OBJEDNAVKAPOPTAVKA_SEND_ProductDetails> ProductDetails { get; set; } = null!;

    [Newtonsoft.Json.JsonProperty("c")]
    public DateTime OBJEDNAVKAPOPTAVKA_vytvoreno { get; set; }

    [Newtonsoft.Json.JsonProperty("u")]
    public string? OBJEDNAVKAPOPTAVKA_ID_Firmy_POHODA { get; set; }

    [Newtonsoft.Json.JsonProperty("t")]
    public string? OBJEDNAVKAPOPTAVKA_Telefon_Firmy_POHODA { get; set; }

    [Newtonsoft.Json.JsonProperty("v")]
    public string? OBJEDNAVKAPOPTAVKA_Email_Firmy_POHODA { get; set; }

    [Newtonsoft.Json.JsonProperty("o")]
    public string OBJEDNAVKAPOPTAVKA_ID_PowerUser_Name { get; set; } = null!;

    [Newtonsoft.Json.JsonProperty("w")]
    public string? OBJEDNAVKAPOPTAVKA_ID_PowerUser_POHODA { get; set; }

    [Newtonsoft.Json.JsonProperty("x")]
    public string? OBJEDNAVKAPOPTAVKA_Email_PowerUser_POHODA { get; set; }

    [Newtonsoft.Json.JsonProperty("y")]
    public string? OBJEDNAVKAPOPTAVKA_Vyjadreni_OZ { get; set; }

    [Newtonsoft.Json.JsonProperty("z")]
    public string? OBJEDNAVKAPOPTAVKA_PuvodniPoptavkaCislo { get; set; }

    [Newtonsoft.Json.JsonProperty("a")]
    public string? OBJEDNAVKAPOPTAVKA_Jmeno_OZ { get; set; }

    /// <summary>
    /// Unlike the other two DateTime members, this one is nullable, so an unset value serializes as
    /// null instead of DateTime.MinValue.
    /// </summary>
    [Newtonsoft.Json.JsonProperty("b")]
    public DateTime? OBJEDNAVKAPOPTAVKA_Datum_OZ { get; set; }

    [Newtonsoft.Json.JsonProperty("f")]
    public string? OBJEDNAVKAPOPTAVKA_PuvodniObjednavkaCislo { get; set; }

    [Newtonsoft.Json.JsonProperty("g")]
    public string? OBJEDNAVKAPOPTAVKA_Vyjadreni_LOGISTIK { get; set; }
    [Newtonsoft.Json.JsonProperty("h")]
    public string? OBJEDNAVKAPOPTAVKA_Vyjadreni_LOGISTIK_Interni { get; set; }

    [Newtonsoft.Json.JsonProperty("i")]
    public string? OBJEDNAVKAPOPTAVKA_Vyjadreni_OZ_Interni { get; set; }

}


/// <summary>
/// The two int counts default to 0, while the decimal? members can be null, which keeps an absent
/// value distinct from an actual 0.
/// </summary>
public class OBJEDNAVKAPOPTAVKA_SEND_ProductDetails
{
    [Newtonsoft.Json.JsonProperty("r")]
    public int OBJEDNAVKAPOPTAVKA_Objednat { get; set; }

    [Newtonsoft.Json.JsonProperty("m")]
    public decimal? OBJEDNAVKAPOPTAVKA_moje_cena { get; set; }

    [Newtonsoft.Json.JsonProperty("c")]
    public decimal? OBJEDNAVKAPOPTAVKA_pozadovana_cena { get; set; }

    [Newtonsoft.Json.JsonProperty("s")]
    public decimal? OBJEDNAVKAPOPTAVKA_pozadovana_sleva { get; set; }

    [Newtonsoft.Json.JsonProperty("o")]
    public int OBJEDNAVKAPOPTAVKA_Nabidnout { get; set; }

    [Newtonsoft.Json.JsonProperty("p")]
    public decimal? OBJEDNAVKAPOPTAVKA_nabizena_cena { get; set; }

    [Newtonsoft.Json.JsonProperty("q")]
    public decimal? OBJEDNAVKAPOPTAVKA_prodejni_moje_cena { get; set; }

    /// <summary>
    /// These null! strings are non-nullable in declaration, but deserializing input that lacks
    /// their keys leaves them null.
    /// </summary>
    [Newtonsoft.Json.JsonProperty("n")]
    public string OBJEDNAVKAPOPTAVKA_poznamka { get; set; } = null!;

    [Newtonsoft.Json.JsonProperty("d")]
    public string? OBJEDNAVKAPOPTAVKA_popis { get; set; }

    [Newtonsoft.Json.JsonProperty("x")]
    public string OBJEDNAVKAPOPTAVKA_ID_Produktu_POHODA { get; set; } = null!;

    [Newtonsoft.Json.JsonProperty("y")]
    public string OBJEDNAVKAPOPTAVKA_KOD_Produktu_POHODA { get; set; } = null!;

    [Newtonsoft.Json.JsonProperty("a")]
    public string OBJEDNAVKAPOPTAVKA_JEDNOTKA_ZAKLADNI { get; set; } = null!;

    [Newtonsoft.Json.JsonProperty("b")]
    public string OBJEDNAVKAPOPTAVKA_JEDNOTKA_ZVOLENA { get; set; } = null!;

    [Newtonsoft.Json.JsonProperty("e")]
    public decimal? OBJEDNAVKAPOPTAVKA_JEDNOTKA_ZAKLADNICH_JEDNOTEK_V_JEDNOM_BALENI { get; set; }

}

public class DATA_FROM_SERVER__FOR_HUB__ConnectAsServer
{
    public Guid installationId { get; set; } = Guid.Empty;
}

/// <summary>
/// Declaring the copying constructor removes the implicit parameterless one. This explicit empty
/// constructor keeps plain construction working, along with serializers that need it.
/// </summary>
public class FROM_HUB__FOR_SERVER_Allowed : senderBase_Version
{
    public FROM_HUB__FOR_SERVER_Allowed() { }

    /// <summary>
    /// Copies the three GUIDs and the Version, so the result repeats the connecting client's
    /// identity. The Guid values are copied, while the Version string is shared; strings cannot be
    /// changed in place.
    /// </summary>
    public FROM_HUB__FOR_SERVER_Allowed(DATA_FROM_CLIENT__FOR_HUB__ConnectAsClient fromHub)
    {
        _GUID_Active = fromHub._GUID_Active;
        _GUID_Next = fromHub._GUID_Next;
        _GUID_Activation = fromHub._GUID_Activation;
        Version = fromHub.Version;
    }
}

/// <summary>
/// Pairs a reference GUID with an optional full state snapshot; DATA is nullable, so readers must
/// handle a message that carries only the reference.
/// </summary>
public class DATA_OBJEDNAVKAPOPTAVKA_SEND_State_GUIDs_Reference : senderBase_Version
{
    public Guid _GUID_ReferenceNumber { get; set; }
    public OBJEDNAVKAPOPTAVKA_SEND_State? DATA { get; set; }
}

public class DATA_OBJEDNAVKAPOPTAVKA_SEND_Inquiry_OZ_State : senderBase
{
    public POPTAVKA_SEND_Inquiry_OZ_State? DATA { get; set; }
}


/// <summary>
/// Base for the request and update wrappers; the three GUIDs are value types and default to
/// Guid.Empty rather than null when a sender omits them.
/// </summary>
public class senderBase
{
    public Guid _GUID_Active { get; set; }
    public Guid _GUID_Next { get; set; }
    public Guid _GUID_Activation { get; set; }
}

/// <summary>
/// Adds the version string; the inquiry and order state wrappers and the note edit derive from
/// senderBase instead and carry only the three GUIDs.
/// </summary>
public class senderBase_Version : senderBase
{
    public string? Version { get; set; } = null!;
}

/// <summary>
/// DATA may be null, so handlers need a check before reading the inquiry state.
/// </summary>
public class DATA_OBJEDNAVKAPOPTAVKA_SEND_Poptavka_Customer_State : senderBase
{
    public POPTAVKA_SEND_Inquiry_Customer_State? DATA { get; set; }
}

public class DATA_OBJEDNAVKAPOPTAVKA_SEND_Order_OZ_State : senderBase
{
    public POPTAVKA_SEND_Order_OZ_State? DATA { get; set; }
}

public class DATA_OBJEDNAVKAPOPTAVKA_SEND_Order_LOGISTIK_State : senderBase
{
    public POPTAVKA_SEND_Order_LOGISTIK_State? DATA { get; set; }
}

public class DATA_COMPANY_INTERNAL_NOTE_EDIT : senderBase
{
    public DATA_COMPANY_INTERNAL_NOTE_EDIT_DATA? DATA { get; set; }
}

/// <summary>
/// Adds no members; as a distinct type it can be told apart from other payloads while carrying only
/// the inherited GUIDs and Version, and FROM_HUB__FOR_SERVER_Allowed copies from it.
/// </summary>
public class DATA_FROM_CLIENT__FOR_HUB__ConnectAsClient : senderBase_Version
{

}

public class DATA_FROM_CLIENT__FOR_HUB__Activate : senderBase_Version
{
    public string ActivationCode { get; set; } = null!;

    public string ActivationEmail { get; set; } = null!;
}

public class DATA_FROM_CLIENT__FOR_HUB_ChatMessage : senderBase_Version
{
    public ChatMessage_DTO ChatMessage { get; set; } = null!;
}

/// <summary>
/// Because UserCode is marked Obsolete, code that reads or writes it gets a compiler warning, but
/// serializers still include it; CompanyCode is non-nullable yet null until assigned.
/// </summary>
public class DATA_FROM_CLIENT__FOR_HUB__Switch : senderBase_Version
{
    [Obsolete]
    public string? UserCode { get; set; }

    public string CompanyCode { get; set; } = null!;

    public string? BasicUserCode { get; set; }
}


/// <summary>
/// Every string member starts as "" and ReadBy starts as an empty set. Because ReadBy is a HashSet,
/// adding the same reader id twice keeps a single entry, and the default comparer is
/// case-sensitive.
/// </summary>
public class ChatMessage_DTO
{
    public string Id { get; set; } = "";
    public string ThreadId { get; set; } = "";
    public string CompanyId { get; set; } = "";

    public string ThreadName { get; set; } = "";
    public string DocumentId { get; set; } = "";
    
    public string SenderId { get; set; } = "";
    public string SenderName { get; set; } = "";

    public string Text { get; set; } = "";

    public HashSet<string> ReadBy { get; set; } = [];

    public DateTime CreatedAt { get; set; }
    /// <summary>
    /// Delivery has no initializer and holds the enum's zero value until set.
    /// </summary>
    public ChatDeliveryState Delivery { get; set; }
    public bool IsDeleted { get; set; }
    /// <summary>
    /// DeletedAt and DeletedBy are nullable alongside IsDeleted, and nothing in the type keeps the
    /// three in step, so code that deletes a message sets them together.
    /// </summary>
    public DateTime? DeletedAt { get; set; }
    public string? DeletedBy { get; set; }

    public List<ChatAttachment_DTO>? Attachments { get; set; }
}

/// <summary>
/// Id defaults to a new GUID in "N" format (32 hex digits without hyphens), and both timestamps
/// default to the UTC time of construction. On deserialization these initializers run first and are
/// overwritten only by keys present in the input.
/// </summary>
public class ChatThread_DTO
{
    public string Id { get; set; } = Guid.NewGuid().ToString("N");
    public string Name { get; set; } = "";
    public string? ExtId { get; set; } = null;
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
    public DateTime LastMessageAt { get; set; } = DateTime.UtcNow;
    public List<ChatMessage_DTO> Messages { get; set; } = [];
}

// Attachments
public record ChatAttachment_DTO(
    string Id,
    string FileName,           // original file name
    string ContentType,        // MIME type
    long Size,                 // file size in bytes
    string Md5,
    string RelativeUrl
);

/// <summary>
/// Identifies the message to delete by thread id and message id; both default to "" rather than
/// null.
/// </summary>
public class DATA_FROM_CLIENT__FOR_HUB_ChatDeleteMessage : senderBase_Version
{
    /// <summary>
    /// Id vlákna (chatu), ve kterém se nachází zpráva.
    /// </summary>
    public string ThreadId { get; set; } = "";

    /// <summary>
    /// Id zprávy, kterou chce klient smazat.
    /// </summary>
    public string MessageId { get; set; } = "";
}

/// <summary>
/// Carries no members of its own, so the request is identified by its type plus the inherited GUIDs
/// and Version.
/// </summary>
public class DATA_FROM_CLIENT__FOR_HUB_GetActiveChats : senderBase_Version
{
}
