/*
 * Renders a deactivation page by building the render tree in code, and runs a
 * confirm-then-deactivate flow. BuildRenderTree draws the title and a card whose body comes from
 * RenderDeactivateContent. That method reads the component's fields on every render to choose a
 * disabled notice button or an active one, and to show the spinner, the status box and a modal
 * dialog. The active button only opens the dialog. Its confirm handler closes it, re-renders, then
 * calls DeactivateApp, which flags GlobalData, asks SignalRService to deactivate, stores the
 * outcome in message and isError, and re-renders once more.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using PRITENIX.DATA;
using PRITENIX.HUB;
using PRITENIX.ReturnValues;
using PRITENIX.Service;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Cards;
using Syncfusion.Blazor.Popups;
using Syncfusion.Blazor.Spinner;
using tech.pritenix.portal.Components.Layout;

namespace tech.pritenix.portal.Components.Pages
{
    /// <summary>
    /// The route attribute makes the component reachable at /deactivation.
    /// </summary>
    [Route("/deactivation")]
    public class Page_T13_Deactivate : ComponentBase
    {
        [Inject]
        private PRITENIX.Service.ToastService _toastService { get; set; } = null!;
        [Inject]
        private SignalRService _signalRService { get; set; } = null!;

        [Inject]
        private GlobalData _globalData { get; set; } = null!;

        /// <summary>
        /// Assigned by the reference capture at sequence 45 each time the dialog renders; showing
        /// and hiding go through isDialogVisible, not through this reference.
        /// </summary>
        private SfDialog? confirmationDialog;
        /// <summary>
        /// Bound two-way to the dialog's Visible, so closing via the close icon writes false back
        /// through VisibleChanged.
        /// </summary>
        private bool isDialogVisible = false;
        /// <summary>
        /// An empty string hides the status box; any other text is shown through AddContent, so it
        /// is HTML-encoded and exception text cannot inject markup.
        /// </summary>
        private string message = string.Empty;
        /// <summary>
        /// Chooses the red palette (true) or green palette (false) for the status box.
        /// </summary>
        private bool isError = false;
        private bool IsLoading = false;

        // --- vykreslení stránky ---
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers are fixed literals so Blazor's diff can match frames between
            // renders; they must stay constant and must not be computed at runtime.
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Deaktivace aplikace")));
            builder.CloseComponent();

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "page-container");
            builder.AddAttribute(5, "style", "max-width: 800px; margin: 0 auto; padding-top: 30px;");
            builder.OpenComponent<SfCard>(6);
            builder.AddAttribute(7, "CssClass", "e-card");
            builder.AddAttribute(8, "ChildContent", (RenderFragment)(card =>
            {
                card.OpenComponent<CardHeader>(9);
                card.AddAttribute(10, "ChildContent", (RenderFragment)(header =>
                    header.AddMarkupContent(11, "<div class=\"e-card-header-title\" style=\"font-size: 1.5em;\">Deaktivace aplikace</div>")));
                card.CloseComponent();

                card.OpenComponent<CardContent>(12);
                // Passing the method as a RenderFragment makes it run again on each render, so the
                // card always reflects current field values.
                card.AddAttribute(13, "ChildContent", (RenderFragment)RenderDeactivateContent);
                card.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }

        private void RenderDeactivateContent(RenderTreeBuilder content)
        {
            content.AddMarkupContent(0, "<p>Chystáte se deaktivovat aplikaci. Tímto krokem dojde k odpojení a zneplatnění aktuální instalace.</p>");

            // The hub connection flag is read only when this component renders; a change in
            // connection shows up after the next render.
            if (!_globalData.IsConnectedToHub)
            {
                // With no connection, a disabled button with no OnClick serves as a notice, so no
                // deactivation can start from it.
                content.OpenElement(1, "div");
                content.AddAttribute(2, "style", "margin-top: 20px;");
                content.OpenComponent<SfButton>(3);
                content.AddAttribute(4, "Content", "Připojte se k internetu!");
                content.AddAttribute(5, "IsPrimary", true);
                content.AddAttribute(6, "Disabled", true);
                content.AddAttribute(7, "CssClass", "e-danger");
                content.CloseComponent();
                content.CloseElement();
            }
            else
            {
                content.OpenElement(8, "div");
                content.AddAttribute(9, "style", "margin-top: 20px;");
                content.OpenComponent<SfButton>(10);
                content.AddAttribute(11, "Content", "Deaktivovat aplikaci");
                content.AddAttribute(12, "IsPrimary", true);
                content.AddAttribute(13, "CssClass", "e-danger");
                // Because the callback's receiver is this component, Blazor re-renders it after
                // ShowConfirmationDialog returns, and that render opens the dialog.
                content.AddAttribute(14, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowConfirmationDialog));
                content.CloseComponent();
                content.CloseElement();
            }

            if (IsLoading)
            {
                content.OpenElement(15, "div");
                content.AddAttribute(16, "style", "margin-top: 30px; text-align: center;");
                content.OpenComponent<SfSpinner>(17);
                content.AddAttribute(18, "Visible", true);
                content.AddAttribute(19, "Type", SpinnerType.Bootstrap);
                content.CloseComponent();
                content.CloseElement();
            }

            if (!string.IsNullOrEmpty(message))
            {
                content.OpenElement(20, "div");
                content.AddAttribute(21, "class", "e-message");
                // Error messages get a light red background with dark red text; success and info
                // messages get light green with dark green text.
                content.AddAttribute(22, "style", "margin-top: 20px; padding: 10px; border-radius: 5px; background-color:"
                    + (isError ? "#fdecea" : "#e7f3ec") + "; color:" + (isError ? "#a94442" : "#2e7d32") + ";");
                content.AddContent(23, message);
                content.CloseElement();
            }

            // The dialog is rendered every time; only its Visible attribute decides whether it is
            // shown.
            content.OpenComponent<SfDialog>(24);
            content.AddAttribute(25, "Width", "400px");
            content.AddAttribute(26, "IsModal", true);
            content.AddAttribute(27, "ShowCloseIcon", true);
            content.AddAttribute(28, "Header", "Potvrzení deaktivace");
            content.AddAttribute(29, "AllowDragging", false);
            content.AddAttribute(30, "Visible", isDialogVisible);
            content.AddAttribute(31, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => isDialogVisible = value));
            content.AddAttribute(32, "ChildContent", (RenderFragment)(dialog =>
            {
                dialog.OpenComponent<DialogTemplates>(33);
                dialog.AddAttribute(34, "Content", (RenderFragment)(text =>
                    text.AddMarkupContent(35, "<p>Opravdu si přejete deaktivovat aplikaci? Tento krok je nevratný.</p>")));
                dialog.CloseComponent();

                dialog.OpenComponent<DialogButtons>(36);
                dialog.AddAttribute(37, "ChildContent", (RenderFragment)(buttons =>
                {
                    buttons.OpenComponent<DialogButton>(38);
                    buttons.AddAttribute(39, "Content", "Ano, deaktivovat");
                    buttons.AddAttribute(40, "IsPrimary", true);
                    buttons.AddAttribute(41, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnDialogConfirmYes));
                    buttons.CloseComponent();

                    buttons.OpenComponent<DialogButton>(42);
                    buttons.AddAttribute(43, "Content", "Zrušit");
                    buttons.AddAttribute(44, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnDialogConfirmNo));
                    buttons.CloseComponent();
                }));
                dialog.CloseComponent();
            }));
            content.AddComponentReferenceCapture(45, reference => confirmationDialog = (SfDialog)reference);
            content.CloseComponent();
        }

        // --- funkce pro zobrazení dialogu ---
        private void ShowConfirmationDialog()
        {
            // No explicit StateHasChanged is needed here, because the event callback triggers the
            // re-render.
            isDialogVisible = true;
        }

        // --- handlery pro tlačítka v dialogu ---
        private async Task OnDialogConfirmYes()
        {
            // Hiding the dialog and rendering before the deactivation await closes it at once,
            // instead of leaving it open for the whole hub round-trip.
            isDialogVisible = false;
            await InvokeAsync(StateHasChanged);

            // provede samotnou deaktivaci
            await DeactivateApp();
        }

        private async Task OnDialogConfirmNo()
        {
            // This only closes the dialog; no state other than isDialogVisible changes.
            isDialogVisible = false;
            await InvokeAsync(StateHasChanged);
        }

        private async Task DeactivateApp()
        {
            // Connectivity is checked again, since it may have changed after the button was
            // rendered; the toast is the only feedback, and message stays unchanged.
            if (!_globalData.IsConnectedToHub)
            {
                _toastService.ShowToast("CHYBA", "Pro deaktivaci je nutné aktivní připojení k internetu.");
                return;
            }
            // Clears the previous outcome and turns the spinner on before any await.
            IsLoading = true;
            message = string.Empty;
            isError = false;

            try
            {
                // Deactivation runs only when the user mode differs from its type's default value;
                // otherwise the else branch reports that nothing needed doing.
                if (_globalData.MOD_APLIKACE__AppUserMode != default)
                {
                    // Both GlobalData values are set before the hub call and are left as they are
                    // whatever the call returns.
                    _globalData.AppReadyType = PRITENIX.HUB.AppReadyType.DEAKTIVACE;
                    _globalData.FULL_APP_READY_Keys_data = false;

                    // Only ResultEnum__OK_Error.OK counts as success; any other result becomes the
                    // generic error message.
                    var result = await _signalRService.DeactivateClientAsync("activate/");
                    if (result.Result == ResultEnum__OK_Error.OK)
                    {
                        message = "Aplikace byla úspěšně deaktivována.";
                        _toastService.ShowToast("Info", "Deaktivace úspěšná.");
                    }
                    else
                    {
                        message = "Došlo k chybě při deaktivaci.";
                        isError = true;
                    }
                }
                else
                {
                    // This outcome leaves isError false, so it is shown in the green palette.
                    message = "Aplikace není aktivovaná – deaktivace není nutná.";
                }
            }
            catch (Exception ex)
            {
                // The exception text goes straight into message, and AddContent encodes it when
                // rendered.
                message = $"Chyba při deaktivaci: {ex.Message}";
                isError = true;
            }
            finally
            {
                // Running in finally ensures the spinner is cleared and the page re-rendered on
                // success, failure and exception alike; InvokeAsync runs StateHasChanged on the
                // component's dispatcher after the await.
                IsLoading = false;
                await InvokeAsync(StateHasChanged);
            }
        }
    }
}
