namespace PRITENIX.HUB;

/// <summary>
/// The hub's registry of connected installations. The client only imports it
/// (<c>using static</c> in SignalRService) and uses none of it.
/// </summary>
public static class ClientConnectionManager
{
}
