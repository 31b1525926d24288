/*
 * Renders the /faktury invoice page: a search toolbar, an info panel, a Syncfusion grid of the
 * active company's invoices with two sum footers, and a modal that shows an invoice PDF.
 * OnInitializedAsync copies the company's invoices into shared page state, and ApplyFilterAsync
 * rebuilds the filtered list the grid binds to, again on every search keystroke. DownloadPdf calls
 * DecryptAndExtractPdfAsync, which downloads the blob, classifies it with DetectKind, and unzips,
 * base64-decodes or decrypts it in a JS module. OpenPdfInBrowserAsync then streams the result to a
 * JS renderer. A file-based C# path runs only when the crypto module cannot be imported.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Grids;
using Syncfusion.Blazor.Inputs;
using Syncfusion.Blazor.Popups;
using Syncfusion.Blazor.Spinner;
using Sentry;                   // pro zachyceni neočekávaných výjimek
using PRITENIX.DATA;
using PRITENIX.Paths;
using PRITENIX.Service;
using PRITENIX.Utils;
using PRITENIX.ReturnValues;
using MouseEventArgs = Microsoft.AspNetCore.Components.Web.MouseEventArgs;
using TextAlign = Syncfusion.Blazor.Grids.TextAlign;

namespace tech.pritenix.portal.Components.Pages
{
    /// <summary>
    /// Implements IDisposable so that the PropertyChanged subscription made in OnInitializedAsync
    /// is removed when the page leaves the render tree. The whole UI is built by hand in
    /// BuildRenderTree with RenderTreeBuilder calls, not with markup.
    /// </summary>
    [Route("/faktury")]
    public class Page_T08_FakturyPrehled : ProductFunctionsComponent, IDisposable
    {
        /// <summary>
        /// The framework injects these services before initialization. The default! initializers
        /// only silence nullable warnings until injection fills them.
        /// </summary>
        [Inject] private IJSRuntime JS { get; set; } = default!;
        [Inject] private ToastService _toastService { get; set; } = default!;
        [Inject] private IPathsService _pathService { get; set; } = default!;
        [Inject] private GlobalData _globalData { get; set; } = default!;
        [Inject] private NavigationManager Navigation { get; set; } = default!;
        [Inject] private HttpClient Http { get; set; } = default!;

        /// <summary>
        /// Starts true, so the first render shows the spinner instead of the grid.
        /// OnInitializedAsync clears it after the item list and the filter are built. While it is
        /// true BuildGrid is not called, so GRID_List stays unset.
        /// </summary>
        private bool IsLoading { get; set; } = true;
        /// <summary>
        /// Paragraph text of the confirmation dialog, rendered whenever isConfirmationDialogVisible
        /// is true.
        /// </summary>
        private string confirmationMessage { get; set; } = string.Empty;

        /// <summary>
        /// Filled by the component reference capture in BuildGrid. Despite the default! initializer
        /// it holds null until the grid has rendered once, which is why ResetGridOrder checks it
        /// for null.
        /// </summary>
        private SfGrid<FakturaItem> GRID_List = default!;
        private SfTextBox searchBoxRef;
        /// <summary>
        /// Shared state object taken from _globalData in OnInitializedAsync. It holds the full
        /// list, the filtered list the grid binds to, the search text, the selected row and the
        /// info panel flag. This page reads and writes those values on that object and keeps no
        /// copies of its own.
        /// </summary>
        private IPage_Faktury_State _PageState = default!;

        /// <summary>
        /// JS module references imported on first render. PreferJsCryptoAsync imports _cryptoJs on
        /// demand, and OpenPdfInBrowserAsync imports _pdfRendererJs, whenever either is still null
        /// when needed.
        /// </summary>
        private IJSObjectReference? _cryptoJs;
        private IJSObjectReference? _pdfRendererJs;

        // Dialog pro zobrazení PDF
        private bool _pdfDialogVisible;
        /// <summary>
        /// Header of the PDF dialog. OpenPdfInBrowserAsync replaces the default text with the
        /// generated file name, and that name stays until the next PDF is opened.
        /// </summary>
        private string _pdfDialogTitle = "Náhled PDF";

        // Dialog pro přijetí akce

        private bool isConfirmationDialogVisible { get; set; }


        // ---------------------------------------------------------------------
        // VZHLED STRÁNKY
        // ---------------------------------------------------------------------

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers are fixed literals so that Blazor's diffing can match frames across
            // renders. Each helper call is wrapped in OpenRegion/CloseRegion, which gives it its
            // own sequence space, so the helpers can restart their numbering at 0 without clashing
            // with the numbers used here.
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(0, "Faktury")));
            builder.CloseComponent();

            // Both dialogs are emitted on every render ahead of the page container, and their
            // Visible attributes decide whether they appear.
            builder.OpenRegion(2);
            BuildPdfDialog(builder);
            builder.CloseRegion();

            builder.OpenRegion(3);
            BuildConfirmationDialog(builder);
            builder.CloseRegion();

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "page-container mobile-page");

            builder.OpenRegion(6);
            BuildToolbar(builder);
            builder.CloseRegion();

            builder.OpenRegion(7);
            BuildInfoPanel(builder);
            builder.CloseRegion();

            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "content");
            // While loading, only the spinner is rendered, so the grid and its reference capture
            // do not exist yet. Once OnInitializedAsync sets IsLoading to false and re-renders,
            // the grid is created inside the grid-wrapper div, whose class the CSS in PageStyle
            // sizes.
            if (IsLoading)
            {
                builder.OpenComponent<SfSpinner>(10);
                builder.AddAttribute(11, "CssClass", "e-spin-center-2");
                builder.CloseComponent();
            }
            else
            {
                builder.OpenElement(12, "div");
                builder.AddAttribute(13, "class", "grid-wrapper");
                builder.AddAttribute(14, "id", "pwGridWrap");
                builder.OpenRegion(15);
                BuildGrid(builder);
                builder.CloseRegion();
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.CloseElement();

            // The style block is appended as raw markup after the page container on every render,
            // so its rules are present whenever this page is in the DOM.
            builder.AddMarkupContent(16, PageStyle);
        }

        /// <summary>
        /// Visible reads _pdfDialogVisible, and VisibleChanged writes the value back when the
        /// dialog closes itself, for example through the close icon. That path only flips the flag;
        /// the clearPdf call in ClosePdfDialog runs only from the footer button.
        /// </summary>
        private void BuildPdfDialog(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SfDialog>(0);
            builder.AddAttribute(1, "Width", "85vw");
            builder.AddAttribute(2, "Height", "85vh");
            builder.AddAttribute(3, "IsModal", true);
            builder.AddAttribute(4, "ShowCloseIcon", true);
            builder.AddAttribute(5, "Header", _pdfDialogTitle);
            builder.AddAttribute(6, "CssClass", "pdf-viewer-dialog");
            builder.AddAttribute(7, "Visible", _pdfDialogVisible);
            builder.AddAttribute(8, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => _pdfDialogVisible = value));
            builder.AddAttribute(9, "ChildContent", (RenderFragment)(dialog =>
            {
                dialog.OpenComponent<DialogTemplates>(0);
                // The empty div with id pdfHost is the mount point the JS renderer draws into.
                // OpenPdfInBrowserAsync and ClosePdfDialog pass the same id string, so changing it
                // here means changing it in both calls.
                dialog.AddAttribute(1, "Content", (RenderFragment)(content =>
                    content.AddMarkupContent(0, "<div id=\"pdfHost\" class=\"pdf-host\"></div>")));
                dialog.AddAttribute(2, "FooterTemplate", (RenderFragment)(footer =>
                {
                    footer.OpenElement(0, "div");
                    footer.AddAttribute(1, "style", "display:flex; gap:8px; justify-content:flex-end");
                    footer.OpenComponent<SfButton>(2);
                    // The footer button goes through ClosePdfDialog, so the rendered PDF is also
                    // cleared in JS and not just hidden.
                    footer.AddAttribute(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ClosePdfDialog));
                    footer.AddAttribute(4, "ChildContent", (RenderFragment)(label => label.AddContent(0, "Zavřít")));
                    footer.CloseComponent();
                    footer.CloseElement();
                }));
                dialog.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Uses the same visibility pattern as the PDF dialog: Visible reads
        /// isConfirmationDialogVisible and VisibleChanged writes it back. Both buttons end by
        /// setting the flag to false.
        /// </summary>
        private void BuildConfirmationDialog(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SfDialog>(0);
            builder.AddAttribute(1, "Width", "300px");
            builder.AddAttribute(2, "IsModal", true);
            builder.AddAttribute(3, "ShowCloseIcon", true);
            builder.AddAttribute(4, "Header", "Potvrzení akce");
            builder.AddAttribute(5, "Visible", isConfirmationDialogVisible);
            builder.AddAttribute(6, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => isConfirmationDialogVisible = value));
            builder.AddAttribute(7, "ChildContent", (RenderFragment)(dialog =>
            {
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
                    buttons.OpenComponent<DialogButton>(0);
                    buttons.AddAttribute(1, "Content", "Ano");
                    buttons.AddAttribute(2, "IsPrimary", true);
                    buttons.AddAttribute(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnConfirmYes));
                    buttons.CloseComponent();

                    buttons.OpenComponent<DialogButton>(4);
                    buttons.AddAttribute(5, "Content", "Ne");
                    buttons.AddAttribute(6, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseConfirmationDialog));
                    buttons.CloseComponent();
                }));
                dialog.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// The left side is a static label, the center holds the search box, and the right holds
        /// two tooltip buttons. Each button is built by BuildToolbarButton inside its own region,
        /// so both calls can reuse sequence numbers 0 to 7.
        /// </summary>
        private void BuildToolbar(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "header");
            builder.AddAttribute(1, "class", "toolbar");
            builder.AddAttribute(2, "role", "toolbar");
            builder.AddAttribute(3, "aria-label", "Vyhledávání a akce");
            builder.AddMarkupContent(4, "<div class=\"toolbar__left\"><span class=\"toolbar__label\">FAKTURA</span></div>");

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "toolbar__center");
            builder.AddMarkupContent(7, "<i class=\"fas fa-search toolbar__icon\" aria-hidden=\"true\"></i>");
            builder.OpenComponent<SfTextBox>(8);
            builder.AddAttribute(9, "ID", "powerusersearchid");
            builder.AddAttribute(10, "ShowClearButton", true);
            builder.AddAttribute(11, "Placeholder", "Hledat…");
            builder.AddAttribute(12, "CssClass", "toolbar__search");
            builder.AddAttribute(13, "Width", "100%");
            // Input fires on every change of the text, not only on blur. Each keystroke therefore
            // calls FilterGridSyncFusionAsync and rebuilds the filtered list.
            builder.AddAttribute(14, "Input", EventCallback.Factory.Create<Syncfusion.Blazor.Inputs.InputEventArgs>(this, FilterGridSyncFusionAsync));
            // Stores the rendered SfTextBox in searchBoxRef after each render.
            builder.AddComponentReferenceCapture(15, reference => searchBoxRef = (SfTextBox)reference);
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "toolbar__right");
            builder.OpenRegion(18);
            // The first button restores the sort on Cislo and the second toggles the info panel.
            // Button ids must be unique on the page, because each tooltip finds its button through
            // a #id selector.
            BuildToolbarButton(builder, "Tooltip1", "Button_ResetGridOrder", "Výchozí řazení", "e-icons e-sorting-1", ResetGridOrder);
            builder.CloseRegion();
            builder.OpenRegion(19);
            BuildToolbarButton(builder, "Tooltip2", "Button_ToggleInfoPanel", "Zobrazit/zavřít infopanel", "e-icons e-header", ToggleTopTanel);
            builder.CloseRegion();
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Wraps an SfButton in an SfTooltip whose Target is the CSS selector "#" + buttonId, so
        /// the tooltip attaches to the button with that id. For example, buttonId
        /// "Button_ResetGridOrder" gives Target "#Button_ResetGridOrder". The open and close delays
        /// are 750 ms each.
        /// </summary>
        private void BuildToolbarButton(RenderTreeBuilder builder, string tooltipId, string buttonId, string tooltipText, string iconCss, Func<Task> onClick)
        {
            builder.OpenComponent<SfTooltip>(0);
            builder.AddAttribute(1, "ID", tooltipId);
            builder.AddAttribute(2, "Target", "#" + buttonId);
            builder.AddAttribute(3, "Content", tooltipText);
            builder.AddAttribute(4, "Position", Syncfusion.Blazor.Popups.Position.TopLeft);
            builder.AddAttribute(5, "OpenDelay", 750d);
            builder.AddAttribute(6, "CloseDelay", 750d);
            builder.AddAttribute(7, "ChildContent", (RenderFragment)(tooltip =>
            {
                tooltip.OpenComponent<SfButton>(0);
                tooltip.AddAttribute(1, "ID", buttonId);
                // The Func<Task> is wrapped in an EventCallback with this page as receiver, so the
                // page re-renders after the handler finishes.
                tooltip.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
                tooltip.AddAttribute(3, "IconCss", iconCss);
                tooltip.AddAttribute(4, "CssClass", "e-small ralign");
                tooltip.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Values are read with ?. and IsVisible falls back to false, so the panel renders hidden
        /// with null rows if _PageState is not assigned. Lines per row and font sizes are fixed per
        /// device class.
        /// </summary>
        private void BuildInfoPanel(RenderTreeBuilder builder)
        {
            builder.OpenComponent<COMPONENT_InfoPanel>(0);
            builder.AddAttribute(1, "InfoRow1", _PageState?.InfoRow1);
            builder.AddAttribute(2, "InfoRow2", _PageState?.InfoRow2);
            builder.AddAttribute(3, "Severity", Syncfusion.Blazor.Notifications.MessageSeverity.Info);
            builder.AddAttribute(4, "Variant", Syncfusion.Blazor.Notifications.MessageVariant.Filled);
            builder.AddAttribute(5, "DesktopLinesPerRow", 1);
            builder.AddAttribute(6, "TabletLinesPerRow", 2);
            builder.AddAttribute(7, "MobileLinesPerRow", 3);
            builder.AddAttribute(8, "MaxFontSizeRem", 1d);
            builder.AddAttribute(9, "MinFontSizeRem", 0.8);
            builder.AddAttribute(10, "IsVisible", _PageState?.IsTopPanelVisible ?? false);
            builder.CloseComponent();
        }

        /// <summary>
        /// Binds the grid to _PageState.LIST_FilteredItems. ApplyFilterAsync assigns a new
        /// ObservableCollection instead of editing the old one, so the grid sees a changed
        /// DataSource on the next render. Unlike BuildInfoPanel this dereferences _PageState
        /// directly. That holds because BuildGrid runs only once IsLoading is false, and by then
        /// OnInitializedAsync has set the state.
        /// </summary>
        private void BuildGrid(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SfGrid<FakturaItem>>(0);
            builder.AddAttribute(1, "DataSource", _PageState.LIST_FilteredItems);
            builder.AddAttribute(2, "AllowSorting", true);
            builder.AddAttribute(3, "AllowSelection", true);
            builder.AddAttribute(4, "AllowResizing", true);
            builder.AddAttribute(5, "AllowReordering", true);
            builder.AddAttribute(6, "EnableHover", true);
            builder.AddAttribute(7, "EnableAltRow", true);
            // Paging is off, so all filtered rows sit in one scrollable body. Height 100% relies
            // on the flex chain in PageStyle to give the grid a definite height.
            builder.AddAttribute(8, "AllowPaging", false);
            builder.AddAttribute(9, "EnableAdaptiveUI", true);
            builder.AddAttribute(10, "AdaptiveUIMode", AdaptiveMode.Mobile);
            builder.AddAttribute(11, "AllowTextWrap", true);
            builder.AddAttribute(12, "EnableStickyHeader", true);
            builder.AddAttribute(13, "Height", "100%");
            builder.AddAttribute(14, "Width", "100%");
            builder.AddAttribute(15, "ChildContent", (RenderFragment)(grid =>
            {
                grid.OpenComponent<GridTemplates>(0);
                // When the filtered list is empty, the grid shows COMPONENT_EmptyGrid instead of
                // its default empty-row content.
                grid.AddAttribute(1, "EmptyRecordTemplate", (RenderFragment<EmptyRecordTemplateContext>)(context => empty =>
                {
                    empty.OpenComponent<COMPONENT_EmptyGrid>(0);
                    empty.CloseComponent();
                }));
                grid.CloseComponent();

                // The selection events keep _PageState.SELECTED_Item in step with the grid.
                // RowDataBound adds the overdue row class, and a double click opens the row's PDF.
                grid.OpenComponent<GridEvents<FakturaItem>>(2);
                grid.AddAttribute(3, "RowSelected", EventCallback.Factory.Create<RowSelectEventArgs<FakturaItem>>(this, List_OnRowSelected));
                grid.AddAttribute(4, "RowDeselected", EventCallback.Factory.Create<RowDeselectEventArgs<FakturaItem>>(this, List_OnRowDeselected));
                grid.AddAttribute(5, "RowDataBound", EventCallback.Factory.Create<RowDataBoundEventArgs<FakturaItem>>(this, RowDataBound));
                grid.AddAttribute(6, "OnRecordDoubleClick", EventCallback.Factory.Create<RecordDoubleClickEventArgs<FakturaItem>>(this, OnRecordDoubleClick));
                grid.CloseComponent();

                // Two footer aggregates sum CelkemsDPH and HodnotaKLikvidaci. These Field strings,
                // like the column Field values in BuildColumns, must match FakturaItem property
                // names exactly.
                grid.OpenComponent<GridAggregates>(7);
                grid.AddAttribute(8, "ChildContent", (RenderFragment)(aggregates =>
                {
                    aggregates.OpenComponent<GridAggregate>(0);
                    aggregates.AddAttribute(1, "ChildContent", (RenderFragment)(aggregate =>
                    {
                        aggregate.OpenComponent<GridAggregateColumns>(0);
                        aggregate.AddAttribute(1, "ChildContent", (RenderFragment)(columns =>
                        {
                            columns.OpenRegion(0);
                            BuildSumFooter(columns, "CelkemsDPH", "Celkem s DPH:");
                            columns.CloseRegion();
                            columns.OpenRegion(1);
                            BuildSumFooter(columns, "HodnotaKLikvidaci", "Neuhrazeno:");
                            columns.CloseRegion();
                        }));
                        aggregate.CloseComponent();
                    }));
                    aggregates.CloseComponent();
                }));
                grid.CloseComponent();

                // Editing on double click is disabled, so OnRecordDoubleClick can use the double
                // click to open the PDF without the grid entering edit mode.
                grid.OpenComponent<GridEditSettings>(9);
                grid.AddAttribute(10, "AllowEditOnDblClick", false);
                grid.CloseComponent();

                grid.OpenComponent<GridColumns>(11);
                grid.AddAttribute(12, "ChildContent", (RenderFragment)BuildColumns);
                grid.CloseComponent();
            }));
            // Each render stores the grid instance in GRID_List. ResetGridOrder and the selection
            // handlers use it to call the grid's async API.
            builder.AddComponentReferenceCapture(16, reference => GRID_List = (SfGrid<FakturaItem>)reference);
            builder.CloseComponent();
        }

        // Součet sloupce v patičce gridu
        private static void BuildSumFooter(RenderTreeBuilder builder, string field, string label)
        {
            // The FooterTemplate receives an object and casts it to AggregateTemplateContext. A
            // null Sum is shown as zero; otherwise Convert.ToDecimal turns it into a decimal, and
            // ToString("C") formats it with the current culture's currency. The label is inserted
            // as raw markup, and both callers pass fixed literal text.
            builder.OpenComponent<GridAggregateColumn>(0);
            builder.AddAttribute(1, "Field", field);
            builder.AddAttribute(2, "Type", AggregateType.Sum);
            builder.AddAttribute(3, "FooterTemplate", (RenderFragment<object>)(context => footer =>
            {
                var aggregate = (AggregateTemplateContext)context;
                decimal sum = aggregate.Sum == null ? decimal.Zero : Convert.ToDecimal(aggregate.Sum);
                footer.OpenElement(0, "div");
                footer.AddAttribute(1, "class", "agg-cell");
                footer.AddMarkupContent(2, $"<span class=\"agg-label\">{label}</span>");
                footer.OpenElement(3, "span");
                footer.AddAttribute(4, "class", "agg-value");
                footer.AddContent(5, sum.ToString("C"));
                footer.CloseElement();
                footer.CloseElement();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Defines nine columns, each in its own region so that every block can number its
        /// attributes from 0. Columns with a Field are bound for sorting and aggregates, and each
        /// Template replaces the default cell display. HideAtMedia shows a column only while its
        /// media query matches. For example, Vystaveno appears from 820px width up, while
        /// Splatnost, Neuhrazeno and Datum uhrazení appear only from 1050px.
        /// </summary>
        private void BuildColumns(RenderTreeBuilder builder)
        {
            // Číslo
            builder.OpenRegion(0);
            builder.OpenComponent<GridColumn>(0);
            builder.AddAttribute(1, "Field", "Cislo");
            builder.AddAttribute(2, "HeaderText", "Číslo");
            builder.AddAttribute(3, "Width", "110");
            builder.AddAttribute(4, "AllowSorting", true);
            builder.AddAttribute(5, "HeaderTextAlign", TextAlign.Left);
            builder.AddAttribute(6, "TextAlign", TextAlign.Left);
            // The template casts the row context to FakturaItem. item?.Cislo keeps a null row from
            // throwing, and AddContent with null renders nothing.
            builder.AddAttribute(7, "Template", (RenderFragment<object>)(ctx => cell =>
            {
                var item = (FakturaItem)ctx;
                cell.OpenElement(0, "span");
                cell.AddAttribute(1, "class", "font-12");
                cell.AddContent(2, item?.Cislo);
                cell.CloseElement();
            }));
            builder.CloseComponent();
            builder.CloseRegion();

            // Vystaveno
            builder.OpenRegion(1);
            builder.OpenComponent<GridColumn>(0);
            builder.AddAttribute(1, "Field", "DatumFakturace");
            builder.AddAttribute(2, "HeaderText", "Vystaveno");
            builder.AddAttribute(3, "HideAtMedia", "(min-width: 820px)");
            builder.AddAttribute(4, "Width", "110");
            builder.AddAttribute(5, "AllowSorting", true);
            builder.AddAttribute(6, "HeaderTextAlign", TextAlign.Left);
            builder.AddAttribute(7, "TextAlign", TextAlign.Left);
            builder.AddAttribute(8, "Template", (RenderFragment<object>)(ctx => cell =>
            {
                var item = (FakturaItem)ctx;
                // A date without a value leaves the cell empty. Values use the dd.MM.yyyy pattern,
                // so day and month are always two digits and are separated by dots.
                if (item != null && item.DatumFakturace.HasValue)
                {
                    cell.OpenElement(0, "span");
                    cell.AddAttribute(1, "class", "font-12");
                    cell.AddContent(2, item.DatumFakturace.Value.ToString("dd.MM.yyyy"));
                    cell.CloseElement();
                }
            }));
            builder.CloseComponent();
            builder.CloseRegion();

            // Splatnost
            builder.OpenRegion(2);
            builder.OpenComponent<GridColumn>(0);
            builder.AddAttribute(1, "Field", "DatumSplatnosti");
            builder.AddAttribute(2, "HideAtMedia", "(min-width: 1050px)");
            builder.AddAttribute(3, "HeaderText", "Splatnost");
            builder.AddAttribute(4, "Width", "110");
            builder.AddAttribute(5, "AllowSorting", true);
            builder.AddAttribute(6, "HeaderTextAlign", TextAlign.Left);
            builder.AddAttribute(7, "TextAlign", TextAlign.Left);
            builder.AddAttribute(8, "Template", (RenderFragment<object>)(ctx => cell =>
            {
                var item = (FakturaItem)ctx;
                if (item != null && item.DatumSplatnosti.HasValue)
                {
                    cell.OpenElement(0, "span");
                    cell.AddAttribute(1, "class", "font-12");
                    cell.AddContent(2, item.DatumSplatnosti.Value.ToString("dd.MM.yyyy"));
                    cell.CloseElement();
                }
            }));
            builder.CloseComponent();
            builder.CloseRegion();

            // Dny po splatnosti
            builder.OpenRegion(3);
            // DnyPoSplatnostiText is shown as it is, and sorting is off for this column. The
            // span's class comes from GetDaysCssClass, which colors the cell by the numeric
            // DnyPoSplatnosti, not by the text.
            builder.OpenComponent<GridColumn>(0);
            builder.AddAttribute(1, "Field", "DnyPoSplatnostiText");
            builder.AddAttribute(2, "HeaderText", "Dny");
            builder.AddAttribute(3, "HideAtMedia", "(min-width: 600px)");
            builder.AddAttribute(4, "Width", "80");
            builder.AddAttribute(5, "AllowSorting", false);
            builder.AddAttribute(6, "HeaderTextAlign", TextAlign.Left);
            builder.AddAttribute(7, "TextAlign", TextAlign.Left);
            builder.AddAttribute(8, "Template", (RenderFragment<object>)(ctx => cell =>
            {
                var item = (FakturaItem)ctx;
                string daysClass = GetDaysCssClass(item);
                cell.OpenElement(0, "span");
                cell.AddAttribute(1, "class", daysClass);
                cell.AddContent(2, item?.DnyPoSplatnostiText);
                cell.CloseElement();
            }));
            builder.CloseComponent();
            builder.CloseRegion();

            // Hodnota s DPH
            builder.OpenRegion(4);
            builder.OpenComponent<GridColumn>(0);
            builder.AddAttribute(1, "Field", "CelkemsDPH");
            builder.AddAttribute(2, "HeaderText", "Hodnota s DPH");
            builder.AddAttribute(3, "Width", "130");
            builder.AddAttribute(4, "Format", "C");
            builder.AddAttribute(5, "TextAlign", TextAlign.Right);
            builder.AddAttribute(6, "HeaderTextAlign", TextAlign.Right);
            builder.AddAttribute(7, "AllowSorting", true);
            // Hidden below 390px width. The Format "C" is set for the grid, but the Template below
            // decides what the cell actually shows.
            builder.AddAttribute(8, "HideAtMedia", "(min-width: 390px)");
            builder.AddAttribute(9, "Template", (RenderFragment<object>)(ctx => cell =>
            {
                // A null or exactly zero amount leaves the cell blank instead of printing a zero
                // currency value. The footer sum still includes those rows, and zeros add nothing.
                var amount = ((FakturaItem)ctx)?.CelkemsDPH;
                if (amount.HasValue && amount.Value != decimal.Zero)
                {
                    cell.OpenElement(0, "span");
                    cell.AddAttribute(1, "class", "font-12");
                    cell.AddContent(2, amount.Value.ToString("C"));
                    cell.CloseElement();
                }
            }));
            builder.CloseComponent();
            builder.CloseRegion();

            // Neuhrazeno
            builder.OpenRegion(5);
            builder.OpenComponent<GridColumn>(0);
            builder.AddAttribute(1, "Field", "HodnotaKLikvidaci");
            builder.AddAttribute(2, "HeaderText", "Neuhrazeno");
            builder.AddAttribute(3, "Width", "120");
            builder.AddAttribute(4, "Format", "C");
            builder.AddAttribute(5, "TextAlign", TextAlign.Right);
            builder.AddAttribute(6, "HeaderTextAlign", TextAlign.Right);
            builder.AddAttribute(7, "HideAtMedia", "(min-width: 1050px)");
            builder.AddAttribute(8, "Template", (RenderFragment<object>)(ctx => cell =>
            {
                // Follows the blank-on-zero rule of the column above: a row whose
                // HodnotaKLikvidaci is 0 shows an empty cell.
                var amount = ((FakturaItem)ctx)?.HodnotaKLikvidaci;
                if (amount.HasValue && amount.Value != decimal.Zero)
                {
                    cell.OpenElement(0, "span");
                    cell.AddAttribute(1, "class", "font-12");
                    cell.AddContent(2, amount.Value.ToString("C"));
                    cell.CloseElement();
                }
            }));
            builder.CloseComponent();
            builder.CloseRegion();

            // Stav úhrady
            builder.OpenRegion(6);
            // This column has no Field, so it cannot be sorted or aggregated. Its icon is derived
            // per row from DnyPoSplatnosti and Uhrazeno.
            builder.OpenComponent<GridColumn>(0);
            builder.AddAttribute(1, "HeaderText", "Uhrazeno");
            builder.AddAttribute(2, "Width", "110");
            builder.AddAttribute(3, "AllowSorting", false);
            builder.AddAttribute(4, "HeaderTextAlign", TextAlign.Center);
            builder.AddAttribute(5, "TextAlign", TextAlign.Center);
            builder.AddAttribute(6, "Template", (RenderFragment<object>)(ctx => cell =>
            {
                var item = (FakturaItem)ctx;
                if (item == null) return;

                // The order of the checks matters. The overdue check runs first and requires
                // Uhrazeno to be false, so a paid invoice with positive days still gets the green
                // check. If DnyPoSplatnosti is null the comparison is false, so an unpaid row
                // without a day count falls to the orange clock. Examples: days 4 and unpaid give
                // the red warning, days 4 and paid give green, days −2 and unpaid give orange.
                if (item.DnyPoSplatnosti > 0 && !item.Uhrazeno)
                {
                    cell.OpenRegion(0);
                    BuildStatusIcon(cell, "e-icons-red", Syncfusion.Blazor.Buttons.IconName.Warning, "Faktura je po splatnosti");
                    cell.CloseRegion();
                }
                else if (item.Uhrazeno)
                {
                    cell.OpenRegion(1);
                    BuildStatusIcon(cell, "e-icons-green", Syncfusion.Blazor.Buttons.IconName.Check, "Faktura je uhrazena");
                    cell.CloseRegion();
                }
                else
                {
                    cell.OpenRegion(2);
                    BuildStatusIcon(cell, "e-icons-orange", Syncfusion.Blazor.Buttons.IconName.Clock, "Faktura zatím není po splatnosti");
                    cell.CloseRegion();
                }
            }));
            builder.CloseComponent();
            builder.CloseRegion();

            // Datum uhrazení
            builder.OpenRegion(7);
            builder.OpenComponent<GridColumn>(0);
            builder.AddAttribute(1, "Field", "DatumUhrady");
            builder.AddAttribute(2, "HeaderText", "Datum uhrazení");
            builder.AddAttribute(3, "Width", "120");
            builder.AddAttribute(4, "HeaderTextAlign", TextAlign.Left);
            builder.AddAttribute(5, "TextAlign", TextAlign.Left);
            builder.AddAttribute(6, "HideAtMedia", "(min-width: 1050px)");
            builder.AddAttribute(7, "Template", (RenderFragment<object>)(ctx => cell =>
            {
                var item = (FakturaItem)ctx;
                // A row without DatumUhrady leaves this cell empty. Otherwise the date uses the
                // same dd.MM.yyyy pattern as the other date columns.
                if (item != null && item.DatumUhrady.HasValue)
                {
                    cell.OpenElement(0, "span");
                    cell.AddAttribute(1, "class", "font-12");
                    cell.AddContent(2, item.DatumUhrady.Value.ToString("dd.MM.yyyy"));
                    cell.CloseElement();
                }
            }));
            builder.CloseComponent();
            builder.CloseRegion();

            // PDF
            builder.OpenRegion(8);
            builder.OpenComponent<GridColumn>(0);
            builder.AddAttribute(1, "HeaderText", "PDF");
            builder.AddAttribute(2, "Width", "100");
            builder.AddAttribute(3, "AllowSorting", false);
            builder.AddAttribute(4, "HeaderTextAlign", TextAlign.Center);
            builder.AddAttribute(5, "TextAlign", TextAlign.Center);
            builder.AddAttribute(6, "HideAtMedia", "(min-width: 510px)");
            // The row item is captured in the lambda, so each row's button calls DownloadPdf for
            // its own invoice. The button renders even when PDF_File or PDF_Key is blank, and
            // DownloadPdf then returns without any message.
            builder.AddAttribute(7, "Template", (RenderFragment<object>)(ctx => cell =>
            {
                var item = (FakturaItem)ctx;
                cell.OpenComponent<SfButton>(0);
                cell.AddAttribute(1, "CssClass", "e-btn e-outline");
                cell.AddAttribute(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DownloadPdf(item)));
                cell.AddAttribute(3, "IconCss", "e-icons e-download");
                cell.AddAttribute(4, "TooltipText", "Otevřít PDF");
                cell.AddAttribute(5, "ChildContent", (RenderFragment)(label => label.AddContent(0, "PDF")));
                cell.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Centers one large SfIcon, and the title becomes its hover text. The status column wraps
        /// each call in a region because all three branches reuse sequence numbers 0 to 6.
        /// </summary>
        private static void BuildStatusIcon(RenderTreeBuilder builder, string cssClass, Syncfusion.Blazor.Buttons.IconName icon, string title)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "style", "text-align:center;");
            builder.OpenComponent<SfIcon>(2);
            builder.AddAttribute(3, "Class", cssClass);
            builder.AddAttribute(4, "Size", Syncfusion.Blazor.Buttons.IconSize.Large);
            builder.AddAttribute(5, "Name", icon);
            builder.AddAttribute(6, "Title", title);
            builder.CloseComponent();
            builder.CloseElement();
        }


        /// <summary>
        /// _PageState is assigned before the first await, so it is already set for the render
        /// Blazor performs while the await is pending. The list copy and filtering run inside
        /// Task.Run, and ApplyFilterAsync routes its StateHasChanged through InvokeAsync. A missing
        /// company or invoice list yields an empty collection. The PropertyChanged subscription is
        /// added only after loading completes, and Dispose removes it.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            _PageState = _globalData._Page_Faktury_State;
            IsLoading = true;
            await Task.Run(async () =>
            {
                _PageState.LIST_Items = new ObservableCollection<FakturaItem>(
                    _globalData?.ACTIVE_CompanyItem?.Faktury ?? Enumerable.Empty<FakturaItem>()   // aby se neposílal null
                );
                await ApplyFilterAsync();
            });
            IsLoading = false;
            await InvokeAsync(StateHasChanged);
            _globalData.PropertyChanged += OnGlobalDataChanged;
        }

        /// <summary>
        /// Result of DetectKind's byte sniffing. DecryptAndExtractPdfAsync switches on it to decide
        /// whether to return, unzip, decode, decrypt or report an error.
        /// </summary>
        private enum BlobKind { Unknown, Pdf, Zip, JsonOrHtml, Base64Text, EncryptedIvCipher }

        /// <summary>
        /// Removes the handler added in OnInitializedAsync. Without this, _globalData would keep a
        /// reference to the page and keep calling OnGlobalDataChanged after the page is gone.
        /// </summary>
        public void Dispose()
        {
            _globalData.PropertyChanged -= OnGlobalDataChanged;
        }

        /// <summary>
        /// Only a change to IsConnectedToHub triggers a re-render; other property names are
        /// ignored. InvokeAsync dispatches StateHasChanged to the renderer's context whichever
        /// thread raises the event, and the returned task is discarded.
        /// </summary>
        private void OnGlobalDataChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(GlobalData.IsConnectedToHub))
            {
                _ = InvokeAsync(StateHasChanged);
            }
        }

        // Reset řazení
        public async Task ResetGridOrder()
        {
            // GRID_List is null while the spinner is shown, so a click before the grid exists does
            // nothing. Sorting is cleared first, and then a single ascending sort on Cislo is
            // applied.
            if (GRID_List != null)
            {
                await GRID_List.ClearSortingAsync();
                await GRID_List.SortColumnsAsync(new List<SortColumn>
                {
                    new SortColumn { Field = "Cislo", Direction = SortDirection.Ascending }
                });
            }
        }

        // Odznačení řádku
        public async Task List_OnRowDeselected(RowDeselectEventArgs<FakturaItem> args)
        {
            // Reads the grid's current selection after the deselect. SELECTED_Item is cleared when
            // nothing remains selected, or when the first remaining selected record equals the
            // stored item; otherwise the stored item is kept.
            if (_PageState == null) return;
            var selectedRecordsDeselect = await GRID_List.GetSelectedRecordsAsync();
            if (selectedRecordsDeselect.Count == 0 || _PageState.SELECTED_Item == selectedRecordsDeselect[0])
            {
                _PageState.SELECTED_Item = null;
            }
        }

        // Výběr řádku
        public async Task List_OnRowSelected(RowSelectEventArgs<FakturaItem> args)
        {
            // Stores the first record of the grid's selection list rather than args.Data, so with
            // several rows selected SELECTED_Item is that first record. An empty selection stores
            // null.
            if (_PageState == null) return;
            var selectedRecords = await GRID_List.GetSelectedRecordsAsync();
            _PageState.SELECTED_Item = selectedRecords.Count > 0 ? selectedRecords[0] : null;
        }

        // Dvojklik
        private async Task OnRecordDoubleClick(RecordDoubleClickEventArgs<FakturaItem> args)
        {
            // A null RowData is ignored; otherwise the double click opens the same PDF flow as the
            // row's PDF button.
            var item = args?.RowData;
            if (item != null)
            {
                await DownloadPdf(item);
            }
        }

        /// <summary>
        /// Runs for each row the grid binds, and adds the row-overdue class only when
        /// GetCssClassForRow returns a non-empty name.
        /// </summary>
        public void RowDataBound(RowDataBoundEventArgs<FakturaItem> args)
        {
            string cssClass = GetCssClassForRow(args.Data);
            if (!string.IsNullOrEmpty(cssClass))
            {
                args.Row.AddClass(new[] { cssClass });
            }
        }

        // Zvýraznění neuhrazených faktur po splatnosti
        private string GetCssClassForRow(FakturaItem item)
        {
            // An invoice counts as overdue when DnyPoSplatnosti is greater than zero and it is
            // unpaid; a null day count compares as false. For example, days 1 and Uhrazeno false
            // give row-overdue, while days 1 and Uhrazeno true give no class.
            if (item != null && item.DnyPoSplatnosti > 0 && !item.Uhrazeno)
            {
                return "row-overdue";
            }
            return string.Empty;
        }

        /// <summary>
        /// Maps the day count to a color class: negative gives days-green, zero gives days-orange
        /// and positive gives days-red. A null item or a null count gives an empty class. For
        /// example, −3 is green, 0 is orange and 12 is red. Payment state is not considered here,
        /// so a paid invoice with a positive count is still red in the Dny column.
        /// </summary>
        private string GetDaysCssClass(FakturaItem item)
        {
            if (item == null || !item.DnyPoSplatnosti.HasValue)
            {
                return string.Empty;
            }

            int days = item.DnyPoSplatnosti.Value;

            if (days < 0)
            {
                return "days-green";
            }
            else if (days == 0)
            {
                return "days-orange";
            }
            else
            {
                return "days-red";
            }
        }

        // ---------------------------------------------------------------------
        // VYHLEDÁVÁNÍ
        // ---------------------------------------------------------------------

        private async Task FilterGridSyncFusionAsync(Syncfusion.Blazor.Inputs.InputEventArgs args)
        {
            // A null args or Value becomes an empty search text, and ApplyFilterAsync then shows
            // the whole list. The text is stored on the shared page state before filtering.
            if (_PageState == null) return;
            _PageState.SearchText = args?.Value?.ToString() ?? string.Empty;
            await ApplyFilterAsync();
        }

        /// <summary>
        /// Rebuilds LIST_FilteredItems from LIST_Items. If the company has no invoice list, or
        /// LIST_Items is null, it sets LIST_FilteredItems to an empty collection and returns.
        /// </summary>
        private async Task ApplyFilterAsync()
        {
            // Also checks the company's Faktury, not just LIST_Items, so once the active company
            // has no invoice list the grid is emptied even if an older copy is still held.
            if (_globalData?.ACTIVE_CompanyItem?.Faktury == null ||
                _PageState?.LIST_Items == null)
            {
                if (_PageState != null)
                    _PageState.LIST_FilteredItems = new ObservableCollection<FakturaItem>();
                return;
            }

            // The search text here, and later each item's Cislo, both go through
            // PRITENIX.U.RemoveDiacritics and ToLowerInvariant, so both sides of the comparison
            // are prepared the same way. A null result falls back to an empty string, which skips
            // filtering.
            string searchText = PRITENIX.U.RemoveDiacritics(_PageState?.SearchText)?.ToLowerInvariant() ?? string.Empty;
            IEnumerable<FakturaItem> filteredData = _PageState.LIST_Items;

            if (!string.IsNullOrWhiteSpace(searchText))
            {
                // Words are split on spaces with empty entries dropped. A row matches only if
                // every word occurs somewhere in its prepared Cislo, and no other field is
                // searched. Example: the search "ab 12" gives the words "ab" and "12"; a prepared
                // Cislo of "ab-0012" matches, and "ab-0030" does not.
                var words = searchText
                    .Split(' ', StringSplitOptions.RemoveEmptyEntries)
                    .Select(w => w.ToLowerInvariant());

                filteredData = filteredData.Where(p =>
                    words.All(w =>
                        PRITENIX.U.RemoveDiacritics(p.Cislo ?? string.Empty)
                            .ToLowerInvariant()
                            .Contains(w)
                    )
                );
            }

            // Materializes the Where once into a new collection, so the grid receives a fresh
            // DataSource instance. The re-render goes through InvokeAsync because this method also
            // runs inside Task.Run during initialization.
            _PageState.LIST_FilteredItems = new ObservableCollection<FakturaItem>(filteredData);
            await InvokeAsync(StateHasChanged);
        }




        /// <summary>
        /// Imports both JS modules one after the other on the first render only. If an import
        /// throws here the exception leaves this method. PreferJsCryptoAsync and
        /// OpenPdfInBrowserAsync later import any reference that is still null.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                _cryptoJs = await JS.InvokeAsync<IJSObjectReference>("import", "./scripts/crypto.js?v=2");
                _pdfRendererJs = await JS.InvokeAsync<IJSObjectReference>("import", "./scripts/pdf-renderer.js");
            }
        }


        // Otevře PDF v prohlížeči (inline)
        public async Task DownloadPdf(FakturaItem item)
        {
            // Both PDF_File and PDF_Key must be non-blank, whatever format the stored blob turns
            // out to have. Otherwise the call returns with no message at all.
            if (item == null || string.IsNullOrWhiteSpace(item.PDF_File) || string.IsNullOrWhiteSpace(item.PDF_Key))
                return;

            // DecryptAndExtractPdfAsync usually shows its own toast before returning null, so a
            // null result can add this second, general message.
            try
            {
                var downloadedFile = await DecryptAndExtractPdfAsync(item);
                if (downloadedFile == null || downloadedFile.Length == 0)
                {
                    _toastService.ShowToast("Chyba", "PDF data se nepodařilo získat.");
                    return;
                }

                // (volitelně) název souboru pro interní použití
                string downloadFileName = $"Faktura_{item.Cislo ?? "dokument"}.pdf";

                // The file name only becomes the dialog header in OpenPdfInBrowserAsync. The bytes
                // are rendered in the page, not saved.
                await OpenPdfInBrowserAsync(downloadedFile, downloadFileName);
            }

            catch (JSException ex)
            {
                // JS interop failures show the exception text and are reported to Sentry.
                _toastService.ShowToast("Chyba", "Zobrazení PDF selhalo: " + ex.Message);
                SentrySdk.CaptureException(ex);
            }
            catch (CryptographicException)
            {
                // Unlike the other two catches, this one is not reported to Sentry, and the toast
                // shows a fixed text without the exception message.
                _toastService.ShowToast("Chyba", "Dešifrování selhalo (neplatný klíč/IV nebo poškozená data).");
            }
            catch (Exception ex)
            {
                // Catches everything else. This includes the exceptions UnzipFirstEntry_NoCrypto
                // throws for an empty or malformed archive outside the base64 branch, and failures
                // while reading the decrypted stream.
                _toastService.ShowToast("Chyba", "Otevření PDF selhalo: " + ex.Message);
                SentrySdk.CaptureException(ex);
            }
        }



        /// <summary>
        /// Classifies bytes by fixed tests in a fixed order, and the first match wins: "%PDF" gives
        /// Pdf, "PK" gives Zip, '{' or '&lt;' gives JsonOrHtml, then comes the base64 heuristic,
        /// then a length test. Only two bytes are compared for ZIP, so any data starting with "PK"
        /// is treated as an archive. Empty data matches nothing and ends as Unknown.
        /// </summary>
        private static BlobKind DetectKind(ReadOnlySpan<byte> data)
        {
            // PDF
            if (data.Length >= 4 && data[0] == (byte)'%' && data[1] == (byte)'P' && data[2] == (byte)'D' && data[3] == (byte)'F')
                return BlobKind.Pdf;

            // ZIP (PK\x03\x04)
            if (data.Length >= 2 && data[0] == (byte)'P' && data[1] == (byte)'K')
                return BlobKind.Zip;

            // Textové/JSON – nezkoušíme dekódovat
            if (data.Length >= 1 && (data[0] == (byte)'{' || data[0] == (byte)'<'))
                return BlobKind.JsonOrHtml;

            // Base64 text (ASCII + only base64 charset + whitespace)
            if (LooksLikeBase64Ascii(data))
                return BlobKind.Base64Text;

            // Šifrované AES-CBC s/bez IV – délka = 16*n nebo 16*(n+1)
            // Tohle není definitivní, ale pomůže vhodně hlásit chybu
            if (data.Length >= 32 && (data.Length - 16) % 16 == 0)
                return BlobKind.EncryptedIvCipher;

            // Returned when no test matched. Example: 40 bytes of binary data with no known marker
            // give (40−16)%16 = 8 and end here. 48 such bytes would instead have matched
            // EncryptedIvCipher, since (48−16)%16 = 0.
            return BlobKind.Unknown;
        }

        /// <summary>
        /// Counts base64 alphabet bytes, plus CR and LF, in the first min(length, 2048) bytes. It
        /// accepts when the sample exceeds 32 bytes and more than 90% of it qualifies. Example: 100
        /// bytes give the threshold 100*9/10 = 90, so at least 91 must be in the set. Spaces do not
        /// count as valid, and any input of 32 bytes or fewer is rejected.
        /// </summary>
        private static bool LooksLikeBase64Ascii(ReadOnlySpan<byte> data)
        {
            // Rychlý heuristic: vzorek prvních ~2KB
            int sample = Math.Min(data.Length, 2048);
            int good = 0;
            for (int i = 0; i < sample; i++)
            {
                byte b = data[i];
                bool ok =
                    (b >= (byte)'A' && b <= (byte)'Z') ||
                    (b >= (byte)'a' && b <= (byte)'z') ||
                    (b >= (byte)'0' && b <= (byte)'9') ||
                    b == (byte)'+' || b == (byte)'/' || b == (byte)'=' ||
                    b == (byte)'\r' || b == (byte)'\n';
                if (ok) good++;
            }
            // pokud téměř všechno base64 – považuj za base64
            return sample > 32 && good > (sample * 9 / 10);
        }

        // -------------------- Download (online) -----------------------

        /// <summary>
        /// Stáhne soubor přes GlobalData.DownloadFileFromWeb_WITHMD5_Async_ONLINE.
        /// Pokud stažení selže nebo nevrátí data, vrací null.
        /// </summary>
        private async Task<byte[]?> Download_WasmPreferredAsync(string sWebKey)
        {
            // Only an OK result with a non-empty OkObject returns bytes. Every other result shows
            // rv.Message when it is not blank. Exceptions from the download become a toast and
            // null, so DownloadPdf's catch blocks never see them.
            try
            {
                var rv = await _globalData.DownloadFileFromWeb_WITHMD5_Async_ONLINE(sWebKey);
                if (rv.Result == ResultEnum__OK_Error.OK)
                {
                    // Zda obsahuje data?
                    var bytes = rv.OkObject;
                    if (bytes != null && bytes.Length > 0)
                    {
                        // Reports the byte count through the debug toast. rv.OkObject is the same
                        // array as bytes.
                        _toastService.DEBUG_ShowToast("Download", $"Bytes={rv.OkObject.Length}");
                        return rv.OkObject;
                    }
                }
                // Pokud třeba Message obsahuje info o chybném hashi, ukážem to uživateli
                if (!string.IsNullOrWhiteSpace(rv.Message))
                {
                    _toastService.ShowToast("Chyba", rv.Message);
                }
                // Nic se nestáhlo
                return null;
            }
            catch (Exception ex)
            {
                _toastService.ShowToast("Chyba", "Stažení se nezdařilo: " + ex.Message);
                return null;
            }
        }

        // -------------------- JS Crypto (asm.js) preferovaný režim ---------------

        private async Task<bool> PreferJsCryptoAsync()
        {
            // Returns true when _cryptoJs already exists or the import succeeds, and false if the
            // import throws. A false result is the only way DecryptAndExtractPdfAsync reaches its
            // file-system path.
            try
            {
                if (_cryptoJs == null)
                    _cryptoJs = await JS.InvokeAsync<IJSObjectReference>("import", "./scripts/crypto.js?v=2");
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns PDF bytes or null, and before null it has normally shown a toast. When the JS
        /// crypto module is available, every outcome is decided in the first block, and the method
        /// never falls through to the file path below.
        /// </summary>
        private async Task<byte[]?> DecryptAndExtractPdfAsync(FakturaItem item)
        {
            // The web key is PDF_File with every ".pdf" occurrence removed. Replace is
            // case-sensitive, so "x.pdf" becomes "x" while "x.PDF" stays unchanged. The same key
            // feeds both download paths.
            string sWebKey = item.PDF_File.Replace(".pdf", "");

            // 1) Preferujeme JS přes asm.js (žádný WASM)
            if (await PreferJsCryptoAsync())
            {
                // 1A) Stáhni BYTES
                var raw = await Download_WasmPreferredAsync(sWebKey);
                // Download_WasmPreferredAsync may already have shown rv.Message or an exception
                // toast, so this can add a second message.
                if (raw == null || raw.Length == 0)
                {
                    _toastService.ShowToast("Chyba", "PDF data se nepodařilo získat.");
                    return null;
                }

                // 1B) Detekuj typ a preferuj RAW/ZIP/BASE64 bez klíče
                var kind = DetectKind(raw);

                switch (kind)
                {
                    case BlobKind.Pdf:
                        // Hotový PDF (nezašifrovaný)
                        return raw;

                    case BlobKind.Zip:
                        // This unzip is outside any try in this method, so an empty or corrupt
                        // archive throws up to DownloadPdf's general catch.
                        return UnzipFirstEntry_NoCrypto(raw);

                    case BlobKind.Base64Text:
                        // The whole blob is read as UTF-8 text, base64-decoded and sniffed again.
                        // A ZIP or PDF inside is returned directly, and anything else replaces raw
                        // and is checked as ciphertext. The catch also covers the unzip, so a bad
                        // archive inside base64 shows the base64 message too.
                        try
                        {
                            var bytesFromB64 = Convert.FromBase64String(Encoding.UTF8.GetString(raw));
                            var k = DetectKind(bytesFromB64);
                            if (k == BlobKind.Zip) return UnzipFirstEntry_NoCrypto(bytesFromB64);
                            if (k == BlobKind.Pdf) return bytesFromB64;
                            // jinak pokračuj dál a zkus dešifrovat
                            raw = bytesFromB64;
                        }
                        catch
                        {
                            _toastService.ShowToast("Chyba", "Nepodařilo se dekódovat base64 data.");
                            return null;
                        }
                        // C# does not allow falling through to the next case, so goto case runs
                        // the ciphertext length checks on the decoded bytes.
                        goto case BlobKind.EncryptedIvCipher;

                    case BlobKind.EncryptedIvCipher:
                        // Pokračuj níže – hlídáme délku 16*n (+16 IV)
                        if (raw.Length < 32)
                        {
                            _toastService.ShowToast("Chyba", "Šifrovaný soubor je příliš krátký.");
                            return null;
                        }
                        if ((raw.Length - 16) % 16 != 0)
                        {
                            _toastService.ShowToast("Chyba", "Délka šifrovaných dat není násobek 16.");
                            return null;
                        }
                        // Leaves the switch and continues to key preparation. Every other branch
                        // has returned by this point.
                        break; // jde se do dešifrování níže

                    // Data starting with '{' or '<' is rejected without any attempt to parse it.
                    case BlobKind.JsonOrHtml:
                        _toastService.ShowToast("Chyba", "Server vrátil HTML/JSON místo souboru.");
                        return null;

                    case BlobKind.Unknown:
                    default:
                        _toastService.ShowToast("Chyba", "Neznámý formát stažených dat.");
                        return null;
                }

                // ====== POKUD SE DOSTANEME SEM → SOUBOR JE ZAŠIFROVANÝ ======

                // 2) Připrav klíč – musí to být HEX (string!)
                byte[] keyBytes;
                try
                {
                    // ⬅️ nebinární fallback převodu; očekáváme hex, který už máš v item.PDF_Key
                    keyBytes = HexToBytes_NoCrypto(item.PDF_Key.Replace(" ", "").Replace("\n", "").Replace("\r", ""));
                }
                catch
                {
                    _toastService.ShowToast("Chyba", "Klíč není platný hex.");
                    return null;
                }
                // The key must decode to exactly 32 bytes, which means 64 hex characters. A
                // 62-character key gives 31 bytes and is rejected here, before any JS call.
                if (keyBytes.Length != 32)
                {
                    _toastService.ShowToast("Chyba", "Klíč musí mít 32 B (AES-256).");
                    return null;
                }
                // The key crosses to JavaScript as lowercase hex text, while the ciphertext goes
                // across as the byte array.
                string keyHex = ToCanonicalHex(keyBytes); // lower-hex bez 0x

                // 3) Dešifruj v JS (asm.js) – vrací IJSStreamReference
                IJSStreamReference decRef;
                try
                {
                    // DŮLEŽITÉ: posíláme byte[] → crypto.js je převede na IV+CT
                    decRef = await _cryptoJs.InvokeAsync<IJSStreamReference>("decryptAesCbcPkcs7ToBlob", raw, keyHex);
                }
                catch (JSException ex)
                {
                    _toastService.ShowToast("Chyba", "Dešifrování v prohlížeči selhalo: " + ex.Message);
                    SentrySdk.CaptureException(ex);
                    return null;
                }

                // Reads the decrypted stream into memory with a cap of 200 × 1024 × 1024 =
                // 209,715,200 bytes. If the stream is larger the read fails, and DownloadPdf's
                // general catch handles it. Both streams are disposed when the block ends.
                await using var decStream = await decRef.OpenReadStreamAsync(maxAllowedSize: 200L * 1024 * 1024);
                using var msDec = new MemoryStream();
                await decStream.CopyToAsync(msDec);
                var decBytes = msDec.ToArray();

                // The decrypted output is sniffed again: a ZIP yields its first entry, a PDF is
                // returned as it is, and anything else is rejected with a toast.
                var kind2 = DetectKind(decBytes);
                if (kind2 == BlobKind.Zip) return UnzipFirstEntry_NoCrypto(decBytes);
                if (kind2 == BlobKind.Pdf) return decBytes;
                _toastService.ShowToast("Chyba", "Po dešifrování nelze rozpoznat obsah.");
                return null;
            }

            // 4) Fallback: původní C# tok (zůstává kvůli zpětné kompatibilitě)
            var path = _pathService.getFILESDirectory();
            string fullPath = Path.Combine(path!, item.PDF_File);

            // A file already present at fullPath is reused without downloading again. Otherwise it
            // is downloaded there under the same web key, and only an ERROR result stops with a
            // toast.
            if (!File.Exists(fullPath))
            {
                var srv = await _globalData.DownloadFileFromWeb_WITHMD5_Async(sWebKey, fullPath);
                if (srv.Result == ResultEnum__OK_Error.ERROR)
                {
                    _toastService.ShowToast("Chyba", "Nepovedlo se získat PDF faktury, zkuste to později!");
                    return null;
                }
            }

            // Checked again because a result other than ERROR does not by itself show that the
            // file was written. A still-missing file is reported as not yet available.
            if (!File.Exists(fullPath))
            {
                _toastService.ShowToast("INFO", "Faktura zatím není k dispozici");
                return null;
            }

            var encryptedData = await File.ReadAllBytesAsync(fullPath);

            try
            {
                // The file bytes go through U.DecryptBytes_AES256, with the key from
                // U.HexStringToBytes, and then through U.UnzipArchive, in that order. The result
                // is returned without a DetectKind check. Any exception shows a toast, is reported
                // to Sentry and returns null.
                var bytes = U.HexStringToBytes(item.PDF_Key);
                var decryptedBytes = U.UnzipArchive(U.DecryptBytes_AES256(encryptedData, bytes));
                return decryptedBytes;
            }
            catch (System.Exception ex)
            {
                _toastService.ShowToast("Chyba", "Dešifrování selhalo: " + ex.Message);
                SentrySdk.CaptureException(ex);
                return null;
            }
        }

        // -------------------- Helpers: bez spoléhání na IsHexString / FromHex --------------------

        // ⬅️ bez .NET 5 FromHex; očekáváme čistý hex řetězec (chars)
        private static byte[] HexToBytes_NoCrypto(string hex)
        {
            // Requires a non-blank string of even length, otherwise it throws ArgumentException.
            // Each pair of characters is parsed as one hex byte using the invariant culture.
            // Example: "0aFF" gives n = 2 and the bytes 0x0A and 0xFF. A pair such as "zz", or a
            // "0x" prefix, makes byte.Parse throw FormatException.
            if (string.IsNullOrWhiteSpace(hex) || (hex.Length % 2) != 0)
                throw new ArgumentException("Invalid hex");

            int n = hex.Length / 2;
            var bytes = new byte[n];
            for (int i = 0; i < n; i++)
            {
                bytes[i] = byte.Parse(hex.AsSpan(i * 2, 2),
                                      NumberStyles.HexNumber,
                                      CultureInfo.InvariantCulture);
            }
            return bytes;
        }

        // ⬅️ lower-hex bez 0x (TS/JS strana to spolehlivě převádí)
        private static string ToCanonicalHex(byte[] bytes)
        {
            // Z binárky uděláme X2 hex (uppercase). My ho normalizujeme na lower:
            var hex = BitConverter.ToString(bytes).Replace("-", "");
            // BitConverter.ToString yields uppercase pairs joined by dashes, and removing the
            // dashes and lowering the case gives plain lowercase hex. Example: bytes 0xAB, 0x01
            // give "AB-01", then "AB01", then "ab01". The result is always twice as long as the
            // byte count.
            return hex.ToLowerInvariant();
        }

        // ⬅️ ZIP bez hesla: vezmi 1. položku (typicky jen 1 soubor)
        private static byte[] UnzipFirstEntry_NoCrypto(byte[] zipData)
        {
            // Opens the ZIP from memory without a password and returns the first entry in the
            // archive's order, ignoring any others. An archive with no entries throws
            // InvalidOperationException, and a malformed one makes ZipArchive throw.
            // DecryptAndExtractPdfAsync catches these only in its base64 branch; elsewhere they
            // reach DownloadPdf.
            using var inStream = new MemoryStream(zipData);
            using var zip = new ZipArchive(inStream, ZipArchiveMode.Read, leaveOpen: false);

            var entry = zip.Entries.FirstOrDefault()
                ?? throw new InvalidOperationException("ZIP neobsahuje žádnou položku.");
            using var es = entry.Open();
            using var outMs = new MemoryStream();
            es.CopyTo(outMs);
            return outMs.ToArray();
        }

        /// <summary>
        /// The order matters: set the title and visibility, re-render, and yield, so that the
        /// dialog and its pdfHost div are in the DOM before the JS renderer is called with that id.
        /// </summary>
        private async Task OpenPdfInBrowserAsync(byte[] pdfBytes, string fileName)
        {
            _pdfDialogTitle = fileName;
            _pdfDialogVisible = true;
            await InvokeAsync(StateHasChanged);
            await Task.Yield(); // nech Syncfusion dodělat render

            // zkus přes standardní injekci; pokud NE, importuj explicitně
            if (_pdfRendererJs is null)
                _pdfRendererJs = await JS.InvokeAsync<IJSObjectReference>("import", "./scripts/pdf-renderer.js");

            using var stream = new MemoryStream(pdfBytes);
            using var dotNetStreamRef = new DotNetStreamReference(stream: stream, leaveOpen: false);
            // The bytes reach JavaScript through a DotNetStreamReference instead of as one array
            // argument. The options object sends scale 1.25 and fit null, serialized as JSON.
            await _pdfRendererJs.InvokeVoidAsync("renderPdfFromStream", dotNetStreamRef, "pdfHost", new { scale = 1.25, fit = (string?)null });
        }

        private async Task ClosePdfDialog()
        {
            // Hides the dialog and asks the JS module to clear pdfHost, if the module is loaded.
            // As an EventCallback handler, the page re-renders after it finishes, so no explicit
            // StateHasChanged is needed.
            _pdfDialogVisible = false;
            if (_pdfRendererJs != null)
            {
                await _pdfRendererJs.InvokeVoidAsync("clearPdf", "pdfHost");
            }
        }


        private Task OnConfirmYes()
        {
            // Only hides the confirmation dialog and returns a completed task.
            isConfirmationDialogVisible = false;
            return Task.CompletedTask;
        }

        private Task CloseConfirmationDialog()
        {
            isConfirmationDialogVisible = false;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Flips IsTopPanelVisible on the shared page state, which BuildInfoPanel passes on as
        /// IsVisible. A null state leaves nothing to flip, but StateHasChanged is still called.
        /// </summary>
        public Task ToggleTopTanel()
        {
            if (_PageState != null)
                _PageState.IsTopPanelVisible = !_PageState.IsTopPanelVisible;
            StateHasChanged();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Raw CSS appended by BuildRenderTree. In this verbatim string a doubled quote stands for
        /// one quote character, so ""Liberation Mono"" reaches the browser as "Liberation Mono" and
        /// content: """" arrives as content: "". The layout rules make .mobile-page.page-container
        /// 100dvh tall and chain flex columns with min-height 0 through .content, .grid-wrapper and
        /// the grid, so only the grid's content area scrolls.
        /// </summary>
        private const string PageStyle = @"<style>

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
</style>";

    }
}
