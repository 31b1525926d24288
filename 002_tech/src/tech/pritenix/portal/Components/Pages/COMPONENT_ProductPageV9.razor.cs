/*
 * Drives a product list page. On init it copies into the page state those products from
 * _globalData whose BitFilterUnlimited bit at index _FiltracniBit is set, builds a search index
 * keyed by catalog, applies the filter, and subscribes to _globalData property changes, which
 * Dispose removes. Typing goes through a debounced, cancellable path that shares _searchCts and
 * the _searchSeq counter with the plain ApplyFilterAsync overload, so every filter run carries its
 * own sequence number. File actions build a cache name from FileItem fields, download the file
 * when it is missing, pass the bytes through U.DecryptBytes_AES256 and U.UnzipArchive, and then
 * either open the result with the shell or turn it into a data URL for previews. Grid callbacks
 * keep SELECTED_ProductItem and detail rows in step with row selection and pick row CSS classes
 * from Poradi.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using Syncfusion.Blazor.Grids;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Syncfusion.Blazor.Inputs;
using Syncfusion.Blazor.Popups;
using Syncfusion.Licensing;
using tech.pritenix.portal.Components;
using tech.pritenix.portal.Components.Pages;
using PRITENIX;
using PRITENIX.DATA;
using ReturnValues = PRITENIX.ReturnValues;
using System.Diagnostics;

namespace tech.pritenix.portal.Components.Pages
{
    public partial class COMPONENT_ProductPageV9<TPageState> : ProductFunctionsComponentWithUnitChange 
        where TPageState : IPage_default_product_base
    {
        /// <summary>
        /// Holds the token source of the search run that is waiting or filtering now; a newer
        /// keystroke swaps it out and cancels it, and the run that owns it clears the field in its
        /// finally block.
        /// </summary>
        private CancellationTokenSource? _searchCts;
        private int _searchSeq; // “poslední spuštění hledání” tikač

        /// <summary>
        /// Null until the grid is rendered, which is why ResetGridOrder and OnGlobalDataChanged
        /// check it before use.
        /// </summary>
        private Syncfusion.Blazor.Grids.SfGrid<ProductItem>? GRID_List;

        /// <summary>
        /// Shared page state from the parent; when it is null, OnInitializedAsync returns at once
        /// and loads nothing.
        /// </summary>
        [Parameter] public TPageState? _PageState { get; set; }

        /// <summary>
        /// Makes OnAfterRenderAsync focus the search box once, on the first render after loading
        /// ends, not on every later render.
        /// </summary>
        private bool _searchFocusedOnce;
        /// <summary>
        /// Read from _globalData on every access, so a HasAkcniCeny change takes effect once
        /// OnGlobalDataChanged refreshes the grid columns.
        /// </summary>
        private bool ShowAkceColumn => _globalData.HasAkcniCeny;


        protected override async Task OnInitializedAsync()
        {
            // Without page state, neither the data nor the event handler is set up, and removing a
            // handler that was never added in Dispose does nothing.
            if (_PageState == null) return;

            // Each visit starts with an empty search text and no selected product.
            _PageState.SearchText = string.Empty;
            if (_PageState.SELECTED_ProductItem != null)
                _PageState.SELECTED_ProductItem = null;

            IsLoading = true;
            IsLoading = true;
            // Renders the loading state and yields so it can appear before the list is built.
            await InvokeAsync(StateHasChanged);
            await Task.Yield();

            // Data je už v GlobalData — jen kopíruj reference (instant)
            _PageState.LIST_ProductItems = new ObservableCollection<ProductItem>(
                _globalData.Products?
                    .Where(product => product.BitFilterUnlimited[(int)_FiltracniBit])
                ?? Enumerable.Empty<ProductItem>()
            );
            // The index is keyed by Katalog, so ToDictionary throws if two filtered products share
            // a catalog or one has a null Katalog; only the shorter field set is indexed here.
            BuildSearchIndex(_PageState.LIST_ProductItems);
            // Uses the parameterless overload: a fresh sequence number and no cancellation.
            await ApplyFilterAsync();

            IsLoading = false;
            await InvokeAsync(StateHasChanged);
            // Subscribed only after the list is loaded and rendered.
            _globalData.PropertyChanged += OnGlobalDataChanged;
        }



        /// <summary>
        /// Has1 to Has5 and Has3A to Has3C each test whether an OznaceniItem has non-blank text in
        /// one group of fields; a null item counts as having none.
        /// </summary>
        private static bool Has1(OznaceniItem it)
            => it != null && (!string.IsNullOrWhiteSpace(it.MDB_OZNACENI_OP1) || !string.IsNullOrWhiteSpace(it.MDB_OZNACENI_OP2));

        private static bool Has2(OznaceniItem it)
            => it != null && !string.IsNullOrWhiteSpace(it.MDB_OZNACENI_POVRCH);

        private static bool Has3A(OznaceniItem it)
            => it != null && (!string.IsNullOrWhiteSpace(it.MDB_OZNACENI_SVAH1) || !string.IsNullOrWhiteSpace(it.MDB_OZNACENI_SVAH2));

        private static bool Has3B(OznaceniItem it)
            => it != null && !string.IsNullOrWhiteSpace(it.MDB_OZNACENI_OKRAJ1);

        private static bool Has3C(OznaceniItem it)
            => it != null && !string.IsNullOrWhiteSpace(it.MDB_OZNACENI_OKRAJ2);

        private static bool Has3(OznaceniItem it)
            => Has3A(it) || Has3B(it) || Has3C(it);

        private static bool Has4(OznaceniItem it)
            => it != null && !string.IsNullOrWhiteSpace(it.MDB_OZNACENI_VCELY);

        private static bool Has5(OznaceniItem it)
            => it != null && !string.IsNullOrWhiteSpace(it.MDB_OZNACENI_POZEMEK);

        /// <summary>
        /// True when at least one group is filled; because every group already checks for null, a
        /// null item gives false.
        /// </summary>
        private static bool HasAnyRegulatory(OznaceniItem it) =>
            Has1(it) || Has2(it) || Has3(it) || Has4(it) || Has5(it);

        /// <summary>
        /// Blank input gives an empty string. Otherwise the trimmed text comes back unchanged if it
        /// holds a letter or ends with m, and gets " m" appended if not. Example: " 5 " becomes "5
        /// m", while "5 m" and "ca 5" stay as they are.
        /// </summary>
        private static string M(string? s)
        {
            if (string.IsNullOrWhiteSpace(s))
                return string.Empty;

            var trimmed = s.Trim();
            bool hasLetter = trimmed.Any(char.IsLetter);
            bool endsWithM = trimmed.EndsWith("m", StringComparison.OrdinalIgnoreCase);

            // bez jednotky doplň metry
            if (!(hasLetter | endsWithM))
                return trimmed + " m";

            return trimmed;
        }

        /// <summary>
        /// Joins up to two labelled values with " · ". With only OP2 filled, the result is
        /// "povrchové: " plus OP2; with neither filled, it is an empty string.
        /// </summary>
        private static string ChipVal1(OznaceniItem? it)
        {
            var parts = new List<string>();
            if (!string.IsNullOrWhiteSpace(it?.MDB_OZNACENI_OP1))
                parts.Add("podzemní: " + it.MDB_OZNACENI_OP1);
            if (!string.IsNullOrWhiteSpace(it?.MDB_OZNACENI_OP2))
                parts.Add("povrchové: " + it.MDB_OZNACENI_OP2);

            return string.Join(" · ", parts);
        }

        private static string ChipVal2(OznaceniItem? it)
        {
            // Returns empty for a blank value so the caller can append the result directly;
            // otherwise "10" gives ": 10 m" through M.
            if (string.IsNullOrWhiteSpace(it?.MDB_OZNACENI_POVRCH))
                return string.Empty;

            return ": " + M(it.MDB_OZNACENI_POVRCH);
        }


        // --- Práce s indexem ---
        private void BuildSearchIndex(IEnumerable<ProductItem> items)
        {
            // Replaces the whole index. Each value is the product name, maker name, catalog,
            // biological function and active ingredient text joined by single spaces, with missing
            // parts as empty strings.
            _searchIndexByKatalog = (items ?? Enumerable.Empty<ProductItem>())
               .Where(p => p != null)
               .ToDictionary(
                   p => p.Katalog!,
                   p =>
                   {
                       // Akceptuj null/empty v každé části
                       var parts = new[]
                       {
            p?.Pripravek ?? "",
            p?.VyrobceItem?.Name ?? "",
            p?.Katalog ?? "",
            p?.BiologickaFunkcePlnyText ?? "",
            p?.UcinnaLatkaPlnyText ?? ""
        };
                       // Both index builders pass their text through U.RemoveDiacritics and then
                       // ToLowerInvariant, so entries from either builder are normalized the same
                       // way.
                       return U.RemoveDiacritics(string.Join(' ', parts)).ToLowerInvariant();
                   }
               );
        }

        private void BuildSearchIndexFull(IEnumerable<ProductItem> items)
        {
            // Same key rules as BuildSearchIndex, but each value also covers form, packaging,
            // availability, permit holder, every PouzitiItem's text fields, and every
            // OznaceniItem's fields including its nested PouzitiItems.
            _searchIndexByKatalog =
                (items ?? Enumerable.Empty<ProductItem>())
                .Where(p => p != null)
                .ToDictionary(
                    p => p.Katalog!,
                    p =>
                    {
                        // ---- Produkt: to samé jako dřív
                        var productParts = new[]
                        {
            p?.Pripravek ?? "",
            p?.VyrobceItem?.Name ?? "",
            p?.Katalog ?? "",
            p?.FormaItem?.Name ?? "",
            p?.Baleni ?? "",
            p?.Dostupnost ?? "",
            p?.BiologickaFunkcePlnyText ?? "",
            p?.UcinnaLatkaPlnyText ?? "",
            p?.DrzitelPovoleniItem?.Name ?? ""
        };
                        var productText = string.Join(' ', productParts);

                        // ---- Použití: texty
                        var pouziti = p?.PouzitiItems != null
                            ? string.Join(" ",
                                p.PouzitiItems.Select(pi =>
                                {
                                    // A null PouzitiItems list contributes an empty string, so the
                                    // final join still has its three segments.
                                    var fields = new[]
                                    {
                        pi.MDB_Pouziti_NazPriprU ?? "",
                        pi.MDB_Pouziti_Plodina   ?? "",
                        pi.MDB_Pouziti_SkodCin   ?? "",
                        pi.MDB_Pouziti_Davkovani ?? "",
                        pi.MDB_Pouziti_OchrLh    ?? "",
                        pi.MDB_Pouziti_Poznamka  ?? ""
                    };
                                    return string.Join(' ', fields);
                                }))
                            : "";

                        // ---- Označení: texty
                        var oznaceni = p?.OznaceniItems != null
                            ? string.Join(" ",
                                p.OznaceniItems.Select(oz =>
                                {
                                    // Eleven label fields plus the joined text of the label's own
                                    // PouzitiItems, so a term that appears only inside a label's
                                    // usage still matches this product.
                                    var fields = new[]
                                    {
                        oz.MDB_OZNACENI_NAZPRIPRU ?? "",
                        oz.MDB_OZNACENI_PLODINA   ?? "",
                        oz.MDB_OZNACENI_OP1       ?? "",
                        oz.MDB_OZNACENI_OP2       ?? "",
                        oz.MDB_OZNACENI_POVRCH    ?? "",
                        oz.MDB_OZNACENI_SVAH1     ?? "",
                        oz.MDB_OZNACENI_SVAH2     ?? "",
                        oz.MDB_OZNACENI_OKRAJ1    ?? "",
                        oz.MDB_OZNACENI_OKRAJ2    ?? "",
                        oz.MDB_OZNACENI_VCELY     ?? "",
                        oz.MDB_OZNACENI_POZEMEK   ?? "",
                        // vnitřní Pouziti v Označení:
                        oz.PouzitiItems != null
                            ? string.Join(" ",
                                oz.PouzitiItems.Select(pi =>
                                {
                                    var f = new[]
                                    {
                                        pi.MDB_Pouziti_NazPriprU ?? "",
                                        pi.MDB_Pouziti_Plodina   ?? "",
                                        pi.MDB_Pouziti_SkodCin   ?? "",
                                        pi.MDB_Pouziti_Davkovani ?? "",
                                        pi.MDB_Pouziti_OchrLh    ?? "",
                                        pi.MDB_Pouziti_Poznamka  ?? ""
                                    };
                                    return string.Join(' ', f);
                                }))
                            : ""
                                    };
                                    return string.Join(' ', fields);
                                }))
                            : "";

                        // ---- Spojit ze všeho
                        var fullText = string.Join(' ', productText, pouziti, oznaceni);
                        var searchableFileld = U.RemoveDiacritics(fullText).ToLowerInvariant();

                        return searchableFileld;
                    }
                );
        }


        private Task ApplyFilterAsync()
        {
            // Increments _searchSeq just as a keystroke does, so every filter run, debounced or
            // not, gets its own increasing number; a newer keystroke cannot cancel this run.
            return ApplyFilterAsync(CancellationToken.None, Interlocked.Increment(ref _searchSeq));
        }
 
        private async Task FilterGridSyncFusionAsync(InputEventArgs args)
        {
            // Stored before the debounce, so the page state holds the latest input even when this
            // run is cancelled.
            _PageState.SearchText = args.Value?.ToString() ?? string.Empty;

            var cts = new CancellationTokenSource();
            // vytrhni předchozí a znič jej, abychom nepustili dva současné filtery
            var old = Interlocked.Exchange(ref _searchCts, cts);
            // Only cancels the previous source; that run disposes it in its own finally block.
            old?.Cancel();

            // Example: three keystrokes within _searchDebounce of each other get numbers n+1, n+2
            // and n+3; the first two are cancelled during the delay, and only n+3 reaches
            // ApplyFilterAsync.
            var mySeq = Interlocked.Increment(ref _searchSeq);
            try
            {
                var token = cts.Token;
                // Debounce: the filter runs only if no newer keystroke cancels this token during
                // _searchDebounce.
                await Task.Delay(_searchDebounce, token);
                await ApplyFilterAsync(token, mySeq);
            }
            catch (TaskCanceledException) { /* dejme tichý cancel */ }
            finally
            {
                // Clears the shared field only if it still points to this run's source, so a newer
                // run's source is not lost.
                if (_searchCts == cts) _searchCts = null;
                cts.Dispose();
            }
        }

        /// <summary>
        /// The cache name joins FileType, OriginalName, Sequence and MD5Content with underscores,
        /// e.g. ETIKE, x, 2, ab gives "ETIKE_x_2_ab", so new content under a new MD5 gets a new
        /// cache file. A missing file is downloaded along with its MD5 value.
        /// </summary>
        public async Task DownloadAndOpenFileItem(FileItem? item)
        {
            if (item == null) return;

            var fileItem = item;
            var directory = _pathService.getFILESDirectory();
            var fileName = $"{fileItem.FileType}_{fileItem.OriginalName}_{fileItem.Sequence}_{fileItem.MD5Content}";

            var sFilePAthAndNAme = Path.Combine(directory, fileName);

            if (!File.Exists(sFilePAthAndNAme))
            {
                var result = await _globalData.DownloadFileFromWeb_WITHMD5_2_Async(fileName, sFilePAthAndNAme, fileItem.MD5Content);

                // A failed download shows an error toast; the existence check below then decides
                // whether anything is opened.
                if (result.Result == ReturnValues.ResultEnum__OK_Error.ERROR)
                    _toastService.ShowToast("Chyba", "Nepovedlo se získat soubor, zkuste to později!");
            }

            var tempDirectory = _pathService.getTempDirectory();
            string tempPath;
            // ETIKE files are written as dokument.pdf and all other types as dokument.jpg, and the
            // extension decides which program the shell opens.
            if (item.FileType == "ETIKE")
            {
                tempPath = Path.Combine(tempDirectory, "dokument.pdf");
            }
            else
            {
                tempPath = Path.Combine(tempDirectory, "dokument.jpg");
            }

            // The key is read from the item's SHA256 hex string and used for the stored bytes
            // before unzipping.
            byte[] key = PRITENIX.Utils.U.HexStringToBytes(fileItem.SHA256);
            if (File.Exists(sFilePAthAndNAme))
            {
                byte[] FileData = PRITENIX.Utils.U.UnzipArchive(PRITENIX.Utils.U.DecryptBytes_AES256(
                    await File.ReadAllBytesAsync(sFilePAthAndNAme), key));
                // The returned path replaces tempPath, so the process opens whatever path
                // WriteTempFileAsync reports.
                tempPath = await PRITENIX.Utils.U.WriteTempFileAsync(tempPath, FileData);
                ProcessStartInfo info = new() { FileName = tempPath, UseShellExecute = true };
                // With UseShellExecute, the operating system picks the program registered for the
                // file's extension.
                Process.Start(info);
            }
            else
            {
                _toastService.ShowToast("INFO", "Soubor zatím není k dispozici, zkuste to později");
            }

            await Task.CompletedTask;
        }

        /// <summary>
        /// Same steps as DownloadAndOpenFileItem, but it always uses the first entry of item.pdf
        /// and writes dokument.pdf; a null or empty pdf list does nothing.
        /// </summary>
        public async Task DownloadPdf(ProductItem? item)
        {
            if (item == null) return;

            if (item.pdf == null || item.pdf.Count == 0) return;

            var fileItem = item.pdf[0]; // Vem první PDF
            var directory = _pathService.getFILESDirectory();
            var fileName = $"{fileItem.FileType}_{fileItem.OriginalName}_{fileItem.Sequence}_{fileItem.MD5Content}";

            var sFilePAthAndNAme = Path.Combine(directory, fileName);

            if (!File.Exists(sFilePAthAndNAme))
            {
                var result = await _globalData.DownloadFileFromWeb_WITHMD5_2_Async(fileName, sFilePAthAndNAme, fileItem.MD5Content);

                if (result.Result == ReturnValues.ResultEnum__OK_Error.ERROR)
                    _toastService.ShowToast("Chyba", "Nepovedlo se získat soubor, zkuste to později!");
            }

            var tempDirectory = _pathService.getTempDirectory();
            var tempPath = Path.Combine(tempDirectory, "dokument.pdf");
            byte[] key = PRITENIX.Utils.U.HexStringToBytes(fileItem.SHA256);
            if (File.Exists(sFilePAthAndNAme))
            {
                byte[] FileData = PRITENIX.Utils.U.UnzipArchive(PRITENIX.Utils.U.DecryptBytes_AES256(await File.ReadAllBytesAsync(sFilePAthAndNAme), key));
                tempPath = await PRITENIX.Utils.U.WriteTempFileAsync(tempPath, FileData);
                ProcessStartInfo info = new() { FileName = tempPath, UseShellExecute = true };
                Process.Start(info);
            }
            else
            {
                _toastService.ShowToast("INFO", "Soubor zatím není k dispozici, zkuste to později");
            }

            await Task.CompletedTask;
        }


        /// <summary>
        /// Reads the same cache file as the open actions, but a failed download returns an empty
        /// string at once. The result looks like "data:image/jpeg;base64,...", with application/pdf
        /// used for ETIKE.
        /// </summary>
        private async Task<string> GetPreviewDataUrl(FileItem? fileItem)
        {
            if (fileItem == null)
                return string.Empty;

            var directory = _pathService.getFILESDirectory();
            var fileName = $"{fileItem.FileType}_{fileItem.OriginalName}_{fileItem.Sequence}_{fileItem.MD5Content}";
            var sFilePAthAndName = Path.Combine(directory, fileName);

            if (!File.Exists(sFilePAthAndName))
            {
                var result = await _globalData.DownloadFileFromWeb_WITHMD5_2_Async(fileName, sFilePAthAndName, fileItem.MD5Content);

                if (result.Result == ReturnValues.ResultEnum__OK_Error.ERROR)
                {
                    _toastService.ShowToast("Chyba", "Nepovedlo se získat soubor, zkuste to později!");
                    return string.Empty;
                }
            }

            var data = await File.ReadAllBytesAsync(sFilePAthAndName);
            var key = PRITENIX.Utils.U.HexStringToBytes(fileItem.SHA256);
            var base64 = Convert.ToBase64String(PRITENIX.Utils.U.UnzipArchive(PRITENIX.Utils.U.DecryptBytes_AES256(data, key)));
            string mime;
            if (fileItem.FileType == "ETIKE")
            {
                mime = "application/pdf";
            }
            else
            {
                mime = "image/jpeg";
            }

            return $"data:{mime};base64,{base64}";
        }


        private async Task LoadPreviewAsync(FileItem? fileItem)
        {
            // PreviewUrls caches by FileItem instance, so an item already present is not fetched
            // again.
            if (fileItem == null || PreviewUrls.ContainsKey(fileItem))
                return;

            var url = await GetPreviewDataUrl(fileItem);
            // An empty result is not stored, so a failed fetch is tried again on the next call.
            if (!string.IsNullOrEmpty(url))
            {
                // Ulož do svého Dictionary/Cache
                PreviewUrls[fileItem] = url;
                await InvokeAsync(StateHasChanged);
            }
        }


        private string GetCssClassForRow(ProductItem? item)
        {
            if (item == null)
                return "";

            return PoradiToCssClass(item.Poradi);
        }

        /// <summary>
        /// Rows match the selection by Katalog, not by reference. Example: with product A selected,
        /// A's row gets highlighted-style and every other row gets its Poradi class.
        /// </summary>
        private string GetCssClassForRowSelected(ProductItem? item, ProductItem? SelectedItem)
        {
            // Pokud není nic vybráno, použij běžný styl
            if (SelectedItem == null)
                return GetCssClassForRow(item);

            if (item == null)
                return "";

            // Pokud je na této řádce vybraný produkt -> highlight
            if (SelectedItem.Katalog == item.Katalog)
                return "highlighted-style";

            // Jinak normální stylování podle Poradi
            return GetCssClassForRow(item);
        }

        /// <summary>
        /// Formats a random value from 0 up to 2.5 as seconds with two decimals, in the current
        /// culture's number format.
        /// </summary>
        private string RandomDelay() => $"{_rnd.NextDouble() * 2.5:F2}s";

        /// <summary>
        /// For each named field, reports whether the non-blank trimmed values differ across items
        /// and, if they don't, the one shared value. Example: "A", "", " A " give (false, "A");
        /// adding "B" gives (true, null). A field with no non-blank value stays (false, null), and
        /// duplicate field names make ToDictionary throw.
        /// </summary>
        private IDictionary<string, (bool, string?)> ComputeFieldInfos(IEnumerable<PouzitiItem>? items, params (string, Func<PouzitiItem, string?>)[] fields)
        {
            // pro každé pole: (hodnoty se liší, společná hodnota)
            var infos = fields.ToDictionary(f => f.Item1, f => (false, (string?)null));
            if (items == null)
                return infos;

            foreach (var item in items)
            {
                foreach (var (name, getter) in fields)
                {
                    // Once a field is marked as differing, it keeps (true, null).
                    var (differs, value) = infos[name];
                    if (differs)
                        continue;

                    // Blank values are skipped, so a field filled in only some items still counts
                    // as shared; the comparison below is ordinal and case-sensitive.
                    var current = getter(item)?.Trim();
                    if (string.IsNullOrEmpty(current))
                        continue;

                    if (value == null)
                        infos[name] = (false, current);
                    else if (value != current)
                        infos[name] = (true, null);
                }

                // Stops scanning once every field differs, since no further item can change the
                // result.
                if (infos.Values.All(v => v.Item1))
                    break;
            }

            return infos;
        }

        /// <summary>
        /// Adds only the Poradi-based class; selection highlighting comes from
        /// GetCssClassForRowSelected.
        /// </summary>
        public void RowDataBound(RowDataBoundEventArgs<ProductItem> args) => args.Row.AddClass(GetCssClassForRow(args.Data));

        /// <summary>
        /// After each data bind, every detail row is collapsed, so rows expanded before a refilter
        /// do not stay open.
        /// </summary>
        private async Task OnDataBound() => await GRID_List!.CollapseAllDetailRowAsync();


        /// <summary>
        /// async void because it is an event handler. On a unit or HasAkcniCeny change, it
        /// refreshes the columns before rendering so the grid reads ShowAkceColumn again.
        /// </summary>
        private async void OnGlobalDataChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsConnectedToHub")
            {
                await InvokeAsync(StateHasChanged);
            }
            else if (e.PropertyName == "HasAkcniCeny" || e.PropertyName == "SELECTED_Jednotka")
            {
                // HasAkcniCeny → aktualizace sloupců
                if (GRID_List is not null)
                    await GRID_List.RefreshColumnsAsync();
                await InvokeAsync(StateHasChanged);
            }
        }

        public Task OpenNabidka(ProductItem product)
        {
            // Only sets the product's flag; no render is requested here.
            product.OBJEDNAVKAPOPTAVKA_povolit_nabidku = true;
            return Task.CompletedTask;
        }

        public async Task ResetGridOrder()
        {
            // Before loading finishes the grid does not exist, and the click does nothing.
            if (GRID_List == null) return;

            // The user's sorting is cleared before the default of Poradi then Pripravek is
            // applied, and focus then goes back to the search box.
            await GRID_List.ClearSortingAsync();

            // určeme si defaultní řazení — podle Poradi, pak Pripravek
            var defaultSort = new List<SortColumn>
    {
        new SortColumn { Field = "Poradi", Direction = SortDirection.Ascending },
        new SortColumn { Field = "Pripravek", Direction = SortDirection.Ascending }
    };

            await GRID_List.SortColumnsAsync(defaultSort);

            await FocusSearchAsync();
        }

        public Task ToggleTopTanel()
        {
            // Both toggles flip a flag on the shared page state and do nothing when it is null.
            if (_PageState != null)
                _PageState.IsTopPanelVisible = !_PageState.IsTopPanelVisible;

            return Task.CompletedTask;
        }

        public Task ToggleFooterPanel()
        {
            if (_PageState != null)
                _PageState.IsFooterPanelVisible = !_PageState.IsFooterPanelVisible;

            return Task.CompletedTask;
        }


        /// <summary>
        /// Runs after every render, but because data loads during init, the one focus call happens
        /// on the first render after loading ends, which need not be firstRender.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (!IsLoading && !_searchFocusedOnce)
            {
                _searchFocusedOnce = true;
                await _JSRuntime.InvokeVoidAsync("focusElementById", SearchBoxId);
            }
        }

        /// <summary>
        /// Calls the same JS function as the automatic focus, so it can be used any time, for
        /// example by ResetGridOrder.
        /// </summary>
        public Task FocusSearchAsync() => _JSRuntime.InvokeVoidAsync("focusElementById", SearchBoxId).AsTask();

        public async Task POPTAVKA_Add_Nabidka_Async(ProductItem product, int amount)
        {
            // Every offer change is followed by a non-cancellable filter run with a fresh sequence
            // number.
            await POPTAVKA_ChangeLine_Nabidnout(product, amount);
            await ApplyFilterAsync();
        }

        public async Task POPTAVKA_Set_Nabidka_Async(ProductItem product, int amount)
        {

            await POPTAVKA_SetLine_Nabidnout(product, amount);
            await ApplyFilterAsync();
        }


        public async Task List_OnRowDeselected(RowDeselectEventArgs<ProductItem> args)
        {
            if (args?.Data != null)
            {
                // Toggles the detail row of the deselected product before clearing the selection.
                await GRID_List.ExpandCollapseDetailRowAsync(args.Data);
            }

            _PageState.SELECTED_ProductItem = null;
            await InvokeAsync(StateHasChanged);
        }



        public async Task List_OnRowSelected(RowSelectEventArgs<ProductItem> args)
        {
            if (args?.Data == null) return;

            // Toggles the product's detail row, stores the product as selected and renders before
            // the focus attempt below.
            await GRID_List.ExpandCollapseDetailRowAsync(args.Data);

            _PageState.SELECTED_ProductItem = args.Data;
            await InvokeAsync(StateHasChanged);

            // minimální „nadýchnutí“ vykreslení wrapperu
            await Task.Delay(50);

            // The element id is "numericInput_" followed by Katalog, e.g. numericInput_123 for
            // catalog 123.
            await _JSRuntime.InvokeVoidAsync("focusElementById", "numericInput_" + args.Data.Katalog);



        }

        public void Dispose()
        {
            // Unsubscribes so _globalData stops calling into this component, then cancels any
            // pending search; a second Dispose of the same source by its run is allowed.
            _globalData.PropertyChanged -= OnGlobalDataChanged;
            _searchCts?.Cancel();
            _searchCts?.Dispose();
        }



        /// <summary>
        /// True when the app runs in the browser.
        /// </summary>
        private static bool IsWasm => OperatingSystem.IsBrowser();
        /// <summary>
        /// Both helpers await JS functions by name; WaitIdleAsync passes its timeout straight
        /// through, 16 by default.
        /// </summary>
        private ValueTask WaitNextFrameAsync() => _JSRuntime.InvokeVoidAsync("waitNextFrame");
        private ValueTask WaitIdleAsync(int timeout = 16) => _JSRuntime.InvokeVoidAsync("waitIdle", timeout);

    }
}
