namespace PRITENIX.Service;

/// <summary>
/// Hands a toast (title, message) to whoever listens (the layout shows it). Called from pages and
/// from timer threads alike.
/// </summary>
public class ToastService
{
    public event Action<string, string> OnShow;

    public void ShowToast(string title, string message) => OnShow?.Invoke(title, message);

    /// <summary>Progress messages for developers: shown only in builds with the DEVEL symbol.</summary>
    [System.Diagnostics.Conditional("DEVEL")]
    public void DEBUG_ShowToast(string title, string message) => ShowToast(title, message);
}
