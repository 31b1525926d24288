using Microsoft.AspNetCore.Components;
using Syncfusion.Blazor.Grids;
using Syncfusion.Blazor.Inputs;
using System.Threading;
using PRITENIX.DATA;

namespace tech.pritenix.portal.Components.Pages;

public partial class COMPONENT_ProductPageV9<TPageState> : ProductFunctionsComponentWithUnitChange where TPageState : IPage_default_product_base
{
    /// <summary>
    /// Starts null and stays null until assigned, so every use must check for null first.
    /// </summary>
    private CancellationTokenSource? _searchCts;
    private int _searchSeq;
    private SfGrid<ProductItem>? GRID_List;

    private SfTextBox? searchBoxRef;
    private bool _searchFocusedOnce;

    private const int WasmChunkSize = 400;

}
