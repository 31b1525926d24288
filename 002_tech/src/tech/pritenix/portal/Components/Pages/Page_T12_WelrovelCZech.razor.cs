/*
 * Renders a read-only page at /novumczech with company details for WELROVEL CZech: a tab title, an
 * info panel, a card holding a details table, a modal confirmation dialog and a large inline
 * stylesheet. Initialization takes the page state object from the injected GlobalData and
 * subscribes to GlobalData's PropertyChanged event, and Dispose removes that handler again, so the
 * two must stay paired. The render tree is built by hand. BuildRenderTree lays out the page and
 * calls BuildConfirmationDialog for the modal. BuildCompanyInfo is handed to the card as a render
 * fragment and fills the table from GlobalData's appSettingsJSON, using AddWideRow for the label
 * and value rows. Besides the dialog's callbacks, a change of IsConnectedToHub on GlobalData
 * triggers a re-render.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Sentry;
using Syncfusion.Blazor.Calendars;
using Syncfusion.Blazor.Cards;
using Syncfusion.Blazor.Notifications;
using Syncfusion.Blazor.Popups;
using tech.pritenix.portal.Components.Layout;
using System.ComponentModel;
using PRITENIX.DATA;

namespace tech.pritenix.portal.Components.Pages;

/// <summary>
/// The route template makes this class a routable page. The path differs from the class name, so
/// search for the literal path when tracing links to this page.
/// </summary>
[Route("/novumczech")]
public class Page_T12_WelrovelCZech : ProductFunctionsComponent, IDisposable
{
    /// <summary>
    /// Read from GlobalData once in OnInitializedAsync. It supplies the info panel's two text rows
    /// and its visibility. Every read goes through ?. so that a render with no state object yet
    /// gives null rows and a hidden panel instead of throwing.
    /// </summary>
    private IPage_WelrovelCzech_State _PageState;

    /// <summary>
    /// Shared application data. It provides the page state object, the appSettingsJSON values shown
    /// in the company table and the PropertyChanged event this page listens to.
    /// </summary>
    [Inject]
    private GlobalData _globalData { get; set; }

    [Inject]
    private NavigationManager Navigation { get; set; }

    private bool IsLoading { get; set; } = true;

    /// <summary>
    /// A one-cell table row with an empty strong element, inserted as raw markup. It shows as a
    /// blank line and is repeated by BuildCompanyInfo to put vertical gaps before description rows.
    /// </summary>
    private const string SpacerRowMarkup = "<tr><td class=\"column-1\"><strong></strong></td></tr>";

    // ********** Initialiazation methods **********
    protected override async Task OnInitializedAsync()
    {
        // Only the reference held at this moment is kept. Later changes inside that same object
        // show on the next render, but if GlobalData replaces the member with a new object, this
        // page keeps reading the old one.
        _PageState = _globalData._Page_WelrovelCzech_State;

        IsLoading = true;

        // Set loading flag to false
        IsLoading = false;

        // Update the UI
        await InvokeAsync(StateHasChanged);

        // Subscribe to property changes
        _globalData.PropertyChanged += OnGlobalDataChanged;
    }

    // ********** Rendering **********
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // PageTitle sets the browser tab title. The sequence numbers passed to the builder are
        // fixed literals because Blazor diffs render frames by sequence number, so each call site
        // must keep the same number on every render.
        builder.OpenComponent<PageTitle>(0);
        // PageTitle receives its text as ChildContent, so the title string is wrapped in a render
        // fragment rather than passed as a plain parameter.
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(0, "Informace o WELROVEL CZech")));
        builder.CloseComponent();

        // The dialog is emitted before the page container, as a sibling, so it is not nested
        // inside the fixed-height, overflow-hidden layout built below.
        BuildConfirmationDialog(builder);

        // The page-container and mobile-page classes are what the stylesheet keys its layout on:
        // the container gets a fixed 100dvh height and becomes a flex column that the inner divs
        // stretch to fill.
        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "page-container mobile-page");

        // The info panel takes its two text rows from the page state and is styled as a filled
        // info message. Lines per row are set per device class (1 desktop, 2 tablet, 3 mobile),
        // and the font is kept between 0.8 and 1 rem.
        builder.OpenComponent<COMPONENT_InfoPanel>(12);
        builder.AddComponentParameter(13, "InfoRow1", _PageState?.InfoRow1);
        builder.AddComponentParameter(14, "InfoRow2", _PageState?.InfoRow2);
        builder.AddComponentParameter(15, "Severity", MessageSeverity.Info);
        builder.AddComponentParameter(16, "Variant", MessageVariant.Filled);
        builder.AddComponentParameter(17, "DesktopLinesPerRow", 1);
        builder.AddComponentParameter(18, "TabletLinesPerRow", 2);
        builder.AddComponentParameter(19, "MobileLinesPerRow", 3);
        // The d suffix keeps this value a double like MinFontSizeRem on the next line.
        // AddComponentParameter takes the value as object, so a plain 1 would be passed boxed as
        // an int.
        builder.AddComponentParameter(20, "MaxFontSizeRem", 1d);
        builder.AddComponentParameter(21, "MinFontSizeRem", 0.8);
        // Without a page state object the panel is hidden rather than shown empty.
        builder.AddComponentParameter(22, "IsVisible", _PageState?.IsTopPanelVisible ?? false);
        builder.CloseComponent();

        // The stylesheet makes content and grid-wrapper flex columns that take the remaining
        // height with overflow hidden, so any scrolling happens inside their children rather than
        // on the page.
        builder.OpenElement(30, "div");
        builder.AddAttribute(31, "class", "content");

        builder.OpenElement(32, "div");
        builder.AddAttribute(33, "class", "grid-wrapper");
        builder.AddAttribute(34, "id", "pwGridWrap");

        builder.OpenElement(35, "div");
        builder.AddAttribute(36, "class", "sfcard_list_top");

        // The card's only content is a CardContent whose child content is BuildCompanyInfo. That
        // method matches the RenderFragment signature (a RenderTreeBuilder in, nothing out), so
        // Blazor calls it with the card content's own builder when that part renders.
        builder.OpenComponent<SfCard>(37);
        builder.AddAttribute(38, "ChildContent", (RenderFragment)(card =>
        {
            card.OpenComponent<CardContent>(0);
            card.AddAttribute(1, "ChildContent", (RenderFragment)BuildCompanyInfo);
            card.CloseComponent();
        }));
        builder.CloseComponent();

        // The four closes end sfcard_list_top, grid-wrapper, content and page-container, in that
        // order. Each Open above needs exactly one Close, or everything after it nests in the
        // wrong element.
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // The style block follows the container on every render. AddMarkupContent writes the CSS
        // unencoded. Because the string is constant, the diff finds identical markup on each pass
        // and leaves the DOM element as it is.
        builder.AddMarkupContent(40, "<style>\r\n" + PageStyles + "</style>");
    }

    /// <summary>
    /// Builds a 300px modal with a close icon and Czech header text. Its visibility, message text
    /// and both button handlers (isConfirmationDialogVisible, confirmationMessage, OnConfirmYes,
    /// CloseConfirmationDialog) come from the base class ProductFunctionsComponent, so opening the
    /// dialog means setting those base members and re-rendering.
    /// </summary>
    private void BuildConfirmationDialog(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SfDialog>(0);
        builder.AddComponentParameter(1, "Width", "300px");
        builder.AddComponentParameter(2, "IsModal", true);
        builder.AddComponentParameter(3, "ShowCloseIcon", true);
        builder.AddComponentParameter(4, "Header", "Potvrzení akce");
        // Visible is one half of a two-way binding. Without the VisibleChanged handler below, a
        // dialog closed through its own close icon would leave the field true, and the next render
        // would pass true again and reopen it.
        builder.AddComponentParameter(5, "Visible", isConfirmationDialogVisible);
        // Creating the callback with this as receiver makes Blazor re-render this component after
        // the field is written.
        builder.AddComponentParameter(6, "VisibleChanged", EventCallback.Factory.Create<bool>(this, (bool value) =>
        {
            isConfirmationDialogVisible = value;
        }));
        builder.AddAttribute(7, "ChildContent", (RenderFragment)(dialog =>
        {
            // The message goes into a paragraph through AddContent, so it is HTML-encoded and any
            // markup in confirmationMessage shows as text.
            dialog.OpenComponent<DialogTemplates>(0);
            dialog.AddAttribute(1, "Content", (RenderFragment)(content =>
            {
                content.OpenElement(0, "p");
                content.AddContent(1, confirmationMessage);
                content.CloseElement();
            }));
            dialog.CloseComponent();

            dialog.OpenComponent<DialogButtons>(2);
            dialog.AddAttribute(3, "ChildContent", (RenderFragment)(buttons =>
            {
                // The primary button, labelled Ano ("yes"), runs OnConfirmYes. Using this as
                // receiver again re-renders the page once the handler finishes.
                buttons.OpenComponent<DialogButton>(0);
                buttons.AddComponentParameter(1, "Content", "Ano");
                buttons.AddComponentParameter(2, "IsPrimary", true);
                buttons.AddComponentParameter(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnConfirmYes));
                buttons.CloseComponent();

                // The second button, labelled Ne ("no"), runs CloseConfirmationDialog and has no
                // IsPrimary flag.
                buttons.OpenComponent<DialogButton>(4);
                buttons.AddComponentParameter(5, "Content", "Ne");
                buttons.AddComponentParameter(6, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseConfirmationDialog));
                buttons.CloseComponent();
            }));
            dialog.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Reads the settings object once and renders the header plus a fixed-layout table. If
    /// _globalData or appSettingsJSON is null, every value below becomes null and AddContent
    /// renders nothing, so the labels appear with empty cells and no description rows.
    /// </summary>
    private void BuildCompanyInfo(RenderTreeBuilder builder)
    {
        var settings = _globalData?.appSettingsJSON;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "grid_header");
        builder.AddAttribute(2, "style", "display: flex; flex-direction: column; align-items: flex-start;");
        // Static header markup, inserted raw because it contains no data.
        builder.AddMarkupContent(3, "<div class=\"left-text\" style=\"width: 100%; text-align: left;\"><div class=\"info-line\" style=\"text-align: left !important;\">INFORMACE O WELROVEL CZECH</div></div>");

        // table-layout: fixed makes the browser take column widths from the colgroup that follows
        // instead of from the cell contents.
        builder.OpenElement(4, "table");
        builder.AddAttribute(5, "style", "width: 100%; table-layout: fixed;");
        // Five columns at 120, 150, 70, 100 and auto pixels. Every row below is laid out against
        // these: wide rows use columns 1 to 4, the IČ/DIČ row has four separate cells, and
        // description rows span all five.
        builder.AddMarkupContent(6, "<colgroup><col style=\"width: 120px;\"><col style=\"width: 150px;\"><col style=\"width: 70px;\"><col style=\"width: 100px;\"><col style=\"width: auto;\"></colgroup>");

        // Company name row. The value spans columns 2 to 4.
        AddWideRow(builder, "Firma", settings?.OUTPUT_MDB_WelrovelCZech_Firma);

        // The IČ and DIČ labels are raw markup cells. Their values are added with AddContent, so
        // setting values are HTML-encoded. The DIČ value cell carries class column-4 to match its
        // position.
        builder.OpenElement(10, "tr");
        builder.AddMarkupContent(11, "<td class=\"column-1\"><strong>IČ</strong></td>");
        builder.OpenElement(12, "td");
        builder.AddContent(13, settings?.OUTPUT_MDB_WelrovelCZech_IC);
        builder.CloseElement();
        builder.AddMarkupContent(14, "<td class=\"column-3\"><strong>DIČ</strong></td>");
        builder.OpenElement(15, "td");
        builder.AddAttribute(16, "class", "column-4");
        builder.AddContent(17, settings?.OUTPUT_MDB_WelrovelCZech_DIC);
        builder.CloseElement();
        builder.CloseElement();

        // Registered seat and premises each get a wide row in the same format as the company name.
        AddWideRow(builder, "Sídlo společnosti", settings?.OUTPUT_MDB_WelrovelCZech_SidloSpolecnosti);
        AddWideRow(builder, "Provozovna", settings?.OUTPUT_MDB_WelrovelCZech_Provozovna);

        // The ten description settings are gathered in fixed order, so the loop can skip blank
        // ones while still knowing which one is the first slot.
        string[] descriptions =
        {
            settings?.OUTPUT_MDB_WelrovelCZech_Popis01,
            settings?.OUTPUT_MDB_WelrovelCZech_Popis02,
            settings?.OUTPUT_MDB_WelrovelCZech_Popis03,
            settings?.OUTPUT_MDB_WelrovelCZech_Popis04,
            settings?.OUTPUT_MDB_WelrovelCZech_Popis05,
            settings?.OUTPUT_MDB_WelrovelCZech_Popis06,
            settings?.OUTPUT_MDB_WelrovelCZech_Popis07,
            settings?.OUTPUT_MDB_WelrovelCZech_Popis08,
            settings?.OUTPUT_MDB_WelrovelCZech_Popis09,
            settings?.OUTPUT_MDB_WelrovelCZech_Popis10
        };

        // Each description is handled independently. Its spacer rows and its text row are emitted
        // only when the text itself is present.
        for (int i = 0; i < descriptions.Length; i++)
        {
            // Null and empty texts are skipped along with their spacers. A text of only spaces
            // passes this check and still produces spacer rows and a visually blank row.
            if (string.IsNullOrEmpty(descriptions[i]))
            {
                continue;
            }

            // The first description block is separated by a larger gap
            int spacerRows = i == 0 ? 4 : 1;
            // Example: with Popis01 and Popis03 set and the rest empty, i=0 adds 4 spacers and a
            // row, i=1 is skipped, and i=2 adds 1 spacer and a row, giving 5 spacers and 2 text
            // rows. If Popis01 is empty and Popis02 is set, only one spacer comes first, because
            // the larger gap depends on index 0, not on the first text shown.
            for (int spacer = 0; spacer < spacerRows; spacer++)
            {
                // Reusing sequence number 20 in every loop pass is normal for frames emitted
                // inside a loop.
                builder.AddMarkupContent(20, SpacerRowMarkup);
            }

            // Each description row is a single cell spanning all five columns, so long text wraps
            // across the full table width.
            builder.OpenElement(21, "tr");
            builder.OpenElement(22, "td");
            builder.AddAttribute(23, "colspan", "5");
            builder.AddContent(24, descriptions[i]);
            builder.CloseElement();
            builder.CloseElement();
        }

        // Closes the table and then the grid_header div opened at the top of the method.
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Emits a two-cell row: a bold label in the column-1 cell and a value cell spanning three
    /// columns, which leaves the fifth column empty. The value is typed object, so AddContent
    /// renders its string form, and null renders as an empty cell. The method is static because it
    /// writes only to the builder it is given.
    /// </summary>
    private static void AddWideRow(RenderTreeBuilder builder, string label, object value)
    {
        builder.OpenElement(0, "tr");
        builder.OpenElement(1, "td");
        builder.AddAttribute(2, "class", "column-1");
        builder.OpenElement(3, "strong");
        builder.AddContent(4, label);
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(5, "td");
        builder.AddAttribute(6, "colspan", "3");
        builder.AddContent(7, value);
        builder.CloseElement();
        builder.CloseElement();
    }

    // ********** Private methods **********
    private void OnGlobalDataChanged(object sender, PropertyChangedEventArgs e)
    {
        // The property is matched by its literal name, so this handler stops reacting if
        // GlobalData raises the change under any other name. All other property changes are
        // ignored here.
        if (e.PropertyName == "IsConnectedToHub")
        {
            // InvokeAsync runs StateHasChanged in the renderer's context, because the event may be
            // raised from outside it. The returned task is not awaited, so the handler returns at
            // once.
            InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// new hides any base member of the same name. Because this class lists IDisposable itself,
    /// disposal through that interface reaches this method. Removing the handler stops GlobalData
    /// from keeping a reference to the page and calling StateHasChanged on it after it has been
    /// removed.
    /// </summary>
    public new void Dispose()
    {
        // Unsubscribe when component is disposed
        _globalData.PropertyChanged -= OnGlobalDataChanged;
    }

    /// <summary>
    /// Raw string literal written verbatim into a style element by BuildRenderTree. It is not
    /// isolated CSS: selectors without a .mobile-page or .products-page prefix, such as the dialog,
    /// tooltip, icon-button and .reg-tt rules, apply to any matching element in the document while
    /// this page is rendered. Its first section fixes the page at 100dvh and chains flex columns
    /// down to the grid content so that only the inner area scrolls. Changing classes on the page
    /// container or wrappers means updating these selectors too.
    /// </summary>
    private const string PageStyles = """
    /* NOVE STYLE */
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
            /* height: 100% !important;  // už není třeba, řeší flex níže */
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
        font-family: ui-monospace,SFMono-Regular,Menlo,Monaco,Consolas,"Liberation Mono","Courier New",monospace;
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
        content: "";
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
        /* Pro případné zkracování dlouhých textů odkomentujte:
                   min-width: 0;
                   max-width: 36ch;
                   overflow: hidden;
                   text-overflow: ellipsis;
                   white-space: nowrap;
                */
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

""";
}
