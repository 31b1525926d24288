/*
 * Backs a Blazor page that lists products whose BitFilterUnlimited flag 13 is set and keeps the
 * user's choices in a page-state object taken from the injected GlobalData. Initialisation fills
 * the list once, picks a default product, then subscribes to GlobalData change notifications,
 * which Dispose removes again. Combo and grid handlers write the selected product and component
 * into that shared state. Search text is stored as it is typed, and ApplyFilterAsync matches it
 * word by word against LIST_ProductItems to build LIST_FilteredProductItems.
 */
using PRITENIX;
using PRITENIX.DATA;
using PRITENIX.HUB;
using PRITENIX.Service; //BrowserDimension on UnDemand producta BROWSERSERVICE dimensions; 
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.SignalR.Client;
using Syncfusion.Blazor.Buttons;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using PRITENIX.DATA;
using System.Collections.ObjectModel;
using System.Text.Json;
using Syncfusion.Blazor.DropDowns;
using Syncfusion.Blazor.Grids;
using Syncfusion.Blazor.Popups;
using Syncfusion.Blazor.Notifications;
using Syncfusion.Blazor.Inputs;
using static PRITENIX.Service.BrowserSizeService;
using PRITENIX.DATA;

namespace tech.pritenix.portal.Components.Pages
{
    public partial class Page_L3_Balicky_old : ProductFunctionsComponent, IDisposable
    {


        [Inject]
        private SignalRService _signalRService { get; set; }

        [Inject]
        private BrowserSizeService _browserSizeService { get; set; }

        [Inject]
        private GlobalData _globalData { get; set; }        

        [Inject]
        private NavigationManager Navigation { get; set; }

        /// <summary>
        /// Starts empty so the initialisation can tell whether it still has to be filled.
        /// </summary>
        public ObservableCollection<ProductItem> BalickyList { get; set; } = new ObservableCollection<ProductItem>();

        

        private bool IsLoading { get; set; } = true;
        public BrowserDimension dimensions;

        /// <summary>
        /// Holds the same object as _globalData._Page_Balicky_State, so selection, panel visibility
        /// and search text written here are visible to any other code reading that property.
        /// </summary>
        private IPage_Balicky_State _PageState;

        private SfGrid<ProductItem>? GRID_List;
        private SfTextBox? searchBoxRef;

        protected override async Task OnInitializedAsync()
        {
            // Must be assigned before the background block below, which reads and writes
            // SELECTED_ProductItem.
            _PageState = _globalData._Page_Balicky_State;

            IsLoading = true; //zapne se pro prvni zobrazeni stranky

            await Task.Run(() =>
            {
                //inicializace jen pokud je prazdny
                if (BalickyList == null || BalickyList.Count == 0)
                {
                    // A null Products collection yields an empty list instead of an exception; a
                    // list that is already filled is left as it is.
                    BalickyList = new ObservableCollection<ProductItem>( _globalData.Products?.Where(product => product.BitFilterUnlimited[13]) ?? Enumerable.Empty<ProductItem>() );
                }

                // Picks the first listed product only when nothing is selected yet, so an earlier
                // selection in the shared state is kept.
                if (_PageState.SELECTED_ProductItem == null && BalickyList.Count > 0)
                {
                    _PageState.SELECTED_ProductItem = BalickyList[0];
                }
            });



            IsLoading = false;

            // Renders again now that IsLoading is false.
            await InvokeAsync(StateHasChanged);

            // Paired with the unsubscribe in Dispose; without it GlobalData would keep a reference
            // to this component and keep calling it after the page is gone.
            _globalData.PropertyChanged += OnGlobalDataChanged;

        }

        private void OnGlobalDataChanged(object? sender, PropertyChangedEventArgs e)
        {
            // Only these three property names trigger a re-render; nameof gives the bare member
            // name, so it matches whatever object raises it with that name.
            if (e.PropertyName == nameof(GlobalData.IsConnectedToHub) ||
                e.PropertyName == nameof(IPage_Balicky_State.SELECTED_ProductItem) ||
                e.PropertyName == nameof(IPage_Balicky_State.SELECTED_KomponentaItem))
            {
                // InvokeAsync moves the render onto the component's dispatcher, because the event
                // can be raised from another thread.
                InvokeAsync(StateHasChanged);
            }
        }

        private async void OnLocationChanged(object? sender, LocationChangedEventArgs e)
        {
            await InvokeAsync(StateHasChanged);
        }


