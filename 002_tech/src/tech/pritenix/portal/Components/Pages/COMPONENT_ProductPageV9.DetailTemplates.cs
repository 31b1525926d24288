/*
 * Builds the expandable detail for a product row, and the grids nested inside it, as hand-written
 * render fragments. ProductDetailTemplate first derives a (bool, string) entry for each of five
 * usage fields from the product's PouzitiItems. It then emits a compact key-value list, optional
 * file icons with hover tooltips, and an SfGrid of OznaceniItems. The same dictionary flows
 * through OznaceniGridContent into each Oznaceni row's detail, where PouzitiGridColumns uses Item1
 * to show or hide usage columns; LetApl and Moreni move into the summary list when their column is
 * hidden and Item2 has text. UcinnaLatkaTemplate is a separate cell template that picks a
 * font-size class from the active-substance text length.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using PRITENIX.DATA;
using Syncfusion.Blazor.Grids;
using Syncfusion.Blazor.Popups;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
namespace tech.pritenix.portal.Components.Pages;

public partial class COMPONENT_ProductPageV9<TPageState> : ProductFunctionsComponentWithUnitChange where TPageState : PRITENIX.DATA.IPage_default_product_base
{
    /// <summary>
    /// Returns the detail fragment for one grid row; product is the row object, cast with as. The
    /// tree is a detail-container holding detail-info-compact (the dl plus optional file icons)
    /// followed by detail-grid-wrapper. Sequence numbers are fixed literals tied to each source
    /// position so Blazor's diff can match frames between renders; any new element needs its own
    /// unused literal.
    /// </summary>
    private RenderFragment ProductDetailTemplate(object product) => builder =>
    {
        var productItem = product as ProductItem;
        // infos maps each listed key to a pair: Item1 drives whether the matching usage-grid
        // column is visible, and Item2 is the text shown in the summary list when it is not. Every
        // key read from infos later, here and in PouzitiGridColumns, must appear in this array, or
        // the indexer lookup fails.
        var infos = ComputeFieldInfos(productItem.PouzitiItems, new (string, Func<PouzitiItem, string>)[]
        {
            ("MDB_Pouziti_Poznamka", pi => pi.MDB_Pouziti_Poznamka),
            ("MDB_Pouziti_PocetAplikaci", pi => pi.MDB_Pouziti_PocetAplikaci),
            ("MDB_Pouziti_LetApl", pi => pi.MDB_Pouziti_LetApl),
            ("MDB_Pouziti_Moreni", pi => pi.MDB_Pouziti_Moreni),
            ("MDB_Pouziti_OchrLh", pi => pi.MDB_Pouziti_OchrLh),
        });

        builder.OpenElement(143, "div");
        builder.AddAttribute(144, "class", "detail-container");
        // The bare b-jowmkviyay attribute is repeated on every element built here, including
        // inside raw markup strings, so the component's scoped stylesheet rules keep matching
        // elements created outside Razor markup; leaving it off would drop those styles.
        builder.AddAttribute(145, "b-jowmkviyay");

        builder.OpenElement(146, "div");
        builder.AddAttribute(147, "class", "detail-info-compact p-1");
        builder.AddAttribute(148, "b-jowmkviyay");

        // The dl stays open across all key-value rows and closes just before the file icons, so
        // the icons are its siblings, not list items.
        builder.OpenElement(149, "dl");
        builder.AddAttribute(150, "class", "kvlist kvlist--compact kvlist--xs");
        builder.AddAttribute(151, "role", "list");
        builder.AddAttribute(152, "b-jowmkviyay");

        // Each row is a div.kv wrapping a static dt and a dd whose value goes through AddContent,
        // which renders strings as encoded text; a null value renders an empty dd.
        builder.OpenElement(153, "div");
        builder.AddAttribute(154, "class", "kv");
        builder.AddAttribute(155, "b-jowmkviyay");
        builder.AddMarkupContent(156, "<dt b-jowmkviyay>Formulační úprava</dt>");
        builder.OpenElement(157, "dd");
        builder.AddAttribute(158, "b-jowmkviyay");
        builder.AddContent(159, productItem?.FormaName);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(161, "div");
        builder.AddAttribute(162, "class", "kv");
        builder.AddAttribute(163, "b-jowmkviyay");
        builder.AddMarkupContent(164, "<dt b-jowmkviyay>Hromadné balení</dt>");
        builder.OpenElement(165, "dd");
        builder.AddAttribute(166, "b-jowmkviyay");
        builder.AddContent(167, productItem?.Baleni);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(169, "div");
        builder.AddAttribute(170, "class", "kv");
        builder.AddAttribute(171, "b-jowmkviyay");
        builder.AddMarkupContent(172, "<dt b-jowmkviyay>Biologická funkce</dt>");
        builder.OpenElement(173, "dd");
        // Only the two long free-text fields, biological function and active substance, get the
        // clamp-3 class; the other values render unclamped.
        builder.AddAttribute(174, "class", "kv-v kv-v--clamp-3");
        builder.AddAttribute(175, "b-jowmkviyay");
        builder.AddContent(176, productItem?.BiologickaFunkcePlnyText);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(178, "div");
        builder.AddAttribute(179, "class", "kv");
        builder.AddAttribute(180, "b-jowmkviyay");
        builder.AddMarkupContent(181, "<dt b-jowmkviyay>Účinná látka</dt>");
        builder.OpenElement(182, "dd");
        builder.AddAttribute(183, "class", "kv-v kv-v--clamp-3");
        builder.AddAttribute(184, "b-jowmkviyay");
        builder.AddContent(185, productItem?.UcinnaLatkaPlnyText);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(187, "div");
        builder.AddAttribute(188, "class", "kv");
        builder.AddAttribute(189, "b-jowmkviyay");
        builder.AddMarkupContent(190, "<dt b-jowmkviyay>Držitel povolení</dt>");
        builder.OpenElement(191, "dd");
        builder.AddAttribute(192, "b-jowmkviyay");
        builder.AddContent(193, productItem?.DrzitelPovoleniItem.Name);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(195, "div");
        builder.AddAttribute(196, "class", "kv");
        builder.AddAttribute(197, "b-jowmkviyay");
        builder.AddMarkupContent(198, "<dt b-jowmkviyay>Katalog</dt>");
        builder.OpenElement(199, "dd");
        builder.AddAttribute(200, "b-jowmkviyay");
        builder.AddContent(201, productItem?.Katalog);
        builder.CloseElement();
        builder.CloseElement();

        // LetApl gets a summary row only when its grid column is hidden (Item1 false) and Item2
        // has text. Since the column's Visible is Item1, the value never shows in both places.
        var letApl = infos["MDB_Pouziti_LetApl"];
        if (!letApl.Item1 && !string.IsNullOrEmpty(letApl.Item2))
        {
            builder.OpenElement(202, "div");
            builder.AddAttribute(203, "class", "kv");
            builder.AddAttribute(204, "b-jowmkviyay");
            builder.AddMarkupContent(205, "<dt b-jowmkviyay>Letecká aplikace</dt>");
            builder.OpenElement(206, "dd");
            builder.AddAttribute(207, "b-jowmkviyay");
            builder.AddContent(208, letApl.Item2);
            builder.CloseElement();
            builder.CloseElement();
        }

        // Same rule as LetApl: Moreni appears here only when its column is hidden and its text is
        // non-empty.
        var moreni = infos["MDB_Pouziti_Moreni"];
        if (!moreni.Item1 && !string.IsNullOrEmpty(moreni.Item2))
        {
            builder.OpenElement(209, "div");
            builder.AddAttribute(210, "class", "kv");
            builder.AddAttribute(211, "b-jowmkviyay");
            builder.AddMarkupContent(212, "<dt b-jowmkviyay>Moření</dt>");
            builder.OpenElement(213, "dd");
            builder.AddAttribute(214, "b-jowmkviyay");
            builder.AddContent(215, moreni.Item2);
            builder.CloseElement();
            builder.CloseElement();
        }

        // The note row appears only for a non-empty Poznamka1. The warning icon is aria-hidden
        // while its wrapper carries the aria-label, and the value sits in a clamp-4 span.
        if (!string.IsNullOrEmpty(productItem?.Poznamka1))
        {
            builder.OpenElement(216, "div");
            builder.AddAttribute(217, "class", "kv kv--note");
            builder.AddAttribute(218, "b-jowmkviyay");
            builder.AddMarkupContent(219, "<dt class=\"kv-k\" b-jowmkviyay><span class=\"kv-k__label\" b-jowmkviyay>Poznámka</span> <span class=\"icon-only-button icon-btn--soft-warning note-ico kv-note-ico\" aria-label=\"Poznámka k produktu\" b-jowmkviyay><i class=\"fas fa-exclamation-triangle\" aria-hidden=\"true\" b-jowmkviyay></i></span></dt>");
            builder.OpenElement(220, "dd");
            builder.AddAttribute(221, "b-jowmkviyay");
            builder.OpenElement(222, "span");
            builder.AddAttribute(223, "class", "kv-v kv-v--clamp-4");
            builder.AddAttribute(224, "b-jowmkviyay");
            builder.AddContent(225, productItem.Poznamka1);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();

        // The icon strip renders only if at least one PDF or image exists. The ?? fallbacks in the
        // loops let one collection be null while the other has items.
        if (productItem.pdf?.Any() == true || productItem.images?.Any() == true)
        {
            builder.OpenElement(226, "div");
            builder.AddAttribute(227, "class", "file-icons");
            builder.AddAttribute(228, "b-jowmkviyay");

            foreach (var pdf in productItem.pdf ?? Enumerable.Empty<FileItem>())
            {
                // Each PDF gets its own hover tooltip with fixed text; the trigger button comes
                // from PdfButton. Reusing the same sequence numbers on every loop iteration is
                // allowed, and frames are matched by order.
                builder.OpenComponent<SfTooltip>(229);
                builder.AddComponentParameter(230, "Position", Syncfusion.Blazor.Popups.Position.BottomLeft);
                builder.AddComponentParameter(231, "OpensOn", "Hover");
                builder.AddComponentParameter(232, "CssClass", "image-tooltip");
                builder.AddAttribute(233, "ContentTemplate", (RenderFragment)(tooltipBuilder =>
                {
                    tooltipBuilder.AddMarkupContent(234, "<div class=\"p-2\" b-jowmkviyay>Etiketa</div>");
                }));
                builder.AddAttribute(235, "ChildContent", PdfButton(pdf));
                builder.CloseComponent();
            }

            foreach (var img in productItem.images ?? Enumerable.Empty<FileItem>())
            {
                // Images differ from PDFs only in that the tooltip body is ImagePreview(img)
                // rather than fixed text.
                builder.OpenComponent<SfTooltip>(241);
                builder.AddComponentParameter(242, "Position", Syncfusion.Blazor.Popups.Position.BottomLeft);
                builder.AddComponentParameter(243, "OpensOn", "Hover");
                builder.AddComponentParameter(244, "CssClass", "image-tooltip");
                builder.AddAttribute(245, "ContentTemplate", ImagePreview(img));
                builder.AddAttribute(251, "ChildContent", ImageButton(img));
                builder.CloseComponent();
            }

            builder.CloseElement();
        }

        // Closes detail-info-compact; the grid wrapper below is its sibling inside
        // detail-container.
        builder.CloseElement();

        builder.OpenElement(259, "div");
        builder.AddAttribute(260, "class", "detail-grid-wrapper");
        builder.AddAttribute(261, "b-jowmkviyay");

        // The Oznaceni grid renders only with at least one item; otherwise detail-grid-wrapper is
        // emitted empty.
        if (productItem?.OznaceniItems?.Any() == true)
        {
            // Settings: no paging or filtering, sorting and resizing on, text wrap on, hover
            // highlight off, and 22-pixel rows (RowHeight takes a double, hence 22d).
            builder.OpenComponent<SfGrid<OznaceniItem>>(262);
            builder.AddComponentParameter(263, "ID", "OznaceniItem");
            builder.AddComponentParameter(264, "DataSource", productItem?.OznaceniItems ?? new ObservableCollection<OznaceniItem>());
            builder.AddComponentParameter(265, "AllowPaging", false);
            builder.AddComponentParameter(266, "AllowFiltering", false);
            builder.AddComponentParameter(267, "AllowSorting", true);
            builder.AddComponentParameter(268, "AllowResizing", true);
            builder.AddComponentParameter(269, "AllowTextWrap", true);
            builder.AddComponentParameter(270, "EnableHover", false);
            builder.AddComponentParameter(271, "RowHeight", 22d);
            builder.AddComponentParameter(272, "CssClass", "compact-grid");
            builder.AddComponentParameter(273, "Width", "100%");
            // infos is passed down so every nested usage grid uses the column flags computed once
            // from this product's PouzitiItems.
            builder.AddAttribute(274, "ChildContent", OznaceniGridContent(infos));
            builder.CloseComponent();
        }

        builder.CloseElement();
        builder.CloseElement();
    };

    /// <summary>
    /// Assembles the Oznaceni grid's child content: templates, wrap settings, sort settings, then
    /// columns.
    /// </summary>
    private RenderFragment OznaceniGridContent(IDictionary<string, (bool, string)> infos) => builder =>
    {
        builder.OpenComponent<GridTemplates>(275);
        builder.AddAttribute(276, "EmptyRecordTemplate", OznaceniEmptyRecordTemplate);
        // For each expanded Oznaceni row, OznaceniDetail receives the row object,
        // RegulatoryTrigger and a usage-grid fragment built from the product-level infos. Column
        // visibility is therefore the same for every Oznaceni row of one product.
        builder.AddAttribute(278, "DetailTemplate", (RenderFragment<object>)(oznaceni => OznaceniDetail(oznaceni, RegulatoryTrigger, PouzitiGridContent(infos))));
        builder.CloseComponent();

        builder.OpenComponent<GridTextWrapSettings>(511);
        // WrapMode.Both wraps both header and cell text.
        builder.AddComponentParameter(512, "WrapMode", WrapMode.Both);
        builder.CloseComponent();

        builder.OpenComponent<GridSortSettings>(514);
        builder.AddAttribute(515, "ChildContent", OznaceniSortColumns);
        builder.CloseComponent();

        builder.OpenComponent<GridColumns>(522);
        builder.AddAttribute(523, "ChildContent", OznaceniGridColumns);
        builder.CloseComponent();
    };

    /// <summary>
    /// Same shape as OznaceniGridContent but with no DetailTemplate, so usage rows do not expand
    /// further.
    /// </summary>
    private RenderFragment PouzitiGridContent(IDictionary<string, (bool, string)> infos) => builder =>
    {
        builder.OpenComponent<GridTemplates>(435);
        builder.AddAttribute(436, "EmptyRecordTemplate", PouzitiEmptyRecordTemplate);
        builder.CloseComponent();

        builder.OpenComponent<GridTextWrapSettings>(439);
        builder.AddComponentParameter(440, "WrapMode", WrapMode.Both);
        builder.CloseComponent();

        builder.OpenComponent<GridSortSettings>(442);
        builder.AddAttribute(443, "ChildContent", PouzitiSortColumns);
        builder.CloseComponent();

        builder.OpenComponent<GridColumns>(450);
        builder.AddAttribute(451, "ChildContent", PouzitiGridColumns(infos));
        builder.CloseComponent();
    };

    /// <summary>
    /// Seven columns. Indikace and Dávkování always show, and the other five take Visible from
    /// infos Item1. For example, if infos["MDB_Pouziti_OchrLh"] is (false, "x"), that column hides,
    /// and since only LetApl and Moreni have summary rows, OchrLh text is then shown nowhere here.
    /// </summary>
    private RenderFragment PouzitiGridColumns(IDictionary<string, (bool, string)> infos) => builder =>
    {
        builder.OpenComponent<GridColumn>(452);
        builder.AddComponentParameter(453, "Field", "MDB_Pouziti_SkodCin");
        builder.AddComponentParameter(454, "HeaderText", "Indikace");
        builder.AddComponentParameter(455, "Width", "240px");
        builder.AddComponentParameter(456, "MinWidth", "120px");
        // ctx is the row object; as PouzitiItem yields null for any other type, and AddContent of
        // null renders an empty div.
        builder.AddAttribute(457, "Template", (RenderFragment<object>)(ctx => cellBuilder =>
        {
            cellBuilder.OpenElement(458, "div");
            cellBuilder.AddAttribute(459, "class", "sfgrid-header-no-break_space_size12");
            cellBuilder.AddAttribute(460, "b-jowmkviyay");
            cellBuilder.AddContent(461, (ctx as PouzitiItem)?.MDB_Pouziti_SkodCin);
            cellBuilder.CloseElement();
        }));
        builder.CloseComponent();

        builder.OpenComponent<GridColumn>(463);
        builder.AddComponentParameter(464, "Field", "MDB_Pouziti_Davkovani");
        builder.AddComponentParameter(465, "HeaderText", "Dávkování");
        builder.AddComponentParameter(466, "Width", "160px");
        builder.AddComponentParameter(467, "MinWidth", "90px");
        builder.CloseComponent();

        builder.OpenComponent<GridColumn>(469);
        builder.AddComponentParameter(470, "Field", "MDB_Pouziti_OchrLh");
        builder.AddComponentParameter(471, "HeaderText", "Ochranná lhůta");
        builder.AddComponentParameter(472, "Width", "80px");
        builder.AddComponentParameter(473, "MinWidth", "80px");
        builder.AddComponentParameter(474, "Visible", infos["MDB_Pouziti_OchrLh"].Item1);
        builder.CloseComponent();

        builder.OpenComponent<GridColumn>(476);
        builder.AddComponentParameter(477, "Field", "MDB_Pouziti_PocetAplikaci");
        builder.AddComponentParameter(478, "HeaderText", "Počet aplikací");
        builder.AddComponentParameter(479, "Width", "80px");
        builder.AddComponentParameter(480, "MinWidth", "60px");
        builder.AddComponentParameter(481, "Visible", infos["MDB_Pouziti_PocetAplikaci"].Item1);
        builder.CloseComponent();

        builder.OpenComponent<GridColumn>(483);
        builder.AddComponentParameter(484, "Field", "MDB_Pouziti_Poznamka");
        builder.AddComponentParameter(485, "HeaderText", "Poznámka");
        builder.AddComponentParameter(486, "Width", "250px");
        builder.AddComponentParameter(487, "MinWidth", "120px");
        builder.AddComponentParameter(488, "Visible", infos["MDB_Pouziti_Poznamka"].Item1);
        // Like Indikace, the note column uses a template so its text gets the size12 no-break
        // wrapper instead of the default cell rendering.
        builder.AddAttribute(489, "Template", (RenderFragment<object>)(ctx => cellBuilder =>
        {
            cellBuilder.OpenElement(490, "div");
            cellBuilder.AddAttribute(491, "class", "sfgrid-header-no-break_space_size12");
            cellBuilder.AddAttribute(492, "b-jowmkviyay");
            cellBuilder.AddContent(493, (ctx as PouzitiItem)?.MDB_Pouziti_Poznamka);
            cellBuilder.CloseElement();
        }));
        builder.CloseComponent();

        builder.OpenComponent<GridColumn>(495);
        builder.AddComponentParameter(496, "Field", "MDB_Pouziti_LetApl");
        builder.AddComponentParameter(497, "HeaderText", "Letecká aplikace");
        builder.AddComponentParameter(498, "Width", "110px");
        builder.AddComponentParameter(499, "MinWidth", "60px");
        // MaxWidth equals Width, so resizing cannot widen this column; Moreni below is pinned
        // completely, with Width, MinWidth and MaxWidth all 60px.
        builder.AddComponentParameter(500, "MaxWidth", "110px");
        builder.AddComponentParameter(501, "Visible", infos["MDB_Pouziti_LetApl"].Item1);
        builder.CloseComponent();

        builder.OpenComponent<GridColumn>(503);
        builder.AddComponentParameter(504, "Field", "MDB_Pouziti_Moreni");
        builder.AddComponentParameter(505, "HeaderText", "Moření");
        builder.AddComponentParameter(506, "Width", "60px");
        builder.AddComponentParameter(507, "MinWidth", "60px");
        builder.AddComponentParameter(508, "MaxWidth", "60px");
        builder.AddComponentParameter(509, "Visible", infos["MDB_Pouziti_Moreni"].Item1);
        builder.CloseComponent();
    };

    /// <summary>
    /// Chooses a font-size class by text length. Over 60 characters gives size11, 26 to 60 gives
    /// size12, and 25 or fewer gives size14. A missing product or null text counts as length 0 and
    /// lands in size14. Example: a 40-character text takes the middle branch, and exactly 60 still
    /// gives size12.
    /// </summary>
    private RenderFragment UcinnaLatkaTemplate(object context) => builder =>
    {
        var productItem = context as ProductItem;
        var length = productItem?.UcinnaLatkaPlnyText?.Length ?? 0;

        if (length > 60)
        {
            // Each branch uses its own sequence numbers because each branch is a distinct source
            // position for the diff.
            builder.OpenElement(678, "div");
            builder.AddAttribute(679, "class", "sfgrid-header-no-break_space_size11");
            builder.AddAttribute(680, "b-jowmkviyay");
            builder.AddContent(681, productItem?.UcinnaLatkaPlnyText);
            builder.CloseElement();
        }
        else if (length > 25)
        {
            builder.OpenElement(682, "div");
            builder.AddAttribute(683, "class", "sfgrid-header-no-break_space_size12");
            builder.AddAttribute(684, "b-jowmkviyay");
            builder.AddContent(685, productItem?.UcinnaLatkaPlnyText);
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(686, "div");
            builder.AddAttribute(687, "class", "sfgrid-header-no-break_space_size14");
            builder.AddAttribute(688, "b-jowmkviyay");
            builder.AddContent(689, productItem?.UcinnaLatkaPlnyText);
            builder.CloseElement();
        }
    };
}
