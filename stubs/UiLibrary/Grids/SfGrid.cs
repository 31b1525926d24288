// Stands in for the outside UI library's grid types (Syncfusion.Blazor.Grids): SfGrid<TValue>, a plain
// table drawn through its column definitions, with selection, detail rows, sorting, the row events,
// an aggregate footer and the empty-record template. Paging, virtualization, filtering, resizing and
// export are accepted and ignored: every row is shown. Written from the callers.
using System.Collections.Concurrent;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Syncfusion.Blazor.Grids;

/// <summary>The part of the grid its child-config components register with.</summary>
public abstract partial class GridBase : ComponentBase
{
    internal readonly List<GridColumn> Columns = new();
    internal readonly List<GridSortColumn> DeclaredSort = new();
    internal readonly List<GridAggregateColumn> AggregateColumns = new();
    internal GridTemplates Templates { get; set; }
    internal GridSelectionSettings SelectionSettings { get; set; }

    /// <summary>Set when the rows must be bound again (row events raised, sort applied).</summary>
    internal bool BindPending { get; set; } = true;
    internal bool Disposed { get; set; }

    internal void Attach<T>(List<T> list, T part, bool attach)
    {
        if (attach) list.Add(part);
        else list.Remove(part);
    }

    internal void ConfigChanged()
    {
        BindPending = true;
        if (!Disposed) StateHasChanged();
    }

    private static readonly ConcurrentDictionary<(Type, string), PropertyInfo> Properties = new();

    /// <summary>The value at a dotted property path ("VyrobceItem.Name"); null when a step is null or unknown.</summary>
    internal static object GetValue(object item, string path)
    {
        if (string.IsNullOrEmpty(path)) return null;
        foreach (var name in path.Split('.'))
        {
            if (item == null) return null;
            var property = Properties.GetOrAdd((item.GetType(), name), key => key.Item1.GetProperty(key.Item2));
            item = property?.GetValue(item);
        }
        return item;
    }

    internal static int CompareValues(object a, object b)
    {
        if (a == null || b == null) return a == null ? (b == null ? 0 : -1) : 1;
        if (a is string sa && b is string sb) return string.Compare(sa, sb, StringComparison.CurrentCulture);
        if (a.GetType() == b.GetType() && a is IComparable ca) return ca.CompareTo(b);
        return string.Compare(a.ToString(), b.ToString(), StringComparison.CurrentCulture);
    }

    internal static string FormatValue(object value, string format) =>
        value is IFormattable formattable && !string.IsNullOrEmpty(format)
            ? formattable.ToString(format, CultureInfo.CurrentCulture)
            : Convert.ToString(value, CultureInfo.CurrentCulture);
}

