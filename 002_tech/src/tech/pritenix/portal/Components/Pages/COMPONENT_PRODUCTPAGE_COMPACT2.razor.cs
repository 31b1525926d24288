/*
 * Renders a product list page through a hand-built render tree: an upper grid of products narrowed
 * by a free-text search, and an optional lower grid with the usage rows of the selected product.
 * All data and UI state live in the page-state object supplied by the parent. Initialization
 * copies the products allowed by one filter bit from the shared global data into that state, and
 * every search or order-line change rebuilds the filtered list and clears the selection. Selecting
 * a row stores the product in page state, which shows the lower card and the footer toggle,
 * highlights the product's quantity box and focuses it through JavaScript. Attached label and
 * picture files are fetched into a local cache, decrypted and unzipped, then either opened in the
 * default application or turned into in-memory data-URL previews.
 */
using PRITENIX;
using PRITENIX.DATA;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using PRITENIX.Service;
using Microsoft.JSInterop;
using Syncfusion.Blazor.Cards;
using Syncfusion.Blazor.Grids;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Calendars;
using Syncfusion.Blazor.Inputs;
using Syncfusion.Blazor.DropDowns;
using Syncfusion.Blazor.Popups;
using Syncfusion.Blazor.Spinner;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using Syncfusion.Blazor.Notifications;
using PRITENIX.Utils;
using PRITENIX.ReturnValues;
using System.Diagnostics;
using PRITENIX.Paths;

namespace tech.pritenix.portal.Components.Pages {

    /// <summary>
    /// Hand-built Blazor component with no markup file; what it shows comes from _PageState, so the
    /// selection, search text and panel visibility set here are written into that shared object.
    /// Methods inherited from ProductFunctionsComponent supply the order-line changes and the row
    /// color mapping. Dispose does nothing except detach the handler from the shared GlobalData
    /// event.
    /// </summary>
    public class COMPONENT_ProductPageCompact2<TPageState> : ProductFunctionsComponent, IDisposable
     where TPageState : IPage_default_product_base {

        /// <summary>
        /// Added as a valueless attribute to each element this component emits itself, so styles
        /// scoped by this attribute apply to those elements.
        /// </summary>
        private const string ScopeId = "b-rk9l0y2x3k";

        /// <summary>
        /// The three font classes for cells and headers; the style block in BuildRenderTree sets
        /// size11, size12 and size14 to 9px, 10px and 12px. ActiveSubstanceCssClass and the
        /// Formulační úprava column choose among them by text length.
        /// </summary>
        private const string SizeClass11 = "sfgrid-header-no-break_space_size11";
        private const string SizeClass12 = "sfgrid-header-no-break_space_size12";
        private const string SizeClass14 = "sfgrid-header-no-break_space_size14";

        /// <summary>
        /// The render methods tolerate null through ?., but the selection and search handlers
        /// dereference it directly, so those handlers require it to be set.
        /// </summary>
        [Parameter] public TPageState _PageState { get; set; } = default!;

        /// <summary>
        /// Preview data URLs for picture files, filled by LoadPreviewAsync on hover and read by the
        /// tooltip in RenderFileButtons. Entries are only ever added, for the life of the
        /// component; a failed load stores nothing, so the next hover tries again.
        /// </summary>
        Dictionary<FileItem, string> PreviewUrls = new Dictionary<FileItem, string>();

        /// <summary>
        /// Index into each product's BitFilterUnlimited, read only in OnInitializedAsync; with the
        /// default 1, a product is listed when BitFilterUnlimited[1] is true. Changing the
        /// parameter after initialization does not rebuild the list.
        /// </summary>
        [Parameter] public short _FiltracniBit { get; set; } = 1;


       // Parametr pro zobrazení/skrytí sloupců
       [Parameter] public bool VisibleOchrannaLhutaMoreniLeteckaAplikace { get; set; } = true;



        [Inject]
        private IPathsService _pathService { get; set; } = default!;

        [Inject]
        private ToastService _toastService { get; set; } = default!;

        /// <summary>
        /// Used only to call focusElementById after a row is selected.
        /// </summary>
        [Inject]
        private IJSRuntime JSRuntime { get; set; } = default!;
        /// <summary>
        /// Source of the product list and of file downloads, and of the PropertyChanged event
        /// watched for hub connection changes.
        /// </summary>
        [Inject]
        private GlobalData _globalData { get; set; } = default!;

        [Inject]
        private NavigationManager Navigation { get; set; } = default!;


        /// <summary>
        /// Assigned by the reference capture when the product grid renders, which happens only
        /// after loading ends. ResetGridOrder and the selection handlers use it, and they can only
        /// be triggered from inside that grid card, so it is set by the time they run.
        /// </summary>
        private SfGrid<ProductItem> GRID_List = default!;

        private SfTextBox searchBoxRef = default!;

        /// <summary>
        /// Starts true so the first render shows the spinner instead of the grid;
        /// OnInitializedAsync clears it once the full and filtered lists are built.
        /// </summary>
        private bool IsLoading { get; set; } = true;


        /// <summary>
        /// Lays out the page: the info panel, then either the spinner or the product card (plus the
        /// usage card when the footer panel is on and a product is selected), and finally a style
        /// block. Sequence numbers are fixed per call site so Blazor's diff can match frames
        /// between renders, and each nested fragment restarts its own numbering at 0.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder) {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "page-container");
            builder.AddAttribute(2, ScopeId);

            builder.OpenComponent<COMPONENT_InfoPanel>(3);
            builder.AddComponentParameter(4, "InfoRow1", _PageState?.InfoRow1);
            builder.AddComponentParameter(5, "InfoRow2", _PageState?.InfoRow2);
            // Without page state, the info panel is hidden rather than shown empty.
            builder.AddComponentParameter(6, "IsVisible", _PageState?.IsTopPanelVisible ?? false);
            builder.CloseComponent();

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "content");
            builder.AddAttribute(9, ScopeId);

            // While loading, only the spinner is rendered, so the grid, its toolbar and the
            // GRID_List reference do not exist yet.
            if (IsLoading) {
                builder.OpenComponent<SfSpinner>(10);
                builder.AddComponentParameter(11, "CssClass", "e-spin-center-2");
                builder.CloseComponent();
            } else {
                builder.OpenElement(12, "div");
                builder.AddAttribute(13, "class", "grid-container");
                builder.AddAttribute(14, ScopeId);

                builder.OpenElement(15, "div");
                builder.AddAttribute(16, "class", "grid-card");
                builder.AddAttribute(17, ScopeId);
                builder.OpenElement(18, "div");
                builder.AddAttribute(19, "class", "sfcard_list_top");
                builder.AddAttribute(20, ScopeId);
                builder.OpenComponent<SfCard>(21);
                // The card body is handed to RenderProductGridCard through nested ChildContent
                // fragments, each with its own sequence numbering.
                builder.AddAttribute(22, "ChildContent", (RenderFragment)(card => {
                    card.OpenComponent<CardContent>(0);
                    card.AddAttribute(1, "ChildContent", (RenderFragment)RenderProductGridCard);
                    card.CloseComponent();
                }));
                builder.CloseComponent();
                builder.CloseElement();
                builder.CloseElement();

                // Spodní panel s plodinami a indikacemi vybraného produktu
                if (_PageState != null && _PageState.IsFooterPanelVisible && _PageState.SELECTED_ProductItem != null) {
                    // All three conditions are needed. The usage grid binds to the selected
                    // product's PouzitiItems, so without a selection there is nothing to show, and
                    // the footer flag only hides the card.
                    builder.OpenElement(23, "div");
                    builder.AddAttribute(24, "class", "footer-card");
                    builder.AddAttribute(25, ScopeId);
                    builder.OpenElement(26, "div");
                    builder.AddAttribute(27, "class", "sfcard_list_bottom");
                    builder.AddAttribute(28, ScopeId);
                    builder.OpenComponent<SfCard>(29);
                    builder.AddAttribute(30, "ChildContent", (RenderFragment)(card => {
                        card.OpenComponent<CardContent>(0);
                        card.AddAttribute(1, "ChildContent", (RenderFragment)RenderUsageGridCard);
                        card.CloseComponent();
                    }));
                    builder.CloseComponent();
                    builder.CloseElement();
                    builder.CloseElement();
                }

                builder.CloseElement();
            }

