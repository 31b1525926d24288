// Stand-in for the outside UI library's Syncfusion.Blazor.Navigations types that the portal uses:
// SfSidebar, SfTreeView<TValue> with its fields/events, the node args, SfAppBar with its spacer and
// separator, and their enums (the toolbar family is in Chat/). Plain HTML; the tree reads its nodes
// from the fields' DataSource by reflection.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Syncfusion.Blazor.Navigations;

/// <summary>
/// Draws a sidebar panel, a click-driven tree and an app bar as plain HTML. The tree cascades
/// itself to its fields and events children, which register on it in OnParametersSet. It then reads
/// each DataSource item's Id, ParentID, Text and HasChildren properties by reflection and nests
/// nodes under their parent's Id. Each enum here has a single value, where the library's have
/// several; the library's sidebar, for one, can also push or slide and sit on the right.
/// </summary>
public enum SidebarType { Over }

public enum SidebarPosition { Left }

public enum ExpandAction { Click }

public enum AppBarColor { Primary }

public partial class SfSidebar : ComponentBase
{
    [Parameter] public bool IsOpen { get; set; }
    [Parameter] public EventCallback<bool> IsOpenChanged { get; set; }
    [Parameter] public SidebarType Type { get; set; }
    [Parameter] public SidebarPosition Position { get; set; }
    [Parameter] public string Width { get; set; }
    [Parameter] public bool CloseOnDocumentClick { get; set; }
    [Parameter] public string Target { get; set; }
    [Parameter] public string CssClass { get; set; }
    [Parameter] public RenderFragment ChildContent { get; set; }
    [Parameter(CaptureUnmatchedValues = true)] public Dictionary<string, object> HtmlAttributes { get; set; }

    private async Task CloseAsync()
    {
        IsOpen = false;
        await IsOpenChanged.InvokeAsync(false);
    }

    // The panel stays in the page while closed (the stylesheet slides it out); a click outside it closes it.
    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        if (IsOpen)
        {
            b.OpenElement(0, "div");
            b.AddAttribute(1, "class", "e-sidebar-overlay");
            if (CloseOnDocumentClick) b.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseAsync));
            b.CloseElement();
        }
        b.OpenElement(3, "aside");
        // The classes are always e-left e-over whatever Type and Position say, and Target is
        // ignored; the library's sidebar follows those parameters.
        b.AddAttribute(4, "class", PortalRender.Class(HtmlAttributes, "e-control e-sidebar e-left e-over",
            IsOpen ? "e-open" : "e-close", CssClass));
        b.AddAttribute(5, "style", PortalRender.Css(HtmlAttributes, PortalRender.Style(Width)));
        b.AddMultipleAttributes(6, PortalRender.Rest(HtmlAttributes));
        b.AddContent(7, ChildContent);
        b.CloseElement();
    }
}

public partial class NodeData
{
    public string Id { get; set; }
}

public partial class NodeExpandEventArgs
{
    public NodeData NodeData { get; set; }
}

public partial class NodeSelectEventArgs
{
    public NodeData NodeData { get; set; }
}

public partial class TreeViewFieldsSettings<TValue> : ComponentBase
{
    [CascadingParameter] private SfTreeView<TValue> Tree { get; set; }
    [Parameter] public IEnumerable<TValue> DataSource { get; set; }
    [Parameter] public string Id { get; set; }
    [Parameter] public string ParentID { get; set; }
    [Parameter] public string Text { get; set; }
    [Parameter] public string HasChildren { get; set; }

    private object _shown;

    // The tree draws before its children get their parameters, so a new data source redraws it.
    protected override void OnParametersSet()
    {
        if (Tree == null) return;
        Tree.Fields = this;
        if (!ReferenceEquals(_shown, DataSource)) { _shown = DataSource; Tree.Refresh(); }
    }
}

public partial class TreeViewEvents<TValue> : ComponentBase
{
    [CascadingParameter] private SfTreeView<TValue> Tree { get; set; }
    [Parameter] public EventCallback<NodeSelectEventArgs> NodeSelected { get; set; }
    [Parameter] public EventCallback<NodeExpandEventArgs> NodeExpanded { get; set; }
    [Parameter] public EventCallback<NodeExpandEventArgs> NodeCollapsed { get; set; }

    protected override void OnParametersSet()
    {
        if (Tree != null) Tree.Events = this;
    }
}

public partial class SfTreeView<TValue> : ComponentBase
{
    [Parameter] public bool AllowMultiSelection { get; set; }
    [Parameter] public bool FullRowSelect { get; set; }
    [Parameter] public ExpandAction ExpandOn { get; set; }
    [Parameter] public string[] ExpandedNodes { get; set; }
    [Parameter] public string[] SelectedNodes { get; set; }
    [Parameter] public string CssClass { get; set; }
    [Parameter] public RenderFragment ChildContent { get; set; }
    [Parameter(CaptureUnmatchedValues = true)] public Dictionary<string, object> HtmlAttributes { get; set; }

    internal TreeViewFieldsSettings<TValue> Fields { get; set; }
    internal TreeViewEvents<TValue> Events { get; set; }
    internal void Refresh() => StateHasChanged();

    private record Node(string Id, string ParentId, string Text, bool HasChildren);

    private readonly HashSet<string> _expanded = new(), _selected = new();
    private string[] _expandedParam, _selectedParam;

