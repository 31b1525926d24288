using PRITENIX.DATA;
using PRITENIX.HUB;
using PRITENIX.ReturnValues;

namespace PRITENIX.Service;

/// <summary>Logs the installation out: the hub returns it to the unactivated (public) state.</summary>
public interface IDeactivationService
{
    /// <summary>Throws when the hub refuses or can't be reached, so the caller can send the user to the deactivation page.</summary>
    Task DeactivateAppAsync();
}

/// <summary>The layout's logout, done the way the deactivation page does it.</summary>
public class DeactivationService(SignalRService signalRService, GlobalData globalData) : IDeactivationService
{
    public async Task DeactivateAppAsync()
    {
        globalData.AppReadyType = AppReadyType.DEAKTIVACE;
        globalData.FULL_APP_READY_Keys_data = false;
        var result = await signalRService.DeactivateClientAsync("activate/");
        if (result.Result != ResultEnum__OK_Error.OK)
            throw new InvalidOperationException(result.Message);
    }
}