            // These two closes end content and page-container, in reverse of their opening order.
            builder.CloseElement();
            builder.CloseElement();

            // Emitted on every render as a sibling after page-container. The :root rule applies to
            // the whole document, not only this component, so every rem-based size on the page
            // shrinks while it is shown. The three size classes here give the pixel sizes behind
            // the SizeClass constants.
            builder.AddMarkupContent(31, @"<style>
    /* CSS úpravy pro zmenšení celkové velikosti stránky o cca 20 % a zvýšení hustoty */

    :root {
        font-size: 80%; /* Globální zmenšení o 20% */
    }

    .page-container,
    .content {
        margin-top: -8px;
    }

    .grid_header {
        margin-top: -4px;
        margin-bottom: 3px;
        gap: 6px;
    }

    .center-items {
        gap: 8px;
    }

    .e-small {
        height: 24px;
        padding: 4px 8px;
    }

    .e-spin-center-2 {
        transform: translate(-50%, -50%) scale(0.8);
    }

    .sfcard_list_top,
    .sfcard_list_bottom {
        margin-left: 5px;
        width: calc(100% - 10px);
    }

    .e-grid .e-rowcell,
    .e-grid .e-headercell {
        padding: 4px 6px !important;
    }

    .button-group {
        gap: 2px;
    }

    .fix-icon:not(:last-child) {
        margin-right: 2px;
    }

    .sfgrid-header-no-break_space_size14 {
        font-size: 12px;
    }

    .sfgrid-header-no-break_space_size12 {
        font-size: 10px;
    }

    .sfgrid-header-no-break_space_size11 {
        font-size: 9px;
    }

    .e-grid .e-row:hover td,
    .e-grid .e-row.e-hover td {
        background-color: rgba(0, 0, 0, 0.25) !important;
    }
</style>");
        }

        /// <summary> Hlavička se stavovými tlačítky a seznam produktů </summary>
        private void RenderProductGridCard(RenderTreeBuilder builder) {
            // Builds the header row (label, search box and toolbar buttons), then the product grid
            // below it.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "grid_header");
            builder.AddAttribute(2, ScopeId);
            // The scope attribute is interpolated into the raw HTML because AddMarkupContent takes
            // no separate attributes.
            builder.AddMarkupContent(3, $"<div class=\"left-text\" {ScopeId}><div class=\"info-line\" {ScopeId}>PRODUKT</div></div>");

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "center-items");
            builder.AddAttribute(6, ScopeId);

            builder.OpenComponent<SfTextBox>(7);
            builder.AddComponentParameter(8, "ShowClearButton", true);
            builder.AddComponentParameter(9, "Width", "300px");
            builder.AddComponentParameter(10, "Placeholder", "Hledat...");
            builder.AddComponentParameter(11, "CssClass", "mb-0");
            // SfTextBox raises Input on each change of the text, so the list is refiltered at
            // every keystroke rather than when the field loses focus.
            builder.AddComponentParameter(12, "Input", EventCallback.Factory.Create<InputEventArgs>(this, FilterGridSyncFusionAsync));
            builder.AddComponentReferenceCapture(13, value => searchBoxRef = (SfTextBox)value);
            builder.CloseComponent();

            // Each toolbar button sits in its own region because RenderToolbarButton reuses
            // sequence numbers 0 to 7. A region gives those numbers a separate scope, so the three
            // calls do not collide in the diff.
            builder.OpenRegion(14);
            RenderToolbarButton(builder, "Tooltip1", "Button_ResetGridOrder", "Výchozí řazení", "e-icons e-sorting-1", ResetGridOrder);
            builder.CloseRegion();

            builder.OpenRegion(15);
            RenderToolbarButton(builder, "Tooltip2", "Button_ToggleInfoPanel", "Zobrazit/zavřít infopanel", "e-icons e-header", ToggleTopTanel);
            builder.CloseRegion();

            // The footer toggle is offered only with a selection, since the footer card also needs
            // one; the button appears and disappears as rows are selected and deselected.
            if (_PageState?.SELECTED_ProductItem != null) {
                builder.OpenRegion(16);
                RenderToolbarButton(builder, "Tooltip3", "Button_ToggleFooterPanel", "Zobrazit/zavřít panel plodin a indikací", "e-icons e-footer", ToggleFooterPanel);
                builder.CloseRegion();
            }

            builder.CloseElement();
            builder.CloseElement();