public partial class SfGrid<TValue> : GridBase, IDisposable
{
    [Parameter] public IEnumerable<TValue> DataSource { get; set; }
    [Parameter] public RenderFragment ChildContent { get; set; }
    [Parameter] public string ID { get; set; }
    [Parameter] public string CssClass { get; set; }
    [Parameter] public string Width { get; set; }
    /// <summary>A CSS size; a number (callers pass both "100%" and 22d) is taken as pixels, see SetParametersAsync.</summary>
    [Parameter] public string Height { get; set; }
    [Parameter] public double RowHeight { get; set; }
    [Parameter] public bool AllowSorting { get; set; }
    [Parameter] public bool AllowMultiSorting { get; set; }
    [Parameter] public bool AllowSelection { get; set; } = true;
    [Parameter] public bool AllowTextWrap { get; set; }
    [Parameter] public bool EnableHover { get; set; } = true;
    /// <summary>
    /// EnableAltRow defaults to false here, while the library's grid shades alternate rows unless
    /// it is turned off.
    /// </summary>
    [Parameter] public bool EnableAltRow { get; set; }
    [Parameter] public ClipMode ClipMode { get; set; }
    [Parameter] public bool AllowPaging { get; set; }
    [Parameter] public bool AllowResizing { get; set; }
    /// <summary>
    /// AllowReordering, EnablePersistence, ShowColumnMenu, ShowColumnChooser, EnableAdaptiveUI and
    /// EnableStickyHeader also change nothing here; in the library they let columns be dragged,
    /// keep the grid's state across reloads, add a column menu and a column chooser, switch to an
    /// adaptive layout and keep the header in view.
    /// </summary>
    [Parameter] public bool AllowReordering { get; set; }
    [Parameter] public bool AllowFiltering { get; set; }
    [Parameter] public bool AllowExcelExport { get; set; }
    [Parameter] public bool AllowPdfExport { get; set; }
    [Parameter] public bool EnableVirtualization { get; set; }
    [Parameter] public bool EnableVirtualMaskRow { get; set; }
    [Parameter] public bool EnableAdaptiveUI { get; set; }
    [Parameter] public bool EnableStickyHeader { get; set; }
    [Parameter] public bool EnableAutoFill { get; set; }
    [Parameter] public bool EnableHeaderFocus { get; set; }
    [Parameter] public bool EnablePersistence { get; set; }
    [Parameter] public bool ShowColumnMenu { get; set; }
    [Parameter] public bool ShowColumnChooser { get; set; }
    [Parameter] public AdaptiveMode AdaptiveUIMode { get; set; }
    [Parameter] public RowDirection RowRenderingMode { get; set; }
    /// <summary>Other attributes (TItem, key, RowDirection, …) go onto the root element.</summary>
    [Parameter(CaptureUnmatchedValues = true)] public Dictionary<string, object> HtmlAttributes { get; set; }

    internal GridEvents<TValue> Events { get; set; }

    private readonly string _uid = "e-grid-" + Guid.NewGuid().ToString("N")[..8];
    private readonly List<TValue> _selected = new();
    private readonly List<TValue> _expanded = new();
    private static readonly EqualityComparer<TValue> Same = EqualityComparer<TValue>.Default;
    private List<SortColumn> _sort;                 // null: the declared GridSortColumns apply
    private List<TValue> _source = new();           // the records as last bound, unsorted
    private List<TValue> _view = new();             // the records in shown order
    private readonly Dictionary<int, string> _rowClasses = new();
    private readonly Dictionary<(int, GridColumn), string> _cellClasses = new();
    private bool _dataBound;
    private bool _spinner;
    private INotifyCollectionChanged _observed;

    public Task<List<TValue>> GetSelectedRecordsAsync() => Task.FromResult(_selected.ToList());

    /// <summary>Opens the detail row of the record, or closes it when open.</summary>
    public Task ExpandCollapseDetailRowAsync(TValue data)
    {
        if (!_expanded.Remove(data)) _expanded.Add(data);
        return Redraw();
    }

    public Task CollapseAllDetailRowAsync()
    {
        _expanded.Clear();
        return Redraw();
    }

    public Task SortColumnsAsync(List<SortColumn> columns)
    {
        _sort = (columns ?? new List<SortColumn>()).Select(c => new SortColumn { Field = c.Field, Direction = c.Direction }).ToList();
        return Rebind();
    }

    public Task ClearSortingAsync()
    {
        _sort = new List<SortColumn>();
        return Rebind();
    }

    public Task RefreshColumnsAsync() => Rebind();

    public Task Refresh(bool disableCache = false) => Rebind();

    public Task ShowSpinnerAsync() => SetSpinner(true);

    public Task HideSpinnerAsync() => SetSpinner(false);

    private Task SetSpinner(bool on)
    {
        _spinner = on;
        return Redraw();
    }

    private Task Rebind()
    {
        BindPending = true;
        return Redraw();
    }

    private Task Redraw() => InvokeAsync(() => { if (!Disposed) StateHasChanged(); });

