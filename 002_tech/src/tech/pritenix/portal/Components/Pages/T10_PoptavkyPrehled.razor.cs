/*
 * Shows the active company's PoptavkaItem records in a Syncfusion grid, with the whole page built
 * by hand in BuildRenderTree instead of Razor markup. OnInitializedAsync copies the items from
 * GlobalData into the shared _PageState. ApplyFilterAsync then fills LIST_FilteredItems, which the
 * grid binds, and the debounced search box reruns it on typing. Which row action columns appear
 * depends on the app user mode, IsOZ and hub connectivity. OZ approve and reject go through the
 * two-note comment dialog. Customer order, customer reject, copy and modify are handed to
 * OpenConfirmationDialog and then call the store or SignalR services or navigate to /objednavka/.
 * While a call runs, an item's StavPoptavky_GLOBAL is set to processing so its action cells show a
 * spinner, and the old state is put back when the call fails.
 */
using System.Collections.ObjectModel;
using System.Linq.Expressions;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

using PRITENIX;
using PRITENIX.DATA;
using PRITENIX.HUB;
using PRITENIX.ReturnValues;
using PRITENIX.Service;

using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Data;
using Syncfusion.Blazor.DropDowns;
using Syncfusion.Blazor.Grids;
using Syncfusion.Blazor.Inputs;
using Syncfusion.Blazor.Navigations;
using Syncfusion.Blazor.Popups;
using tech.pritenix.portal.Components.Layout;

using MouseEventArgs = Microsoft.AspNetCore.Components.Web.MouseEventArgs;
using TooltipPosition = Syncfusion.Blazor.Popups.Position;
using GridTextAlign = Syncfusion.Blazor.Grids.TextAlign;

namespace tech.pritenix.portal.Components.Pages
{

    /// <summary>
    /// The RefreshCloudData methods pass "/poptavky/" with a trailing slash as their after-refresh
    /// navigation target, which differs from this template only by that slash.
    /// </summary>
    [Route("/poptavky")]
    public class Page_T10_PoptavkyPrehled : ProductFunctionsComponent_v2, IDisposable
    {
        /// <summary>
        /// Set by the component reference capture in BuildRenderTree. The grid is only rendered
        /// once IsLoading is false, so this stays null until the first render after loading.
        /// ResetGridOrder checks for null; the row selection handlers and
        /// POPTAVKA_ZAKAZNIK_OBJEDNAT call it without a check.
        /// </summary>
        private SfGrid<PoptavkaItem> GRID_ListPoptavka;
        /// <summary>
        /// Taken from _globalData._Page_Poptavky_State in OnInitializedAsync. Search text, the full
        /// and filtered lists, the selected item and panel visibility therefore live in an object
        /// held by GlobalData, not in this component, and they outlast the page.
        /// </summary>
        private IPage_Poptavky_State _PageState;

        /// <summary>
        /// Captured in RenderToolbar. OnAfterRenderAsync uses it once, after loading, to focus the
        /// search box.
        /// </summary>
        SfTextBox searchBoxRef;

        /// <summary>
        /// Used by POPTAVKA_ZAKAZNIK_OBJEDNAT to save the PoptavkaItem as a sent order before the
        /// customer state is changed.
        /// </summary>
        [Inject]
        private StoreDataService _storeDataService { get; set; }

        /// <summary>
        /// Shows the success and error toasts of the customer and OZ state changes, and the notice
        /// when POPTAVKA_OZ_MODIFIKOVAT moves a past due date.
        /// </summary>
        [Inject]
        private PRITENIX.Service.ToastService _toastService { get; set; }

        /// <summary>
        /// Carries every state change (customer and OZ), the pending-orders check after a customer
        /// order, and the RefreshClientAsync calls behind the refresh button.
        /// </summary>
        [Inject]
        private SignalRService _signalRService { get; set; }

        /// <summary>
        /// The order page's state object. POPTAVKA_OZ_MODIFIKOVAT fills it before navigating, and
        /// both OZ dialog openers prefill the public note from its OBJEDNAVKAPOPTAVKA_vyjadreniOZ.
        /// </summary>
        [Inject]
        private IPage_ObjednavkaPoptavkaNabidka_State _Page_ObjednavkaPoptavkaNabidka_State { get; set; }

        /// <summary>
        /// Supplies the page state object, the user mode, IsOZ, the active company and user, hub
        /// connectivity and navigation; its PropertyChanged event drives re-rendering on connection
        /// changes.
        /// </summary>
        [Inject]
        private GlobalData _globalData { get; set; }

        [Inject]
        private NavigationManager Navigation { get; set; }


        #region " parametry "

        /// <summary>
        /// Confirmation texts handed to OpenConfirmationDialog by the row buttons. csKopiePoptavky
        /// goes with POPTAVKA_POPTAVKA_Kopie, csOZ_MODIFIKACE_POPTAVKA_START with
        /// POPTAVKA_OZ_MODIFIKOVAT, and csCUSTOMER_PrijetiNabidky / csCUSTOMER_OdmitnutiNabidky
        /// with the customer order and reject handlers.
        /// </summary>
        private const string csKopiePoptavky = "Opravdu chcete vytvořit kopii poptávky? Aktuálně rozpracovaná poptávka bude nenávratně smazána. Pokračovat?";
        private const string csOZ_MODIFIKACE_POPTAVKA_START = "Chcete zahájit úpravu poptávky? Odesláním upravené verze bude původní poptávka zneplatněna. Pokračovat?";
        private const string csOdmitnutinabidky = "Opravdu si přejete tuto nabídku odmítnout?";
        private const string csCUSTOMER_OdmitnutiNabidky = "Opravdu si přejete nabídku odmítnout?";
        private const string csCUSTOMER_PrijetiNabidky = "Chcete nabídku schválit a závazně objednat zboží?";

        #endregion


        /// <summary>
        /// Replaced on every search keystroke. Cancelling the previous instance first means only
        /// the input that stays unchanged for 300 ms reaches ApplyFilterAsync. Dispose cancels and
        /// disposes whatever instance is current.
        /// </summary>
        CancellationTokenSource? _filterCts;

        /// <summary>
        /// True for the approve dialog and false for the reject dialog. It selects the dialog CSS
        /// class (oz-ok or oz-storno) and the header icon, and ConfirmOZCommentDialog sends it as
        /// the decision. CloseOZCommentDialog resets it to false.
        /// </summary>
        bool bPOPTAVKA_OZ_SCHVALENA = false;
        bool bPOPTAVKA_CUSTOMER_OBJEDNANA = false;
        /// <summary>
        /// Bound to the OZ SfDialog's Visible parameter. Its VisibleChanged callback writes back
        /// into this field, so closing the dialog from inside also updates it.
        /// </summary>
        bool IsOZCommentDialogVisible = false;
        /// <summary>
        /// Updated on each keystroke by OnPublicInput. The Odeslat button is disabled while this is
        /// over 500 characters or OZCommentInternal is over 4000.
        /// </summary>
        private string OZCommentPublic { get; set; } = string.Empty;     // 1) Veřejná poznámka (zákazník uvidí)
        private string OZCommentInternal { get; set; } = string.Empty;     // 2) Interní poznámka (jen pro firmu)
        /// <summary>
        /// Default texts only; OpenOZCommentConfirmDialog and OpenOZCommentStornoDialog overwrite
        /// both placeholders with wording for approval or rejection.
        /// </summary>
        private string OZCommentDialogPlaceholderPublic = "Vyjádření k nabídce (zákazník uvidí)";
        private string OZCommentDialogPlaceholderInternal = "Interní poznámka (zákazník neuvidí)";

        /// <summary>
        /// Only stores the text. The EventCallback created with this component as receiver
        /// re-renders the page after the handler, and that re-render updates the character counter
        /// and the Odeslat disabled state.
        /// </summary>
        private void OnPublicInput(Syncfusion.Blazor.Inputs.TextAreaInputEventArgs args) => OZCommentPublic = args.Value;
        private void OnInternalInput(Syncfusion.Blazor.Inputs.TextAreaInputEventArgs args) => OZCommentInternal = args.Value;


        bool IsNoteDialogVisible = false;
        /// <summary>
        /// Starts true and is only set false at the end of a successful OnInitializedAsync. While
        /// it is true, BuildRenderTree shows a spinner instead of the grid, so GRID_ListPoptavka
        /// stays null and the search box is not focused yet.
        /// </summary>
        private bool IsLoading { get; set; } = true;

        /// <summary>
        /// POHODA_POPTAVKA_ID of the item the OZ dialog was opened for. ConfirmOZCommentDialog uses
        /// it to find the item in LIST_Items and sends it to the server; CloseOZCommentDialog
        /// clears it.
        /// </summary>
        private string POPTAVKA_id = string.Empty;
        /// <summary>
        /// Dialog title. The openers set it to a fixed text followed by the item's Cislo.
        /// </summary>
        private string OZCommentDialogHeader = "Poznámka";
        private string OZCommentDialogText = "Poznámka";
        private string OZCommentDialogPlaceholder = "Zadejte vyjádření";


        // ----------  VYKRESLENÍ STRÁNKY  ----------
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers 0 to 37 in this method are fixed literals, as the Blazor diff
            // requires. The helper methods receive one number each and open their own region, so
            // inside them numbering can restart at 0 without clashing with these.
            builder.OpenComponent<Microsoft.AspNetCore.Components.Web.PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Poptávky")));
            builder.CloseComponent();

            // Both dialogs are emitted on every render, before the page container. Whether they
            // show depends only on isConfirmationDialogVisible and IsOZCommentDialogVisible.
            RenderConfirmationDialog(builder, 3);
            RenderOZCommentDialog(builder, 4);

            // The mobile-page and page-container classes hook into the flex layout in csPageStyle.
            // That layout gives the container 100dvh and lets the grid take the remaining height.
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "page-container mobile-page");

            RenderToolbar(builder, 7);

