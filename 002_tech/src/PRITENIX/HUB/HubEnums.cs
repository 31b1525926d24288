namespace PRITENIX.HUB;

// One definition for the portal and the hub: enums go over the wire as numbers, keep the order.

/// <summary>Mode of the app; the first member (0) is the mode of an installation that is not activated.</summary>
public enum AppUserMode { public_user, basic_user, power_user, admin_user, aplication_ofline, unknown_user }

/// <summary>Access level the hub grants an installation (mapped to AppUserMode by SignalRService).</summary>
public enum ASINAccessLevel { public_user, basic_user, power_user, admin_user }

/// <summary>State of the installation's activation as the hub reports it.</summary>
public enum ASINStatusType { notactivated, activated }

/// <summary>Queue state of a sent order/inquiry: pending until the hub answers pohodaready (order) / HOTOVO (both).</summary>
public enum OrderStatus { newOrder, newOrderLogistik, pohodaready, HOTOVO }

/// <summary>What the busy dialog says while the data are (re)loaded.</summary>
public enum AppReadyType { AKTUALIZACE_DAT, AKTIVACE_UZIVATELE, DEAKTIVACE, PREPNUTI_FIRMY }

public enum ChatDeliveryState { Pending, Sending, Sent, Failed }

/// <summary>Selector of InvokeServerMethod (client → hub) and HandleClientMethod (hub → client).</summary>
public enum HubMethodType
{
    FROM_CLIENT__FOR_HUB__ConnectAsClient,
    FROM_CLIENT__FOR_HUB__Activate,
    FROM_CLIENT__FOR_HUB__Switch,
    FROM_CLIENT__FOR_HUB__Order,
    FROM_CLIENT__FOR_HUB__Inquiry,
    FROM_CLIENT__FOR_HUB__Inquiry_OZ_State,
    FROM_CLIENT__FOR_HUB__Inquiry_Customer_State,
    FROM_CLIENT__FOR_HUB__Order_OZ_State,
    FROM_CLIENT__FOR_HUB__Order_LOGISTIK_State,
    FROM_CLIENT__FOR_HUB__CompanyInternalNoteEdit,
    FROM_CLIENT__FOR_HUB__ChatMessage,
    FROM_HUB__FOR_CLIENT_POWERUSER_MESSAGE,
    FROM_HUB__FOR_CLIENT_POWERUSER_CHATS,
}