            builder.OpenComponent<SfGrid<ProductItem>>(17);
            // Falls back to an empty collection when there is no page state, so the grid still
            // renders and shows its empty-record template.
            builder.AddComponentParameter(18, "DataSource", _PageState?.LIST_FilteredProductItems ?? new ObservableCollection<ProductItem>());
            builder.AddComponentParameter(19, "AllowSorting", true);
            builder.AddComponentParameter(20, "AllowPaging", true);
            builder.AddComponentParameter(21, "AllowSelection", true);
            builder.AddComponentParameter(22, "AllowResizing", true);
            builder.AddComponentParameter(23, "AllowTextWrap", true);
            builder.AddComponentParameter(24, "Height", "100%");
            builder.AddComponentParameter(25, "Width", "100%");
            builder.AddAttribute(26, "ChildContent", (RenderFragment)RenderProductGridContent);
            builder.AddComponentReferenceCapture(27, value => GRID_List = (SfGrid<ProductItem>)value);
            builder.CloseComponent();
        }

        /// <summary>
        /// Renders an SfButton inside an SfTooltip. The tooltip finds its button through the
        /// selector '#' + buttonId, so each buttonId must be unique on the page and must equal the
        /// button's ID set below. Both delays are in milliseconds, so the hint appears after 750 ms
        /// of hovering.
        /// </summary>
        private void RenderToolbarButton(RenderTreeBuilder builder, string tooltipId, string buttonId, string content, string iconCss, Func<Task> onClick) {
            builder.OpenComponent<SfTooltip>(0);
            builder.AddComponentParameter(1, "ID", tooltipId);
            builder.AddComponentParameter(2, "Target", "#" + buttonId);
            builder.AddComponentParameter(3, "Content", content);
            builder.AddComponentParameter(4, "Position", Syncfusion.Blazor.Popups.Position.TopLeft);
            builder.AddComponentParameter(5, "OpenDelay", 750d);
            builder.AddComponentParameter(6, "CloseDelay", 750d);
            builder.AddAttribute(7, "ChildContent", (RenderFragment)(tooltip => {
                tooltip.OpenComponent<SfButton>(0);
                tooltip.AddComponentParameter(1, "ID", buttonId);
                // Creating the callback with this as receiver makes the component re-render after
                // the handler completes. That is how the toggle methods get their change on screen
                // without calling StateHasChanged.
                tooltip.AddComponentParameter(2, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, onClick));
                tooltip.AddComponentParameter(3, "IconCss", iconCss);
                tooltip.AddComponentParameter(4, "CssClass", "e-small ralign");
                tooltip.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void RenderProductGridContent(RenderTreeBuilder builder) {
            builder.OpenComponent<GridTextWrapSettings>(0);
            builder.AddComponentParameter(1, "WrapMode", Syncfusion.Blazor.Grids.WrapMode.Both);
            builder.CloseComponent();

            builder.OpenComponent<GridEvents<ProductItem>>(2);
            // RowSelected and RowDeselected keep _PageState.SELECTED_ProductItem in step with the
            // grid; RowDataBound adds the per-row CSS class.
            builder.AddComponentParameter(3, "RowSelected", EventCallback.Factory.Create<RowSelectEventArgs<ProductItem>>(this, List_OnRowSelected));
            builder.AddComponentParameter(4, "RowDeselected", EventCallback.Factory.Create<RowDeselectEventArgs<ProductItem>>(this, List_OnRowDeselected));
            builder.AddComponentParameter(5, "RowDataBound", EventCallback.Factory.Create<RowDataBoundEventArgs<ProductItem>>(this, RowDataBound));
            builder.CloseComponent();

            // The initial sort is Poradi, then Pripravek, both ascending. ResetGridOrder applies
            // the same pair, so a change here should be made there too.
            builder.OpenComponent<GridSortSettings>(6);
            builder.AddAttribute(7, "ChildContent", (RenderFragment)(sortSettings => {
                sortSettings.OpenComponent<GridSortColumns>(0);
                sortSettings.AddAttribute(1, "ChildContent", (RenderFragment)(sortColumns => {
                    sortColumns.OpenComponent<GridSortColumn>(0);
                    sortColumns.AddComponentParameter(1, "Field", nameof(ProductItem.Poradi));
                    sortColumns.AddComponentParameter(2, "Direction", Syncfusion.Blazor.Grids.SortDirection.Ascending);
                    sortColumns.CloseComponent();
                    sortColumns.OpenComponent<GridSortColumn>(3);
                    sortColumns.AddComponentParameter(4, "Field", nameof(ProductItem.Pripravek));
                    sortColumns.AddComponentParameter(5, "Direction", Syncfusion.Blazor.Grids.SortDirection.Ascending);
                    sortColumns.CloseComponent();
                }));
                sortSettings.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<GridSelectionSettings>(8);
            // Single selection with toggling off, so clicking the row that is already selected
            // does not deselect it.
            builder.AddComponentParameter(9, "EnableToggle", false);
            builder.AddComponentParameter(10, "Type", Syncfusion.Blazor.Grids.SelectionType.Single);
            builder.CloseComponent();

            builder.OpenComponent<GridTemplates>(11);
            builder.AddAttribute(12, "EmptyRecordTemplate", EmptyGridTemplate);
            builder.CloseComponent();

            builder.OpenComponent<GridPageSettings>(13);
            builder.AddComponentParameter(14, "PageSize", 50);
            builder.CloseComponent();

            builder.OpenComponent<GridColumns>(15);
            builder.AddAttribute(16, "ChildContent", (RenderFragment)RenderProductColumns);
            builder.CloseComponent();
        }

        private void RenderProductColumns(RenderTreeBuilder builder) {
            // Poradi is hidden but still bound so the grid can sort by it. Sequence numbers step
            // by 10 per column, so each column block numbers its own attributes within its range.
            builder.OpenComponent<GridColumn>(0);
            builder.AddComponentParameter(1, "Field", nameof(ProductItem.Poradi));
            builder.AddComponentParameter(2, "HeaderText", "Pořadí");
            builder.AddComponentParameter(3, "Visible", false);
            builder.CloseComponent();

            builder.OpenComponent<GridColumn>(10);
            builder.AddComponentParameter(11, "Field", nameof(ProductItem.Pripravek));
            builder.AddAttribute(12, "HeaderTemplate", HeaderTemplate("Přípravek"));
            builder.AddAttribute(13, "Template", CellTemplate<ProductItem>(p => p?.Pripravek));
            builder.CloseComponent();

            builder.OpenComponent<GridColumn>(20);
            builder.AddComponentParameter(21, "Field", nameof(ProductItem.Baleni));
            builder.AddComponentParameter(22, "HeaderText", "Balení");
            builder.AddComponentParameter(23, "MaxWidth", "70px");
            builder.AddComponentParameter(24, "MinWidth", "70px");
            builder.AddComponentParameter(25, "Width", "70px");
            builder.AddComponentParameter(26, "AllowResizing", false);
            builder.AddAttribute(27, "Template", CellTemplate<ProductItem>(p => p?.Baleni));
            builder.CloseComponent();

            builder.OpenComponent<GridColumn>(30);
            builder.AddComponentParameter(31, "Field", nameof(ProductItem.BiologickaFunkcePlnyText));
            builder.AddAttribute(32, "HeaderTemplate", HeaderTemplate("Biologická funkce"));
            builder.AddAttribute(33, "Template", CellTemplate<ProductItem>(p => p?.BiologickaFunkcePlnyText));
            builder.CloseComponent();

            builder.OpenComponent<GridColumn>(40);
            builder.AddComponentParameter(41, "Field", nameof(ProductItem.FormaName));
            builder.AddAttribute(42, "HeaderTemplate", HeaderTemplate("Formulační úprava"));
            // Long form names get the smaller font. For example, a 30-character FormaName is over
            // 25 and gets size12 (10px); a 12-character one gets size14 (12px).
            builder.AddAttribute(43, "Template", CellTemplate<ProductItem>(p => p?.FormaName, p => p?.FormaName.Length > 25 ? SizeClass12 : SizeClass14));
            builder.CloseComponent();

            builder.OpenComponent<GridColumn>(50);
            // A dotted path into the nested DrzitelPovoleniItem object, which the grid resolves as
            // a complex field.
            builder.AddComponentParameter(51, "Field", "DrzitelPovoleniItem.Name");
            builder.AddAttribute(52, "HeaderTemplate", HeaderTemplate("Držitel povolení"));
            builder.AddAttribute(53, "Template", CellTemplate<ProductItem>(p => p?.DrzitelPovoleniItem.Name, SizeClass12));
            builder.CloseComponent();

            builder.OpenComponent<GridColumn>(60);
            // No Field is set, so this column is filled only by its template; the font class
            // shrinks as the text grows, as computed by ActiveSubstanceCssClass.
            builder.AddAttribute(61, "HeaderTemplate", HeaderTemplate("Název účinné látky"));
            builder.AddAttribute(62, "Template", CellTemplate<ProductItem>(p => p?.UcinnaLatkaPlnyText, p => ActiveSubstanceCssClass(p?.UcinnaLatkaPlnyText)));
            builder.CloseComponent();

            builder.OpenComponent<GridColumn>(70);
            builder.AddComponentParameter(71, "Field", nameof(ProductItem.Katalog));
            builder.AddComponentParameter(72, "MaxWidth", "70px");
            builder.AddComponentParameter(73, "MinWidth", "70px");
            builder.AddComponentParameter(74, "Width", "70px");
            builder.AddComponentParameter(75, "AllowResizing", false);
            builder.AddAttribute(76, "HeaderTemplate", HeaderTemplate("Katalog", "sfgrid-header-no-break-sizedown"));
            builder.AddAttribute(77, "Template", CellTemplate<ProductItem>(p => p?.Katalog));
            builder.CloseComponent();

            builder.OpenComponent<GridColumn>(80);
            builder.AddComponentParameter(81, "Field", nameof(ProductItem.Dostupnost));
            builder.AddComponentParameter(82, "MaxWidth", "72px");
            builder.AddComponentParameter(83, "MinWidth", "72px");
            builder.AddComponentParameter(84, "Width", "72px");
            builder.AddComponentParameter(85, "AllowResizing", false);
            builder.AddAttribute(86, "HeaderTemplate", HeaderTemplate("Dostupnost", "sfgrid-header-no-break_size12"));
            builder.AddAttribute(87, "Template", CellTemplate<ProductItem>(p => p?.Dostupnost));
            builder.CloseComponent();

            builder.OpenComponent<GridColumn>(90);
            builder.AddComponentParameter(91, "Field", nameof(ProductItem.Cena));
            builder.AddComponentParameter(92, "MaxWidth", "80px");
            builder.AddComponentParameter(93, "MinWidth", "80px");
            builder.AddComponentParameter(94, "Width", "80px");
            builder.AddComponentParameter(95, "AllowResizing", false);
            builder.AddComponentParameter(96, "Format", "N2");
            builder.AddComponentParameter(97, "TextAlign", Syncfusion.Blazor.Grids.TextAlign.Center);
            builder.AddAttribute(98, "HeaderTemplate", HeaderTemplate("Cena základní"));
            // The cell is formatted with N2 in the current culture, giving two decimals with group
            // separators; a context that is not a ProductItem shows an empty cell.
            builder.AddAttribute(99, "Template", (RenderFragment<object>)(context => cell => {
                var product = context as ProductItem;
                cell.OpenElement(0, "span");
                cell.AddAttribute(1, ScopeId);
                cell.AddContent(2, product?.Cena.ToString("N2"));
                cell.CloseElement();
            }));
            builder.CloseComponent();

            builder.OpenComponent<GridColumn>(100);
            builder.AddComponentParameter(101, "Field", nameof(ProductItem.MojeCena));
            builder.AddComponentParameter(102, "MaxWidth", "80px");
            builder.AddComponentParameter(103, "MinWidth", "80px");
            builder.AddComponentParameter(104, "Width", "80px");
            builder.AddComponentParameter(105, "AllowResizing", false);
            builder.AddComponentParameter(106, "Format", "N2");
            builder.AddComponentParameter(107, "TextAlign", Syncfusion.Blazor.Grids.TextAlign.Center);
            builder.AddAttribute(108, "HeaderTemplate", HeaderTemplate("Cena MOJE"));
            // Example: Cena 120.00 with MojeCena 120.00 leaves the cell empty, while MojeCena
            // 99.50 shows 99.50.
            builder.AddAttribute(109, "Template", (RenderFragment<object>)(context => cell => {
                var product = context as ProductItem;
                // Vlastní cena se zobrazí jen tehdy, když se liší od základní
                if (product?.Cena != product?.MojeCena) {
                    cell.OpenElement(0, "span");
                    cell.AddAttribute(1, ScopeId);
                    cell.AddContent(2, product?.MojeCena.ToString("N2"));
                    cell.CloseElement();
                }
            }));
            builder.CloseComponent();

            builder.OpenComponent<GridColumn>(110);
            builder.AddComponentParameter(111, "MaxWidth", "90px");
            builder.AddComponentParameter(112, "MinWidth", "90px");
            builder.AddComponentParameter(113, "Width", "90px");
            builder.AddComponentParameter(114, "AllowResizing", false);
            builder.AddAttribute(115, "HeaderTemplate", HeaderTemplate("Množství"));
            // Quantity is edited in a separate numeric box component per row, built by
            // RenderQuantityCell.
            builder.AddAttribute(116, "Template", (RenderFragment<object>)RenderQuantityCell);
            builder.CloseComponent();

            builder.OpenComponent<GridColumn>(120);
            builder.AddComponentParameter(121, "TextAlign", Syncfusion.Blazor.Grids.TextAlign.Center);
            builder.AddComponentParameter(122, "MaxWidth", "100px");
            builder.AddComponentParameter(123, "MinWidth", "100px");
            builder.AddComponentParameter(124, "Width", "100px");
            builder.AddComponentParameter(125, "AllowResizing", false);
            builder.AddAttribute(126, "HeaderTemplate", HeaderTemplate("Cena MOJE celkem"));
            builder.AddAttribute(127, "Template", (RenderFragment<object>)(context => cell => {
                var product = context as ProductItem;
                // The total is quantity times own price, computed at render time and not stored:
                // OBJEDNAVKAPOPTAVKA_Objednat 3 with MojeCena 12.50 gives 37.50. It uses MojeCena
                // even when that column is blank because it equals Cena. Without a product, both
                // factors fall back to 0 and the cell shows 0.00.
                decimal total = (decimal)(product?.OBJEDNAVKAPOPTAVKA_Objednat ?? 0) * (product?.MojeCena ?? 0m);
                cell.OpenElement(0, "span");
                cell.AddAttribute(1, ScopeId);
                cell.AddContent(2, total.ToString("N2"));
                cell.CloseElement();
            }));
            builder.CloseComponent();

            builder.OpenComponent<GridColumn>(130);
            builder.AddComponentParameter(131, "Field", nameof(ProductItem.Poznamka1));
            builder.AddAttribute(132, "HeaderTemplate", HeaderTemplate("Poznámka"));
            builder.AddAttribute(133, "Template", CellTemplate<ProductItem>(p => p?.Poznamka1, SizeClass12));
            builder.CloseComponent();

            builder.OpenComponent<GridColumn>(140);
            builder.AddComponentParameter(141, "HeaderText", "Soubory");
            builder.AddComponentParameter(142, "Width", "120px");
            // The label and picture buttons come from RenderFileButtons.
            builder.AddAttribute(143, "Template", (RenderFragment<object>)RenderFileButtons);
            builder.CloseComponent();
        }

        /// <summary>
        /// Each row gets its own numeric box whose sId is numericInput_ followed by the Katalog
        /// value. List_OnRowSelected focuses the box by that same id, so the two formats must stay
        /// identical. GetCssClassForRowSelected gives the selected product's box highlighted-style.
        /// </summary>
        private RenderFragment RenderQuantityCell(object context) => builder => {
            var product = context as ProductItem;
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, ScopeId);
            builder.OpenComponent<COMPONENT_SFNUMERICBOX_OBJEDNATv2>(2);
            builder.AddComponentParameter(3, "SelectedItem", product);
            builder.AddComponentParameter(4, "sCssClass", GetCssClassForRowSelected(product, _PageState?.SELECTED_ProductItem));
            builder.AddComponentParameter(5, "sId", "numericInput_" + product?.Katalog);
            builder.CloseComponent();
            builder.CloseElement();
        };

        /// <summary> Tlačítka pro etikety (max. 2) a obrázky (max. 3) s náhledem </summary>
        private RenderFragment RenderFileButtons(object context) => builder => {
            // Each foreach iteration has its own loop variable, so each button's lambdas open or
            // preview their own file. Picture buttons start loading their preview on mouseover:
            // the tooltip shows the loading text until LoadPreviewAsync stores the URL and
            // re-renders, then shows the image. Label buttons have a fixed-text tooltip and no
            // preview.
            var product = context as ProductItem;
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "button-group");
            builder.AddAttribute(2, ScopeId);

            if (product?.pdf != null && product.pdf.Count > 0) {
                foreach (var pdf in product.pdf.Take(2)) {
                    builder.OpenComponent<SfTooltip>(3);
                    builder.AddComponentParameter(4, "Position", Syncfusion.Blazor.Popups.Position.BottomLeft);
                    builder.AddComponentParameter(5, "OpensOn", "Hover");
                    builder.AddComponentParameter(6, "CssClass", "image-tooltip");
                    builder.AddAttribute(7, "ContentTemplate", (RenderFragment)(tooltip => {
                        tooltip.AddMarkupContent(0, $"<div class=\"p-2\" {ScopeId}>Etiketa</div>");
                    }));
                    builder.AddAttribute(8, "ChildContent", (RenderFragment)(tooltip => {
                        tooltip.OpenComponent<SfButton>(0);
                        tooltip.AddComponentParameter(1, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => DownloadAndOpenFileItem(pdf)));
                        tooltip.AddComponentParameter(2, "IconCss", "e-icons e-export-pdf-1");
                        tooltip.AddComponentParameter(3, "CssClass", "e-small ralign fix-icon");
                        tooltip.CloseComponent();
                    }));
                    builder.CloseComponent();
                }
            }

            if (product?.images != null && product.images.Count > 0) {
                foreach (var img in product.images.Take(3)) {
                    builder.OpenComponent<SfTooltip>(9);
                    builder.AddComponentParameter(10, "Position", Syncfusion.Blazor.Popups.Position.BottomLeft);
                    builder.AddComponentParameter(11, "OpensOn", "Hover");
                    builder.AddComponentParameter(12, "CssClass", "image-tooltip");
                    builder.AddAttribute(13, "ContentTemplate", (RenderFragment)(tooltip => {
                        // A missing or empty cached URL falls through to the loading text. That
                        // text also stays after a failed load, until a later hover succeeds.
                        if (PreviewUrls.TryGetValue(img, out var previewUrl) && !string.IsNullOrEmpty(previewUrl)) {
                            tooltip.OpenElement(0, "img");
                            tooltip.AddAttribute(1, "src", previewUrl);
                            tooltip.AddAttribute(2, "style", "max-width:250px; max-height:250px;");
                            tooltip.AddAttribute(3, ScopeId);
                            tooltip.CloseElement();
                            return;
                        }
                        tooltip.AddMarkupContent(4, $"<div class=\"p-2\" {ScopeId}>Načítání...</div>");
                    }));
                    builder.AddAttribute(14, "ChildContent", (RenderFragment)(tooltip => {
                        tooltip.OpenComponent<SfButton>(0);
                        tooltip.AddComponentParameter(1, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => DownloadAndOpenFileItem(img)));
                        tooltip.AddComponentParameter(2, "onmouseover", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => LoadPreviewAsync(img)));
                        tooltip.AddComponentParameter(3, "IconCss", "e-icons e-eye");
                        tooltip.AddComponentParameter(4, "CssClass", "e-small ralign fix-icon");
                        tooltip.CloseComponent();
                    }));
                    builder.CloseComponent();
                }
            }

            builder.CloseElement();
        };

        /// <summary> Seznam plodin a indikací vybraného produktu </summary>
        private void RenderUsageGridCard(RenderTreeBuilder builder) {
            // Static header markup for the usage card, keeping the same grid_header structure as
            // the product card but with an empty center-items block.
            builder.AddMarkupContent(0, $"<div class=\"grid_header\" {ScopeId}><div class=\"left-text\" {ScopeId}><div class=\"info-line\" {ScopeId}>PLODINY A INDIKACE</div></div>\r\n"
                + $"                                            <div class=\"center-items\" {ScopeId}></div></div>");

            builder.OpenComponent<SfGrid<PouzitiItem>>(1);
            // Bound to the selected product's usage rows. BuildRenderTree renders this card only
            // when a product is selected, and each selection change re-renders it with the new
            // list. With paging off, all rows show at once.
            builder.AddComponentParameter(2, "DataSource", _PageState?.SELECTED_ProductItem?.PouzitiItems);
            builder.AddComponentParameter(3, "AllowSorting", true);
            builder.AddComponentParameter(4, "AllowResizing", true);
            builder.AddComponentParameter(5, "AllowTextWrap", true);
            builder.AddComponentParameter(6, "AllowPaging", false);
            builder.AddComponentParameter(7, "Width", "100%");
            builder.AddComponentParameter(8, "AllowSelection", true);
            builder.AddAttribute(9, "ChildContent", (RenderFragment)(grid => {
                grid.OpenComponent<GridTemplates>(0);
                grid.AddAttribute(1, "EmptyRecordTemplate", EmptyGridTemplate);
                grid.CloseComponent();

                grid.OpenComponent<GridTextWrapSettings>(2);
                grid.AddComponentParameter(3, "WrapMode", Syncfusion.Blazor.Grids.WrapMode.Both);
                grid.CloseComponent();

                grid.OpenComponent<GridColumns>(4);
                grid.AddAttribute(5, "ChildContent", (RenderFragment)RenderUsageColumns);
                grid.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void RenderUsageColumns(RenderTreeBuilder builder) {
            builder.OpenComponent<GridColumn>(0);
            builder.AddComponentParameter(1, "Field", nameof(PouzitiItem.MDB_Pouziti_Plodina));
            builder.AddComponentParameter(2, "HeaderText", "Plodina");
            builder.AddComponentParameter(3, "Width", "100px");
            builder.AddComponentParameter(4, "MinWidth", "80px");
            builder.CloseComponent();

            builder.OpenComponent<GridColumn>(10);
            builder.AddComponentParameter(11, "Field", nameof(PouzitiItem.MDB_Pouziti_SkodCin));
            builder.AddComponentParameter(12, "HeaderText", "Indikace");
            builder.AddComponentParameter(13, "Width", "240px");
            builder.AddComponentParameter(14, "MinWidth", "120px");
            builder.AddAttribute(15, "Template", CellTemplate<PouzitiItem>(u => u?.MDB_Pouziti_SkodCin, SizeClass12));
            builder.CloseComponent();

            builder.OpenComponent<GridColumn>(20);
            builder.AddComponentParameter(21, "Field", nameof(PouzitiItem.MDB_Pouziti_Davkovani));
            builder.AddComponentParameter(22, "HeaderText", "Dávkování");
            builder.AddComponentParameter(23, "Width", "160");
            builder.AddComponentParameter(24, "MinWidth", "90px");
            builder.CloseComponent();

            // The columns headed Ochranná lhůta, Letecká aplikace and Moření share
            // VisibleOchrannaLhutaMoreniLeteckaAplikace, so they show or hide together.
            builder.OpenComponent<GridColumn>(30);
            builder.AddComponentParameter(31, "Field", nameof(PouzitiItem.MDB_Pouziti_OchrLh));
            builder.AddComponentParameter(32, "Width", "80px");
            builder.AddComponentParameter(33, "MinWidth", "80px");
            builder.AddComponentParameter(34, "Visible", VisibleOchrannaLhutaMoreniLeteckaAplikace);
            builder.AddAttribute(35, "HeaderTemplate", HeaderTemplate("Ochranná lhůta"));
            builder.CloseComponent();

            builder.OpenComponent<GridColumn>(40);
            builder.AddComponentParameter(41, "Field", nameof(PouzitiItem.MDB_Pouziti_PocetAplikaci));
            builder.AddComponentParameter(42, "HeaderText", "Počet aplikací");
            builder.AddComponentParameter(43, "Width", "80px");
            builder.AddComponentParameter(44, "MinWidth", "60px");
            builder.CloseComponent();

            builder.OpenComponent<GridColumn>(50);
            builder.AddComponentParameter(51, "Field", nameof(PouzitiItem.MDB_Pouziti_Poznamka));
            builder.AddComponentParameter(52, "HeaderText", "Poznámka");
            builder.AddComponentParameter(53, "Width", "250px");
            builder.AddComponentParameter(54, "MinWidth", "120px");
            builder.AddAttribute(55, "Template", CellTemplate<PouzitiItem>(u => u?.MDB_Pouziti_Poznamka, SizeClass12));
            builder.CloseComponent();

            builder.OpenComponent<GridColumn>(60);
            builder.AddComponentParameter(61, "Field", nameof(PouzitiItem.MDB_Pouziti_LetApl));
            builder.AddComponentParameter(62, "Width", "110px");
            builder.AddComponentParameter(63, "MinWidth", "60px");
            builder.AddComponentParameter(64, "MaxWidth", "110px");
            builder.AddComponentParameter(65, "Visible", VisibleOchrannaLhutaMoreniLeteckaAplikace);
            builder.AddAttribute(66, "HeaderTemplate", HeaderTemplate("Letecká aplikace"));
            builder.CloseComponent();

            builder.OpenComponent<GridColumn>(70);
            builder.AddComponentParameter(71, "Field", nameof(PouzitiItem.MDB_Pouziti_Moreni));
            builder.AddComponentParameter(72, "Width", "60px");
            builder.AddComponentParameter(73, "MinWidth", "60px");
            builder.AddComponentParameter(74, "MaxWidth", "60px");
            builder.AddComponentParameter(75, "Visible", VisibleOchrannaLhutaMoreniLeteckaAplikace);
            builder.AddAttribute(76, "HeaderTemplate", HeaderTemplate("Moření"));
            builder.CloseComponent();
        }

        /// <summary>
        /// One stateless empty-record fragment shared by both grids; it can be static because it
        /// captures nothing from the instance.
        /// </summary>
        private static readonly RenderFragment<EmptyRecordTemplateContext> EmptyGridTemplate = _ => builder => {
            builder.OpenComponent<COMPONENT_EmptyGrid>(0);
            builder.CloseComponent();
        };

        /// <summary>
        /// A header fragment with fixed text that ignores the grid's context; the default class
        /// gives 10px headers.
        /// </summary>
        private static RenderFragment<object> HeaderTemplate(string text, string cssClass = SizeClass12) => _ => builder => {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", cssClass);
            builder.AddAttribute(2, ScopeId);
            builder.AddContent(3, text);
            builder.CloseElement();
        };

        /// <summary>
        /// The fixed-class overload wraps the class in a function so both overloads share one body;
        /// a null class gives plain text.
        /// </summary>
        private static RenderFragment<object> CellTemplate<TItem>(Func<TItem?, object?> value, string? cssClass = null) where TItem : class
            => CellTemplate<TItem>(value, _ => cssClass);

        /// <summary> Buňka s hodnotou; bez CSS třídy se vypíše samotný text </summary>
        private static RenderFragment<object> CellTemplate<TItem>(Func<TItem?, object?> value, Func<TItem?, string?> cssClass) where TItem : class => context => builder => {
            // The grid passes the row as object. A row of another type becomes null, and the value
            // and class functions then receive null, which the callers' ?. lambdas turn into empty
            // content.
            var item = context as TItem;
            var css = cssClass(item);
            // Without a class, the value is added directly to the cell with no wrapper; with one,
            // it goes into a div carrying that class and the scope attribute.
            if (css == null) {
                builder.AddContent(0, value(item));
                return;
            }
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", css);
            builder.AddAttribute(3, ScopeId);
            builder.AddContent(4, value(item));
            builder.CloseElement();
        };

        /// <summary>
        /// Three bands by length: over 60 characters gives size11 (9px), 26 to 60 gives size12
        /// (10px), and 25 or fewer gives size14 (12px). For example, 70 characters gives size11 and
        /// 40 gives size12. A null text compares as false both times and falls through to size14.
        /// </summary>
        private static string ActiveSubstanceCssClass(string? text) {
            if (text?.Length > 60) return SizeClass11;
            if (text?.Length > 25) return SizeClass12;
            return SizeClass14;
        }


        /// <summary>
        /// Resets the search text and selection in the shared page state, builds the product list
        /// on a thread-pool thread, filters it, and then switches off the spinner. With null page
        /// state it returns early: loading stays on and the GlobalData handler is never attached,
        /// so the removal in Dispose has nothing to remove.
        /// </summary>
        protected override async Task OnInitializedAsync() {
            if (_PageState == null) return;

            _PageState.SearchText = string.Empty;

            if (_PageState.SELECTED_ProductItem != null) {
                _PageState.SELECTED_ProductItem = null;
            }


            
            IsLoading = true;
            await Task.Run(async () => {
                // Keeps only products whose BitFilterUnlimited entry at _FiltracniBit is true;
                // when Products is null, the list becomes empty.
                _PageState.LIST_ProductItems =
              new ObservableCollection<ProductItem>(
                  _globalData.Products?
                      .Where(product => product.BitFilterUnlimited[_FiltracniBit])
                  ?? Enumerable.Empty<ProductItem>()
              );

                // ApplyFilterAsync also requests a render through InvokeAsync, but IsLoading is
                // still true at that point, so the grid first appears in the render requested
                // below.
                await ApplyFilterAsync();                
            });
            IsLoading = false;
            // Vyžádat překreslení UI až po dokončení všech změn
            await InvokeAsync(StateHasChanged);


            // Subscribed only after loading finishes, so hub connection changes before then cause
            // no extra render; Dispose detaches the handler.
            _globalData.PropertyChanged += OnGlobalDataChanged;
        }
        /// <summary>
        /// Class for a row's quantity box: the selected product's box gets highlighted-style, any
        /// other gets the Poradi-based class. Matching is by Katalog, not by reference, so every
        /// row sharing the selected Katalog value is highlighted. A null item gives an empty class.
        /// </summary>
        private string GetCssClassForRowSelected(ProductItem? item , ProductItem? SelectedItem) {
            if (SelectedItem == null) return GetCssClassForRow(item);

            if (item == null) return "";
          
                                
                if (SelectedItem.Katalog == item!.Katalog) return "highlighted-style";
                return GetCssClassForRow(item);
           }

        /// <summary>
        /// Empty class for a null item; otherwise the class comes from the inherited
        /// PoradiToCssClass.
        /// </summary>
        private string GetCssClassForRow(ProductItem? item)
        {
            if (item == null) return "";
            return PoradiToCssClass(item.Poradi);
        }
        public void RowDataBound(RowDataBoundEventArgs<ProductItem> args)
        {
            
            // Runs as each row is bound and adds only the Poradi class; the selection highlight
            // goes on the quantity box instead, through GetCssClassForRowSelected.
            args.Row.AddClass(new string[] { GetCssClassForRow(args.Data) });
        }
       
        /// <summary>
        /// Only IsConnectedToHub changes trigger a re-render. InvokeAsync moves the render onto the
        /// component's dispatcher, because the event may be raised from another thread. The
        /// returned task is not awaited.
        /// </summary>
        private void OnGlobalDataChanged(object? sender, PropertyChangedEventArgs e) {
            if (e.PropertyName == nameof(GlobalData.IsConnectedToHub)) {
                InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// Only sets the flag on the product; it neither re-renders nor refilters, so the caller
        /// decides when the change becomes visible.
        /// </summary>
        public Task OpenNabidka(ProductItem product) {
            product.OBJEDNAVKAPOPTAVKA_povolit_nabidku = true;

            return Task.CompletedTask;
        }

        /// <summary>
        /// Clearing first removes any sort the user added by clicking headers; then the default
        /// two-column order is applied, the same as in RenderProductGridContent.
        /// </summary>
        public async Task ResetGridOrder() {

            // 1) Vymazat stávající sortování
            await GRID_List.ClearSortingAsync();

            // 2) Definovat nové sortování (multi-sloupec)
            var newSort = new List<SortColumn>
            {
                new SortColumn { Field = nameof(ProductItem.Poradi), Direction = Syncfusion.Blazor.Grids.SortDirection.Ascending },
                new SortColumn { Field = nameof(ProductItem.Pripravek), Direction = Syncfusion.Blazor.Grids.SortDirection.Ascending }
            };

            // 3) Aplikovat nové sortování na gridu
            await GRID_List.SortColumnsAsync(newSort);

        }

        /// <summary>
        /// Flips the top info panel; the re-render comes from the EventCallback wrapper in
        /// RenderToolbarButton.
        /// </summary>
        public Task ToggleTopTanel() {
            if (_PageState != null) {
                _PageState.IsTopPanelVisible = ! _PageState.IsTopPanelVisible;
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Hiding the footer keeps the selection, so showing it again restores the same product's
        /// usage rows.
        /// </summary>
        public Task ToggleFooterPanel() {
            if (_PageState != null) {
                _PageState.IsFooterPanelVisible = !_PageState.IsFooterPanelVisible;
            }
            return Task.CompletedTask;
        }

        /// <summary> Přidání či odebrání z nabídky </summary>
        public async Task POPTAVKA_Add_Nabidka_Async(ProductItem product, int amount) {
            // After the inherited order-line change, the list is refiltered, which also clears the
            // current selection and hides the usage card.
            await POPTAVKA_ChangeLine_Nabidnout(product, amount);
            await ApplyFilterAsync();
        }

        /// <summary> Přidání či odebrání z nabídky </summary>
        public async Task POPTAVKA_Set_Nabidka_Async(ProductItem product, int amount) {
            // Same sequence as POPTAVKA_Add_Nabidka_Async, but through the inherited set method.
            await POPTAVKA_SetLine_Nabidnout(product, amount);
            await ApplyFilterAsync();
        }

        public async Task List_OnRowDeselected(RowDeselectEventArgs<ProductItem> args) {

            // Asks the grid what is still selected after the deselect. If a record remains and it
            // is the one held in page state, page state is cleared; if nothing remains, it is
            // cleared as well. Page state is kept only when the remaining selection is a different
            // record.
            var selected = await GRID_List.GetSelectedRecordsAsync();
            if (selected.Count > 0) {// if active selected
                if (_PageState.SELECTED_ProductItem == selected[0]) {
                    _PageState.SELECTED_ProductItem = null;
                }
                await InvokeAsync(StateHasChanged);
            } else {
                _PageState.SELECTED_ProductItem = null;
            }
        }

        public async Task List_OnRowSelected(RowSelectEventArgs<ProductItem> args) {
            // Takes the first selected record; with single selection there is at most one.
            var selected = await GRID_List.GetSelectedRecordsAsync();
            if (selected.Count > 0) {
                _PageState.SELECTED_ProductItem = selected[0];
                // Vyžádáme překreslení, aby se doplnil SELECTED_ProductItem do všech komponent
     
                await InvokeAsync(StateHasChanged);

                // Po renderu zavoláme JS pro focus
                //    a pohlídáme, aby se volání stalo poté, co DOM bude skutečně aktualizován.
                await Task.Delay(50);  // krátké čekání, pokud je render delší
           
                // The id matches the sId given to the numeric box in RenderQuantityCell. The 50 ms
                // wait above gives the re-render time to put that box into the DOM before
                // focusElementById looks for it.
                await JSRuntime.InvokeVoidAsync("focusElementById", $"numericInput_{_PageState.SELECTED_ProductItem.Katalog}");


            } else {
                // With no selected record in the grid, page state is cleared, which hides the
                // usage card and footer toggle on the next render.
                _PageState.SELECTED_ProductItem = null;
            }
        }

        public void Dispose() {
            // Removes the handler added at the end of OnInitializedAsync, so the shared GlobalData
            // no longer references this component.
            _globalData.PropertyChanged -= OnGlobalDataChanged;
        }

        /// <summary> Vytvoření seznamu filtrovaných produktů </summary>
        private async Task ApplyFilterAsync() {
            // Every call clears the selection first, so typing in the search box or changing an
            // order line drops the selected product and hides the usage card.
            if (_PageState == null) return;

            if (_PageState.SELECTED_ProductItem != null) {
                _PageState.SELECTED_ProductItem = null;
            }

            if (_PageState == null || _PageState.LIST_ProductItems == null) return;

            // Task.Run returns the query without evaluating it; the matching itself runs when the
            // ObservableCollection below enumerates it.
            var filtered = await Task.Run(() => {
                IEnumerable<ProductItem> query = _PageState.LIST_ProductItems.AsEnumerable();

                // The search text is passed through RemoveDiacritics, lowercased and split on
                // spaces. Empty entries are dropped, so several spaces in a row count as one
                // separator.
                var searchText = (_PageState?.SearchText).RemoveDiacritics()?.ToLowerInvariant() ?? "";
                var searchWords = searchText.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(word => word.ToLowerInvariant());


                // A product passes when every word occurs in at least one of the ten fields, each
                // normalized the same way. For example, 'abc 5' keeps a product whose Pripravek
                // contains abc and whose Baleni contains 5. With no words, All is true and every
                // product passes, so clearing the box restores the full list.
                query = query.Where(p => searchWords.All(word =>
                      p.Pripravek.RemoveDiacritics().ToLowerInvariant().Contains(word) ||
                      p.VyrobceItem.Name.RemoveDiacritics().ToLowerInvariant().Contains(word) ||
                      p.Katalog.RemoveDiacritics().ToLowerInvariant().Contains(word) ||
                      p.FormaItem.Name.RemoveDiacritics().ToLowerInvariant().Contains(word) ||
                      p.Baleni.RemoveDiacritics().ToLowerInvariant().Contains(word) ||
                      p.Dostupnost.RemoveDiacritics().ToLowerInvariant().Contains(word) ||
                      p.BiologickaFunkcePlnyText.RemoveDiacritics().ToLowerInvariant().Contains(word) ||
                      p.UcinnaLatkaPlnyText.RemoveDiacritics().ToLowerInvariant().Contains(word) ||
                      p.DrzitelPovoleniItem.Name.RemoveDiacritics().ToLowerInvariant().Contains(word)
                ));


                return query;
            });

            // A new collection replaces the old one, so the grid receives a new DataSource
            // reference on the next render.
            _PageState.LIST_FilteredProductItems = new ObservableCollection<ProductItem>(filtered);

            // počkáme až se změní UI
            await InvokeAsync(StateHasChanged);



        }

        private async Task FilterGridSyncFusionAsync(InputEventArgs args) {
            // Null input becomes an empty search, which lists every product.
            _PageState.SearchText = args.Value?.ToString() ?? string.Empty;

            await ApplyFilterAsync();

        }

        /// <summary>
        /// Opens a label or picture. The cached file is looked up in the FILES directory and
        /// downloaded with its MD5 if absent, then decrypted with a key from the item's SHA256 hex
        /// string, unzipped, written to a temp file and handed to the default application.
        /// </summary>
        public async Task DownloadAndOpenFileItem(FileItem item) {
            if (item == null) return;
            var fileItem = item;

            // 1) Soubor se stahuje do cesty: FILES + "/" + FileType + "_" + OriginalName + "_" + Sequence + "_" + MD5

            string filesDir = _pathService.getFILESDirectory();
            // The cache name joins FileType, OriginalName, Sequence and MD5Content with
            // underscores and also serves as the download name. DownloadPdf and GetPreviewDataUrl
            // build it the same way, so all three find the same cached copy.
            string fileName = $"{fileItem.FileType}_{fileItem.OriginalName}_{fileItem.Sequence}_{fileItem.MD5Content}";
            string sFilePAthAndNAme = Path.Combine(filesDir, fileName);

            // 2) Pokud by neexistoval, stáhneme soubor
            if (!File.Exists(sFilePAthAndNAme)) {
                var downloadResult = await _globalData.DownloadFileFromWeb_WITHMD5_2_Async(fileName, sFilePAthAndNAme, fileItem.MD5Content);
                // A failed download only shows a toast; the existence check below then finds no
                // file and shows the second message.
                if (downloadResult.Result == ResultEnum__OK_Error.ERROR) {
                    _toastService.ShowToast("Chyba", "Nepovedlo se získat soubor, zkuste to později!");

                }
            }

            // 3) Otevřít soubor v Temp/dokument.pdf (etiketa) nebo Temp/dokument.jpg

            string tempDir = _pathService.getTempDirectory();
            string tempPath;
            // Only the exact FileType ETIKE is treated as a PDF; every other type is written under
            // a .jpg name.
            if (item.FileType == "ETIKE") {
                // A fixed temp name means each opened label replaces the last one, unless that one
                // is still in use. Pictures share dokument.jpg in the same way.
                tempPath = Path.Combine(tempDir, "dokument.pdf");
            } else {
                tempPath = Path.Combine(tempDir, "dokument.jpg");
            }

            // The bytes are decrypted with this key and the result is unzipped, the same pipeline
            // GetPreviewDataUrl uses.
            byte[] key = fileItem.SHA256.HexStringToBytes();
            if (File.Exists(sFilePAthAndNAme)) {
                var bytes = File.ReadAllBytesAsync(sFilePAthAndNAme);
                var decryptedData = PRITENIX.Utils.U.DecryptBytes_AES256(await bytes, key);
                var unzippedData = PRITENIX.Utils.U.UnzipArchive(decryptedData);
                // The path returned by WriteTempFileAsync is the one opened. With UseShellExecute
                // set, the operating system picks the application by the file's extension.
                tempPath = await PRITENIX.Utils.U.WriteTempFileAsync(tempPath, unzippedData);

                // Spustíme proces a otevřeme soubor v defaultní aplikaci
                Process.Start(new ProcessStartInfo {
                    FileName = tempPath,
                    UseShellExecute = true
                });
            } else {
                _toastService.ShowToast("INFO", "Sopubor zatím není k dispozici, zkuste to později");
            }

            await Task.CompletedTask;
        }

        /// <summary>
        /// Opens the first label of a product through the same cache, decrypt and unzip steps as
        /// DownloadAndOpenFileItem, always as dokument.pdf; a product without labels does nothing.
        /// </summary>
        public async Task DownloadPdf(ProductItem item) {
            if (item == null || item.pdf == null || item.pdf.Count == 0) return;
            var fileItem = item.pdf[0];

            // 1) Soubor se stahuje do cesty: FILES + "/" + FileType + "_" + OriginalName + "_" + Sequence + "_" + MD5

            string filesDir = _pathService.getFILESDirectory();
            string fileName = $"{fileItem.FileType}_{fileItem.OriginalName}_{fileItem.Sequence}_{fileItem.MD5Content}";
            string sFilePAthAndNAme = Path.Combine(filesDir, fileName);

            // 2) Pokud by neexistoval, stáhneme soubor
            if (!File.Exists(sFilePAthAndNAme)) {
                var downloadResult = await _globalData.DownloadFileFromWeb_WITHMD5_2_Async(fileName, sFilePAthAndNAme, fileItem.MD5Content);
                // As above, the toast does not stop the method; the existence check below decides
                // what follows.
                if (downloadResult.Result == ResultEnum__OK_Error.ERROR) {
                    _toastService.ShowToast("Chyba", "Nepovedlo se získat soubor, zkuste to později!");

                }
            }

            // 3) Otevřít soubor v Temp/dokument.pdf

            string tempDir = _pathService.getTempDirectory();
            string tempPath = Path.Combine(tempDir, "dokument.pdf");
            byte[] key = fileItem.SHA256.HexStringToBytes();
            if (File.Exists(sFilePAthAndNAme)) {
                var bytes = File.ReadAllBytesAsync(sFilePAthAndNAme);
                var decryptedData = PRITENIX.Utils.U.DecryptBytes_AES256(await bytes, key);
                var unzippedData = PRITENIX.Utils.U.UnzipArchive(decryptedData);
                tempPath = await PRITENIX.Utils.U.WriteTempFileAsync(tempPath, unzippedData);

                // Spustíme proces a otevřeme soubor v defaultní aplikaci
                Process.Start(new ProcessStartInfo {
                    FileName = tempPath,
                    UseShellExecute = true
                });
            } else {
                _toastService.ShowToast("INFO", "Sopubor zatím není k dispozici, zkuste to později");
            }

            await Task.CompletedTask;
        }

        /// <summary>
        /// Builds a data URL for a tooltip preview from the same cached file. It returns an empty
        /// string when there is no item or the download reports an error, and LoadPreviewAsync
        /// treats that empty string as failure.
        /// </summary>
        private async Task<string> GetPreviewDataUrl(FileItem fileItem) {
            if (fileItem == null)
                return string.Empty;

            // 1) Soubor se stahuje do cesty: FILES + "/" + FileType + "_" + OriginalName + "_" + Sequence + "_" + MD5
            string filesDir = _pathService.getFILESDirectory();
            string fileName = $"{fileItem.FileType}_{fileItem.OriginalName}_{fileItem.Sequence}_{fileItem.MD5Content}";
            string sFilePAthAndName = Path.Combine(filesDir, fileName);

            // 2) Pokud by neexistoval, stáhneme soubor
            if (!File.Exists(sFilePAthAndName)) {
                var downloadResult = await _globalData.DownloadFileFromWeb_WITHMD5_2_Async(fileName, sFilePAthAndName, fileItem.MD5Content);
                if (downloadResult.Result == ResultEnum__OK_Error.ERROR) {
                    _toastService.ShowToast("Chyba", "Nepovedlo se získat soubor, zkuste to později!");
                    return string.Empty;
                }
            }

            // The whole file is read and decoded, so the preview holds the full picture, not a
            // reduced copy.
            var byteData = await File.ReadAllBytesAsync(sFilePAthAndName);

            byte[] key = fileItem.SHA256.HexStringToBytes();
            // 3) MIME typ podle typu souboru: jpeg či PDF
            var base64String = Convert.ToBase64String(PRITENIX.Utils.U.UnzipArchive(PRITENIX.Utils.U.DecryptBytes_AES256(byteData, key)));
            // ETIKE maps to application/pdf and everything else to image/jpeg, so a picture yields
            // a URL like data:image/jpeg;base64,… that the img element can show directly.
            string fileType = fileItem.FileType == "ETIKE" ? "application/pdf" : "image/jpeg";

            return $"data:{fileType};base64,{base64String}";
        }

        /// <summary>
        /// Loads a preview once per FileItem key and re-renders, so an open tooltip switches from
        /// the loading text to the image. The key is stored only after loading, so a second hover
        /// during a slow load starts another load.
        /// </summary>
        private async Task LoadPreviewAsync(FileItem fileItem) {
            if (fileItem == null) return;
            if (PreviewUrls.ContainsKey(fileItem)) return;

            var previewUrl = await GetPreviewDataUrl(fileItem);
            if (!string.IsNullOrEmpty(previewUrl)) {
                PreviewUrls[fileItem] = previewUrl;
                await InvokeAsync(StateHasChanged);
            }
        }

    }


}
