// Stand-in for the outside UI library namespaces that the portal imports but takes no type from
// (Syncfusion.Blazor.Data, Syncfusion.Blazor.DataForm, Syncfusion.Licensing): one empty marker type each,
// so that the using directives resolve. No licence handling is stood in for.
namespace Syncfusion.Blazor.Data
{
    public static partial class DataNamespaceMarker { }
}

namespace Syncfusion.Blazor.DataForm
{
    public static partial class DataFormNamespaceMarker { }
}

namespace Syncfusion.Licensing
{
    public static partial class LicensingNamespaceMarker { }
}
