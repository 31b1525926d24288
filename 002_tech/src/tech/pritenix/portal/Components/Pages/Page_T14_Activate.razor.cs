/*
 * Runs a two-step activation page: the user enters an e-mail address, the hub sends a code, and
 * the user enters that four-character code to finish. RenderActivateContent reads the component's
 * fields on each render. CanActivate gates the first button, emailSent reveals the code section,
 * and message with isError drives a status box rendered as raw markup. ActivateAppByEmail sends
 * the address through SignalRService and sets emailSent on OK. ActivateByCode sends the code and,
 * on OK, queues navigation through GlobalData on the MAUI main thread. Both handlers finish by
 * re-rendering through InvokeAsync.
 */
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Maui.ApplicationModel;
using PRITENIX.DATA;
using PRITENIX.HUB;
using PRITENIX.ReturnValues;
using PRITENIX.Service;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Cards;
using Syncfusion.Blazor.Inputs;
using Syncfusion.Blazor.Popups;
using Syncfusion.Blazor.Spinner;
using tech.pritenix.portal.Components.Layout;

namespace tech.pritenix.portal.Components.Pages
{
    /// <summary>
    /// The route attribute makes the component reachable at /activate.
    /// </summary>
    [Route("/activate")]
    public class Page_T14_Activate : ComponentBase
    {
        /// <summary>
        /// Kept in sync with the first text box through Value, ValueChanged and ValueExpression.
        /// </summary>
        private string userEmail = string.Empty;
        /// <summary>
        /// Rendered as a MarkupString, so any user input or exception text must be HTML-encoded
        /// before it is put here.
        /// </summary>
        private string message = string.Empty;
        private bool IsLoading = false;
        private bool isError = false;
        /// <summary>
        /// Set to true only after a successful e-mail request and never reset in this class, so
        /// once shown, the code section stays visible.
        /// </summary>
        private bool emailSent = false;
        /// <summary>
        /// Must be exactly 4 characters before the code button is enabled or ActivateByCode
        /// proceeds.
        /// </summary>
        private string activationCode = string.Empty;

        // validní email a neprobíhající aktivace
        private bool CanActivate => IsEmailValid(userEmail) && !IsLoading;

        // --- vykreslení stránky ---
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Aktivace aplikace")));
            builder.CloseComponent();

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "activate-page");
            builder.OpenComponent<SfCard>(5);
            builder.AddAttribute(6, "CssClass", "activate-card");
            builder.AddAttribute(7, "ChildContent", (RenderFragment)(card =>
            {
                card.OpenComponent<CardHeader>(8);
                card.AddAttribute(9, "ChildContent", (RenderFragment)(header =>
                    header.AddMarkupContent(10, "<div class=\"e-card-header-title\">Aktivace aplikace</div>")));
                card.CloseComponent();

                card.OpenComponent<CardContent>(11);
                card.AddAttribute(12, "ChildContent", (RenderFragment)RenderActivateContent);
                card.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }

        private void RenderActivateContent(RenderTreeBuilder content)
        {
            content.AddMarkupContent(0, "<p class=\"intro\">Zadejte svůj e‑mail pro aktivaci aplikace:</p>");

            content.OpenElement(1, "div");
            content.AddAttribute(2, "class", "field-row");
            content.OpenComponent<SfTextBox>(3);
            content.AddAttribute(4, "Placeholder", "např. uzivatel@email.cz");
            content.AddAttribute(5, "FloatLabelType", FloatLabelType.Auto);
            content.AddAttribute(6, "CssClass", "e-outline");
            content.AddAttribute(7, "Value", userEmail);
            // The callback's receiver is this component, so each value change re-renders it and
            // recomputes the button's Disabled state from the new address.
            content.AddAttribute(8, "ValueChanged", EventCallback.Factory.Create<string>(this, value => userEmail = value));
            content.AddAttribute(9, "ValueExpression", (Expression<Func<string>>)(() => userEmail));
            content.CloseComponent();

            content.OpenComponent<SfButton>(10);
            content.AddAttribute(11, "CssClass", "e-primary");
            content.AddAttribute(12, "Content", "Aktivovat");
            content.AddAttribute(13, "IsPrimary", true);
            content.AddAttribute(14, "Disabled", !CanActivate);
            content.AddAttribute(15, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ActivateAppByEmail));
            content.CloseComponent();
            content.CloseElement();

            if (IsLoading)
            {
                content.OpenElement(16, "div");
                content.AddAttribute(17, "class", "spinner-wrap");
                content.OpenComponent<SfSpinner>(18);
                content.AddAttribute(19, "Visible", true);
                content.AddAttribute(20, "Type", SpinnerType.Bootstrap);
                content.CloseComponent();
                content.CloseElement();
            }

            if (!string.IsNullOrEmpty(message))
            {
                content.OpenElement(21, "div");
                content.AddAttribute(22, "class", "status-message " + (isError ? "error" : "ok"));
                // The cast makes Blazor insert message as HTML, which is why the <b> tag and
                // &nbsp; in the success text render as formatting.
                content.AddContent(23, (MarkupString)message);
                content.CloseElement();
            }

            if (emailSent)
            {
                // zadání aktivačního kódu
                content.AddMarkupContent(24, "<hr class=\"section-sep\">");
                content.AddMarkupContent(25, "<p class=\"intro\">Zadejte aktivační kód, který jste obdrželi na e‑mail:</p>");

                content.OpenElement(26, "div");
                content.AddAttribute(27, "class", "field-row");
                content.OpenComponent<SfTextBox>(28);
                content.AddAttribute(29, "Placeholder", "Aktivační kód (4 znaky)");
                // MaxLength caps typing at 4 characters in the box, and the Disabled check below
                // still requires exactly 4.
                content.AddAttribute(30, "MaxLength", "4");
                content.AddAttribute(31, "CssClass", "e-outline code-input");
                content.AddAttribute(32, "Value", activationCode);
                content.AddAttribute(33, "ValueChanged", EventCallback.Factory.Create<string>(this, value => activationCode = value));
                content.AddAttribute(34, "ValueExpression", (Expression<Func<string>>)(() => activationCode));
                content.CloseComponent();

                content.OpenComponent<SfButton>(35);
                content.AddAttribute(36, "CssClass", "e-primary");
                content.AddAttribute(37, "Content", "Spustit aktivaci");
                content.AddAttribute(38, "IsPrimary", true);
                // For example, "12A" has length 3, so the button stays disabled until a fourth
                // character is entered.
                content.AddAttribute(39, "Disabled", activationCode.Length != 4);
                content.AddAttribute(40, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ActivateByCode));
                content.CloseComponent();
                content.CloseElement();
            }
        }

