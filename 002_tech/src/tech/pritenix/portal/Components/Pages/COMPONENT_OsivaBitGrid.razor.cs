/*
 * Shows, in a Syncfusion grid, the products whose BitFilterUnlimited flag at BitIndex is set, with
 * a debounced text search, a detail row that opens for the selected row, and a per-product unit
 * picker dialog. On init it copies the matching products from GlobalData into the shared page
 * state and builds one normalized search string per Katalog. It then runs an empty filter, so
 * LIST_FilteredProductItems starts as a full copy. Each keystroke cancels the previous search,
 * waits 350 ms, then filters on the thread pool (server) or in 400-item chunks with a browser
 * frame between them (WebAssembly). A sequence counter discards results from runs that a newer run
 * has replaced, and GlobalData changes trigger column refreshes until Dispose unsubscribes.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using PRITENIX;
using PRITENIX.DATA;
using Syncfusion.Blazor.Grids;
using Syncfusion.Blazor.Inputs;
using System.Collections.ObjectModel;
using System.ComponentModel;


namespace tech.pritenix.portal.Components.Pages;

public partial class COMPONENT_OsivaBitGrid : ProductFunctionsComponentWithUnitChange, IDisposable
{
    // PARAMETER
    [Parameter]
	public int BitIndex { get; set; }

    // INJECT
    [Inject] IJSRuntime _JSRuntime { get; set; }
    /// <summary>
    /// Source of the page state, the product list and HasAkcniCeny; the component subscribes to its
    /// PropertyChanged in OnInitializedAsync.
    /// </summary>
    [Inject] GlobalData _globalData { get; set; }
    [Inject] NavigationManager Navigation { get; set; }

    // STATE

    // Page state
    private IPage_Osiva_State _PageState;
    /// <summary>
    /// Stays true until the first filter has run; OnAfterRenderAsync will not focus the search box
    /// before then.
    /// </summary>
    private bool IsLoading { get; set; } = true;

    // Grid
    private SfGrid<ProductItem> GRID_List;

    // Search state
    private readonly TimeSpan _searchDebounce = TimeSpan.FromMilliseconds(350); // FilterDelay v ms
    /// <summary>
    /// Token source of the search that is currently debouncing or filtering; each keystroke
    /// replaces it, and the run clears it when it ends.
    /// </summary>
    private CancellationTokenSource? _searchCts;
    /// <summary>
    /// Incremented atomically for each filter run; a run applies its result only if its own number
    /// still equals this field.
    /// </summary>
    private int _searchSeq;
    /// <summary>
    /// Rebuilt by BuildSearchIndex; a product whose Katalog is missing here never matches a
    /// non-empty search.
    /// </summary>
    private Dictionary<string, string> _searchIndexByKatalog = new(); // Katalog -> searchable lower string

    /// <summary>
    /// Ensures the automatic focus on the search box happens at most once per component instance.
    /// </summary>
    private bool _searchFocusedOnce = false;
    /// <summary>
    /// A new GUID in N format (32 hex digits, no hyphens) for each component instance, so the JS
    /// focus call finds this instance's box.
    /// </summary>
    private string SearchBoxId { get; } = $"searchbox_{Guid.NewGuid():N}"; // unikátně per browser tab/session

    // Dialog pro výběr jednotky
    private bool UnitDialogVisible;
    /// <summary>
    /// Product whose unit is being edited; set by OpenUnitDialog and read by SelectUnitAndClose.
    /// </summary>
    private ProductItem? UnitDialogItem;
    private string? UnitDialogSelected;

    // Breakpoint a klíč gridu
    private string _bp = "Large";
    /// <summary>
    /// On WebAssembly, OnBpChanged sets this to "bp_" plus the active breakpoint name, e.g.
    /// "bp_Small".
    /// </summary>
    private string _gridKey = "bp_Large";

    #region Search text box
    private SfTextBox? searchBoxRef;
    #endregion

    // INIT
    protected override async Task OnInitializedAsync()
    {
        // The page state lives in GlobalData and outlives this component. If it is missing, init
        // stops here, IsLoading stays true and no PropertyChanged subscription is made.
        _PageState = _globalData._Page_Osiva_State;
        if (_PageState == null) return;
        // Reset because the shared state object still holds the text and selection from the last
        // visit.
        _PageState.SearchText = string.Empty;
        _PageState.SELECTED_ProductItem = null;

        IsLoading = true;
        // Renders the loading state and yields before the synchronous product copy and index
        // build.
        await InvokeAsync(StateHasChanged);

        await Task.Yield();


        _PageState.LIST_ProductItems = new ObservableCollection<ProductItem>(
                                                _globalData.Products?.Where(p => p.BitFilterUnlimited[BitIndex]) ?? Enumerable.Empty<ProductItem>()
                                                );
        // The index must exist before filtering, because filtering looks products up by Katalog.
        BuildSearchIndex(_PageState.LIST_ProductItems);
        // SearchText was just emptied, so this run copies the whole list into
        // LIST_FilteredProductItems.
        await ApplyFilterAsync();
        IsLoading = false;
        await InvokeAsync(StateHasChanged);

        // [14] Live propagace stavových změn z GlobalData (napřed volba akčních cen)
        _globalData.PropertyChanged += OnGlobalDataChanged;
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Nothing to do while loading or once focus has been set.
        if (IsLoading || _searchFocusedOnce) return;

        // On the Small breakpoint no automatic focus is done, and the flag stays false, so a later
        // render at a wider breakpoint can still focus.
        if (!IsSmall)
        {
            _searchFocusedOnce = true;
            await _JSRuntime.InvokeVoidAsync("focusElementById", SearchBoxId);
        }

    }



    public void Dispose()
    {
        // Removes the handler so GlobalData, which outlives this component, stops calling into it.
        _globalData.PropertyChanged -= OnGlobalDataChanged;
        // Cancels a pending debounce so its Task.Delay ends and no filter runs after disposal.
        _searchCts?.Cancel();
        _searchCts?.Dispose();
    }

    // HANDLERS

    /// <summary>
    /// Root event handler pro GlobalData.
    /// - HasAkcniCeny / SELECTED_Jednotka: refresh sloupců a re-render.
    /// - IsConnectedToHub: re-render.
    /// </summary>

    private async void OnGlobalDataChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Handler is async void because the event signature requires void; each branch marshals
        // the re-render through InvokeAsync.
        if (e.PropertyName == nameof(GlobalData.IsConnectedToHub))
        {
            await InvokeAsync(StateHasChanged);
        }
        else if (e.PropertyName == nameof(GlobalData.HasAkcniCeny) ||
                 e.PropertyName == "SELECTED_Jednotka")
        {
            // The grid reference is null until loading finishes and the grid has rendered.
            if (GRID_List != null)
                await GRID_List.RefreshColumnsAsync();

            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Adds the col-mj class only to cells of the SELECTED_Jednotka column.
    /// </summary>
    private void OnQueryCellInfo(QueryCellInfoEventArgs<ProductItem> args)
    {
        if (args?.Column?.Field == "SELECTED_Jednotka")
        {
            args.Cell.AddClass(new string[] { "col-mj" });
        }
    }

    // METHODS - haky na závěr
    // Reset sorting v gridu (přes Syncfusion API)
    public async Task ResetGridOrder()
    {
        // Before loading finishes the grid does not exist, and the click does nothing.
        if (GRID_List == null) return;
        // 1) smaž aktuální řazení
        await GRID_List.ClearSortingAsync();

        // 2) nastav nové výchozí řazení
        var order = new List<Syncfusion.Blazor.Grids.SortColumn>
        {
            new Syncfusion.Blazor.Grids.SortColumn { Field = nameof(ProductItem.Pripravek),   Direction = SortDirection.Ascending },
            new Syncfusion.Blazor.Grids.SortColumn { Field = nameof(ProductItem.VyrobceItem) + "." + nameof(VyrobceItem.Name),   Direction = SortDirection.Ascending },
            new Syncfusion.Blazor.Grids.SortColumn { Field = nameof(ProductItem.Baleni),    Direction = SortDirection.Ascending },
        };
        // Sorts by Pripravek, then by the nested path VyrobceItem.Name, then by Baleni, all
        // ascending.
        await GRID_List.SortColumnsAsync(order);

        // 3) vrať focus do search boxu
        await FocusSearchAsync();
    }

    public Task FocusSearchAsync()
    {
        // Relies on a JS function named focusElementById being defined in the page.
        return _JSRuntime.InvokeVoidAsync("focusElementById", SearchBoxId).AsTask();
    }



    /// <summary>
    /// Flips a flag in the shared page state; returns a completed task so it can be bound as an
    /// async handler.
    /// </summary>
    public Task ToggleTopTanel()
    {
        if (_PageState != null)
        {
            _PageState.IsTopPanelVisible = !_PageState.IsTopPanelVisible;
        }
        return Task.CompletedTask;
    }

    public Task ToggleFooterPanel()
    {
        if (_PageState != null)
        {
            _PageState.IsFooterPanelVisible = !_PageState.IsFooterPanelVisible;
        }
        return Task.CompletedTask;
    }

    /// <summary>
    /// Example: if the selected item's Katalog equals this item's Katalog, the row gets
    /// "highlighted-style"; otherwise, or with no selection, it gets the Poradi class.
    /// </summary>
    private string GetCssClassForRowSelected(ProductItem item, ProductItem SelectedItem)
    {
        if (SelectedItem == null)
        {
            return GetCssClassForRow(item);
        }
        if (item == null)
        {
            return "";
        }
        if (SelectedItem.Katalog == item.Katalog)
        {
            return "highlighted-style";
        }
        else
        {
            return GetCssClassForRow(item);
        }
    }

    private string GetCssClassForRow(ProductItem item)
    {
        if (item != null)
        {
            // The CSS class comes from PoradiToCssClass applied to the item's Poradi; a null item
            // gets an empty class.
            return PoradiToCssClass(item.Poradi);
        }
        return "";
    }

    public void RowDataBound(RowDataBoundEventArgs<ProductItem> args)
    {
        // Called for every bound row; each row gets the class derived from its Poradi.
        args.Row.AddClass(new string[] { GetCssClassForRow(args.Data) });
    }

    /// <summary>
    /// Input handler of the search box; stores the text at once and defers the actual filtering.
    /// </summary>
    private async Task FilterGridSyncFusionAsync(InputEventArgs args)
    {
        // 1) ulož text hned (to jen na UI straně, žádný IO)
        _PageState.SearchText = args.Value?.ToString() ?? string.Empty;

        // 2) zruš předchozí těžkou práci
        _searchCts?.Cancel();
        // The previous run's token is cancelled before a new token source takes its place.
        _searchCts?.Dispose();
        var cts = new CancellationTokenSource();
        _searchCts = cts;

        // This run's number; if a later keystroke increments the counter, ApplyFilterAsync drops
        // this run's result.
        var mySeq = Interlocked.Increment(ref _searchSeq);

        // 3) debounce (nonblocking)
        try
        {
            // If the next keystroke cancels the token, Task.Delay throws TaskCanceledException, so
            // intermediate text is never filtered.
            await Task.Delay(_searchDebounce, cts.Token);
            await ApplyFilterAsync(cts.Token, mySeq);
        }
        catch (TaskCanceledException) { /* normální – uživatel psal dál */ }
        finally
        {
            // uvolníme jen pokud je to stále ten samý CTS
            if (ReferenceEquals(_searchCts, cts))
                _searchCts = null;

            // Clears the field only if it still holds this run's source, so a newer search's
            // source is not lost.
            cts.Dispose();
        }
    }

    /// <summary>
    /// Overload without cancellation; it still takes a fresh sequence number so any older run
    /// becomes stale.
    /// </summary>
    private Task ApplyFilterAsync()
    => ApplyFilterAsync(CancellationToken.None, Interlocked.Increment(ref _searchSeq));

    private async Task ApplyFilterAsync(CancellationToken ct, int runSeq)
    {
        // Without page state or a product list there is nothing to filter.
        if (_PageState == null || _PageState.LIST_ProductItems == null) return;

        // Selection is cleared at the start of every run, even if the run's result is later
        // discarded.
        _PageState.SELECTED_ProductItem = null;

        // pokud jsme mezitím spustili novější běh, tenhle už nemá pokračovat

        var normalized = PRITENIX.U.RemoveDiacritics(_PageState?.SearchText)?.ToLowerInvariant() ?? "";

        // Split only on single spaces, dropping empty entries; "bean  50 kg" gives
        // ["bean","50","kg"], and a product matches only if every word is a substring of its index
        // string.
        var searchWords = normalized
            .Split(' ', StringSplitOptions.RemoveEmptyEntries)
            .Select(w => w.ToLowerInvariant())
            .ToArray();

        var source = _PageState.LIST_ProductItems;

        // Prázdný filtr = jen kopie
        if (searchWords.Length == 0)
        {
            // Even the empty-filter copy respects cancellation and the sequence check.
            if (ct.IsCancellationRequested || (runSeq != -1 && runSeq != _searchSeq)) return;
            _PageState.LIST_FilteredProductItems = new ObservableCollection<ProductItem>(source);
            await InvokeAsync(StateHasChanged);
            return;
        }

        List<ProductItem> filtered;

        // Non-browser runtime: the work runs on the thread pool.
        if (!IsWasm)
        {
            // Server/Client: OFFLOAD na threadpool (místo Task.Yield)
            try
            {
                // Passing ct to Task.Run skips the delegate if the token is already cancelled;
                // inside, each item returns false once cancelled, so a superseded run ends
                // quickly.
                filtered = await Task.Run(() =>
                {
                    ct.ThrowIfCancellationRequested();

                    return source
                        .Where(p =>
                        {
                            if (ct.IsCancellationRequested) return false;
                            // string.Contains here is an ordinal, case-sensitive substring test;
                            // both sides were lowercased beforehand.
                            if (!_searchIndexByKatalog.TryGetValue(p.Katalog, out var s)) return false;

                            foreach (var w in searchWords)
                                if (!s.Contains(w)) return false;

                            return true;
                        })
                        .ToList();
                }, ct);
            }
            catch (OperationCanceledException)
            {
                return;
            }
        }
        else
        {
            // WASM: chunking (aby UI mohlo přijmout další input BĚHEM filtrování)
            var all = source.ToList();
            // Initial capacity is capped at 256 regardless of the list size.
            filtered = new List<ProductItem>(Math.Min(all.Count, 256));

            // Example: 1000 items are processed as 0–399, 400–799 and 800–999, waiting one browser
            // frame after each chunk.
            for (int i = 0; i < all.Count; i += WasmChunkSize)
            {
                // Checked before each chunk, so a newer keystroke stops this run between chunks.
                if (ct.IsCancellationRequested) return;
                if (runSeq != -1 && runSeq != _searchSeq) return;

                var end = Math.Min(i + WasmChunkSize, all.Count);

                for (int j = i; j < end; j++)
                {
                    var p = all[j];
                    if (!_searchIndexByKatalog.TryGetValue(p.Katalog, out var s)) continue;

                    bool ok = true;
                    foreach (var w in searchWords)
                        if (!s.Contains(w)) { ok = false; break; }

                    if (ok) filtered.Add(p);
                }

                // Gives control back to the browser so input and painting can happen during long
                // filters.
                await WaitNextFrameAsync();
            }
        }

        // Apply jen pokud tenhle běh je pořád "nejnovější"
        if (ct.IsCancellationRequested) return;
        // Final staleness check after the await points above, before any state is changed.
        if (runSeq != -1 && runSeq != _searchSeq) return;

        // A new collection replaces the old one instead of being changed in place.
        _PageState.LIST_FilteredProductItems = new ObservableCollection<ProductItem>(filtered);
        await InvokeAsync(StateHasChanged);
    }

    // === WASM/Server helpers ===
    private const int WasmChunkSize = 400; // kvůli plynulosti UI

    /// <summary>
    /// Vrací true, když běžíme v Blazor WebAssembly (browser = client-side/offline).
    /// </summary>
    private static bool IsWasm => OperatingSystem.IsBrowser();

    /// <summary>
    /// Nechá browser stihnout 1 frame (paint/input). Používej mezi chunky (WASM).
    /// </summary>
    private ValueTask WaitNextFrameAsync()
        => _JSRuntime.InvokeVoidAsync("waitNextFrame");

    /// <summary>
    /// Build prefilter index (katalog → string hledatelny string)
    /// </summary>
    private void BuildSearchIndex(IEnumerable<ProductItem> items)
    {
        // Null items are skipped. Two products with the same Katalog, or a null Katalog, make
        // ToDictionary throw.
        _searchIndexByKatalog = (items ?? Enumerable.Empty<ProductItem>())
            .Where(p => p != null)
            .ToDictionary(
                p => p.Katalog,
                p =>
                {
                    var raw = string.Join(' ', new[]
                    {
                        p?.Pripravek ?? "",
                        p?.VyrobceItem?.Name ?? "",
                        p?.Katalog ?? "",
                        p?.Baleni ?? "",
                        p?.string01 ?? "",
                        p?.Poznamka1 ?? "",
                        p?.Poznamka2 ?? "",
                        p?.CenaKomponenty.ToString() ?? ""
                    });

                    // Normalized the same way as the search text, so the substring tests compare
                    // like forms.
                    return PRITENIX.U.RemoveDiacritics(raw).ToLowerInvariant();
                });
    }

    /// <summary>
    /// Example: for "bal" with pack 12 and base unit "kg" it returns "bal (12 kg)" with a
    /// non-breaking space. Pack 1 gives just "bal", and G29 prints 12.50 as 12.5. Other codes are
    /// returned unchanged.
    /// </summary>
    private string UnitText(ProductItem p, string code)
    {
        if (string.Equals(code, "bal", StringComparison.OrdinalIgnoreCase))
        {
            // Pack size comes from PackToBase, then ZAKLADNICH_JEDNOTEK_v_JEDNOM_BALENI, then 1;
            // base unit defaults to "ks".
            var pack = p?.PackToBase ?? p?.ZAKLADNICH_JEDNOTEK_v_JEDNOM_BALENI ?? 1;
            var baseCode = p?.ZAKLADNI_Jednotka ?? "ks";
            return (pack == 1m) ? "bal" : $"bal ({pack:G29}\u00A0{baseCode})";
        }
        return code;
    }

    // a) Option-listová jednotka (pro v2 dialog)
    private sealed class UnitOption
    {
        public string Code { get; init; } = "";
        public string Text { get; init; } = "";
    }

    /// <summary>
    /// Builds the options as the base unit first, then the default unit, then the alternatives, all
    /// trimmed. A later code equal to an earlier one, ignoring case, is skipped. Example: base
    /// "ks", default "KS", alternatives ["bal", " "] give ks and bal.
    /// </summary>
    private IEnumerable<UnitOption> GetUnitOptions(ProductItem p)
    {
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var list = new List<UnitOption>();

        // Základní
        var baseCode = p?.ZAKLADNI_Jednotka?.Trim() ?? "";
        if (!string.IsNullOrEmpty(baseCode) && seen.Add(baseCode))
            list.Add(new UnitOption { Code = baseCode, Text = UnitText(p, baseCode) });

        // Výchozí (pokud existuje a liší se)
        var defCode = p?.VYCHOZI_Jednotka?.Trim();
        if (!string.IsNullOrEmpty(defCode) && seen.Add(defCode))
            list.Add(new UnitOption { Code = defCode, Text = defCode + " (výchozí)" });

        // Alternativní (pokud dorazí)
        foreach (var code in (p?.AlternativniJednotky ?? Enumerable.Empty<string>()))
        {
            var c = (code ?? "").Trim();
            if (c.Length == 0 || !seen.Add(c)) continue;
            list.Add(new UnitOption { Code = c, Text = c });
        }

        return list;
    }

    // The unit cells call the base's OnUnitTriggerClick; this page's own dialog is the one it shows.
    protected override void OpenUnitPicker(ProductItem p) => OpenUnitDialog(p);

    /// <summary>
    /// Pre-selects the product's current unit, as returned by GetSelectedUnit, before opening the
    /// dialog.
    /// </summary>
    private void OpenUnitDialog(ProductItem p)
    {
        UnitDialogItem = p;
        UnitDialogSelected = GetSelectedUnit(p);
        UnitDialogVisible = true;
    }

    /// <summary>
    /// With no product or a blank code, nothing changes and the dialog stays open.
    /// </summary>
    private async Task SelectUnitAndClose(string code)
    {
        if (UnitDialogItem == null || string.IsNullOrWhiteSpace(code))
            return;

        UnitDialogSelected = code.Trim();
        // Stores the trimmed code on the product itself, so the choice is per product.
        UnitDialogItem.SELECTED_Jednotka = UnitDialogSelected; // ✅ uloží per-produkt variantu
        UnitDialogVisible = false;

        if (GRID_List != null)
        {
            // Re-renders all cells, then refreshes the columns, so the new unit shows in every
            // affected column.
            GRID_List.Refresh(); // re-render všech buněk
            await GRID_List.RefreshColumnsAsync(); // refresh sloupců (pokud se něco mění v šířkách apod.)
        }

        await InvokeAsync(StateHasChanged);
    }

    // helper: je zvolené 'bal'? (case-insensitive)
    private static bool IsBaleni(string? u)
        => !string.IsNullOrWhiteSpace(u) &&
           u.Equals("bal", StringComparison.OrdinalIgnoreCase);

    // helper: kolik základních j. tvoří 1 bal (fallback 1)
    private static decimal PackSizeBaseOf(ProductItem p)
        => p?.PackToBase is > 0 ? p.PackToBase.Value
                               : GetPackSize(p?.ZAKLADNICH_JEDNOTEK_v_JEDNOM_BALENI);

    /// <summary>
    /// Example: PackSizeBaseOf uses PackToBase when it is positive; otherwise it uses this. A count
    /// that TryGetDecimal cannot read, or one of 0, gives 1.
    /// </summary>
    private static decimal GetPackSize(object? count)
        => QtyHelpers.TryGetDecimal(count, out var d) && d > 0 ? d : 1m;


    // #099-CENY akcniho sloupce
    private bool ShowAkceColumn => _globalData.HasAkcniCeny;

    /// <summary>
    /// These display flags start as false.
    /// </summary>
    private bool ShowKatalogInDetailHeader { get; set; }
    private bool ShowRanostColumnInGrid { get; set; }
    private bool ShowVJColumnInGrid { get; set; }


    #region AKTIVACE, DEAKTIVACE URČITÉHO RADKU (NASTAVENÍ STYLU ROWU)
    // ROW SELECTION
    public async Task List_OnRowSelected(RowSelectEventArgs<ProductItem> args)
    {
        // The handler returns early when there is no row data.
        if (args?.Data == null)
            return;
        
        // ✅ rozbal detail aktuálně vybraného řádku
        await GRID_List.ExpandCollapseDetailRowAsync(args.Data);
        // Stores the selection after the detail row has been expanded.
        _PageState.SELECTED_ProductItem = args.Data;
        await InvokeAsync(StateHasChanged);
        // The short delay lets the detail row render before focusing its numericInput_<Katalog>
        // element.
        await Task.Delay(50);
        await _JSRuntime.InvokeVoidAsync("focusElementById", "numericInput_" + args.Data.Katalog);
    }

    /// <summary>
    /// Collapses the detail of the row that was deselected and clears the selection.
    /// </summary>
    public async Task List_OnRowDeselected(RowDeselectEventArgs<ProductItem> args)
    {
        // ✅ sbal detail dříve onoho řádku
        if (args?.Data != null)
            await GRID_List.ExpandCollapseDetailRowAsync(args.Data);

        _PageState.SELECTED_ProductItem = null;
        await InvokeAsync(StateHasChanged);
    }
    #endregion

    private async Task OnUnitChanged(ProductItem p)
    {
        // The unit change affects cell text, so the whole grid is re-rendered before the columns
        // are refreshed.
        GRID_List?.Refresh();                 // re-render celého gridu
        if (GRID_List != null)
            await GRID_List.RefreshColumnsAsync(); // aktualizuji pokud se v 'editovaném gridu' mění celé sloupce, nebo se zde doplňují další..
        await InvokeAsync(StateHasChanged);   // jen pokud by někde jinde byla derivovaná hodnota
    }

    #region DIRECTION ROW v závislosti na šířce (IsSmall prop)
    /// <summary>
    /// Compares the breakpoint name without regard to case; only "Small" counts as small.
    /// </summary>
    private bool IsSmall => string.Equals(_bp, "Small", StringComparison.OrdinalIgnoreCase);
    
    private async Task OnBpChanged(Syncfusion.Blazor.BreakpointChangedEventArgs e)
    {
        // Syncfusion reports the active breakpoint name, which IsSmall and the grid key are based
        // on.
        _bp = e.ActiveBreakpoint;   // "Small" | "Medium" | "Large" | "XLarge"

        if (IsWasm)
        {
            // WASM: místo pinování prostě změníme key => Blazor grid jednoznačně rekonstruuje.
            _gridKey = $"bp_{_bp}";
            await InvokeAsync(StateHasChanged);
        }
        else
        {
            // Server: „méně“ invazivní cesta
            if (GRID_List != null)
            {
                // Errors from refreshing are swallowed, so a breakpoint change never fails the
                // handler.
                try
                {
                    await GRID_List.RefreshColumnsAsync();
                    await GRID_List.Refresh(disableCache: false);
                }
                catch { /* ignore */ }
            }

            await InvokeAsync(StateHasChanged);
        }
    }

    #endregion
}
