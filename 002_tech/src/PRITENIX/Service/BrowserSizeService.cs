namespace PRITENIX.Service;

/// <summary>
/// Injected by the old bundles page (Page_L3_Balicky_old), which imports its static members but
/// calls none; kept as the service that page asks for.
/// </summary>
public class BrowserSizeService
{
}
