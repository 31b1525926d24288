// Stand-in for the parts of the outside UI library's Syncfusion.Blazor.Spinner that only the portal uses:
// the SfSpinner parameters Size/Type/CssClass (the component itself is in Chat/Spinner.cs) and SpinnerType.
using Microsoft.AspNetCore.Components;

namespace Syncfusion.Blazor.Spinner;

public enum SpinnerType { Bootstrap, Bootstrap4 }

public partial class SfSpinner
{
    /// <summary>Diameter in pixels, given as a string ("12", "22"); accepted, the stylesheet sizes the spinner.</summary>
    [Parameter] public string Size { get; set; }
    [Parameter] public SpinnerType Type { get; set; }
    [Parameter] public string CssClass { get; set; }

    partial void AddRootClass(ref string css)
    {
        if (!string.IsNullOrWhiteSpace(CssClass)) css += " " + CssClass;
    }
}
