/*
 * Declares an empty class whose Execute method has no body and does nothing.
 */
using Microsoft.AspNetCore.Components;
#line hidden
#nullable disable
namespace Syncfusion.Blazor.InteractiveChat
{
    public class _Imports
    {
        protected void Execute()
        { }
    }
}