    // The page hands in new arrays when it wants other nodes open or selected; clicks change the sets in between.
    protected override void OnParametersSet()
    {
        if (!ReferenceEquals(_expandedParam, ExpandedNodes)) Reset(_expanded, _expandedParam = ExpandedNodes);
        if (!ReferenceEquals(_selectedParam, SelectedNodes)) Reset(_selected, _selectedParam = SelectedNodes);
    }

    private static void Reset(HashSet<string> set, string[] ids)
    {
        set.Clear();
        if (ids != null) set.UnionWith(ids);
    }

    private List<Node> ReadNodes()
    {
        var nodes = new List<Node>();
        if (Fields?.DataSource == null) return nodes;
        var type = typeof(TValue);
        string Read(object item, string field) => field == null ? null : type.GetProperty(field)?.GetValue(item)?.ToString();
        foreach (var item in Fields.DataSource)
        {
            var hasChildren = Fields.HasChildren != null && type.GetProperty(Fields.HasChildren)?.GetValue(item) is true;
            nodes.Add(new Node(Read(item, Fields.Id), Read(item, Fields.ParentID), Read(item, Fields.Text), hasChildren));
        }
        return nodes;
    }

    // With ExpandOn Click a node with children opens or closes on click; any other node is selected.
    private async Task OnNodeClick(Node node)
    {
        // ExpandOn is ignored: a node with children always toggles on click and is never selected,
        // whereas the library's tree can select parent nodes too.
        var data = new NodeData { Id = node.Id };
        if (node.HasChildren)
        {
            var open = _expanded.Add(node.Id);
            if (!open) _expanded.Remove(node.Id);
            if (Events != null)
                await (open ? Events.NodeExpanded : Events.NodeCollapsed).InvokeAsync(new NodeExpandEventArgs { NodeData = data });
            return;
        }
        if (!AllowMultiSelection) _selected.Clear();
        _selected.Add(node.Id);
        if (Events != null) await Events.NodeSelected.InvokeAsync(new NodeSelectEventArgs { NodeData = data });
    }

    private void RenderLevel(RenderTreeBuilder b, ILookup<string, Node> children, IEnumerable<Node> level)
    {
        b.OpenElement(0, "ul");
        b.AddAttribute(1, "class", "e-list-parent e-ul");
        foreach (var node in level)
        {
            var open = _expanded.Contains(node.Id);
            b.OpenElement(2, "li");
            b.AddAttribute(3, "class", "e-list-item" + (node.HasChildren ? (open ? " e-node-expanded" : " e-node-collapsed") : "")
                + (_selected.Contains(node.Id) ? " e-active" : ""));
            b.OpenElement(4, "div");
            b.AddAttribute(5, "class", "e-text-content" + (FullRowSelect ? " e-fullrow" : ""));
            b.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnNodeClick(node)));
            b.OpenElement(7, "span");
            b.AddAttribute(8, "class", node.HasChildren ? (open ? "e-icons e-icon-collapsible" : "e-icons e-icon-expandable") : "e-icons e-icon-none");
            b.CloseElement();
            b.OpenElement(9, "span");
            b.AddAttribute(10, "class", "e-list-text");
            b.AddContent(11, node.Text);
            b.CloseElement();
            b.CloseElement();
            if (open && children.Contains(node.Id))
            {
                b.OpenRegion(12);
                RenderLevel(b, children, children[node.Id]);
                b.CloseRegion();
            }
            b.CloseElement();
        }
        b.CloseElement();
    }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenComponent<CascadingValue<SfTreeView<TValue>>>(0);
        b.AddComponentParameter(1, "Value", this);
        b.AddComponentParameter(2, "IsFixed", true);
        b.AddComponentParameter(3, "ChildContent", ChildContent);
        b.CloseComponent();
        b.OpenElement(4, "div");
        b.AddAttribute(5, "class", PortalRender.Class(HtmlAttributes, "e-control e-treeview", FullRowSelect ? "e-fullrow-wrap" : null, CssClass));
        b.AddMultipleAttributes(7, PortalRender.Rest(HtmlAttributes));
        var nodes = ReadNodes();
        var ids = nodes.Select(n => n.Id).ToHashSet();
        var children = nodes.Where(n => !string.IsNullOrEmpty(n.ParentId) && ids.Contains(n.ParentId)).ToLookup(n => n.ParentId);
        b.OpenRegion(8);
        RenderLevel(b, children, nodes.Where(n => string.IsNullOrEmpty(n.ParentId) || !ids.Contains(n.ParentId)));
        b.CloseRegion();
        b.CloseElement();
    }
}

public partial class SfAppBar : ComponentBase
{
    [Parameter] public AppBarColor ColorMode { get; set; }
    [Parameter] public RenderFragment ChildContent { get; set; }
    [Parameter(CaptureUnmatchedValues = true)] public Dictionary<string, object> HtmlAttributes { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenElement(0, "header");
        b.AddAttribute(1, "class", PortalRender.Class(HtmlAttributes, "e-control e-appbar", "e-" + ColorMode.ToString().ToLowerInvariant()));
        b.AddMultipleAttributes(3, PortalRender.Rest(HtmlAttributes));
        b.AddContent(4, ChildContent);
        b.CloseElement();
    }
}

public partial class AppBarSpacer : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder b) => b.AddMarkupContent(0, "<div class=\"e-appbar-spacer\"></div>");
}

public partial class AppBarSeparator : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder b) => b.AddMarkupContent(0, "<div class=\"e-appbar-separator\"></div>");
}
