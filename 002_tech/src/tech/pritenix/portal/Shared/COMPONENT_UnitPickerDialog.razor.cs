/*
 * Shows a modal dialog that switches the unit in which a product item's quantity is entered. On
 * each render it builds a deduplicated list of unit options: the base unit, the default unit, the
 * alternative units, and a pack unit "bal" when a pack size is known. For each option it asks
 * PRITENIX.DATA.C what the current quantity becomes in that unit and whether it would be rounded
 * up, and shows a hint if so. Clicking an option runs Select, which stores the unit on the item,
 * converts the quantity and writes it back through SetQtyBase, raises OnChanged and, by default,
 * closes the dialog. Visibility goes through InnerVisible, which keeps the parent's two-way
 * binding in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using PRITENIX;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Popups;

namespace tech.pritenix.portal.Shared;

public class COMPONENT_UnitPickerDialog : ComponentBase
{
    // ========== Parameters ==========
    [Parameter] public bool Visible { get; set; }
    /// <summary>
    /// Raised only when visibility actually changes (see InnerVisible), so it supports two-way
    /// binding of Visible.
    /// </summary>
    [Parameter] public EventCallback<bool> VisibleChanged { get; set; }
    [Parameter] public PRITENIX.DATA.ProductItem Item { get; set; }
    /// <summary>
    /// The dialog never reads the quantity itself. It reads it as an int through this delegate and
    /// converts it with QtyHelpers.ToUi. When the delegate is null, zero is used.
    /// </summary>
    [Parameter] public Func<PRITENIX.DATA.ProductItem, int> GetQtyBase { get; set; }
    /// <summary>
    /// The quantity is written back through this delegate after QtyHelpers.ToInternal. When it is
    /// null, Select still stores the chosen unit on the item but writes no quantity.
    /// </summary>
    [Parameter] public Action<PRITENIX.DATA.ProductItem, int> SetQtyBase { get; set; }
    [Parameter] public EventCallback<PRITENIX.DATA.ProductItem> OnChanged { get; set; }
    /// <summary>
    /// When true, "bal" is offered and labelled with its size even when the pack holds exactly one
    /// base unit. When false, such a pack is left out.
    /// </summary>
    [Parameter] public bool IncludeBaleniWhenOne { get; set; }

    [Parameter] public string Header { get; set; } = "Změna jednotky";
    [Parameter] public string Width { get; set; } = "360px";
    [Parameter] public string Target { get; set; } = "body";

    /// <summary>
    /// When false, the dialog stays open after a choice, so the updated selection and rounding
    /// hints stay visible.
    /// </summary>
    [Parameter] public bool CloseOnSelect { get; set; } = true;
    [Parameter] public bool ShowRoundingHint { get; set; } = true;

    // ========== Render ==========
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The dialog's own visibility is bound to InnerVisible, not to Visible directly, so
        // closing it with the close icon also notifies the parent.
        builder.OpenComponent<SfDialog>(0);
        builder.AddComponentParameter(1, "IsModal", true);
        builder.AddComponentParameter(2, "ShowCloseIcon", true);
        builder.AddComponentParameter(3, "Width", Width);
        builder.AddComponentParameter(4, "Header", Header);
        builder.AddComponentParameter(5, "Target", Target);
        builder.AddComponentParameter(6, "Visible", InnerVisible);
        builder.AddComponentParameter(7, "VisibleChanged",
            EventCallback.Factory.Create<bool>(this, value => InnerVisible = value));
        builder.AddAttribute(8, "ChildContent", (RenderFragment)(dialog =>
        {
            dialog.OpenComponent<DialogTemplates>(9);
            dialog.AddAttribute(10, "Content", (RenderFragment)(content =>
            {
                // With no item there is nothing to convert, so only a placeholder message is
                // shown.
                if (Item != null)
                {
                    // The options are rebuilt on every render, so changes to the item's units or
                    // pack size show up the next time the dialog renders.
                    var options = GetUnitOptions(Item).ToList();
                    content.OpenElement(11, "div");
                    content.AddAttribute(12, "class", "unit-picker");
                    foreach (var opt in options)
                    {
                        // Compared case-insensitively, the same way GetUnitOptions deduplicates
                        // codes, so "KG" and "kg" both match the same button.
                        var isSel = string.Equals(SelectedUnit, opt.Code, StringComparison.OrdinalIgnoreCase);
                        var baseUnit = Item.ZAKLADNI_Jednotka ?? string.Empty;
                        var packSize = PackSizeBaseOf(Item);
                        decimal curUi = QtyHelpers.ToUi(Item, GetQtyBase?.Invoke(Item) ?? 0, 1);
                        decimal qtyInSelected = PRITENIX.DATA.C.QtyInSelectedEx(curUi, baseUnit, opt.Code, packSize);
                        decimal nextValid = PRITENIX.DATA.C.NextValidIntegerSelectedQty(curUi, baseUnit, opt.Code, packSize);
                        // A hint is needed only when the next valid whole quantity in this unit is
                        // larger than the converted current quantity. For example, if the current
                        // amount comes to 2.5 in "bal" and the next valid value is 3, the hint
                        // reads "Zaokrouhlí se na 3 bal".
                        bool willRound = nextValid > qtyInSelected;

                        content.OpenElement(13, "div");
                        content.AddAttribute(14, "class", "unit-choice");

                        content.OpenComponent<SfTooltip>(15);
                        content.AddComponentParameter(16, "Content", opt.Text);
                        content.AddComponentParameter(17, "Position", Position.TopLeft);
                        content.AddComponentParameter(18, "OpenDelay", 600d);
                        content.AddComponentParameter(19, "CloseDelay", 250d);
                        content.AddAttribute(20, "ChildContent", (RenderFragment)(tooltip =>
                        {
                            tooltip.OpenComponent<SfButton>(21);
                            tooltip.AddComponentParameter(22, "class", "unit-btn");
                            tooltip.AddComponentParameter(23, "CssClass", isSel ? "e-small unit-btn--sel" : "e-small e-outline");
                            tooltip.AddComponentParameter(24, "IsPrimary", isSel);
                            tooltip.AddComponentParameter(25, "OnClick",
                                EventCallback.Factory.Create<MouseEventArgs>(this, () => Select(opt.Code)));
                            tooltip.AddAttribute(26, "ChildContent", (RenderFragment)(button => button.AddContent(27, opt.Text)));
                            tooltip.CloseComponent();
                        }));
                        content.CloseComponent();

                        if (ShowRoundingHint && willRound)
                        {
                            content.OpenElement(28, "div");
                            content.AddAttribute(29, "class", "unit-hint");
                            content.AddMarkupContent(30, "\n                                    Zaokrouhlí se na\n                                    ");
                            content.OpenElement(31, "b");
                            content.AddContent(32, FormatNumber(nextValid));
                            content.AddContent(33, "\u00A0");
                            content.AddContent(34, opt.Code);
                            content.CloseElement();
                            // The pack-size note explains rounding for units other than "bal". It
                            // is left out when no pack size is known.
                            if (!PRITENIX.DATA.C.IsBaleni(opt.Code) && packSize > 0m)
                            {
                                content.OpenElement(35, "span");
                                content.AddAttribute(36, "class", "muted");
                                content.AddMarkupContent(37, " (kvůli balení ");
                                content.AddContent(38, FormatNumber(packSize));
                                content.AddContent(39, "\u00A0");
                                content.AddContent(40, baseUnit);
                                content.AddContent(41, ")");
                                content.CloseElement();
                            }
                            content.CloseElement();
                        }

                        content.CloseElement();
                    }
                    content.CloseElement();

                    content.OpenElement(42, "div");
                    content.AddAttribute(43, "class", "unit-helper");
                    content.AddMarkupContent(44, "\n                    Základní jednotka: ");
                    content.OpenElement(45, "b");
                    content.AddContent(46, Item.ZAKLADNI_Jednotka);
                    content.CloseElement();
                    // The helper line below the options repeats the base unit and, when one is
                    // known, the pack size in base units.
                    var pack = PackSizeBaseOf(Item);
                    if (pack > 0m)
                    {
                        content.OpenElement(47, "span");
                        content.AddAttribute(48, "class", "muted");
                        content.AddMarkupContent(49, " · bal.: ");
                        content.AddContent(50, FormatNumber(pack));
                        content.AddContent(51, "\u00A0");
                        content.AddContent(52, Item.ZAKLADNI_Jednotka);
                        content.CloseElement();
                    }
                    content.CloseElement();
                }
                else
                {
                    content.AddMarkupContent(53, "<div class=\"muted\">Není vybrán žádný produkt.</div>");
                }
            }));
            dialog.CloseComponent();
            dialog.AddMarkupContent(54, "\n\n    ");
            dialog.OpenComponent<DialogButtons>(55);
            dialog.AddAttribute(56, "ChildContent", (RenderFragment)(buttons =>
            {
                buttons.OpenComponent<DialogButton>(57);
                buttons.AddComponentParameter(58, "Content", "Zavřít");
                buttons.AddComponentParameter(59, "OnClick",
                    EventCallback.Factory.Create<MouseEventArgs>(this, _ => Close()));
                buttons.CloseComponent();
            }));
            dialog.CloseComponent();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(60, "\n\n\n\n");
        // The styles use :where(), which has zero specificity, so any host stylesheet rule for
        // these classes overrides them.
        builder.AddMarkupContent(61, """
            <style>
                :where(.unit-picker) {
                    display: flex;
                    flex-wrap: wrap;
                    gap: .4rem;
                    margin-top: .25rem
                }

                :where(.unit-btn) {
                    line-height: 1.1;
                    padding: .25rem .55rem
                }

                :where(.unit-btn--sel) {
                    font-weight: 600
                }

                :where(.unit-choice) {
                    display: flex;
                    flex-direction: column;
                    gap: .15rem
                }

                :where(.unit-hint) {
                    font-size: .78rem;
                    line-height: 1.2;
                    margin-left: .2rem
                }

                :where(.unit-hint .muted) {
                    opacity: .75
                }

                :where(.unit-helper) {
                    margin-top: .5rem;
                    font-size: .82rem
                }

                :where(.unit-helper .muted) {
                    opacity: .75
                }

                :where(.muted) {
                    opacity: .75
                }
            </style>
            """);
    }

    /// <summary>
    /// Falls back from the unit chosen for the item, to its default unit, to its base unit, and
    /// finally to an empty string. The empty string matches no option.
    /// </summary>
    private string SelectedUnit =>
        Item?.SELECTED_Jednotka?.Trim()
        ?? Item?.VYCHOZI_Jednotka?.Trim()
        ?? Item?.ZAKLADNI_Jednotka
        ?? string.Empty;

    // ========== Helpers ==========
    private static decimal PackSizeBaseOf(PRITENIX.DATA.ProductItem p) =>
    p?.PackToBase is decimal packToBase && packToBase > 0m
        ? packToBase
        : (p?.ZAKLADNICH_JEDNOTEK_v_JEDNOM_BALENI is decimal alt && alt > 0m ? alt : 0m);

    /// <summary>
    /// Builds the label for one unit code. Codes that C.IsBaleni accepts are labelled with their
    /// pack size, for example pack 25 and base "kg" give "bal (25 kg)". When there is no base unit,
    /// "ks" is shown instead. A pack of exactly 1 is labelled plain "bal" unless
    /// IncludeBaleniWhenOne is set. Every other code is shown as it is.
    /// </summary>
    private string UnitText(PRITENIX.DATA.ProductItem p, string code)
    {
        if (PRITENIX.DATA.C.IsBaleni(code))
        {
            var packSize = PackSizeBaseOf(p);
            var baseUnit = p?.ZAKLADNI_Jednotka ?? "ks";

            return (IncludeBaleniWhenOne || packSize != 1m)
                ? $"bal ({FormatNumber(packSize)}\u00A0{baseUnit})"
                : "bal";
        }
        return code;
    }

    // ========== Private state ==========
    private bool InnerVisible
    {
        get => Visible;
        // The callback fires only on a real change, so setting the same value twice does not send
        // a redundant notification to the parent.
        set
        {
            if (Visible != value)
            {
                Visible = value;
                VisibleChanged.InvokeAsync(value);
            }
        }
    }

    // prezentační model
    private sealed class UnitOption
    {
        public string Code { get; init; } = "";
        public string Text { get; init; } = "";
    }

    /// <summary>
    /// Collects the options in a fixed order: base unit, default unit, alternative units, then
    /// "bal". The first occurrence of a code wins, compared case-insensitively. For example, base
    /// "kg", default "KG", alternatives ["kg", " t ", ""] and pack 25 give kg, t, and "bal (25
    /// kg)".
    /// </summary>
    private IEnumerable<UnitOption> GetUnitOptions(PRITENIX.DATA.ProductItem p)
    {
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var list = new List<UnitOption>();

        // The label is computed before the duplicate check, but only the first occurrence of a
        // code is kept.
        void Add(string code)
        {
            var text = UnitText(p, code);
            if (seen.Add(code)) list.Add(new UnitOption { Code = code, Text = text });
        }

        var baseUnit = p?.ZAKLADNI_Jednotka?.Trim() ?? "";
        if (baseUnit.Length > 0) Add(baseUnit);

        var defUnit = p?.VYCHOZI_Jednotka?.Trim();
        // The default unit gets its own "(výchozí)" label instead of going through UnitText. When
        // it equals the base unit, it is skipped and the base unit keeps its plain label.
        if (!string.IsNullOrEmpty(defUnit) && seen.Add(defUnit))
            list.Add(new UnitOption { Code = defUnit, Text = $"{defUnit} (výchozí)" });

        foreach (var u in p?.AlternativniJednotky ?? Enumerable.Empty<string>())
        {
            var code = (u ?? "").Trim();
            // Blank or null alternative units are skipped, so they never produce an empty button.
            if (code.Length == 0) continue;
            Add(code);
        }

        // ---------- Jednotka "bal" podle packSize (včetně fallbacků) ----------
        var packSizeBase = PackSizeBaseOf(p);
        // This mirrors the rule in UnitText: no "bal" without a known pack size, and a pack of one
        // only when IncludeBaleniWhenOne is set. When an alternative unit already added "bal",
        // this Add does nothing.
        if (packSizeBase > 0m && (IncludeBaleniWhenOne || packSizeBase != 1m))
            Add("bal");

        return list;
    }

    private static bool IsMultipleOf(decimal value, decimal step)
    {
        if (step == 0m) return true;
        var rem = value % step;
        if (rem == 0m) return true;
        var eps = 0.0000001m;
        return Math.Abs(rem) <= eps || Math.Abs(rem - step) <= eps; // tolerance
    }

    /// <summary>
    /// With the G29 format a decimal loses its trailing zeros, so 25.000m prints as "25". The
    /// decimal separator follows the current culture.
    /// </summary>
    private static string FormatNumber(decimal value)
        => value.ToString("G29", System.Globalization.CultureInfo.CurrentCulture);

    // ========== Actions ==========
    private Task Close()
    {
        InnerVisible = false;
        return Task.CompletedTask;
    }

    /// <summary>
    /// The order of steps matters. The unit is stored on the item first, then the quantity is
    /// rounded up to a whole number in that unit and converted back. By the time SetQtyBase and
    /// OnChanged run, the item already carries the new unit.
    /// </summary>
    private async Task Select(string code)
    {
        // Without an item there is nothing to update, and the dialog stays open.
        if (Item is null) return;

        // A null code is treated as empty, and the code is trimmed the same way GetUnitOptions
        // trims codes.
        var unit = (code ?? string.Empty).Trim();

        var baseUnit = Item.ZAKLADNI_Jednotka ?? string.Empty;
        var packSizeBase = PRITENIX.DATA.C.PackSizeBaseOf(Item);
        int curQtyBase = GetQtyBase?.Invoke(Item) ?? 0;

        // UI hodnota aktuálního stavu
        decimal curUi = QtyHelpers.ToUi(Item, curQtyBase, 1);

        // 1) vybraná jednotka => nejbližší platné celé číslo ve vybrané jednotce
        Item.SELECTED_Jednotka = unit;

        // This is the same value the rounding hint showed for this option, so the user gets the
        // quantity the hint promised.
        decimal nextValidUi =
            PRITENIX.DATA.C.NextValidIntegerSelectedQty(
                currentInSelectedUnit: curUi,
                baseUnit: baseUnit,
                selectedUnit: unit,
                packSizeBase: packSizeBase);

        // 2) zpět na bázi
        decimal valueInBase = PRITENIX.DATA.C.UnitsToBaseEx(
            nextValidUi, baseUnit, unit, packSizeBase);

        // zabraň poklesu na nižší hodnotu než je aktuální
        if (valueInBase < curUi) valueInBase = curUi;

        // 3) do Item (BASE)
        int qtyBaseInt = QtyHelpers.ToInternal(Item, valueInBase, 1);
        // This is a second guard after conversion to the internal int, in case that conversion
        // rounds below the starting quantity.
        if (qtyBaseInt < curQtyBase) qtyBaseInt = curQtyBase;

        SetQtyBase?.Invoke(Item, qtyBaseInt);

        // The parent is notified only after the new quantity has been written, so its handler sees
        // both the unit and the quantity updated.
        if (OnChanged.HasDelegate)
            await OnChanged.InvokeAsync(Item);

        if (CloseOnSelect)
            await Close();
    }
}