    public override Task SetParametersAsync(ParameterView parameters)
    {
        // Razor passes a literal Height only to a string parameter, while code passes a double too.
        if (parameters.TryGetValue<object>(nameof(Height), out var height) && height is IFormattable number)
        {
            var values = parameters.ToDictionary().ToDictionary(p => p.Key, p => p.Value);
            values[nameof(Height)] = number.ToString(null, CultureInfo.InvariantCulture);
            parameters = ParameterView.FromDictionary(values);
        }
        return base.SetParametersAsync(parameters);
    }

    protected override void OnParametersSet()
    {
        // An ObservableCollection that changes redraws the grid, as a bound data source does.
        var observed = DataSource as INotifyCollectionChanged;
        if (observed == _observed) return;
        if (_observed != null) _observed.CollectionChanged -= OnCollectionChanged;
        _observed = observed;
        if (_observed != null) _observed.CollectionChanged += OnCollectionChanged;
    }

    private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => _ = Redraw();

    /// <summary>A shown record that raises PropertyChanged redraws its row, as the library does for such items.</summary>
    private void Observe(IEnumerable<TValue> items, bool observe)
    {
        foreach (var item in items.OfType<INotifyPropertyChanged>())
        {
            if (observe) item.PropertyChanged += OnItemChanged;
            else item.PropertyChanged -= OnItemChanged;
        }
    }

    private void OnItemChanged(object sender, PropertyChangedEventArgs e) => _ = Redraw();

    private List<SortColumn> CurrentSort =>
        _sort ?? DeclaredSort.Select(c => new SortColumn { Field = c.Field, Direction = c.Direction }).ToList();

    private List<GridColumn> VisibleColumns => Columns.Where(c => c.Visible).ToList();

    /// <summary>Sorts the records and raises RowDataBound and QueryCellInfo for every row and cell.</summary>
    private void Bind(List<TValue> source)
    {
        BindPending = false;
        Observe(_source, false);
        Observe(source, true);
        _source = source;
        _view = Sort(source);
        _selected.RemoveAll(s => !source.Contains(s, Same));
        _rowClasses.Clear();
        _cellClasses.Clear();
        var columns = VisibleColumns;
        for (var i = 0; i < _view.Count; i++)
        {
            if (Events?.RowDataBound.HasDelegate == true)
            {
                var row = new GridElement();
                _ = Events.RowDataBound.InvokeAsync(new RowDataBoundEventArgs<TValue> { Data = _view[i], Row = row });
                _rowClasses[i] = string.Join(" ", row.Classes);
            }
            if (Events?.QueryCellInfo.HasDelegate != true) continue;
            foreach (var column in columns)
            {
                var cell = new GridElement();
                _ = Events.QueryCellInfo.InvokeAsync(new QueryCellInfoEventArgs<TValue> { Column = column, Cell = cell });
                _cellClasses[(i, column)] = string.Join(" ", cell.Classes);
            }
        }
        _dataBound = true;
    }

    private List<TValue> Sort(List<TValue> source)
    {
        IOrderedEnumerable<TValue> sorted = null;
        foreach (var sort in CurrentSort.Where(s => !string.IsNullOrEmpty(s.Field)))
        {
            var descending = sort.Direction == SortDirection.Descending;
            var comparer = Columns.FirstOrDefault(c => c.Field == sort.Field && c.SortComparer != null)?.SortComparer;
            Func<TValue, object> key = comparer != null ? item => item : item => GetValue(item, sort.Field);
            var order = comparer != null ? Comparer<object>.Create(comparer.Compare) : Comparer<object>.Create(CompareValues);
            sorted = sorted == null
                ? (descending ? source.OrderByDescending(key, order) : source.OrderBy(key, order))
                : (descending ? sorted.ThenByDescending(key, order) : sorted.ThenBy(key, order));
        }
        return sorted?.ToList() ?? source.ToList();
    }

