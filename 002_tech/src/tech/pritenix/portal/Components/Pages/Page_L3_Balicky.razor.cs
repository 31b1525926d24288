/*
 * Shows a searchable Syncfusion grid of the GlobalData products whose BitFilterUnlimited[13] flag
 * is set. The list, the filter text and the selection are kept in a page state object that
 * GlobalData holds. Initialization copies the matching products, builds a lowercase,
 * diacritic-free search string for each Katalog and applies the filter, and only then subscribes
 * to GlobalData changes. Typing in the search box goes through a 350 ms debounce, and each run
 * takes a new sequence number. A result is published only if its token is not cancelled and its
 * number is still the latest.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using PRITENIX;
using PRITENIX.DATA;
using Syncfusion.Blazor.Grids;

namespace tech.pritenix.portal.Components.Pages
{
    public partial class Page_L3_Balicky : ProductFunctionsComponent, IDisposable
    {
        [Inject] private IJSRuntime _JSRuntime { get; set; } = default!;
        [Inject] private GlobalData _globalData { get; set; } = default!;

        /// <summary>
        /// Taken from GlobalData rather than created here, so the list, filter and panel flag
        /// outlive this component; when it is null the page never loads its data.
        /// </summary>
        private IPage_Balicky_State _PageState;

        private bool IsLoading { get; set; } = true;

        SfGrid<ProductItem> GRID_List;

        private Syncfusion.Blazor.Inputs.SfTextBox searchBoxRef;

        private bool _searchFocusedOnce;

        /// <summary>
        /// Unique per component instance, so the JS focus calls reach this page's own search box
        /// even if another instance renders one.
        /// </summary>
        private string SearchBoxId { get; } = $"searchbox_{Guid.NewGuid():N}";

        protected override async Task OnInitializedAsync()
        {
            // --- GRID State
            _PageState = _globalData._Page_Balicky_State;
            // Without page state the method stops here: IsLoading stays true and no GlobalData
            // subscription is made.
            if (_PageState == null)
                return;

            // The shared state may still hold the previous visit's search text and selection;
            // clearing them makes the first filter return the whole list.
            _PageState.SearchText = string.Empty;
            _PageState.SELECTED_ProductItem = null;

            // 1) vykreslit spinner / jakékoli IsLoading visuálně změna
            IsLoading = true;
            await InvokeAsync(StateHasChanged);

            // 2) dovol browseru „dojít“ (spinner se fakt maluje) – jeden frame stačí
            await Task.Yield();

            // 3) teprve teď těžké vstupy
            _PageState.LIST_ProductItems =
                new ObservableCollection<ProductItem>(
                    _globalData.Products?.Where(p => p.BitFilterUnlimited[13]) ?? Enumerable.Empty<ProductItem>()
                );

            // The index must exist before filtering, because ApplyFilterAsync drops any product
            // whose Katalog has no index entry.
            BuildSearchIndex(_PageState.LIST_ProductItems);
            await ApplyFilterAsync();


            // 4) hotovo -> spinner pryč
            IsLoading = false;
            await InvokeAsync(StateHasChanged);

            // a teprve pak whisky navěsit:
            _globalData.PropertyChanged += OnGlobalDataChanged;
        }


        // jednorázový focus po prvním renderu jakmile není IsLoading
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Runs after every render, so the flag is set before the awaited JS call; renders
            // during that call therefore do not focus again.
            if (!IsLoading && !_searchFocusedOnce)
            {
                _searchFocusedOnce = true;
                await _JSRuntime.InvokeVoidAsync("focusElementById", SearchBoxId);
            }
        }

        /// <summary>
        /// The event can be raised outside the renderer's context, so every re-render goes through
        /// InvokeAsync.
        /// </summary>
        private async void OnGlobalDataChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(GlobalData.IsConnectedToHub))
            {
                await InvokeAsync(StateHasChanged);
            }
            else if (e.PropertyName == nameof(GlobalData.HasAkcniCeny))
            {
                // The grid reference is null until the grid has rendered; RefreshColumnsAsync
                // makes it re-read its columns after HasAkcniCeny, which ShowAkceColumn returns,
                // has changed.
                if (GRID_List != null)
                    await GRID_List.RefreshColumnsAsync();

                await InvokeAsync(StateHasChanged);
            }
        }

        public void Dispose()
        {
            // 1) Odhlásit eventy (JINAK: memory leak + event leak)
            _globalData.PropertyChanged -= OnGlobalDataChanged;

            // 2) Debounce/cancel searchbox
            _searchCts?.Cancel();
            // Cancelling ends any pending debounce delay, so no filter run starts after disposal.
            _searchCts?.Dispose();

        }

        public async Task ResetGridOrder()
        {
            // Before loading finishes the grid does not exist, and the click does nothing.
            if (GRID_List == null) return;

            await GRID_List.ClearSortingAsync();

            // Sorts by Poradi, then by CisloBalicku among equal Poradi values; the
            // ClearSortingAsync call above drops whatever sort the user had set.
            var sortColumns = new List<Syncfusion.Blazor.Grids.SortColumn>
            {
                new()
                {
                    Field = "Poradi",
                    Direction = Syncfusion.Blazor.Grids.SortDirection.Ascending
                },
                new()
                {
                    Field = "CisloBalicku",
                    Direction = Syncfusion.Blazor.Grids.SortDirection.Ascending
                }
            };

            await GRID_List.SortColumnsAsync(sortColumns);
            await FocusSearchAsync();
        }

        public Task FocusSearchAsync()
        {
            return _JSRuntime.InvokeVoidAsync("focusElementById", SearchBoxId).AsTask();
        }

        public Task ToggleTopTanel()
        {
            // The flag lives in the shared page state, so it keeps its value across visits; with
            // no state the call does nothing.
            if (_PageState != null)
                _PageState.IsTopPanelVisible = !_PageState.IsTopPanelVisible;

            return Task.CompletedTask;
        }

        #region Selection, specialni formatovani a nastaveni barvy radku

        private string GetCssClassForRowSelected(ProductItem item, ProductItem? SelectedItem)
        {
            if (SelectedItem == null)
                return GetCssClassForRow(item);

            if (item == null)
                return "";

            // Rows are matched by Katalog value, not by reference, and a match overrides the
            // Poradi-based class.
            if (SelectedItem.Katalog == item.Katalog)
                return "highlighted-style";

            return GetCssClassForRow(item);
        }

        private string GetCssClassForRow(ProductItem item)
        {
            if (item == null)
                return "";
            // Row colour depends only on Poradi, through PoradiToCssClass.
            return PoradiToCssClass(item.Poradi);
        }

        /// <summary>
        /// Nastaveni barvy pri rekreaci / prekresleni gridu
        /// </summary>
        public void RowDataBound(RowDataBoundEventArgs<ProductItem> args)
        {
            // Called for each row the grid binds, so the Poradi class is applied again whenever
            // the grid re-creates rows.
            args.Row.AddClass(new[] { GetCssClassForRow(args.Data) });
        }

        // 1) Při označení řádku (vč. keyboard ↑/↓)
        public async Task List_OnRowSelected(RowSelectEventArgs<ProductItem> args)
        {
            if (args?.Data == null) return;

            // Selecting a row toggles its detail row open; deselecting toggles it again below.
            await GRID_List.ExpandCollapseDetailRowAsync(args.Data);
            _PageState.SELECTED_ProductItem = args.Data;
            await InvokeAsync(StateHasChanged);

            // Gives the render requested above time to produce the detail row's numeric input,
            // whose id is built from Katalog, before it is focused.
            await Task.Delay(50); // doporučeno

            await _JSRuntime.InvokeVoidAsync("focusElementById", $"numericInput_{args.Data.Katalog}");
        }

        // 2) Při odznačení řádku
        public async Task List_OnRowDeselected(RowDeselectEventArgs<ProductItem> args)
        {
            if (args?.Data != null)
            {
                await GRID_List.ExpandCollapseDetailRowAsync(args.Data);
            }

            // Selection is cleared even when the event carries no data item.
            _PageState.SELECTED_ProductItem = null;
            await InvokeAsync(StateHasChanged);
        }

        #endregion

        #region Filtering

        private readonly TimeSpan _searchDebounce = TimeSpan.FromMilliseconds(350);

        /// <summary>
        /// Belongs to the newest keystroke; replacing it cancels the previous pending run.
        /// </summary>
        private CancellationTokenSource? _searchCts;
        /// <summary>
        /// Incremented for every filter run; a run publishes only if its number still equals this,
        /// so an older, slower run cannot overwrite a newer result.
        /// </summary>
        private int _searchSeq = 0;

        private async Task FilterGridSyncFusionAsync(Syncfusion.Blazor.Inputs.InputEventArgs args)
        {
            _PageState.SearchText = args.Value?.ToString() ?? string.Empty;

            // Cancelling the previous token ends its delay with TaskCanceledException or stops its
            // scan, so only the last keystroke within 350 ms filters. Example: keys at 0, 100 and
            // 200 ms produce one filter at about 550 ms.
            _searchCts?.Cancel();
            _searchCts?.Dispose();

            var cts = new CancellationTokenSource();
            _searchCts = cts;

            var mySeq = Interlocked.Increment(ref _searchSeq);

            try
            {
                await Task.Delay(_searchDebounce, cts.Token);
                await ApplyFilterAsync(cts.Token, mySeq);
            }
            catch (TaskCanceledException) { }
            finally
            {
                // Only the run that still owns the field clears it; a newer keystroke has already
                // stored its own source there.
                if (_searchCts == cts) _searchCts = null;
                cts.Dispose();
            }
        }

        /// <summary>
        /// Used at initialization: it has no token but still takes a fresh sequence number, which
        /// makes any older run outdated.
        /// </summary>
        private Task ApplyFilterAsync()
            => ApplyFilterAsync(CancellationToken.None, seq: Interlocked.Increment(ref _searchSeq));

        private async Task ApplyFilterAsync(CancellationToken ct, int seq)
        {
            if (_PageState == null || _PageState.LIST_ProductItems == null)
                return;

            // Selection is reset on every filter, because the selected product may not be in the
            // new result.
            _PageState.SELECTED_ProductItem = null;

            // Example: 'Abc  Déf' becomes 'abc  def' and then the words 'abc' and 'def', since the
            // double space yields no empty word. A product passes only if its index string
            // contains every word as a substring, in any order.
            var searchLower = U.RemoveDiacritics(_PageState?.SearchText)?.ToLowerInvariant() ?? "";
            var searchWords = searchLower
                .Split([' '], StringSplitOptions.RemoveEmptyEntries)
                .Select(w => w.ToLowerInvariant())
                .ToArray();

            var source = _PageState.LIST_ProductItems;

            // No words means no filtering: the whole source list is copied into the filtered
            // collection.
            if (searchWords.Length == 0)
            {
                if (!ct.IsCancellationRequested && (seq == _searchSeq || seq == -1))
                {
                    _PageState.LIST_FilteredProductItems = new ObservableCollection<ProductItem>(source);
                    await InvokeAsync(() => StateHasChanged());
                }
                return;
            }

            List<ProductItem> filtered;

            // Off the browser the scan runs through Task.Run. In the browser it scans in chunks
            // and awaits a JS call between them.
            if (!OperatingSystem.IsBrowser())
            {
                try
                {
                    filtered = await Task.Run(() =>
                    {
                        ct.ThrowIfCancellationRequested();
                        return source.Where(p =>
                        {
                            // Checked for each item so that a cancelled run stops matching early;
                            // the checks after the branch then discard its result.
                            if (ct.IsCancellationRequested) return false;

                            if (!_searchIndexByKatalog.TryGetValue(p.Katalog, out var hay))
                                return false;

                            for (var i = 0; i < searchWords.Length; i++)
                                if (!hay.Contains(searchWords[i])) return false;

                            return true;
                        }).ToList();
                    }, ct);
                }
                catch (OperationCanceledException)
                {
                    return;
                }
            }
            else
            {
                var all = source.ToList();
                // Initial capacity is capped at 256, so a long list does not reserve room for
                // every item up front.
                filtered = new List<ProductItem>(Math.Min(all.Count, 256));

                const int chunkSize = 400;

                // With 1000 products the chunks are 0–399, 400–799 and 800–999. The JS function
                // waitNextFrame is awaited after each chunk, three times in all.
                for (var start = 0; start < all.Count; start += chunkSize)
                {
                    if (ct.IsCancellationRequested) return;
                    // A newer keystroke or filter call makes this run stale, so it stops between
                    // chunks.
                    if (seq != -1 && seq != _searchSeq) return;

                    var end = Math.Min(start + chunkSize, all.Count);

                    for (var idx = start; idx < end; idx++)
                    {
                        var p = all[idx];
                        if (!_searchIndexByKatalog.TryGetValue(p.Katalog, out var hay))
                            continue;

                        var ok = true;
                        for (var i = 0; i < searchWords.Length; i++)
                            if (!hay.Contains(searchWords[i]))
                            {
                                ok = false;
                                break;
                            }

                        if (ok)
                            filtered.Add(p);
                    }

                    await _JSRuntime.InvokeVoidAsync("waitNextFrame");
                }
            }

            // Final check before publishing: a cancelled or outdated run leaves the current
            // filtered list untouched.
            if (ct.IsCancellationRequested) return;
            if (seq != -1 && seq != _searchSeq) return;

            _PageState.LIST_FilteredProductItems = new ObservableCollection<ProductItem>(filtered);
            await InvokeAsync(() => StateHasChanged());
        }

        /// <summary>
        /// Maps Katalog to one lowercase, diacritic-free string built from the product's own text
        /// fields and those of its components.
        /// </summary>
        private Dictionary<string, string> _searchIndexByKatalog = new();

        #endregion

        private bool ShowAkceColumn => _globalData.HasAkcniCeny;

        private void BuildSearchIndex(IEnumerable<ProductItem> items)
        {
            // Katalog values must be unique and non-null, since ToDictionary throws on a duplicate
            // or null key.
            _searchIndexByKatalog = (items ?? Enumerable.Empty<ProductItem>())
                .Where(p => p != null)
                .ToDictionary(
                    p => p.Katalog,
                    p =>
                    {
                        var parts = new[]
                        {
                            p?.KomponentaDisplayText ?? "",
                            p?.Pripravek ?? "",
                            p?.Katalog ?? "",
                            p?.CisloBalicku ?? "",
                            p?.Poznamka1 ?? "",
                            p?.Poznamka2 ?? ""
                        };

                        var product = string.Join(" ", parts);

                        if (p?.KomponentaItems != null)
                        {
                            foreach (var k in p.KomponentaItems)
                            {
                                // Each component appends its own fields; when FormaName is null,
                                // the name of FormaItem is used instead.
                                product += " " + string.Join(" ",
                                    k?.Pripravek ?? "",
                                    k?.BiologickaFunkcePlnyText ?? "",
                                    k?.FormaName ?? k?.FormaItem?.Name ?? "",
                                    k?.DrzitelPovoleniItem?.Name ?? "",
                                    k?.UcinnaLatkaPlnyText ?? ""
                                );
                            }
                        }

                        // Normalized the same way as the search text in ApplyFilterAsync, so
                        // substring matching ignores case and diacritics.
                        return U.RemoveDiacritics(product).ToLowerInvariant();
                    }
                );
        }
    }
}
