/*
 * Declares part of a generic Blazor page component tied to a product page state type, holding a
 * search-box reference and a fixed size.
 */
using Microsoft.AspNetCore.Components;
using Syncfusion.Blazor.Grids;
using Syncfusion.Blazor.Inputs;
using System.Threading;
using PRITENIX.DATA;

namespace tech.pritenix.portal.Components.Pages;

public partial class COMPONENT_ProductPageV9<TPageState> : ProductFunctionsComponentWithUnitChange where TPageState : IPage_default_product_base
{

    /// <summary>
    /// Nullable, so it stays null until assigned; check it before use.
    /// </summary>
    private SfTextBox? searchBoxRef;

    private const int WasmChunkSize = 400;

}
