/*
 * Turns the current draft into a send-ready snapshot taken from _globalData and submits it as
 * either an inquiry or an order. SendInquiry and SendOrder follow the same steps: build the
 * snapshot, reject it if it is missing or has no product lines, save it through _storeDataService,
 * then ask the SignalR service to check pending items, clear the active order, start a fresh
 * virtual draft and navigate to the matching list page. A failed build or save shows a toast, logs
 * to Sentry and returns ERROR, while an empty item list only returns ERROR.
 */
#pragma warning disable

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Primitives;

using PRITENIX.HUB;
using PRITENIX.ReturnValues;

using Sentry;

using System;
using System.Linq;
using System.Net.Mail;
using System.Threading.Tasks;


namespace tech.pritenix.portal.Components.Pages
{
    public partial class Page_T07_SouhrnObjednavkyPoptavkyNabidky : ProductFunctionsComponentWithUnitChange
    {

        /// <summary>
        /// When usercontact is given, its email and phone go into the snapshot before saving; a
        /// null usercontact leaves the snapshot's own contact fields untouched.
        /// </summary>
        protected async Task<ReturnValue__OK_Error> SendInquiry(UserContactModel usercontact = null)
        {
            ReturnValue_Property__OK_Error<OBJEDNAVKAPOPTAVKA_SEND_State> jsonContent = _globalData.GetActualOrderJSON_TOSEND();
            // A snapshot counts as unusable if the result is ERROR or no object came back, so
            // later steps can dereference OkObject.
            if (jsonContent.Result == ResultEnum__OK_Error.ERROR || jsonContent.OkObject == null)
            {
                _toastService.ShowToast("CHYBA", "Nelze serializovat poptávku při pokusu o odeslání");
                SentrySdk.CaptureMessage($"Nelze serializovat poptávku při pokusu o odeslání", SentryLevel.Fatal);
                return new ReturnValue__OK_Error { Result = ResultEnum__OK_Error.ERROR, Message = "Nelze serializovat poptávku při pokusu o odeslání" };
            }

            // Zajistit, že Product_Details není prázdný
            if (jsonContent.OkObject.ProductDetails.Count <= 0)
                return new ReturnValue__OK_Error { Result = ResultEnum__OK_Error.ERROR, Message = "Neexistují položky poptávky!" };

            // Přidání Email_Firmy_POHODA a Telefon_Firmy_POHODA, pokud není již navázáno
            if (usercontact != null)
            {
                // These two fields are assigned whenever usercontact is non-null, whatever values
                // the snapshot already held.
                jsonContent.OkObject.OBJEDNAVKAPOPTAVKA_Email_Firmy_POHODA = usercontact.Email;
                jsonContent.OkObject.OBJEDNAVKAPOPTAVKA_Telefon_Firmy_POHODA = usercontact.Phone;
            }

            var resSave = await _storeDataService.SaveInquiryAsync(jsonContent.OkObject);

            // Any result other than OK stops the flow before the active order is cleared, so the
            // draft stays in place.
            if (resSave.Result != ResultEnum__OK_Error.OK)
            {
                _toastService.ShowToast("CHYBA", "Nelze uložit poptávku!");
                SentrySdk.CaptureMessage($"Nelze odeslat poptávku - NEPOVEDLO SE ULOŽIT", SentryLevel.Error);
                return new ReturnValue__OK_Error { Result = ResultEnum__OK_Error.ERROR, Message = "Nelze uložit poptávku!" };
            }

            // This runs only after a successful save, and the draft is cleared and replaced by a
            // new virtual inquiry before navigating away.
            await _signalRService.CheckForPendingInquiriesAsync();
            ACTIVEORDER_Clear();
            _globalData.CreateVirtualPoptavka();
            // forceLoad false keeps navigation inside the running app, and replace false adds a
            // browser history entry.
            Navigation.NavigateTo($"/poptavky/", forceLoad: false, replace: false);
            return new ReturnValue__OK_Error() { Result = ResultEnum__OK_Error.OK };
        }


        /// <summary>
        /// The requested state is passed into the snapshot builder; unlike SendInquiry, this method
        /// has no contact override.
        /// </summary>
        protected async Task<ReturnValue__OK_Error> SendOrder(PRITENIX.HUB.OrderStatus state)
        {
            ReturnValue_Property__OK_Error<OBJEDNAVKAPOPTAVKA_SEND_State> stateContent = _globalData.GetActualOrderJSON_TOSEND(state);
            if (stateContent.Result == ResultEnum__OK_Error.ERROR || stateContent.OkObject == null)
            {
                _toastService.ShowToast("CHYBA", "Nelze serializovat objednávku při pokusu o odeslání");
                SentrySdk.CaptureMessage($"Nelze serializovat objednávku při pokusu o odeslání", SentryLevel.Fatal);
                return new ReturnValue__OK_Error { Result = ResultEnum__OK_Error.ERROR, Message = "Nelze serializovat objednávku při pokusu o odeslání" };
            }

            // Zajistit, že Product_Details není prázdný
            if (stateContent.OkObject.ProductDetails.Count <= 0)
                return new ReturnValue__OK_Error { Result = ResultEnum__OK_Error.ERROR, Message = "Neexistují položky objednávky!" };


            var resSave = await _storeDataService.SaveOrderAsync(stateContent.OkObject);

            if (resSave.Result != ResultEnum__OK_Error.OK)
            {
                _toastService.ShowToast("CHYBA", "Nelze uložit objednávku!");
                SentrySdk.CaptureMessage($"Nelze odeslat objednávku - NEPOVEDLO SE ULOŽIT", SentryLevel.Error);
                return new ReturnValue__OK_Error { Result = ResultEnum__OK_Error.ERROR, Message = "Nelze uložit objednávku!" };
            }

            // This mirrors the inquiry path but checks pending orders, creates a virtual order and
            // navigates to the orders list.
            await _signalRService.CheckForPendingOrdersAsync();
            ACTIVEORDER_Clear();
            _globalData.CreateVirtualObjednavka();
            Navigation.NavigateTo($"/objednavky/", forceLoad: false, replace: false);
            return new ReturnValue__OK_Error() { Result = ResultEnum__OK_Error.OK };
        }


    }

}