        public void Dispose()
        {
            _globalData.PropertyChanged -= OnGlobalDataChanged;
        }



        private void ResetQuantity(ProductItem selectedItem)
        {
            if (selectedItem != null)
            {
                // Sets the order quantity to zero and redraws; a null item is ignored.
                selectedItem.OBJEDNAVKAPOPTAVKA_Objednat = 0;
                InvokeAsync(StateHasChanged);
            }
        }

        //event handler pro vyber ProductItem v combobu
        public async void OnValueChange(ChangeEventArgs<string, ProductItem> args)
        {

            if (_PageState != null)
            {
                // The state changes only when the combo reports a different item, which avoids a
                // redundant render.
                if (_PageState?.SELECTED_ProductItem != args.ItemData)
                {
                    _PageState.SELECTED_ProductItem = args.ItemData;
                    // A new product drops the component chosen under the previous one, so both
                    // selections never refer to different products.
                    _PageState.SELECTED_KomponentaItem = null; //vynulovat KompoentaItem
                    await InvokeAsync(StateHasChanged);
                }
            }
        }



        //event handler pro vyber ProductItem v grid
        public async void RowSelecthandler(RowSelectEventArgs<ProductItem> Args)
        {
            // The grid row's ProductItem becomes the selected component; selecting the same row
            // again does nothing.
            if (_PageState.SELECTED_KomponentaItem != Args.Data)
            {
                _PageState.SELECTED_KomponentaItem = Args.Data;
                await InvokeAsync(StateHasChanged);
            }
        }

        public Task ToggleTopTanel()
        {
            if (_PageState != null)
            {
                // Flips the flag and returns a completed task, so the method can serve as a
                // Task-returning handler; with no page state it does nothing.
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

        private async Task FilterGridSyncFusionAsync(InputEventArgs args)
        {
            // Only stores the typed text, with null turned into an empty string; the matching
            // happens in ApplyFilterAsync.
            _PageState.SearchText = args.Value?.ToString() ?? string.Empty;
        }

        private async Task ApplyFilterAsync()
        {
            if (_PageState == null)
                return;

            if (_PageState.SELECTED_ProductItem != null)
            {
                // Clears the product selection so it cannot point at an item the new filter result
                // leaves out.
                _PageState.SELECTED_ProductItem = null; //vynulovat
            }

            if (_PageState == null || _PageState.LIST_ProductItems == null)
            {
                return;
            }

            var filtered = await Task.Run(() =>
            {
                // Where is lazily evaluated, so the matching below runs when the
                // ObservableCollection enumerates the result, not inside this block.
                IEnumerable<ProductItem> query = _PageState.LIST_ProductItems.AsEnumerable();

                // 2) Hledání zadaného textu – rozdělení na slova, bez diakritiky a case-insensitivní
                var split = U.RemoveDiacritics(_PageState?.SearchText)?.ToLowerInvariant();

                // Example: "Roundup  Bayer" gives the words "roundup" and "bayer"; the double
                // space produces no empty word.
                var searchWords = split.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(word => word.ToLowerInvariant());

                // Every word must appear in at least one of the fields, all compared without
                // diacritics and in lower case; with no words, All returns true and every item is
                // kept.
                query = query.Where(p => searchWords.All(word =>
                    U.RemoveDiacritics(p.Pripravek).ToLowerInvariant().Contains(word) ||
                    U.RemoveDiacritics(p.VyrobceItem.Name).ToLowerInvariant().Contains(word) ||
                    U.RemoveDiacritics(p.Katalog).ToLowerInvariant().Contains(word) ||
                    U.RemoveDiacritics(p.FormaItem.Name).ToLowerInvariant().Contains(word) ||
                    U.RemoveDiacritics(p.Baleni).ToLowerInvariant().Contains(word) ||
                    U.RemoveDiacritics(p.Dostupnost).ToLowerInvariant().Contains(word) ||
                    U.RemoveDiacritics(p.BiologickaFunkcePlnyText).ToLowerInvariant().Contains(word) ||
                    U.RemoveDiacritics(p.UcinnaLatkaPlnyText).ToLowerInvariant().Contains(word) ||
                    U.RemoveDiacritics(p.DrzitelPovoleniItem.Name).ToLowerInvariant().Contains(word)
                    ));

                return query;
            });

            // Replaces the filtered collection with a new instance rather than editing the old
            // one.
            _PageState.LIST_FilteredProductItems = new ObservableCollection<ProductItem>(filtered);
            await InvokeAsync(StateHasChanged);
        }
    }
}
