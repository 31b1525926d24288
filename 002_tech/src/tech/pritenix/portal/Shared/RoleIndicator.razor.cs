/*
 * Renders a small icon that shows the user's access level. A base person icon depends on admin
 * status and Mode, and small overlay icons ("pips") mark roles. Admins get only a crown. Non-admin
 * power users get one pip per role flag, each in its own corner. Other users get no pips. One
 * Tooltip string serves as both the title and the aria-label, and the inline CSS sizes the icon
 * through a scale variable chosen from SizeClass.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using PRITENIX.HUB;

namespace tech.pritenix.portal.Shared
{
    public class RoleIndicator : ComponentBase
    {
        /// <summary>
        /// Chooses the base icon and the tooltip label. Role pips and role text apply only to
        /// power_user.
        /// </summary>
        [Parameter] public AppUserMode Mode { get; set; }
        [Parameter] public bool IsAdmin { get; set; }
        [Parameter] public bool IsSalesRep { get; set; }
        [Parameter] public bool IsLogistics { get; set; }
        [Parameter] public bool IsSeedLogistics { get; set; }
        [Parameter] public bool IsCommodityLogistics { get; set; }
        [Parameter] public bool CanViewAllCustomers { get; set; }

        /// <summary>
        /// This value is not applied as a class. WrapperScaleClass only searches it for fa-3x,
        /// fa-2x or fa-lg to pick a CSS scale.
        /// </summary>
        [Parameter] public string SizeClass { get; set; } = "fa-2x";            // základní velikost ikony

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "span");
            // WrapperScaleClass checks the largest size first. "fa-3x" gives rim--3x, "fa-lg
            // fa-2x" gives rim--2x, and "fa-5x", blank or null gives rim--1x.
            builder.AddAttribute(1, "class", "rim " + WrapperScaleClass);
            // The same text goes to the title and to aria-label, so screen readers hear what a
            // mouse user sees on hover.
            builder.AddAttribute(2, "title", Tooltip);
            builder.AddAttribute(3, "aria-label", Tooltip);

            builder.OpenElement(4, "i");
            // BaseIcon checks admin status before Mode, so an admin gets the shield icon whatever
            // mode is passed.
            builder.AddAttribute(5, "class", BaseIcon + " rim__base");
            builder.CloseElement();

            // Role pips are shown only for non-admin power users. The top-right slot is used by
            // both the handshake and the admin crown, and these two never appear together.
            if (!IsAdmin && Mode == AppUserMode.power_user)
            {
                // Each role has its own position (top-centre, top-right, bottom-right,
                // bottom-left, top-left), so any mix of flags shows without overlap.
                if (CanViewAllCustomers)
                    builder.AddMarkupContent(6, "<i class=\"fas fa-eye rim__pip rim__pip--tc\" title=\"Vidí všechny zákazníky\"></i>");
                if (IsSalesRep)
                    builder.AddMarkupContent(7, "<i class=\"fas fa-handshake rim__pip rim__pip--tr\" title=\"Obchodní zástupce\"></i>");
                if (IsLogistics)
                    builder.AddMarkupContent(8, "<i class=\"fas fa-truck rim__pip rim__pip--br\" title=\"Logistika\"></i>");
                if (IsSeedLogistics)
                    builder.AddMarkupContent(9, "<i class=\"fas fa-seedling rim__pip rim__pip--bl\" title=\"Logistika – osiva\"></i>");
                if (IsCommodityLogistics)
                    builder.AddMarkupContent(10, "<i class=\"fas fa-warehouse rim__pip rim__pip--tl\" title=\"Logistika – komodity (výkup)\"></i>");
            }

            // Admins get the crown alone, with no role pips.
            if (IsAdmin)
                builder.AddMarkupContent(11, "<i class=\"fas fa-crown rim__pip rim__pip--tr\" title=\"Administrátor\"></i>");

            builder.CloseElement();
            builder.AddMarkupContent(12, "\r\n\r\n\r\n");
            builder.AddMarkupContent(13, """
                <style>
                    /* ============ RoleIndicator MINIMAL (FA5) ============ */
                    /* Monochromatické, bez pozadí, overlay ~ polovina base, blízko u ikony */

                    /* Wrapper – škálování přes CSS proměnnou (mapujeme z fa-lg / fa-2x / fa-3x) */
                    .rim {
                        --rim-scale: 1; /* 1, 1.333, 2, 3 ... */
                        --rim-gap: 10%; /* vzdálenost overlay od okraje base (menší = blíž) */
                        --rim-topcenter: -6%; /* posun „top-center“ overlay směrem nahoru */
                        font-size: calc(1em * var(--rim-scale));
                        width: 1em;
                        height: 1em;
                        display: inline-block;
                        position: relative;
                        line-height: 1;
                        color: currentColor; /* celý prvek jednou barvou (dědí z okolí) */
                    }

                    /* Převod z FA5 SizeClass */
                    .rim--1x {
                        --rim-scale: 1;
                    }

                    .rim--lg {
                        --rim-scale: 1.333;
                    }
                    /* FA5 fa-lg ~1.333x */
                    .rim--2x {
                        --rim-scale: 2;
                    }

                    .rim--3x {
                        --rim-scale: 3;
                    }

                    /* Hlavní ikona – přesně uprostřed */
                    .rim__base {
                        position: absolute;
                        inset: 0; /* top/right/bottom/left:0 */
                        margin: auto;
                        width: 1em;
                        height: 1em; /* stabilní box */
                        font-size: 1em; /* = velikost wrapperu */
                        display: flex;
                        align-items: center;
                        justify-content: center;
                        pointer-events: none;
                    }

                    /* Overlays – cca poloviční vůči base a blíž k ikoně */
                    .rim__pip {
                        position: absolute;
                        font-size: 0.52em; /* ~polovina base (dolaďte 0.48–0.58) */
                        line-height: 1;
                        pointer-events: none;
                    }

                    /* Pozice (blízko okraje, ale ne „na rohu“) */
                    .rim__pip--tr {
                        top: var(--rim-gap);
                        right: var(--rim-gap);
                    }

                    .rim__pip--tl {
                        top: var(--rim-gap);
                        left: var(--rim-gap);
                    }

                    .rim__pip--br {
                        bottom: var(--rim-gap);
                        right: var(--rim-gap);
                    }

                    .rim__pip--bl {
                        bottom: var(--rim-gap);
                        left: var(--rim-gap);
                    }

                    /* Horní střed – jemně nad base ikonou */
                    .rim__pip--tc {
                        top: var(--rim-topcenter);
                        left: 50%;
                        transform: translateX(-50%);
                    }


                </style>
                """);
        }

        // Mapování SizeClass na wrapper rim--1x/lg/2x/3x
        private string WrapperScaleClass => !string.IsNullOrWhiteSpace(SizeClass)
            ? (SizeClass.Contains("fa-3x") ? "rim--3x" :
               SizeClass.Contains("fa-2x") ? "rim--2x" :
               SizeClass.Contains("fa-lg") ? "rim--lg" : "rim--1x")
            : "rim--1x";

        // Base ikona podle režimu / admina
        private string BaseIcon =>
            IsAdmin ? "fas fa-user-shield" :
            Mode switch
            {
                AppUserMode.public_user => "fas fa-user-slash",
                AppUserMode.basic_user => "fas fa-user",
                AppUserMode.power_user => "fas fa-user-cog",
                _ => "fas fa-user"
            };

        /// <summary>
        /// Builds the tooltip from the same inputs as the icons. Admins get a fixed text, and other
        /// users get a label for their mode. For example, a power user who is a sales rep and in
        /// logistics, without access to all customers, gets "Interní uživatel — OZ, Logistika •
        /// vidí pouze své zákazníky".
        /// </summary>
        private string Tooltip
        {
            get
            {
                if (IsAdmin) return "Administrátor (má přístup ke všemu)";
                var modeLabel = Mode switch
                {
                    AppUserMode.public_user => "Nepřihlášený uživatel",
                    AppUserMode.basic_user => "Zákazník",
                    AppUserMode.power_user => "Interní uživatel",
                    _ => "Uživatel"
                };
                var s = modeLabel;

                // Role and customer-visibility text is added only for power users. Public and
                // basic users get the mode label alone.
                if (Mode == AppUserMode.power_user)
                {
                    var roles = new List<string>();
                    if (IsSalesRep) roles.Add("OZ");
                    if (IsLogistics) roles.Add("Logistika");
                    if (IsSeedLogistics) roles.Add("Osiva");
                    if (IsCommodityLogistics) roles.Add("Komodity");
                    // The role part and its dash are left out when no role flag is set. The
                    // customer-visibility part is always appended.
                    if (roles.Count > 0) s += " — " + string.Join(", ", roles);

                    s += CanViewAllCustomers ? " • vidí všechny zákazníky"
                                             : " • vidí pouze své zákazníky";
                }
                return s;
            }
        }
    }
}