            // Reads _PageState with null-conditional access, so when the state object is missing
            // the panel gets null rows and IsVisible false instead of throwing.
            builder.OpenComponent<COMPONENT_InfoPanel>(8);
            builder.AddAttribute(9, "InfoRow1", _PageState?.InfoRow1);
            builder.AddAttribute(10, "InfoRow2", _PageState?.InfoRow2);
            builder.AddAttribute(11, "Severity", Syncfusion.Blazor.Notifications.MessageSeverity.Info);
            builder.AddAttribute(12, "Variant", Syncfusion.Blazor.Notifications.MessageVariant.Filled);
            builder.AddAttribute(13, "DesktopLinesPerRow", 1);
            builder.AddAttribute(14, "TabletLinesPerRow", 2);
            builder.AddAttribute(15, "MobileLinesPerRow", 3);
            builder.AddAttribute(16, "MaxFontSizeRem", 1d);
            builder.AddAttribute(17, "MinFontSizeRem", 0.8);
            // Flipped by ToggleTopTanel from the toolbar; the click's re-render passes the new
            // value here.
            builder.AddAttribute(18, "IsVisible", _PageState?.IsTopPanelVisible ?? false);
            builder.CloseComponent();

            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "content");
            // _PageState is read without a null check further down. That is reached only when
            // IsLoading is false, and IsLoading stays true whenever OnInitializedAsync returned
            // early because _PageState was null.
            if (IsLoading)
            {
                builder.OpenComponent<Syncfusion.Blazor.Spinner.SfSpinner>(21);
                builder.AddAttribute(22, "CssClass", "e-spin-center-2");
                builder.CloseComponent();
            }
            else
            {
                builder.OpenElement(23, "div");
                builder.AddAttribute(24, "class", "grid-wrapper");
                builder.AddAttribute(25, "id", "pwGridWrap");

                builder.OpenComponent<SfGrid<PoptavkaItem>>(26);
                // ApplyFilterAsync replaces LIST_FilteredItems with a new ObservableCollection
                // rather than changing the old one. The grid sees new results because each
                // re-render passes the current instance here.
                builder.AddAttribute(27, "DataSource", _PageState.LIST_FilteredItems);
                builder.AddAttribute(28, "AllowSorting", true);
                // Paging is off, so every filtered row is in one grid. The grid-wrapper and
                // e-content rules in csPageStyle make the grid body scroll inside the fixed-height
                // page.
                builder.AddAttribute(29, "AllowPaging", false);
                builder.AddAttribute(30, "AllowSelection", true);
                builder.AddAttribute(31, "Height", "100%");
                builder.AddAttribute(32, "AllowResizing", true);
                builder.AddAttribute(33, "AllowTextWrap", true);
                builder.AddAttribute(34, "Width", "100%");
                // Columns, sorting, templates and events come from RenderGridContent, which reads
                // the user mode and connection state on every render, so the set of columns can
                // change between renders.
                builder.AddAttribute(35, "ChildContent", (RenderFragment)RenderGridContent);
                // The cast is needed because the capture callback receives the component as
                // object.
                builder.AddComponentReferenceCapture(36, grid => GRID_ListPoptavka = (SfGrid<PoptavkaItem>)grid);
                builder.CloseComponent();

                builder.CloseElement();
            }
            builder.CloseElement();

            builder.CloseElement();

            // The style block is added as raw markup after the container on every render. Its
            // rules are global CSS, not scoped to this component.
            builder.AddMarkupContent(37, csPageStyle);
        }

        /// <summary>
        /// Modal yes/no dialog showing confirmationMessage. Ano calls OnConfirmYes and Ne calls
        /// CloseConfirmationDialog. The row buttons open it through OpenConfirmationDialog with a
        /// handler, the item and one of the message constants.
        /// </summary>
        private void RenderConfirmationDialog(RenderTreeBuilder builder, int sequence)
        {
            // The region gives the dialog its own sequence-number space, so its inner numbers 0 to
            // 20 do not collide with the caller's.
            builder.OpenRegion(sequence);
            builder.OpenComponent<SfDialog>(0);
            builder.AddAttribute(1, "Width", "300px");
            builder.AddAttribute(2, "IsModal", true);
            builder.AddAttribute(3, "ShowCloseIcon", true);
            builder.AddAttribute(4, "Header", "Potvrzení akce");
            builder.AddAttribute(5, "Visible", isConfirmationDialogVisible);
            // Writes the dialog's own visibility changes, such as a click on its close icon, back
            // into isConfirmationDialogVisible so the flag and the dialog stay in step.
            builder.AddAttribute(6, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => { isConfirmationDialogVisible = value; }));
            builder.AddAttribute(7, "ChildContent", (RenderFragment)(dialog =>
            {
                dialog.OpenComponent<DialogTemplates>(8);
                dialog.AddAttribute(9, "Content", (RenderFragment)(content =>
                {
                    content.OpenElement(10, "p");
                    content.AddContent(11, confirmationMessage);
                    content.CloseElement();
                }));
                dialog.CloseComponent();

                dialog.OpenComponent<DialogButtons>(12);
                dialog.AddAttribute(13, "ChildContent", (RenderFragment)(buttons =>
                {
                    buttons.OpenComponent<DialogButton>(14);
                    buttons.AddAttribute(15, "Content", "Ano");
                    buttons.AddAttribute(16, "IsPrimary", true);
                    buttons.AddAttribute(17, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnConfirmYes));
                    buttons.CloseComponent();

                    buttons.OpenComponent<DialogButton>(18);
                    buttons.AddAttribute(19, "Content", "Ne");
                    buttons.AddAttribute(20, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseConfirmationDialog));
                    buttons.CloseComponent();
                }));
                dialog.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Modal dialog for the OZ decision. The built-in close icon is off because
        /// RenderOZCommentDialogHeader draws its own close button wired to CloseOZCommentDialog,
        /// and csPageStyle also hides the default icon inside .oz-dialog headers.
        /// </summary>
        private void RenderOZCommentDialog(RenderTreeBuilder builder, int sequence)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<SfDialog>(0);
            builder.AddAttribute(1, "Width", "600px");
            builder.AddAttribute(2, "IsModal", true);
            builder.AddAttribute(3, "ShowCloseIcon", false);
            // oz-ok or oz-storno colours the 4px bar at the top and the header icon through
            // csPageStyle rules, green for approval and red for rejection.
            builder.AddAttribute(4, "CssClass", bPOPTAVKA_OZ_SCHVALENA ? "oz-dialog oz-ok" : "oz-dialog oz-storno");
            builder.AddAttribute(5, "Visible", IsOZCommentDialogVisible);
            // Closing the dialog from inside only clears the flag. The texts and POPTAVKA_id stay
            // until CloseOZCommentDialog runs or the next opener overwrites them.
            builder.AddAttribute(6, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => { IsOZCommentDialogVisible = value; }));
            builder.AddAttribute(7, "ChildContent", (RenderFragment)(dialog =>
            {
                dialog.OpenComponent<DialogTemplates>(8);
                // Header and body are separate methods so the header can carry its own icon,
                // timestamp and close button.
                dialog.AddAttribute(9, "Header", (RenderFragment)RenderOZCommentDialogHeader);
                dialog.AddAttribute(10, "Content", (RenderFragment)RenderOZCommentDialogContent);
                dialog.CloseComponent();

                dialog.OpenComponent<DialogButtons>(11);
                dialog.AddAttribute(12, "ChildContent", (RenderFragment)(buttons =>
                {
                    buttons.OpenComponent<DialogButton>(13);
                    buttons.AddAttribute(14, "Content", "Odeslat");
                    buttons.AddAttribute(15, "IsPrimary", true);
                    // Odeslat runs ConfirmOZCommentDialog, which hides the dialog and sends the
                    // decision with both notes.
                    buttons.AddAttribute(16, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ConfirmOZCommentDialog));
                    buttons.AddAttribute(17, "IconCss", "fas fa-paper-plane");
                    // Uses the same limits as the text areas' MaxLength. The public text can also
                    // be prefilled from OBJEDNAVKAPOPTAVKA_vyjadreniOZ, so it may start longer
                    // than it can be typed: with 520 prefilled characters the button stays
                    // disabled until the text is cut to 500 or fewer.
                    buttons.AddAttribute(18, "Disabled", (OZCommentPublic?.Length ?? 0) > 500 || (OZCommentInternal?.Length ?? 0) > 4000);
                    buttons.CloseComponent();

                    buttons.OpenComponent<DialogButton>(19);
                    buttons.AddAttribute(20, "Content", "Zavřít");
                    // Zavřít and the header's close button both call CloseOZCommentDialog, which
                    // also empties the typed notes.
                    buttons.AddAttribute(21, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseOZCommentDialog));
                    buttons.AddAttribute(22, "IconCss", "fas fa-times");
                    buttons.CloseComponent();
                }));
                dialog.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Builds the custom header: a check or cross icon chosen by bPOPTAVKA_OZ_SCHVALENA, the
        /// title from OZCommentDialogHeader, a clock line, and a close button.
        /// </summary>
        private void RenderOZCommentDialogHeader(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "ozd-header");

            builder.OpenElement(2, "i");
            builder.AddAttribute(3, "class", "ozd-header-icon " + (bPOPTAVKA_OZ_SCHVALENA ? "fas fa-check-circle" : "fas fa-times-circle"));
            builder.CloseElement();

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "ozd-header-text");
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "ozd-title");
            builder.AddContent(8, OZCommentDialogHeader);
            builder.CloseElement();
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "ozd-subtitle");
            builder.AddMarkupContent(11, "<i class=\"far fa-clock\"></i> ");
            // This is the local time at render, shown as day and month without leading zeros, the
            // year, then 24-hour time. It changes on every re-render, for example on each
            // keystroke, and is not the time ConfirmOZCommentDialog stores in OZ_DatumVyjadreni.
            builder.AddContent(12, DateTime.Now.ToString("d. M. yyyy HH:mm"));
            builder.CloseElement();
            builder.CloseElement();

            // A plain HTML button with type="button" in place of the hidden built-in close icon;
            // its onclick is an EventCallback bound to this component, so the dialog re-renders
            // closed.
            builder.OpenElement(13, "button");
            builder.AddAttribute(14, "type", "button");
            builder.AddAttribute(15, "class", "ozd-iconbtn");
            builder.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseOZCommentDialog));
            builder.AddAttribute(17, "title", "Zavřít (Esc)");
            builder.AddMarkupContent(18, "<i class=\"fas fa-times\"></i>");
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Stacks the public and internal note blocks inside a dual-note container; csPageStyle
        /// lays them out as a column with a 16px gap.
        /// </summary>
        private void RenderOZCommentDialogContent(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "dual-note");

            // The public note has a 500-character limit and the pill-public styling; its header
            // and hint are fixed markup literals.
            RenderOZNoteBlock(builder, 2, "note-block note-public",
                "<div class=\"note-header\"><i class=\"fas fa-user\"></i> Vyjádření pro zákazníka <span class=\"pill pill-public\"><i class=\"far fa-eye\"></i> veřejné </span></div>",
                OZCommentPublic, OnPublicInput, OZCommentDialogPlaceholderPublic, 500,
                "<span><i class=\"far fa-comment-dots\"></i> Krátce a věcně</span>");

            // The internal note has a 4000-character limit and the note-private / pill-private
            // styling, which csPageStyle colours grey.
            RenderOZNoteBlock(builder, 3, "note-block note-private",
                "<div class=\"note-header\"><i class=\"fas fa-user-shield\"></i> Interní poznámka <span class=\"pill pill-private\"><i class=\"fas fa-lock\"></i> interní </span></div>",
                OZCommentInternal, OnInternalInput, OZCommentDialogPlaceholderInternal, 4000,
                "<span><i class=\"far fa-sticky-note\"></i> Jen pro interní potřebu</span>");

            builder.CloseElement();
        }

        /// <summary>
        /// Renders one note block: fixed header markup, a four-row text area, and a footer with a
        /// hint and a live length counter. The value flows one way into the text area, and typing
        /// returns through onInput into the owning field.
        /// </summary>
        private void RenderOZNoteBlock(RenderTreeBuilder builder, int sequence, string cssClass, string headerMarkup, string value,
            Action<Syncfusion.Blazor.Inputs.TextAreaInputEventArgs> onInput, string placeholder, int maxLength, string hintMarkup)
        {
            // The region lets both note blocks reuse inner sequence numbers 0 to 14; only the
            // outer numbers 2 and 3 told apart by the caller differ.
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", cssClass);
            // headerMarkup and hintMarkup are inserted as raw HTML. The only callers pass string
            // literals.
            builder.AddMarkupContent(2, headerMarkup);

            builder.OpenComponent<SfTextArea>(3);
            // value is the field's content at render time. The Input callback updates the field,
            // and the re-render that follows feeds it back here.
            builder.AddAttribute(4, "Value", value);
            // The Action is wrapped in an EventCallback owned by this component, which is what
            // makes Blazor re-render the page after each input.
            builder.AddAttribute(5, "Input", EventCallback.Factory.Create<Syncfusion.Blazor.Inputs.TextAreaInputEventArgs>(this, onInput));
            builder.AddAttribute(6, "Placeholder", placeholder);
            builder.AddAttribute(7, "MaxLength", maxLength);
            builder.AddAttribute(8, "RowCount", 4);
            builder.AddAttribute(9, "Width", "100%");
            builder.CloseComponent();

            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "note-meta");
            builder.AddMarkupContent(12, hintMarkup);
            builder.OpenElement(13, "span");
            // Counter text is the current length over the limit; a 37-character public note reads
            // 37/500, and a null value counts as 0.
            builder.AddContent(14, $"{value?.Length ?? 0}/{maxLength}");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Builds the sticky toolbar: a fixed label on the left, the search box in the middle, and
        /// three icon buttons on the right, each wrapped in a tooltip.
        /// </summary>
        private void RenderToolbar(RenderTreeBuilder builder, int sequence)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "header");
            builder.AddAttribute(1, "class", "toolbar");
            builder.AddAttribute(2, "role", "toolbar");
            builder.AddAttribute(3, "aria-label", "Vyhledávání a akce");
            builder.AddMarkupContent(4, "<div class=\"toolbar__left\"><span class=\"toolbar__label\">POPTÁVKA</span></div>");

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "toolbar__center");
            builder.AddMarkupContent(7, "<i class=\"fas fa-search toolbar__icon\" aria-hidden=\"true\"></i>");
            builder.OpenComponent<SfTextBox>(8);
            builder.AddAttribute(9, "ID", "powerusersearchid");
            builder.AddAttribute(10, "ShowClearButton", true);
            builder.AddAttribute(11, "Placeholder", "Hledat…");
            builder.AddAttribute(12, "CssClass", "toolbar__search");
            builder.AddAttribute(13, "Width", "100%");
            // Input fires on every keystroke, not on blur. Debouncing happens in
            // FilterGridSyncFusionAsync through _filterCts.
            builder.AddAttribute(14, "Input", EventCallback.Factory.Create<InputEventArgs>(this, FilterGridSyncFusionAsync));
            // The reference is kept only so OnAfterRenderAsync can focus the box after the first
            // render that follows loading.
            builder.AddComponentReferenceCapture(15, box => searchBoxRef = (SfTextBox)box);
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "toolbar__right");
            // ResetGridOrder puts back the initial DatumVytvoreni descending sort, and
            // ToggleTopTanel flips the info panel.
            RenderToolbarButton(builder, 18, "Tooltip1", "Button_ResetGridOrder", "Výchozí řazení", "e-icons e-sorting-1", ResetGridOrder);
            RenderToolbarButton(builder, 19, "Tooltip2", "Button_ToggleInfoPanel", "Zobrazit/zavřít infopanel", "e-icons e-header", ToggleTopTanel);
            // RefreshCloudData refreshes the data from the server, by user key or company key
            // depending on the user mode.
            RenderToolbarButton(builder, 20, "Tooltip3", "Button_Refresh", "Obnovit data", "e-icons e-refresh", RefreshCloudData);
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Wraps one toolbar SfButton in an SfTooltip that targets it by element id; the tooltip
        /// opens and closes with a 750 ms delay.
        /// </summary>
        private void RenderToolbarButton(RenderTreeBuilder builder, int sequence, string tooltipId, string buttonId, string tooltip, string iconCss, Func<Task> onClick)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<SfTooltip>(0);
            builder.AddAttribute(1, "ID", tooltipId);
            // The tooltip finds its button through this CSS id selector, so buttonId must match
            // the SfButton ID set below and be unique on the page.
            builder.AddAttribute(2, "Target", "#" + buttonId);
            builder.AddAttribute(3, "Content", tooltip);
            builder.AddAttribute(4, "Position", TooltipPosition.TopLeft);
            builder.AddAttribute(5, "OpenDelay", 750d);
            builder.AddAttribute(6, "CloseDelay", 750d);
            builder.AddAttribute(7, "ChildContent", (RenderFragment)(child =>
            {
                child.OpenComponent<SfButton>(8);
                child.AddAttribute(9, "ID", buttonId);
                child.AddAttribute(10, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
                child.AddAttribute(11, "IconCss", iconCss);
                child.AddAttribute(12, "CssClass", "e-small ralign");
                child.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Same pattern as RenderToolbarButton, used in grid cells: the tooltip ID is set only when
        /// given, the close delay is shorter (250 ms), and the click arrives as a ready
        /// EventCallback that the caller has already bound to a row item.
        /// </summary>
        private static void RenderRowActionButton(RenderTreeBuilder builder, int sequence, string? tooltipId, string buttonId, TooltipPosition position,
            string tooltipText, string iconCss, string cssClass, EventCallback<MouseEventArgs> onClick)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<SfTooltip>(0);
            // The OZ row buttons pass null here, so their tooltips get no ID of their own.
            if (tooltipId != null)
                builder.AddAttribute(1, "ID", tooltipId);
            builder.AddAttribute(2, "Target", "#" + buttonId);
            builder.AddAttribute(3, "Position", position);
            builder.AddAttribute(4, "OpenDelay", 750d);
            builder.AddAttribute(5, "CloseDelay", 250d);
            builder.AddAttribute(6, "ContentTemplate", (RenderFragment)(tip =>
                tip.AddMarkupContent(7, $"<div class=\"sfgrid-header-no-break_space_size12\">{tooltipText}</div>")));
            builder.AddAttribute(8, "ChildContent", (RenderFragment)(child =>
            {
                child.OpenComponent<SfButton>(9);
                child.AddAttribute(10, "ID", buttonId);
                child.AddAttribute(11, "IconCss", iconCss);
                child.AddAttribute(12, "CssClass", cssClass);
                // The callback is built by the caller with this component as receiver, so after
                // the click Blazor re-renders the page, not just the grid cell.
                child.AddAttribute(13, "OnClick", onClick);
                child.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Grid child content: wrapping for header and content, selection events, the initial sort,
        /// the empty and detail templates, and the columns.
        /// </summary>
        private void RenderGridContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<GridTextWrapSettings>(0);
            builder.AddAttribute(1, "WrapMode", Syncfusion.Blazor.Grids.WrapMode.Both);
            builder.CloseComponent();

            builder.OpenComponent<GridEvents<PoptavkaItem>>(2);
            // Row select and deselect keep _PageState.SELECTED_Item in line with the grid's
            // selection.
            builder.AddAttribute(3, "RowSelected", EventCallback.Factory.Create<RowSelectEventArgs<PoptavkaItem>>(this, List_OnRowSelected));
            builder.AddAttribute(4, "RowDeselected", EventCallback.Factory.Create<RowDeselectEventArgs<PoptavkaItem>>(this, List_OnRowDeselected));
            builder.CloseComponent();

            // The sort settings are built as nested child content: GridSortSettings contains
            // GridSortColumns, which contains the one GridSortColumn.
            builder.OpenComponent<GridSortSettings>(5);
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(settings =>
            {
                settings.OpenComponent<GridSortColumns>(7);
                settings.AddAttribute(8, "ChildContent", (RenderFragment)(columns =>
                {
                    columns.OpenComponent<GridSortColumn>(9);
                    // Newest DatumVytvoreni first on first display; ResetGridOrder builds the same
                    // single sort column to restore this order.
                    columns.AddAttribute(10, "Field", nameof(PoptavkaItem.DatumVytvoreni));
                    columns.AddAttribute(11, "Direction", SortDirection.Descending);
                    columns.CloseComponent();
                }));
                settings.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<GridTemplates>(12);
            // Shown when LIST_FilteredItems is empty, for example when no item matches the search
            // words.
            builder.AddAttribute(13, "EmptyRecordTemplate", (RenderFragment<EmptyRecordTemplateContext>)RenderEmptyGrid);
            // Each row can expand into RenderPoptavkaDetail, which shows the item's notes and a
            // nested grid of its Radky.
            builder.AddAttribute(14, "DetailTemplate", (RenderFragment<object>)RenderPoptavkaDetail);
            builder.CloseComponent();

            // Column definitions are delegated to RenderGridColumns, which decides per render
            // which optional and action columns exist.
            builder.OpenComponent<GridColumns>(15);
            builder.AddAttribute(16, "ChildContent", (RenderFragment)RenderGridColumns);
            builder.CloseComponent();
        }

        /// <summary>
        /// Column order is hidden ID, status, Cislo, the two dates, and price. Then come the
        /// OZ-only columns, and last either the offline button or the action columns the mode
        /// allows.
        /// </summary>
        private void RenderGridColumns(RenderTreeBuilder builder)
        {
            // Hidden primary key, so the grid identifies rows by POHODA_POPTAVKA_ID without
            // showing it.
            RenderGridColumn(builder, 0, "POHODA_POPTAVKA_ID", "ID", visible: false, isPrimaryKey: true);

            // No Field: the cell is purely a template. COMPONENT_Poptavky_StatusBadge gets the
            // item's StavPoptavky_GLOBAL with the viewer's IsOZ and mode.
            RenderGridColumn(builder, 1, null, "Stav", width: "120px", template: context => badge =>
            {
                var poptavka = context as PoptavkaItem;
                badge.OpenComponent<COMPONENT_Poptavky_StatusBadge>(0);
                badge.AddAttribute(1, "Stav", poptavka.StavPoptavky_GLOBAL);
                // Missing GlobalData or power user counts as not OZ.
                badge.AddAttribute(2, "IsOZ", _globalData?.ACTIVE_PowerUserItem?.IsOZ ?? false);
                // Missing GlobalData falls back to public_user mode for the badge.
                badge.AddAttribute(3, "Mode", _globalData?.MOD_APLIKACE__AppUserMode ?? AppUserMode.public_user);
                badge.CloseComponent();
            });

            // Syncfusion shows a column while its HideAtMedia query matches. Narrow screens
            // therefore drop columns step by step: Cislo below 340px, the creation date below
            // 420px, the order date below 480px, and the OZ columns below 710px and 1080px.
            RenderGridColumn(builder, 2, "Cislo", "Číslo", width: "115px", hideAtMedia: "(min-width: 340px)",
                template: context => cell => cell.AddContent(0, (context as PoptavkaItem)?.Cislo));

            RenderGridColumn(builder, 3, "DatumVytvoreni", "Datum vytvoření", width: "110px", hideAtMedia: "(min-width: 420px)",
                template: item => cell => RenderDate(cell, (item as PoptavkaItem)?.DatumVytvoreni));

            RenderGridColumn(builder, 4, "USER_DatumRozhodnutí", "Datum objednání", width: "110px", hideAtMedia: "(min-width: 480px)",
                template: item => cell => RenderDate(cell, (item as PoptavkaItem)?.USER_DatumRozhodnutí));

            // Price cell with its own template; the value is written through ToString("C"), so the
            // currency symbol and separators follow the current culture.
            RenderGridColumn(builder, 5, "HodnotaSDPH", "Cena s DPH", width: "105px", format: "C", textAlign: GridTextAlign.Center, template: item => cell =>
            {
                var poptavka = item as PoptavkaItem;
                // A total of exactly zero leaves the cell blank instead of showing a zero amount.
                if (poptavka.HodnotaSDPH != decimal.Zero)
                {
                    cell.AddContent(0, poptavka.HodnotaSDPH.ToString("C"));
                }
            });

            // These two columns appear only for a power_user who is also OZ: the due date the
            // customer asked for and the customer's note.
            if (_globalData.MOD_APLIKACE__AppUserMode == AppUserMode.power_user && (_globalData?.ACTIVE_PowerUserItem?.IsOZ ?? false))
            {
                RenderGridColumn(builder, 6, "USER_PozadovaneDatumSplatnosti", "Požadované datum splatnosti ", width: "110px", hideAtMedia: "(min-width: 710px)",
                    template: item => cell => RenderDate(cell, (item as PoptavkaItem)?.USER_PozadovaneDatumSplatnosti));

                // The note column is built inline rather than through RenderGridColumn because it
                // needs ClipMode and MinWidth, which that helper does not support.
                builder.OpenRegion(7);
                builder.OpenComponent<GridColumn>(0);
                builder.AddAttribute(1, "Field", "USER_Poznamka");
                builder.AddAttribute(2, "ClipMode", Syncfusion.Blazor.Grids.ClipMode.EllipsisWithTooltip);
                builder.AddAttribute(3, "HeaderText", "Poznámka zákazníka");
                builder.AddAttribute(4, "MinWidth", "0px");
                // Inside this branch the mode is power_user, so this expression is true here.
                builder.AddAttribute(5, "Visible", _globalData.MOD_APLIKACE__AppUserMode != AppUserMode.basic_user);
                builder.AddAttribute(6, "Width", "200px");
                builder.AddAttribute(7, "HideAtMedia", "(min-width: 1080px)");
                // The note is wrapped in a div with a class that allows wrapping at spaces only,
                // at 12px; the column clips it with an ellipsis and a tooltip.
                builder.AddAttribute(8, "Template", (RenderFragment<object>)(context => cell =>
                {
                    cell.OpenElement(0, "div");
                    cell.AddAttribute(1, "class", "sfgrid-header-no-break_space_size12");
                    cell.AddContent(2, (context as PoptavkaItem)?.USER_Poznamka);
                    cell.CloseElement();
                }));
                builder.CloseComponent();
                builder.CloseRegion();
            }

            // When the hub is disconnected, a disabled warning button is emitted in place of
            // action columns and the method returns, so no row actions exist offline.
            // OnGlobalDataChanged re-renders when IsConnectedToHub changes, bringing the columns
            // back.
            if (!_globalData.IsConnectedToHub)
            {
                builder.OpenComponent<SfButton>(8);
                builder.AddAttribute(9, "Content", "PŘIPOJTE SE K INTERNETU!");
                builder.AddAttribute(10, "CssClass", "ralign");
                builder.AddAttribute(11, "Disabled", true);
                builder.CloseComponent();
                // This return skips all three action columns for every mode.
                return;
            }

            // public_user gets no action columns. A basic_user who is not OZ gets the 66px
            // customer column and the 34px copy column; a power_user with IsOZ gets the 100px OZ
            // column and the copy column.
            if (_globalData.MOD_APLIKACE__AppUserMode == AppUserMode.power_user || _globalData.MOD_APLIKACE__AppUserMode == AppUserMode.basic_user)
            {
                // The OZ column depends on IsOZ, but RenderOZActions also checks for power_user
                // mode before drawing buttons.
                if (_globalData?.ACTIVE_PowerUserItem?.IsOZ ?? false)
                {
                    RenderActionColumn(builder, 12, "100px", RenderOZActions);
                }

                // The customer column is added only in basic_user mode; RenderCustomerActions
                // checks the mode again inside.
                if (_globalData.MOD_APLIKACE__AppUserMode == AppUserMode.basic_user)
                {
                    RenderActionColumn(builder, 13, "66px", RenderCustomerActions);
                }

                // Copy is offered in both modes, for every item that is not processing.
                RenderActionColumn(builder, 14, "34px", RenderCopyAction);
            }
        }

        /// <summary>
        /// Adds only the attributes that were given, so anything left null keeps the grid's
        /// default. The region keeps the inner numbers 0 to 9 stable, and the gaps left by skipped
        /// attributes are allowed by the Blazor diff.
        /// </summary>
        private static void RenderGridColumn(RenderTreeBuilder builder, int sequence, string? field, string headerText,
            string? width = null, string? format = null, GridTextAlign? textAlign = null, string? hideAtMedia = null,
            bool? visible = null, bool isPrimaryKey = false, RenderFragment<object>? template = null)
        {
            // Each call is one region, so callers can emit many columns with consecutive outer
            // numbers, as RenderPoptavkaDetail does with 28 to 37.
            builder.OpenRegion(sequence);
            builder.OpenComponent<GridColumn>(0);
            if (field != null)
                builder.AddAttribute(1, "Field", field);
            builder.AddAttribute(2, "HeaderText", headerText);
            if (isPrimaryKey)
                builder.AddAttribute(3, "IsPrimaryKey", true);
            if (format != null)
                builder.AddAttribute(4, "Format", format);
            if (width != null)
                builder.AddAttribute(5, "Width", width);
            if (textAlign.HasValue)
                builder.AddAttribute(6, "TextAlign", textAlign.Value);
            if (hideAtMedia != null)
                builder.AddAttribute(7, "HideAtMedia", hideAtMedia);
            // Passing visible: false hides a column that still takes part in the data, as with the
            // POHODA ID columns; leaving it null keeps the default visibility.
            if (visible.HasValue)
                builder.AddAttribute(8, "Visible", visible.Value);
            if (template != null)
                builder.AddAttribute(9, "Template", template);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Action columns have no field or header text and a fixed width: min, max and width are
        /// all equal, and resizing is off, so the buttons never shift.
        /// </summary>
        private static void RenderActionColumn(RenderTreeBuilder builder, int sequence, string width, RenderFragment<object> template)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<GridColumn>(0);
            builder.AddAttribute(1, "HeaderText", "");
            // Setting MinWidth and MaxWidth to the same value as Width pins the column, for
            // example at 34px for the copy column.
            builder.AddAttribute(2, "MinWidth", width);
            builder.AddAttribute(3, "MaxWidth", width);
            builder.AddAttribute(4, "Width", width);
            builder.AddAttribute(5, "AllowResizing", false);
            builder.AddAttribute(6, "Template", template);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// A null date writes nothing, so the cell stays empty; otherwise the format is two-digit
        /// day and month with a four-digit year.
        /// </summary>
        private static void RenderDate(RenderTreeBuilder builder, DateTime? date)
        {
            if (date.HasValue)
            {
                builder.AddContent(0, date.Value.ToString("dd.MM.yyyy"));
            }
        }

        /// <summary>
        /// Shared by the main grid and the nested detail grid; the context is ignored and only
        /// COMPONENT_EmptyGrid is rendered.
        /// </summary>
        private static RenderFragment RenderEmptyGrid(EmptyRecordTemplateContext context) => builder =>
        {
            builder.OpenComponent<COMPONENT_EmptyGrid>(0);
            builder.CloseComponent();
        };

        /// <summary>
        /// Returns true after drawing a spinner when the item is processing, and false for any
        /// other state or a null item. Callers stop drawing buttons on true, so a row cannot be
        /// acted on again while its state call is in flight.
        /// </summary>
        private static bool RenderSpinnerWhenProcessing(RenderTreeBuilder builder, PoptavkaItem? item)
        {
            if (item?.StavPoptavky_GLOBAL == StavPoptavky_GLOBAL.processing)
            {
                builder.OpenComponent<COMPONENT_Spinner>(0);
                builder.CloseComponent();
                return true;
            }
            return false;
        }

        // Akce obchodního zástupce: schválit / odmítnout / upravit
        private RenderFragment RenderOZActions(object context) => builder =>
        {
            // Buttons appear only for items in OZ_nova_ceka_na_vyjadreni while the mode is
            // power_user; in any other state the cell is left empty.
            var item = context as PoptavkaItem;
            if (RenderSpinnerWhenProcessing(builder, item))
                return;

            if (item?.StavPoptavky_GLOBAL == StavPoptavky_GLOBAL.OZ_nova_ceka_na_vyjadreni && _globalData.MOD_APLIKACE__AppUserMode == AppUserMode.power_user)
            {
                // The ids include POHODA_POPTAVKA_ID so that each row's tooltips attach to that
                // row's own buttons.
                string btnID_OZ_SCHVALIT = "btn_oz_schvalit_" + item.POHODA_POPTAVKA_ID;
                string btnID_OZ_ODMITNOUT = "btn_oz_odmitnout_" + item.POHODA_POPTAVKA_ID;
                string btnID_OZ_MODIFIKOVAT = "btn_oz_modifikovat_" + item.POHODA_POPTAVKA_ID;

                builder.OpenElement(1, "div");
                builder.AddAttribute(2, "class", "center-items");

                // Approve and reject open the OZ comment dialog directly with no yes/no step; the
                // dialog's Odeslat button acts as the confirmation.
                RenderRowActionButton(builder, 3, null, btnID_OZ_SCHVALIT, TooltipPosition.BottomLeft, "Schválit poptávku",
                    "fas fa-thumbs-up fa-sm", "e-small e-primary ralign",
                    EventCallback.Factory.Create<MouseEventArgs>(this, () => POPTAVKA_OZ_SCHVALENA(item)));

                RenderRowActionButton(builder, 4, null, btnID_OZ_ODMITNOUT, TooltipPosition.BottomLeft, "Odmítnout poptávku",
                    "fas fa-thumbs-down fa-sm", "e-small e-primary ralign",
                    EventCallback.Factory.Create<MouseEventArgs>(this, () => POPTAVKA_OZ_ODMITNUTA(item)));

                // Editing goes through the confirmation dialog first, because
                // POPTAVKA_OZ_MODIFIKOVAT rewrites the order page state and navigates away.
                RenderRowActionButton(builder, 5, null, btnID_OZ_MODIFIKOVAT, TooltipPosition.BottomLeft, "Upravit poptávku",
                    "fas fa-edit fa-sm", "e-small e-primary ralign",
                    EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenConfirmationDialog<PoptavkaItem>(POPTAVKA_OZ_MODIFIKOVAT, item, csOZ_MODIFIKACE_POPTAVKA_START)));

                builder.CloseElement();
            }
        };

        // Akce zákazníka: přijetí / odmítnutí nabídky
        private RenderFragment RenderCustomerActions(object context) => builder =>
        {
            // Customer buttons appear for ZAK_ceka_na_rozhodnuti in basic_user mode. That is the
            // state ConfirmOZCommentDialog sets when an OZ approves.
            var item = context as PoptavkaItem;
            if (RenderSpinnerWhenProcessing(builder, item))
                return;

            if (item?.StavPoptavky_GLOBAL == StavPoptavky_GLOBAL.ZAK_ceka_na_rozhodnuti && _globalData.MOD_APLIKACE__AppUserMode == AppUserMode.basic_user)
            {
                builder.OpenElement(1, "div");
                builder.AddAttribute(2, "class", "center-items");

                // Accepting leads, after confirmation, to POPTAVKA_ZAKAZNIK_OBJEDNAT, which saves
                // a sent order and then reports the acceptance; rejecting leads to
                // POPTAVKA_ZAKAZNIK_ZRUSIT.
                RenderRowActionButton(builder, 3, "Tooltip_ZAKAZNIK_SCHVALENA", "Button_ZAKAZNIK_SCHVALENA", TooltipPosition.BottomLeft,
                    "Potvrdit nabídku a objednat", "fas fa-thumbs-up fa-sm", "e-primary e-small icon-only-button",
                    EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenConfirmationDialog<PoptavkaItem>(POPTAVKA_ZAKAZNIK_OBJEDNAT, item, csCUSTOMER_PrijetiNabidky)));

                RenderRowActionButton(builder, 4, "Tooltip_ZAKAZNIK_ODMITNUTA", "Button_ZAKAZNIK_ODMITNUTA", TooltipPosition.TopLeft,
                    "Odmítnout nabídku", "fas fa-thumbs-down fa-sm", "e-primary e-small icon-only-button",
                    EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenConfirmationDialog<PoptavkaItem>(POPTAVKA_ZAKAZNIK_ZRUSIT, item, csCUSTOMER_OdmitnutiNabidky)));

                builder.CloseElement();
            }
        };

        // Kopie poptávky do nové objednávky
        private RenderFragment RenderCopyAction(object context) => builder =>
        {
            // The copy button is not tied to any state: it shows for every item except one that is
            // processing.
            var item = context as PoptavkaItem;
            if (RenderSpinnerWhenProcessing(builder, item))
                return;

            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "center-items");
            // After confirmation, POPTAVKA_POPTAVKA_Kopie loads the item's products and navigates
            // to the order page.
            RenderRowActionButton(builder, 3, "TooltipCOPY", "Button_COPY", TooltipPosition.BottomLeft,
                "Kopie poptávky", "fas fa-copy fa-sm", "e-primary e-small icon-only-button",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenConfirmationDialog<PoptavkaItem>(POPTAVKA_POPTAVKA_Kopie, item, csKopiePoptavky)));
            builder.CloseElement();
        };

        private RenderFragment RenderPoptavkaDetail(object context) => builder =>
        {
            // Row detail: a block of header lines, then a nested grid of the item's Radky. Three
            // optional line columns are shown only if at least one line has a value for them.
            var poptavka = context as PoptavkaItem;
            // The map is keyed by field name and looked up by the same names in the columns below.
            // If one line has Polozka_Poznamka_Zakaznik "x" and the others are empty or
            // whitespace, that entry is true and the Poznámka column shows.
            var infos = ComputeFieldInfosNON_UNIFORM(poptavka.Radky,
                ("Polozka_Poznamka_Zakaznik", pi => pi.Polozka_Poznamka_Zakaznik),
                ("Polozka_Pozadovana_Cena", pi => pi.Polozka_Pozadovana_Cena.ToString()),
                ("Polozka_Pozadovana_Sleva_Procenta", pi => pi.Polozka_Pozadovana_Sleva_Procenta.ToString()));

            // The heading combines a fixed text with Cislo, which AddContent writes as encoded
            // text.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "detail-container");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "detail-info-compact p-1");
            builder.OpenElement(4, "h3");
            builder.AddMarkupContent(5, "Objednávka č. ");
            builder.AddContent(6, poptavka?.Cislo);
            builder.CloseElement();

            // Each detail line appears only when its value is present: dates need HasValue, and
            // texts must not be null, empty or whitespace.
            if (poptavka != null && poptavka.USER_PozadovaneDatumSplatnosti.HasValue)
                RenderDetailLine(builder, 7, "Datum splatnosti:", poptavka.USER_PozadovaneDatumSplatnosti.Value.ToString("dd.MM.yyyy"));
            if (!string.IsNullOrWhiteSpace(poptavka?.USER_Poznamka))
                RenderDetailLine(builder, 8, "Poznámka:", poptavka.USER_Poznamka);
            if (poptavka != null && poptavka.OZ_DatumVyjadreni.HasValue)
                RenderDetailLine(builder, 9, "Datum vyjádření OZ:", poptavka.OZ_DatumVyjadreni.Value.ToString("dd.MM.yyyy"));
            if (!string.IsNullOrWhiteSpace(poptavka?.OZ_Jmeno))
                RenderDetailLine(builder, 10, "Obchodní zástupce:", poptavka.OZ_Jmeno);
            if (!string.IsNullOrWhiteSpace(poptavka?.OZ_VyjadreniText))
                RenderDetailLine(builder, 11, "Vyjádření:", poptavka.OZ_VyjadreniText);
            if (!string.IsNullOrWhiteSpace(poptavka?.OZ_VyjadreniInterniText))
                RenderDetailLine(builder, 12, "OZ interní:", poptavka.OZ_VyjadreniInterniText);
            builder.CloseElement();

            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "detail-grid-wrapper");
            // The nested grid uses the same empty template as the main grid and a fixed row height
            // of 24 so detail rows stay compact.
            builder.OpenComponent<SfGrid<PoptavkaRadekItem>>(15);
            builder.AddAttribute(16, "DataSource", poptavka?.Radky);
            builder.AddAttribute(17, "AllowSorting", true);
            builder.AddAttribute(18, "AllowPaging", false);
            builder.AddAttribute(19, "AllowSelection", true);
            builder.AddAttribute(20, "AllowResizing", true);
            builder.AddAttribute(21, "AllowTextWrap", true);
            builder.AddAttribute(22, "RowHeight", 24d);
            builder.AddAttribute(23, "ChildContent", (RenderFragment)(grid =>
            {
                grid.OpenComponent<GridTextWrapSettings>(24);
                grid.AddAttribute(25, "WrapMode", Syncfusion.Blazor.Grids.WrapMode.Both);
                grid.CloseComponent();

                grid.OpenComponent<GridColumns>(26);
                grid.AddAttribute(27, "ChildContent", (RenderFragment)(columns =>
                {
                    RenderGridColumn(columns, 28, "Product_POHODA_Katalog", "Katalog", width: "100px");
                    RenderGridColumn(columns, 29, "Product_POHODA_ID", "ID", visible: false);
                    RenderGridColumn(columns, 30, "Text", "Popis", width: "350px");
                    RenderGridColumn(columns, 31, "OUTPUT_POHODA_KcJedn", "Cena jednotková", width: "110px", format: "C", textAlign: GridTextAlign.Center);
                    RenderGridColumn(columns, 32, "Mnozstvi", "Množství", width: "110px", format: "N0", textAlign: GridTextAlign.Center);
                    RenderGridColumn(columns, 33, "Jednotka", "M.j.", width: "60px", textAlign: GridTextAlign.Center);
                    RenderGridColumn(columns, 34, "OUTPUT_POHODA_PriceNoTax", "Cena bez DPH", width: "110px", format: "C", textAlign: GridTextAlign.Center);
                    // Visibility comes from ComputeFieldInfosNON_UNIFORM: a column with no value
                    // in any line is hidden instead of showing an empty column.
                    RenderGridColumn(columns, 35, "Polozka_Pozadovana_Cena", "Poptávaná cena", width: "110px", format: "C", textAlign: GridTextAlign.Center, visible: infos["Polozka_Pozadovana_Cena"]);
                    RenderGridColumn(columns, 36, "Polozka_Pozadovana_Sleva_Procenta", "Požadovaná sleva", width: "110px", textAlign: GridTextAlign.Center, visible: infos["Polozka_Pozadovana_Sleva_Procenta"]);
                    RenderGridColumn(columns, 37, "Polozka_Poznamka_Zakaznik", "Poznámka", width: "350px", visible: infos["Polozka_Poznamka_Zakaznik"]);
                }));
                grid.CloseComponent();

                grid.OpenComponent<GridTemplates>(38);
                grid.AddAttribute(39, "EmptyRecordTemplate", (RenderFragment<EmptyRecordTemplateContext>)RenderEmptyGrid);
                grid.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
        };

        /// <summary>
        /// The label goes in as bold markup and the value as plain content. Labels are literals
        /// from RenderPoptavkaDetail, and AddContent encodes the user text.
        /// </summary>
        private static void RenderDetailLine(RenderTreeBuilder builder, int sequence, string label, string text)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "p");
            builder.AddMarkupContent(1, $"<strong>{label}</strong> ");
            builder.AddContent(2, text);
            builder.CloseElement();
            builder.CloseRegion();
        }


        /// <summary>
        /// Reads the state object and resets search and selection. It then builds the item lists on
        /// a pool thread, ends loading, requests focus, re-renders, and finally subscribes to
        /// GlobalData changes.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            // If this is null the method returns at once. IsLoading then stays true, the page
            // keeps showing the spinner, and no PropertyChanged handler is attached.
            _PageState = _globalData._Page_Poptavky_State;

            if (_PageState == null)
            {
                return;
            }


            // The state object outlives the page, so an old search text would filter the new grid
            // while the new search box starts empty. Clearing it keeps the two in agreement.
            _PageState.SearchText = string.Empty;
            if (_PageState.SELECTED_Item != null)
            {
                _PageState.SELECTED_Item = null;
            }

            // IsLoading is already true from its initializer; setting it again makes the spinner
            // explicit for this run.
            IsLoading = true;

            // ----------  TĚŽKÁ ČÁST V BACKGROUNDU  ----------
            await Task.Run(async () =>
            {
                // Copies the active company's Poptavky into a new ObservableCollection; with no
                // company or no list the page gets an empty collection rather than null.
                _PageState.LIST_Items = new ObservableCollection<PoptavkaItem>(
                    _globalData?.ACTIVE_CompanyItem?.Poptavky ?? Enumerable.Empty<PoptavkaItem>());

                // CreateVirtualPoptavka is called when GlobalData reports PoptavkaVirtualExists,
                // before filtering runs.
                if (_globalData.PoptavkaVirtualExists)
                {
                    _globalData.CreateVirtualPoptavka();
                }
                // ApplyFilterAsync re-renders through InvokeAsync, but IsLoading is still true at
                // that point, so that render still shows the spinner.
                await ApplyFilterAsync();                           // vytvoří LIST_FilteredItems
            });
            // -------------------------------------------

            IsLoading = false;
            // OnAfterRenderAsync does the focusing after the render that first contains the search
            // box with loading finished.
            _focusSearchRequested = true;

            // InvokeAsync brings the re-render back onto the renderer's synchronization context
            // after the awaited Task.Run.
            await InvokeAsync(StateHasChanged);
            // Subscribed last, after loading; Dispose removes the handler, and removing it is
            // harmless when init returned early and never added it.
            _globalData.PropertyChanged += OnGlobalDataChanged;
        }

        private string GetCssClassForRowSelected(PoptavkaItem item, PoptavkaItem SelectedItem)
        {
            if (SelectedItem == null)
            {
                return GetCssClassForRow(item);
            }

            if (item == null)
            {
                return "";
            }

            return GetCssClassForRow(item);
        }

        private string GetCssClassForRow(PoptavkaItem item)
        {
            return "";
        }


        /// <summary>
        /// PropertyChanged can be raised outside the renderer's context, so the re-render goes
        /// through InvokeAsync. Only IsConnectedToHub triggers it, which switches between the
        /// offline button and the action columns.
        /// </summary>
        private void OnGlobalDataChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Pokud se změnila vlastnost IsConnectedToHub, vyvoláme překreslení
            if (e.PropertyName == nameof(GlobalData.IsConnectedToHub))
            {
                // The returned task is not awaited; the handler only schedules the re-render.
                InvokeAsync(StateHasChanged);
            }
        }



        /// <summary>
        /// Only sets OBJEDNAVKAPOPTAVKA_povolit_nabidku on the given product and returns a
        /// completed task.
        /// </summary>
        public Task OpenNabidka(ProductItem product)
        {
            product.OBJEDNAVKAPOPTAVKA_povolit_nabidku = true;
            return Task.CompletedTask;
        }


        public async Task ToggleInfoPanel()
        {

        }

        public async Task ResetGridOrder()
        {
            // Before loading finishes the grid does not exist, and the click does nothing.
            if (GRID_ListPoptavka == null) return;
            // Clearing first removes any sorts the user added, so after the next call the only
            // sort is DatumVytvoreni descending, the same as the initial GridSortColumn.
            await GRID_ListPoptavka.ClearSortingAsync();
            var sortColumns = new List<SortColumn>
            {
                new SortColumn { Field = nameof(PoptavkaItem.DatumVytvoreni), Direction = SortDirection.Descending }
            };
            await GRID_ListPoptavka.SortColumnsAsync(sortColumns);
        }


        /// <summary>
        /// Flips IsTopPanelVisible in the shared state. The toolbar's EventCallback re-renders the
        /// page, and BuildRenderTree then passes the new value to COMPONENT_InfoPanel.
        /// </summary>
        public Task ToggleTopTanel()
        {
            if (_PageState != null)
            {
                // Because the flag lives in _PageState, the panel's open or closed state carries
                // over when the user leaves and returns to the page.
                _PageState.IsTopPanelVisible = !_PageState.IsTopPanelVisible;
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Flips IsFooterPanelVisible in the shared state, with the same null guard as
        /// ToggleTopTanel.
        /// </summary>
        public Task ToggleFooterPanel()
        {
            if (_PageState != null)
            {
                _PageState.IsFooterPanelVisible = !_PageState.IsFooterPanelVisible;
            }

            return Task.CompletedTask;
        }


        public async Task POPTAVKA_Add_Nabidka_Async(PoptavkaItem product, int amount)
        {
            await ApplyFilterAsync();
        }

        public async Task POPTAVKA_Set_Nabidka_Async(PoptavkaItem product, int amount)
        {
            await ApplyFilterAsync();
        }

        /// <summary>
        /// Asks the grid for what is still selected after the deselect. If records remain and the
        /// first equals the stored SELECTED_Item, the stored item is cleared; if none remain, it is
        /// cleared as well; otherwise it is left as it was.
        /// </summary>
        public async Task List_OnRowDeselected(RowDeselectEventArgs<PoptavkaItem> args)
        {
            // The grid's own selection list is the source of truth here rather than args, which
            // the method does not read.
            List<PoptavkaItem> list = await this.GRID_ListPoptavka.GetSelectedRecordsAsync();
            if (list.Count > 0)
            {
                if (_PageState.SELECTED_Item == list[0])
                {
                    _PageState.SELECTED_Item = null;
                }

                this.StateHasChanged();
            }
            else
                _PageState.SELECTED_Item = null;
        }

        public async Task List_OnRowSelected(RowSelectEventArgs<PoptavkaItem> args)
        {
            // Reads the current selection from the grid and stores its first record; an empty
            // selection clears SELECTED_Item.
            List<PoptavkaItem> list = await this.GRID_ListPoptavka.GetSelectedRecordsAsync();
            if (list.Count > 0)
            {
                // Only the first selected record is kept in the shared state.
                _PageState.SELECTED_Item = list[0];
                this.StateHasChanged();
            }
            else
            {
                _PageState.SELECTED_Item = null;
            }
        }

        /// <summary>
        /// Cancels a debounce that may still be pending, so no filter runs on a disposed page, and
        /// unhooks from GlobalData so the long-lived GlobalData no longer calls into this
        /// component.
        /// </summary>
        public void Dispose()
        {
            // Cancel makes the pending Task.Delay in FilterGridSyncFusionAsync throw
            // OperationCanceledException, which that method catches.
            _filterCts?.Cancel();
            _filterCts?.Dispose();
            if (_globalData != null)
            {
                _globalData.PropertyChanged -= OnGlobalDataChanged;
            }
        }

        private async void OnLocationChanged(object sender, Microsoft.AspNetCore.Components.Routing.LocationChangedEventArgs e)
        {
            await InvokeAsync(StateHasChanged);
        }


        /// <summary>
        /// Merges incoming filters into _PageState.FilterResult, then reruns ApplyFilterAsync. An
        /// OR entry with an empty list removes its key, and an AND entry with a null value removes
        /// its key; any other entry adds or replaces the key.
        /// </summary>
        private async Task ApplyFiltersUniversalAsync(FilterResult filterResult)
        {
            foreach (var kvp in filterResult.OrFilters)
            {
                // With OrFilters {"a": [], "b": [x]}, key a is removed from the state and key b is
                // set to [x].
                if (kvp.Value.Count > 0)
                {
                    _PageState.FilterResult.OrFilters[kvp.Key] = kvp.Value;
                }
                else
                {
                    _PageState.FilterResult.OrFilters.Remove(kvp.Key);
                }
            }

            // AND entries use null, not an empty list, as their removal marker.
            foreach (var kvp in filterResult.AndFilters)
            {
                if (kvp.Value != null)
                {
                    _PageState.FilterResult.AndFilters[kvp.Key] = kvp.Value;
                }
                else
                {
                    _PageState.FilterResult.AndFilters.Remove(kvp.Key);
                }

            }

            await ApplyFilterAsync();
        }

        /// <summary>
        /// Reports whether the two bit arrays share at least one set bit. It works on a clone, so
        /// neither input is changed by And: 1010 AND 0110 gives 0010, so the result is true.
        /// </summary>
        private bool BitwiseAndResultIsNonZero(System.Collections.BitArray bitArray1, System.Collections.BitArray bitArray2)
        {
            // BitArray.And throws ArgumentException when the lengths differ, so both arrays must
            // be the same length.
            System.Collections.BitArray? result = bitArray1.Clone() as System.Collections.BitArray;
            result?.And(bitArray2);

            if (result == null)
            {
                return false;
            }
            // OfType<bool> enumerates the non-generic BitArray as bools so LINQ can scan it.
            return result.OfType<bool>().Any(b => b);
        }

        /// <summary>
        /// The opposite test: true when no bit is set in both arrays, for example 1010 AND 0101
        /// gives 0000. A failed clone is treated as zero.
        /// </summary>
        private bool BitwiseAndResultIsZero(System.Collections.BitArray bitArray1, System.Collections.BitArray bitArray2)
        {
            System.Collections.BitArray? result = bitArray1.Clone() as System.Collections.BitArray;
            result?.And(bitArray2);

            if (result == null)
            {
                return true;
            }
            return result.OfType<bool>().All(b => !b);
        }


        /// <summary>
        /// Debounced search handler. It stores the text at once, cancels the previous wait, waits
        /// 300 ms and then filters with the same token. Typing "abc" quickly cancels the waits for
        /// "a" and "ab", so only "abc" is filtered, 300 ms after the last key.
        /// </summary>
        private async Task FilterGridSyncFusionAsync(InputEventArgs args)
        {
            // The text is stored before the delay, so any other ApplyFilterAsync call during the
            // wait already uses the newest text.
            _PageState.SearchText = args.Value?.ToString() ?? string.Empty;

            _filterCts?.Cancel();                                // přeruš starý
            _filterCts = new CancellationTokenSource();

            try
            {
                // A cancelled delay or a cancelled Task.Run inside ApplyFilterAsync both end in
                // the catch below, which ignores them.
                await Task.Delay(300, _filterCts.Token);         // debounce 
                await ApplyFilterAsync(_filterCts.Token);        // aplikuj filtr
            }
            catch (OperationCanceledException) { /* nový vstup přerušil starý */ }
        }



        /// <summary>
        /// Rebuilds LIST_FilteredItems from LIST_Items. Each search word must appear as a substring
        /// in at least one of OZ_VyjadreniText, USER_Poznamka or Cislo. The words are ANDed
        /// together, and both sides go through RemoveDiacritics and lowercasing before comparing.
        /// </summary>
        private async Task ApplyFilterAsync(CancellationToken ct = default)
        {
            // Returns without touching LIST_FilteredItems when the state or its full list is
            // missing.
            if (_PageState?.LIST_Items == null)
                return;

            string needle = (_PageState.SearchText ?? "")
                                .RemoveDiacritics()
                                .ToLowerInvariant();

            // Splitting on spaces with RemoveEmptyEntries makes "ab  12" give the words ab and 12,
            // and an empty or blank search gives no words, so every item is kept.
            var words = needle.Split(' ', StringSplitOptions.RemoveEmptyEntries);

            // The filtering runs on a pool thread, and the StateHasChanged afterwards is
            // marshalled back through InvokeAsync.
            var list = await Task.Run(() =>
            {
                // Where is deferred: the loop only chains one filter per word, and ToList below
                // runs them. "ab 12" keeps an item whose Cislo contains 12 and whose USER_Poznamka
                // contains ab, because each word may match a different field.
                IEnumerable<PoptavkaItem> q = _PageState.LIST_Items;
                foreach (var w in words)
                {
                    // The token is checked once per word while the query is being built; the
                    // enumeration in ToList does not check it.
                    ct.ThrowIfCancellationRequested();
                    // The C# foreach variable is new on every iteration, so each Where lambda
                    // keeps its own word rather than the last one.
                    q = q.Where(p =>
                        (p.OZ_VyjadreniText ?? "").RemoveDiacritics().ToLowerInvariant().Contains(w) ||
                        (p.USER_Poznamka ?? "").RemoveDiacritics().ToLowerInvariant().Contains(w) ||
                        (p.Cislo ?? "").RemoveDiacritics().ToLowerInvariant().Contains(w)
                    );
                }
                return q.ToList();
            }, ct);

            // A new collection replaces the old one instead of being changed in place; the grid
            // gets it through the DataSource attribute on the next render.
            _PageState.LIST_FilteredItems = new ObservableCollection<PoptavkaItem>(list);
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Merges new filter states into the given dictionary: a null value removes the key, and
        /// any other value adds or replaces it. With new {"a": null, "b": true} and current {"a":
        /// false}, the result is {"b": true}.
        /// </summary>
        private void UpdateFilter(Dictionary<string, bool?> newFilterStatuses, Dictionary<string, bool?> globalFilterStatuses)
        {
            foreach (var filter in newFilterStatuses)
            {
                if (!filter.Value.HasValue)
                {
                    if (globalFilterStatuses.ContainsKey(filter.Key))
                    {
                        globalFilterStatuses.Remove(filter.Key);
                    }
                }
                else
                {
                    // The indexer adds a missing key or overwrites an existing one, so duplicates
                    // cannot throw here.
                    globalFilterStatuses[filter.Key] = filter.Value;
                }
            }
        }



        /// <summary>
        /// Customer acceptance. It shows the grid spinner, saves the item as a sent order, asks
        /// SignalR to check for pending orders, then sends the accepted state through
        /// UPDATE_CUSTOMER_POPTAVKA. The steps run in that order, and each depends on the one
        /// before it returning.
        /// </summary>
        public async Task POPTAVKA_ZAKAZNIK_OBJEDNAT(PoptavkaItem poptavka)
        {
            if (poptavka == null)
            {
                return;
            }

            try
            {
                // GRID_ListPoptavka is used without a null check; the action buttons that lead
                // here only exist once the grid has rendered.
                await GRID_ListPoptavka.ShowSpinnerAsync();

                // The order save comes first, and the customer state is sent only after it returns
                // OK.
                var dbRes = (await _storeDataService.SavePoptavka_As_SEND_OrderAsync(poptavka));
                // On a failed save the method returns early; the finally block still hides the
                // spinner.
                if (dbRes.Result != ResultEnum__OK_Error.OK)
                {
                    _toastService.ShowToast("Chyba", "Něco se nepovedlo, zkuste to znovu.");
                    return;
                }

                // refresh "zpracování objednávek" in power user
                await _signalRService.CheckForPendingOrdersAsync();

                // potvrzení přijetí poptávky zákazníkem
                var res = await UPDATE_CUSTOMER_POPTAVKA(poptavka, true);
                // UPDATE_CUSTOMER_POPTAVKA has already set the item to ZAK_prijata or restored its
                // old state, and it returns OK or ERROR with the server's message.
                if (res.Result == ResultEnum__OK_Error.OK)
                {
                    _toastService.ShowToast("INFO", "Objednávka byla úspěšně objednána");
                }
                else
                {
                    _toastService.ShowToast("Chyba", res.Message ?? "Nepodařilo se potvrdit poptávku.");
                }
            }
            finally
            {
                // Runs on success, on the early return and on exceptions, so the grid spinner
                // cannot stay visible.
                await GRID_ListPoptavka.HideSpinnerAsync();
            }
        }

        /// <summary>
        /// Customer rejection. It sends the rejected state through UPDATE_CUSTOMER_POPTAVKA, which
        /// changes the row and shows its own toast on failure; nothing is shown on success.
        /// </summary>
        public async Task POPTAVKA_ZAKAZNIK_ZRUSIT(PoptavkaItem poptavka)
        {
            if (poptavka != null)
            {
                // potvrzení 
                var res = await UPDATE_CUSTOMER_POPTAVKA(poptavka, false);
            }
        }

        /// <summary>
        /// Sets the item to processing, sends the customer decision over SignalR, then sets the
        /// final state or restores the old one. Passing true gives ZAK_prijata with a
        /// USER_DatumRozhodnutí timestamp; a failure puts back the earlier state, such as
        /// ZAK_ceka_na_rozhodnuti.
        /// </summary>
        private async Task<ReturnValue__OK_Error> UPDATE_CUSTOMER_POPTAVKA(PoptavkaItem poptavka, bool bnewStav_isSchavalena)
        {
            string SpID = poptavka.POHODA_POPTAVKA_ID;
            var sLOCAL_CUSTOMER_Schvaleno = bnewStav_isSchavalena;
            // Saved before the processing marker overwrites it, so a failed call can put it back.
            var PuvodniStav = poptavka.StavPoptavky_GLOBAL;

            // Nastavení spinneru
            poptavka.StavPoptavky_GLOBAL = StavPoptavky_GLOBAL.processing;

            // SET THIS command to the Powerusers
            var res = (await _signalRService.SEND_FROM_CLIENT__FOR_SERVER_INQUIRY_CUSTOMER_STATE(SpID, sLOCAL_CUSTOMER_Schvaleno));

            // On success the item is updated locally, and the grid shows the new state without a
            // reload.
            if (res.Result == ResultEnum__OK_Error.OK)
            {
                poptavka.USER_DatumRozhodnutí = DateTime.Now;
                // ZAK_prijata and ZAK_zrusena are not in the customer-button condition, so the
                // row's buttons disappear after a successful decision.
                poptavka.StavPoptavky_GLOBAL = sLOCAL_CUSTOMER_Schvaleno ? StavPoptavky_GLOBAL.ZAK_prijata : StavPoptavky_GLOBAL.ZAK_zrusena;
                return new()
                {
                    Result = ResultEnum__OK_Error.OK
                };
            }
            else
            {
                // Restoring the old state brings the row's buttons back, so the user can try
                // again.
                poptavka.StavPoptavky_GLOBAL = PuvodniStav;
                _toastService.ShowToast("NELZE POTVRDIT", res.Message);

                return new()
                {
                    Result = ResultEnum__OK_Error.ERROR,
                    Message = res.Message
                };
            }
        }

        /// <summary>
        /// Prepares the order page to edit this item. It loads the products, records the item's
        /// Cislo as the original, clears the OZ fields, carries over the customer's due date and
        /// note, and then navigates to /objednavka/.
        /// </summary>
        public async Task POPTAVKA_OZ_MODIFIKOVAT(PoptavkaItem poptavka)
        {
            if (poptavka != null)
            {
                // Loads the products from the item into GlobalData before the order page is
                // opened.
                _globalData.UpdateProductsFromPoptavka(poptavka);

                // do state předávám popis potřebných činností
                _Page_ObjednavkaPoptavkaNabidka_State.OBJEDNAVKAPOPTAVKA_PuvodniObjednavkaCislo = string.Empty;
                // The original order number is cleared and the original item number is set,
                // marking the next order page visit as an edit of this item.
                _Page_ObjednavkaPoptavkaNabidka_State.OBJEDNAVKAPOPTAVKA_PuvodniPoptavkaCislo = poptavka.Cislo;

                _Page_ObjednavkaPoptavkaNabidka_State.OBJEDNAVKAPOPTAVKA_jmenoOZ = string.Empty;
                _Page_ObjednavkaPoptavkaNabidka_State.OBJEDNAVKAPOPTAVKA_datumOZ = null;
                _Page_ObjednavkaPoptavkaNabidka_State.OBJEDNAVKAPOPTAVKA_vyjadreniOZ = string.Empty;
                // With no due date on the item, the default is 14 days from now.
                _Page_ObjednavkaPoptavkaNabidka_State.OBJEDNAVKAPOPTAVKA_USER_PozadovaneDatumSplatnosti = poptavka.USER_PozadovaneDatumSplatnosti ?? DateTime.Now.AddDays(14);
                _Page_ObjednavkaPoptavkaNabidka_State.OBJEDNAVKAPOPTAVKA_USER_poznamka = poptavka.USER_Poznamka;

                // A due date that has already passed is replaced: one that ended three days ago
                // becomes now plus 14 days, and a toast tells the user.
                if (_Page_ObjednavkaPoptavkaNabidka_State.OBJEDNAVKAPOPTAVKA_USER_PozadovaneDatumSplatnosti < DateTime.Now)
                {
                    _toastService.ShowToast("INFO", "Upravuji požadovanou splatnost");
                    _Page_ObjednavkaPoptavkaNabidka_State.OBJEDNAVKAPOPTAVKA_USER_PozadovaneDatumSplatnosti = DateTime.Now.AddDays(14);
                }

                // Navigation comes last, after every state field is set, so the order page opens
                // with the full state.
                _globalData.NavigateToPage("/objednavka/");
            }
        }

        /// <summary>
        /// Copy: loads the item's products and opens the order page. It sets none of the
        /// _Page_ObjednavkaPoptavkaNabidka_State fields that POPTAVKA_OZ_MODIFIKOVAT fills.
        /// </summary>
        private async Task POPTAVKA_POPTAVKA_Kopie(PoptavkaItem poptavka)
        {
            if (poptavka != null)
            {
                _globalData.UpdateProductsFromPoptavka(poptavka);
                _globalData.NavigateToPage("/objednavka/");
            }
        }




        /// <summary>
        /// Opens the approve version of the OZ dialog for a non-null item; the decision is only
        /// sent when the user presses Odeslat.
        /// </summary>
        public async Task POPTAVKA_OZ_SCHVALENA(PoptavkaItem poptavka)
        {
            if (poptavka != null)
            {
                OpenOZCommentConfirmDialog(poptavka);
            }
        }

        /// <summary>
        /// Opens the reject version of the OZ dialog; like approval, nothing is sent until Odeslat.
        /// </summary>
        public async Task POPTAVKA_OZ_ODMITNUTA(PoptavkaItem poptavka)
        {
            if (poptavka != null)
            {
                OpenOZCommentStornoDialog(poptavka);
            }
        }





        private void OpenCustomerCommentConfirmDialog(PoptavkaItem poptavka)
        {
            IsOZCommentDialogVisible = true;
            bPOPTAVKA_OZ_SCHVALENA = true;
            POPTAVKA_id = poptavka.POHODA_POPTAVKA_ID;
        }


        /// <summary>
        /// Prepares the approve dialog: the public note is prefilled from the order page state, the
        /// internal note starts empty, and the title, placeholders, approve flag and target id are
        /// set. The dialog appears on the re-render that follows the button's EventCallback.
        /// </summary>
        private void OpenOZCommentConfirmDialog(PoptavkaItem poptavka)
        {
            // Prefilled from OBJEDNAVKAPOPTAVKA_vyjadreniOZ, or empty when that state or value is
            // missing.
            OZCommentPublic = _Page_ObjednavkaPoptavkaNabidka_State?.OBJEDNAVKAPOPTAVKA_vyjadreniOZ ?? string.Empty;
            OZCommentInternal = string.Empty;

            // The title carries the item's Cislo, so the OZ can see which row the dialog acts on.
            OZCommentDialogHeader = "Potvrzení POPTÁVKY " + poptavka.Cislo;
            OZCommentDialogPlaceholderPublic = "Vyjádření k POTVRZENÉ poptávce (zákazník uvidí)";
            OZCommentDialogPlaceholderInternal = "Důvody, kalkulace, interní informace (neviditelné pro zákazníka)";

            // The flag and POPTAVKA_id are set together with visibility, so Odeslat always has a
            // target and a decision.
            IsOZCommentDialogVisible = true;
            bPOPTAVKA_OZ_SCHVALENA = true;
            POPTAVKA_id = poptavka.POHODA_POPTAVKA_ID;
        }

        /// <summary>
        /// Same as OpenOZCommentConfirmDialog but for rejection; it sets bPOPTAVKA_OZ_SCHVALENA to
        /// false, which also switches the dialog to the oz-storno styling.
        /// </summary>
        private void OpenOZCommentStornoDialog(PoptavkaItem poptavka)
        {
            OZCommentPublic = _Page_ObjednavkaPoptavkaNabidka_State?.OBJEDNAVKAPOPTAVKA_vyjadreniOZ ?? string.Empty;
            OZCommentInternal = string.Empty;

            OZCommentDialogHeader = "Storno POPTÁVKY " + poptavka.Cislo;
            OZCommentDialogPlaceholderPublic = "Vyjádření k ODMÍTNUTÉ poptávce (zákazník uvidí)";
            OZCommentDialogPlaceholderInternal = "Důvody odmítnutí, interní domluvy (neviditelné pro zákazníka)";

            IsOZCommentDialogVisible = true;
            // False here makes ConfirmOZCommentDialog send a rejection and later set OZ_odmitnuta.
            bPOPTAVKA_OZ_SCHVALENA = false;
            POPTAVKA_id = poptavka.POHODA_POPTAVKA_ID;
        }




        /// <summary>
        /// Sends the OZ decision for the item in POPTAVKA_id with both notes and the OZ's id. It
        /// shows the item as processing during the call, then either stores the decision on the
        /// item or restores its previous state.
        /// </summary>
        private async Task ConfirmOZCommentDialog()
        {
            // The texts and the decision are copied before anything is awaited. Another row's
            // dialog can be opened during the call and overwrite these fields.
            var publicText = OZCommentPublic;
            var internalText = OZCommentInternal;
            var bIsConfirmed = bPOPTAVKA_OZ_SCHVALENA;

            // With no active power user the id sent is an empty string.
            var ozId = _globalData?.ACTIVE_PowerUserItem?.POHODA_PowerUserID ?? "";

            // The dialog is hidden before the server call, which lets the OZ open another row's
            // dialog while this one is still running.
            IsOZCommentDialogVisible = false;

            // This lookup and the POPTAVKA_id argument below are both evaluated before the first
            // await, so they use this dialog's target.
            var nalezenaPoptavka = _PageState?.LIST_Items?.FirstOrDefault(p => p.POHODA_POPTAVKA_ID == POPTAVKA_id);

            // Kept so a failed call can restore the exact earlier state.
            var PuvodniStav = nalezenaPoptavka.StavPoptavky_GLOBAL;

            // Nastavení spinneru
            nalezenaPoptavka.StavPoptavky_GLOBAL = StavPoptavky_GLOBAL.processing;

            // SET THIS command to the Powerusers
            var res = (await _signalRService.SEND_FROM_CLIENT__FOR_SERVER_INQUIRY_OZ_STATE(POPTAVKA_id, bIsConfirmed, publicText, ozId, internalText));

            // Success stores the notes and the time locally, so the row detail shows them without
            // a refresh.
            if (res.Result == ResultEnum__OK_Error.OK)
            {
                nalezenaPoptavka.OZ_VyjadreniText = publicText;
                nalezenaPoptavka.OZ_VyjadreniInterniText = internalText;
                nalezenaPoptavka.OZ_DatumVyjadreni = DateTime.Now;

                // Approval moves the inquiry to ZAK_ceka_na_rozhodnuti, which is the
                // state the customer then acts on. Rejection ends it as OZ_odmitnuta. The OZ and
                // customer sub-states are set to match, so all three fields always agree after a
                // successful call.
                nalezenaPoptavka.StavPoptavky_GLOBAL = bIsConfirmed ? StavPoptavky_GLOBAL.ZAK_ceka_na_rozhodnuti : StavPoptavky_GLOBAL.OZ_odmitnuta;

                // OZ_StavVyjadreni and USER_StavVyjadreni follow the same decision as the global
                // state.
                nalezenaPoptavka.OZ_StavVyjadreni = bIsConfirmed ? OZ_Stav.schvaleno : OZ_Stav.odmitnuto;
                nalezenaPoptavka.USER_StavVyjadreni = bIsConfirmed ? Customer_Stav.posledni_stav_byla_schvalena : Customer_Stav.posledni_stav_byla_odmitnuta;
            }
            else
            {
                // Putting back the earlier state brings the row's OZ buttons back for another try.
                nalezenaPoptavka.StavPoptavky_GLOBAL = PuvodniStav;
                _toastService.ShowToast("NELZE POTVRDIT", res.Message);
            }

            // This must stay last. It clears POPTAVKA_id, both comment texts and
            // bPOPTAVKA_OZ_SCHVALENA. When another inquiry's dialog was opened during the call,
            // those fields are that dialog's, so they are left as they are.
            if (!IsOZCommentDialogVisible)
                CloseOZCommentDialog();
        }

        /// <summary>
        /// Clears everything that belongs to the OZ dialog: target id, decision flag, visibility
        /// and both note texts.
        /// </summary>
        private void CloseOZCommentDialog()
        {
            POPTAVKA_id = string.Empty;
            bPOPTAVKA_OZ_SCHVALENA = false;
            IsOZCommentDialogVisible = false;
            OZCommentPublic = string.Empty;
            OZCommentInternal = string.Empty;
        }



        /// <summary>
        /// Returns a map from field name to "some line has a non-blank value". All entries start
        /// false, a null item list returns them as they are, and passing the same field name twice
        /// makes ToDictionary throw.
        /// </summary>
        private IDictionary<string, bool> ComputeFieldInfosNON_UNIFORM(
    IEnumerable<PoptavkaRadekItem> items,
    params (string FieldName, Func<PoptavkaRadekItem, string> Selector)[] fields)
        {
            // Výchozí: všechny příznaky false (nebyla vyplněna)
            var result = fields.ToDictionary(f => f.FieldName, _ => false);

            // With no lines, every optional detail column stays hidden.
            if (items == null)
                return result;

            // Projdeme řádky a postupně doplňujeme true, když najdeme neprázdnou hodnotu
            foreach (var item in items)
            {
                // Inner loop over the requested fields, run for each line.
                foreach (var f in fields)
                {
                    var fName = f.FieldName;
                    var getter = f.Selector;

                    // Fields already known to be true are skipped, so their selectors are not
                    // called again.
                    if (result[fName]) // už je true → pokračuj
                        continue;

                    var val = getter(item);
                    // Whitespace counts as empty: values of "" and " " leave the field false,
                    // while "ok" sets it true.
                    if (!string.IsNullOrWhiteSpace(val))
                        result[fName] = true;
                }

                // Pokud jsou všechny fieldy true, můžeme skončit dřív
                if (result.Values.All(v => v))
                    break;
            }

            // The outer loop stops early once every field is true, so a long line list is not
            // scanned further after that.
            return result;
        }


        // FOCUS 
        private bool _focusSearchRequested;

        /// <summary>
        /// Focuses the search box once, after the first render that has loading finished and the
        /// box reference captured.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // All three conditions are needed: the request flag set by OnInitializedAsync, loading
            // finished, and the reference captured by RenderToolbar.
            if (_focusSearchRequested && !IsLoading && searchBoxRef != null)
            {
                // The flag is cleared before the await, so a render that happens during the delay
                // does not start a second focus.
                _focusSearchRequested = false;
                await Task.Delay(25);               // bezpečná mikropauza
                // FocusAsync is called only after the 25 ms delay has passed.
                await searchBoxRef.FocusAsync();
            }
        }




        /// <summary>
        /// Obnoví cloudová data podle aktuálního režimu aplikace
        ///   • basic_user  → REFRESH_Company_USER_ONLINE__Async
        ///   • power_user  → SWITCH_Company_POWERUSER_ONLINE__Async
        /// Bezpečně přeskakuje, pokud není zvolena firma nebo režim není relevantní.
        /// </summary>
        private async Task RefreshCloudData()
        {
            // 1) Pokud není žádná firma, nemá smysl dál pokračovat
            if (_globalData?.ACTIVE_CompanyItem == null)
                return;

            // Re-renders before the refresh starts; any exception from the chosen refresh path is
            // caught below and written to the console.
            await InvokeAsync(StateHasChanged);                    // okamžité UI blokování, pokud je aplikováno
            try
            {
                // 2) Rozskok podle režimu
                if (_globalData.MOD_APLIKACE__AppUserMode == AppUserMode.basic_user)
                {
                    // basic_user refreshes by the active user's key; the called method does
                    // nothing when that user is null.
                    await REFRESH_Company_USER_ONLINE__Async(_globalData?.ACTIVE_UserItem, "/poptavky/");
                }
                else if (_globalData.MOD_APLIKACE__AppUserMode == AppUserMode.power_user)
                {
                    // power_user refreshes by the company's key; ACTIVE_CompanyItem was already
                    // checked for null above.
                    await SWITCH_Company_POWERUSER_ONLINE__Async(_globalData?.ACTIVE_CompanyItem, "/poptavky/");
                }
                // V ostatních režimech (např. public_user) pravděpodobně není REFRESH potřeba.
            }
            catch (Exception ex)
            {
                // The two refresh methods catch their own exceptions and print only the message;
                // this outer catch prints the whole exception object.
                Console.WriteLine(ex);
            }
        }



        /// <summary>
        /// Asks GlobalData to create the virtual PoptavkaItem and reruns the filter so the grid
        /// gets a fresh collection; it does nothing when the page state is missing.
        /// </summary>
        public async Task AddVirtualPoptavka()
        {
            if (_PageState == null)
                return;

            _globalData.CreateVirtualPoptavka();                          // nový PoptavkaItem
            await ApplyFilterAsync();                            // znovu načti/filtruj
        }


        /// <summary>
        /// Refreshes by company key through RefreshClientAsync, passing null for the user key and
        /// the navigation target, then reruns the filter. A null company does nothing; exceptions
        /// are printed by message only.
        /// </summary>
        public async Task SWITCH_Company_POWERUSER_ONLINE__Async(CompanyItem company, string OnSuccesNAvigateTo)
        {
            if (company != null)
            {

                // Re-renders before the long call starts, matching RefreshCloudData.
                await InvokeAsync(StateHasChanged);
                try
                {
                    // The company key goes in the first argument and the user key slot is null;
                    // REFRESH_Company_USER_ONLINE__Async passes the reverse.
                    var a = await _signalRService.RefreshClientAsync(company.COMPANY_KEY, null, OnSuccesNAvigateTo);

                    // Rebuilds LIST_FilteredItems from LIST_Items with the current search text
                    // after the refresh returns.
                    await ApplyFilterAsync();

                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }

        }

        /// <summary>
        /// The user-key version of the refresh: a null user does nothing, and otherwise it runs
        /// RefreshClientAsync with the user key and then ApplyFilterAsync.
        /// </summary>
        public async Task REFRESH_Company_USER_ONLINE__Async(UserItem user, string OnSuccesNAvigateTo)
        {
            if (user != null)
            {

                await InvokeAsync(StateHasChanged);
                try
                {
                    // Company key null, user key given, with the same navigation target string.
                    var a = await _signalRService.RefreshClientAsync(null, user.USER_KEY, OnSuccesNAvigateTo);
                    // Refiltering after the refresh keeps the search text the user typed applied
                    // to the list.
                    await ApplyFilterAsync();
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }
        }


        /// <summary>
        /// Page CSS emitted on every render through AddMarkupContent. It holds the rules the
        /// generated markup depends on: .oz-dialog with oz-ok / oz-storno and the note-block
        /// classes, the toolbar, grid-wrapper and e-spin-center-2 layout, center-items, and
        /// icon-only-button. In this verbatim string, doubled quotes produce single quotes, so
        /// content: """" writes content: "".
        /// </summary>
        private const string csPageStyle = @"<style>

    /* === OZ Dialog – FULL CSS ===
       - Plnošířková stavová linka nahoře (zelená/červená) kotvená na .e-dialog
       - Vlastní close v pravém horním rohu
       - Stylování headeru a obsahu (dual-note)
       Pozn.: Ujistěte se, že je tento CSS načten PO Syncfusion theme, aby nedošlo k přepsání. */

    /* Kořen dialogu – Syncfusion nasazuje CssClass na .e-dialog,
       proto použijeme .oz-dialog.e-dialog (stejný element, ne potomek). */
    .oz-dialog.e-dialog {
        position: relative;
        border-radius: 12px;
        overflow: hidden; /* nechť se horní pruh i obsah správně zaoblí */
        background: #fff;
    }

        /* Plnošířkový stavový pruh úplně nahoře */
        .oz-dialog.e-dialog::before {
            content: """";
            position: absolute;
            top: 0;
            left: 0;
            right: 0;
            height: 4px;
            background: transparent; /* barvu přepneme níže */
            pointer-events: none;
        }

    /* Barvy podle stavu (přidáno v Razor: CssClass=""oz-dialog oz-ok"" / ""oz-dialog oz-storno"") */
    .oz-dialog.oz-ok.e-dialog::before {
        background: #28a745;
    }

    .oz-dialog.oz-storno.e-dialog::before {
        background: #dc3545;
    }

    /* === Header layout === */
    .oz-dialog .e-dlg-header-content {
        position: relative; /* kvůli našemu křížku */
        display: flex;
        align-items: center;
        gap: 10px;
        padding: 8px 44px 8px 12px; /* rezerva vpravo pro close */
        width: 100%;
        box-sizing: border-box;
        border-bottom: 1px solid #f0f2f5; /* oddělovač hlavičky */
        background: #fff;
    }

    /* Obsah hlavičky (ikona, texty) */
    .oz-dialog .ozd-header {
        display: flex;
        align-items: center;
        gap: 10px;
        width: 100%;
    }

    .oz-dialog .ozd-header-icon {
        font-size: 18px;
        opacity: .9;
    }

    .oz-dialog.oz-ok .ozd-header-icon {
        color: #28a745;
    }

    .oz-dialog.oz-storno .ozd-header-icon {
        color: #dc3545;
    }

    .oz-dialog .ozd-header-text {
        display: flex;
        flex-direction: column;
        line-height: 1.2;
    }

    .oz-dialog .ozd-title {
        font-size: 15px;
        font-weight: 600;
    }

    .oz-dialog .ozd-subtitle {
        font-size: 12px;
        color: #6c757d;
        display: flex;
        align-items: center;
        gap: 6px;
    }

    /* Vlastní křížek – vpravo nahoře */
    .oz-dialog .ozd-iconbtn {
        position: absolute;
        top: 8px;
        right: 8px;
        border: 0;
        background: transparent;
        cursor: pointer;
        padding: 6px;
        border-radius: 8px;
        z-index: 2; /* nad obsahem */
    }

        .oz-dialog .ozd-iconbtn:hover {
            background: #f6f7f9;
        }

    /* Preventivně skryj defaultní close, pokud by byl někde zapnutý */
    .oz-dialog .e-dlg-header-content .e-dlg-closeicon-btn {
        display: none !important;
    }

    /* === Content – ""dual-note"" bloky === */
    .oz-dialog .dual-note {
        display: flex;
        flex-direction: column;
        gap: 16px;
        margin-top: 8px;
    }

    .oz-dialog .note-block {
        padding: 12px 14px;
        border-radius: 12px;
        background: #fff;
        box-shadow: 0 1px 4px rgba(0,0,0,0.06);
        border-left: 3px solid transparent;
    }

    .oz-dialog .note-header {
        display: flex;
        align-items: center;
        gap: 6px;
        margin-bottom: 6px;
        font-size: 14px;
        font-weight: 500;
        line-height: 1.2;
    }

    .oz-dialog .pill {
        margin-left: auto;
        font-size: 11px;
        padding: 1px 6px;
        border-radius: 999px;
        display: inline-flex;
        align-items: center;
        gap: 4px;
        line-height: 1.4;
    }

    .oz-dialog .pill-public {
        background: #e6f4ea;
        color: #1e7e34;
    }

    .oz-dialog .pill-internal {
        background: #eceff2;
        color: #495057;
    }

    .oz-dialog .note-meta {
        display: flex;
        justify-content: space-between;
        align-items: center;
        gap: 8px;
        margin-top: 8px;
        padding-top: 6px;
        border-top: 1px dashed #dfe3e7;
        font-size: 12px;
        color: #6c757d;
    }

    .oz-dialog .note-hint {
        display: inline-flex;
        align-items: center;
        gap: 6px;
    }

    .oz-dialog .note-counter {
        font-variant-numeric: tabular-nums;
    }

    .oz-dialog .input-wide {
        width: 100%;
    }

    /* === Footer + overlay === */
    .oz-dialog .e-dlg-content {
        padding-top: 12px;
    }

    .oz-dialog .e-footer-content {
        border-top: 1px solid #f0f2f5;
    }

    /* Volitelné: ztmavení pozadí pod dialogem */
    .e-dlg-overlay {
        background-color: #0b0f19;
        opacity: .35;
    }

    /*=================== DETAIL GRID ===========================*/
    .detail-container {
        display: grid;
        gap: 1rem;
        /* výchozí jen jeden sloupec (grid pod textem) */
        grid-template-columns: 1fr;
    }

    .detail-info-compact p {
        margin: 0.1rem 0;
        font-size: 0.75rem;
        line-height: 1.1;
    }

    .subdetail-info-compact {
        display: flex;
        flex-wrap: wrap; /* zalamování, pokud se nevejdou */
        align-items: center; /* svislé centrování */
        gap: 0.5rem; /* mezera mezi položkami */
    }

    .info-pair {
        /* oddělovač mezi položkami */
        padding-right: 0.5rem;
        margin-right: 0.5rem;
        font-size: 0.75rem;
        border-right: 1px solid #ccc;
        /* případně: white-space: nowrap; aby se nerozpojovalo */
    }

    /* zruší oddělovač u poslední položky */
    .subdetail-info-compact .info-pair:last-child {
        border-right: none;
        padding-right: 0;
        margin-right: 0;
    }

    .compact-grid .e-row, .compact-grid .e-alt-row {
        height: 14px !important;
    }

    .compact-grid .e-headercell {
        height: 14px !important;
    }

        .compact-grid .e-headercell .e-headertext,
        .compact-grid .e-rowcell {
            padding: 1px 1px;
            font-size: 0.75rem;
        }

    /* === UNIFIKACE DIALOGU /poptavky -> vzhled /objednavky === */

    /* Základ ""note-block"" jako na /objednavky: bílé pozadí + zelený výchozí pruh */
    .oz-dialog .note-block {
        padding: 12px 14px;
        border-radius: 12px;
        background: #fff; /* stejné jako objednávky */
        box-shadow: 0 1px 4px rgba(0,0,0,0.06);
        border-left: 3px solid #28a745; /* výchozí zelený pruh pro veřejné */
        margin-top: 8px;
    }

    /* Veřejná poznámka – explicitně bílé pozadí + zelený pruh */
    .oz-dialog .note-public {
        background: #fff; /* přepis z rgba(...) */
        border-left-color: #28a745;
    }

    /* Interní poznámka – bílé pozadí + šedý pruh (stejně jako na objednávkách) */
    .oz-dialog .note-private {
        background: #fff; /* přepis z rgba(...) */
        border-left-color: #6c757d;
    }

    /* Alias pro případ, že někde ještě zůstalo staré názvosloví */
    .oz-dialog .note-internal {
        background: #fff; /* stejné jako note-private */
        border-left-color: #6c757d;
    }

    /* Pilulky – stejné barvy jako na /objednavky */
    .oz-dialog .pill-public {
        background: #e6f4ea;
        color: #1e7e34;
    }

    .oz-dialog .pill-private,
    .oz-dialog .pill-internal {
        background: #eceff3;
        color: #495057;
    }

    .icon-only-button {
        width: 28px;
        height: 28px;
        border-radius: 50%;
        padding: 0 !important;
        margin: auto;
        display: flex !important;
        align-items: center;
        justify-content: center;
    }

        .icon-only-button .e-btn-icon {
            margin: 0 !important;
            padding: 0 !important;
            font-size: 18px;
            line-height: 1;
            width: auto;
            position: relative;
            left: -1px; /* klíčové dorovnání doleva */
        }

    .fix-icon .e-icons {
        color: #0078d4 !important; /* Nahraď #0078d4 požadovanou barvou */
    }

    /* Stylování hlavičky gridu */
    .grid_header {
        display: flex;
        align-items: center;
        justify-content: space-between; /* Zajistí, že levý blok bude vlevo a pravý zabere zbývající prostor */
        width: 100%;
        margin-top: -5px; /* Menší odsazení od horního okraje SfCard */
        margin-bottom: 4px; /* Větší mezera mezi tímto blokem a SfGrid */
    }

    /* Levá část – text PRODUKT */
    .left-text {
        flex: 0; /* Nemá se roztahovat */
        text-align: left; /* Text bude zarovnaný vlevo */
    }

    /* Pravá část – vycentrované ovládací prvky */
    .center-items {
        flex: 1; /* Zabere zbývající prostor */
        display: flex;
        align-items: center;
        justify-content: center;
        gap: 10px; /* Volitelně přidá mezery mezi prvky */
    }
    /* ZKONEC ZAHLAVI NA SF GRIDEM */

    /* GRID označená položka pozadí */

    /* Přizpůsobení barvy pozadí vybraného řádku v Syncfusion Grid */
    .e-grid .e-selectionbackground {
        background-color: var(--primary-highlight-color) !important;
    }

        .e-grid .e-selectionbackground * {
            color: white !important;
        }

        /*ikony na radku - rozbaleni detailu zadani procent anebo ceny*/
        .e-grid .e-selectionbackground .fix-icon .e-icons {
            color: var(--primary-icon-color) !important; /* nahraď požadovanou barvou */
        }

    /* VIP */
    .row-height0 {
        background-color: var(--primary-vip-bgcolor) !important;
    }

        .row-height0 .e-rowcell {
            color: var(--primary-vip-fgcolor) !important;
        }

        .row-height0 .e-control.e-numerictextbox {
            background-color: var(--primary-vip-bgcolor) !important;
            color: var(--primary-vip-fgcolor) !important;
        }

    /* prod 1 */
    .row-height1 {
        background-color: var(--primary-prod1-bgcolor);
    }

        .row-height1 .e-rowcell {
            color: var(--primary-prod1-fgcolor) !important;
        }

        .row-height1 .e-control.e-numerictextbox {
            background-color: var(--primary-prod1-bgcolor) !important;
            color: var(--primary-prod1-fgcolor) !important;
        }

    /* prod 2 */
    .row-height2 {
        background-color: var(--primary-prod2-bgcolor);
    }

        .row-height2 .e-rowcell {
            color: var(--primary-prod2-fgcolor) !important;
        }

        .row-height2 .e-control.e-numerictextbox {
            background-color: var(--primary-prod2-bgcolor) !important;
            color: var(--primary-prod2-fgcolor) !important;
        }

    /* prod 3 */
    .row-height3 {
        background-color: var(--primary-prod3-bgcolor);
    }

        .row-height3 .e-rowcell {
            color: var(--primary-prod3-fgcolor) !important;
        }

        .row-height3 .e-control.e-numerictextbox {
            background-color: var(--primary-prod3-bgcolor) !important;
            color: var(--primary-prod3-fgcolor) !important;
        }

    /* prod ostatni */
    .row-height4 {
        background-color: var(--primary-prod4-bgcolor);
    }

        .row-height4 .e-rowcell {
            color: var(--primary-prod4-fgcolor) !important;
        }

        .row-height4 .e-control.e-numerictextbox {
            background-color: var(--primary-prod4-bgcolor) !important;
            color: var(--primary-prod4-fgcolor) !important;
        }

    .highlighted-style .e-control.e-numerictextbox {
        background-color: var(--primary-highlight-color) !important;
        color: #ffffff !important;
    }

    /* Zajistíme, aby hlavní kontejnery měly plnou výšku a dovolily dynamické roztažení */
    .page-container,
    .content {
        height: 100%;
        margin-top: -10px;
        display: flex;
        flex-direction: column;
        min-height: 0;
    }

    /* Nastavení spinneru */
    .e-spin-center-2 {
        position: absolute;
        top: 50%;
        left: 50%;
        transform: translate(-50%, -50%);
        z-index: 10; /* Zajištění, že spinner je nad gridy */
    }
    /* ======================================================================= */
    /*                             FONTY V GRIDU                               */
    .small-font {
        font-size: 12px; /* zmenšení velikosti písma */
        margin: 0; /* odstraní vnější odsazení */
        padding: 0; /* odstraní vnitřní odsazení */
        line-height: 1; /* nastaví mezery mezi řádky na minimum */
    }

    .font-12 {
        font-size: 12px; /* nastavte velikost dle potřeby */
    }

    .sfgrid-header-no-break-sizedown {
        white-space: nowrap; /* zabrání zalomení textu */
        font-size: clamp(8px, 2vw, 14px);
        /* minimální velikost 12px, preferovaná podle šířky viewportu (2vw), maximálně 18px */
    }

    .sfgrid-header-no-break_size12 {
        white-space: nowrap;
        word-break: normal;
        overflow-wrap: normal;
        hyphens: none;
        font-size: 12px;
    }

    .sfgrid-header-no-break {
        white-space: nowrap;
        word-break: normal;
        overflow-wrap: normal;
        hyphens: none;
    }

    .sfgrid-header-no-break_space_size14 {
        white-space: normal; /* Umožní zalamování řádků */
        word-break: normal; /* Zabrání zalomení uprostřed slova */
        overflow-wrap: normal; /* Zaručí zalamování jen na vhodných místech (mezery) */
        hyphens: none; /* Nepovolí automatické dělení slov */
    }

    .sfgrid-header-no-break_space_size12 {
        white-space: normal; /* Umožní zalamování řádků */
        word-break: normal; /* Zabrání zalomení uprostřed slova */
        overflow-wrap: normal; /* Zaručí zalamování jen na vhodných místech (mezery) */
        hyphens: none; /* Nepovolí automatické dělení slov */
        font-size: 12px;
    }

    /* Kontejner pro oba gridy – povoluje dynamické roztažení */
    .grid-container {
        flex: 1;
        display: flex;
        flex-direction: column;
        overflow: visible; /* Změněno z hidden, aby se kontejner přizpůsobil obsahu */
        min-height: 0;
    }

        /* Obě karty (horní a dolní) mají být flexibilní a vyplnit dostupné místo */
        .grid-container > .grid-card,
        .grid-container > .footer-card {
            flex: 1 1 0%;
            min-height: 0;
            overflow: hidden;
            height: 100%;
        }

    /* SfGrid uvnitř karet vyplní výšku rodiče a scrollovatelný obsah bude viditelný */
    .grid-card .e-grid,
    .footer-card .e-grid {
        height: 100%;
        overflow: auto;
    }

    .sfcard_list_top {
        margin-top: 0px;
        margin-bottom: 0px;
        margin-left: 6px;
        width: calc(100% - 12px);
    }

    .sfcard_list_bottom {
        margin-top: 8px;
        margin-bottom: 0px;
        margin-left: 6px;
        width: calc(100% - 12px);
    }

    /* Základní zvětšení písma na odznaku (badge) */

    .welrovel-badge {
        display: inline-flex;
        align-items: center;
        gap: 6px;
        width: 100px;
        padding: 6px 6px;
        border-radius: 6px;
        background-color: #6c757d;
        color: white;
        overflow: hidden;
        white-space: nowrap;
        font-size: 0.9rem;
        line-height: 1;
    }

    .badge-icon {
        font-size: 1rem;
        flex-shrink: 0;
    }

    .badge-text {
        flex-grow: 1;
        min-width: 0;
        overflow: hidden;
        text-overflow: ellipsis;
        white-space: nowrap;
        font-size: clamp(0.65rem, 0.95vw, 0.9rem);
        line-height: 1;
    }

    .state-kvyjadreni {
        background-color: #17a2b8; /* modra */
        color: #ffffff;
    }

    /* Bez vyjádření – tmavě modrý podklad, bílé písmo */

    .state-bezvyjadreni {
        background-color: #6c757d; /* Šedá */
        color: #ffffff;
    }

    .state-odmitnuto {
        background-color: #dc3545; /* cervena */
        color: #ffffff;
    }

    .state-objednano {
        background-color: #28a745; /* zelená */
        color: #ffffff;
    }

    /* Odesláno – žlutý podklad, černé písmo */
    .state-odeslano {
        background-color: darkorange; /* Např. Gold */
        color: #FFFFFF;
    }

    /* Neznámý – šedý podklad, bílé písmo */
    .state-neznamy {
        background-color: #666666;
        color: #FFFFFF;
    }

    /* **************  NOVE STYLE */
    /* =========================================================================
                 /poweruser – CSS bez media queries
                 - Fix: stránka má pevnou výšku (100dvh) a grid je plně flex → vyplní zbytek.
                 ======================================================================= */
    /* == 1) Layout a scroll plumbing ======================================= */
    article:has(.mobile-page) {
        display: flex;
        flex-direction: column;
        min-height: 0;
        overflow: hidden !important;
        padding-bottom: 0 !important;
    }
        /* Layoutový prvek z MainLayoutu – jen na stránkách s .mobile-page */
        article:has(.mobile-page) .content-boundary {
            min-height: 0 !important;
        }

    .mobile-page.page-container {
        height: 100dvh; /* zásadní: „definitivní“ výška pro 100% uvnitř */
        display: flex;
        flex-direction: column;
    }

    .mobile-page .content {
        flex: 1 1 auto;
        min-height: 0;
        display: flex;
        flex-direction: column;
        overflow: hidden;
        gap: 10px;
    }

    /* Grid wrapper je flex sloupec a nese „100% výšku“ až dolů */
    .mobile-page .grid-wrapper {
        flex: 1 1 auto;
        min-height: 0;
        overflow: hidden; /* scroll až uvnitř gridu */
        display: flex;
        flex-direction: column;
    }

        /* Grid = flex sloupec: header auto, content vyplní zbytek */
        .mobile-page .grid-wrapper .e-grid {
            flex: 1 1 auto;
            min-height: 0;
            display: flex;
            flex-direction: column;
        }

            .mobile-page .grid-wrapper .e-grid .e-gridheader {
                flex: 0 0 auto;
            }

            .mobile-page .grid-wrapper .e-grid .e-gridcontent,
            .mobile-page .grid-wrapper .e-grid .e-content {
                flex: 1 1 auto;
                min-height: 0;
                overflow: auto !important;
                -webkit-overflow-scrolling: touch;
                overscroll-behavior: contain;
                touch-action: pan-y;
            }

    /* Centerovaný spinner na stránce */
    .mobile-page .e-spin-center-2 {
        position: absolute;
        top: 50%;
        left: 50%;
        transform: translate(-50%, -50%);
        z-index: 10;
    }

    /* == 2) Toolbar ========================================================= */
    .mobile-page .toolbar {
        position: sticky;
        top: 0;
        z-index: 3;
        display: flex;
        align-items: center;
        gap: 10px;
        padding: 10px 12px;
        margin-block: 6px 10px;
        background: #fff;
        border: 1px solid #e5e7eb;
        border-radius: 12px;
        box-shadow: 0 1px 2px rgba(16,24,40,.05);
    }

    .mobile-page .toolbar__left {
        flex: 0 0 auto;
    }

    .mobile-page .toolbar__label {
        font-size: .8rem;
        letter-spacing: .04em;
        opacity: .8;
    }

    .mobile-page .toolbar__center {
        flex: 1 1 auto;
        min-width: 0;
        display: flex;
        align-items: center;
        gap: 8px;
    }

    .mobile-page .toolbar__icon {
        font-size: .95rem;
        opacity: .6;
    }

    .mobile-page .toolbar__search.e-input-group,
    .mobile-page .toolbar__search.e-input-group.e-control-wrapper {
        flex: 1 1 auto;
        min-width: 0;
    }

    .mobile-page .toolbar__right {
        flex: 0 0 auto;
        display: flex;
        align-items: center;
        gap: 6px;
    }

    /* == 3) Grid – decentní výběr řádku ==================================== */
    .mobile-page .e-grid .e-selectionbackground,
    .mobile-page .e-grid .e-selectionbackground .e-rowcell {
        background-color: transparent !important;
    }

        .mobile-page .e-grid .e-selectionbackground .e-rowcell {
            box-shadow: inset 0 -1px 0 rgba(0,0,0,.08);
        }

    /* == 4) Akční ikonová tlačítka ========================================= */
    .icon-only-button {
        width: 28px;
        height: 28px;
        border-radius: 50%;
        padding: 0 !important;
        margin: auto;
        display: flex !important;
        align-items: center;
        justify-content: center;
        transition: box-shadow .15s ease, transform .12s ease;
    }

        .icon-only-button .e-btn-icon {
            margin: 0 !important;
            padding: 0 !important;
            font-size: 18px;
            line-height: 1;
            width: auto;
            position: relative;
            left: -1px;
        }

        .icon-only-button:hover {
            transform: translateY(-1px);
        }

        .icon-only-button:focus {
            outline: none;
        }

    /* Soft barevné varianty */
    .icon-btn--soft-primary {
        background: rgba(13,110,253,.12);
        border: 1px solid rgba(13,110,253,.35);
    }

    .icon-btn--soft-secondary {
        background: rgba(108,117,125,.12);
        border: 1px solid rgba(108,117,125,.35);
    }

    .icon-btn--soft-warning {
        background: rgba(255,193,7,.15);
        border: 1px solid rgba(255,193,7,.45);
    }

    .icon-only-button.icon-btn--soft-primary:hover,
    .icon-only-button.icon-btn--soft-primary:focus {
        box-shadow: 0 0 0 .18rem rgba(13,110,253,.18);
    }

    .icon-only-button.icon-btn--soft-secondary:hover,
    .icon-only-button.icon-btn--soft-secondary:focus {
        box-shadow: 0 0 0 .18rem rgba(108,117,125,.22);
    }

    .icon-only-button.icon-btn--soft-warning:hover,
    .icon-only-button.icon-btn--soft-warning:focus {
        box-shadow: 0 0 0 .18rem rgba(255,193,7,.28);
    }

    /* Akce v buňce gridu */
    .mobile-page .e-grid .mobile-actions {
        display: inline-flex;
        align-items: center;
        gap: 4px;
        white-space: nowrap;
    }

        .mobile-page .e-grid .mobile-actions .e-btn,
        .mobile-page .e-grid .mobile-actions .icon-only-button {
            display: inline-flex;
            align-items: center;
            justify-content: center;
            width: 24px;
            height: 24px;
            min-width: 0;
            padding: 0;
        }

    /* == 5) Sloupce: Firma/Osoba, adresa =================================== */
    .mobile-page .col-entity .entity-title {
        font-weight: 600;
        line-height: 1.2;
    }

    .mobile-page .col-entity .entity-subtle {
        font-size: .85rem;
        color: #6b7280;
    }

    .mobile-page .addr .addr-line {
        line-height: 1.2;
    }

    /* == 6) IČ/DIČ „pilulky“ – použito v gridu i dialogu =================== */
    .mobile-page .id-chip-wrap, .dlg-company-detail .id-chip-wrap {
        display: flex;
        flex-wrap: wrap;
        gap: .25rem;
        align-items: center;
    }

    .mobile-page .id-chip, .dlg-company-detail .id-chip {
        display: inline-flex;
        align-items: center;
        gap: .35rem;
        padding: .1rem .4rem;
        border-radius: .35rem;
        background: #f9fafb;
        border: 1px dashed #e5e7eb;
        line-height: 1.3;
    }

    .mobile-page .id-chip__label, .dlg-company-detail .id-chip__label {
        font-size: .72rem;
        text-transform: uppercase;
        letter-spacing: .02em;
        color: #6b7280;
    }

    .mobile-page .id-chip__value, .dlg-company-detail .id-chip__value {
        font-family: ui-monospace,SFMono-Regular,Menlo,Monaco,Consolas,""Liberation Mono"",""Courier New"",monospace;
        font-size: .85rem;
    }

    /* == 7) E‑mail „chips“ – grid i dialog ================================= */
    .mobile-page .email-chip-wrap, .dlg-company-detail .email-chip-wrap {
        display: flex;
        flex-wrap: wrap;
        gap: .25rem;
        align-items: center;
    }

    .mobile-page .email-chip, .dlg-company-detail .email-chip {
        display: inline-block;
        padding: .15rem .5rem;
        border-radius: 999px;
        background: #f3f4f6;
        border: 1px solid #e5e7eb;
        text-decoration: none;
        font-size: .85rem;
        line-height: 1.6;
        white-space: nowrap;
    }

        .mobile-page .email-chip:hover, .dlg-company-detail .email-chip:hover {
            text-decoration: underline;
        }

    .mobile-page .email-chip--more, .dlg-company-detail .email-chip--more {
        cursor: default;
        text-decoration: none !important;
        background: #f8f9fa;
        border-style: dashed;
    }

    /* == 8) Status badge (přístup) ========================================= */
    .mobile-page .status-badge {
        display: flex;
        flex-direction: column;
        align-items: center;
        justify-content: center;
        gap: .2rem;
        line-height: 1;
        padding: .15rem .25rem;
        border-radius: .35rem;
        border: 1px solid transparent;
        min-height: 34px;
    }

    .mobile-page .status-badge--ok {
        background: rgba(25,135,84,.08);
        border-color: rgba(25,135,84,.35);
    }

    .mobile-page .status-badge--danger {
        background: rgba(220,53,69,.12);
        border-color: rgba(220,53,69,.45);
        box-shadow: inset 0 0 0 .15rem rgba(220,53,69,.08);
    }

    /* == 9) „Rozpracováno“ – pila (desktop i mobil) ======================== */
    .mobile-page .todo-col {
        display: flex;
        flex-direction: column;
        gap: .25rem;
        padding: .1rem 0;
    }

    .mobile-page .todo-row {
        display: flex;
        gap: .35rem;
    }

    .mobile-page .todo-row--stack {
        align-items: flex-start;
    }

    .mobile-page .todo-row__label {
        width: 28px;
        flex: 0 0 28px;
        font-size: .72rem;
        font-weight: 600;
        letter-spacing: .01em;
        color: #6b7280;
        text-transform: uppercase;
        line-height: 1.4;
    }

    .mobile-page .todo-stack {
        display: flex;
        flex-direction: column;
        gap: .25rem;
    }

    .mobile-page .todo-badge {
        position: relative; /* pro glow ::after */
        display: inline-flex;
        align-items: baseline;
        gap: .35rem;
        padding: .12rem .45rem;
        border-radius: 999px;
        background: #f3f4f6;
        border: 1px solid #e5e7eb;
        font-size: .82rem;
        line-height: 1.2;
        white-space: nowrap;
        transition: box-shadow .15s ease, transform .12s ease;
    }

        .mobile-page .todo-badge:hover {
            transform: translateY(-1px);
        }

        .mobile-page .todo-badge .todo-line {
            display: inline-flex;
            align-items: baseline;
            gap: .35rem;
        }

        .mobile-page .todo-badge .todo-count {
            font-weight: 600;
        }

        .mobile-page .todo-badge .todo-date {
            font-size: .72rem;
            opacity: .85;
        }

    .mobile-page .todo-dot {
        opacity: .45;
    }

    /* Role barvy */
    .mobile-page .role-oz {
        background: rgba(13,110,253,.12);
        border-color: rgba(13,110,253,.35);
    }

    .mobile-page .role-la {
        background: rgba(32,201,151,.12);
        border-color: rgba(32,201,151,.35);
    }

    .mobile-page .role-lb {
        background: rgba(255,193,7,.15);
        border-color: rgba(255,193,7,.45);
    }

    .mobile-page .role-lc {
        background: rgba(111,66,193,.12);
        border-color: rgba(111,66,193,.35);
    }

    .mobile-page .role-zak {
        background: rgba(25,135,84,.12);
        border-color: rgba(25,135,84,.35);
    }

    .mobile-page .role-obj {
        background: rgba(99,102,241,.12);
        border-color: rgba(99,102,241,.35);
    }

    /* Zvýraznění „mojich“ a kritických */
    .mobile-page .todo-badge--attention {
        background: rgba(255,140,0,.20);
        border-color: rgba(255,140,0,.95) !important;
        box-shadow: 0 0 0 .24rem rgba(255,140,0,.40), 0 0 .85rem .05rem rgba(255,140,0,.55);
    }

    .mobile-page .todo-badge--critical {
        background: rgba(220,53,69,.20);
        border-color: rgba(220,53,69,.95) !important;
        box-shadow: 0 0 0 .26rem rgba(220,53,69,.45), 0 0 1rem .06rem rgba(220,53,69,.60);
    }

    .mobile-page .todo-badge--attention strong,
    .mobile-page .todo-badge--attention .todo-count {
        color: #b54700;
    }

    .mobile-page .todo-badge--critical strong,
    .mobile-page .todo-badge--critical .todo-count {
        color: #8f0e16;
    }

    /* Jemné pulzování glowa (respektuje reduced-motion) */
    .mobile-page .todo-badge--attention::after,
    .mobile-page .todo-badge--critical::after {
        content: """";
        position: absolute;
        inset: -2px;
        border-radius: 999px;
        pointer-events: none;
        animation: glowPulse 1.8s ease-in-out infinite;
    }

    @keyframes glowPulse {
        0% {
            transform: scale(0.98);
            opacity: .85;
        }

        50% {
            transform: scale(1.02);
            opacity: .45;
        }

        100% {
            transform: scale(0.98);
            opacity: .85;
        }
    }

    /* == 10) Dialogy (globální – rendrují se do tagu body) ==================== */
    /* Interní poznámka: šířkové omezení bez media queries */
    .dlg-internal-note .e-dlg-content {
        max-height: 60vh;
        overflow: auto;
    }

    .dlg-internal-note .e-footer-content .e-btn + .e-btn {
        margin-left: 8px;
    }

    .dlg-internal-note .e-dlg-content,
    .dlg-internal-note.e-dialog {
        width: calc(100vw - 2rem) !important;
        max-width: 640px !important;
    }

    /* Detail odběratele: vždy „desktopový“ layout bez překlápění */
    .dlg-company-detail .e-dialog,
    .dlg-company-detail.e-dialog {
        width: calc(100vw - 2rem) !important;
        max-width: 720px !important;
    }

    .dlg-company-detail .e-dlg-content {
        max-height: calc(100dvh - 10rem);
        overflow: auto;
    }

    .dlg-company-detail .e-dialog,
    .dlg-company-detail.e-dialog {
        margin: 0 auto;
    }
    /* centrování */

    /* Fullscreen sheet varianta zůstává vázaná na .dlg--phone (nikoli na šířku) */
    .dlg-company-detail.dlg--phone .e-dialog,
    .dlg-company-detail.dlg--phone.e-dialog {
        width: 100vw !important;
        max-width: 100vw !important;
        height: 100dvh !important;
        max-height: 100dvh !important;
        margin: 0 !important;
        border-radius: 0 !important;
        display: flex;
        flex-direction: column;
        padding: env(safe-area-inset-top) env(safe-area-inset-right) env(safe-area-inset-bottom) env(safe-area-inset-left);
    }

    .dlg-company-detail.dlg--phone .e-dlg-header-content {
        position: sticky;
        top: 0;
        background: #fff;
        z-index: 1;
        border-bottom: 1px solid #eee;
    }

    .dlg-company-detail.dlg--phone .e-dlg-content {
        flex: 1 1 auto;
        overflow: auto;
        -webkit-overflow-scrolling: touch;
    }

    .dlg-company-detail.dlg--phone .e-footer-content {
        position: sticky;
        bottom: 0;
        background: #fff;
        border-top: 1px solid #eee;
    }

    /* Struktura párových řádků v detailu (bez překlápění na 1 sloupec) */
    .dlg-company-detail .detail-card {
        display: flex;
        flex-direction: column;
        gap: .5rem;
        padding-top: .25rem;
    }

    .dlg-company-detail .detail-row {
        display: grid;
        grid-template-columns: 120px 1fr;
        gap: .75rem;
        align-items: start;
    }

    .dlg-company-detail .detail-key {
        font-size: .8rem;
        text-transform: uppercase;
        letter-spacing: .02em;
        color: #6b7280;
        line-height: 1.4;
    }

    .dlg-company-detail .detail-val {
        line-height: 1.35;
    }

    .dlg-company-detail .e-dlg-closeicon-btn {
        min-width: 36px;
        min-height: 36px;
    }

    /* == 11) Tooltip pro interní poznámku (globální) ======================= */
    .tt-note-tooltip .e-tooltip-wrap {
        max-width: 360px;
    }

    .tt-body {
        white-space: pre-wrap;
        overflow: auto;
        max-height: 200px;
        line-height: 1.3;
    }

    .tt-empty {
        opacity: .65;
        font-style: italic;
    }

    .tt-hint {
        font-size: .75rem;
        opacity: .55;
        margin-top: .25rem;
    }

    /* =========================================================================
                     WELROVEL – Products Page (scoped)
                     Většina pravidel je scoped přes .products-page, aby se nešířila globálně.
                     Výjimkou jsou tooltippy (.reg-tt …), které Syncfusion renderuje do tagu body.
                     ======================================================================= */

    /* == 1) Detailní informace v panelu/detail template ===================== */
    .products-page .detail-info-compact p {
        margin: 0.1rem 0;
        font-size: 0.75rem;
        line-height: 1.1;
    }

    .products-page .subdetail-info-compact {
        display: flex;
        flex-wrap: wrap; /* zalamování, pokud se nevejdou */
        align-items: center; /* svislé centrování */
        gap: 0.5rem; /* mezera mezi položkami */
    }

    /* == 2) Syncfusion Grid – kompaktní zobrazení ========================== */
    .products-page .compact-grid .e-row,
    .products-page .compact-grid .e-alt-row {
        height: 14px !important;
    }

    .products-page .compact-grid .e-headercell {
        height: 14px !important;
    }

        .products-page .compact-grid .e-headercell .e-headertext,
        .products-page .compact-grid .e-rowcell {
            padding: 1px 1px;
            font-size: 0.75rem;
        }

    /* == 3) Ikony souborů (PDF / IMG) ====================================== */
    .products-page .file-icons {
        display: flex;
        gap: 0.5rem;
        margin-top: 0.5rem;
    }

        .products-page .file-icons .fix-icon img {
            width: 1.2rem;
            height: 1.2rem;
        }

    /* == 4) Regulační tooltip (renderuje se do tagu body, bez scopu) =========== */
    .reg-tt .reg-tt__content {
        max-width: 560px;
        font-size: 0.82rem;
        line-height: 1.25;
    }

    .reg-tt .reg-title {
        font-weight: 600;
        margin: 0.25rem 0 0.2rem;
        display: flex;
        align-items: center;
        gap: 0.4rem;
    }

    .reg-tt .reg-subtitle {
        font-weight: 600;
        margin: 0.2rem 0 0.1rem;
        font-size: 0.8rem;
        display: flex;
        align-items: center;
        gap: 0.35rem;
    }

    .reg-tt .reg-note {
        font-size: 0.75rem;
        opacity: 0.75;
        margin: 0.1rem 0 0.3rem;
    }

    .reg-tt .reg-list {
        margin: 0.2rem 0 0.5rem 1rem;
        padding: 0;
    }

    /* == 5) Regulační „chipy“ v gridu ====================================== */
    .products-page .reg-chips {
        display: flex;
        flex-wrap: wrap;
        gap: 0.3rem;
    }

    .products-page .reg-chip {
        display: inline-flex;
        align-items: center;
        gap: 0.35rem;
        padding: 0.12rem 0.5rem;
        border: 1px solid #e0e0e0;
        border-radius: 999px;
        background: #f8f8f8;
        font-size: 0.75rem;
        line-height: 1;
        -webkit-user-select: none; /* Safari */
        user-select: none;
    }

        .products-page .reg-chip i {
            font-size: 0.9rem;
            opacity: 0.9;
        }

    .products-page .reg-chip__code {
        font-weight: 600;
        font-size: 0.74rem;
    }

    .products-page .reg-chip__val {
        font-size: 0.72rem;
        opacity: 0.9;
    }

    .products-page .reg-chip:hover {
        background: #f2f2f2;
        cursor: pointer;
    }

    /* Barevné varianty (aktivní pouze s .reg-chips--colored na wrapperu) */
    .products-page .reg-chips--colored .reg-chip--1 {
        background: #eef3f8;
        border-color: #d5e1ef;
        color: #1f3147;
    }

    .products-page .reg-chips--colored .reg-chip--2 {
        background: #e8f3ff;
        border-color: #c8e0ff;
        color: #0b3f7a;
    }

    .products-page .reg-chips--colored .reg-chip--3A {
        background: #e5f6ff;
        border-color: #b8e5ff;
        color: #0a496f;
    }

    .products-page .reg-chips--colored .reg-chip--3B {
        background: #eaf7ea;
        border-color: #cfe9d0;
        color: #1b5e20;
    }

    .products-page .reg-chips--colored .reg-chip--3C {
        background: #f2eaff;
        border-color: #d9ccff;
        color: #4a148c;
    }

    .products-page .reg-chips--colored .reg-chip--4 {
        background: #fff4e5;
        border-color: #ffe0b2;
        color: #7a4a00;
    }

    .products-page .reg-chips--colored .reg-chip--5 {
        background: #e8f6f2;
        border-color: #c7e7de;
        color: #004d40;
    }

    .products-page .reg-chip--help {
        font-weight: 700;
        width: 1.4rem;
        height: 1.4rem;
        display: inline-flex;
        align-items: center;
        justify-content: center;
        padding: 0;
        min-width: 1.4rem;
    }

    /* == 6) Buňka přepínače měrných jednotek ================================ */
    .products-page .unit-cell {
        /* rezervace místa pro ikonu napravo */
        --unit-icon-w: 22px;
        --unit-icon-h: 22px;
        --unit-gap: 6px;
        position: relative;
        padding-right: calc(var(--unit-icon-w) + var(--unit-gap));
        text-align: right;
        min-width: 0; /* povolí ellipsis */
    }

        .products-page .unit-cell .unit-val {
            display: inline-block;
            max-width: 100%;
            white-space: nowrap;
            overflow: hidden;
            text-overflow: ellipsis;
        }

    .products-page .unit-change-btn {
        position: absolute;
        right: 0;
        top: 50%;
        transform: translateY(-50%);
        width: var(--unit-icon-w);
        min-width: var(--unit-icon-w);
        height: var(--unit-icon-h);
        padding: 0; /* přesný rozměr tlačítka */
        line-height: 1;
    }
</style>";

    }
}
