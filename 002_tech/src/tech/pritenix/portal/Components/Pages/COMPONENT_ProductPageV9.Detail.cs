using Microsoft.AspNetCore.Components;
using PRITENIX.DATA;
using Syncfusion.Blazor.Grids;

namespace tech.pritenix.portal.Components.Pages;

/// <summary>
/// The small fragments the detail row (ProductDetailTemplate, OznaceniDetail) refers to: empty-grid
/// texts, the default sort of the labelling and usage grids, the labelling grid's crop column and the
/// icon that opens the regulatory summary tooltip.
/// </summary>
public partial class COMPONENT_ProductPageV9<TPageState>
{
    private static readonly RenderFragment<EmptyRecordTemplateContext> OznaceniEmptyRecordTemplate = _ => builder =>
    {
        builder.OpenComponent<COMPONENT_EmptyGrid>(0);
        builder.CloseComponent();
    };

    private static readonly RenderFragment<EmptyRecordTemplateContext> PouzitiEmptyRecordTemplate = OznaceniEmptyRecordTemplate;

    private static readonly RenderFragment OznaceniSortColumns = SortColumn(nameof(OznaceniItem.MDB_OZNACENI_PLODINA));

    private static readonly RenderFragment PouzitiSortColumns = SortColumn(nameof(PouzitiItem.MDB_Pouziti_SkodCin));

    private static RenderFragment SortColumn(string field) => builder =>
    {
        builder.OpenComponent<GridSortColumn>(0);
        builder.AddComponentParameter(1, "Field", field);
        builder.AddComponentParameter(2, "Direction", SortDirection.Ascending);
        builder.CloseComponent();
    };

    private static readonly RenderFragment OznaceniGridColumns = builder =>
    {
        builder.OpenComponent<GridColumn>(0);
        builder.AddComponentParameter(1, "Field", nameof(OznaceniItem.MDB_OZNACENI_PLODINA));
        builder.AddComponentParameter(2, "HeaderText", "Plodina");
        builder.AddComponentParameter(3, "Width", "120px");
        builder.AddComponentParameter(4, "MinWidth", "100px");
        builder.CloseComponent();
    };

    private static readonly RenderFragment RegulatoryTrigger = builder =>
        builder.AddMarkupContent(0, "<span class=\"kv-note-ico\" title=\"Regulační údaje\"><i class=\"fas fa-circle-info\"></i></span>");
}
