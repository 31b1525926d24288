/*
 * Filters the page's product list by the search text and publishes the matches to
 * LIST_FilteredProductItems. Each product is looked up by Katalog in _searchIndexByKatalog, and it
 * matches only if every search word occurs in its blob. Under WebAssembly the scan runs in chunks
 * and yields a frame after each chunk. Otherwise it runs on a background task. Results from runs
 * that were cancelled or replaced by a newer _searchSeq are dropped.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using PRITENIX;
using PRITENIX.DATA;
using Syncfusion.Blazor.Grids;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Text.Json;
using System.Collections.Generic;
using System.Threading;

namespace tech.pritenix.portal.Components.Pages
{
    public partial class COMPONENT_ProductPageV9<TPageState> : ProductFunctionsComponentWithUnitChange where TPageState : IPage_default_product_base
    {
        /// <summary>
        /// A runSeq of -1 turns off the sequence check. Any other value must still equal _searchSeq
        /// when results are published.
        /// </summary>
        private async Task ApplyFilterAsync(CancellationToken ct, int runSeq)
        {
            if (_PageState is null || _PageState.LIST_ProductItems is null) return;

            // Any selected item is cleared up front, whatever the filter later returns.
            if (_PageState.SELECTED_ProductItem is not null) _PageState.SELECTED_ProductItem = null;

            var searchText = PRITENIX.U.RemoveDiacritics(_PageState?.SearchText)?.ToLowerInvariant() ?? "";
            // Splitting drops empty entries, so "red  bolt" gives ["red","bolt"]. Blank text gives
            // no words at all.
            var searchWords = searchText
                .Split(' ', StringSplitOptions.RemoveEmptyEntries)
                .Select(w => w.ToLowerInvariant())
                .ToArray();

            var source = _PageState.LIST_ProductItems;

            // Bez filtru: hromadně
            if (searchWords.Length == 0)
            {
                if (ct.IsCancellationRequested || (runSeq != -1 && runSeq != _searchSeq)) return;
                _PageState.LIST_FilteredProductItems = new ObservableCollection<ProductItem>(source);
                await InvokeAsync(StateHasChanged);
                return;
            }

            List<ProductItem> result;

            if (IsWasm)
            {
                // This snapshot allows indexed access across awaits.
                var all = source.ToList();
                result = new List<ProductItem>(Math.Min(all.Count, 256));

                // If WasmChunkSize were 500, 1200 items would be scanned in three chunks, with a
                // frame yield after each one to keep the single UI thread responsive.
                for (int i = 0; i < all.Count; i += WasmChunkSize)
                {
                    if (ct.IsCancellationRequested || (runSeq != -1 && runSeq != _searchSeq)) return;

                    var end = Math.Min(i + WasmChunkSize, all.Count);
                    for (int j = i; j < end; j++)
                    {
                        var p = all[j];
                        // A product with no index entry never matches.
                        if (!_searchIndexByKatalog.TryGetValue(p.Katalog, out var blob)) continue;

                        bool match = true;
                        for (int k = 0; k < searchWords.Length; k++)
                        {
                            // This is a substring AND match, so word order does not matter.
                            if (!blob.Contains(searchWords[k])) { match = false; break; }
                        }
                        if (match) result.Add(p);
                    }

                    await WaitNextFrameAsync();
                }
            }
            else
            {
                try
                {
                    result = await Task.Run(() =>
                    {
                        ct.ThrowIfCancellationRequested();
                        return source.Where(p =>
                        {
                            // The predicate returns false once cancellation is requested. The
                            // partial list that results is then discarded by the check before
                            // publishing.
                            if (ct.IsCancellationRequested) return false;
                            if (!_searchIndexByKatalog.TryGetValue(p.Katalog, out var blob)) return false;
                            for (int k = 0; k < searchWords.Length; k++)
                                if (!blob.Contains(searchWords[k])) return false;
                            return true;
                        }).ToList();
                    }, ct);
                }
                catch (OperationCanceledException)
                {
                    // něco nového přišlo → nech poslední paint na tom novém
                    return;
                }
            }

            // This check is repeated because the search may have gone stale during the awaits.
            if (ct.IsCancellationRequested || (runSeq != -1 && runSeq != _searchSeq)) return;

            _PageState.LIST_FilteredProductItems = new ObservableCollection<ProductItem>(result);
            await InvokeAsync(StateHasChanged);
        }
    }
}
