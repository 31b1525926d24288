/*
 * Drives the summary page for orders, inquiries and offers: it builds the page's order and offer
 * lists from the global product set, manages per-item and whole-order notes, and runs the
 * confirmation dialogs through which the OZ and logistics roles send new or modified inquiries and
 * orders. Each send follows the same order: an OTEVRITDIALOG method seeds the shared
 * POWERUSER_Dialog* fields from _PageState. The matching EXECUTE_SEND method copies the edited
 * texts back into _PageState and calls SendInquiry or SendOrder, and its finally block calls the
 * ZAVRIT method, which hides the dialog and writes the dialog texts into _PageState again.
 * Modified sends read the original number before sending and pass it to a NASTAV_*_ODMITNUTA call
 * only after an OK result. A separate generic confirmation dialog holds one pending delegate that
 * runs only on OnConfirmYes, and filter helpers merge new filter states into the shared
 * _Page_Doporucujeme_State before calling ApplyFilterAsync.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.JSInterop;

using PRITENIX;
using PRITENIX.DATA;
using PRITENIX.HUB;

using Sentry;

using static PRITENIX.ENUM.FILTER;

using Syncfusion.Blazor.DropDowns;
using Syncfusion.Blazor.Grids;
using Syncfusion.Blazor.Inputs;
using System.Text.Json;

namespace tech.pritenix.portal.Components.Pages;

using ReturnValues = PRITENIX.ReturnValues;

public partial class Page_T07_SouhrnObjednavkyPoptavkyNabidky : ProductFunctionsComponentWithUnitChange
{

    #region OZ_CONFIRMDIALOG
    /// <summary>
    /// Prepares the shared dialog fields for a new OZ inquiry. The editors start from the OZ public
    /// and internal comments already in _PageState, with null turned into an empty string, so
    /// reopening the dialog shows the last text kept rather than a blank box. Nothing is awaited,
    /// so the method completes synchronously.
    /// </summary>
    private async Task OTEVRITDIALOG_OZ_POPTAVKA_NOVA()
    {
        POWERUSER_DialogHeader = "Odeslání nové poptávky";
        POWERUSER_DialogText = "Chystáte se odeslat novou poptávku. Přidejte případně poznámku:";
        POWERUSER_DialogPlaceholder = "Veřejná poznámka k nové poptávce"; // Placeholder pro textarea

        POWERUSER_DialogComment = _PageState.OBJEDNAVKAPOPTAVKA_vyjadreniOZ ?? string.Empty;
        POWERUSER_DialogCommentInternal = _PageState.OBJEDNAVKAPOPTAVKA_vyjadreniOZinterni ?? string.Empty;
        CONFIRMDIALOG_OZ_POPTAVKA_NOVA_VISIBLE = true;
    }
    /// <summary>
    /// Seeds the dialog exactly as the new-inquiry dialog does and differs only in header, text and
    /// placeholder; what actually differs is the EXECUTE_SEND_OZ_POPTAVKA_MODIFIKOVANA path it
    /// leads to.
    /// </summary>
    private async Task OTEVRITDIALOG_OZ_POPTAVKA_MODIFIKOVANA()
    {
        POWERUSER_DialogHeader = "Odeslání modifikované poptávky";
        POWERUSER_DialogText = "Chystáte se odeslat modifikovanou poptávku. Přidejte případně poznámku:";
        POWERUSER_DialogPlaceholder = "Veřejná poznámka k modifikované poptávce"; // Placeholder pro textarea


        POWERUSER_DialogComment = _PageState.OBJEDNAVKAPOPTAVKA_vyjadreniOZ ?? string.Empty;
        POWERUSER_DialogCommentInternal = _PageState.OBJEDNAVKAPOPTAVKA_vyjadreniOZinterni ?? string.Empty;

        CONFIRMDIALOG_OZ_POPTAVKA_MODIFIKOVANA_VISIBLE = true;
    }
    /// <summary>
    /// The comment fields come from the same OZ fields as the inquiry dialogs, so text kept from
    /// one OZ dialog appears in the next OZ dialog opened, whichever kind it is.
    /// </summary>
    private async Task OTEVRITDIALOG_OZ_OBJEDNAVKA_NOVA()
    {
        POWERUSER_DialogHeader = "Odeslání nové objednávky";
        POWERUSER_DialogText = "Chystáte se odeslat novou objednávku. Přidejte případně poznámku:";
        POWERUSER_DialogPlaceholder = "Veřejná poznámka k nové objednávce"; // Placeholder pro textarea


        POWERUSER_DialogComment = _PageState.OBJEDNAVKAPOPTAVKA_vyjadreniOZ ?? string.Empty;
        POWERUSER_DialogCommentInternal = _PageState.OBJEDNAVKAPOPTAVKA_vyjadreniOZinterni ?? string.Empty;
        CONFIRMDIALOG_OZ_OBJEDNAVKA_NOVA_VISIBLE = true;
    }
    private async Task OTEVRITDIALOG_OZ_OBJEDNAVKA_MODIFIKOVANA()
    {
        POWERUSER_DialogHeader = "Odeslání modifikované objednávky";
        POWERUSER_DialogText = "Chystáte se odeslat modifikovanou objednávku. Přidejte případně poznámku:";
        POWERUSER_DialogPlaceholder = "Veřejná poznámka k modifikované objednávce"; // Placeholder pro textarea
        POWERUSER_DialogComment = _PageState.OBJEDNAVKAPOPTAVKA_vyjadreniOZ ?? string.Empty;
        POWERUSER_DialogCommentInternal = _PageState.OBJEDNAVKAPOPTAVKA_vyjadreniOZinterni ?? string.Empty;
        CONFIRMDIALOG_OZ_OBJEDNAVKA_MODIFIKOVANA_VISIBLE = true;
    }

    /// <summary>
    /// Before a new inquiry is sent, the logistics comments, the OZ date and name and both original
    /// numbers are cleared, so nothing left from an earlier modified or logistics send goes with
    /// it. These steps sit outside the try, so they stay cleared even if the send throws.
    /// </summary>
    private async Task EXECUTE_SEND_OZ_POPTAVKA_NOVA()
    {
        _PageState.OBJEDNAVKAPOPTAVKA_vyjadreniLOGISTIK = string.Empty;
        _PageState.OBJEDNAVKAPOPTAVKA_vyjadreniLOGISTIKinterni = string.Empty;
        _PageState.OBJEDNAVKAPOPTAVKA_datumOZ = null;
        _PageState.OBJEDNAVKAPOPTAVKA_jmenoOZ = string.Empty;
        _PageState.OBJEDNAVKAPOPTAVKA_PuvodniPoptavkaCislo = string.Empty;
        _PageState.OBJEDNAVKAPOPTAVKA_PuvodniObjednavkaCislo = string.Empty;
        try
        {
            // The edited dialog texts are stored in _PageState before SendInquiry is called, so
            // they are in place when the send runs.
            _PageState.OBJEDNAVKAPOPTAVKA_vyjadreniOZ = POWERUSER_DialogComment ?? "";
            _PageState.OBJEDNAVKAPOPTAVKA_vyjadreniOZinterni = POWERUSER_DialogCommentInternal ?? "";
            var result = await SendInquiry();

            // Only an OK result counts as success. Any other result logs an Info-level Sentry
            // message and shows an error toast, while an exception goes to Sentry with no toast;
            // in every case finally closes the dialog.
            if (result.Result == ReturnValues.ResultEnum__OK_Error.OK) { _toastService.ShowToast("INFO", "Připraveno k odeslání"); }
            else { SentrySdk.CaptureMessage("Nepovedlo se uložit objednávku EXECUTE_SEND_OZ_POPTAVKA_NOVA", SentryLevel.Info); _toastService.ShowToast("CHYBA", "Nepovedlo se uložit objednávku"); }
        }
        catch (Exception ex) { SentrySdk.CaptureException(ex); }
        finally { ZAVRIT_DIALOG_OZ_POPTAVKA_NOVA(); }
    }

    /// <summary>
    /// For a modified inquiry, PuvodniObjednavkaCislo is cleared but PuvodniPoptavkaCislo is kept,
    /// because it is read below as the inquiry being replaced.
    /// </summary>
    private async Task EXECUTE_SEND_OZ_POPTAVKA_MODIFIKOVANA()
    {
        _PageState.OBJEDNAVKAPOPTAVKA_vyjadreniLOGISTIK = string.Empty;
        _PageState.OBJEDNAVKAPOPTAVKA_vyjadreniLOGISTIKinterni = string.Empty;
        _PageState.OBJEDNAVKAPOPTAVKA_datumOZ = null;
        _PageState.OBJEDNAVKAPOPTAVKA_jmenoOZ = string.Empty;
        _PageState.OBJEDNAVKAPOPTAVKA_PuvodniObjednavkaCislo = string.Empty;
        try
        {
            

            _PageState.OBJEDNAVKAPOPTAVKA_vyjadreniOZ = POWERUSER_DialogComment ?? "";
            _PageState.OBJEDNAVKAPOPTAVKA_vyjadreniOZinterni = POWERUSER_DialogCommentInternal ?? "";

            // The original inquiry number is read before SendInquiry, so the value handed to
            // NASTAV_OZ_POPTAVKA_ODMITNUTA is the one present when the user confirmed, whatever
            // the send does to page state.
            string spuvodniCislo = _PageState.OBJEDNAVKAPOPTAVKA_PuvodniPoptavkaCislo;

            var result = await SendInquiry();
            if (result.Result == ReturnValues.ResultEnum__OK_Error.OK)
            {
                // The original is passed to NASTAV_OZ_POPTAVKA_ODMITNUTA only after the
                // replacement returned OK, so a failed send leaves it untouched. If that call
                // throws, the success toast is skipped and the exception goes to Sentry.
                await NASTAV_OZ_POPTAVKA_ODMITNUTA(spuvodniCislo);
                _toastService.ShowToast("INFO", "Připraveno k odeslání");
            }
            else
            {
                _toastService.ShowToast("CHYBA", "Nepovedlo se odeslat objednávku");
            }
        }
        catch (Exception ex)
        {
            SentrySdk.CaptureException(ex);
        }
        finally
        {
            ZAVRIT_DIALOG_OZ_POPTAVKA_MODIFIKOVANA();
        }
    }


    /// <summary>
    /// Mirrors the new-inquiry path but sends through SendOrder with no status argument; both
    /// original numbers are cleared first.
    /// </summary>
    private async Task EXECUTE_SEND_OZ_OBJEDNAVKA_NOVA()
    {
        _PageState.OBJEDNAVKAPOPTAVKA_vyjadreniLOGISTIK = string.Empty;
        _PageState.OBJEDNAVKAPOPTAVKA_vyjadreniLOGISTIKinterni = string.Empty;
        _PageState.OBJEDNAVKAPOPTAVKA_datumOZ = null;
        _PageState.OBJEDNAVKAPOPTAVKA_jmenoOZ = string.Empty;
        _PageState.OBJEDNAVKAPOPTAVKA_PuvodniPoptavkaCislo = string.Empty;
        _PageState.OBJEDNAVKAPOPTAVKA_PuvodniObjednavkaCislo = string.Empty;

        try
        {
            

            _PageState.OBJEDNAVKAPOPTAVKA_vyjadreniOZ = POWERUSER_DialogComment ?? "";
            _PageState.OBJEDNAVKAPOPTAVKA_vyjadreniOZinterni = POWERUSER_DialogCommentInternal ?? "";

            var result = await SendOrder();
            if (result.Result == ReturnValues.ResultEnum__OK_Error.OK) { _toastService.ShowToast("INFO", "Připraveno k odeslání"); }
            else { _toastService.ShowToast("CHYBA", "Nepovedlo se odeslat objednávku"); }
        }
        catch (Exception ex) { SentrySdk.CaptureException(ex); }
        finally { ZAVRIT_DIALOG_OZ_OBJEDNAVKA_NOVA(); }
    }


    /// <summary>
    /// A modified OZ order clears only the logistics comments and the OZ date and name. Both
    /// original numbers are kept, and PuvodniObjednavkaCislo is read below.
    /// </summary>
    private async Task EXECUTE_SEND_OZ_OBJEDNAVKA_MODIFIKOVANA()
    {
        _PageState.OBJEDNAVKAPOPTAVKA_vyjadreniLOGISTIK = string.Empty;
        _PageState.OBJEDNAVKAPOPTAVKA_vyjadreniLOGISTIKinterni = string.Empty;
        _PageState.OBJEDNAVKAPOPTAVKA_datumOZ = null;
        _PageState.OBJEDNAVKAPOPTAVKA_jmenoOZ = string.Empty;
        try
        {
            

            _PageState.OBJEDNAVKAPOPTAVKA_vyjadreniOZ = POWERUSER_DialogComment ?? "";
            _PageState.OBJEDNAVKAPOPTAVKA_vyjadreniOZinterni = POWERUSER_DialogCommentInternal ?? "";

            // Captured before SendOrder for the same reason as in the modified-inquiry path.
            string spuvodniCislo = _PageState.OBJEDNAVKAPOPTAVKA_PuvodniObjednavkaCislo;
            var result = await SendOrder();
            if (result.Result == ReturnValues.ResultEnum__OK_Error.OK)
            {
                // Runs only after an OK send, so a failed send never reaches
                // NASTAV_OZ_OBJEDNAVKA_ODMITNUTA for the original order.
                await NASTAV_OZ_OBJEDNAVKA_ODMITNUTA(spuvodniCislo);
                _toastService.ShowToast("INFO", "Připraveno k odeslání"); ;
            }
            else
            {
                _toastService.ShowToast("CHYBA", "Nepovedlo se odeslat objednávku");
            }
        }
        catch (Exception ex)
        {
            SentrySdk.CaptureException(ex);
        }
        finally
        {
            ZAVRIT_DIALOG_OZ_OBJEDNAVKA_MODIFIKOVANA();
        }
    }


    /// <summary>
    /// Called from finally after every send attempt. It hides the dialog, drops the row held for a
    /// note and writes the dialog texts into the OZ fields again. The OZ send paths do not empty
    /// the dialog texts, so the OZ comments stay in _PageState after a successful send and prefill
    /// the next OZ dialog.
    /// </summary>
    private void ZAVRIT_DIALOG_OZ_POPTAVKA_NOVA()
    {
        CONFIRMDIALOG_OZ_POPTAVKA_NOVA_VISIBLE = false;
        SelectedProductItemForNote = null;
        _PageState.OBJEDNAVKAPOPTAVKA_vyjadreniOZ = POWERUSER_DialogComment ?? "";
        _PageState.OBJEDNAVKAPOPTAVKA_vyjadreniOZinterni = POWERUSER_DialogCommentInternal ?? "";
    }

    private void ZAVRIT_DIALOG_OZ_POPTAVKA_MODIFIKOVANA()
    {
        CONFIRMDIALOG_OZ_POPTAVKA_MODIFIKOVANA_VISIBLE = false;
        SelectedProductItemForNote = null;
        _PageState.OBJEDNAVKAPOPTAVKA_vyjadreniOZ = POWERUSER_DialogComment ?? "";
        _PageState.OBJEDNAVKAPOPTAVKA_vyjadreniOZinterni = POWERUSER_DialogCommentInternal ?? "";

    }

    private void ZAVRIT_DIALOG_OZ_OBJEDNAVKA_NOVA()
    {
        CONFIRMDIALOG_OZ_OBJEDNAVKA_NOVA_VISIBLE = false;
        SelectedProductItemForNote = null;
        _PageState.OBJEDNAVKAPOPTAVKA_vyjadreniOZ = POWERUSER_DialogComment ?? "";
        _PageState.OBJEDNAVKAPOPTAVKA_vyjadreniOZinterni = POWERUSER_DialogCommentInternal ?? "";
    }

    /// <summary>
    /// Closes the dialog with the same steps as the other OZ dialogs; only the visibility flag
    /// differs.
    /// </summary>
    private void ZAVRIT_DIALOG_OZ_OBJEDNAVKA_MODIFIKOVANA()
    {
        CONFIRMDIALOG_OZ_OBJEDNAVKA_MODIFIKOVANA_VISIBLE = false;
        SelectedProductItemForNote = null;
        _PageState.OBJEDNAVKAPOPTAVKA_vyjadreniOZ = POWERUSER_DialogComment ?? "";
        _PageState.OBJEDNAVKAPOPTAVKA_vyjadreniOZinterni = POWERUSER_DialogCommentInternal ?? "";
    }
    #endregion
    #region Logistik_CONFIRMDIALOG
    /// <summary>
    /// Logistics dialogs seed from the LOGISTIK comment fields, which are kept apart from the OZ
    /// fields, so each role edits its own public and internal notes.
    /// </summary>
    private async Task OTEVRITDIALOG_LOGISTIK_OBJEDNAVKA_NOVA()
    {
        POWERUSER_DialogHeader = "Odeslání nové objednávky";
        POWERUSER_DialogText = "Chystáte se odeslat novou objednávku. Přidejte případně poznámku:";
        POWERUSER_DialogPlaceholder = "Veřejná poznámka k nové objednávce"; // Placeholder pro textarea
        POWERUSER_DialogComment = _PageState.OBJEDNAVKAPOPTAVKA_vyjadreniLOGISTIK ?? string.Empty;
        POWERUSER_DialogCommentInternal = _PageState.OBJEDNAVKAPOPTAVKA_vyjadreniLOGISTIKinterni ?? string.Empty;
        CONFIRMDIALOG_LOGISTIK_OBJEDNAVKA_NOVA_VISIBLE = true;
    }

    private async Task OTEVRITDIALOG_LOGISTIK_OBJEDNAVKA_MODIFIKOVANA()
    {
        POWERUSER_DialogHeader = "Odeslání modifikované objednávky";
        POWERUSER_DialogText = "Chystáte se odeslat modifikovanou objednávku. Přidejte případně poznámku:";
        POWERUSER_DialogPlaceholder = "Veřejná poznámka k modifikované objednávce"; // Placeholder pro textarea
        POWERUSER_DialogComment = _PageState.OBJEDNAVKAPOPTAVKA_vyjadreniLOGISTIK ?? string.Empty;
        POWERUSER_DialogCommentInternal = _PageState.OBJEDNAVKAPOPTAVKA_vyjadreniLOGISTIKinterni ?? string.Empty;
        CONFIRMDIALOG_LOGISTIK_OBJEDNAVKA_MODIFIKOVANA_VISIBLE = true;
    }




    /// <summary>
    /// For a new logistics order, the OZ comments, the OZ date and name and both original numbers
    /// are cleared first. The logistics texts are then stored and the order is sent with
    /// OrderStatus.newOrderLogistik instead of the default used by the OZ paths.
    /// </summary>
    private async Task EXECUTE_SEND_LOGISTIK_OBJEDNAVKA_NOVA()
    {
        _PageState.OBJEDNAVKAPOPTAVKA_vyjadreniOZ = string.Empty;
        _PageState.OBJEDNAVKAPOPTAVKA_vyjadreniOZinterni = string.Empty;
        _PageState.OBJEDNAVKAPOPTAVKA_datumOZ = null;
        _PageState.OBJEDNAVKAPOPTAVKA_jmenoOZ = string.Empty;
        _PageState.OBJEDNAVKAPOPTAVKA_PuvodniPoptavkaCislo = string.Empty;
        _PageState.OBJEDNAVKAPOPTAVKA_PuvodniObjednavkaCislo = string.Empty;
        try
        {
            _PageState.OBJEDNAVKAPOPTAVKA_vyjadreniLOGISTIK = POWERUSER_DialogComment ?? "";
            _PageState.OBJEDNAVKAPOPTAVKA_vyjadreniLOGISTIKinterni = POWERUSER_DialogCommentInternal ?? "";
            var result = await SendOrder(OrderStatus.newOrderLogistik);
            if (result.Result == ReturnValues.ResultEnum__OK_Error.OK)
            {
                _toastService.ShowToast("INFO", "Připraveno k odeslání");
                // The dialog texts are emptied on success because finally then calls
                // ZAVRIT_DIALOG_LOGISTIK_OBJEDNAVKA_NOVA, which copies them into _PageState. After
                // an OK send both LOGISTIK fields therefore end up empty, while after a failure
                // they keep the typed text for the next attempt.
                POWERUSER_DialogComment = string.Empty;
                POWERUSER_DialogCommentInternal = string.Empty;
            }
            else { _toastService.ShowToast("CHYBA", "Nepovedlo se odeslat objednávku"); }
        }
        catch (Exception ex) { SentrySdk.CaptureException(ex); }
        finally { ZAVRIT_DIALOG_LOGISTIK_OBJEDNAVKA_NOVA(); }
    }

    /// <summary>
    /// A modified logistics order clears nothing beforehand, so the OZ fields and
    /// PuvodniObjednavkaCislo are still in page state. The number is read before sending and passed
    /// to NASTAV_LOGISTIK_OBJEDNAVKA_ODMITNUTA only after an OK result.
    /// </summary>
    private async Task EXECUTE_SEND_LOGISTIK_OBJEDNAVKA_MODIFIKOVANA()
    {
        try
        {
            _PageState.OBJEDNAVKAPOPTAVKA_vyjadreniLOGISTIK = POWERUSER_DialogComment ?? "";
            _PageState.OBJEDNAVKAPOPTAVKA_vyjadreniLOGISTIKinterni = POWERUSER_DialogCommentInternal ?? "";

            string spuvodniObjednavkaCislo = _PageState.OBJEDNAVKAPOPTAVKA_PuvodniObjednavkaCislo;

            var result = await SendOrder(OrderStatus.newOrderLogistik);
            if (result.Result == ReturnValues.ResultEnum__OK_Error.OK)
            {
                await NASTAV_LOGISTIK_OBJEDNAVKA_ODMITNUTA(spuvodniObjednavkaCislo);
                _toastService.ShowToast("INFO", "Připraveno k odeslání");
                // As in the new-order path, the texts are emptied here so that the closing method
                // writes empty logistics comments into _PageState after success.
                POWERUSER_DialogComment = string.Empty;
                POWERUSER_DialogCommentInternal = string.Empty;
            }
            else { _toastService.ShowToast("CHYBA", "Nepovedlo se odeslat objednávku"); }
        }
        catch (Exception ex) { SentrySdk.CaptureException(ex); }
        finally { ZAVRIT_DIALOG_LOGISTIK_OBJEDNAVKA_MODIFIKOVANA(); }
    }

    /// <summary>
    /// Hides the logistics dialog and copies the current dialog texts into the LOGISTIK fields;
    /// whether those texts are empty depends on the send result set above.
    /// </summary>
    private void ZAVRIT_DIALOG_LOGISTIK_OBJEDNAVKA_NOVA()
    {
        CONFIRMDIALOG_LOGISTIK_OBJEDNAVKA_NOVA_VISIBLE = false;
        SelectedProductItemForNote = null;
        _PageState.OBJEDNAVKAPOPTAVKA_vyjadreniLOGISTIK = POWERUSER_DialogComment ?? "";
        _PageState.OBJEDNAVKAPOPTAVKA_vyjadreniLOGISTIKinterni = POWERUSER_DialogCommentInternal ?? "";
    }

    private void ZAVRIT_DIALOG_LOGISTIK_OBJEDNAVKA_MODIFIKOVANA()
    {
        CONFIRMDIALOG_LOGISTIK_OBJEDNAVKA_MODIFIKOVANA_VISIBLE = false;
        SelectedProductItemForNote = null;
        _PageState.OBJEDNAVKAPOPTAVKA_vyjadreniLOGISTIK = POWERUSER_DialogComment ?? "";
        _PageState.OBJEDNAVKAPOPTAVKA_vyjadreniLOGISTIKinterni = POWERUSER_DialogCommentInternal ?? "";
    }
    #endregion
    #region dialog
    /// <summary>
    /// Zobrazí dialog se zprávou a tlačítky pro potvrzení a zrušení akce.
    /// </summary>
    /// <param name="action">Akce, která se provede po potvrzení.</param>
    /// <param name="message">Zpráva zobrazená v dialogu.</param>
    private void OpenConfirmationDialog(Func<Task> action, string message)
    {
        // Only one action can wait at a time, so opening the dialog again replaces any pending
        // action that was neither confirmed nor cancelled.
        confirmationMessage = message;
        isConfirmationDialogVisible = true;
        _pendingActionAsync = action;
    }

    /// <summary>
    /// Zobrazí dialog pro potvrzení akce s parametrem.
    /// </summary>
    /// <typeparam name="T">Typ parametru akce.</typeparam>
    /// <param name="action">Akce, která se provede po potvrzení.</param>
    /// <param name="param">Parametr pro akci.</param>
    /// <param name="message">Zpráva zobrazená v dialogu.</param>
    private void OpenConfirmationDialog<T>(Func<T, Task> action, T param, string message)
    {
        confirmationMessage = message;
        isConfirmationDialogVisible = true;
        // The lambda captures param now, so the action later runs with this value even if the
        // caller's variable changes before the user confirms.
        _pendingActionAsync = () => action(param);
    }

    /// <summary>
    /// Provede akci po potvrzení dialogu a zavře dialog.
    /// Pokud dojde k chybě během provádění akce, chyba je zachycena a zalogována.
    /// </summary>
    private async Task OnConfirmYes()
    {
        isConfirmationDialogVisible = false;
        // The pending action is moved into a local and the field is nulled before awaiting. A
        // second OnConfirmYes while it runs therefore finds nothing to run, and an action that
        // opens a new confirmation keeps that new pending action instead of having it wiped
        // afterwards.
        var currentAction = _pendingActionAsync;
        _pendingActionAsync = null;

        if (currentAction != null)
        {
            try
            {
                await currentAction();
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
                // Unlike the send paths, a failure here shows the exception message to the user as
                // well as logging it to Sentry.
                _toastService.ShowToast("CHYBA", ex.Message);
            }
        }
    }

    /// <summary>
    /// Zavře potvrzovací dialog bez provedení akce.
    /// </summary>
    private void CloseConfirmationDialog()
    {
        isConfirmationDialogVisible = false;
        // Clearing the delegate ensures that a later OnConfirmYes does nothing for a cancelled
        // request.
        _pendingActionAsync = null;
    }
    #endregion
    #region OnInitializedAsync

    protected override async Task OnInitializedAsync()
    {
        // Without page state the method returns before loading, so IsLoading is never set and no
        // PropertyChanged handler is attached.
        if (_PageState == null) { return; }
        IsLoading = true;
        // The lists are built inside Task.Run, and the loading flag, re-render and subscription
        // happen only after it finishes.
        await Task.Run(async () =>
        {
            // Products with the isPoptavka bit set in BitFilterUnlimited go to NABIDKA_List, and
            // those with the isObjednavka bit go to OBJEDNAVKAPOPTAVKA_List. A product with both
            // bits appears in both lists, and a null product set gives two empty collections.
            _PageState.NABIDKA_List = new ObservableCollection<ProductItem>(_globalData.Products?.Where(product => product.BitFilterUnlimited[(int)FILTER_BOOLPROPERTYS.isPoptavka]) ?? Enumerable.Empty<ProductItem>());
           _PageState.OBJEDNAVKAPOPTAVKA_List = new ObservableCollection<ProductItem>(_globalData.Products?.Where(product => product.BitFilterUnlimited[(int)FILTER_BOOLPROPERTYS.isObjednavka]) ?? Enumerable.Empty<ProductItem>());

            await ApplyFilterAsync();
        });

        IsLoading = false;
        // Re-renders through InvokeAsync so that the component shows the loaded lists and the
        // cleared loading flag.
        await InvokeAsync(StateHasChanged);
        // The handler is subscribed only after loading, and Dispose removes it. The two must stay
        // paired so that the shared global object does not keep calling into a disposed page.
        _globalData.PropertyChanged += OnGlobalDataChanged;
    }

    #endregion
    /// <summary>
    /// Rows match the selected item by Katalog, not by reference. With a selected Katalog of A1, a
    /// row with Katalog A1 gets highlighted-style and a row with B2 falls back to
    /// GetCssClassForRow. With no selection every row uses the normal style, and a null row gets an
    /// empty class.
    /// </summary>
    private string GetCssClassForRowSelected(ProductItem item, ProductItem SelectedItem)
    {
        if (SelectedItem == null) { return GetCssClassForRow(item); }

        if (item == null) { return ""; }
        if (SelectedItem.Katalog == item.Katalog) { return "highlighted-style"; }
        else
        {
            return GetCssClassForRow(item);
        }
    }
    #region Poznámka
    /// <summary>
    /// Otevře dialog pro poznámku k objednávce.
    /// </summary>
    private void OpenOrderNoteDialog()
    {
        // This mode flag tells SaveNote to write into the order-level note in _PageState rather
        // than into a row.
        IsOrderNote = true;
     EditingNote = _PageState.OBJEDNAVKAPOPTAVKA_USER_poznamka ?? string.Empty;

        NoteDialogHeader = "Poznámka k objednávce";
        NoteDialogPlaceholder = "Zadejte poznámku k objednávce";
        IsNoteDialogVisible = true;
    }

    /// <summary>
    /// Otevře dialog pro poznámku k položce.
    /// </summary>
    /// <param name="item">Položka, ke které se připojuje poznámka.</param>
    private void OpenRowNoteDialog(ProductItem item)
    {
        IsOrderNote = false;
        // The row is held until SaveNote or CloseNoteDialog runs; every ZAVRIT dialog method also
        // clears it.
        SelectedProductItemForNote = item;
        EditingNote = item.OBJEDNAVKAPOPTAVKA_Poznamka ?? string.Empty;

        NoteDialogHeader = "Poznámka k položce";
        NoteDialogPlaceholder = "Zadejte poznámku k položce";
        IsNoteDialogVisible = true;
    }

    /// <summary>
    /// Uloží poznámku podle režimu dialogu.
    /// </summary>
    private void SaveNote()
    {
        // In row mode with no held row the edited text is discarded, and the dialog closes either
        // way.
        if (IsOrderNote)
        {
            _PageState.OBJEDNAVKAPOPTAVKA_USER_poznamka = EditingNote;
        }
        else if (SelectedProductItemForNote != null)
        {
            SelectedProductItemForNote.OBJEDNAVKAPOPTAVKA_Poznamka = EditingNote;
        }
        // Closing resets EditingNote and the held row, so the next open starts from the stored
        // note, not from leftover text.
        CloseNoteDialog();
    }

    /// <summary>
    /// Zavře dialog pro poznámky.
    /// </summary>
    private void CloseNoteDialog()
    {
        IsNoteDialogVisible = false;
        EditingNote = string.Empty;
        SelectedProductItemForNote = null;
    }

    #endregion
    #region Metody pro zpracování akcí tlačítek
    /// <summary>
    /// Nastaví hodnotu OBJEDNAVKAPOPTAVKA_Nabidnout položky na 0.
    /// </summary>
    /// <param name="product">Položka, kterou chceme aktualizovat.</param>
    /// <returns>Dokončený úkol.</returns>
    public async Task NABIDKA_SetZero_Async(ProductItem product )
    {
        if (product != null)
        {
            await POPTAVKA_SetLine_Nabidnout(product, 0);
            // After the offer quantity call, the product leaves each list whose quantity is now
            // zero. With Objednat 3 it stays in OBJEDNAVKAPOPTAVKA_List and leaves NABIDKA_List;
            // with Objednat 0 it leaves both. Removing a product that is not in a list has no
            // effect.
            if  (product.OBJEDNAVKAPOPTAVKA_Objednat == 0)
            {
                _PageState.OBJEDNAVKAPOPTAVKA_List.Remove(product);
            }
            if (product.OBJEDNAVKAPOPTAVKA_Nabidnout == 0)
            {
                _PageState?.NABIDKA_List.Remove(product);
            }
        }
    }

    /// <summary>
    /// Nastaví hodnotu OBJEDNAVKAPOPTAVKA_Objednat položky na 0.
    /// </summary>
    /// <param name="product">Položka, kterou chceme aktualizovat.</param>
    /// <returns>Dokončený úkol.</returns>
    public async Task OBJEDNAVKA_SetZero_Async(ProductItem product )
    {
        if (product != null)
        {
            // Mirrors the offer case for the order quantity: with Nabidnout 2 the product stays in
            // NABIDKA_List and leaves OBJEDNAVKAPOPTAVKA_List.
            await OBJEDNAVKA_SetLine_Objednat(product, 0);
            if (product.OBJEDNAVKAPOPTAVKA_Objednat == 0)
            {
                _PageState.OBJEDNAVKAPOPTAVKA_List.Remove(product);
            }
            if (product.OBJEDNAVKAPOPTAVKA_Nabidnout == 0)
            {
                _PageState?.NABIDKA_List.Remove(product);
            }
        }
    }

    /// <summary>
    /// Povolí poptávku u daného produktu.
    /// </summary>
    /// <param name="product">Položka, pro kterou se povoluje poptávka.</param>
    /// <returns>Dokončený úkol.</returns>
    public Task OpenPoptavka( ProductItem product)
    {
        // Only sets the flag on the product; nothing is saved or re-filtered here.
        product.OBJEDNAVKAPOPTAVKA_povolit_poptavku = true;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Povolí nabídku u daného produktu.
    /// </summary>
    /// <param name="product">Položka, pro kterou se povoluje nabídka.</param>
    /// <returns>Dokončený úkol.</returns>
    public Task OpenNabidka( ProductItem product)
    {
        product.OBJEDNAVKAPOPTAVKA_povolit_nabidku = true;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Filtruje grid na základě vstupní události.
    /// </summary>
    /// <param name="args">Argumenty vstupní události.</param>
    private async Task FilterGridSyncFusionAsync(InputEventArgs args)
    {
        // The input arguments are not read, so filtering relies only on state already held
        // elsewhere.
        await ApplyFilterAsync();
    }

    /// <summary>
    /// Reset řazení v GRID_POPOTAVKA_LIST
    /// </summary>
    public async Task ResetGridOrder()
    {
        // Before loading finishes the grid does not exist, and the click does nothing.
        if (GRID_POPOTAVKA_LIST == null) return;

        // Sorting is cleared first so that any user column sort is dropped before the default
        // two-column order is applied.
        await GRID_POPOTAVKA_LIST.ClearSortingAsync();

        // Rows are ordered by Poradi, with ties broken by Pripravek, both ascending. Two rows with
        // Poradi 1 compare by Pripravek, and a row with Poradi 2 comes after both.
        var columnsToSort = new List<SortColumn>
        {
            new SortColumn { Field = "Poradi", Direction = SortDirection.Ascending },
            new SortColumn { Field = "Pripravek", Direction = SortDirection.Ascending }
        };
        await GRID_POPOTAVKA_LIST.SortColumnsAsync(columnsToSort);
    }

    private void OnGlobalDataChanged(object? sender, PropertyChangedEventArgs e)
    {
        
        // Only hub connection changes trigger a re-render; other global property changes are
        // ignored here. The returned task is discarded because the event handler cannot await it.
        if (e.PropertyName == nameof(GlobalData.IsConnectedToHub))
        {
            // Invokace na UI vlákně
            _ = InvokeAsync(StateHasChanged);
        }
    }
    public async Task POPTAVKA_Add_Async(ProductItem product, int amount)
    {
        // Passes the product and amount to ProductITEM_Change_Objednat, then reapplies filtering
        // so the grid can reflect the changed quantity.
        ProductITEM_Change_Objednat(product, amount);
        await  ApplyFilterAsync();
    }


    public async Task DoporucujemeList_OnRowSelected(RowSelectEventArgs<ProductItem> args)
    {
        // The event arguments are not used; the selection is read from the grid itself, and only
        // the first selected record is stored in the shared Doporucujeme state. An empty selection
        // clears the stored item without a re-render.
        var selectedRecords = await GRID_POPOTAVKA_LIST.GetSelectedRecordsAsync();
        if (selectedRecords.Count > 0)
        {
            _globalData._Page_Doporucujeme_State.SELECTED_ProductItem = selectedRecords[0];
            StateHasChanged();
        }
        else
        {
            _globalData._Page_Doporucujeme_State.SELECTED_ProductItem = null;
        }
        
    }
    #endregion

    public void Dispose()
    {
        // Removes the handler added at the end of OnInitializedAsync.
        _globalData.PropertyChanged -= OnGlobalDataChanged;
    }

    private async void OnLocationChanged(object? sender, LocationChangedEventArgs e)
    {
        // Redraws the page through the component's dispatcher after navigation.
        await InvokeAsync(StateHasChanged);
    }
    private async Task ApplyFiltersUniversalAsync(FilterResult filterResult)
    {

        // Aktualizace komplexních filtrů (FilterResult)
        foreach (var filter in filterResult.OrFilters)
        {
            // Incoming Or filters are merged into the shared FilterResult. A non-empty value list
            // replaces the stored entry, an empty one removes its key, and keys missing from the
            // input keep their stored values. For example, stored {A:[x]} merged with input {A:[],
            // B:[y]} gives {B:[y]}.
            if (filter.Value.Count > 0)
            {
                _globalData._Page_Doporucujeme_State.FilterResult.OrFilters[filter.Key] = filter.Value;
            }
            else
            {
                _globalData._Page_Doporucujeme_State.FilterResult.OrFilters.Remove(filter.Key);
            }
        }

        foreach (var filter in filterResult.AndFilters)
        {
            // And filters follow the same rule, with null as the signal to remove: input {K:true,
            // L:null} sets K to true and drops L.
            if (filter.Value.HasValue)
            {
                _globalData._Page_Doporucujeme_State.FilterResult.AndFilters[filter.Key] = filter.Value;
            }
            else
            {
                _globalData._Page_Doporucujeme_State.FilterResult.AndFilters.Remove(filter.Key);
            }
        }


        // Filtering runs once, after both merges.
        await ApplyFilterAsync();
    }

    private async Task ApplyFilterAsync()
    {

        // The body awaits an already completed task, so callers that await it after changing
        // filter state return at once and no work is done here.
        await Task.CompletedTask;

    }


    /// <summary>
    /// Kontroluji zda mají společné bity, tak selected je hned true.
    /// </summary>
    private bool BitwiseAndResultIsNonZero(BitArray bitArray1, BitArray bitArray2)
    {
        // Vytvoření kopie bitArray1, abyste neměnili původní BitArray
        BitArray clonedBitArray = bitArray1.Clone() as BitArray;

        // Provedení bitové AND operace mezi dvěma BitArray objekty
        clonedBitArray?.And(bitArray2);

        // Ověřte, zda výsledek je větší než 0 (zda existuje alespoň 1)
        return clonedBitArray?.OfType<bool>().Any(b => b) ?? false;
    }
    /// <summary>
    /// Kontroluji zda se nemají společné bity, tak selected je hned false.
    /// </summary>
    private bool BitwiseAndResultIsZero(BitArray bitArray1, BitArray bitArray2)
    {
        // Vytvoření kopie bitArray1, abyste neměnili původní BitArray
        BitArray clonedBitArray = bitArray1.Clone() as BitArray;

        // Provedení bitové AND operace mezi dvěma BitArray objekty
        clonedBitArray?.And(bitArray2);

        // Ověřte, zda výsledek je roven 0
        return clonedBitArray?.OfType<bool>().All(b => !b) ?? true;
    }


    /// <summary>
    /// Filtruje grid na základě textového vstupu.
    /// </summary>
    /// <param name="e">Argumenty události změny.</param>
    private async Task FilterGridAsync(ChangeEventArgs e)
    {
         // A null event value becomes an empty search text.
         _globalData._Page_Doporucujeme_State.SearchText = e.Value?.ToString() ?? string.Empty;
        await ApplyFilterAsync();
    }
    /// <summary>
    /// Přepíná viditelnost horního panelu.
    /// </summary>
    public Task ToggleTopTanel()
    {
        // With no page state the toggle does nothing and still returns a completed task.
        if (_PageState != null)
        {
            _PageState.IsTopPanelVisible = !_PageState.IsTopPanelVisible;
        }
        return Task.CompletedTask;
    }

    /// <summary>
    /// Aktualizuje globální stavy filtrů na základě nových stavů filtrů.
    /// </summary>
    /// <param name="newFilterStatuses">Nové stavy filtrů.</param>
    /// <param name="globalFilterStatuses">Globální stavy filtrů.</param>
    private void UpdateFilter(Dictionary<string, bool?> newFilterStatuses, Dictionary<string, bool?> globalFilterStatuses)
    {
        // Uses the same merge rule as the And filters: null removes the key, and true or false
        // adds or overwrites it. For example, global {a:true, b:false} with new {a:null, c:false}
        // gives {b:false, c:false}.
        foreach (KeyValuePair<string, bool?> kvp in newFilterStatuses)
        {
            if (!kvp.Value.HasValue)
            {
                if (globalFilterStatuses.ContainsKey(kvp.Key))
                {
                    globalFilterStatuses.Remove(kvp.Key);
                }
            }
            else
            {
                globalFilterStatuses[kvp.Key] = kvp.Value;
            }
        }
    }
}
