// Stands in for the outside UI library's grid types (Syncfusion.Blazor.Grids): the child-config
// components of SfGrid. They render nothing of their own; each one that configures the grid finds it
// through the cascading value the grid puts around its ChildContent. Written from the callers.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Syncfusion.Blazor.Grids;

/// <summary>A child that only passes its ChildContent on (GridColumns, GridSortSettings …).</summary>
public abstract partial class GridContainer : ComponentBase
{
    [Parameter] public RenderFragment ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder) => builder.AddContent(0, ChildContent);
}

/// <summary>A child that registers with the grid and tells it when its settings change.</summary>
public abstract partial class GridPart : ComponentBase, IDisposable
{
    [CascadingParameter] internal GridBase Grid { get; set; }

    private string _signature;

    /// <summary>The settings whose change needs the grid to bind and draw again.</summary>
    internal virtual string Signature => string.Empty;

    internal abstract void Attach(bool attach);

    protected override void OnInitialized()
    {
        if (Grid == null) return;
        Attach(true);
        Grid.ConfigChanged();
    }

    protected override void OnParametersSet()
    {
        var signature = Signature;
        if (_signature != null && _signature != signature) Grid?.ConfigChanged();
        _signature = signature;
    }

    public void Dispose()
    {
        if (Grid == null) return;
        Attach(false);
        Grid.ConfigChanged();
    }
}

public partial class GridColumns : GridContainer { }

public partial class GridColumn : GridPart
{
    [Parameter] public string Field { get; set; }
    [Parameter] public string HeaderText { get; set; }
    [Parameter] public string Width { get; set; }
    [Parameter] public string MinWidth { get; set; }
    [Parameter] public string MaxWidth { get; set; }
    [Parameter] public bool Visible { get; set; } = true;
    [Parameter] public bool AllowResizing { get; set; } = true;
    [Parameter] public bool AllowSorting { get; set; } = true;
    [Parameter] public TextAlign TextAlign { get; set; }
    [Parameter] public TextAlign? HeaderTextAlign { get; set; }
    [Parameter] public string Format { get; set; }
    /// <summary>A CSS media query; the column shows only while it matches.</summary>
    [Parameter] public string HideAtMedia { get; set; }
    [Parameter] public ClipMode ClipMode { get; set; }
    [Parameter] public bool IsPrimaryKey { get; set; }
    /// <summary>Compares two whole records when the grid sorts by this column.</summary>
    [Parameter] public IComparer<object> SortComparer { get; set; }
    [Parameter] public RenderFragment<object> Template { get; set; }
    [Parameter] public RenderFragment<object> HeaderTemplate { get; set; }

    internal override string Signature => string.Join("|", Field, HeaderText, Width, MinWidth, MaxWidth, Visible,
        AllowSorting, TextAlign, HeaderTextAlign, Format, HideAtMedia, ClipMode, Template != null, HeaderTemplate != null);

    internal override void Attach(bool attach) => Grid.Attach(Grid.Columns, this, attach);
}

public partial class GridSortSettings : GridContainer { }

public partial class GridSortColumns : GridContainer { }

public partial class GridSortColumn : GridPart
{
    [Parameter] public string Field { get; set; }
    [Parameter] public SortDirection Direction { get; set; }

    internal override string Signature => Field + "|" + Direction;

    internal override void Attach(bool attach) => Grid.Attach(Grid.DeclaredSort, this, attach);
}

public partial class GridTemplates : GridPart
{
    [Parameter] public RenderFragment<EmptyRecordTemplateContext> EmptyRecordTemplate { get; set; }
    /// <summary>Drawn under an expanded row; the context is the row's record.</summary>
    [Parameter] public RenderFragment<object> DetailTemplate { get; set; }

    internal override string Signature => (DetailTemplate != null).ToString();

    internal override void Attach(bool attach) => Grid.Templates = attach ? this : null;
}

public partial class GridSelectionSettings : GridPart
{
    /// <summary>Clicking the selected row again deselects it.</summary>
    [Parameter] public bool EnableToggle { get; set; }
    [Parameter] public SelectionType Type { get; set; }
    [Parameter] public SelectionMode Mode { get; set; }

    internal override void Attach(bool attach) => Grid.SelectionSettings = attach ? this : null;
}

public partial class GridAggregates : GridContainer { }

public partial class GridAggregate : GridContainer { }

public partial class GridAggregateColumns : GridContainer { }

public partial class GridAggregateColumn : GridPart
{
    [Parameter] public string Field { get; set; }
    [Parameter] public AggregateType Type { get; set; }
    /// <summary>Drawn in the footer under the column of the same Field; the context is an AggregateTemplateContext.</summary>
    [Parameter] public RenderFragment<object> FooterTemplate { get; set; }

    internal override string Signature => Field + "|" + Type;

    internal override void Attach(bool attach) => Grid.Attach(Grid.AggregateColumns, this, attach);
}

// Accepted and ignored: the stand-in shows every row, wraps as its stylesheet says and does not edit.
public partial class GridPageSettings : ComponentBase
{
    [Parameter] public int PageSize { get; set; }
}

public partial class GridTextWrapSettings : ComponentBase
{
    [Parameter] public WrapMode WrapMode { get; set; }
}

public partial class GridEditSettings : ComponentBase
{
    [Parameter] public bool AllowEditOnDblClick { get; set; }
}
