// Stands in for the outside UI library's grid types (Syncfusion.Blazor.Grids): GridEvents<TValue>, the
// child of SfGrid that carries the page's row handlers. Written from the callers.
using Microsoft.AspNetCore.Components;

namespace Syncfusion.Blazor.Grids;

public partial class GridEvents<TValue> : GridPart
{
    [Parameter] public EventCallback<RowSelectEventArgs<TValue>> RowSelected { get; set; }
    [Parameter] public EventCallback<RowDeselectEventArgs<TValue>> RowDeselected { get; set; }
    [Parameter] public EventCallback<RowDataBoundEventArgs<TValue>> RowDataBound { get; set; }
    [Parameter] public EventCallback<QueryCellInfoEventArgs<TValue>> QueryCellInfo { get; set; }
    /// <summary>Raised after the grid has bound its data (first show, new data, sorting, Refresh).</summary>
    [Parameter] public EventCallback<object> DataBound { get; set; }
    [Parameter] public EventCallback<RecordClickEventArgs<TValue>> OnRecordClick { get; set; }
    [Parameter] public EventCallback<RecordDoubleClickEventArgs<TValue>> OnRecordDoubleClick { get; set; }

    internal override void Attach(bool attach)
    {
        if (Grid is not SfGrid<TValue> grid)
            throw new InvalidOperationException($"GridEvents<{typeof(TValue).Name}> must sit inside an SfGrid<{typeof(TValue).Name}>.");
        grid.Events = attach ? this : null;
    }
}
