/*
 * Holds the page's injected services, the text for two comment dialogs, and handlers that refresh
 * the SignalR client for a company or a user and then re-run the grid filter. Both refresh
 * handlers follow the same order: request a render, await the SignalR refresh, then call
 * ApplyFilterAsync. Any exception from those steps is only written to the console, so the page
 * keeps running. Resetting the grid clears all sorting before applying one ascending sort on
 * Cislo, and the click handlers just forward to page methods.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;
using Syncfusion.Blazor;
using Syncfusion.Blazor.DropDowns;
using Syncfusion.Blazor.Grids;
using Syncfusion.Blazor.Inputs;
using Syncfusion.Blazor.Navigations;
using Syncfusion.Blazor.Notifications;
using Syncfusion.Blazor.Popups;
using System;
using System.Collections.Generic;
using System.Net.WebSockets;
using System.Threading.Tasks;


namespace tech.pritenix.portal.Components.Pages
{
    public partial class Page_T09_ObjednavkyPrehled : ProductFunctionsComponent_v2, IDisposable
    {
        [Inject] private PRITENIX.DATA.StoreDataService _storeDataService { get; set; } = null!;
        [Inject] private PRITENIX.DATA.IPage_ObjednavkaPoptavkaNabidka_State _Page_ObjednavkaPoptavkaNabidka_State { get; set; } = null!;
        [Inject] private PRITENIX.Service.ToastService _toastService { get; set; } = null!;
        [Inject] private PRITENIX.HUB.SignalRService _signalRService { get; set; } = default!;
        [Inject] private PRITENIX.DATA.GlobalData _globalData { get; set; } = default!;
        [Inject] private NavigationManager Navigation { get; set; } = default!;
                
        /// <summary>
        /// Starts true, so the page counts as loading until other code sets it to false.
        /// </summary>
        private bool IsLoading { get; set; } = true;
        //------------
        private string OBJEDNAVKA_id = string.Empty;
        //
        //Vyjádření OZ
        //---------------------------        
        private string OZCommentDialogHeader { get; set; } = "Vyjádření OZ";
        private string OZCommentDialogPlaceholder { get; set; } = "Zadejte vyjádření obchodního zástupce";
        private string OZComment { get; set; } = string.Empty;
        private string OZCommentInterni { get; set; } = string.Empty;

        //Vyjádření LOGISTIK
        //---------------------------        
        private string LOGISTIKCommentDialogHeader { get; set; } = "Vyjádření logistiky";
        private string LOGISTIKCommentDialogPlaceholder { get; set; } = "Zadejte vyjádření logistiky";
        private string LOGISTIKComment { get; set; } = string.Empty;
        private string LOGISTIKCommentInterni { get; set; } = string.Empty;


       

        /// <summary>
        /// A null company returns at once, with no render and no refresh. Otherwise COMPANY_KEY is
        /// sent with a null user key, so the refresh is keyed by company, together with the
        /// navigation target used on success.
        /// </summary>
        public async Task SWITCH_Company_POWERUSER_ONLINE__Async(PRITENIX.DATA.CompanyItem? company, string OnSuccesNAvigateTo)
        {
            if (company == null) return;

            // Queues a render with the current state before the refresh call is awaited.
            await InvokeAsync(StateHasChanged);

            try
            {
                var updatedCompany2 = (await _signalRService.RefreshClientAsync(company.COMPANY_KEY, null, OnSuccesNAvigateTo)).Result;

                // Runs only if the refresh did not throw; an exception skips the filter and only
                // its message is logged.
                await ApplyFilterAsync();


            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

        }

        public async Task REFRESH_Company_USER_ONLINE__Async(PRITENIX.DATA.UserItem? user, string OnSuccesNAvigateTo)
        {
            // Same flow as the company switch, but the company key is null and the user's USER_KEY
            // is passed instead.
            if (user == null) return;

            await InvokeAsync(StateHasChanged);

            try
            {
                var updatedCompany2 = (await _signalRService.RefreshClientAsync(null, user.USER_KEY, OnSuccesNAvigateTo)).Result;

                await ApplyFilterAsync();                

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }


        public async Task ResetGridOrder()
        {
            // Without a grid reference there is nothing to sort, so the reset does nothing.
            if (GRID_List == null)
                return;

            // Clear existing sorted columns
            await GRID_List.ClearSortingAsync();

            // Apply the default sort order
            var defaultSort = new List<SortColumn>
    {
        new SortColumn { Field = "Cislo", Direction = SortDirection.Ascending }
    };

            // Because sorting was cleared first, Cislo ascending is left as the only sort column.
            await GRID_List.SortColumnsAsync(defaultSort);
        }

        private async Task ResetGridOrderClick()
        {
            await ResetGridOrder();
        }
        private Task ToggleTopPanelClick()
        {
            return ToggleTopTanel();
        }
        private Task RefreshCloudDataClick()
        {
            return RefreshCloudData();
        }
    }
}
