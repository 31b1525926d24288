/*
 * Supplies the per-row cell templates for the page's order grid. Each method takes the grid's row
 * context, treats it as an ObjednavkaItem and returns a RenderFragment that the grid renders in
 * that cell. The two action cells branch on StavObjednavky_GLOBAL: while an order is processing
 * they show a COMPONENT_Spinner, and otherwise they show Syncfusion icon buttons, each wrapped in
 * an SfTooltip that finds its button through an element ID built from POHODA_OBJEDNAVKA_ID. Every
 * button hands the captured row item and an action constant to OpenConfirmationDialog, so no order
 * is changed here directly. The two date cells print a nullable date as dd.MM.yyyy.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Syncfusion.Blazor;
using Syncfusion.Blazor.Calendars;
using Syncfusion.Blazor.Data;
using Syncfusion.Blazor.Grids;
using Syncfusion.Blazor.Inputs;
using Syncfusion.Blazor.Popups;
using PRITENIX.ENUM;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.CompilerServices;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Syncfusion.Blazor.Buttons;
using System.Net.Mail;
using PRITENIX.DATA;
using tech.pritenix.portal.Components.Layout;

namespace tech.pritenix.portal.Components.Pages
{
    public partial class Page_T09_ObjednavkyPrehled : ProductFunctionsComponent_v2, IDisposable
    {
                /// <summary>
                /// Builds the approval cell. The state is checked once, when this method runs, so
                /// the returned fragment keeps showing the same branch until the grid calls the
                /// template again for that row.
                /// </summary>
                RenderFragment OZAkce(object context)
        {
            // The as cast gives null for a null context or one of another type. A null item
            // matches neither state below, so that row falls through to the blank fragment instead
            // of throwing.
            var item = (context as ObjednavkaItem);

            // While the order is processing, only a spinner is shown, so none of the three actions
            // can be started for it until its state moves on.
            if (item?.StavObjednavky_GLOBAL == StavObjednavky_GLOBAL.processing)
            {
                return(__builder4) =>
                {
                    __builder4.OpenComponent<COMPONENT_Spinner>(649);
                    __builder4.CloseComponent();
                }
                ;
            }
            else if (item?.StavObjednavky_GLOBAL == StavObjednavky_GLOBAL.OZ_Ceka_na_vyjadreni_Od_OZ)
            {
                // The three IDs share the order's POHODA_OBJEDNAVKA_ID as suffix, which keeps them
                // distinct across rows. For an ID of 42 the approve button gets btn_oz_ok_42 and
                // its tooltip targets #btn_oz_ok_42. The button ID and the tooltip Target must
                // come from the same string, or the tooltip attaches to nothing.
                var btnOK = "btn_oz_ok_" + item.POHODA_OBJEDNAVKA_ID;
                var btnNO = "btn_oz_no_" + item.POHODA_OBJEDNAVKA_ID;
                var btnMD = "btn_oz_md_" + item.POHODA_OBJEDNAVKA_ID;

                return(__builder4) =>
                {
                    // The integer passed to each builder call is a fixed sequence number that
                    // Blazor uses to match output between renders, so each call keeps its own
                    // constant.
                    __builder4.OpenElement(650, "div");
                    __builder4.AddAttribute(651, "class", "center-items");
                    // Scope attribute of the page's isolated CSS, letting its scoped rules match
                    // this div and the tooltip text.
                    __builder4.AddAttribute(652, "b-al1cj9w467");
                    __builder4.OpenComponent<SfTooltip>(653);
                    __builder4.AddComponentParameter(654, "Target", RuntimeHelpers.TypeCheck<string>("#" + btnOK));
                    __builder4.AddComponentParameter(655, "Position", RuntimeHelpers.TypeCheck<global::Syncfusion.Blazor.Popups.Position>(global::Syncfusion.Blazor.Popups.Position.BottomLeft));
                    // Delays are in milliseconds: the hint opens after the pointer rests on the
                    // button for 750 and closes 250 after it leaves.
                    __builder4.AddComponentParameter(656, "OpenDelay", RuntimeHelpers.TypeCheck<double>(750));
                    __builder4.AddComponentParameter(657, "CloseDelay", RuntimeHelpers.TypeCheck<double>(250));
                    // ContentTemplate holds the tooltip text, while ChildContent holds the button
                    // the tooltip is attached to.
                    __builder4.AddAttribute(658, "ContentTemplate", (RenderFragment)((__builder5) =>
                    {
                        __builder5.AddMarkupContent(659, "<div class=\"sfgrid-header-no-break_space_size12\" b-al1cj9w467>Schválit objednávku</div>");
                    }
                    ));
                    __builder4.AddAttribute(660, "ChildContent", (RenderFragment)((__builder5) =>
                    {
                        __builder5.OpenComponent<global::Syncfusion.Blazor.Buttons.SfButton>(661);
                        __builder5.AddComponentParameter(662, "ID", btnOK);
                        __builder5.AddComponentParameter(663, "IconCss", "fas fa-thumbs-up fa-sm");
                        __builder5.AddComponentParameter(664, "CssClass", "e-primary e-small icon-only-button");
                        // The callback uses this page as receiver, so the page re-renders after
                        // the awaited dialog call completes. item is the row object captured when
                        // this fragment was built.
                        __builder5.AddComponentParameter(665, "OnClick", RuntimeHelpers.TypeCheck<EventCallback<MouseEventArgs>>(EventCallback.Factory.Create<MouseEventArgs>(this, async () =>
                        {
                            await OpenConfirmationDialog<ObjednavkaItem>(OBJEDNAVKA_OZ_SCHVALENA_YES_NO_COMMENT, item);
                        }
                        )));
                        __builder5.CloseComponent();
                    }
                    ));
                    __builder4.CloseComponent();
                    __builder4.AddMarkupContent(666, "\r\n\r\n                                            ");
                    __builder4.OpenComponent<SfTooltip>(667);
                    __builder4.AddComponentParameter(668, "Target", RuntimeHelpers.TypeCheck<string>("#" + btnNO));
                    __builder4.AddComponentParameter(669, "Position", RuntimeHelpers.TypeCheck<global::Syncfusion.Blazor.Popups.Position>(global::Syncfusion.Blazor.Popups.Position.BottomLeft));
                    __builder4.AddComponentParameter(670, "OpenDelay", RuntimeHelpers.TypeCheck<double>(750));
                    __builder4.AddComponentParameter(671, "CloseDelay", RuntimeHelpers.TypeCheck<double>(250));
                    __builder4.AddAttribute(672, "ContentTemplate", (RenderFragment)((__builder5) =>
                    {
                        __builder5.AddMarkupContent(673, "<div class=\"sfgrid-header-no-break_space_size12\" b-al1cj9w467>Odmítnout objednávku</div>");
                    }
                    ));
                    __builder4.AddAttribute(674, "ChildContent", (RenderFragment)((__builder5) =>
                    {
                        __builder5.OpenComponent<global::Syncfusion.Blazor.Buttons.SfButton>(675);
                        __builder5.AddComponentParameter(676, "ID", btnNO);
                        __builder5.AddComponentParameter(677, "IconCss", "fas fa-thumbs-down fa-sm");
                        __builder5.AddComponentParameter(678, "CssClass", "e-primary e-small icon-only-button");
                        __builder5.AddComponentParameter(679, "OnClick", RuntimeHelpers.TypeCheck<EventCallback<MouseEventArgs>>(EventCallback.Factory.Create<MouseEventArgs>(this, async () =>
                        {
                            await OpenConfirmationDialog<ObjednavkaItem>(OBJEDNAVKA_OZ_ODMITNUTA_YES_NO_COMMENT, item);
                        }
                        )));
                        __builder5.CloseComponent();
                    }
                    ));
                    __builder4.CloseComponent();
                    __builder4.AddMarkupContent(680, "\r\n\r\n                                            ");
                    __builder4.OpenComponent<SfTooltip>(681);
                    __builder4.AddComponentParameter(682, "Target", RuntimeHelpers.TypeCheck<string>("#" + btnMD));
                    __builder4.AddComponentParameter(683, "Position", RuntimeHelpers.TypeCheck<global::Syncfusion.Blazor.Popups.Position>(global::Syncfusion.Blazor.Popups.Position.BottomLeft));
                    __builder4.AddComponentParameter(684, "OpenDelay", RuntimeHelpers.TypeCheck<double>(750));
                    __builder4.AddComponentParameter(685, "CloseDelay", RuntimeHelpers.TypeCheck<double>(250));
                    __builder4.AddAttribute(686, "ContentTemplate", (RenderFragment)((__builder5) =>
                    {
                        __builder5.AddMarkupContent(687, "<div class=\"sfgrid-header-no-break_space_size12\" b-al1cj9w467>Modifikovat objednávku</div>");
                    }
                    ));
                    __builder4.AddAttribute(688, "ChildContent", (RenderFragment)((__builder5) =>
                    {
                        __builder5.OpenComponent<global::Syncfusion.Blazor.Buttons.SfButton>(689);
                        __builder5.AddComponentParameter(690, "ID", btnMD);
                        __builder5.AddComponentParameter(691, "IconCss", "fas fa-edit fa-sm");
                        __builder5.AddComponentParameter(692, "CssClass", "e-primary e-small icon-only-button");
                        // Unlike approve and reject, the modify action passes
                        // csOZ_MODIFIKACE_START as a third argument, and its lambda is
                        // synchronous, so the callback returns without waiting for the task
                        // OpenConfirmationDialog returns.
                        __builder5.AddComponentParameter(693, "OnClick", RuntimeHelpers.TypeCheck<EventCallback<MouseEventArgs>>(EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                        {
                            OpenConfirmationDialog<ObjednavkaItem>(OBJEDNAVKA_OZ_MODIFIKOVAT_START, item, csOZ_MODIFIKACE_START);
                        }
                        )));
                        __builder5.CloseComponent();
                    }
                    ));
                    __builder4.CloseComponent();
                    __builder4.CloseElement();
                }
                ;
            }
            else
            {
                // Any other state, and a missing item, yield a fragment that renders nothing,
                // leaving the cell blank.
                return (__builder4) => { };
            }
            }
        /// <summary>
        /// Builds the copy cell. The context must be a non-null ObjednavkaItem: unlike OZAkce,
        /// there is no blank fallback, and the non-processing branch reads
        /// item.POHODA_OBJEDNAVKA_ID directly.
        /// </summary>
        RenderFragment KopieAkce(object context)
        {
            var item = (context as ObjednavkaItem);

            // Copying is offered in every state except processing, which shows the same spinner as
            // the approval cell.
            if (item?.StavObjednavky_GLOBAL == StavObjednavky_GLOBAL.processing)
            {
                return(__builder4) =>
                {
                    __builder4.OpenComponent<COMPONENT_Spinner>(701);
                    __builder4.CloseComponent();
                }
                ;
            }
            else
            {
                // One ID per order, for example btn_copy_42, is used both as the button ID and,
                // with a leading #, as the tooltip Target.
                var btnCP = "btn_copy_" + item.POHODA_OBJEDNAVKA_ID;

                return(__builder4) =>
                {
                    __builder4.OpenElement(702, "div");
                    __builder4.AddAttribute(703, "class", "center-items");
                    __builder4.AddAttribute(704, "b-al1cj9w467");
                    __builder4.OpenComponent<SfTooltip>(705);
                    __builder4.AddComponentParameter(706, "Target", RuntimeHelpers.TypeCheck<string>("#" + btnCP));
                    __builder4.AddComponentParameter(707, "Position", RuntimeHelpers.TypeCheck<global::Syncfusion.Blazor.Popups.Position>(global::Syncfusion.Blazor.Popups.Position.BottomLeft));
                    __builder4.AddComponentParameter(708, "OpenDelay", RuntimeHelpers.TypeCheck<double>(750));
                    __builder4.AddComponentParameter(709, "CloseDelay", RuntimeHelpers.TypeCheck<double>(250));
                    __builder4.AddAttribute(710, "ContentTemplate", (RenderFragment)((__builder5) =>
                    {
                        __builder5.AddMarkupContent(711, "<div class=\"sfgrid-header-no-break_space_size12\" b-al1cj9w467>Kopie objednávky</div>");
                    }
                    ));
                    __builder4.AddAttribute(712, "ChildContent", (RenderFragment)((__builder5) =>
                    {
                        __builder5.OpenComponent<global::Syncfusion.Blazor.Buttons.SfButton>(713);
                        __builder5.AddComponentParameter(714, "ID", btnCP);
                        __builder5.AddComponentParameter(715, "IconCss", "fas fa-copy fa-sm");
                        __builder5.AddComponentParameter(716, "CssClass", "e-primary e-small icon-only-button");
                        // The copy action passes OBJEDNAVKA_DUPLIKOVAT with csKopieObjednavky. As
                        // with the modify button, the lambda does not await the call.
                        __builder5.AddComponentParameter(717, "OnClick", RuntimeHelpers.TypeCheck<EventCallback<MouseEventArgs>>(EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                        {
                            OpenConfirmationDialog<ObjednavkaItem>(OBJEDNAVKA_DUPLIKOVAT, item, csKopieObjednavky);
                        }
                        )));
                        __builder5.CloseComponent();
                    }
                    ));
                    __builder4.CloseComponent();
                    __builder4.CloseElement();
                }
                ;
            }
        }
        /// <summary>
        /// Builds the creation-date cell. Unlike the action cells, the cast runs inside the
        /// fragment, so the item is read each time the cell renders. A context of another type
        /// throws InvalidCastException at that point instead of producing a blank cell.
        /// </summary>
        RenderFragment DatumVytvoreniCell(object context)
        {
            return(__builder4) =>
            {
                var c = (ObjednavkaItem)context;

                // A null row or a null date adds no content at all, so the cell stays empty rather
                // than showing a placeholder.
                if (c != null && (c.DatumVytvoreni != null))
                {
                    // dd and MM keep leading zeros and yyyy gives four digits. The dots are
                    // literal characters in a custom format, so the output looks the same under
                    // every culture.
                    __builder4.AddContent(551, c.DatumVytvoreni.Value.ToString("dd.MM.yyyy"));
                }
            }
            ;
        }
        /// <summary>
        /// This cell follows the same rules as DatumVytvoreniCell, for USER_PozadovaneDatumSplatnosti: it
        /// stays empty when the item or the date is null.
        /// </summary>
        RenderFragment PozadovaneDatumSplatnostiCell(object context)
        {
            // The cast is deferred here too: the context is read when the fragment renders, not
            // when this method is called.
            return(__builder4) =>
            {
                var c = (ObjednavkaItem)context;

                if (c != null && (c.USER_PozadovaneDatumSplatnosti != null))
                {
                    __builder4.AddContent(589, c.USER_PozadovaneDatumSplatnosti.Value.ToString("dd.MM.yyyy"));
                }
            }
            ;
        }
    }
}