        // --- Aktivace ---
        private async Task ActivateAppByEmail()
        {
            // Setting IsLoading also makes CanActivate false, so the Aktivovat button is disabled
            // on any render during the request.
            IsLoading = true;
            message = string.Empty;
            isError = false;

            try
            {
                var result = await _signalRService.SEND_FROM_CLIENT__FOR_HUB_Activate_ByEmail(userEmail);
                if (result.Result == ResultEnum__OK_Error.OK)
                {
                    // The markup here (<b>, &nbsp;) depends on MarkupString rendering, and the
                    // address is encoded because it is user input.
                    message = $"Žádost o aktivaci byla úspěšně odeslána. Na adresu&nbsp;<b>{System.Net.WebUtility.HtmlEncode(userEmail)}</b>&nbsp;byl zaslán aktivační e‑mail.";
                    isError = false;
                    emailSent = true; // zobrazí se zadání kódu
                }
                else
                {
                    message = "Aktivace selhala. Zkuste to prosím později.";
                    isError = true;
                }
            }
            catch (Exception ex)
            {
                // The exception text is encoded because message is rendered as markup.
                message = $"Nastala chyba při aktivaci: {System.Net.WebUtility.HtmlEncode(ex.Message)}";
                isError = true;
            }
            finally
            {
                // Running in finally clears the spinner and re-renders on every path, including an
                // exception.
                IsLoading = false;
                await InvokeAsync(StateHasChanged);
            }
        }
        /// <summary>
        /// The position of injected properties within the class does not matter; Blazor fills them
        /// before the component first renders.
        /// </summary>
        [Inject]
        private SignalRService _signalRService { get; set; } = null!;

        [Inject]
        private GlobalData _globalData { get; set; } = null!;
        [Inject]
        private ToastService _toastService { get; set; } = null!;
        // --- VALIDACE EMAILU ---
        private bool IsEmailValid(string email)
        {
            // Null, empty and whitespace-only input are rejected before parsing.
            if (string.IsNullOrWhiteSpace(email))
                return false;

            try
            {
                var mail = new System.Net.Mail.MailAddress(email);
                return mail.Address == email;
            }
            catch
            {
                // Any parse exception means the input is not a valid address.
                return false;
            }
        }
        
        // --- Aktivace podle kódu ---
        private async Task ActivateByCode()
        {
            // The handler repeats the length check even though the button is disabled otherwise,
            // so a call with a wrong-length code stops with only a toast.
            if (activationCode.Length != 4)
            {
                _toastService.ShowToast("Chyba", "Aktivační kód musí obsahovat 4 znaky.");
                return;
            }

            try
            {
                // This handler does not set IsLoading, so no spinner is shown while the code is
                // checked.
                var result = await _signalRService.ActivateClientAsync_ByCode(activationCode);
                if (result.Result == ResultEnum__OK_Error.OK)
                {
                    // BeginInvokeOnMainThread queues navigation to the MAUI main thread and
                    // returns at once, so the message and toast below are set without waiting for
                    // it.
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        _globalData.NavigateToPage("company-info/");
                    });
                    message = "Aplikace byla úspěšně aktivována.";
                    isError = false;
                    _toastService.ShowToast("Info", "Aplikace byla úspěšně aktivována.");
                }
                else
                {
                    message = "Aktivace kódem selhala. Zkuste to prosím znovu.";
                    isError = true;
                }
            }
            catch (Exception ex)
            {
                message = $"Nastala chyba při aktivaci kódem: {System.Net.WebUtility.HtmlEncode(ex.Message)}";
                isError = true;
            }

            // Outside any finally block, but reached after success, failure and exception; only
            // the early return for a wrong-length code skips this re-render.
            await InvokeAsync(StateHasChanged);
        }
    }
}
