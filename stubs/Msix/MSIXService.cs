// Stand-in for the portal's Windows package updater (MSIX): the MAUI app downloaded a newer
// package and started its installer. A program served to a browser has nothing to install, so
// this stand-in reports no update (it leaves GlobalData's MSIX_* flags false) and installs nothing.
// Compiled by 002_tech/Portal.csproj.
namespace PRITENIX.MSIX;

/// <summary>Fetches and installs a newer version of the app, reporting progress through IMSIXDataService.</summary>
public interface IMSIXService
{
    Task GetAndInstallNewVersionAsync(bool forceFileCheckDownload, bool launchInstaller);
}

public class MSIXService(IMSIXDataService data) : IMSIXService
{
    public Task GetAndInstallNewVersionAsync(bool forceFileCheckDownload, bool launchInstaller)
    {
        data.MSIX_UpdateReady = false;
        data.MSIX_UpdateRequired = false;
        return Task.CompletedTask;
    }
}
