/*
 * Renders a status badge for a request: an outer span with a state CSS class, an icon element and
 * a text span. All three values come from the tuple that View picks from Stav, and for two states
 * also from IsOZ and Mode. The same text is used as the title, the aria-label and the visible
 * label, so the tooltip, the screen-reader text and the visible badge always agree. View is
 * recomputed on each of its five reads during a render.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using PRITENIX.DATA;
using PRITENIX.HUB;

namespace tech.pritenix.portal.Components.Pages
{
    public class COMPONENT_Poptavky_StatusBadge : ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "span");
            // The classes are concatenated, so for example ZAK_prijata yields "welrovel-badge
            // state-objednano auto-scale".
            __builder.AddAttribute(1, "class", "welrovel-badge " + View.Item1 + " auto-scale");
            __builder.AddAttribute(2, "title", View.Item3);
            __builder.AddAttribute(3, "aria-label", View.Item3);
            __builder.AddAttribute(4, "b-6j71huc627");
            __builder.OpenElement(5, "i");
            __builder.AddAttribute(6, "class", View.Item2 + " badge-icon");
            // The icon is decorative and hidden from screen readers, because the aria-label on the
            // outer span already carries the text.
            __builder.AddAttribute(7, "aria-hidden", "true");
            __builder.AddAttribute(8, "b-6j71huc627");
            __builder.CloseElement();
            __builder.AddMarkupContent(9, "\n    ");
            __builder.OpenElement(10, "span");
            __builder.AddAttribute(11, "class", "badge-text");
            __builder.AddAttribute(12, "b-6j71huc627");
            __builder.AddContent(13, View.Item3);
            __builder.CloseElement();
            __builder.CloseElement();
        }

        [Parameter]
        public StavPoptavky_GLOBAL Stav { get; set; }

        [Parameter]
        public bool IsOZ { get; set; }

        [Parameter]
        public AppUserMode Mode { get; set; }

        /// <summary>
        /// Several pairs of enum values share one output; for example, OZ_Odmitnuta and
        /// OZ_odmitnuta both render as rejected. Any state not listed falls to the "state-neznamy"
        /// default instead of throwing an exception.
        /// </summary>
        private (string CssClass, string Icon, string Text) View
        {
            get
            {
                switch (Stav)
                {
                    case StavPoptavky_GLOBAL.processing:
                        return ("state-odeslano", "far fa-spinner", "Zpracovávám");
                    case StavPoptavky_GLOBAL.OZ_nova_ceka_na_vyjadreni:
                        // The action style appears only when both conditions hold. For example,
                        // IsOZ true with basic_user mode gets the hourglass "Bez vyjádření" badge
                        // instead.
                        if (IsOZ && Mode == AppUserMode.power_user)
                        {
                            return ("state-kvyjadreni", "far fa-edit", "K vyjádření");
                        }
                        return ("state-bezvyjadreni", "far fa-hourglass-half", "Bez vyjádření");
                    case StavPoptavky_GLOBAL.OZ_Odmitnuta:
                    case StavPoptavky_GLOBAL.OZ_odmitnuta:
                        return ("state-odmitnuto", "far fa-times-circle", "Odmítnuto");
                    case StavPoptavky_GLOBAL.ZAK_ceka_na_rozhodnuti:
                        // For this state only Mode matters, and IsOZ is ignored. A basic_user gets
                        // the action style, while every other mode gets the waiting style.
                        if (Mode == AppUserMode.basic_user)
                        {
                            return ("state-kvyjadreni", "far fa-edit", "K vyjádření");
                        }
                        return ("state-bezvyjadreni", "far fa-hourglass-half", "Bez vyjádření");
                    case StavPoptavky_GLOBAL.ZAK_Objednano:
                    case StavPoptavky_GLOBAL.ZAK_prijata:
                        return ("state-objednano", "far fa-check-circle", "Objednáno");
                    case StavPoptavky_GLOBAL.ZAK_Odmitnuto:
                    case StavPoptavky_GLOBAL.ZAK_zrusena:
                        return ("state-odmitnuto", "far fa-times-circle", "Odmítnuto");
                    default:
                        return ("state-neznamy", "far fa-question-circle", "Neznámý");
                }
            }
        }
    }
}
