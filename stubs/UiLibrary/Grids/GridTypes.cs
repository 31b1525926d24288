// Stands in for the outside UI library's grid types (Syncfusion.Blazor.Grids): the event args, the
// template contexts, the sort model and the enums that the portal's grids use. Written from the callers.
namespace Syncfusion.Blazor.Grids;

public partial class RowSelectEventArgs<T>
{
    public T Data { get; set; }
}

public partial class RowDeselectEventArgs<T>
{
    public T Data { get; set; }
}

public partial class RowDataBoundEventArgs<T>
{
    public T Data { get; set; }
    public GridElement Row { get; set; }
}

public partial class QueryCellInfoEventArgs<T>
{
    public GridColumn Column { get; set; }
    public GridElement Cell { get; set; }
}

public partial class RecordClickEventArgs<T>
{
    public T RowData { get; set; }
    public GridColumn Column { get; set; }
}

public partial class RecordDoubleClickEventArgs<T>
{
    public T RowData { get; set; }
}

/// <summary>A row or a cell while it is bound: the classes added here go onto its element.</summary>
public partial class GridElement
{
    internal readonly List<string> Classes = new();

    public void AddClass(params string[] classList)
    {
        foreach (var name in classList ?? Array.Empty<string>())
        {
            if (!string.IsNullOrWhiteSpace(name)) Classes.Add(name.Trim());
        }
    }
}

public partial class EmptyRecordTemplateContext
{
}

public partial class AggregateTemplateContext
{
    /// <summary>The sum of the column over the shown rows; null when there are no rows.</summary>
    public object Sum { get; set; }
}

public partial class SortColumn
{
    public string Field { get; set; }
    public SortDirection Direction { get; set; }
}

public enum TextAlign { Left, Right, Center }

public enum SortDirection { Ascending, Descending }

public enum WrapMode { Both }

public enum SelectionType { Single }

public enum SelectionMode { Row }

public enum ClipMode { Ellipsis, EllipsisWithTooltip }

public enum AdaptiveMode { Mobile }

public enum RowDirection { Horizontal }

public enum AggregateType { Sum }
