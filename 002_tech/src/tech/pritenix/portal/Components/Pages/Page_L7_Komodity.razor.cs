/*
 * Drives a Blazor page that lists products, filters them by free-text search and shows regulatory
 * "chips", unit choices and downloadable documents for each product. OnInitializedAsync copies the
 * products whose filter bit is set into the page state, builds a per-catalogue search index, and
 * then runs ApplyFilterAsync to fill the filtered list the grid shows. Each keystroke goes through
 * FilterGridSyncFusionAsync, which debounces and cancels earlier runs. The sequence counter
 * _searchSeq lets only the newest run publish its result. Page state (search text, lists,
 * selection, panel visibility) lives in an object held by GlobalData, and PropertyChanged events
 * from GlobalData trigger re-renders and column refreshes until Dispose unsubscribes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;          // KeyboardEventArgs
using Microsoft.JSInterop;
using PRITENIX;
using PRITENIX.DATA;
using PRITENIX.Utils;
using PRITENIX.Service;      // ToastService
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Grids;
using Syncfusion.Blazor.Inputs;
using Syncfusion.Blazor.Notifications;              // MessageSeverity, MessageVariant
using Syncfusion.Blazor.Popups;
using tech.pritenix.portal.Shared;
using ClipMode = Syncfusion.Blazor.Grids.ClipMode;
using MessageSeverity = Syncfusion.Blazor.Notifications.MessageSeverity;
using MessageVariant = Syncfusion.Blazor.Notifications.MessageVariant;
using Position = Syncfusion.Blazor.Popups.Position;
using RowDataBoundEventArgs = Syncfusion.Blazor.Grids.RowDataBoundEventArgs<PRITENIX.DATA.ProductItem>;
using RowDeselectEventArgs = Syncfusion.Blazor.Grids.RowDeselectEventArgs<PRITENIX.DATA.ProductItem>;
using RowSelectEventArgs = Syncfusion.Blazor.Grids.RowSelectEventArgs<PRITENIX.DATA.ProductItem>;
using System.Net.Http.Json;
using System.Runtime.InteropServices;

namespace tech.pritenix.portal.Components.Pages;
[Route("/komodity")]
public partial class Page_L7_Komodity : ProductFunctionsComponentWithUnitChange, IDisposable
{
    #region servisy

    [Inject] private PRITENIX.Paths.IPathsService _pathService { get; set; } = default!;

    [Inject] private ToastService _toastService { get; set; } = default!;

    [Inject] private IJSRuntime _JSRuntime { get; set; } = default!;

    [Inject] private GlobalData _globalData { get; set; } = default!;

    [Inject] private NavigationManager Navigation { get; set; } = default!;

    #endregion

    #region Parameters

    /// <summary>
    /// Index into each product's BitFilterUnlimited array; OnInitializedAsync keeps only products
    /// whose bit at this position is set.
    /// </summary>
    private short _FiltracniBit { get; set; } = 26;

    #endregion

    /// <summary>
    /// Shared page state taken from GlobalData; when it is null, initialisation stops early and the
    /// grid has no data.
    /// </summary>
    private IPage_Komodity_State? _PageState;

    //mobilni aplikace
    bool IsLoading { get; set; } = true;


    // cache pro PDF náhledy
    Dictionary<FileItem, string> PreviewUrls = new();

    /// <summary>
    /// Bound by the Razor markup, so it is null until the grid has rendered; several handlers check
    /// it before use.
    /// </summary>
    private SfGrid<ProductItem> GRID_List = default!;


    /// <summary>
    /// Cancellation source of the pending debounced search; FilterGridSyncFusionAsync replaces it
    /// on each keystroke and Dispose cancels it.
    /// </summary>
    private CancellationTokenSource? _searchCts;
    /// <summary>
    /// Quiet period after the last keystroke before filtering starts, so typing "abc" quickly runs
    /// one filter rather than three.
    /// </summary>
    private readonly TimeSpan _searchDebounce = TimeSpan.FromMilliseconds(350);
    /// <summary>
    /// Monotonic run counter; a filter run publishes results only if its own number still equals
    /// this value, so slower, older runs cannot overwrite newer results.
    /// </summary>
    private int _searchSeq;

    /// <summary>
    /// The "N" format gives 32 hex digits with no dashes, so each component instance has its own
    /// element id for the JavaScript focus call.
    /// </summary>
    private readonly string SearchBoxId = $"searchbox_{Guid.NewGuid():N}";
    private SfTextBox? searchBoxRef = default!;
    /// <summary>
    /// Makes sure the automatic focus into the search box happens only once, after loading has
    /// finished.
    /// </summary>
    private bool _searchFocusedOnce;

    /// <summary>
    /// Maps catalogue number to one lower-cased string holding all searchable text of that product.
    /// Keys are compared case-sensitively, and products without an entry never match a non-empty
    /// search.
    /// </summary>
    private Dictionary<string, string> _searchIndexByKatalog = new(StringComparer.Ordinal); // katalogovo číslo -> haystack

    // Barevné režimy „pilulek“ pro regulace
    [Parameter] public bool RegChipsColored { get; set; } = true;

    // jednotky – UI výběr, per‑produkt (klíč je katalogové číslo/odvozený klíč)
    private readonly Dictionary<string, string> _selectedUnitByKatalog = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Number of products filtered between two frame waits in the browser path; 1000 products give
    /// three chunks (0–399, 400–799, 800–999).
    /// </summary>
    private const int WasmChunkSize = 400; // velikost dávek, kterou vrátíš zpět do UI vlákna (WASM)

    // dialog pro volbu jednotky
    private bool UnitDialogVisible;
    /// <summary>
    /// Product whose unit dialog is open; set together with UnitDialogVisible by OpenUnitDialog.
    /// </summary>
    private ProductItem? UnitDialogItem;

    /// <summary>
    /// Order matters: show the spinner, yield, build the product list, build the search index,
    /// filter, hide the spinner, and only then subscribe to GlobalData changes.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        _PageState = _globalData._Page_Komodity_State;
        if (_PageState == null) return;

        // Each visit starts with an empty search and no selection, even though the state object
        // outlives the component.
        _PageState.SearchText = string.Empty;

        if (_PageState.SELECTED_ProductItem != null)
            _PageState.SELECTED_ProductItem = null;

        IsLoading = true;

        // NIC netížit během init – povol UI předtím
        IsLoading = true;
        // Renders once with IsLoading true so the spinner appears before the heavier list and
        // index building starts.
        await InvokeAsync(StateHasChanged);
        // Yielding gives the renderer a chance to paint the spinner before this method continues.
        await Task.Yield(); // nech UI vlákno vykreslit spinner

        // A null product collection on GlobalData yields an empty list instead of an exception.
        _PageState.LIST_ProductItems = new ObservableCollection<ProductItem>(
            _globalData.Products?.Where(product => product.BitFilterUnlimited[(int)_FiltracniBit])
            ?? Enumerable.Empty<ProductItem>());

        // The index must exist before ApplyFilterAsync, because a non-empty search looks up every
        // product in it.
        BuildSearchIndex(_PageState.LIST_ProductItems);

        await ApplyFilterAsync(); // ← nabuduje LIST_FilteredProductItems

        IsLoading = false;
        await InvokeAsync(StateHasChanged);

        // Subscribed last, so property changes during initialisation do not refresh a grid that is
        // not built yet; Dispose removes the handler.
        _globalData.PropertyChanged += OnGlobalDataChanged;
    }






    /// <summary>
    /// One shared generator for all instances; RandomDelay gives a string between "0.00s" and
    /// "2.50s" with two decimals.
    /// </summary>
    private static Random _rnd = new Random();
    private string RandomDelay() => $"{_rnd.NextDouble() * 2.5:F2}s";




    // ===== POMOCNÉ DEFINICE PRO REGULACE =====
    private sealed class RegDef
    {
        /// <summary>
        /// Selector that reads the raw regulation value from an OznaceniItem. RegDefs holds nine
        /// definitions in display order, and each tooltip factory HTML-encodes the raw value
        /// through H, and through M where the text speaks of meters.
        /// </summary>
        public Func<OznaceniItem, string?> Sel { get; }
        public string Nadpis { get; }
        /// <summary>
        /// Group key of the regulation; several definitions share a key ("1" for both
        /// water-protection zones, "3A" for both slope rules), matching the grouping of the Has*
        /// checks.
        /// </summary>
        public string CssKey { get; }
        public string IconCss { get; }
        public Func<string, string> TooltipHtmlFactory { get; }
        /// <summary>
        /// When true, RenderRegVal appends " m" to bare numbers via M.
        /// </summary>
        public bool AddMeters { get; }
        /// <summary>
        /// When true, RenderRegVal appends "×" to the value, so "2" shows as "2×".
        /// </summary>
        public bool ShowTimesX { get; }

        public RegDef(
            Func<OznaceniItem, string?> sel,
            string nadpis,
            string cssKey,
            string iconCss,
            Func<string, string> tooltipHtmlFactory,
            bool addMeters = false,
            bool showTimesX = false)
        {
            Sel = sel;
            Nadpis = nadpis;
            CssKey = cssKey;
            IconCss = iconCss;
            TooltipHtmlFactory = tooltipHtmlFactory;
            AddMeters = addMeters;
            ShowTimesX = showTimesX;
        }
    }

    // preset hostitele – jediný zdroj pravdy
    private static readonly RegDef[] RegDefs = new[]
    {
        new RegDef(
            it => it.MDB_OZNACENI_OP1, "PodzVoda", "1", "fas fa-shield-alt",
            raw => $"Ochranná pásma vod - <b>OP II.st. podzemní vody.</b><div><b>{H(raw)}</b></div>"
        ),
        new RegDef(
            it => it.MDB_OZNACENI_OP2, "PovrchVoda", "1", "fas fa-shield-alt",
            raw => $"Ochranná pásma vod - <b>OP II.st. povrchové vody.</b><div><b>{H(raw)}</b></div>"
        ),
        new RegDef(
            it => it.MDB_OZNACENI_POVRCH, "OrganPovrch", "2", "fas fa-water",
            raw => $"Ochranné vzdálenosti z hlediska ochrany vodních organismů a dalších necílových organismů, Bez redukce [tryska 50 %|75 %|90 %], Vodní organismy, <b>Ochranná vzdálenost od povrchové vody. {H(M(raw))}</b>.",
            addMeters: true
        ),
        new RegDef(
            it => it.MDB_OZNACENI_SVAH1, "VodSvah1", "3A", "fas fa-fish",
            raw => $"Ochranné vzdálenosti z hlediska ochrany vodních organismů a dalších necílových organismů, Bez redukce [tryska 50 %|75 %|90 %], <b>Vodní organismy – Pozemek ( ≥ 30) svažující se k povrchovým vodám. Přípravek lze aplikovat pouze při použití vegetačního pásu o šířce nejméně {H(M(raw))} m.</b>",
            addMeters: true
        ),
        new RegDef(
            it => it.MDB_OZNACENI_SVAH2, "VodSvah2", "3A", "fas fa-fish",
            raw => $"Ochranné vzdálenosti z hlediska ochrany vodních organismů a dalších necílových organismů, Bez redukce [tryska 50 %|75 %|90 %], <b>Vodní organismy – Neaplikujte na svažitých pozemcích ( ≥ 30), jejichž okraje jsou vzdáleny od povrchových vod &lt; {H(M(raw))} m.</b>",
            addMeters: true
        ),
        new RegDef(
            it => it.MDB_OZNACENI_OKRAJ1, "Necílové", "3B", "fas fa-leaf",
            raw => $"Ochranné vzdálenosti z hlediska ochrany vodních organismů a dalších necílových organismů, Bez redukce [tryska 50 %|75 %|90 %], <b>Necílové rostliny/Necíloví členovci – Ochranná vzdálenost od okraje ošetřovaného pozemku {H(M(raw))}.</b>",
            addMeters: true
        ),
        new RegDef(
            it => it.MDB_OZNACENI_OKRAJ2, "Obyvatel", "3C", "fas fa-user-shield",
            raw => $"Ochranné vzdálenosti z hlediska ochrany vodních organismů a dalších necílových organismů, Bez redukce [tryska 50 %|75 %|90 %], <b>Zranitelná skupina obyvatel – Ochranná vzdálenost mezi hranicí ošetřené plochy od hranice oblasti využívané zranitelnými skupinami obyvatel (nesmí být menší než {H(M(raw))} m.</b>",
            addMeters: true
        ),
        new RegDef(
            it => it.MDB_OZNACENI_VCELY, "Včely", "4", "fas fa-bug",
            raw => $"<b>Riziko pro včely. {H(raw)}</b>"
        ),
        new RegDef(
            it => it.MDB_OZNACENI_POZEMEK, "Pozemek", "5", "fas fa-seedling",
            raw => $"Podzemní voda/půdní organismy – <b>SPe 1: Za účelem ochrany (podzemní vody/půdních organismů) neaplikujte tento přípravek vícekrát než {H(raw)} na stejném pozemku.</b>",
            showTimesX: true
        ),
    };

    /// <summary>
    /// Drives the visibility of the promo-price column; OnGlobalDataChanged refreshes the grid
    /// columns when HasAkcniCeny changes so the column appears or disappears.
    /// </summary>
    private bool ShowAkceColumn => _globalData.HasAkcniCeny;

    // ===== Detekce regulací =====
    private static bool Has1(OznaceniItem? it) =>
        it != null && (!string.IsNullOrWhiteSpace(it.MDB_OZNACENI_OP1) || !string.IsNullOrWhiteSpace(it.MDB_OZNACENI_OP2));

    private static bool Has2(OznaceniItem? it) =>
        it != null && !string.IsNullOrWhiteSpace(it.MDB_OZNACENI_POVRCH);

    private static bool Has3A(OznaceniItem? it) =>
        it != null && (!string.IsNullOrWhiteSpace(it.MDB_OZNACENI_SVAH1) || !string.IsNullOrWhiteSpace(it.MDB_OZNACENI_SVAH2));

    private static bool Has3B(OznaceniItem? it) =>
        it != null && !string.IsNullOrWhiteSpace(it.MDB_OZNACENI_OKRAJ1);

    private static bool Has3C(OznaceniItem? it) =>
        it != null && !string.IsNullOrWhiteSpace(it.MDB_OZNACENI_OKRAJ2);

    /// <summary>
    /// Each Has* check treats a null item or a whitespace-only value as "no regulation"; Has3
    /// merges the 3A, 3B and 3C groups, and HasAnyRegulatory is true if any group is present.
    /// </summary>
    private static bool Has3(OznaceniItem? it) => Has3A(it) || Has3B(it) || Has3C(it);

    private static bool Has4(OznaceniItem? it) =>
        it != null && !string.IsNullOrWhiteSpace(it.MDB_OZNACENI_VCELY);

    private static bool Has5(OznaceniItem? it) =>
        it != null && !string.IsNullOrWhiteSpace(it.MDB_OZNACENI_POZEMEK);

    private static bool HasAnyRegulatory(OznaceniItem? it) =>
        Has1(it) || Has2(it) || Has3(it) || Has4(it) || Has5(it);

    /// <summary>
    /// Doplní jednotku „m“, pokud hodnota neobsahuje písmena a nekončí na „m“
    /// </summary>
    private static string M(string? s)
    {
        // Null, empty or whitespace input gives an empty string, so callers can concatenate the
        // result without checks.
        if (string.IsNullOrWhiteSpace(s)) return string.Empty;

        var t = s.Trim();
        bool hasLetter = t.Any(char.IsLetter);
        bool endsWithM = t.EndsWith("m", StringComparison.OrdinalIgnoreCase);

        // Examples: "5" becomes "5 m", "10m" stays "10m", "n/a" stays unchanged because it
        // contains letters.
        return (hasLetter || endsWithM) ? t : t + " m";
    }

    // ===== Texty „pilulek“ =====
    private static string ChipVal1(OznaceniItem? it)
    {
        // With both values set the result is "podzemní: X · povrchové: Y"; with neither it is an
        // empty string.
        var parts = new List<string>();
        if (!string.IsNullOrWhiteSpace(it?.MDB_OZNACENI_OP1)) parts.Add("podzemní: " + it.MDB_OZNACENI_OP1);
        if (!string.IsNullOrWhiteSpace(it?.MDB_OZNACENI_OP2)) parts.Add("povrchové: " + it.MDB_OZNACENI_OP2);
        return string.Join(" · ", parts);
    }

    private static string ChipVal2(OznaceniItem? it)
    {
        if (string.IsNullOrWhiteSpace(it?.MDB_OZNACENI_POVRCH)) return string.Empty;
        // The leading ": " is meant to follow a chip label; an empty value returns an empty string
        // without the colon.
        return ": " + M(it.MDB_OZNACENI_POVRCH);
    }

    private static string ChipVal3A(OznaceniItem? it)
    {
        // Only SVAH1 gets the ": " prefix, so SVAH1 "5" and SVAH2 "10" give ": 5 m · 10 m", while
        // SVAH2 alone gives "10 m".
        var parts = new List<string>();
        if (!string.IsNullOrWhiteSpace(it?.MDB_OZNACENI_SVAH1)) parts.Add(": " + M(it.MDB_OZNACENI_SVAH1));
        if (!string.IsNullOrWhiteSpace(it?.MDB_OZNACENI_SVAH2)) parts.Add(M(it.MDB_OZNACENI_SVAH2));
        return string.Join(" · ", parts);
    }

    private static string ChipVal3B(OznaceniItem? it)
    {
        if (string.IsNullOrWhiteSpace(it?.MDB_OZNACENI_OKRAJ1)) return string.Empty;
        return "necíloví: " + M(it.MDB_OZNACENI_OKRAJ1);
    }

    private static string ChipVal3C(OznaceniItem? it)
    {
        if (string.IsNullOrWhiteSpace(it?.MDB_OZNACENI_OKRAJ2)) return string.Empty;
        return "zranitelní: " + M(it.MDB_OZNACENI_OKRAJ2);
    }

    private static string ChipVal4(OznaceniItem? it)
    {
        if (string.IsNullOrWhiteSpace(it?.MDB_OZNACENI_VCELY)) return string.Empty;
        return "včely: " + it.MDB_OZNACENI_VCELY;
    }

    private static string ChipVal5(OznaceniItem? it)
    {
        if (string.IsNullOrWhiteSpace(it?.MDB_OZNACENI_POZEMEK)) return string.Empty;
        // A value of "2" gives "max 2×".
        return "max " + it.MDB_OZNACENI_POZEMEK + "×";
    }

    /// <summary>
    /// HTML encode pro tooltipy
    /// </summary>
    private static string H(string? s) => WebUtility.HtmlEncode(s ?? string.Empty);

    /// <summary>
    /// Hodnota regulace podle definice (metry / počet opakování)
    /// </summary>
    private static string RenderRegVal(RegDef def, string? raw)
    {
        // Whitespace-only raw values give an empty string; AddMeters is checked before ShowTimesX,
        // so a definition with both flags gets meters only.
        if (string.IsNullOrWhiteSpace(raw)) return string.Empty;

        var t = raw.Trim();
        if (def.AddMeters) return M(t);
        if (def.ShowTimesX) return t + "×";
        return t;
    }



    /// <summary>
    /// Obdoba CssClassHelper.GetCssClassForRow, ale bez ohledu na Highlight.
    /// Vrací CSS třídu podle toho, který řádek je aktuálně vybraný.
    /// </summary>
    private string GetCssClassForRowSelected(ProductItem item, ProductItem SelectedItem)
    {
        // Matches the selected row by catalogue number, not by reference, so a selected item from
        // an older list copy still highlights the row with the same Katalog.
        if (SelectedItem == null)
        {
            return GetCssClassForRow(item);
        }

        if (item == null)
            return "";


        if (SelectedItem.Katalog == item.Katalog)
            return "highlighted-style"; // či cokoli jiného pro zvýraznění
        else
            return GetCssClassForRow(item);

    }

    private string GetCssClassForRow(ProductItem item)
    {
        if (item == null)
            return "";

        // The CSS class comes only from the item's Poradi value through PoradiToCssClass.
        return PoradiToCssClass(item.Poradi);
    }

    public void RowDataBound(RowDataBoundEventArgs args)
    {
        // Runs for each row as the grid binds it, so row colouring follows Poradi and ignores the
        // selection.
        args.Row.AddClass([GetCssClassForRow(args.Data)]);
    }

    /// <summary>
    /// Po natažení dat gridu sbalíme všechny detailní řádky
    /// </summary>
    /// <returns></returns>
    private async Task OnDataBound()
    {
        // Runs after every data bind, so a new filter result always starts with all detail rows
        // closed.
        await GRID_List.CollapseAllDetailRowAsync();
    }

    private async void OnGlobalDataChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Hub connection changes only need a re-render; InvokeAsync is needed because the event
        // can be raised off the renderer's synchronisation context.
        if (e.PropertyName == nameof(GlobalData.IsConnectedToHub))
        {
            // Spusť UI refresh na hlavním vlákně
            await InvokeAsync(StateHasChanged);
            return;
        }
        else if ((e.PropertyName == nameof(GlobalData.HasAkcniCeny)) || (e.PropertyName == "SELECTED_Jednotka"))
        {
            // Column visibility depends on HasAkcniCeny and unit headers on the selected unit, so
            // only these two properties force a column refresh; all other property names are
            // ignored.
            if (GRID_List != null)
                await GRID_List.RefreshColumnsAsync();

            await InvokeAsync(StateHasChanged);
        }
    }


    /// <summary>
    /// Metoda umožňující otevřít nabídku pro produkt
    /// </summary>
    /// <param name="product"></param>
    /// <returns></returns>
    public Task OpenNabidka(ProductItem product)
    {
        // Only sets the flag on the product; the UI picks it up on the next render.
        product.OBJEDNAVKAPOPTAVKA_povolit_nabidku = true;
        return Task.CompletedTask;
    }
    /// <summary>
    /// Resetování třídění gridu - nastavení výchozího stavu
    /// </summary>
    /// <returns></returns>
    public async Task ResetGridOrder()
    {
        // Before loading finishes the grid does not exist, and the click does nothing.
        if (GRID_List == null) return;

        // Sorting is cleared first so the new sort replaces all existing columns instead of adding
        // to them; the result orders by Poradi and then by Pripravek within equal Poradi.
        await GRID_List.ClearSortingAsync();

        var cols = new List<SortColumn>
        {
            new SortColumn { Field = "Poradi", Direction = SortDirection.Ascending },
            new SortColumn { Field = "Pripravek", Direction = SortDirection.Ascending }
        };

        await GRID_List.SortColumnsAsync(cols);
        // Returns keyboard focus to the search box after the toolbar click.
        await FocusSearchAsync();
    }

    /// <summary>
    /// Schovat/zobrazit horní panel
    /// </summary>
    /// <returns></returns>
    public Task ToggleTopTanel()
    {
        if (_PageState != null)
            _PageState.IsTopPanelVisible = !_PageState.IsTopPanelVisible;

        return Task.CompletedTask;
    }


    /// <summary>
    /// Schovat/zobrazit footer panel
    /// </summary>
    /// <returns></returns>
    public Task ToggleFooterPanel()
    {
        if (_PageState != null)
            _PageState.IsFooterPanelVisible = !_PageState.IsFooterPanelVisible;

        return Task.CompletedTask;
    }

    /// <summary>
    /// Přidání poptávky z počtu, který se nabízí (původně při kliku na tlačítko)
    /// </summary>
    /// <param name="product"></param>
    /// <param name="amount"></param>
    /// <returns></returns>
    public async Task POPTAVKA_Add_Nabidka_Async(ProductItem product, int amount)
    {
        // Přidej k poptávce
        await POPTAVKA_ChangeLine_Nabidnout(product, amount);
        // Reaplikuj filtr => dojde k vyloučení produktu, který už není poptáván
        await ApplyFilterAsync();
    }

    /// <summary>
    /// Nastavení poptávky z počtu, který se nabízí
    /// </summary>
    /// <param name="product"></param>
    /// <param name="amount"></param>
    /// <returns></returns>
    public async Task POPTAVKA_Set_Nabidka_Async(ProductItem product, int amount)
    {
        // Nastav do poptávky
        await POPTAVKA_SetLine_Nabidnout(product, amount);
        // Reaplikuj filtr => dojde k vyloučení produktu, který už není poptáván
        await ApplyFilterAsync();
    }

    /// <summary>
    /// Událost na odznačení produktu
    /// </summary>
    /// <param name="args"></param>
    /// <returns></returns>
    public async Task List_OnRowDeselected(RowDeselectEventArgs args)
    {
        var item = args?.Data; // může být null
        // The selection is cleared regardless of which row was deselected.
        _PageState.SELECTED_ProductItem = null;
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Událost na výběr produktu
    /// </summary>
    /// <param name="args"></param>
    /// <returns></returns>
    public async Task List_OnRowSelected(RowSelectEventArgs args)
    {
        // Events without data are ignored, so the selection stays as it was.
        if (args?.Data == null)
            return;

        _PageState.SELECTED_ProductItem = args.Data;

        // po refreshi vynutit focus do numericBoxu
        await InvokeAsync(StateHasChanged);
        // Short pause so the re-rendered row contains its numeric input before JavaScript tries to
        // focus it.
        await Task.Delay(50);

        // The id must match the numericInput_{Katalog} pattern used in the markup; the JavaScript
        // function focusElementById must be present on the page.
        await _JSRuntime.InvokeVoidAsync("focusElementById", $"numericInput_{args.Data.Katalog}");
    }



    public void Dispose()
    {
        // Unsubscribing keeps GlobalData from calling the handler of a disposed component.
        _globalData.PropertyChanged -= OnGlobalDataChanged;

        // Cancels a debounced search that is still waiting or running so it does not publish into
        // a page that is gone.
        _searchCts?.Cancel();
        _searchCts?.Dispose();
    }




    /// <summary>
    /// Each direct call gets a new sequence number, which also invalidates any debounced search
    /// still in flight; used after init and after quantity changes.
    /// </summary>
    private Task ApplyFilterAsync() => ApplyFilterAsync(CancellationToken.None, Interlocked.Increment(ref _searchSeq));

    /// <summary>
    /// Filtering keeps a product only if every search word appears as a substring of its index text
    /// (AND logic). Example: "abc 5l" gives words "abc" and "5l", and both must occur. Results are
    /// published only if the run was not cancelled and runSeq is still the newest sequence number.
    /// </summary>
    private async Task ApplyFilterAsync(CancellationToken ct, int runSeq)
    {
        if (_PageState is null || _PageState.LIST_ProductItems is null) return;

        // A new filter result may no longer contain the selected product, so the selection is
        // dropped first.
        if (_PageState.SELECTED_ProductItem != null)
            _PageState.SELECTED_ProductItem = null;

        // The search text is normalised through RemoveDiacritics and lower-casing, the same steps
        // BuildSearchIndex applies to the index text, so both sides compare in the same form.
        var normalized = PRITENIX.U.RemoveDiacritics(_PageState?.SearchText) ?? "";
        var lower = normalized.ToLowerInvariant();
        // Words come from splitting on single spaces with empty entries removed, so "  a   b "
        // gives "a" and "b"; search words contain no spaces and therefore cannot match across two
        // joined index fields.
        var searchWords = lower.Split(' ', StringSplitOptions.RemoveEmptyEntries)
                               .Select(w => w.ToLowerInvariant())
                               .ToArray();

        var source = _PageState.LIST_ProductItems;

        // An empty or all-space search shows the full list without touching the index.
        if (searchWords.Length == 0)
        {
            // This staleness check is repeated before every publish so that an older run never
            // replaces the result of a newer one.
            if (ct.IsCancellationRequested || (runSeq != -1 && runSeq != _searchSeq)) return;
            _PageState.LIST_FilteredProductItems = new(source);
            await InvokeAsync(StateHasChanged);
            return;
        }

        List<ProductItem> filtered;

        // IsWasm is true when OperatingSystem.IsBrowser reports browser WebAssembly; elsewhere the
        // filter runs on the thread pool via Task.Run.
        if (!IsWasm)
        {
            // Desktop/SSR: běží v ThreadPool
            try
            {
                filtered = await Task.Run(() =>
                {
                    // Cancelling before the thread-pool work starts throws
                    // OperationCanceledException, which the catch below turns into a silent
                    // return.
                    ct.ThrowIfCancellationRequested();
                    return source.Where(p =>
                    {
                        // Cancellation during the scan does not throw here; remaining items are
                        // skipped, and the check after the loop discards the partial list.
                        if (ct.IsCancellationRequested) return false;

                        // Products whose Katalog is missing from the index are excluded, even if
                        // their text would match.
                        if (!_searchIndexByKatalog.TryGetValue(p.Katalog, out var idx))
                            return false;

                        for (int i = 0; i < searchWords.Length; i++)
                            if (!idx.Contains(searchWords[i]))
                                return false;

                        return true;
                    }).ToList();
                }, ct);
            }
            catch (OperationCanceledException) { return; }
        }
        else
        {
            // WASM: nelze použít Task.Run → děláme to ve frame‑dávkách v UI vlákně
            var all = source.ToList();
            // Initial capacity is capped at 256 so large lists do not reserve memory for every
            // product up front.
            filtered = new List<ProductItem>(Math.Min(all.Count, 256));

            for (int start = 0; start < all.Count; start += WasmChunkSize)
            {
                // Checked once per chunk, so a newer keystroke stops this run within one chunk of
                // 400 items.
                if (ct.IsCancellationRequested || (runSeq != -1 && runSeq != _searchSeq)) return;

                int end = Math.Min(start + WasmChunkSize, all.Count);
                for (int i = start; i < end; i++)
                {
                    var p = all[i];
                    // Same AND rule as the thread-pool path, with an early break on the first
                    // missing word.
                    if (_searchIndexByKatalog.TryGetValue(p.Katalog, out var idx))
                    {
                        bool ok = true;
                        for (int w = 0; w < searchWords.Length; w++)
                            if (!idx.Contains(searchWords[w])) { ok = false; break; }

                        if (ok) filtered.Add(p);
                    }


                }


                // nech renderer DOKRESLOVAT a uvolni UI nit
                await WaitNextFrameAsync(); // = requestAnimationFrame dvakrát
            }
        }

        // Covers both paths: the thread-pool path may end with a partial list after cancellation,
        // and the browser path may have been superseded during a frame wait.
        if (ct.IsCancellationRequested || (runSeq != -1 && runSeq != _searchSeq)) return;
        // A new collection is assigned instead of changing the old one, so the grid sees a new
        // data source.
        _PageState.LIST_FilteredProductItems = new(filtered);
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Sestaví vyhledávací index (katalogové číslo -> text bez diakritiky, malými písmeny)
    /// </summary>
    /// <param name="items"></param>
    private void BuildSearchIndex(IEnumerable<ProductItem>? items)
    {
        // Catalogue numbers must be unique and non-null, because ToDictionary throws on duplicate
        // or null keys; null products are skipped.
        _searchIndexByKatalog = (items ?? Enumerable.Empty<ProductItem>())
            .Where(p => p != null)
            .ToDictionary(
                p => p.Katalog,
                p =>
                {
                    // Missing fields turn into empty strings, so the index text can contain extra
                    // spaces but never the text "null".
                    var main = string.Join(' ',
                        p?.Pripravek ?? "",
                        p?.VyrobceItem?.Name ?? "",
                        p?.Katalog ?? "",
                        p?.FormaItem?.Name ?? "",
                        p?.Baleni ?? "",
                        p?.Dostupnost ?? "",
                        p?.BiologickaFunkcePlnyText ?? "",
                        p?.UcinnaLatkaPlnyText ?? "",
                        p?.DrzitelPovoleniItem?.Name ?? "");

                    // Registration texts of every OznaceniItem and the use texts of each of its
                    // PouzitiItems are added, so a search can match crops, pests or dosage notes,
                    // not only product names.
                    var oznaceni = p?.OznaceniItems != null
                        ? string.Join(' ', p.OznaceniItems.Select(oz => string.Join(' ',
                            oz.MDB_OZNACENI_NAZPRIPRU ?? "",
                            oz.MDB_OZNACENI_PLODINA ?? "",
                            oz.MDB_OZNACENI_OP1 ?? "",
                            oz.MDB_OZNACENI_OP2 ?? "",
                            oz.MDB_OZNACENI_POVRCH ?? "",
                            oz.MDB_OZNACENI_SVAH1 ?? "",
                            oz.MDB_OZNACENI_SVAH2 ?? "",
                            oz.MDB_OZNACENI_OKRAJ1 ?? "",
                            oz.MDB_OZNACENI_OKRAJ2 ?? "",
                            oz.MDB_OZNACENI_VCELY ?? "",
                            oz.MDB_OZNACENI_POZEMEK ?? "",
                            oz.PouzitiItems != null
                                ? string.Join(' ', oz.PouzitiItems.Select(pi => string.Join(' ',
                                    pi.MDB_Pouziti_NazPriprU ?? "",
                                    pi.MDB_Pouziti_Plodina ?? "",
                                    pi.MDB_Pouziti_SkodCin ?? "",
                                    pi.MDB_Pouziti_Davkovani ?? "",
                                    pi.MDB_Pouziti_OchrLh ?? "",
                                    pi.MDB_Pouziti_Poznamka ?? "")))
                                : "")))
                        : "";

                    // The whole text is normalised once per product here, so the filter only has
                    // to do plain substring checks.
                    return PRITENIX.U.RemoveDiacritics(string.Join(' ', main, oznaceni)).ToLowerInvariant();
                });
    }


    /// <summary>
    /// Filtrace dat v gridu při zadání textu do pole pro hledání
    /// </summary>
    /// <param name="args"></param>
    /// <returns></returns>
    private async Task FilterGridSyncFusionAsync(InputEventArgs args)
    {
        // The search text is stored right away, so an unrelated ApplyFilterAsync call uses the
        // latest text even before the debounce ends.
        _PageState.SearchText = args.Value?.ToString() ?? string.Empty;

        // zrušíme předchozí čekání i běh
        _searchCts?.Cancel();
        // Cancelling the previous source stops its delay or the filter it is running; that call
        // then ends in its own catch or the staleness check.
        _searchCts?.Dispose();

        var cts = new CancellationTokenSource();
        _searchCts = cts;
        // Taking a sequence number marks every earlier run as outdated, even one that no longer
        // listens to its token.
        int mySeq = Interlocked.Increment(ref _searchSeq);

        try
        {
            // Example: typing "r" and then "ro" 100 ms later cancels the first delay, and only
            // "ro" is filtered, 350 ms after the last keystroke.
            await Task.Delay(_searchDebounce, cts.Token);
            await ApplyFilterAsync(cts.Token, mySeq);
        }
        catch (TaskCanceledException)
        {
            // někdo mezitím napsal další písmeno
        }
        finally
        {
            // Clears the field only when it still holds this call's source, so a newer keystroke's
            // source is not lost.
            if (ReferenceEquals(_searchCts, cts)) _searchCts = null;
            cts.Dispose();
        }
    }


    /// <summary>
    /// Otevření dokumentu ve formátu JPG nebo PDF
    /// </summary>
    /// <param name="item"></param>
    /// <returns></returns>
    public async Task DownloadAndOpenFileItem(PRITENIX.DATA.FileItem? item)
    {
        // A null item does nothing and shows no message.
        if (item is null) return;

        // Klíč musí odpovídat webové logice
        var FileItem = item;

        var baseDir = _pathService.getFILESDirectory();
        // Name of the locally cached file, built from type, original name, sequence and MD5; the
        // same name is used for the download request, so a change here also changes the requested
        // remote file.
        var fileName = $"{FileItem.FileType}_{FileItem.OriginalName}_{FileItem.Sequence}_{FileItem.MD5Content}";   // ← STEJNĚ JAKO NA FRONTIT
        var sFilePAthAndNAme = Path.Combine(baseDir, fileName);

        // The file is downloaded only when not already cached; a cached copy is reused on later
        // openings.
        if (!File.Exists(sFilePAthAndNAme))
        {
            var res = await _globalData.DownloadFileFromWeb_WITHMD5_2_Async(
                $"{fileName}", sFilePAthAndNAme, FileItem.MD5Content);

            // The download result is checked only for ERROR; after a failure the existence check
            // below decides what happens next.
            if (res.Result == PRITENIX.ReturnValues.ResultEnum__OK_Error.ERROR)
                _toastService.ShowToast("Chyba", "Nepovedlo se získat soubor, zkuste to později!");
        }

        // do Temp rozbalíme
        var tempDir = _pathService.getTempDirectory();
        // The temp name follows the file type: "ETIKE" gets a PDF extension, any other type a JPG
        // extension.
        var tempFile = Path.Combine(tempDir, item.FileType == "ETIKE" ? "dokument.pdf" : "dokument.jpg");

        // The key bytes come from the item's SHA256 hex string and are passed to
        // DecryptBytes_AES256 together with the cached bytes.
        byte[] key = PRITENIX.Utils.U.HexStringToBytes(FileItem.SHA256);
        if (File.Exists(sFilePAthAndNAme))
        {
            // The cached bytes go through DecryptBytes_AES256 and then UnzipArchive before they
            // are written out.
            var raw = PRITENIX.Utils.U.DecryptBytes_AES256(await File.ReadAllBytesAsync(sFilePAthAndNAme), key);
            var zipped = PRITENIX.Utils.U.UnzipArchive(raw);
            // WriteTempFileAsync returns the path actually written, which replaces the planned
            // temp path.
            tempFile = await PRITENIX.Utils.U.WriteTempFileAsync(tempFile, zipped);

            // otevřeme jej ve výchozí aplikaci
            var psi = new ProcessStartInfo { FileName = tempFile, UseShellExecute = true };
            // UseShellExecute set to true lets the operating system open the document with the
            // application associated with its extension instead of running it as a program.
            Process.Start(psi);
        }
        else
            _toastService.ShowToast("INFO", "Sopubor zatím není k dispozici, zkuste to později");

        await Task.CompletedTask;
    }

    /// <summary>
    /// Works like DownloadAndOpenFileItem but uses only the first entry of the product's pdf list,
    /// always writes to a PDF temp name, and returns early when the list is null or empty.
    /// </summary>
    public async Task DownloadPdf(ProductItem item)
    {
        if (item == null) return;

        if (item.pdf == null || item.pdf.Count == 0)
            return;

        // Klíč musí odpovídat webové logice
        var FileItem = item.pdf[0];

        var baseDir = _pathService.getFILESDirectory();
        var fileName = $"{FileItem.FileType}_{FileItem.OriginalName}_{FileItem.Sequence}_{FileItem.MD5Content}";   // ← STEJNĚ JAKO NA FRONTIT
        var sFilePAthAndNAme = Path.Combine(baseDir, fileName);

        if (!File.Exists(sFilePAthAndNAme))
        {
            var res = await _globalData.DownloadFileFromWeb_WITHMD5_2_Async(
                $"{fileName}", sFilePAthAndNAme, FileItem.MD5Content);

            if (res.Result == PRITENIX.ReturnValues.ResultEnum__OK_Error.ERROR)
                _toastService.ShowToast("Chyba", "Nepovedlo se získat soubor, zkuste to později!");
        }

        // do Temp rozbalíme
        var tempDir = _pathService.getTempDirectory();
        var tempFile = Path.Combine(tempDir, "dokument.pdf");

        byte[] key = PRITENIX.Utils.U.HexStringToBytes(FileItem.SHA256);
        if (File.Exists(sFilePAthAndNAme))
        {
            var raw = PRITENIX.Utils.U.DecryptBytes_AES256(await File.ReadAllBytesAsync(sFilePAthAndNAme), key);
            var zipped = PRITENIX.Utils.U.UnzipArchive(raw);
            tempFile = await PRITENIX.Utils.U.WriteTempFileAsync(tempFile, zipped);

            // otevřeme jej ve výchozí aplikaci
            var psi = new ProcessStartInfo { FileName = tempFile, UseShellExecute = true };
            Process.Start(psi);
        }
        else
            _toastService.ShowToast("INFO", "Sopubor zatím není k dispozici, zkuste to později");



        await Task.CompletedTask;
    }


    /// <summary>
    /// Získá data pro náhled PDF
    /// </summary>
    /// <param name="fileItem"></param>
    /// <returns></returns>
    private async Task<string> GetPreviewDataUrl(FileItem? fileItem)
    {
        // Returns an empty string on a null item or a failed download, which LoadPreviewAsync
        // treats as "do not cache".
        if (fileItem == null)
            return string.Empty;

        var baseDir = _pathService.getFILESDirectory();
        var fileName = $"{fileItem.FileType}_{fileItem.OriginalName}_{fileItem.Sequence}_{fileItem.MD5Content}";   // ← STEJNĚ JAKO NA FRONTIT
        var sFilePAthAndName = Path.Combine(baseDir, fileName);

        // stažení dat, pokud neexistuje
        if (!File.Exists(sFilePAthAndName))
        {
            var res = await _globalData.DownloadFileFromWeb_WITHMD5_2_Async(
                $"{fileName}", sFilePAthAndName, fileItem.MD5Content);

            if (res.Result == PRITENIX.ReturnValues.ResultEnum__OK_Error.ERROR)
            {
                _toastService.ShowToast("Chyba", "Nepovedlo se získat soubor, zkuste to později!");
                // Unlike the open methods, a failed download ends here, so no read of a missing
                // file is attempted.
                return string.Empty;
            }
        }

        // načtení dat do paměti 
        byte[] encryptedData = await File.ReadAllBytesAsync(sFilePAthAndName);
        byte[] key = PRITENIX.Utils.U.HexStringToBytes(fileItem.SHA256);
        // The whole document is held in memory and encoded as base64, which makes the string about
        // four thirds the size of the content.
        var base64 = Convert.ToBase64String(PRITENIX.Utils.U.UnzipArchive(PRITENIX.Utils.U.DecryptBytes_AES256(encryptedData, key)));

        // mime-type stejně jako na frontitu
        var mime = fileItem.FileType == "ETIKE"
                 ? "application/pdf"
                 : "image/jpeg";

        // Gives strings such as "data:application/pdf;base64,…" that the markup can use directly
        // as a source URL.
        return $"data:{mime};base64,{base64}";
    }
    /// <summary>
    /// Each FileItem is fetched at most once per component lifetime, because successful results
    /// stay in PreviewUrls and nothing removes them; failed fetches are not stored and are tried
    /// again on the next call.
    /// </summary>
    private async Task LoadPreviewAsync(FileItem? fileItem)
    {
        if (fileItem == null || PreviewUrls.ContainsKey(fileItem))
            return;

        var dataUrl = await GetPreviewDataUrl(fileItem);

        if (!string.IsNullOrEmpty(dataUrl))
        {
            PreviewUrls[fileItem] = dataUrl;
            // volitelně refreshni UI
            await InvokeAsync(StateHasChanged);
        }

    }


    /// <summary>
    /// UPDATED: „definition-driven“ verze
    /// </summary>
    private System.Collections.Generic.IDictionary<string, (bool HasDifference, string? SingleValue)> ComputeFieldInfos(
        IEnumerable<PouzitiItem>? items,
        params (string Key, Func<PouzitiItem, string?> Sel)[] fields)
    {
        // výchozí stav (bez listu nebo bez vyplněných položek)
        var res = fields.ToDictionary(f => f.Key, f => (HasDifference: false, SingleValue: (string?)null));

        // Duplicate keys in fields make ToDictionary throw; with no items every key stays (false,
        // null).
        if (items is null) return res;

        // Result per key: no non-empty value gives (false, null), one value repeated gives (false,
        // value), two different values give (true, null). Example: values "A", " A ", "" and "B"
        // are trimmed and empty ones skipped, so "A" equals "A" and then "B" marks the key as
        // differing.
        foreach (var it in items)
        {
            foreach (var (key, sel) in fields)
            {
                var (diff, single) = res[key];
                // Once a key differs it stays differing; later items cannot reset it.
                if (diff) continue; // už víme, že se liší – není potřeba dál řešit konkrétní pole

                // Values are trimmed before comparing, so "A" and "A " count as equal.
                var val = sel(it)?.Trim();
                if (string.IsNullOrEmpty(val)) continue;


                if (single is null)
                {
                    // první nalezená neprázdná hodnota pro toto pole
                    res[key] = (false, val);
                }
                else if (single != val)
                {
                    // najli jsme odlišnou hodnotu => značíme, že je rozdíl mezi položkami
                    res[key] = (true, null!);
                }
                // jinak single == val -> nic nemusíme dělat
            }

            // early-exit: pokud jsme už všude na diff, končíme
            if (res.Values.All(v => v.HasDifference))
                break;
        }

        // The loop ends early once every key differs, as later items cannot change the result.
        return res;
    }


    /// <summary>
    /// The first render happens while IsLoading is still true, so firstRender is not used; the
    /// focus waits for the first render after loading and is done only once.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!IsLoading && !_searchFocusedOnce)
        {
            _searchFocusedOnce = true;
            await _JSRuntime.InvokeVoidAsync("focusElementById", SearchBoxId);
        }
    }


    // Veřejná metoda pro ruční přefokus
    public async Task FocusSearchAsync() =>
        await _JSRuntime.InvokeVoidAsync("focusElementById", SearchBoxId).AsTask();

    // ====== WASM detekce ======
    private static bool IsWasm => OperatingSystem.IsBrowser();

    /// <summary>
    /// Needs a JavaScript function named waitNextFrame on the page; the filter awaits it between
    /// chunks so the browser can render and handle input.
    /// </summary>
    private ValueTask WaitNextFrameAsync()
        => _JSRuntime.InvokeVoidAsync("waitNextFrame"); // rAF → rAF

    /// <summary>
    /// Calls the JavaScript function waitIdle with the timeout in milliseconds, 16 by default.
    /// </summary>
    private ValueTask WaitIdleAsync(int timeout = 16)
        => _JSRuntime.InvokeVoidAsync("waitIdle", timeout); // requestIdleCallback s fallbackem


    /// <summary>
    /// Text „Balení N m.j.“
    /// </summary>
    private static string FormatPack(object? count, string? unit)
    {
        // Values that QtyHelpers.TryGetDecimal cannot read give an empty string rather than
        // "Balení".
        if (!QtyHelpers.TryGetDecimal(count, out var n)) return string.Empty;

        // G29 drops trailing zeros, so 10.50 shows as "10.5" in the current culture's number
        // format.
        var num = n.ToString("G29", CultureInfo.CurrentCulture);
        const string nbsp = "\u00A0";
        // A non-breaking space keeps number and unit on one line, so 10 and "l" become "Balení 10
        // l" without a line break between them.
        var suffix = string.IsNullOrWhiteSpace(unit) ? "" : nbsp + unit;

        return "Balení " + num + suffix;
    }


    /// <summary>
    /// Rozdělení textu alternativních jednotek
    /// </summary>
    private static IEnumerable<string> SplitAltUnits(string? s)
    {
        // Null or whitespace input yields an empty sequence.
        if (string.IsNullOrWhiteSpace(s)) yield break;

        // Spaces are not separators: "kg; l|ks" gives "kg", "l" and "ks", while a part made only
        // of spaces yields an empty string after trimming.
        foreach (var part in s.Split(new[] { ',', ';', '|', '/', '\n', '\r', '\t' }, StringSplitOptions.RemoveEmptyEntries))
            yield return part.Trim();
    }

    //pro parsovani dat jednotek
    private string UnitText(ProductItem p, string code)
    {
        // Only the "bal" code gets a computed label; any other code is returned as given.
        if (string.Equals(code, "bal", StringComparison.OrdinalIgnoreCase))
        {
            // vypočti, kolik základních jednotek jde v jednom "bal"
            var ptb = p?.PackToBase ?? p?.ZAKLADNICH_JEDNOTEK_v_JEDNOM_BALENI ?? 1;
            var baseUnit = p?.ZAKLADNI_Jednotka ?? "ks";
            // PackToBase comes first, then ZAKLADNICH_JEDNOTEK_v_JEDNOM_BALENI, then 1; with 12
            // and base unit "l" the text is "bal (12 l)", and a factor of 1 gives plain "bal".
            return (ptb == 1) ? "bal" : $"bal ({ptb:G29}\u00A0{baseUnit})";
        }
        return code;
    }


    /// <summary>
    /// One entry of the unit picker: Code is what gets stored, Text is what the user sees.
    /// </summary>
    private sealed class UnitOption
    {
        public string Code { get; init; } = "";
        public string Text { get; init; } = "";
    }


    /// <summary>
    /// Nabídka všech možných jednotek
    /// </summary>
    private IEnumerable<UnitOption> GetUnitOptions(ProductItem p)
    {
        // Sjednocení + ochrana proti duplicitám (case-insensitive)
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        // Order of options: base unit, then default unit, then alternative units, each added only
        // the first time its code is seen, ignoring case.
        var list = new List<UnitOption>();

        // 1) Základní jednotka
        var baseU = p?.ZAKLADNI_Jednotka?.Trim();
        // The base unit's label goes through UnitText, so a base unit of "bal" shows its pack
        // size.
        if (!string.IsNullOrEmpty(baseU) && seen.Add(baseU))
            list.Add(new UnitOption { Code = baseU, Text = UnitText(p, baseU) });

        // 2) Výchozí jednotka
        var defU = p?.VYCHOZI_Jednotka?.Trim();
        // If the default unit equals the base unit, ignoring case, it is skipped and the
        // "(výchozí)" label does not appear.
        if (!string.IsNullOrEmpty(defU) && seen.Add(defU))
            list.Add(new UnitOption { Code = defU, Text = $"{defU} (výchozí)" });

        // 3) Alternativní jednotky
        foreach (var alt in p?.AlternativniJednotky ?? Enumerable.Empty<string>())
        {
            var code = (alt ?? "").Trim();
            if (code.Length == 0) continue;
            // Alternatives that are null, blank or already listed are dropped, so "KG" after "kg"
            // adds nothing.
            if (seen.Add(code))
                list.Add(new UnitOption { Code = code, Text = $"{code}" });
        }

        return list;
    }


    /// <summary>
    /// Vybraná jednotka "přímo" v rámci produktu (jeden produkt - jedna, vybranná, jednotka)
    /// </summary>
    private string GetSelectedUnit(ProductItem p)
    {
        // The value comes from the product itself, not from _selectedUnitByKatalog.
        return p.SELECTED_Jednotka;
    }



    /// <summary>
    /// Blank unit codes are ignored, so an empty selection never replaces a stored unit.
    /// </summary>
    private async Task OnUnitChanged(ProductItem p, string newCode)
    {
        if (p is null || string.IsNullOrWhiteSpace(newCode)) return;

        // Products without a catalogue number are keyed by "mdb:" plus EXTID_MDB, so they still
        // get their own entry.
        var key = string.IsNullOrWhiteSpace(p.Katalog)
            ? $"mdb:{p.EXTID_MDB}"
            : p.Katalog;

        // The code is stored trimmed under a case-insensitive key.
        _selectedUnitByKatalog[key] = newCode.Trim();

        if (GRID_List != null)
        {
            try
            {
                await InvokeAsync(StateHasChanged);
            }
            catch
            {
                GRID_List.Refresh(false);
            }
        }

        await InvokeAsync(StateHasChanged);
    }







    /// <summary>
    /// Only the state changes here; the dialog appears on the next render.
    /// </summary>
    private void OpenUnitDialog(ProductItem p)
    {
        UnitDialogItem = p;
        UnitDialogVisible = true;
    }



    /// <summary>
    /// When canSwitch is false the click is ignored.
    /// </summary>
    private Task OnUnitTriggerClick(ProductItem p, bool canSwitch)
    {
        if (canSwitch) OpenUnitDialog(p);

        return Task.CompletedTask;
    }


    /// <summary>
    /// Keyboard counterpart of OnUnitTriggerClick: Enter and Space open the dialog like a click,
    /// other keys are ignored.
    /// </summary>
    private Task OnUnitTriggerKeyDown(KeyboardEventArgs e, ProductItem p, bool canSwitch)
    {
        if (!canSwitch) return Task.CompletedTask;
        if (e.Key == "Enter" || e.Key == " ")
            OpenUnitDialog(p);

        return Task.CompletedTask;
    }


    // --- pomocné převody ------------------------------------------------------






    private static decimal CeilToMultiple(decimal value, decimal multiple)
    {
        // A multiple of zero or less returns the value unchanged.
        if (multiple <= 0) return value;
        // Example: 7 with multiple 3 gives remainder 1, so the result is 7 + 2 = 9; a value
        // already divisible is returned as is.
        var rem = value % multiple;
        return rem == 0 ? value : value + (multiple - rem);
    }


    /// <summary>
    /// Euclid's algorithm on decimals with a limit of 64 iterations; 12 and 18 give 6, and 0.5 and
    /// 0.75 give 0.25. A zero input returns the absolute value of the other.
    /// </summary>
    private static decimal GcdDecimal(decimal a, decimal b)
    {
        a = Math.Abs(a); b = Math.Abs(b);
        if (a == 0) return b; if (b == 0) return a;
        int guard = 0;
        while (b != 0 && guard++ < 64)
        {
            var r = a % b; a = b; b = r;
        }
        return a;
    }






    /// <summary>
    /// Unreadable quantities give 0; readable ones are rounded to a whole number with halves away
    /// from zero, so 2.5 gives 3.
    /// </summary>
    private int GetQtyBase_Objednat(ProductItem p)
    {
        if (!QtyHelpers.TryGetDecimal(p?.OBJEDNAVKAPOPTAVKA_Objednat, out var dec)) return 0;
        return (int)Math.Round(dec, 0, MidpointRounding.AwayFromZero);
    }

    /// <summary>
    /// Stores the whole-number amount back into the product's order quantity.
    /// </summary>
    private void SetQtyBase_Objednat(ProductItem p, int v)
    {
        p.OBJEDNAVKAPOPTAVKA_Objednat = v;
    }


    // 2) po změně vybrané jednotky v dialogu
    private async Task OnUnitPickerChanged(ProductItem a)
    {
        // The synchronous refresh, the column refresh and the re-render run in this order, so
        // headers and cells show the newly picked unit.
        GRID_List?.Refresh(false);                 // synchronní invalidace
        if (GRID_List != null)
            await GRID_List.RefreshColumnsAsync();     // asynchronní varianta (používáte ji i jinde)
        await InvokeAsync(StateHasChanged);       // zajistí repaint hlavičky/buněk
    }


    /// <summary>
    /// The quantity typed in the selected unit is converted to base units, moved to a valid whole
    /// number of selected units via NextValidIntegerSelectedQty, converted back to base units, and
    /// stored rounded, with halves away from zero.
    /// </summary>
    private async Task OnQtySelChanged(ProductItem it, decimal selInt)
    {
        if (it is null) return;

        // A missing base unit becomes an empty string, so the conversion helpers never receive
        // null.
        var baseUnit = it.ZAKLADNI_Jednotka ?? string.Empty;
        var selected = GetSelectedUnit(it);
        // Pack size in base units comes from PackSizeBaseOf and is used for every conversion
        // below.
        var ptb = PackSizeBaseOf(it);

        // 1) převod input → základ
        var inBase = UnitsToBaseEx(selInt, baseUnit, selected, ptb);

        // 2) „Poslední“ je vždy větší nebo stejné celé číslo
        var stepped = (int)Math.Round(NextValidIntegerSelectedQty(inBase, baseUnit, selected, ptb),
                                      0, MidpointRounding.AwayFromZero);

        // 3) nová hodnota v základu
        var newBase = (int)decimal.Round(UnitsToBaseEx(stepped, baseUnit, selected, ptb),
                                         0, MidpointRounding.AwayFromZero);


        // The result is written to OBJEDNAVKAPOPTAVKA_Nabidnout, not to the order quantity handled
        // by SetQtyBase_Objednat.
        it.OBJEDNAVKAPOPTAVKA_Nabidnout = newBase;

        // The refresh and re-render make the grid show the rounded value in place of what was
        // typed.
        if (GRID_List is not null) GRID_List.Refresh(false);
        await InvokeAsync(StateHasChanged);


    }



}
