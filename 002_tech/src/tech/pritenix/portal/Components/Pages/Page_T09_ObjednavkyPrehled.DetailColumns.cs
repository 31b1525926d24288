/*
 * Builds the render trees for a grid of order lines and for the logistics action cell of an order.
 * ObjednavkaRadkyColumns emits GridColumn components. Three of these columns are shown or hidden
 * by flags looked up by field name in the dictionary it receives. LogistikaAkce reads an order's
 * global state and renders a spinner while the order is processing, or three tooltip-wrapped
 * buttons while logistics must respond. In every other state it renders nothing. LogistikaTlacitko
 * emits one tooltip and button pair inside its own region, so each pair can reuse sequence numbers
 * from 0.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Grids;
using Syncfusion.Blazor.Popups;
using PRITENIX.DATA;
using tech.pritenix.portal.Components.Layout;

namespace tech.pritenix.portal.Components.Pages
{
    public partial class Page_T09_ObjednavkyPrehled : ProductFunctionsComponent_v2, IDisposable
    {
        /// <summary>
        /// The dictionary must hold the keys Polozka_Pozadovana_Cena,
        /// Polozka_Pozadovana_Sleva_Procenta and Polozka_Poznamka_Zakaznik, or its indexer throws
        /// KeyNotFoundException when the fragment runs. The sequence numbers are constants, so the
        /// renderer can diff the columns across renders.
        /// </summary>
        private RenderFragment ObjednavkaRadkyColumns(IDictionary<string, bool> infos) => builder =>
        {
            // The ID column is declared but hidden with Visible false, so the field stays in the
            // grid's column set without being displayed.
            builder.OpenComponent<GridColumn>(423);
            builder.AddComponentParameter(424, "Field", "Product_POHODA_ID");
            builder.AddComponentParameter(425, "HeaderText", "ID");
            builder.AddComponentParameter(426, "Visible", false);
            builder.CloseComponent();

            builder.OpenComponent<GridColumn>(428);
            builder.AddComponentParameter(429, "Field", "Product_POHODA_Katalog");
            builder.AddComponentParameter(430, "HeaderText", "Katalog");
            builder.AddComponentParameter(431, "Width", "75px");
            builder.CloseComponent();

            builder.OpenComponent<GridColumn>(433);
            builder.AddComponentParameter(434, "Field", "Text");
            builder.AddComponentParameter(435, "HeaderText", "Popis");
            builder.AddComponentParameter(436, "Width", "180px");
            builder.CloseComponent();

            builder.OpenComponent<GridColumn>(438);
            builder.AddComponentParameter(439, "Field", "OUTPUT_POHODA_KcJedn");
            builder.AddComponentParameter(440, "HeaderText", "Cena jednotková");
            // Format C shows the value as currency in the current culture.
            builder.AddComponentParameter(441, "Format", "C");
            builder.AddComponentParameter(442, "Width", "110px");
            builder.AddComponentParameter(443, "TextAlign", Syncfusion.Blazor.Grids.TextAlign.Center);
            builder.CloseComponent();

            builder.OpenComponent<GridColumn>(445);
            builder.AddComponentParameter(446, "Field", "Mnozstvi");
            builder.AddComponentParameter(447, "HeaderText", "Množství");
            // N0 shows whole numbers with group separators and no decimals. For example, 1234.4
            // becomes 1,234 under en-US.
            builder.AddComponentParameter(448, "Format", "N0");
            builder.AddComponentParameter(449, "MinWidth", "110px");
            builder.AddComponentParameter(450, "Width", "110px");
            builder.AddComponentParameter(451, "TextAlign", Syncfusion.Blazor.Grids.TextAlign.Center);
            builder.CloseComponent();

            builder.OpenComponent<GridColumn>(453);
            builder.AddComponentParameter(454, "Field", "Jednotka");
            builder.AddComponentParameter(455, "HeaderText", "M.j.");
            builder.AddComponentParameter(456, "Width", "60px");
            builder.AddComponentParameter(457, "TextAlign", Syncfusion.Blazor.Grids.TextAlign.Center);
            builder.CloseComponent();

            builder.OpenComponent<GridColumn>(459);
            builder.AddComponentParameter(460, "Field", "OUTPUT_POHODA_PriceNoTax");
            builder.AddComponentParameter(461, "HeaderText", "Cena bez DPH");
            builder.AddComponentParameter(462, "Format", "C");
            builder.AddComponentParameter(463, "Width", "110px");
            builder.AddComponentParameter(464, "TextAlign", Syncfusion.Blazor.Grids.TextAlign.Center);
            builder.CloseComponent();

            builder.OpenComponent<GridColumn>(466);
            builder.AddComponentParameter(467, "Field", "Polozka_Pozadovana_Cena");
            builder.AddComponentParameter(468, "HeaderText", "Poptávaná cena");
            builder.AddComponentParameter(469, "Format", "C");
            builder.AddComponentParameter(470, "Width", "110px");
            builder.AddComponentParameter(471, "TextAlign", Syncfusion.Blazor.Grids.TextAlign.Center);
            // A false flag keeps the column defined but hidden. It does not remove the column from
            // the grid.
            builder.AddComponentParameter(472, "Visible", infos["Polozka_Pozadovana_Cena"]);
            builder.CloseComponent();

            builder.OpenComponent<GridColumn>(474);
            builder.AddComponentParameter(475, "Field", "Polozka_Pozadovana_Sleva_Procenta");
            builder.AddComponentParameter(476, "HeaderText", "Požadovaná sleva");
            builder.AddComponentParameter(477, "Width", "100px");
            builder.AddComponentParameter(478, "TextAlign", Syncfusion.Blazor.Grids.TextAlign.Center);
            builder.AddComponentParameter(479, "Visible", infos["Polozka_Pozadovana_Sleva_Procenta"]);
            builder.CloseComponent();

            builder.OpenComponent<GridColumn>(481);
            builder.AddComponentParameter(482, "Field", "Polozka_Poznamka_Zakaznik");
            builder.AddComponentParameter(483, "HeaderText", "Poznámka");
            builder.AddComponentParameter(484, "Width", "400px");
            builder.AddComponentParameter(485, "Visible", infos["Polozka_Poznamka_Zakaznik"]);
            // The template replaces the default cell content, and context is the row's data
            // object.
            builder.AddAttribute(486, "Template", (RenderFragment<object>)(context => noteBuilder =>
            {
                // If the row object is not an ObjednavkaRadekItem, the as cast yields null. The
                // null-conditional access then adds null content, which renders an empty div.
                ObjednavkaRadekItem radek = context as ObjednavkaRadekItem;
                noteBuilder.OpenElement(487, "div");
                noteBuilder.AddAttribute(488, "class", "sfgrid-header-no-break_space_size12");
                // The valueless attribute is the CSS isolation scope marker, so this component's
                // scoped styles also match this hand-built element.
                noteBuilder.AddAttribute(489, "b-al1cj9w467");
                noteBuilder.AddContent(490, radek?.Polozka_Poznamka_Zakaznik);
                noteBuilder.CloseElement();
            }));
            builder.CloseComponent();
        };

        /// <summary>
        /// The context is the row object. When it is null or not an ObjednavkaItem, item is null,
        /// both state checks fail and the cell stays empty.
        /// </summary>
        private RenderFragment LogistikaAkce(object context) => builder =>
        {
            PRITENIX.DATA.ObjednavkaItem item = context as PRITENIX.DATA.ObjednavkaItem;
            // While the order is processing, only the spinner is shown. The return prevents any
            // buttons from also being rendered.
            if (item?.StavObjednavky_GLOBAL == PRITENIX.DATA.StavObjednavky_GLOBAL.processing)
            {
                builder.OpenComponent<COMPONENT_Spinner>(597);
                builder.CloseComponent();
                return;
            }
            if (item?.StavObjednavky_GLOBAL == PRITENIX.DATA.StavObjednavky_GLOBAL.OZ_Potvrzena_CekaNaVyjadreniLOGISTIKA)
            {
                // The IDs include the order ID so that each tooltip's selector finds its own row's
                // button. For order 42, the approve button gets ID btn_log_ok_42 and its tooltip
                // targets #btn_log_ok_42.
                string btnOK = "btn_log_ok_" + item.POHODA_OBJEDNAVKA_ID;
                string btnNO = "btn_log_no_" + item.POHODA_OBJEDNAVKA_ID;
                string btnMD = "btn_log_md_" + item.POHODA_OBJEDNAVKA_ID;

                builder.OpenElement(598, "div");
                builder.AddAttribute(599, "class", "center-items");
                builder.AddAttribute(600, "b-al1cj9w467");
                // Sequences 601, 615 and 629 are distinct, so the three regions stay apart during
                // diffing. Each lambda captures this row's item, so a click acts on the order
                // shown in that row.
                LogistikaTlacitko(builder, 601, btnOK, "Schválit objednávku", "fas fa-thumbs-up fa-sm",
                    () => OBJEDNAVKA_LOGISTIK_SCHVALENA_YES_NO_COMMENT(item));
                LogistikaTlacitko(builder, 615, btnNO, "Odmítnout objednávku", "fas fa-thumbs-down fa-sm",
                    () => OBJEDNAVKA_LOGISTIK_ODMITNUTA_YES_NO_COMMENT(item));
                LogistikaTlacitko(builder, 629, btnMD, "Modifikovat objednávku", "fas fa-edit fa-sm",
                    () => OBJEDNAVKA_LOGISTIK_MODIFIKOVAT_START(item));
                builder.CloseElement();
            }
        };

        /// <summary>
        /// The helper does not decide which order is affected. The caller supplies that through
        /// onClick.
        /// </summary>
        private void LogistikaTlacitko(RenderTreeBuilder builder, int sequence, string buttonId, string tooltip, string iconCss, Func<Task> onClick)
        {
            // The region starts a fresh sequence space, so the inner numbers 0 to 6 do not clash
            // between the three calls or with the caller's numbers.
            builder.OpenRegion(sequence);
            builder.OpenComponent<SfTooltip>(0);
            // The tooltip finds its button through this CSS ID selector, so it must match the ID
            // given to the SfButton below.
            builder.AddComponentParameter(1, "Target", "#" + buttonId);
            builder.AddComponentParameter(2, "Position", Syncfusion.Blazor.Popups.Position.BottomLeft);
            // OpenDelay and CloseDelay are in milliseconds and passed as doubles, so the tooltip
            // appears after 750 ms of hovering and hides 250 ms after the pointer leaves.
            builder.AddComponentParameter(3, "OpenDelay", 750d);
            builder.AddComponentParameter(4, "CloseDelay", 250d);
            builder.AddAttribute(5, "ContentTemplate", (RenderFragment)(tooltipBuilder =>
            {
                tooltipBuilder.OpenElement(0, "div");
                tooltipBuilder.AddAttribute(1, "class", "sfgrid-header-no-break_space_size12");
                tooltipBuilder.AddAttribute(2, "b-al1cj9w467");
                tooltipBuilder.AddContent(3, tooltip);
                tooltipBuilder.CloseElement();
            }));
            // The ChildContent is the element the tooltip wraps, which here is the icon-only
            // button.
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(buttonBuilder =>
            {
                buttonBuilder.OpenComponent<SfButton>(0);
                buttonBuilder.AddComponentParameter(1, "ID", buttonId);
                buttonBuilder.AddComponentParameter(2, "IconCss", iconCss);
                buttonBuilder.AddComponentParameter(3, "CssClass", "e-primary e-small icon-only-button");
                // Creating the callback with this as the receiver makes the component re-render
                // after the Task-returning handler completes. The MouseEventArgs value is ignored.
                buttonBuilder.AddComponentParameter(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
                buttonBuilder.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseRegion();
        }
    }
}
