/*
 * Formats product regulatory label values into chip text and HTML tooltips, and handles order
 * quantities and unit choice for the product grid. The static RegDefs table pairs each label field
 * of an OznaceniItem with a heading, CSS group key, icon, tooltip factory and formatting flags,
 * and RenderRegVal applies those flags to a raw value. Unit options for a product are built from
 * its basic unit, default unit and alternative units. A picked unit is stored in
 * _selectedUnitByKatalog under the catalog number, or "mdb:" plus EXTID_MDB when the catalog
 * number is blank, and then the component re-renders. Quantity helpers round to whole units and
 * step a quantity upward until its base amount is a multiple of the pack size.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.WebUtilities;
using PRITENIX;
using PRITENIX.DATA;
using PRITENIX.Paths;
using PRITENIX.Service;
using System.Net;
using System.Collections;
using System.Globalization;
using Syncfusion.Blazor.Grids;
using Microsoft.JSInterop;

namespace tech.pritenix.portal.Components.Pages;



public partial class COMPONENT_ProductPageV9<TPageState> : ProductFunctionsComponentWithUnitChange where TPageState : IPage_default_product_base
{

    // 3A – barevně jen dvě polde: SVAH1/SVAH2
    private static string ChipVal3A(OznaceniItem it)
    {
        // SVAH1 and SVAH2 are joined with " · ", and only SVAH1 gets the ": " prefix. A null item
        // or two blank fields give an empty string, because it?. yields null and
        // IsNullOrWhiteSpace(null) is true.
        var parts = new List<string>();
        if (!string.IsNullOrWhiteSpace(it?.MDB_OZNACENI_SVAH1))
            parts.Add(": " + M(it.MDB_OZNACENI_SVAH1));
        if (!string.IsNullOrWhiteSpace(it?.MDB_OZNACENI_SVAH2))
            parts.Add($"{M(it.MDB_OZNACENI_SVAH2)}");
        return string.Join(" · ", parts);
    }

    // 3B – necíloví: OKRAJ1 (bez m)
    private static string ChipVal3B(OznaceniItem it)
        => string.IsNullOrWhiteSpace(it?.MDB_OZNACENI_OKRAJ1) ? string.Empty : "necíloví: " + M(it.MDB_OZNACENI_OKRAJ1);

    // 3C – zranitelní: OKRAJ2 (s m)
    private static string ChipVal3C(OznaceniItem it)
        => string.IsNullOrWhiteSpace(it?.MDB_OZNACENI_OKRAJ2) ? string.Empty : "zranitelní: " + M(it.MDB_OZNACENI_OKRAJ2);

    // 4 – včely (bez m)
    private static string ChipVal4(OznaceniItem it)
        => string.IsNullOrWhiteSpace(it?.MDB_OZNACENI_VCELY) ? string.Empty : "včely: " + it.MDB_OZNACENI_VCELY;

    // 5 – pozemky (N×)
    private static string ChipVal5(OznaceniItem it)
        => string.IsNullOrWhiteSpace(it?.MDB_OZNACENI_POZEMEK) ? string.Empty : "max " + it.MDB_OZNACENI_POZEMEK + "×";

    /// <summary>
    /// Every tooltip factory passes the raw value through this before placing it into HTML markup,
    /// and null becomes an empty string so interpolation never prints nothing unexpectedly.
    /// </summary>
    private static string H(string s) => WebUtility.HtmlEncode(s ?? string.Empty);

    /// <summary>
    /// Blank input gives empty output, and the trimmed value is formatted afterwards. AddMeters is
    /// checked first, so a definition with both flags set never gets the "×" suffix. For the
    /// Pozemek entry, raw " 3 " gives "3×".
    /// </summary>
    private static string RenderRegVal(RegDef def, string raw)
    {
        if (string.IsNullOrWhiteSpace(raw)) return string.Empty;
        var v = raw.Trim();
        if (def.AddMeters) return M(v);
        if (def.ShowTimesX) return v + "×";
        return v;
    }
    /// <summary>
    /// Returns 0 when the field cannot be read as a decimal. Otherwise it rounds half away from
    /// zero, so 2.5 gives 3 and -2.5 gives -3. A decimal outside the int range makes the cast throw
    /// OverflowException.
    /// </summary>
    private int GetQtyBase_Objednat(ProductItem p)
    {
        // tvůj model má Decimal? – případně i double/int; normalizuj na int
        if (!QtyHelpers.TryGetDecimal(p?.OBJEDNAVKAPOPTAVKA_Objednat, out var d))
            return 0;

        // pokud chceš zformátovat na celá čísla:
        return (int)Math.Round(d, 0, MidpointRounding.AwayFromZero);
    }
    /// <summary>
    /// There is no null check, so a null product throws NullReferenceException. The int is stored
    /// back into the order field.
    /// </summary>
    private void SetQtyBase_Objednat(ProductItem p, int v)
    {
        // držíš konzistenci s tvým Decimal? polem
        p.OBJEDNAVKAPOPTAVKA_Objednat = v;
    }
    /// <summary>
    /// "G29" drops trailing zeros, so 10.50 prints as "10.5" and 10.0 prints as "10". The separator
    /// follows the current culture, so cs-CZ prints "10,5". The non-breaking space keeps number and
    /// unit on one line, and a blank unit gives just "Balení 10". A count that is not numeric gives
    /// an empty string.
    /// </summary>
    private static string FormatPack(object count, string unit)
    {
        if (!QtyHelpers.TryGetDecimal(count, out var d)) return string.Empty;
        var num = d.ToString("G29", CultureInfo.CurrentCulture); // např. 10.5 zůstane 10.5, 10 bez desetinné tečky
        var nb = "\u00A0"; // nezlomitelná mezera
        var u = string.IsNullOrWhiteSpace(unit) ? "" : nb + unit;
        return $"Balení {num}{u}";
    }
    private static IEnumerable<string> SplitAltUnits(string s)
    {
        if (string.IsNullOrWhiteSpace(s)) return Array.Empty<string>();
        // Empty pieces are removed before trimming, so "kg, ,l" yields "kg", "" and "l". The
        // Select is lazy and runs each time the result is enumerated.
        return s.Split(new[] { ',', ';', '|', '/', '\n', '\r', '\t' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(x => x.Trim());
    }
    private string UnitText(ProductItem p, string code)
    {

        // For "bal", in any letter case, the pack size comes from PackToBase, then
        // ZAKLADNICH_JEDNOTEK_v_JEDNOM_BALENI, then 1. With 12 and unit "kg" the label is "bal (12
        // kg)". A size of exactly 1 gives plain "bal". The "ks" fallback applies only when the
        // unit is null, not when it is empty.
        if (string.Equals(code, "bal", StringComparison.OrdinalIgnoreCase))
        {
            var k = p?.PackToBase ?? p?.ZAKLADNICH_JEDNOTEK_v_JEDNOM_BALENI ?? 1m;
            var unit = p?.ZAKLADNI_Jednotka ?? "ks";
            return (k == 1m) ? $"bal" : $"bal ({k:G29}\u00A0{unit})";
        }
        return code;
    }


    /// <summary>
    /// Code is the value stored when the option is picked, and Text is the label shown.
    /// </summary>
    private sealed class UnitOption
    {
        public string Code { get; init; } = "";
        public string Text { get; init; } = "";
    }

    private IEnumerable<UnitOption> GetUnitOptions(ProductItem p)
    {
        // The seen set ignores case, so the first spelling wins. For basic "ks", default "KS" and
        // alternatives ["bal","ks"], the options are "ks" and "bal". The basic unit goes through
        // UnitText so a "bal" base shows its pack size, and the default gets the " (výchozí)"
        // suffix.
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var list = new List<UnitOption>();

        // Primární
        var basic = p?.ZAKLADNI_Jednotka?.Trim() ?? "";
        if (!string.IsNullOrEmpty(basic) && seen.Add(basic))
            list.Add(new UnitOption { Code = basic, Text = UnitText(p, basic) });

        // Výchozí
        var vyc = p?.VYCHOZI_Jednotka?.Trim();
        if (!string.IsNullOrEmpty(vyc) && seen.Add(vyc))
            list.Add(new UnitOption { Code = vyc, Text = vyc + " (výchozí)" });

        // Alternativní
        foreach (var a in p?.AlternativniJednotky ?? Enumerable.Empty<string>())
        {
            var code = (a ?? "").Trim();
            if (code.Length == 0) continue;
            if (seen.Add(code))
                list.Add(new UnitOption { Code = code, Text = code });
        }

        return list;
    }

    private async Task OnUnitChanged(ProductItem p, string newCode)
    {
        if (p == null || string.IsNullOrWhiteSpace(newCode)) return;
        // A product without a catalog number is keyed by its MDB id, so it still keeps its own
        // selection.
        var key = string.IsNullOrWhiteSpace(p.Katalog) ? $"mdb:{p.EXTID_MDB}" : p.Katalog;

        _selectedUnitByKatalog[key] = newCode.Trim();

        if (GRID_List != null)
        {
            // If re-rendering through InvokeAsync throws, the grid is refreshed instead. The
            // following line re-renders again in either case.
            try { await InvokeAsync(StateHasChanged); } catch { GRID_List.Refresh(); }
        }
        await InvokeAsync(StateHasChanged);
    }
    private static decimal CeilToMultiple(decimal value, decimal multiple)
    {
        // A non-positive multiple returns the value unchanged. For a value of 7 and a multiple of
        // 3, the remainder is 1, so the result is 7 + 2 = 9.
        if (multiple <= 0m) return value;
        var r = value % multiple;
        return r == 0m ? value : value + (multiple - r);
    }
    private static decimal GcdDecimal(decimal a, decimal b)
    {
        // This runs Euclid's algorithm on absolute values, and a zero on either side returns the
        // other value. For 12 and 8 the result is 4, and for 1.5 and 0.6 the remainder steps are
        // 0.3 then 0, giving 0.3. The loop stops after 64 iterations and returns the current a.
        a = decimal.Abs(a);
        b = decimal.Abs(b);
        if (a == 0) return b;
        if (b == 0) return a;            // guard
        int guard = 0;
        while (b != 0m && guard++ < 64)  // guard
        { var t = a % b; a = b; b = t; }
        return a;
    }

    private static decimal NextValidIntegerSelectedQty(
        decimal qtyBase,
        string baseUnit,
        string selected,
        decimal packToBase)
    {
        // kandidát = naivní převod + zaokrouhlení na celé
        decimal q = decimal.Ceiling(
            QtyInSelectedEx(qtyBase, baseUnit, selected, packToBase));

        // The candidate is returned as is when there is no positive pack size or when
        // IsBaleni(selected) is true.
        if (packToBase <= 0m || IsBaleni(selected))
            return q; // „bal“ se násobí integerem bez dalších podmínek

        // base musí být násobek packToBase
        int guardIter = 0;
        // The quantity grows by one selected unit until its base amount is a multiple of
        // packToBase by IsMultipleOf. After about 5000 steps the current q is returned even if no
        // match was found.
        while (!IsMultipleOf(UnitsToBaseEx(q, baseUnit, selected, packToBase), packToBase))
        {
            q += 1m;
            if (++guardIter > 5000) break; // bezpečný guard
        }
        return q;
    }

    private static bool IsMultipleOf(decimal value, decimal step)
    {
        // A zero step counts every value as a multiple. The 0.0000001 tolerance accepts remainders
        // just above 0 or just below the step. With a step of 2, the value 5.99999999 leaves a
        // remainder of 1.99999999, which lies within 0.00000001 of the step and is accepted.
        if (step == 0m) return true;
        var r = value % step;
        if (r == 0m) return true;
        // tolerance kvůli float rizikům
        return Math.Abs(r) <= 0.0000001m || Math.Abs(r - step) <= 0.0000001m;
    }

    private async Task OnUnitPickerChanged(ProductItem p)
    {
        // The rows are refreshed first, then the columns are rebuilt asynchronously by the
        // Syncfusion grid, and finally the component re-renders.
        GRID_List?.Refresh();
        if (GRID_List != null)
            await GRID_List.RefreshColumnsAsync();
        await InvokeAsync(StateHasChanged);
    }

    [Parameter]
    public short _FiltracniBit { get; set; } = 1; // default: 1 = aktivní

    [Parameter]
    public bool VisibleOchrannaLhutaMoreniLeteckaAplikace { get; set; } = true;

    [Inject] private IPathsService _pathService { get; set; }
    [Inject] private ToastService _toastService { get; set; }
    [Inject] private IJSRuntime _JSRuntime { get; set; }
    [Inject] private GlobalData _globalData { get; set; }
    [Inject] private NavigationManager Navigation { get; set; }
    private readonly TimeSpan _searchDebounce = TimeSpan.FromMilliseconds(350);
    private bool IsLoading { get; set; } = true;
    private Dictionary<FileItem, string> PreviewUrls = new Dictionary<FileItem, string>(); // pro ty obrázky.

    // Unikátní ID pro searchbox v hlavičce (aby se nepletlo mezi komponentami)
    private string SearchBoxId { get; } = $"searchbox_{Guid.NewGuid():N}";
    private Dictionary<string, string> _searchIndexByKatalog = new();
    [Parameter] public bool RegChipsColored { get; set; } = true; // zapne/vypne barevné chips
    /// <summary>
    /// Keys ignore case, so catalog numbers "ABC" and "abc" share one unit selection. OnUnitChanged
    /// writes the trimmed unit code here.
    /// </summary>
    private readonly Dictionary<string, string> _selectedUnitByKatalog = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Sel reads one raw label field from an OznaceniItem. AddMeters and ShowTimesX steer
    /// RenderRegVal, and TooltipHtmlFactory receives the raw value.
    /// </summary>
    private sealed class RegDef
    {
        public Func<OznaceniItem, string> Sel { get; }
        public string Nadpis { get; }

        public string CssKey { get; }     // nap. "podzvoda"
        public string IconCss { get; }    // "fas fa-shield-alt" apod.

        public bool AddMeters { get; }
        public bool ShowTimesX { get; }
        public Func<string, string> TooltipHtmlFactory { get; }

        public RegDef(Func<OznaceniItem, string> sel, string nadpis, string cssKey, string iconCss, Func<string, string> tooltipHtmlFactory, bool addMeters = false, bool showTimesX = false)
        {
            Sel = sel; Nadpis = nadpis; CssKey = cssKey; IconCss = iconCss;
            TooltipHtmlFactory = tooltipHtmlFactory; AddMeters = addMeters; ShowTimesX = showTimesX;
        }
    }
    public COMPONENT_ProductPageV9()
    {
    }
    private static Random _rnd = new Random();

    /// <summary>
    /// There are nine entries in a fixed order. The entries for OP1 and OP2 share CSS key "1", and
    /// those for SVAH1 and SVAH2 share "3A", so each pair falls into one group. Only the Pozemek
    /// entry sets ShowTimesX, and the entries with AddMeters format their value with M inside the
    /// tooltip.
    /// </summary>
    private static readonly RegDef[] RegDefs = new[]
    {
        // 1
        new RegDef(
            sel: x => x.MDB_OZNACENI_OP1,
            nadpis: "PodzVoda",
            cssKey: "1",  // sidebar c1,c2...
            iconCss: "fas fa-shield-alt",
            tooltipHtmlFactory: raw => $"Ochranná pásma vod - <b>OP II.st. podzemní vody.</b><div><b>{H(raw)}</b></div>"
        ),

        // 2
        new RegDef(
            sel: x => x.MDB_OZNACENI_OP2,
            nadpis: "PovrchVoda",
            cssKey: "1",  // spojit s OP1 (c1)
            iconCss: "fas fa-shield-alt",
            tooltipHtmlFactory: raw => $"Ochranná pásma vod - <b>OP II.st. povrchové vody.</b><div><b>{H(raw)}</b></div>"
        ),

        // 2X
        new RegDef(
            sel: x => x.MDB_OZNACENI_POVRCH,
            nadpis: "OrganPovrch",
            cssKey: "2",
            iconCss: "fas fa-water",
            tooltipHtmlFactory: raw =>
                $"Ochranné vzdálenosti z hlediska ochrany vodních organismů a dalších necílových organismů, Bez redukce [tryska 50 %|75 %|90 %], Vodní organismy, <b>Ochranná vzdálenost od povrchové vody. {H(M(raw))}</b>.",
            addMeters: true,
            showTimesX: false
        ),

        // 3A (chips2)
        new RegDef(
            sel: x => x.MDB_OZNACENI_SVAH1,
            nadpis: "VodSvah1",
            cssKey: "3A",
            iconCss: "fas fa-fish",
            tooltipHtmlFactory: raw =>
                $"Ochranné vzdálenosti z hlediska ochrany vodních organismů a dalších necílových organismů, Bez redukce [tryska 50 %|75 %|90 %], <b>Vodní organismy – Pozemek ( ≥ 30) svažující se k povrchovým vodám. Přípravek lze aplikovat pouze při použití vegetačního pásu o šířce nejméně {H(M(raw))} m.</b>",
            addMeters: true
        ),

        // 3A (chips2)
        new RegDef(
            sel: x => x.MDB_OZNACENI_SVAH2,
            nadpis: "VodSvah2",
            cssKey: "3A",  // spojit se SVAH1
            iconCss: "fas fa-fish",
            tooltipHtmlFactory: raw =>
                $"Ochranné vzdálenosti z hlediska ochrany vodních organismů a dalších necílových organismů, Bez redukce [tryska 50 %|75 %|90 %], <b>Vodní organismy – Neaplikujte na svažitých pozemcích ( ≥ 30), jejichž okraje jsou vzdáleny od povrchových vod &lt; {H(M(raw))} m.</b>",
            addMeters: true
        ),

        // 3B chip1
        new RegDef(
            sel: x => x.MDB_OZNACENI_OKRAJ1,
            nadpis: "Necílové",
            cssKey: "3B",
            iconCss: "fas fa-leaf",
            tooltipHtmlFactory: raw =>
                $"Ochranné vzdálenosti z hlediska ochrany vodních organismů a dalších necílových organismů, Bez redukce [tryska 50 %|75 %|90 %], <b>Necílové rostliny/Necíloví členovci – Ochranná vzdálenost od okraje ošetřovaného pozemku {H(M(raw))}.</b>",
            addMeters: true
        ),

        // 3C chip2
        new RegDef(
            sel: x => x.MDB_OZNACENI_OKRAJ2,
            nadpis: "Obyvatel",
            cssKey: "3C",
            iconCss: "fas fa-user-shield",
            tooltipHtmlFactory: raw =>
                $"Ochranné vzdálenosti z hlediska ochrany vodních organismů a dalších necílových organismů, Bez redukce [tryska 50 %|75 %|90 %], <b>Zranitelná skupina obyvatel – Ochranná vzdálenost mezi hranicí ošetřené plochy od hranice oblasti využívané zranitelnými skupinami obyvatel (nesmí být menší než {H(M(raw))} m.</b>",
            addMeters: true
        ),

        // 4
        new RegDef(
            sel: x => x.MDB_OZNACENI_VCELY,
            nadpis: "Včely",
            cssKey: "4",
            iconCss: "fas fa-bug",
            tooltipHtmlFactory: raw => $"<b>Riziko pro včely. {H(raw)}</b>"
        ),

        // 5
        new RegDef(
            sel: x => x.MDB_OZNACENI_POZEMEK,
            nadpis: "Pozemek",
            cssKey: "5",
            iconCss: "fas fa-seedling",
            tooltipHtmlFactory: raw =>
                $"Podzemní voda/půdní organismy – <b>SPe 1: Za účelem ochrany (podzemní vody/půdních organismů) neaplikujte tento přípravek vícekrát než {H(raw)} na stejném pozemku.</b>",
            showTimesX: true
        ),
    };

    private async Task ResetGridOrderClick()
    {
        // This click handler awaits ResetGridOrder so that any exception surfaces to the event
        // dispatcher.
        await ResetGridOrder();
    }

    /// <summary>
    /// The inner task is returned directly, without an async state machine.
    /// </summary>
    private Task ToggleTopPanelClick()
        => ToggleTopTanel();

}
