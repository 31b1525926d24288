// Stand-in for Microsoft.Maui.ApplicationModel.MainThread (MAUI Essentials): a server app has no
// UI main thread, so the action runs at once on the calling thread.
namespace Microsoft.Maui.ApplicationModel;

public static class MainThread
{
    public static void BeginInvokeOnMainThread(Action action) => action();
}
