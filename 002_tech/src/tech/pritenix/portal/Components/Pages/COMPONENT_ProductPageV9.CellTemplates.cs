/*
 * Builds the cell and detail templates that the generic product page passes into its Syncfusion
 * grids. These cover unit-price and line-total cells, PDF and image buttons with a hover preview,
 * and the detail row of a product marking with regulatory chips, a summary tooltip and a nested
 * usage grid. Each method returns a RenderFragment lambda, so nothing is built until Blazor runs
 * it with a RenderTreeBuilder during rendering. Both price cells take MojeCena before Cena,
 * convert it with GetSelectedUnit, PricePerSelectedEx and QtyInSelectedEx, and split the
 * culture-formatted number into separate integer and decimal spans.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using PRITENIX;
using PRITENIX.DATA;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Grids;
using Syncfusion.Blazor.Popups;

namespace tech.pritenix.portal.Components.Pages
{
    public partial class COMPONENT_ProductPageV9<TPageState> : ProductFunctionsComponentWithUnitChange
        where TPageState : IPage_default_product_base
    {
        // Cena za jednotku v aktuálně zvolené jednotce (s nápovědou pro výchozí jednotku).
        private RenderFragment UnitPriceCell(object context) => builder =>
        {
            // The cast yields null for any context that is not a ProductItem; the property reads
            // below use ?. and fall back to an empty unit and a price of 0.
            var item = context as ProductItem;
            var baseUnit = item?.ZAKLADNI_Jednotka ?? string.Empty;
            var selectedUnit = GetSelectedUnit(item);
            // With no VYCHOZI_Jednotka set, the default unit is the base unit, so the hint below
            // compares the selection against the base unit.
            var defaultUnit = item?.VYCHOZI_Jednotka ?? baseUnit;
            // ?? tests only for null, so a MojeCena of 0 still wins over Cena; Cena is used only
            // when MojeCena is null, and 0 only when both are.
            var unitPrice = (item?.MojeCena ?? item?.Cena) ?? 0m;

            // The stored price is per base unit, and PackToBase is handed to the conversion so the
            // price can be restated per selected unit.
            var price = PricePerSelectedEx(unitPrice, baseUnit, selectedUnit, item?.PackToBase);
            var nfi = CultureInfo.CurrentCulture.NumberFormat;
            // Splits at the last decimal separator so the decimals can be styled apart: 1234.5
            // under a Czech culture formats to "1 234,50", giving "1 234" and ",50", with the
            // separator kept in the decimal part. If the separator is not found, the whole string
            // goes to the integer span.
            var formatted = price.ToString("N2", CultureInfo.CurrentCulture);
            var sepIndex = formatted.LastIndexOf(nfi.NumberDecimalSeparator, StringComparison.Ordinal);
            var intPart = sepIndex >= 0 ? formatted.Substring(0, sepIndex) : formatted;
            var decPart = sepIndex >= 0 ? formatted.Substring(sepIndex) : string.Empty;
            // The hint needs at least two unit options, which is what Skip(1).Any() checks, and a
            // selected unit that differs from the default ignoring case. For example, with options
            // kg and a pack, default kg and the pack selected, the hint shows the kg price under
            // the pack price.
            var showHint = GetUnitOptions(item).Skip(1).Any()
                           && !string.Equals(selectedUnit, defaultUnit, StringComparison.OrdinalIgnoreCase);
            // This is computed on every render, even when showHint is false and the value goes
            // unused.
            var defaultPrice = PricePerSelectedEx(unitPrice, baseUnit, defaultUnit, item?.PackToBase);

            // Each builder call carries a fixed literal sequence number, which Blazor's diffing
            // matches between renders. New calls need their own unused constant, never a computed
            // or reused one.
            builder.OpenElement(750, "div");
            builder.AddAttribute(751, "class", "price-cell");
            builder.AddAttribute(752, "b-jowmkviyay");
            builder.OpenElement(753, "span");
            builder.AddAttribute(754, "class", "price-main");
            builder.AddAttribute(755, "b-jowmkviyay");
            builder.OpenElement(756, "span");
            builder.AddAttribute(757, "class", "price-int");
            builder.AddAttribute(758, "b-jowmkviyay");
            builder.AddContent(759, intPart);
            builder.CloseElement();
            builder.OpenElement(760, "span");
            builder.AddAttribute(761, "class", "price-dec");
            builder.AddAttribute(762, "b-jowmkviyay");
            builder.AddContent(763, decPart);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(764, "\r\n");
            builder.OpenElement(765, "div");
            builder.AddAttribute(766, "class", "cell-two-rows__secondary");
            builder.AddAttribute(767, "b-jowmkviyay");
            // The main line is labelled with the selected unit, while the hint below is labelled
            // with the default unit.
            builder.AddContent(768, "Kč / " + selectedUnit);
            builder.CloseElement();
            if (showHint)
            {
                builder.OpenElement(769, "div");
                builder.AddAttribute(770, "class", "calc-hint");
                builder.AddAttribute(771, "b-jowmkviyay");
                // The interpolation formats with the current culture, like the main price, but it
                // is not split into integer and decimal spans.
                builder.AddContent(772, $"{defaultPrice:N2} Kč / {defaultUnit}");
                builder.CloseElement();
            }
            builder.CloseElement();
        };

        // Celková cena řádku (množství × cena) s rozpisem ve zvolené jednotce.
        private RenderFragment TotalPriceCell(object context) => builder =>
        {
            var item = context as ProductItem;
            var baseUnit = item?.ZAKLADNI_Jednotka ?? string.Empty;
            // A quantity that TryGetDecimal rejects, including a null one, counts as 0, so the
            // total shows 0,00 and the breakdown hint is left out.
            var qty = QtyHelpers.TryGetDecimal(item?.OBJEDNAVKAPOPTAVKA_Objednat, out var parsedQty) ? parsedQty : 0m;
            var unitPrice = (item?.MojeCena ?? item?.Cena) ?? 0m;
            // The quantity and the unit price are both in base-unit terms, so the total is taken
            // before any conversion. The converted quantity and price below only explain it in the
            // selected unit.
            var total = qty * unitPrice;
            var selectedUnit = GetSelectedUnit(item);
            var qtySelected = QtyInSelectedEx(qty, baseUnit, selectedUnit, item?.PackToBase);
            var priceSelected = PricePerSelectedEx(unitPrice, baseUnit, selectedUnit, item?.PackToBase);
            var nfi = CultureInfo.CurrentCulture.NumberFormat;
            var formatted = total.ToString("N2", CultureInfo.CurrentCulture);
            var sepIndex = formatted.LastIndexOf(nfi.NumberDecimalSeparator, StringComparison.Ordinal);
            var intPart = sepIndex >= 0 ? formatted.Substring(0, sepIndex) : formatted;
            var decPart = sepIndex >= 0 ? formatted.Substring(sepIndex) : string.Empty;

            builder.OpenElement(866, "div");
            builder.AddAttribute(867, "class", "price-cell");
            builder.AddAttribute(868, "b-jowmkviyay");
            builder.OpenElement(869, "span");
            builder.AddAttribute(870, "class", "price-main");
            builder.AddAttribute(871, "b-jowmkviyay");
            builder.OpenElement(872, "span");
            builder.AddAttribute(873, "class", "price-int");
            builder.AddAttribute(874, "b-jowmkviyay");
            builder.AddContent(875, intPart);
            builder.CloseElement();
            builder.OpenElement(876, "span");
            builder.AddAttribute(877, "class", "price-dec");
            builder.AddAttribute(878, "b-jowmkviyay");
            builder.AddContent(879, decPart);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(880, "\r\n");
            // The currency label has no dynamic part, so it is emitted as static markup rather
            // than as built elements.
            builder.AddMarkupContent(881, "<div class=\"cell-two-rows__secondary\" b-jowmkviyay>Kč</div>");
            // The breakdown shows only for a positive converted quantity. G29 drops trailing
            // zeros, so a converted 2.500 prints as 2.5 next to the price per selected unit.
            if (qtySelected > 0m)
            {
                builder.OpenElement(882, "div");
                builder.AddAttribute(883, "class", "calc-hint");
                builder.AddAttribute(884, "b-jowmkviyay");
                builder.AddContent(885, $"{qtySelected:G29} {selectedUnit} × {priceSelected:N2} Kč / ({selectedUnit})");
                builder.CloseElement();
            }
            builder.CloseElement();
        };

        /// <summary>
        /// Renders a small Syncfusion button whose click downloads and opens the given file. The
        /// lambda captures pdf, so each button acts on its own file.
        /// </summary>
        private RenderFragment PdfButton(FileItem pdf) => builder =>
        {
            builder.OpenComponent<SfButton>(236);
            builder.AddComponentParameter(237, "onclick",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => DownloadAndOpenFileItem(pdf)));
            builder.AddComponentParameter(238, "CssClass", "e-small ralign fix-icon");
            builder.AddAttribute(239, "ChildContent", (RenderFragment)(content =>
            {
                content.AddMarkupContent(240, "<img src=\"images/pdf_squere.png\" alt=\"PDF\" b-jowmkviyay>");
            }));
            builder.CloseComponent();
        };

        /// <summary>
        /// The image shows only when PreviewUrls holds a non-empty URL under this FileItem key;
        /// otherwise the "Načítání..." (loading) placeholder is rendered.
        /// </summary>
        private RenderFragment ImagePreview(FileItem img) => builder =>
        {
            if (PreviewUrls.TryGetValue(img, out var url) && !string.IsNullOrEmpty(url))
            {
                builder.OpenElement(246, "img");
                builder.AddAttribute(247, "src", url);
                builder.AddAttribute(248, "style", "max-width:250px; max-height:250px;");
                builder.AddAttribute(249, "b-jowmkviyay");
                builder.CloseElement();
                // Returning here keeps the placeholder from being added after the image.
                return;
            }
            builder.AddMarkupContent(250, "<div class=\"p-2\" b-jowmkviyay>Načítání...</div>");
        };

        private RenderFragment ImageButton(FileItem img) => builder =>
        {
            builder.OpenComponent<SfButton>(252);
            builder.AddComponentParameter(253, "onclick",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => DownloadAndOpenFileItem(img)));
            // Hovering calls LoadPreviewAsync for the same file, while a click still downloads and
            // opens it the way the PDF button does.
            builder.AddComponentParameter(254, "onmouseover",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => LoadPreviewAsync(img)));
            builder.AddComponentParameter(255, "CssClass", "e-small ralign fix-icon");
            builder.AddAttribute(256, "ChildContent", (RenderFragment)(content =>
            {
                content.AddMarkupContent(257, "<img src=\"images/img_squere.png\" alt=\"Obrázek\" b-jowmkviyay>");
            }));
            builder.CloseComponent();
        };

        // Detail označení: regulační čipy, souhrnný tooltip a mřížka použití.
        private RenderFragment OznaceniDetail(object oznaceni, RenderFragment regulatoryTrigger, RenderFragment pouzitiColumns) => builder =>
        {
            // The cast gives null for any other type, and that null is passed on to every def.Sel
            // call and to the Has* checks.
            var item = oznaceni as OznaceniItem;

            builder.OpenElement(279, "div");
            builder.AddAttribute(280, "class", "sub-detail-container");
            builder.AddAttribute(281, "b-jowmkviyay");
            builder.OpenElement(282, "div");
            builder.AddAttribute(283, "class", "subdetail-info-compact");
            builder.AddAttribute(284, "b-jowmkviyay");
            builder.OpenElement(285, "div");
            // When RegChipsColored is false the null concatenates as empty, so the class is just
            // "reg-chips " with a trailing space.
            builder.AddAttribute(286, "class", "reg-chips " + (RegChipsColored ? "reg-chips--colored" : null));
            builder.AddAttribute(287, "b-jowmkviyay");
            // Each RegDefs entry whose selector returns non-blank text becomes one chip wrapped in
            // a hover tooltip, in RegDefs order. Blank values are skipped, so no empty chips
            // appear.
            foreach (var def in RegDefs)
            {
                var raw = def.Sel(item);
                if (string.IsNullOrWhiteSpace(raw))
                    continue;

                builder.OpenComponent<SfTooltip>(288);
                builder.AddComponentParameter(289, "Position", Position.BottomLeft);
                builder.AddComponentParameter(290, "OpensOn", "Hover");
                builder.AddComponentParameter(291, "CssClass", "reg-tt");
                // RegChipTooltip and RegChip use sequence numbers 293 and 295 to 310 inside their
                // own fragments, which is why the numbers here skip them.
                builder.AddAttribute(292, "ContentTemplate", RegChipTooltip(def, raw));
                builder.AddAttribute(294, "ChildContent", RegChip(def, raw));
                builder.CloseComponent();
            }
            // The summary tooltip wraps the trigger supplied by the caller and renders only when
            // HasAnyRegulatory passes. It opens after 600 ms and closes 250 ms after the pointer
            // leaves.
            if (HasAnyRegulatory(item))
            {
                builder.OpenComponent<SfTooltip>(311);
                builder.AddComponentParameter(312, "Position", Position.BottomLeft);
                builder.AddComponentParameter(313, "OpenDelay", 600d);
                builder.AddComponentParameter(314, "CloseDelay", 250d);
                builder.AddComponentParameter(315, "CssClass", "reg-tt");
                builder.AddAttribute(316, "ContentTemplate", RegulatoryTooltipContent(item));
                builder.AddAttribute(416, "ChildContent", regulatoryTrigger);
                builder.CloseComponent();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(418, "\r\n");
            builder.OpenElement(419, "div");
            builder.AddAttribute(420, "class", "detail-grid-wrapper");
            builder.AddAttribute(421, "b-jowmkviyay");
            // The usage grid renders only when there is at least one PouzitiItem, and its columns
            // come from the caller's pouzitiColumns; otherwise the wrapper div stays empty. The
            // grid allows sorting and resizing but has no paging, filtering or selection, with 22
            // px rows.
            if (item?.PouzitiItems?.Any() == true)
            {
                builder.OpenComponent<SfGrid<PouzitiItem>>(422);
                builder.AddComponentParameter(423, "ID", "PouzitiItem");
                builder.AddComponentParameter(424, "DataSource", item?.PouzitiItems ?? new ObservableCollection<PouzitiItem>());
                builder.AddComponentParameter(425, "AllowPaging", false);
                builder.AddComponentParameter(426, "AllowSorting", true);
                builder.AddComponentParameter(427, "AllowResizing", true);
                builder.AddComponentParameter(428, "AllowFiltering", false);
                builder.AddComponentParameter(429, "EnableHover", true);
                builder.AddComponentParameter(430, "AllowSelection", false);
                builder.AddComponentParameter(431, "RowHeight", 22d);
                builder.AddComponentParameter(432, "CssClass", "compact-grid");
                builder.AddComponentParameter(433, "Width", "100%");
                builder.AddAttribute(434, "ChildContent", pouzitiColumns);
                builder.CloseComponent();
            }
            builder.CloseElement();
            builder.CloseElement();
        };

        /// <summary>
        /// Builds the summary tooltip in numbered sections 1 to 5, each added only when its Has
        /// check passes. Some lines inside a section also carry their own blank check, while others
        /// print their field unconditionally.
        /// </summary>
        private static RenderFragment RegulatoryTooltipContent(OznaceniItem item) => builder =>
        {
            builder.OpenElement(317, "div");
            builder.AddAttribute(318, "class", "reg-tt__content");
            builder.AddAttribute(319, "b-jowmkviyay");

            if (Has1(item))
            {
                builder.OpenElement(320, "div");
                builder.AddAttribute(321, "class", "reg-sec");
                builder.AddAttribute(322, "b-jowmkviyay");
                builder.AddMarkupContent(323, "<div class=\"reg-title\" b-jowmkviyay><i class=\"fas fa-shield-alt\" b-jowmkviyay></i>\r\n<span b-jowmkviyay>1. Ochranná pásma vod</span></div>\r\n");
                builder.OpenElement(324, "ul");
                builder.AddAttribute(325, "class", "reg-list");
                builder.AddAttribute(326, "b-jowmkviyay");
                // Section 1 (water protection zones) lists the groundwater and surface-water lines
                // separately, each only when its own field is non-blank.
                if (!string.IsNullOrWhiteSpace(item?.MDB_OZNACENI_OP1))
                {
                    builder.OpenElement(327, "li");
                    builder.AddAttribute(328, "b-jowmkviyay");
                    builder.AddMarkupContent(329, "<strong b-jowmkviyay>OP II. st. podzemní vody:</strong> ");
                    builder.AddContent(330, item.MDB_OZNACENI_OP1);
                    builder.CloseElement();
                }
                if (!string.IsNullOrWhiteSpace(item?.MDB_OZNACENI_OP2))
                {
                    builder.OpenElement(331, "li");
                    builder.AddAttribute(332, "b-jowmkviyay");
                    builder.AddMarkupContent(333, "<strong b-jowmkviyay>OP II. st. povrchové vody:</strong> ");
                    builder.AddContent(334, item.MDB_OZNACENI_OP2);
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
            }

            if (Has2(item))
            {
                builder.OpenElement(335, "div");
                builder.AddAttribute(336, "class", "reg-sec");
                builder.AddAttribute(337, "b-jowmkviyay");
                builder.AddMarkupContent(338, "<div class=\"reg-title\" b-jowmkviyay><i class=\"fas fa-water\" b-jowmkviyay></i>\r\n<span b-jowmkviyay>2. Ochranné vzdálenosti – vodní organismy</span></div>\r\n");
                // The note reads "no reduction [nozzle 50 % | 75 % | 90 %]" and serves as the
                // legend for the distance values printed under it.
                builder.AddMarkupContent(339, "<div class=\"reg-note\" b-jowmkviyay>Bez redukce [tryska 50 % | 75 % | 90 %]</div>\r\n");
                builder.OpenElement(340, "ul");
                builder.AddAttribute(341, "class", "reg-list");
                builder.AddAttribute(342, "b-jowmkviyay");
                builder.OpenElement(343, "li");
                builder.AddAttribute(344, "b-jowmkviyay");
                builder.AddMarkupContent(345, "<strong b-jowmkviyay>Ochranná vzdálenost od povrchové vody:</strong> ");
                // Unlike section 1, this single line has no blank check of its own and relies only
                // on Has2.
                builder.AddContent(346, M(item.MDB_OZNACENI_POVRCH));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            if (Has3(item))
            {
                // This outer section div stays open across subsections 3A to 3C and is closed only
                // after 3C. Each subsection adds a subtitle and its own list inside it, so the
                // opens and closes must stay balanced.
                builder.OpenElement(347, "div");
                builder.AddAttribute(348, "class", "reg-sec");
                builder.AddAttribute(349, "b-jowmkviyay");
                builder.AddMarkupContent(350, "<div class=\"reg-title\" b-jowmkviyay><i class=\"fas fa-shield-alt\" b-jowmkviyay></i>\r\n<span b-jowmkviyay>3. Ochranné vzdálenosti – vodní a necílové organismy</span></div>\r\n");
                builder.AddMarkupContent(351, "<div class=\"reg-note\" b-jowmkviyay>Bez redukce [tryska 50 % | 75 % | 90 %]</div>");

                if (Has3A(item))
                {
                    builder.AddMarkupContent(352, "<div class=\"reg-subtitle\" b-jowmkviyay><i class=\"fas fa-fish\" b-jowmkviyay></i>\r\n<span b-jowmkviyay>3A. Vodní organismy</span></div>\r\n");
                    builder.OpenElement(353, "ul");
                    builder.AddAttribute(354, "class", "reg-list");
                    builder.AddAttribute(355, "b-jowmkviyay");
                    // Subsection 3A has two independent slope lines: a minimum vegetation-strip
                    // width (SVAH1) and a minimum distance from surface water (SVAH2). Each value
                    // is passed through M and shown in bold.
                    if (!string.IsNullOrWhiteSpace(item?.MDB_OZNACENI_SVAH1))
                    {
                        builder.OpenElement(356, "li");
                        builder.AddAttribute(357, "b-jowmkviyay");
                        builder.AddMarkupContent(358, "\r\nPozemek (≥ 30) svažující se k povrchovým vodám.\r\nPřípravek lze aplikovat pouze při použití vegetačního pásu o šířce nejméně\r\n");
                        builder.OpenElement(359, "strong");
                        builder.AddAttribute(360, "b-jowmkviyay");
                        builder.AddContent(361, M(item.MDB_OZNACENI_SVAH1));
                        builder.CloseElement();
                        builder.AddMarkupContent(362, ".\r\n");
                        builder.CloseElement();
                    }
                    if (!string.IsNullOrWhiteSpace(item?.MDB_OZNACENI_SVAH2))
                    {
                        builder.OpenElement(363, "li");
                        builder.AddAttribute(364, "b-jowmkviyay");
                        builder.AddMarkupContent(365, "\r\nNeaplikujte na svažitých pozemcích (≥ 30), jejichž okraje jsou vzdáleny\r\nod povrchových vod méně než ");
                        builder.OpenElement(366, "strong");
                        builder.AddAttribute(367, "b-jowmkviyay");
                        builder.AddContent(368, M(item.MDB_OZNACENI_SVAH2));
                        builder.CloseElement();
                        builder.AddMarkupContent(369, ".\r\n");
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }

                // Subsections 3B (non-target plants and arthropods) and 3C (vulnerable residents)
                // each print one distance line through M, gated only by their Has check.
                if (Has3B(item))
                {
                    builder.AddMarkupContent(370, "<div class=\"reg-subtitle\" b-jowmkviyay><i class=\"fas fa-leaf\" b-jowmkviyay></i>\r\n<span b-jowmkviyay>3B. Necílové rostliny / necíloví členovci</span></div>\r\n");
                    builder.OpenElement(371, "ul");
                    builder.AddAttribute(372, "class", "reg-list");
                    builder.AddAttribute(373, "b-jowmkviyay");
                    builder.OpenElement(374, "li");
                    builder.AddAttribute(375, "b-jowmkviyay");
                    builder.AddMarkupContent(376, "\r\nOchranná vzdálenost od okraje ošetřovaného pozemku:\r\n");
                    builder.OpenElement(377, "strong");
                    builder.AddAttribute(378, "b-jowmkviyay");
                    builder.AddContent(379, M(item.MDB_OZNACENI_OKRAJ1));
                    builder.CloseElement();
                    builder.AddMarkupContent(380, ".\r\n");
                    builder.CloseElement();
                    builder.CloseElement();
                }

                if (Has3C(item))
                {
                    builder.AddMarkupContent(381, "<div class=\"reg-subtitle\" b-jowmkviyay><i class=\"fas fa-user-shield\" b-jowmkviyay></i>\r\n<span b-jowmkviyay>3C. Zranitelná skupina obyvatel</span></div>\r\n");
                    builder.OpenElement(382, "ul");
                    builder.AddAttribute(383, "class", "reg-list");
                    builder.AddAttribute(384, "b-jowmkviyay");
                    builder.OpenElement(385, "li");
                    builder.AddAttribute(386, "b-jowmkviyay");
                    builder.AddMarkupContent(387, "\r\nOchranná vzdálenost mezi hranicí ošetřené plochy a hranicí oblasti využívané\r\nzranitelnými skupinami obyvatel nesmí být menší než\r\n");
                    builder.OpenElement(388, "strong");
                    builder.AddAttribute(389, "b-jowmkviyay");
                    builder.AddContent(390, M(item.MDB_OZNACENI_OKRAJ2));
                    builder.CloseElement();
                    builder.AddMarkupContent(391, ".\r\n");
                    builder.CloseElement();
                    builder.CloseElement();
                }

                builder.CloseElement();
            }

            // Section 4 (bee risk) prints MDB_OZNACENI_VCELY as plain text, without passing it
            // through M.
            if (Has4(item))
            {
                builder.OpenElement(392, "div");
                builder.AddAttribute(393, "class", "reg-sec");
                builder.AddAttribute(394, "b-jowmkviyay");
                builder.AddMarkupContent(395, "<div class=\"reg-title\" b-jowmkviyay><i class=\"fas fa-bug\" b-jowmkviyay></i>\r\n<span b-jowmkviyay>4. Riziko pro včely</span></div>\r\n");
                builder.OpenElement(396, "ul");
                builder.AddAttribute(397, "class", "reg-list");
                builder.AddAttribute(398, "b-jowmkviyay");
                builder.OpenElement(399, "li");
                builder.AddAttribute(400, "b-jowmkviyay");
                builder.AddContent(401, item.MDB_OZNACENI_VCELY);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            // Section 5 shows the SPe 1 sentence, which limits how many times the product may be
            // applied on the same field, with MDB_OZNACENI_POZEMEK inserted raw in bold.
            if (Has5(item))
            {
                builder.OpenElement(402, "div");
                builder.AddAttribute(403, "class", "reg-sec");
                builder.AddAttribute(404, "b-jowmkviyay");
                builder.AddMarkupContent(405, "<div class=\"reg-title\" b-jowmkviyay><i class=\"fas fa-seedling\" b-jowmkviyay></i>\r\n<span b-jowmkviyay>5. Podzemní voda / půdní organismy</span></div>\r\n");
                builder.OpenElement(406, "ul");
                builder.AddAttribute(407, "class", "reg-list");
                builder.AddAttribute(408, "b-jowmkviyay");
                builder.OpenElement(409, "li");
                builder.AddAttribute(410, "b-jowmkviyay");
                builder.AddMarkupContent(411, "<strong b-jowmkviyay>SPe 1:</strong> Za účelem ochrany (podzemní vody/půdních organismů)\r\nneaplikujte tento přípravek vícekrát než\r\n");
                builder.OpenElement(412, "strong");
                builder.AddAttribute(413, "b-jowmkviyay");
                builder.AddContent(414, item.MDB_OZNACENI_POZEMEK);
                builder.CloseElement();
                builder.AddMarkupContent(415, " na stejném pozemku.\r\n");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            // Closes the reg-tt__content container opened at the start of this method.
            builder.CloseElement();
        };

        /// <summary>
        /// The factory's output is cast to MarkupString, so it is inserted as raw HTML instead of
        /// encoded text. Its sequence number 293 sits between the caller's 292 and 294.
        /// </summary>
        private static RenderFragment RegChipTooltip(RegDef def, string raw) => builder =>
        {
            builder.AddContent(293, (MarkupString)def.TooltipHtmlFactory(raw));
        };

        /// <summary>
        /// Builds one chip: an outer span with the modifier class from CssKey, the definition's
        /// icon, the Nadpis label, and the value produced by RenderRegVal from the raw text.
        /// </summary>
        private static RenderFragment RegChip(RegDef def, string raw) => builder =>
        {
            builder.OpenElement(295, "span");
            builder.AddAttribute(296, "class", "reg-chip reg-chip--" + def.CssKey);
            builder.AddAttribute(297, "b-jowmkviyay");
            builder.OpenElement(298, "i");
            builder.AddAttribute(299, "class", def.IconCss);
            builder.AddAttribute(300, "b-jowmkviyay");
            builder.CloseElement();
            builder.AddMarkupContent(301, "\r\n");
            builder.OpenElement(302, "span");
            builder.AddAttribute(303, "class", "reg-chip__code");
            builder.AddAttribute(304, "b-jowmkviyay");
            builder.AddContent(305, def.Nadpis);
            builder.CloseElement();
            builder.AddMarkupContent(306, "\r\n");
            builder.OpenElement(307, "span");
            builder.AddAttribute(308, "class", "reg-chip__val");
            builder.AddAttribute(309, "b-jowmkviyay");
            builder.AddContent(310, RenderRegVal(def, raw));
            builder.CloseElement();
            builder.CloseElement();
        };
    }
}
