/*
 * Renders a product page from hand-written render-tree code: an info panel, a searchable, sortable
 * and paged Syncfusion grid of products, and, once a product is selected, a second grid of its
 * usage rows. All page data lives in the _PageState parameter, which holds the full list, the
 * filtered list, the search text, the selection and the panel flags. OnInitializedAsync fills
 * LIST_ProductItems from GlobalData and then calls ApplyFilterAsync, which rebuilds
 * LIST_FilteredProductItems and clears the selection; each search-box input runs the same path.
 * Attached files are fetched into a local cache named after their metadata, passed through
 * U.DecryptBytes_AES256 and U.UnzipArchive, and then either opened with the shell or turned into
 * data URLs for hover previews. The component subscribes to GlobalData.PropertyChanged at the end
 * of initialization and unsubscribes in Dispose.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Grids;
using Syncfusion.Blazor.Inputs;
using Syncfusion.Blazor.Popups;
using Microsoft.AspNetCore.Components.Web;
using PRITENIX.DATA;
using PRITENIX;
using PRITENIX.Service;
using PRITENIX.Paths;
using System.Collections.ObjectModel;
using System.Diagnostics;
using Syncfusion.Blazor.Cards;
using Syncfusion.Blazor.Spinner;

using System.Collections.Generic;

namespace tech.pritenix.portal.Components.Pages;

/// <summary>
/// Generic page component. TPageState is any page-state type implementing
/// IPage_default_product_base, so several pages can share this layout while each keeps its own
/// state object. It implements IDisposable only to detach its GlobalData event handler.
/// </summary>
public class COMPONENT_ProductPage<TPageState> : ProductFunctionsComponent, IDisposable where TPageState : IPage_default_product_base
{
    /// <summary>
    /// Shared page state supplied by the parent. Nearly every member reads or writes through it,
    /// and most paths check it for null first because it is optional at the type level.
    /// </summary>
    [Parameter] public TPageState _PageState { get; set; }

    /// <summary>
    /// Gives the cache directory (getFILESDirectory) and the temp directory (getTempDirectory) used
    /// by the file-opening and preview methods.
    /// </summary>
    [Inject] private IPathsService _pathService { get; set; }
    [Inject] private ToastService _toastService { get; set; }
    [Inject] private IJSRuntime _JSRuntime { get; set; }
    /// <summary>
    /// Source of the product list and of the file download call, and raiser of the PropertyChanged
    /// event handled in OnGlobalDataChanged.
    /// </summary>
    [Inject] private GlobalData _globalData { get; set; }
    [Inject] private NavigationManager Navigation { get; set; }

    /// <summary>
    /// Index into each product's BitFilterUnlimited, read once in OnInitializedAsync to choose
    /// which products the page lists. The default is 1.
    /// </summary>
    [Parameter]
    public short _FiltracniBit { get; set; } = 1;


    /// <summary>
    /// Drives the Visible parameter of three usage-grid columns: MDB_Pouziti_OchrLh,
    /// MDB_Pouziti_LetApl and MDB_Pouziti_Moreni.
    /// </summary>
    [Parameter]
    public bool VisibleOchrannaLhutaMoreniLeteckaAplikace { get; set; } = true;

    /// <summary>
    /// Smallest-but-one no-break text class. It is shared by header cells (as the HeaderCell
    /// default) and by several DivCell columns.
    /// </summary>
    private const string Size12Class = "sfgrid-header-no-break_space_size12";

    /// <summary>
    /// Builds the layout page-container &gt; info panel + content. Content shows the spinner while
    /// IsLoading is true; otherwise it shows a grid-container holding the product card and,
    /// conditionally, the usage card. Sequence numbers are fixed per call site, not per run, so the
    /// two branches use disjoint ranges (8–9 versus 10–21). This lets the Blazor diff tell the
    /// spinner and the grid apart.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "page-container");
        builder.OpenComponent<COMPONENT_InfoPanel>(2);
        // The null-conditionals let the panel render with empty rows and a hidden state when no
        // page state was passed.
        builder.AddComponentParameter(3, "InfoRow1", _PageState?.InfoRow1);
        builder.AddComponentParameter(4, "InfoRow2", _PageState?.InfoRow2);
        builder.AddComponentParameter(5, "IsVisible", _PageState?.IsTopPanelVisible ?? false);
        builder.CloseComponent();

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "content");
        // IsLoading starts true, so the first render, which happens before OnInitializedAsync
        // finishes, shows only the spinner. GRID_List therefore stays unassigned until loading
        // ends.
        if (IsLoading)
        {
            builder.OpenComponent<SfSpinner>(8);
            builder.AddComponentParameter(9, "CssClass", "e-spin-center-2");
            builder.CloseComponent();
        }
        else
        {
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "grid-container");
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "grid-card");
            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "sfcard_list_top");
            builder.AddContent(16, CardWithContent(BuildProductCard));
            builder.CloseElement();
            builder.CloseElement();

            // The usage card needs all three conditions: a state object, the footer flag switched
            // on, and a selected product. Clearing the selection (for example in ApplyFilterAsync)
            // therefore hides the card even while the flag stays on.
            if (_PageState != null && _PageState.IsFooterPanelVisible && _PageState.SELECTED_ProductItem != null)
            {
                builder.OpenElement(17, "div");
                builder.AddAttribute(18, "class", "footer-card");
                builder.OpenElement(19, "div");
                builder.AddAttribute(20, "class", "sfcard_list_bottom");
                builder.AddContent(21, CardWithContent(BuildUsageCard));
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Wraps any fragment in SfCard &gt; CardContent. It is static because it only captures the
    /// given fragment, and both cards in BuildRenderTree share this wrapper.
    /// </summary>
    private static RenderFragment CardWithContent(RenderFragment content) => builder =>
    {
        builder.OpenComponent<SfCard>(0);
        builder.AddComponentParameter(1, "ChildContent", (RenderFragment)(card =>
        {
            card.OpenComponent<CardContent>(0);
            card.AddComponentParameter(1, "ChildContent", content);
            card.CloseComponent();
        }));
        builder.CloseComponent();
    };

    /// <summary>
    /// Returns a fragment with an SfTooltip that targets the CSS selector "#"+buttonId and wraps an
    /// SfButton given that same ID, which is how the tooltip finds its button. Open and close
    /// delays are 750 ms. The click callback is created with this component as receiver, so the
    /// page re-renders after onClick completes.
    /// </summary>
    private RenderFragment TooltipButton(string tooltipId, string buttonId, string content, string iconCss, Func<Task> onClick) => builder =>
    {
        builder.OpenComponent<SfTooltip>(0);
        builder.AddComponentParameter(1, "ID", tooltipId);
        builder.AddComponentParameter(2, "Target", "#" + buttonId);
        builder.AddComponentParameter(3, "Content", content);
        builder.AddComponentParameter(4, "Position", Syncfusion.Blazor.Popups.Position.TopLeft);
        builder.AddComponentParameter(5, "OpenDelay", 750d);
        builder.AddComponentParameter(6, "CloseDelay", 750d);
        builder.AddComponentParameter(7, "ChildContent", (RenderFragment)(tooltip =>
        {
            tooltip.OpenComponent<SfButton>(0);
            tooltip.AddComponentParameter(1, "ID", buttonId);
            tooltip.AddComponentParameter(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
            tooltip.AddComponentParameter(3, "IconCss", iconCss);
            tooltip.AddComponentParameter(4, "CssClass", "e-small ralign");
            tooltip.CloseComponent();
        }));
        builder.CloseComponent();
    };

    /// <summary>
    /// Renders the product card: a header row with the caption, the search box and the tooltip
    /// buttons, followed by the product grid itself.
    /// </summary>
    private void BuildProductCard(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "grid_header");
        builder.AddMarkupContent(2, "<div class=\"left-text\"><div class=\"info-line\">PRODUKT</div></div>");
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "center-items");
        builder.OpenComponent<SfTextBox>(5);
        builder.AddComponentParameter(6, "ShowClearButton", true);
        builder.AddComponentParameter(7, "Width", "300px");
        builder.AddComponentParameter(8, "Placeholder", "Hledat...");
        builder.AddComponentParameter(9, "CssClass", "mb-0");
        // Every Input event of the box re-runs the whole filter through FilterGridSyncFusionAsync.
        // There is no separate search button.
        builder.AddComponentParameter(10, "Input", EventCallback.Factory.Create<InputEventArgs>(this, FilterGridSyncFusionAsync));
        // Keeps a reference to the search box in searchBoxRef.
        builder.AddComponentReferenceCapture(11, value => searchBoxRef = (SfTextBox)value);
        builder.CloseComponent();
        // Restores the default sort order through ResetGridOrder.
        builder.AddContent(12, TooltipButton("Tooltip1", "Button_ResetGridOrder", "Výchozí řazení", "e-icons e-sorting-1", ResetGridOrder));
        builder.AddContent(13, TooltipButton("Tooltip2", "Button_ToggleInfoPanel", "Zobrazit/zavřít infopanel", "e-icons e-header", ToggleTopTanel));
        // The footer-panel toggle appears only while a product is selected, matching the condition
        // under which BuildRenderTree can show the footer card at all.
        if (_PageState?.SELECTED_ProductItem != null)
            builder.AddContent(14, TooltipButton("Tooltip3", "Button_ToggleInfoPanel", "Zobrazit/zavřít panel plodin a indikací", "e-icons e-footer", ToggleFooterPanel));
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenComponent<SfGrid<ProductItem>>(15);
        // Binds to the filtered list, not the full list. If the state is null, a fresh empty
        // collection is bound so the grid still renders, showing its empty-record template.
        builder.AddComponentParameter(16, "DataSource", _PageState?.LIST_FilteredProductItems ?? new ObservableCollection<ProductItem>());
        builder.AddComponentParameter(17, "AllowPaging", true);
        builder.AddComponentParameter(18, "AllowSorting", true);
        builder.AddComponentParameter(19, "AllowResizing", true);
        builder.AddComponentParameter(20, "AllowTextWrap", true);
        builder.AddComponentParameter(21, "AllowSelection", true);
        builder.AddComponentParameter(22, "Width", "100%");
        builder.AddComponentParameter(23, "Height", "100%");
        builder.AddComponentParameter(24, "ChildContent", (RenderFragment)BuildProductGridContent);
        // The captured grid reference is what ResetGridOrder, List_OnRowSelected and
        // List_OnRowDeselected call into. It exists only after the non-loading branch has rendered
        // once.
        builder.AddComponentReferenceCapture(25, value => GRID_List = (SfGrid<ProductItem>)value);
        builder.CloseComponent();
    }

    /// <summary>
    /// Configures the product grid's child settings in order: text wrap, events, default sort,
    /// single selection, empty template, paging of 50 rows, and then the columns. Helper calls
    /// consume a block of sequence numbers; AddTextWrapSettings uses 0–1 and AddEmptyGridTemplates
    /// uses 11–12, so the next literals start at 2 and 13.
    /// </summary>
    private void BuildProductGridContent(RenderTreeBuilder builder)
    {
        AddTextWrapSettings(builder, 0);

        // Row selection and deselection keep _PageState.SELECTED_ProductItem in step with the
        // grid. RowDataBound adds the Poradi-based class to each row.
        builder.OpenComponent<GridEvents<ProductItem>>(2);
        builder.AddComponentParameter(3, "RowSelected", EventCallback.Factory.Create<RowSelectEventArgs<ProductItem>>(this, List_OnRowSelected));
        builder.AddComponentParameter(4, "RowDeselected", EventCallback.Factory.Create<RowDeselectEventArgs<ProductItem>>(this, List_OnRowDeselected));
        builder.AddComponentParameter(5, "RowDataBound", EventCallback.Factory.Create<RowDataBoundEventArgs<ProductItem>>(this, RowDataBound));
        builder.CloseComponent();

        // Initial sort is Poradi ascending, then Pripravek ascending. ResetGridOrder reapplies
        // exactly these two keys.
        builder.OpenComponent<GridSortSettings>(6);
        builder.AddComponentParameter(7, "ChildContent", (RenderFragment)(settings =>
        {
            settings.OpenComponent<GridSortColumns>(0);
            settings.AddComponentParameter(1, "ChildContent", (RenderFragment)(columns =>
            {
                columns.OpenComponent<GridSortColumn>(0);
                columns.AddComponentParameter(1, "Field", "Poradi");
                columns.AddComponentParameter(2, "Direction", SortDirection.Ascending);
                columns.CloseComponent();
                columns.OpenComponent<GridSortColumn>(3);
                columns.AddComponentParameter(4, "Field", "Pripravek");
                columns.AddComponentParameter(5, "Direction", SortDirection.Ascending);
                columns.CloseComponent();
            }));
            settings.CloseComponent();
        }));
        builder.CloseComponent();

        // Single selection with EnableToggle off, so clicking the selected row again does not
        // deselect it, and at most one record reaches List_OnRowSelected.
        builder.OpenComponent<GridSelectionSettings>(8);
        builder.AddComponentParameter(9, "EnableToggle", false);
        builder.AddComponentParameter(10, "Type", SelectionType.Single);
        builder.CloseComponent();

        AddEmptyGridTemplates(builder, 11);

        builder.OpenComponent<GridPageSettings>(13);
        builder.AddComponentParameter(14, "PageSize", 50);
        builder.CloseComponent();

        builder.OpenComponent<GridColumns>(15);
        builder.AddComponentParameter(16, "ChildContent", (RenderFragment)BuildProductColumns);
        builder.CloseComponent();
    }

    /// <summary>
    /// Declares the product columns. Each column block starts at a multiple of 10 and AddFixedWidth
    /// uses four slots, which is why a block like 20 jumps from 23 to 27.
    /// </summary>
    private void BuildProductColumns(RenderTreeBuilder builder)
    {
        // Hidden column for Poradi, the field used as the first sort key.
        builder.OpenComponent<GridColumn>(0);
        builder.AddComponentParameter(1, "Field", "Poradi");
        builder.AddComponentParameter(2, "HeaderText", "Pořadí");
        builder.AddComponentParameter(3, "Visible", false);
        builder.CloseComponent();

        builder.OpenComponent<GridColumn>(10);
        builder.AddComponentParameter(11, "Field", "Pripravek");
        builder.AddComponentParameter(12, "HeaderTemplate", HeaderCell("Přípravek"));
        // Reads product.Pripravek directly, with no null-conditional, unlike the helper-based
        // columns.
        builder.AddComponentParameter(13, "Template", (RenderFragment<object>)(context => cell =>
        {
            var product = context as ProductItem;
            cell.OpenElement(0, "span");
            cell.AddAttribute(1, "class", "sfgrid-text");
            cell.AddContent(2, product.Pripravek);
            cell.CloseElement();
        }));
        builder.CloseComponent();

        builder.OpenComponent<GridColumn>(20);
        builder.AddComponentParameter(21, "Field", "Baleni");
        builder.AddComponentParameter(22, "HeaderText", "Balení");
        AddFixedWidth(builder, 23, "70px");
        // TextCell adds the value as plain content with no wrapping element.
        builder.AddComponentParameter(27, "Template", TextCell<ProductItem>(product => product?.Baleni));
        builder.CloseComponent();

        builder.OpenComponent<GridColumn>(30);
        builder.AddComponentParameter(31, "Field", "BiologickaFunkcePlnyText");
        builder.AddComponentParameter(32, "HeaderTemplate", HeaderCell("Biologická funkce"));
        builder.AddComponentParameter(33, "Template", TextCell<ProductItem>(product => product?.BiologickaFunkcePlnyText));
        builder.CloseComponent();

        builder.OpenComponent<GridColumn>(40);
        builder.AddComponentParameter(41, "Field", "FormaName");
        builder.AddComponentParameter(42, "HeaderTemplate", HeaderCell("Formulační úprava"));
        // Chooses the font class by text length: more than 25 characters gives Size12Class,
        // otherwise the size14 class. For example, a 30-character name gets Size12Class.
        builder.AddComponentParameter(43, "Template", DivCell<ProductItem>(
            product => product?.FormaName.Length > 25 ? Size12Class : "sfgrid-header-no-break_space_size14",
            product => product?.FormaName));
        builder.CloseComponent();

        builder.OpenComponent<GridColumn>(50);
        builder.AddComponentParameter(51, "Field", "DrzitelPovoleniItem.Name");
        builder.AddComponentParameter(52, "HeaderTemplate", HeaderCell("Držitel povolení"));
        builder.AddComponentParameter(53, "Template", DivCell<ProductItem>(_ => Size12Class, product => product?.DrzitelPovoleniItem.Name));
        builder.CloseComponent();

        builder.OpenComponent<GridColumn>(60);
        builder.AddComponentParameter(61, "HeaderTemplate", HeaderCell("Název účinné látky"));
        // Three size steps: more than 60 characters gives size11, more than 25 gives Size12Class,
        // otherwise size14. A 40-character text gets Size12Class. A null item or text makes both
        // comparisons false, so it gets size14.
        builder.AddComponentParameter(62, "Template", DivCell<ProductItem>(
            product => product?.UcinnaLatkaPlnyText?.Length > 60
                ? "sfgrid-header-no-break_space_size11"
                : product?.UcinnaLatkaPlnyText?.Length > 25 ? Size12Class : "sfgrid-header-no-break_space_size14",
            product => product?.UcinnaLatkaPlnyText));
        builder.CloseComponent();

        builder.OpenComponent<GridColumn>(70);
        builder.AddComponentParameter(71, "Field", "Katalog");
        AddFixedWidth(builder, 72, "70px");
        // Fixed 70px width, with a header class that differs from the Size12Class default.
        builder.AddComponentParameter(76, "HeaderTemplate", HeaderCell("Katalog", "sfgrid-header-no-break-sizedown"));
        builder.AddComponentParameter(77, "Template", TextCell<ProductItem>(product => product?.Katalog));
        builder.CloseComponent();

        builder.OpenComponent<GridColumn>(80);
        builder.AddComponentParameter(81, "Field", "Dostupnost");
        AddFixedWidth(builder, 82, "72px");
        builder.AddComponentParameter(86, "HeaderTemplate", HeaderCell("Dostupnost", "sfgrid-header-no-break_size12"));
        builder.AddComponentParameter(87, "Template", TextCell<ProductItem>(product => product?.Dostupnost));
        builder.CloseComponent();

        builder.OpenComponent<GridColumn>(90);
        builder.AddComponentParameter(91, "Field", "Cena");
        AddFixedWidth(builder, 92, "80px");
        // Format N2 is set on the column, and the template formats the value again with
        // ToString("N2") for display.
        builder.AddComponentParameter(96, "Format", "N2");
        builder.AddComponentParameter(97, "TextAlign", Syncfusion.Blazor.Grids.TextAlign.Center);
        builder.AddComponentParameter(98, "HeaderTemplate", HeaderCell("Cena základní"));
        builder.AddComponentParameter(99, "Template", SpanCell<ProductItem>(product => product?.Cena.ToString("N2")));
        builder.CloseComponent();

        builder.OpenComponent<GridColumn>(100);
        builder.AddComponentParameter(101, "Field", "MojeCena");
        AddFixedWidth(builder, 102, "80px");
        builder.AddComponentParameter(106, "Format", "N2");
        builder.AddComponentParameter(107, "TextAlign", Syncfusion.Blazor.Grids.TextAlign.Center);
        builder.AddComponentParameter(108, "HeaderTemplate", HeaderCell("Cena MOJE"));
        // Shows MojeCena only when it differs from Cena, so the cell is blank when there is no
        // separate price. For a null row both sides are null and compare equal, so that cell is
        // blank too.
        builder.AddComponentParameter(109, "Template", (RenderFragment<object>)(context => cell =>
        {
            var product = context as ProductItem;
            if (product?.Cena != product?.MojeCena)
            {
                cell.OpenElement(0, "span");
                cell.AddContent(1, product?.MojeCena.ToString("N2"));
                cell.CloseElement();
            }
        }));
        builder.CloseComponent();

        // The quantity cell embeds COMPONENT_SFNUMERICBOX_OBJEDNATv2 bound to the row's product.
        builder.OpenComponent<GridColumn>(110);
        AddFixedWidth(builder, 111, "90px");
        builder.AddComponentParameter(115, "HeaderTemplate", HeaderCell("Množství"));
        builder.AddComponentParameter(116, "Template", (RenderFragment<object>)(context => cell =>
        {
            var product = context as ProductItem;
            cell.OpenElement(0, "div");
            cell.OpenComponent<COMPONENT_SFNUMERICBOX_OBJEDNATv2>(1);
            cell.AddComponentParameter(2, "SelectedItem", product);
            // The highlight depends on the current selection, so selecting a row changes this
            // class only after a re-render, which List_OnRowSelected triggers.
            cell.AddComponentParameter(3, "sCssClass", GetCssClassForRowSelected(product, _PageState?.SELECTED_ProductItem));
            // This id must match the one List_OnRowSelected passes to focusElementById. Both build
            // it as "numericInput_" + Katalog.
            cell.AddComponentParameter(4, "sId", "numericInput_" + product?.Katalog);
            cell.CloseComponent();
            cell.CloseElement();
        }));
        builder.CloseComponent();

        builder.OpenComponent<GridColumn>(120);
        builder.AddComponentParameter(121, "TextAlign", Syncfusion.Blazor.Grids.TextAlign.Center);
        AddFixedWidth(builder, 122, "100px");
        builder.AddComponentParameter(126, "HeaderTemplate", HeaderCell("Cena MOJE celkem"));
        // Line total is OBJEDNAVKAPOPTAVKA_Objednat × MojeCena, and a null product counts as 0.
        // For example, 3 units at 120.50 give 361.50, shown with N2 grouping and separators from
        // the current culture.
        builder.AddComponentParameter(127, "Template", SpanCell<ProductItem>(product =>
            ((decimal)(product?.OBJEDNAVKAPOPTAVKA_Objednat ?? 0) * (product?.MojeCena ?? 0m)).ToString("N2")));
        builder.CloseComponent();

        builder.OpenComponent<GridColumn>(130);
        builder.AddComponentParameter(131, "Field", "Poznamka1");
        builder.AddComponentParameter(132, "HeaderTemplate", HeaderCell("Poznámka"));
        builder.AddComponentParameter(133, "Template", DivCell<ProductItem>(_ => Size12Class, product => product?.Poznamka1));
        builder.CloseComponent();

        // File buttons: at most two PDF buttons, then at most three image buttons. Any further
        // files are not shown.
        builder.OpenComponent<GridColumn>(140);
        builder.AddComponentParameter(141, "HeaderText", "Soubory");
        builder.AddComponentParameter(142, "Width", "120px");
        builder.AddComponentParameter(143, "Template", (RenderFragment<object>)(context => cell =>
        {
            var product = context as ProductItem;
            cell.OpenElement(0, "div");
            cell.AddAttribute(1, "class", "button-group");
            if (product?.pdf != null && product.pdf.Count > 0)
            {
                // foreach creates a new pdf variable on every pass, so each button's click lambda
                // opens its own file and not the last one in the list.
                foreach (var pdf in product.pdf.Take(2))
                {
                    cell.OpenComponent<SfTooltip>(2);
                    cell.AddComponentParameter(3, "Position", Syncfusion.Blazor.Popups.Position.BottomLeft);
                    cell.AddComponentParameter(4, "OpensOn", "Hover");
                    cell.AddComponentParameter(5, "CssClass", "image-tooltip");
                    cell.AddComponentParameter(6, "ContentTemplate", (RenderFragment)(tip =>
                        tip.AddMarkupContent(0, "<div class=\"p-2\">Etiketa</div>")));
                    cell.AddComponentParameter(7, "ChildContent", (RenderFragment)(button =>
                    {
                        button.OpenComponent<SfButton>(0);
                        button.AddComponentParameter(1, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DownloadAndOpenFileItem(pdf)));
                        button.AddComponentParameter(2, "IconCss", "e-icons e-export-pdf-1");
                        button.AddComponentParameter(3, "CssClass", "e-small ralign fix-icon");
                        button.CloseComponent();
                    }));
                    cell.CloseComponent();
                }
            }
            // Image buttons start loading a preview on mouseover and open the file on click. The
            // tooltip reads the cached data URL from PreviewUrls.
            if (product?.images != null && product.images.Count > 0)
            {
                foreach (var img in product.images.Take(3))
                {
                    cell.OpenComponent<SfTooltip>(8);
                    cell.AddComponentParameter(9, "Position", Syncfusion.Blazor.Popups.Position.BottomLeft);
                    cell.AddComponentParameter(10, "OpensOn", "Hover");
                    cell.AddComponentParameter(11, "CssClass", "image-tooltip");
                    cell.AddComponentParameter(12, "ContentTemplate", (RenderFragment)(tip =>
                    {
                        // Until LoadPreviewAsync stores a URL for this image and re-renders, the
                        // tooltip shows the loading text instead of an img.
                        if (PreviewUrls.TryGetValue(img, out var url) && !string.IsNullOrEmpty(url))
                        {
                            tip.OpenElement(0, "img");
                            tip.AddAttribute(1, "src", url);
                            tip.AddAttribute(2, "style", "max-width:250px; max-height:250px;");
                            tip.CloseElement();
                        }
                        else
                        {
                            tip.AddMarkupContent(3, "<div class=\"p-2\">Načítání...</div>");
                        }
                    }));
                    cell.AddComponentParameter(13, "ChildContent", (RenderFragment)(button =>
                    {
                        button.OpenComponent<SfButton>(0);
                        button.AddComponentParameter(1, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DownloadAndOpenFileItem(img)));
                        // Hovering is what fills PreviewUrls, and LoadPreviewAsync returns at once
                        // for images already cached.
                        button.AddComponentParameter(2, "onmouseover", EventCallback.Factory.Create<MouseEventArgs>(this, () => LoadPreviewAsync(img)));
                        button.AddComponentParameter(3, "IconCss", "e-icons e-eye");
                        button.AddComponentParameter(4, "CssClass", "e-small ralign fix-icon");
                        button.CloseComponent();
                    }));
                    cell.CloseComponent();
                }
            }
            cell.CloseElement();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Renders the usage card: a static header plus an unpaged grid over the selected product's
    /// PouzitiItems.
    /// </summary>
    private void BuildUsageCard(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, "<div class=\"grid_header\"><div class=\"left-text\"><div class=\"info-line\">PLODINY A INDIKACE</div></div><div class=\"center-items\"></div></div>");
        builder.OpenComponent<SfGrid<PouzitiItem>>(1);
        // Null when nothing is selected. BuildRenderTree only renders this card when
        // SELECTED_ProductItem is set.
        builder.AddComponentParameter(2, "DataSource", _PageState?.SELECTED_ProductItem?.PouzitiItems);
        builder.AddComponentParameter(3, "AllowSorting", true);
        builder.AddComponentParameter(4, "AllowResizing", true);
        builder.AddComponentParameter(5, "AllowTextWrap", true);
        builder.AddComponentParameter(6, "AllowPaging", false);
        builder.AddComponentParameter(7, "Width", "100%");
        builder.AddComponentParameter(8, "AllowSelection", true);
        // AddEmptyGridTemplates takes sequences 0–1 and AddTextWrapSettings takes 2–3, so the
        // columns start at 4.
        builder.AddComponentParameter(9, "ChildContent", (RenderFragment)(content =>
        {
            AddEmptyGridTemplates(content, 0);
            AddTextWrapSettings(content, 2);
            content.OpenComponent<GridColumns>(4);
            content.AddComponentParameter(5, "ChildContent", (RenderFragment)BuildUsageColumns);
            content.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Usage columns. Plain text columns set only HeaderText, while the two long-text columns use
    /// DivCell with Size12Class.
    /// </summary>
    private void BuildUsageColumns(RenderTreeBuilder builder)
    {
        builder.OpenComponent<GridColumn>(0);
        builder.AddComponentParameter(1, "Field", "MDB_Pouziti_Plodina");
        builder.AddComponentParameter(2, "HeaderText", "Plodina");
        builder.AddComponentParameter(3, "Width", "100px");
        builder.AddComponentParameter(4, "MinWidth", "80px");
        builder.CloseComponent();

        builder.OpenComponent<GridColumn>(10);
        builder.AddComponentParameter(11, "Field", "MDB_Pouziti_SkodCin");
        builder.AddComponentParameter(12, "HeaderText", "Indikace");
        builder.AddComponentParameter(13, "Width", "240px");
        builder.AddComponentParameter(14, "MinWidth", "120px");
        builder.AddComponentParameter(15, "Template", DivCell<PouzitiItem>(_ => Size12Class, usage => usage?.MDB_Pouziti_SkodCin));
        builder.CloseComponent();

        builder.OpenComponent<GridColumn>(20);
        builder.AddComponentParameter(21, "Field", "MDB_Pouziti_Davkovani");
        builder.AddComponentParameter(22, "HeaderText", "Dávkování");
        builder.AddComponentParameter(23, "Width", "160");
        builder.AddComponentParameter(24, "MinWidth", "90px");
        builder.CloseComponent();

        builder.OpenComponent<GridColumn>(30);
        builder.AddComponentParameter(31, "Field", "MDB_Pouziti_OchrLh");
        builder.AddComponentParameter(32, "Width", "80px");
        builder.AddComponentParameter(33, "MinWidth", "80px");
        // This column and the two below it share one visibility parameter, so they are always
        // shown or hidden together.
        builder.AddComponentParameter(34, "Visible", VisibleOchrannaLhutaMoreniLeteckaAplikace);
        builder.AddComponentParameter(35, "HeaderTemplate", HeaderCell("Ochranná lhůta"));
        builder.CloseComponent();

        builder.OpenComponent<GridColumn>(40);
        builder.AddComponentParameter(41, "Field", "MDB_Pouziti_PocetAplikaci");
        builder.AddComponentParameter(42, "HeaderText", "Počet aplikací");
        builder.AddComponentParameter(43, "Width", "80px");
        builder.AddComponentParameter(44, "MinWidth", "60px");
        builder.CloseComponent();

        builder.OpenComponent<GridColumn>(50);
        builder.AddComponentParameter(51, "Field", "MDB_Pouziti_Poznamka");
        builder.AddComponentParameter(52, "HeaderText", "Poznámka");
        builder.AddComponentParameter(53, "Width", "250px");
        builder.AddComponentParameter(54, "MinWidth", "120px");
        builder.AddComponentParameter(55, "Template", DivCell<PouzitiItem>(_ => Size12Class, usage => usage?.MDB_Pouziti_Poznamka));
        builder.CloseComponent();

        builder.OpenComponent<GridColumn>(60);
        builder.AddComponentParameter(61, "Field", "MDB_Pouziti_LetApl");
        builder.AddComponentParameter(62, "Width", "110px");
        builder.AddComponentParameter(63, "MinWidth", "60px");
        builder.AddComponentParameter(64, "MaxWidth", "110px");
        builder.AddComponentParameter(65, "Visible", VisibleOchrannaLhutaMoreniLeteckaAplikace);
        builder.AddComponentParameter(66, "HeaderTemplate", HeaderCell("Letecká aplikace"));
        builder.CloseComponent();

        builder.OpenComponent<GridColumn>(70);
        builder.AddComponentParameter(71, "Field", "MDB_Pouziti_Moreni");
        builder.AddComponentParameter(72, "Width", "60px");
        builder.AddComponentParameter(73, "MinWidth", "60px");
        builder.AddComponentParameter(74, "MaxWidth", "60px");
        builder.AddComponentParameter(75, "Visible", VisibleOchrannaLhutaMoreniLeteckaAplikace);
        builder.AddComponentParameter(76, "HeaderTemplate", HeaderCell("Moření"));
        builder.CloseComponent();
    }

    /// <summary>
    /// Makes a column unresizable at exactly one width by giving MaxWidth, MinWidth and Width the
    /// same value. It uses four consecutive sequence numbers starting at sequence, so callers must
    /// leave that gap free.
    /// </summary>
    private static void AddFixedWidth(RenderTreeBuilder builder, int sequence, string width)
    {
        builder.AddComponentParameter(sequence, "MaxWidth", width);
        builder.AddComponentParameter(sequence + 1, "MinWidth", width);
        builder.AddComponentParameter(sequence + 2, "Width", width);
        builder.AddComponentParameter(sequence + 3, "AllowResizing", false);
    }

    /// <summary>
    /// Adds GridTextWrapSettings with WrapMode.Both. It takes two sequence numbers.
    /// </summary>
    private static void AddTextWrapSettings(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenComponent<GridTextWrapSettings>(sequence);
        builder.AddComponentParameter(sequence + 1, "WrapMode", Syncfusion.Blazor.Grids.WrapMode.Both);
        builder.CloseComponent();
    }

    /// <summary>
    /// Adds the grid's EmptyRecordTemplate, which renders COMPONENT_EmptyGrid. It takes two
    /// sequence numbers, and the template ignores its context.
    /// </summary>
    private static void AddEmptyGridTemplates(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenComponent<GridTemplates>(sequence);
        builder.AddComponentParameter(sequence + 1, "EmptyRecordTemplate", (RenderFragment<EmptyRecordTemplateContext>)(context => empty =>
        {
            empty.OpenComponent<COMPONENT_EmptyGrid>(0);
            empty.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Header template factory. The grid context is ignored and only the text and class are used.
    /// cssClass defaults to Size12Class.
    /// </summary>
    private static RenderFragment<object> HeaderCell(string text, string cssClass = Size12Class) => context => builder =>
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", cssClass);
        builder.AddContent(2, text);
        builder.CloseElement();
    };

    /// <summary>
    /// The `as` cast turns a row of another type into null rather than throwing, so the text
    /// selectors passed in use ?. for that case.
    /// </summary>
    private static RenderFragment<object> TextCell<TItem>(Func<TItem, object> text) where TItem : class => context => builder =>
    {
        builder.AddContent(0, text(context as TItem));
    };

    private static RenderFragment<object> SpanCell<TItem>(Func<TItem, string> text) where TItem : class => context => builder =>
    {
        builder.OpenElement(0, "span");
        builder.AddContent(1, text(context as TItem));
        builder.CloseElement();
    };

    /// <summary>
    /// The same item, after the null-tolerant `as` cast, is passed to both selectors, so the class
    /// and the text always describe the same row.
    /// </summary>
    private static RenderFragment<object> DivCell<TItem>(Func<TItem, string> cssClass, Func<TItem, object> text) where TItem : class => context => builder =>
    {
        var item = context as TItem;
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", cssClass(item));
        builder.AddContent(2, text(item));
        builder.CloseElement();
    };

    /// <summary>
    /// Initialization order: reset the search and selection, show the spinner, build the full and
    /// filtered lists off the UI thread, hide the spinner, re-render, and only then subscribe to
    /// GlobalData. If _PageState is null, it returns before any of this, including the
    /// subscription.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {

        if (_PageState == null)
            return;

        // Clears any search text and selection carried over in the state object, so the first
        // filter run lists every product passed by _FiltracniBit.
        _PageState.SearchText = string.Empty;
        if (_PageState.SELECTED_ProductItem != null)
            _PageState.SELECTED_ProductItem = null;

        IsLoading = true;
        await Task.Run(async () =>
        {
            // Keeps only the products whose BitFilterUnlimited entry at _FiltracniBit is true. If
            // GlobalData.Products is null, the list becomes empty instead of failing.
            _PageState.LIST_ProductItems = new ObservableCollection<ProductItem>(
                _globalData.Products?.Where(product => product.BitFilterUnlimited[_FiltracniBit])
                ?? Enumerable.Empty<ProductItem>());

            await ApplyFilterAsync();
        });
        // Flipping IsLoading switches BuildRenderTree from the spinner branch to the grids on the
        // next render, which the following line requests.
        IsLoading = false;
        await InvokeAsync(StateHasChanged);

        // Paired with the removal in Dispose. Without it, GlobalData's event would keep this
        // component reachable and keep calling its handler.
        _globalData.PropertyChanged += OnGlobalDataChanged;
    }
    /// <summary>
    /// Shared random source read only by RandomDelay.
    /// </summary>
    private static readonly Random _rnd = new Random();
    /// <summary>
    /// Cases in order: with no selection, the row's normal class is used; a null row gets ""; a row
    /// whose Katalog matches the selected product's Katalog gets "highlighted-style"; any other row
    /// gets its normal class. Matching is by Katalog, not by reference.
    /// </summary>
    private string GetCssClassForRowSelected(ProductItem item, ProductItem SelectedItem)
    {
        if (SelectedItem == null)
        {
            return GetCssClassForRow(item);
        }

        if (item == null)
        {
            return "";
        }

        if (SelectedItem.Katalog == item.Katalog)
        {
            return "highlighted-style";
        }

        return GetCssClassForRow(item);
    }


    /// <summary>
    /// A null item gets no class. Otherwise the class comes from PoradiToCssClass(item.Poradi).
    /// </summary>
    private string GetCssClassForRow(ProductItem item)
    {
        if (item == null)
        {
            return "";
        }

        return PoradiToCssClass(item.Poradi);
    }

    /// <summary>
    /// Called by the grid for each row as it binds and adds the Poradi-based class to the row
    /// element. The selection highlight is applied only to the quantity box, not here.
    /// </summary>
    public void RowDataBound(RowDataBoundEventArgs<ProductItem> args)
    {
        args.Row.AddClass(new string[] { GetCssClassForRow(args.Data) });
    }

    bool IsLoading { get; set; } = true;


    private SfGrid<ProductItem> GRID_List;
    SfTextBox searchBoxRef;
    /// <summary>
    /// Only sets OBJEDNAVKAPOPTAVKA_povolit_nabidku on the given product. It does not re-filter or
    /// re-render by itself.
    /// </summary>
    public async Task OpenNabidka(ProductItem product)
    {
        product.OBJEDNAVKAPOPTAVKA_povolit_nabidku = true;
    }


    /// <summary>
    /// Requires GRID_List to be captured, which happens once the grid has rendered after loading.
    /// </summary>
    public async Task ResetGridOrder()
    {
        // Remove previously applied sorting
        await GRID_List.ClearSortingAsync();

        // The same two keys as the grid's initial GridSortSettings, in the same order, so Poradi
        // decides first and Pripravek breaks ties.
        List<SortColumn> sortColumns = new List<SortColumn>
         {
             new SortColumn { Field = "Poradi", Direction = SortDirection.Ascending },
             new SortColumn { Field = "Pripravek", Direction = SortDirection.Ascending } // Sort by Pripravek ascending
         };
        await GRID_List.SortColumnsAsync(sortColumns);

    }




    /// <summary>
    /// Flips the flag read by BuildRenderTree for the info panel. The EventCallback wiring
    /// re-renders after this returns, so no StateHasChanged is needed.
    /// </summary>
    public Task ToggleTopTanel()
    {
        if (_PageState != null)
            _PageState.IsTopPanelVisible = !_PageState.IsTopPanelVisible;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Flips the footer flag. The usage card still needs a selected product to appear.
    /// </summary>
    public Task ToggleFooterPanel()
    {
        if (_PageState != null)
            _PageState.IsFooterPanelVisible = !_PageState.IsFooterPanelVisible;
        return Task.CompletedTask;
    }


    /// <summary>
    /// Changes the product's line through POPTAVKA_ChangeLine_Nabidnout and then runs
    /// ApplyFilterAsync. That re-filter also clears the current selection and re-renders.
    /// </summary>
    public async Task POPTAVKA_Add_Nabidka_Async(ProductItem product, int amount)
    {
        await POPTAVKA_ChangeLine_Nabidnout(product, amount);
        await ApplyFilterAsync();
    }
    /// <summary>
    /// Same flow as POPTAVKA_Add_Nabidka_Async, but it goes through POPTAVKA_SetLine_Nabidnout.
    /// </summary>
    public async Task POPTAVKA_Set_Nabidka_Async(ProductItem product, int amount)
    {
        await POPTAVKA_SetLine_Nabidnout(product, amount);
        await ApplyFilterAsync();
    }

    /// <summary>
    /// Deselection handling. If the grid still reports a selected record and it is the one stored
    /// in state, the stored selection is cleared and the page re-renders. If the grid reports none,
    /// the state selection is cleared without an explicit re-render.
    /// </summary>
    public async Task List_OnRowDeselected(Syncfusion.Blazor.Grids.RowDeselectEventArgs<ProductItem> args)
    {

        var selectedRecords = await GRID_List.GetSelectedRecordsAsync();
        if (selectedRecords.Count > 0)
        {
            if (_PageState.SELECTED_ProductItem == selectedRecords[0])
                _PageState.SELECTED_ProductItem = null;
            await InvokeAsync(StateHasChanged);
        }
        else
            _PageState.SELECTED_ProductItem = null;
    }



    /// <summary>
    /// Copies the grid's single selected record into state, re-renders so the row highlight and
    /// usage card appear, waits 50 ms, and then calls the JS function focusElementById with the
    /// quantity box's id. If the grid reports no selection, the stored selection is cleared
    /// instead.
    /// </summary>
    public async Task List_OnRowSelected(Syncfusion.Blazor.Grids.RowSelectEventArgs<ProductItem> args)
    {
        var selectedRecords = await GRID_List.GetSelectedRecordsAsync();
        if (selectedRecords.Count > 0)
        {
            _PageState.SELECTED_ProductItem = selectedRecords[0];

            await InvokeAsync(StateHasChanged);
            // The pause comes after the re-render and before the JS focus call, giving the render
            // a moment to land before the focus call runs.
            await Task.Delay(50);

            await _JSRuntime.InvokeVoidAsync("focusElementById", "numericInput_" + _PageState.SELECTED_ProductItem.Katalog);
        }
        else
        {
            _PageState.SELECTED_ProductItem = null;
        }


    }


    /// <summary>
    /// Removes the handler added at the end of OnInitializedAsync. It also runs if initialization
    /// returned early, and removing a handler that was never added has no effect.
    /// </summary>
    public void Dispose()
    {
        _globalData.PropertyChanged -= OnGlobalDataChanged;
    }

    /// <summary>
    /// Re-renders only for changes to GlobalData.IsConnectedToHub. The discard fires InvokeAsync
    /// without awaiting it, since event handlers return void.
    /// </summary>
    private void OnGlobalDataChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(GlobalData.IsConnectedToHub))
        {
            _ = InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Clears the selection first, then builds the filtered list on a worker thread, swaps in a new
    /// ObservableCollection and re-renders. Every caller (initialization, search input, and the two
    /// POPTAVKA methods) therefore leaves no product selected.
    /// </summary>
    private async Task ApplyFilterAsync()
    {
        if (_PageState == null) return;
        if (_PageState.SELECTED_ProductItem != null)
            _PageState.SELECTED_ProductItem = null;
        if (_PageState == null || _PageState.LIST_ProductItems == null) return;

        var filtered = await Task.Run(() =>
        {
            var products = _PageState.LIST_ProductItems.AsEnumerable();
            // The search text is passed through U.RemoveDiacritics and lowercased. A null result
            // becomes "", which produces no search words.
            var searchString = U.RemoveDiacritics(_PageState?.SearchText)?.ToLowerInvariant() ?? "";
            // Splitting on spaces with RemoveEmptyEntries means "  abc  def " yields ["abc",
            // "def"]. An empty search yields no words, so All() is true for every product and
            // nothing is filtered out.
            var searchWords = searchString.Split(' ', StringSplitOptions.RemoveEmptyEntries)
                .Select(word => word.ToLowerInvariant());

            // A product is kept only if every word is found in at least one of nine fields after
            // the same U.RemoveDiacritics and lowercase step. For example, "abc def" keeps a
            // product whose Katalog contains "abc" and whose Baleni contains "def", but drops one
            // that contains only "abc".
            products = products.Where(p => searchWords.All(word =>
                U.RemoveDiacritics(p.Pripravek).ToLowerInvariant().Contains(word) ||
                U.RemoveDiacritics(p.VyrobceItem.Name).ToLowerInvariant().Contains(word) ||
                U.RemoveDiacritics(p.Katalog).ToLowerInvariant().Contains(word) ||
                U.RemoveDiacritics(p.FormaItem.Name).ToLowerInvariant().Contains(word) ||
                U.RemoveDiacritics(p.Baleni).ToLowerInvariant().Contains(word) ||
                U.RemoveDiacritics(p.Dostupnost).ToLowerInvariant().Contains(word) ||
                U.RemoveDiacritics(p.BiologickaFunkcePlnyText).ToLowerInvariant().Contains(word) ||
                U.RemoveDiacritics(p.UcinnaLatkaPlnyText).ToLowerInvariant().Contains(word) ||
                U.RemoveDiacritics(p.DrzitelPovoleniItem.Name).ToLowerInvariant().Contains(word)));

            return products;
        });
        // A new collection replaces the bound one, so the grid sees a new DataSource on the
        // re-render that follows.
        _PageState.LIST_FilteredProductItems = new ObservableCollection<ProductItem>(filtered);
        await InvokeAsync(StateHasChanged);
    }


    /// <summary>
    /// Stores the box's current value (null becomes "") as SearchText and re-runs the full filter.
    /// </summary>
    private async Task FilterGridSyncFusionAsync(InputEventArgs args)
    {
        _PageState.SearchText = args.Value?.ToString() ?? string.Empty;
        await ApplyFilterAsync();
    }

    /// <summary>
    /// Opens one attached file with the system's default application. If the cached file is
    /// missing, it downloads it first and shows an error toast if that fails. If a cached file then
    /// exists, it reads it, passes it through U.DecryptBytes_AES256 and U.UnzipArchive, writes the
    /// result to a temp file, and starts it with shell execute. Otherwise it shows an info toast.
    /// </summary>
    public async Task DownloadAndOpenFileItem(FileItem item)
    {
        if (item == null)
            return;

        var fileItem = item;
        var pathFile = _pathService.getFILESDirectory();

        // The cache file name combines FileType, OriginalName, Sequence and MD5Content. The same
        // format is used in DownloadPdf and GetPreviewDataUrl, so all three share one cached copy
        // per file.
        var soubor = $"{fileItem.FileType}_{fileItem.OriginalName}_{fileItem.Sequence}_{fileItem.MD5Content}";

        string sFilePAthAndNAme = Path.Combine(pathFile, soubor);

        if (!File.Exists(sFilePAthAndNAme))
        {
            // The download writes straight to the cache path and is given MD5Content.
            var soubory = await _globalData.DownloadFileFromWeb_WITHMD5_2_Async($"{soubor}", sFilePAthAndNAme, fileItem.MD5Content);
            if (soubory.Result == PRITENIX.ReturnValues.ResultEnum__OK_Error.ERROR)
            {
                _toastService.ShowToast("Chyba", "Nepovedlo se získat soubor, zkuste to později!");
            }
        }

        var pathTemp = _pathService.getTempDirectory();
        string tempPath;
        // "ETIKE" files get a temp name ending in .pdf and all other files get .jpg. This
        // extension decides which application the shell opens.
        if (item.FileType == "ETIKE")
            tempPath = Path.Combine(pathTemp, "dokument.pdf");
        else
            tempPath = Path.Combine(pathTemp, "dokument.jpg");

        byte[] key = PRITENIX.Utils.U.HexStringToBytes(fileItem.SHA256); //SHA256 je hashovací algoritmus

        if (File.Exists(sFilePAthAndNAme))
        {

            var bytes = await File.ReadAllBytesAsync(sFilePAthAndNAme);
            // The key passed here is built by U.HexStringToBytes from the file's SHA256 field.
            var descryptedBytes = PRITENIX.Utils.U.DecryptBytes_AES256(bytes, key);
            var unzippedBytes = PRITENIX.Utils.U.UnzipArchive(descryptedBytes);

            // Uses the path returned by WriteTempFileAsync rather than the requested one.
            tempPath = await PRITENIX.Utils.U.WriteTempFileAsync(tempPath, unzippedBytes);

            // UseShellExecute = true lets the operating system pick the application associated
            // with the file's extension.
            Process.Start(new ProcessStartInfo
            {
                FileName = tempPath,
                UseShellExecute = true
            });
        }
        else
        {
            _toastService.ShowToast("INFO", "Sopubor zatím není k dispozici, zkuste to později");
        }

        await Task.CompletedTask;
    }

    /// <summary>
    /// Cache of preview data URLs keyed by FileItem. Only non-empty URLs are added, so a failed
    /// load is retried on the next hover.
    /// </summary>
    private Dictionary<FileItem, string> PreviewUrls = new Dictionary<FileItem, string>();

    /// <summary>
    /// Same download, decode and open flow as DownloadAndOpenFileItem, but it always takes the
    /// product's first PDF and always writes dokument.pdf. It returns quietly when the product has
    /// no PDFs.
    /// </summary>
    public async Task DownloadPdf(ProductItem item)
    {
        if (item == null || item.pdf == null || item.pdf.Count == 0)
            return;

        var fileItem = item.pdf[0];
        var pathFile = _pathService.getFILESDirectory();

        var soubor = $"{fileItem.FileType}_{fileItem.OriginalName}_{fileItem.Sequence}_{fileItem.MD5Content}";

        string sFilePAthAndNAme = Path.Combine(pathFile, soubor);

        if (!File.Exists(sFilePAthAndNAme))
        {
            var soubory = await _globalData.DownloadFileFromWeb_WITHMD5_2_Async($"{soubor}", sFilePAthAndNAme, fileItem.MD5Content);
            if (soubory.Result == PRITENIX.ReturnValues.ResultEnum__OK_Error.ERROR)
            {
                _toastService.ShowToast("Chyba", "Nepovedlo se získat soubor, zkuste to později!");
            }
        }

        var pathTemp = _pathService.getTempDirectory();
        var tempPath = Path.Combine(pathTemp, "dokument.pdf");

        byte[] key = PRITENIX.Utils.U.HexStringToBytes(fileItem.SHA256);

        if (File.Exists(sFilePAthAndNAme))
        {
            var bytes = await File.ReadAllBytesAsync(sFilePAthAndNAme);
            var descryptedBytes = PRITENIX.Utils.U.DecryptBytes_AES256(bytes, key);
            var unzippedBytes = PRITENIX.Utils.U.UnzipArchive(descryptedBytes);

            tempPath = await PRITENIX.Utils.U.WriteTempFileAsync(tempPath, unzippedBytes);

            Process.Start(new ProcessStartInfo
            {
                FileName = tempPath,
                UseShellExecute = true
            });
        }
        else
        {
            _toastService.ShowToast("INFO", "Sopubor zatím není k dispozici, zkuste to později");
        }

        await Task.CompletedTask;
    }

    /// <summary>
    /// Builds a data URL for a file: it ensures a cached copy, then reads, decodes and unzips it,
    /// and Base64-encodes the bytes. If the download fails, it returns "" after a toast.
    /// </summary>
    private async Task<string> GetPreviewDataUrl(FileItem fileItem)
    {
        if (fileItem == null)
            return string.Empty;

        var pathFile = _pathService.getFILESDirectory();
        var soubor = $"{fileItem.FileType}_{fileItem.OriginalName}_{fileItem.Sequence}_{fileItem.MD5Content}";

        string sFilePAthAndName = Path.Combine(pathFile, soubor);

        // Unlike the open methods, a failed download ends here with "", so the read below only
        // runs once a cached file is expected to exist.
        if (!File.Exists(sFilePAthAndName))
        {
            var soubory = await _globalData.DownloadFileFromWeb_WITHMD5_2_Async($"{soubor}", sFilePAthAndName, fileItem.MD5Content);
            if (soubory.Result == PRITENIX.ReturnValues.ResultEnum__OK_Error.ERROR)
            {
                _toastService.ShowToast("Chyba", "Nepovedlo se získat soubor, zkuste to později!");
                return string.Empty;
            }
        }

        var bytes = await File.ReadAllBytesAsync(sFilePAthAndName);
        var key = PRITENIX.Utils.U.HexStringToBytes(fileItem.SHA256);
        var unzippedBytes = PRITENIX.Utils.U.UnzipArchive(PRITENIX.Utils.U.DecryptBytes_AES256(bytes, key));
        var base64 = Convert.ToBase64String(unzippedBytes);
        // The MIME type follows the same rule as the temp file names: "ETIKE" gives
        // application/pdf and everything else gives image/jpeg.
        var mime = fileItem.FileType == "ETIKE" ? "application/pdf" : "image/jpeg";
        return $"data:{mime};base64,{base64}";
    }

    /// <summary>
    /// Hover handler for image buttons. It skips files already in PreviewUrls, loads the data URL
    /// otherwise, and after a successful load stores it and re-renders so the tooltip's
    /// ContentTemplate shows the image.
    /// </summary>
    private async Task LoadPreviewAsync(FileItem fileItem)
    {
        // The key is added only after loading completes, so the check guards against repeat work
        // only once a preview has been stored.
        if (fileItem == null || PreviewUrls.ContainsKey(fileItem))
            return;

        var url = await GetPreviewDataUrl(fileItem);

        // Empty results are not cached, so a file whose download failed is tried again on the next
        // hover.
        if (!string.IsNullOrEmpty(url))
        {
            PreviewUrls[fileItem] = url;
            await InvokeAsync(StateHasChanged);
        }
    }
    /// <summary>
    /// Returns a CSS time string from 0.00s to 2.50s with two decimals. For example, a NextDouble
    /// of 0.4 gives 0.4 × 2.5 = 1.00, so the result is "1.00s".
    /// </summary>
    private string RandomDelay()
    {
        return $"{_rnd.NextDouble() * 2.5:F2}s";
    }
}
