// Part of the stand-in back-end (see Program.cs): the hub the portal's SignalRService connects to.
using Microsoft.AspNetCore.SignalR;
using Newtonsoft.Json.Linq;
using PRITENIX.HUB;

namespace HubServer;

public class PortalHub(HubStore store) : Hub
{
    /// <summary>The one RPC of the client: the method type selects the payload and the answer.</summary>
    public async Task<object> InvokeServerMethod(HubMethodType methodType, JToken data)
    {
        var (answer, pushes) = store.Handle(methodType, data, Context.ConnectionId);
        foreach (var (connectionId, request) in pushes)
            await Clients.Client(connectionId).SendAsync("HandleClientMethod", request);
        return answer;
    }

    /// <summary>The client confirms every HandleClientMethod call; an error reply is logged.</summary>
    public Task ReceiveClientResponse(ClientMethodResponse response)
    {
        if (response?.Data != null) store.Log($"client {Context.ConnectionId} answered {response.CorrelationId}: {response.Data}");
        return Task.CompletedTask;
    }

    public override Task OnDisconnectedAsync(Exception? exception)
    {
        store.Disconnected(Context.ConnectionId);
        return base.OnDisconnectedAsync(exception);
    }
}