    private async Task OnHeaderClick(GridColumn column, MouseEventArgs e)
    {
        if (!AllowSorting || !column.AllowSorting || string.IsNullOrEmpty(column.Field)) return;
        var sort = CurrentSort;
        var current = sort.FirstOrDefault(s => s.Field == column.Field);
        // A header click here only flips the column between ascending and descending; the library,
        // with its default sort settings, removes the column's sort on the click after descending.
        var direction = current?.Direction == SortDirection.Ascending ? SortDirection.Descending : SortDirection.Ascending;
        if (!(AllowMultiSorting && e.CtrlKey)) sort.Clear();
        else if (current != null) sort.Remove(current);
        sort.Add(new SortColumn { Field = column.Field, Direction = direction });
        await SortColumnsAsync(sort);
    }

    private async Task OnRowClick(TValue item, GridColumn column)
    {
        if (Events != null)
            await Events.OnRecordClick.InvokeAsync(new RecordClickEventArgs<TValue> { RowData = item, Column = column });
        if (!AllowSelection) return;
        var wasSelected = _selected.Contains(item, Same);
        // Without a GridSelectionSettings, or with EnableToggle left at its default here, a click
        // on the selected row keeps it selected; the library's EnableToggle defaults to true, so
        // its grid deselects the row.
        if (wasSelected && SelectionSettings?.EnableToggle != true) return;
        // The deselect event comes while the old row is still selected, so its handler can still see it.
        foreach (var old in _selected.ToList())
        {
            if (Events != null) await Events.RowDeselected.InvokeAsync(new RowDeselectEventArgs<TValue> { Data = old });
            _selected.Remove(old);
        }
        if (wasSelected) return;
        _selected.Add(item);
        if (Events != null) await Events.RowSelected.InvokeAsync(new RowSelectEventArgs<TValue> { Data = item });
    }

    private async Task OnRowDoubleClick(TValue item)
    {
        if (Events != null)
            await Events.OnRecordDoubleClick.InvokeAsync(new RecordDoubleClickEventArgs<TValue> { RowData = item });
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!_dataBound) return;
        _dataBound = false;
        if (Events != null) await Events.DataBound.InvokeAsync(null);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        var classes = "e-grid " + _uid;
        if (!string.IsNullOrEmpty(CssClass)) classes += " " + CssClass;
        if (AllowTextWrap) classes += " e-wrap";
        if (EnableHover) classes += " e-gridhover";
        builder.OpenElement(0, "div");
        builder.AddMultipleAttributes(1, HtmlAttributes);
        builder.AddAttribute(2, "id", ID);
        builder.AddAttribute(3, "class", classes);
        // A percentage sizes the whole grid; a fixed height sizes its scrolling rows, as the header stays on top.
        var height = PortalRender.Size(Height);
        var style = (Width != null ? $"width:{PortalRender.Size(Width)};" : "") + (height?.EndsWith('%') == true ? $"height:{height};" : "");
        if (style.Length > 0) builder.AddAttribute(4, "style", style);

        builder.OpenComponent<CascadingValue<GridBase>>(5);
        builder.AddComponentParameter(6, "Value", this);
        builder.AddComponentParameter(7, "IsFixed", true);
        builder.AddComponentParameter(8, "ChildContent", ChildContent);
        builder.CloseComponent();

