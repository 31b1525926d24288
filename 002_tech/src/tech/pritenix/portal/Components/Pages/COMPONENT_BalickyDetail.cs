/*
 * Renders a product's labelling entries as a two-level Syncfusion grid: an outer grid of crops
 * whose rows expand into an inner grid of usage records. BuildRenderTree picks between the outer
 * grid and a short Czech message, and BuildCropGridContent wires each expanded row to
 * BuildUsageDetail, which does the same choice for the inner grid. The static helpers emit wrap,
 * sort and column settings inside render regions, so each helper numbers its frames from zero and
 * can be called repeatedly under different outer sequence numbers. No instance state is read
 * except Product.
 */
using System;
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using PRITENIX.DATA;
using Syncfusion.Blazor.Grids;

namespace tech.pritenix.portal.Components.Pages
{
    public class COMPONENT_BalickyDetail : ProductFunctionsComponent
    {
        [Parameter] public ProductItem Product { get; set; }

        /// <summary>
        /// Shared by both grids through their GridTemplates, so an empty data source shows
        /// COMPONENT_EmptyGrid instead of a bare table.
        /// </summary>
        private static readonly RenderFragment<EmptyRecordTemplateContext> EmptyRecordTemplate = context => builder =>
        {
            builder.OpenComponent<COMPONENT_EmptyGrid>(0);
            builder.CloseComponent();
        };

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The null-conditional chain yields bool?, so comparing with true sends a null
            // Product, a null list and an empty list alike to the message branch.
            if (Product?.OznaceniItems?.Any() == true)
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "detail-grid-wrapper");
                builder.OpenComponent<SfGrid<OznaceniItem>>(2);
                builder.AddAttribute(3, "TItem", "OznaceniItem");
                builder.AddComponentParameter(4, "DataSource", Product.OznaceniItems);
                builder.AddComponentParameter(5, "AllowSorting", false);
                builder.AddComponentParameter(6, "AllowMultiSorting", false);
                builder.AddComponentParameter(7, "EnableVirtualization", true);
                builder.AddComponentParameter(8, "AllowSelection", true);
                builder.AddComponentParameter(9, "RowHeight", 22d);
                builder.AddComponentParameter(10, "CssClass", "compact-grid");
                builder.AddComponentParameter(11, "Width", "100%");
                // The method group becomes the grid's child content, which is where templates,
                // settings and columns are declared.
                builder.AddComponentParameter(12, "ChildContent", (RenderFragment)BuildCropGridContent);
                builder.CloseComponent();
                builder.CloseElement();
            }
            else
            {
                // Uses its own sequence number, distinct from the grid branch, so the diff treats
                // the two outputs as different frames when the data toggles between empty and
                // filled.
                builder.AddMarkupContent(13, "<div class=\"muted p-1\">Pro tuto položku nejsou dostupné plodiny/indikace.</div>");
            }
        }

        private static void BuildCropGridContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<GridTemplates>(0);
            builder.AddAttribute(1, "EmptyRecordTemplate", EmptyRecordTemplate);
            // For each expanded crop row the grid passes that row as oznCtx, and detail is the
            // builder for the row's detail area; the pair is forwarded to BuildUsageDetail.
            builder.AddAttribute(2, "DetailTemplate", (RenderFragment<object>)(oznCtx => detail => BuildUsageDetail(detail, oznCtx)));
            builder.CloseComponent();

            AddTextWrapSettings(builder, 3);
            // Rows start sorted ascending by crop even though interactive sorting is turned off on
            // this grid.
            AddSortSettings(builder, 4, "MDB_OZNACENI_PLODINA");

            builder.OpenComponent<GridColumns>(5);
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(columns =>
            {
                AddColumn(columns, 0, "MDB_OZNACENI_PLODINA", "Plodina", "120px", "100px");
            }));
            builder.CloseComponent();
        }

        private static void BuildUsageDetail(RenderTreeBuilder builder, object oznCtx)
        {
            // Anything that is not an OznaceniItem becomes null here and falls through to the
            // no-usage message rather than throwing.
            var ozn = oznCtx as OznaceniItem;
            if (ozn?.PouzitiItems?.Any() == true)
            {
                builder.OpenComponent<SfGrid<PouzitiItem>>(0);
                builder.AddAttribute(1, "TItem", "PouzitiItem");
                builder.AddComponentParameter(2, "DataSource", ozn.PouzitiItems);
                builder.AddComponentParameter(3, "AllowSorting", false);
                builder.AddComponentParameter(4, "AllowMultiSorting", true);
                builder.AddComponentParameter(5, "EnableVirtualization", true);
                builder.AddComponentParameter(6, "AllowSelection", false);
                builder.AddComponentParameter(7, "RowHeight", 22d);
                builder.AddComponentParameter(8, "CssClass", "compact-grid");
                builder.AddComponentParameter(9, "Width", "100%");
                builder.AddComponentParameter(10, "ChildContent", (RenderFragment)BuildUsageGridContent);
                builder.CloseComponent();
            }
            else
            {
                builder.AddMarkupContent(11, "<div class=\"muted p-1\">Bez záznamů použití.</div>");
            }
        }

        private static void BuildUsageGridContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<GridTemplates>(0);
            builder.AddAttribute(1, "EmptyRecordTemplate", EmptyRecordTemplate);
            builder.CloseComponent();

            AddTextWrapSettings(builder, 2);
            AddSortSettings(builder, 3, "MDB_Pouziti_SkodCin");

            builder.OpenComponent<GridColumns>(4);
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(columns =>
            {
                AddColumn(columns, 0, "MDB_Pouziti_SkodCin", "Indikace", "240px", "140px",
                    template: CellTemplate(useItem => useItem?.MDB_Pouziti_SkodCin));
                AddColumn(columns, 1, "MDB_Pouziti_Davkovani", "Dávkování", "160px", "100px");
                AddColumn(columns, 2, "MDB_Pouziti_OchrLh", "Ochranná lhůta", "100px", "90px");
                AddColumn(columns, 3, "MDB_Pouziti_PocetAplikaci", "Počet aplikací", "120px", "90px");
                AddColumn(columns, 4, "MDB_Pouziti_Poznamka", "Poznámka", "260px", "140px",
                    template: CellTemplate(useItem => useItem?.MDB_Pouziti_Poznamka));
                AddColumn(columns, 5, "MDB_Pouziti_LetApl", "Letecká aplikace", "140px", "110px", "160px");
                AddColumn(columns, 6, "MDB_Pouziti_Moreni", "Moření", "100px", "80px", "110px");
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// The cell context is cast to PouzitiItem; a mismatched context gives the selector null,
        /// the selectors here return null through ?., and AddContent then adds no text.
        /// </summary>
        private static RenderFragment<object> CellTemplate(Func<PouzitiItem, object> selector) => context => builder =>
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "sfgrid-header-no-break_space_size12");
            builder.AddContent(2, selector(context as PouzitiItem));
            builder.CloseElement();
        };

        private static void AddTextWrapSettings(RenderTreeBuilder builder, int sequence)
        {
            // The region scopes the inner sequence numbers, so starting again at 0 cannot clash
            // with the caller's frames or with another call of the same helper.
            builder.OpenRegion(sequence);
            builder.OpenComponent<GridTextWrapSettings>(0);
            builder.AddComponentParameter(1, "WrapMode", WrapMode.Both);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        private static void AddSortSettings(RenderTreeBuilder builder, int sequence, string field)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<GridSortSettings>(0);
            // Builds the nesting GridSortSettings, GridSortColumns, GridSortColumn to declare one
            // initial ascending sort on the given field.
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(sortSettings =>
            {
                sortSettings.OpenComponent<GridSortColumns>(0);
                sortSettings.AddAttribute(1, "ChildContent", (RenderFragment)(sortColumns =>
                {
                    sortColumns.OpenComponent<GridSortColumn>(0);
                    sortColumns.AddComponentParameter(1, "Field", field);
                    sortColumns.AddComponentParameter(2, "Direction", SortDirection.Ascending);
                    sortColumns.CloseComponent();
                }));
                sortSettings.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        private static void AddColumn(RenderTreeBuilder builder, int sequence, string field, string headerText,
            string width, string minWidth, string maxWidth = null, RenderFragment<object> template = null)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<GridColumn>(0);
            builder.AddComponentParameter(1, "Field", field);
            builder.AddComponentParameter(2, "HeaderText", headerText);
            builder.AddComponentParameter(3, "Width", width);
            builder.AddComponentParameter(4, "MinWidth", minWidth);
            // Omitted when null so the grid's own default applies; only the Letecká aplikace and
            // Moření columns pass a value, 160px and 110px.
            if (maxWidth != null)
            {
                builder.AddComponentParameter(5, "MaxWidth", maxWidth);
            }
            if (template != null)
            {
                // Set only when given, so columns without a template fall back to plain field
                // display.
                builder.AddAttribute(6, "Template", template);
            }
            builder.CloseComponent();
            builder.CloseRegion();
        }
    }
}
