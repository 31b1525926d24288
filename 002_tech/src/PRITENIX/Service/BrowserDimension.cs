namespace PRITENIX.Service;

/// <summary>The browser window's size as the old bundles page (Page_L3_Balicky_old) keeps it; that page only declares a field of it.</summary>
public class BrowserDimension
{
}