        // The table waits for the columns, which register while the ChildContent is first drawn.
        if (Columns.Count > 0)
        {
            var source = DataSource?.ToList() ?? new List<TValue>();
            if (BindPending || !source.SequenceEqual(_source, Same)) Bind(source);
            BuildTable(builder);
        }
        if (_spinner) builder.AddMarkupContent(40, "<div class=\"e-grid-spinner\"><div class=\"e-grid-spinner-circle\"></div></div>");
        builder.CloseElement();
    }

    private void BuildTable(RenderTreeBuilder builder)
    {
        var columns = VisibleColumns;
        var detail = Templates?.DetailTemplate;
        var span = columns.Count + (detail != null ? 1 : 0);

        var media = string.Concat(columns.Where(c => !string.IsNullOrWhiteSpace(c.HideAtMedia))
            .Select(c => $"@media not all and {c.HideAtMedia} {{ .{_uid} .{ColumnClass(c)} {{ display:none; }} }}\n"));
        if (media.Length > 0)
        {
            builder.OpenElement(10, "style");
            builder.AddContent(11, media);
            builder.CloseElement();
        }

        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "e-gridcontent");
        if (PortalRender.Size(Height) is { } height && !height.EndsWith('%')) builder.AddAttribute(14, "style", $"height:{height};");
        builder.OpenElement(15, "table");
        builder.AddAttribute(16, "class", "e-table");

        builder.OpenElement(17, "thead");
        builder.OpenElement(18, "tr");
        builder.AddAttribute(19, "class", "e-columnheader");
        if (detail != null) builder.AddMarkupContent(20, "<th class=\"e-detailheadercell\"></th>");
        var sort = CurrentSort;
        foreach (var column in columns)
        {
            builder.OpenRegion(21);
            BuildHeaderCell(builder, column, sort.FirstOrDefault(s => s.Field == column.Field));
            builder.CloseRegion();
        }
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(22, "tbody");
        for (var i = 0; i < _view.Count; i++)
        {
            builder.OpenRegion(23);
            BuildRow(builder, i, columns, detail, span);
            builder.CloseRegion();
        }
        if (_view.Count == 0)
        {
            builder.OpenElement(24, "tr");
            builder.AddAttribute(25, "class", "e-emptyrow");
            builder.OpenElement(26, "td");
            builder.AddAttribute(27, "colspan", span);
            if (Templates?.EmptyRecordTemplate != null)
                builder.AddContent(28, Templates.EmptyRecordTemplate(new EmptyRecordTemplateContext()));
            else
                builder.AddContent(29, "No records to display");
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();

        if (AggregateColumns.Count > 0) BuildFooter(builder, columns, detail != null);

        builder.CloseElement();
        builder.CloseElement();
    }

    private void BuildHeaderCell(RenderTreeBuilder builder, GridColumn column, SortColumn sort)
    {
        var sortable = AllowSorting && column.AllowSorting && !string.IsNullOrEmpty(column.Field);
        builder.OpenElement(0, "th");
        builder.AddAttribute(1, "class", "e-headercell " + ColumnClass(column) + (sortable ? " e-sortable" : ""));
        builder.AddAttribute(2, "style", ColumnStyle(column, column.HeaderTextAlign ?? column.TextAlign));
        if (sortable) builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, e => OnHeaderClick(column, e)));
        if (column.HeaderTemplate != null) builder.AddContent(4, column.HeaderTemplate(column));
        else builder.AddContent(5, column.HeaderText ?? column.Field);
        if (sort != null)
        {
            builder.OpenElement(6, "span");
            builder.AddAttribute(7, "class", sort.Direction == SortDirection.Ascending ? "e-sortfilterdiv e-ascending" : "e-sortfilterdiv e-descending");
            builder.AddContent(8, sort.Direction == SortDirection.Ascending ? " ▲" : " ▼");
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    private void BuildRow(RenderTreeBuilder builder, int index, List<GridColumn> columns, RenderFragment<object> detail, int span)
    {
        var item = _view[index];
        var selected = _selected.Contains(item, Same);
        var expanded = detail != null && _expanded.Contains(item, Same);
        var classes = "e-row";
        if (EnableAltRow && index % 2 == 1) classes += " e-altrow";
        if (selected) classes += " e-active";
        if (_rowClasses.TryGetValue(index, out var added) && added.Length > 0) classes += " " + added;

        builder.OpenElement(0, "tr");
        builder.AddAttribute(1, "class", classes);
        if (RowHeight > 0) builder.AddAttribute(2, "style", FormattableString.Invariant($"height:{RowHeight}px;"));
        if (detail != null)
        {
            builder.OpenElement(3, "td");
            builder.AddAttribute(4, "class", expanded ? "e-detailrowexpand" : "e-detailrowcollapse");
            builder.AddAttribute(5, "onclick", EventCallback.Factory.Create(this, () => ExpandCollapseDetailRowAsync(item)));
            builder.AddEventStopPropagationAttribute(6, "onclick", true);
            builder.AddContent(7, expanded ? "▾" : "▸");
            builder.CloseElement();
        }
        foreach (var column in columns)
        {
            builder.OpenRegion(8);
            BuildCell(builder, index, item, column, selected);
            builder.CloseRegion();
        }
        builder.CloseElement();

        if (expanded)
        {
            builder.OpenElement(9, "tr");
            builder.AddAttribute(10, "class", "e-detailrow");
            builder.OpenElement(11, "td");
            builder.AddAttribute(12, "class", "e-detailcell");
            builder.AddAttribute(13, "colspan", span);
            builder.AddContent(14, detail(item));
            builder.CloseElement();
            builder.CloseElement();
        }
    }

    private void BuildCell(RenderTreeBuilder builder, int index, TValue item, GridColumn column, bool selected)
    {
        var classes = "e-rowcell " + ColumnClass(column);
        if (selected) classes += " e-selectionbackground";
        if (_cellClasses.TryGetValue((index, column), out var added) && added.Length > 0) classes += " " + added;
        var text = column.Template == null ? FormatValue(GetValue(item, column.Field), column.Format) : null;

        builder.OpenElement(0, "td");
        builder.AddAttribute(1, "class", classes);
        builder.AddAttribute(2, "style", ColumnStyle(column, column.TextAlign));
        if (column.ClipMode == ClipMode.EllipsisWithTooltip || ClipMode == ClipMode.EllipsisWithTooltip)
            builder.AddAttribute(3, "title", text);
        builder.AddAttribute(4, "onclick", EventCallback.Factory.Create(this, () => OnRowClick(item, column)));
        builder.AddAttribute(5, "ondblclick", EventCallback.Factory.Create(this, () => OnRowDoubleClick(item)));
        if (column.Template != null) builder.AddContent(6, column.Template(item));
        else builder.AddContent(7, text);
        builder.CloseElement();
    }

    private void BuildFooter(RenderTreeBuilder builder, List<GridColumn> columns, bool detail)
    {
        builder.OpenElement(30, "tfoot");
        builder.OpenElement(31, "tr");
        builder.AddAttribute(32, "class", "e-summaryrow");
        if (detail) builder.AddMarkupContent(33, "<td class=\"e-indentcell\"></td>");
        foreach (var column in columns)
        {
            var aggregate = AggregateColumns.FirstOrDefault(a => a.Field == column.Field && a.Field != null);
            builder.OpenElement(34, "td");
            builder.AddAttribute(35, "class", "e-summarycell " + ColumnClass(column));
            builder.AddAttribute(36, "style", ColumnStyle(column, column.TextAlign));
            if (aggregate?.FooterTemplate != null)
                builder.AddContent(37, aggregate.FooterTemplate(new AggregateTemplateContext { Sum = Sum(aggregate.Field) }));
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
    }

    private object Sum(string field)
    {
        if (_view.Count == 0) return null;
        return _view.Select(item => GetValue(item, field)).Where(v => v != null)
            .Sum(v => Convert.ToDecimal(v, CultureInfo.CurrentCulture));
    }

    private string ColumnClass(GridColumn column) => "e-col" + Columns.IndexOf(column);

    private static string ColumnStyle(GridColumn column, TextAlign align)
    {
        var style = "";
        if (PortalRender.Size(column.Width) is { } width) style += $"width:{width};";
        if (PortalRender.Size(column.MinWidth) is { } min) style += $"min-width:{min};";
        if (PortalRender.Size(column.MaxWidth) is { } max) style += $"max-width:{max};";
        if (align != TextAlign.Left) style += $"text-align:{align.ToString().ToLowerInvariant()};";
        return style.Length > 0 ? style : null;
    }

    public void Dispose()
    {
        Disposed = true;
        if (_observed != null) _observed.CollectionChanged -= OnCollectionChanged;
        Observe(_source, false);
    }
}
