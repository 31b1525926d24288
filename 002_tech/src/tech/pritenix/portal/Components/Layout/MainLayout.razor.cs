/*
 * Drives the application's main layout. It builds a two-level left navigation tree from the global
 * menu links, keeps the tree's selection and expansion in step with the current URL, and sends
 * menu clicks either to in-app navigation or to an outside opener. OnInitialized subscribes to
 * toast, global-data, page-state and location events, and Dispose removes each handler and
 * releases the JavaScript Esc hook created on first render. Toasts raised before the toast
 * component exists are queued and shown after a later render. A property change to the menu data
 * rebuilds the tree only when a text stamp of the visible links differs from the stamp saved by
 * the last build.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.JSInterop;
using Syncfusion.Blazor.Navigations;
using System.ComponentModel;
using System.Text.Json;
using PRITENIX;
using PRITENIX.MSIX;
using PRITENIX.Service;
using PRITENIX.DATA;
using PRITENIX.HUB;

using Syncfusion.Blazor.Notifications;
using Sentry;
using Item_LeftMenu = PRITENIX.Item_LeftMenu;
using System.Diagnostics;
using Syncfusion.Blazor.Popups;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Primitives;


namespace tech.pritenix.portal.Components.Layout;

public partial class MainLayout : LayoutComponentBase, IDisposable
{
    /// <summary>
    /// Toasts requested while sfMainToast is still null wait here in arrival order;
    /// OnAfterRenderAsync empties the queue once the component reference exists.
    /// </summary>
    private readonly Queue<ToastModel> _pendingToasts = new();
    private SfToast? sfMainToast;

    private SfDialog? AppDataReadyDialog;


    private SfDialog? AppUpdateRequired;

    /// <summary>
    /// Confirmation dialog state: OpenConfirmationDialog fills these three fields, and OnConfirmYes
    /// runs the stored action after hiding the dialog.
    /// </summary>
    private string confirmationMessage = string.Empty;
    private Func<Task>? confirmAction;
    private bool isConfirmationDialogVisible;

    // Stav mobile menu
    private bool _mobileMenuOpen = false;
    /// <summary>
    /// Passed to the JavaScript Esc handler so script can call CloseMobileMenu; it is created on
    /// first render and disposed in Dispose.
    /// </summary>
    private DotNetObjectReference<object>? _dotRef;
    /// <summary>
    /// Object returned by mmSidebar.enableEscToClose; it stays null if that call fails, and Dispose
    /// then skips the dispose call.
    /// </summary>
    private IJSObjectReference? _escHook;

    [Inject] private ILinkOpener _linkOpener { get; set; } = null!;

    [Inject] private IMSIXService _MSIXService { get; set; } = null!;

    [Inject] private IDeactivationService _deactivationService { get; set; } = null!;

    [Inject] private IJSRuntime _JSRuntime { get; set; } = null!;

    [Inject] private IPage_ObjednavkaPoptavkaNabidka_State _Page_ObjednavkaPoptavkaNabidka_State { get; set; } = null!;

    [Inject] private ToastService _toastService { get; set; } = null!;

    [Inject] private StoreDataService _storeDataService { get; set; } = null!;

    [Inject] private GlobalData _globalData { get; set; } = null!;

    [Inject] private NavigationManager _navigationManager { get; set; } = null!;

    // ========== Strom v levém panelu – datasource a stav ==========
    private SfTreeView<NavNode>? _leftTree;
    /// <summary>
    /// Set while a tree event handler rewrites _expandedLeft or _selectedLeft; any tree event
    /// raised in that span returns at once, so the handlers don't act on each other's updates.
    /// </summary>
    private bool _suspendTreeEvents;
    /// <summary>
    /// Flat node list for the tree: each main node is followed by its sub nodes, which point back
    /// to it through ParentId.
    /// </summary>
    private List<NavNode> _treeNodes = new();
    /// <summary>
    /// Ids of the selected and expanded nodes bound to the tree; UpdateTreeSelections recomputes
    /// them from the URL, and the tree event handlers change them on clicks.
    /// </summary>
    private string[] _selectedLeft = [];
    private string[] _expandedLeft = [];

    // Rychlé mapy pro práci s uzly
    private Dictionary<string, List<string>> _childrenByParent = new();

    // Událost z tlačítka Aktualizovat
    private void LaunchForcedUpdate()
    {
        // Vždy nutí aktualizaci (i když označené jako volitelné)
        _MSIXService.GetAndInstallNewVersionAsync(forceFileCheckDownload: true, launchInstaller: true);
    }

    // Událost z tlačítka Aktualizovat
    private void LaunchDownloadedPackage()
    {
        // Starts the file named by MSIX_UpdateFileName through the shell; a failure is reported to
        // Sentry and shown as a toast instead of being thrown.
        try
        {
            // Otevře stažený balíček -> spustí se .cmd stažený logikou MSIXService, který pak aplikuje MSIX a nahodí .appref-ms
            Process.Start(new ProcessStartInfo(_globalData.MSIX_UpdateFileName) { UseShellExecute = true });
        }
        catch (Exception ex)
        {
            SentrySdk.CaptureException(ex);
            ShowToast("Chyba", "Nepodařilo se spustit balíček: " + ex.Message);
        }
    }


    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        await base.OnAfterRenderAsync(firstRender);

        if (firstRender)
        {
            // The tree is built after the first render and shown at once; the data may have
            // loaded before this layout existed, so no later change need arrive.
            BuildMenuTrees();
            StateHasChanged();

            // The Esc hook is optional: a failing interop call leaves _escHook null and the layout
            // keeps working.
            _dotRef = DotNetObjectReference.Create<object>(this);
            try
            {
                _escHook = await _JSRuntime.InvokeAsync<IJSObjectReference>("mmSidebar.enableEscToClose", _dotRef);
            }
            catch
            {
                // ignore, není kritické
            }


            // Unlike the Esc hook call, this call has no try block, so an exception here
            // propagates out of the first render.
            await _JSRuntime.InvokeVoidAsync("disableCtrlWheelZoom");
        }

        // Runs on every render, not just the first, because sfMainToast is assigned only after the
        // markup holding it has rendered; queued toasts are then shown oldest first.
        if (sfMainToast != null)
        {
            while (_pendingToasts.Count > 0)
            {
                var toast = _pendingToasts.Dequeue();
                await sfMainToast.ShowAsync(toast);
            }
        }
    }

    protected override void OnInitialized()
    {
        // Hands the NavigationManager to GlobalData so other code holding GlobalData can navigate.
        _globalData.Navigation = _navigationManager;

        // Each subscription here has a matching removal in Dispose; without it the event sources
        // would keep a reference to this layout and keep calling its handlers.
        _toastService.OnShow += ShowToast;

        _globalData.UPDATE_DIALOG_VISIBLEChange += GlobalDataOnChange;
        _globalData.PropertyChanged += OnGlobalDataChanged;
        // The order-page state reuses OnGlobalDataChanged; its sender is not GlobalData, so it
        // only triggers a re-render.
        _Page_ObjednavkaPoptavkaNabidka_State.PropertyChanged += OnGlobalDataChanged;
        _globalData._Page_MojeFirma_State.PropertyChanged += OnPageCompanyDataChanged;
        _navigationManager.LocationChanged += HandleLocationChanged;
    }

    private void GlobalDataOnChange()
    {
        // InvokeAsync moves the re-render onto the renderer's dispatcher, so the handler also
        // works when the event is raised from another thread.
        InvokeAsync(StateHasChanged);
    }


    /// <summary>
    /// After any navigation the mobile menu is closed and the tree selection is recomputed from the
    /// new URL.
    /// </summary>
    private void HandleLocationChanged(object? sender, LocationChangedEventArgs e)
    {
        // Pokud je otevřené mobilní menu, po přechodu ho zavři
        if (_mobileMenuOpen)
        {
            _mobileMenuOpen = false;
            InvokeAsync(StateHasChanged);
        }

        UpdateTreeSelections();
        InvokeAsync(StateHasChanged);
    }

    private async void OnGlobalDataChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (sender is GlobalData)
        {
            // Only changes to these three properties are checked for a tree rebuild; any other
            // property or sender just re-renders.
            if (e.PropertyName == nameof(GlobalData.LEFT_MENU_LINKS) ||
                e.PropertyName == nameof(GlobalData.MOD_APLIKACE__AppUserMode) ||
                e.PropertyName == nameof(GlobalData.FULL_APP_READY_Keys_data))
            {
                // Přestavět strom jen když se skutečně změnil obsah LEFT_MENU_LINKS
                if (!string.Equals(ComputeLeftLinksStamp(), _lastLinksStamp, StringComparison.Ordinal))
                {
                    // Example: if a visible link's text changes, its stamp segment changes and the
                    // tree is rebuilt; an event that leaves every visible link's text, url, bit
                    // and parent equal causes no rebuild.
                    BuildMenuTrees();
                }
            }
        }

        InvokeAsync(StateHasChanged);
    }

    private void OnPageCompanyDataChanged(object? sender, PropertyChangedEventArgs? e)
    {
        // nameof yields the plain name TextovaAdresa here, so only that property of the company
        // page state triggers a re-render.
        if (e != null && e.PropertyName == nameof(GlobalData._Page_MojeFirma_State.TextovaAdresa))
            InvokeAsync(StateHasChanged);
    }

    private async Task LoginWrapper()
    {
        // Goes to the activation page without a forced reload, adding a history entry.
        _navigationManager.NavigateTo("activate/", false, false);
    }

    private async Task LogoutWrapper()
    {
        // Defaults to the activation page; it switches to the deactivation page when deactivation
        // or order clearing throws, and the finally block navigates in both cases.
        var target = "activate/";
        try
        {
            await _deactivationService.DeactivateAppAsync();
            // The active order is cleared only after DeactivateAppAsync has completed without an
            // exception.
            _storeDataService.ACTIVE_ORDER_Clear();
        }
        catch (Exception ex)
        {
            SentrySdk.CaptureException(ex);
            ShowToast("Chyba", "Nepodařilo se odhlásit: " + ex.Message);
            target = "deactivation/";
        }
        finally
        {
            _navigationManager.NavigateTo(target, false, false);
        }
    }


    private async Task InstallUpdate()
    {
        // Forces a fresh check and download and launches the installer; same call as
        // LaunchForcedUpdate, but awaited.
        await _MSIXService.GetAndInstallNewVersionAsync(forceFileCheckDownload: true, launchInstaller: true);
    }


    public void Dispose()
    {
        try
        {
            // The returned task is discarded, so only exceptions thrown synchronously by the call
            // reach this catch.
            _ = _escHook?.InvokeVoidAsync("dispose");
        }
        catch
        {
        }

        _dotRef?.Dispose();
        _toastService.OnShow -= ShowToast;
        _globalData.UPDATE_DIALOG_VISIBLEChange -= GlobalDataOnChange;
        _globalData.PropertyChanged -= OnGlobalDataChanged;
        _navigationManager.LocationChanged -= HandleLocationChanged;
        _Page_ObjednavkaPoptavkaNabidka_State.PropertyChanged -= OnGlobalDataChanged;
        if (_globalData._Page_MojeFirma_State != null)
            _globalData._Page_MojeFirma_State.PropertyChanged -= OnPageCompanyDataChanged;
    }

    /// <summary>
    /// Can be called from outside the render dispatcher, for example through ToastService.OnShow:
    /// the work is posted through InvokeAsync and the resulting task is discarded.
    /// </summary>
    private void ShowToast(string title, string message)
    {
        var toastModel = new ToastModel
        {
            Title = title,
            Content = message
        };

        _ = InvokeAsync(async () =>
        {
            if (sfMainToast == null)
            {
                // Komponenta ještě nevstala – uložíme si toast do fronty
                _pendingToasts.Enqueue(toastModel);
                return;
            }

            await sfMainToast.ShowAsync(toastModel);
        });
    }

    private string GetBalanceClass(decimal balance)
    {
        // Zero counts as non-negative, so a balance of 0 gets text-success; only values below zero
        // get text-danger.
        return balance < 0 ? "text-danger" : "text-success";
    }

    private void OpenConfirmationDialog(Func<Task> actionToConfirm,
        string message = "Opravdu chcete pokračovat?")
    {
        // Overwrites any pending action; only the most recent request is kept.
        confirmAction = actionToConfirm;
        confirmationMessage = message;
        isConfirmationDialogVisible = true;
    }

    private void CloseConfirmationDialog()
    {
        isConfirmationDialogVisible = false;
    }

    private async Task OnConfirmYes()
    {
        // The action is read into a local and the dialog hidden first, so the dialog is already
        // closed while the action is awaited; with no action stored, it only closes.
        var f = confirmAction;
        CloseConfirmationDialog();
        if (f != null) await f.Invoke();
    }

    private string GetCssClassForLink(string url)
    {
        // The query string is dropped and the match is a case-insensitive suffix test; for
        // example, a current path ending in /objednavky/ matches url objednavky/ but not
        // objednavky.
        var currentUrl = _navigationManager.Uri.Split('?')[0];
        return currentUrl.EndsWith(url, StringComparison.OrdinalIgnoreCase)
            ? "e-inherit ralign e-top-button is-active"
            : "e-inherit ralign e-top-button";
    }

    private bool IsActiveUrl(string url)
    {
        // Same suffix test as GetCssClassForLink, returning the bool instead of a class string.
        var currentUrl = _navigationManager.Uri.Split('?')[0];
        return currentUrl.EndsWith(url, StringComparison.OrdinalIgnoreCase);
    }

    [JSInvokable]
    public Task CloseMobileMenu()
    {
        // Marked JSInvokable and reachable from script through _dotRef; it re-renders only when
        // the menu was open.
        if (_mobileMenuOpen)
        {
            _mobileMenuOpen = false;
            StateHasChanged();
        }

        return Task.CompletedTask;
    }

    // Busy dialog
    private string GetBusyTitle() =>
        _globalData.AppReadyType switch
        {
            AppReadyType.AKTUALIZACE_DAT => "Probíhá aktualizace dat",
            AppReadyType.AKTIVACE_UZIVATELE => "Probíhá aktivace",
            AppReadyType.DEAKTIVACE => "Probíhá deaktivace",
            AppReadyType.PREPNUTI_FIRMY => "Probíhá přepnutí uživatele",
            _ => "Probíhá operace"
        };

    /// <summary>
    /// Messages follow the same AppReadyType cases as GetBusyTitle; any other value gets the
    /// generic text.
    /// </summary>
    private string GetBusyMessage() =>
        _globalData.AppReadyType switch
        {
            AppReadyType.AKTUALIZACE_DAT => "Stahujeme a připravujeme potřebná data. Po dokončení se okno samo zavře.",
            AppReadyType.AKTIVACE_UZIVATELE => "Ověřujeme údaje a přihlašujeme. Po dokončení se okno samo zavře.",
            AppReadyType.DEAKTIVACE => "Probíhá odhlášení. Po dokončení se okno samo zavře.",
            AppReadyType.PREPNUTI_FIRMY => "Přepínáme aktivního uživatele. Po dokončení se okno samo zavře.",
            _ => "Operace je v běhu. Po dokončení se okno samo zavře."
        };

    /// <summary>
    /// Icon classes for the same cases; any unlisted AppReadyType shows the spinner.
    /// </summary>
    private string GetBusyIconCss() =>
        _globalData.AppReadyType switch
        {
            AppReadyType.AKTUALIZACE_DAT => "fas fa-cloud-download-alt",
            AppReadyType.AKTIVACE_UZIVATELE => "fas fa-user-check",
            AppReadyType.DEAKTIVACE => "fas fa-user-times",
            AppReadyType.PREPNUTI_FIRMY => "fas fa-exchange-alt",
            _ => "fas fa-spinner"
        };


    // Pomocná: je tohle externí URL (jiná doména/scheme)?
    private bool IsExternalUrl(string url)
    {
        // Blank or unparseable strings and relative URLs count as internal, so they go to
        // NavigationManager.
        if (string.IsNullOrWhiteSpace(url)) return false;

        // aspoň základní ošetření pro speciální schémata
        if (!Uri.TryCreate(url, UriKind.RelativeOrAbsolute, out var u)) return false;
        if (!u.IsAbsoluteUri) return false; // relativní = interní
        // These schemes are treated as external without comparing against the base URI.
        if (u.Scheme is "mailto" or "tel" or "sms") return true;

        // Internal only when scheme, host and port all equal the app's base URI; an absolute URL
        // on the same host but with another scheme or port counts as external.
        var baseUri = new Uri(_navigationManager.BaseUri);
        // Stejný scheme/host/port = interní
        return !(string.Equals(u.Scheme, baseUri.Scheme, StringComparison.OrdinalIgnoreCase)
                 && string.Equals(u.Host, baseUri.Host, StringComparison.OrdinalIgnoreCase)
                 && u.Port == baseUri.Port);
    }


    // Pomocná: interní navigace vs. externí otevření
    private async Task OpenMenuLinkAsync(Item_LeftMenu link, bool closeMobileMenu = false)
    {
        try
        {
            // External links go to ILinkOpener and internal ones to the router; the finally block
            // closes the mobile menu even if opening throws.
            if(IsExternalUrl(link.Url) == true)
            {
                // Externí → otevři v systémovém browseru
                await _linkOpener.OpenAsync(link.Url);
            }
            else
            {
                // Interní → standardní routování
                _navigationManager.NavigateTo(link.Url, forceLoad: false, replace: false);
            }
        }
        finally
        {
            if (closeMobileMenu)
            {
                _mobileMenuOpen = false;
                await InvokeAsync(StateHasChanged);
            }
        }
    }


    // Pomocná: sestavení URL, volitelně s query parametry
    private string GetUrl(Item_LeftMenu item)
    {
        // Every UrlParams entry becomes a query parameter: an item with Url objednavky/ and
        // entries bit=7 and parent=3 yields that Url followed by a query with both pairs.
        if (item.UrlParams != null && item.UrlParams.Count > 0)
        {
            // přidáme parametry do query
            return QueryHelpers.AddQueryString(item.Url, item.UrlParams.ToDictionary(kv => kv.Key, kv => kv.Value));
        }

        return item.Url;
    }

    // =========================
    // Bitmask rules & helpers
    // =========================


    private string ComputeLeftLinksStamp()
    {
        // Returns an empty string when there are no links; because _lastLinksStamp also starts
        // empty, a null link list never triggers a rebuild from OnGlobalDataChanged.
        if (_globalData?.LEFT_MENU_LINKS == null) return "";
        var items = _globalData.LEFT_MENU_LINKS
            .Where(l => _globalData.IsVisibleForThisUser(l.TargetAudience))
            .Select(l =>
            {
                // Replaces a null UrlParams on the shared link item with an empty dictionary, so
                // the lookups below and any later code see a non-null map.
                l.UrlParams ??= new();
                l.UrlParams.TryGetValue("bit", out var b);
                l.UrlParams.TryGetValue("parent", out var p);
                // A link with text Objednavky, url objednavky/, bit 7 and parent 3 gives
                // Objednavky||objednavky/||bit:7||p:3; a missing value leaves the part after its
                // colon empty.
                return $"{l.Text}||{l.Url}||bit:{b}||p:{p}";
            });
        return string.Join("###", items);
    }
    
    /// <summary>
    /// Stamp saved by the last BuildMenuTrees call and compared in OnGlobalDataChanged.
    /// </summary>
    private string _lastLinksStamp = "";
    
    private void BuildMenuTrees()
    {
        // 1) Strom (_treeNodes) — JEN hlavní položky a podpoložky.
        // Hlavní = ¬sub && ¬lower-section
        var fullTree = new List<NavNode>();

        if (_globalData?.LEFT_MENU_LINKS != null)
        {
            var visibleItems = _globalData.LEFT_MENU_LINKS
                .Where(l => _globalData.IsVisibleForThisUser(l.TargetAudience))
                .ToList();

            // Main items exclude sub items and the lower-section links, which are kept out of the
            // tree.
            var mainItems = visibleItems
                .Where(l => !IsSubItem(l) && !IsLowerSectionItem(l))
                .ToList();

            foreach (var main in mainItems)
            {
                // An item with no bit gets 0, so several such items share the id b_0 and collect
                // the same sub items.
                var mainBit = GetBit(main) ?? (short)0;

                // Sub items are matched to this main item when their parent parameter equals its
                // bit; a sub whose parent matches no visible main item is left out of the tree.
                var subs = visibleItems
                    .Where(s => IsSubItem(s) && GetParentBit(s) == mainBit)
                    .ToList();

                var hasSubs = subs.Any();

                var mainId = $"b_{mainBit}";
                // PathLower is the path of Url resolved against the base URI, without query,
                // trailing slash or case; for example, Objednavky/ under a base whose path is /
                // gives /objednavky, which UpdateTreeSelections compares with the current path.
                var uri = new Uri(new Uri(_navigationManager.BaseUri), main.Url);
                var path = uri.AbsolutePath.TrimEnd('/').ToLowerInvariant();

                // NavNode_Url carries the query parameters from GetUrl, while PathLower comes from
                // the bare Url.
                fullTree.Add(new NavNode
                {
                    Id = mainId,
                    Text = main.Text,
                    HasChildren = hasSubs,
                    NavNode_Url = GetUrl(main),
                    PathLower = path,
                    Bit = mainBit,
                    ParentBit = null
                });

                foreach (var sub in subs)
                {
                    // A sub node's id comes from its own bit, and ParentId links it to the main
                    // node's id.
                    var sBit = GetBit(sub) ?? (short)0;
                    var uri2 = new Uri(new Uri(_navigationManager.BaseUri), sub.Url);
                    var path2 = uri2.AbsolutePath.TrimEnd('/').ToLowerInvariant();

                    fullTree.Add(new NavNode
                    {
                        Id = $"b_{sBit}",
                        ParentId = mainId,
                        Text = sub.Text,
                        HasChildren = false,
                        NavNode_Url = GetUrl(sub),
                        PathLower = path2,
                        Bit = sBit,
                        ParentBit = mainBit
                    });
                }
            }
        }

        // 2) Pracovní kopie stromu
        _treeNodes = fullTree;

        // 3) Indexy a výchozí výběr/rozbalení
        IndexTree();
        // Selection is recomputed after the index is rebuilt, and the stamp is saved last, so the
        // next change event compares against this build.
        UpdateTreeSelections();

        _lastLinksStamp = ComputeLeftLinksStamp();
    }


    // Index pro rychlé vyhledávání potomků
    private void IndexTree()
    {
        // Maps each parent id to its child ids; main nodes have no ParentId and are never keys.
        _childrenByParent = _treeNodes
            .Where(n => !string.IsNullOrEmpty(n.ParentId))
            .GroupBy(n => n.ParentId!)
            .ToDictionary(g => g.Key, g => g.Select(x => x.Id).ToList());
    }


    /// <summary>
    /// Iterative depth-first walk; the HashSet stops an id from being pushed twice, and the start
    /// id is removed at the end, so a leaf returns an empty set.
    /// </summary>
    private HashSet<string> GetDescendants(string id)
    {
        var result = new HashSet<string>();
        var stack = new Stack<string>();
        stack.Push(id);

        while (stack.Count > 0)
        {
            var cur = stack.Pop();
            if (_childrenByParent.TryGetValue(cur, out var kids))
            {
                foreach (var kid in kids)
                {
                    if (result.Add(kid))
                        stack.Push(kid);
                }
            }
        }

        result.Remove(id);
        return result;
    }


    /// <summary>
    /// Follows ParentId links toward the root, then reverses so the root comes first: for sub b_7
    /// under b_3 it returns b_3, b_7. An unknown id gives an empty list.
    /// </summary>
    private IEnumerable<string> GetAncestorsAndSelf(string id)
    {
        var chain = new List<string>();
        var cur = _treeNodes.FirstOrDefault(n => n.Id == id);
        while (cur != null)
        {
            chain.Add(cur.Id);
            if (string.IsNullOrEmpty(cur.ParentId)) break;
            cur = _treeNodes.FirstOrDefault(n => n.Id == cur.ParentId);
        }

        chain.Reverse();
        return chain;
    }


    private void UpdateTreeSelections()
    {
        var selected = new List<string>();
        var expanded = new List<string>();

        var uri = new Uri(_navigationManager.Uri);
        var curPath = uri.AbsolutePath.TrimEnd('/').ToLowerInvariant();

        // filtr podle query ?bit=
        var q = QueryHelpers.ParseQuery(uri.Query);
        // A missing bit parameter, or one that is not a valid short, leaves bit null.
        short? bit = null;
        if (q.TryGetValue("bit", out var bitVals) &&
            short.TryParse(bitVals.ToString(), out var bitVal))
            bit = bitVal;

        // 1) najdi LIST: stejná cesta + stejný bit
        var leaf = _treeNodes.FirstOrDefault(n =>
            !n.HasChildren &&
            n.PathLower == curPath &&
            (n.Bit != null && bit != null && n.Bit == bit)
        );

        // A leaf needs both bits non-null and equal, so without a bit query parameter no leaf is
        // chosen; for example, path /objednavky with bit=7 selects b_7 and expands b_3.
        if (leaf != null)
        {
            selected.Add(leaf.Id);

            // rozbal všechny předky listu
            expanded.AddRange(GetAncestorsAndSelf(leaf.Id).Except(new[] { leaf.Id }));
        }
        else
        {
            // 2) list nenalezen → zkus hrubé označení rodiče podle PathLower a (pokud je) bitu
            var parent = _treeNodes.FirstOrDefault(n =>
                n.HasChildren &&
                n.PathLower == curPath &&
                (bit == null || (n.Bit != null && n.Bit == bit))
            );

            // Fallback to a node with children: it matches on path alone when the URL has no bit,
            // otherwise on path and bit, and is both selected and expanded; with no match both
            // arrays end empty.
            if (parent != null)
            {
                selected.Add(parent.Id);
                expanded.Add(parent.Id);
            }
        }

        _selectedLeft = selected.ToArray();
        _expandedLeft = expanded.Distinct().ToArray();
    }


    // Obsluha kliknutí na rozbalení
    private void Left_NodeExpanded(NodeExpandEventArgs args)
    {
        if (_suspendTreeEvents) return;
        var id = args.NodeData?.Id?.ToString();
        if (string.IsNullOrEmpty(id)) return;

        _suspendTreeEvents = true;
        try
        {
            // Expanding replaces the whole expansion with the root-to-node chain, so other open
            // branches close; a node with a URL also navigates.
            _expandedLeft = GetAncestorsAndSelf(id!).ToArray();
            NavigateFromNodeIdIfHasUrl(id);
        }
        finally
        {
            _suspendTreeEvents = false;
        }
    }

    // Obsluha kliknutí na sbalení
    private void Left_NodeCollapsed(NodeExpandEventArgs args)
    {
        if (_suspendTreeEvents) return;
        var id = args.NodeData?.Id?.ToString();
        if (string.IsNullOrEmpty(id)) return;

        _suspendTreeEvents = true;
        try
        {
            // Collapsing removes the node and all its descendants from the expanded list and
            // leaves other branches open.
            var toRemove = GetDescendants(id!);
            toRemove.Add(id!);
            _expandedLeft = _expandedLeft.Where(x => !toRemove.Contains(x)).ToArray();
            NavigateFromNodeIdIfHasUrl(id);
        }
        finally
        {
            _suspendTreeEvents = false;
        }
    }

    // Obsluha kliknutí na nejezd na novou linku
    private void Left_NodeSelected(NodeSelectEventArgs args)
    {
        if (_suspendTreeEvents) return;

        var id = args.NodeData?.Id?.ToString();
        if (string.IsNullOrEmpty(id)) return;

        _suspendTreeEvents = true;
        try
        {
            // vždy vyber samotný node
            _selectedLeft = new[] { id };

            // zajisti rozbaleni všech rodičů až ke kořenu
            var chain = GetAncestorsAndSelf(id).ToArray();
            _expandedLeft = chain;

            // navigace zůstává jen pro existující položku menu
            var node = _treeNodes.FirstOrDefault(x => x.Id == id);
            // Only leaf nodes navigate on selection; a node with children just becomes selected
            // and expanded.
            if (node != null && !node.HasChildren && !string.IsNullOrWhiteSpace(node.NavNode_Url))
                NavigateToUrl(node.NavNode_Url);
        }
        finally
        {
            _suspendTreeEvents = false;
        }
    }

    // ===== BIT ALGEBRA =====

    // vrátí index bitu (0..n) pro danou položku
    private static short? GetBit(Item_LeftMenu l)
    {
        // preferuj explicitní parametr
        if (l.UrlParams != null && l.UrlParams.TryGetValue("bit", out var s) && short.TryParse(s, out var bit))
            return bit;

        // fallback: první true z BitMaskUnlimited
        if (l.BitMaskUnlimited != null)
            for (var i = 0; i < l.BitMaskUnlimited.Length; i++)
                if (l.BitMaskUnlimited[i])
                    return (short)i;

        // Reached when there is neither a parseable bit parameter nor any true entry in
        // BitMaskUnlimited; with no bit parameter and a mask of false, false, true, the loop above
        // would have returned 2.
        return null;
    }

    // vrátí index bitu rodiče
    private static short? GetParentBit(Item_LeftMenu l)
    {
        // The parent value must parse as a short; a missing or unparseable value makes the item a
        // main item, since IsSubItem checks only this.
        if (l.UrlParams != null && l.UrlParams.TryGetValue("parent", out var s) && short.TryParse(s, out var bit))
            return bit;
        return null;
    }

    // je podpoložka? (má parent bit)
    private static bool IsSubItem(Item_LeftMenu l)
    {
        // PODPOLOŽKA podle vztahu rodič–potomek v parametrech
        return GetParentBit(l) != null;
    }

    // ====== klik na odkaz listu (interní nebo externí) ======
    private async Task OnNodeLinkClick(NavNode n)
    {
        // A blank URL does nothing; errors from either branch are sent to Sentry and shown as a
        // toast.
        if (string.IsNullOrWhiteSpace(n.NavNode_Url)) return;
        try
        {
            if (IsExternalUrl(n.NavNode_Url))
            {
                await _linkOpener.OpenAsync(n.NavNode_Url);
            }
            else
            {
                _navigationManager.NavigateTo(n.NavNode_Url, forceLoad: false, replace: false);
            }
        }
        catch (Exception ex)
        {
            SentrySdk.CaptureException(ex);
            ShowToast("Chyba", "Nelze otevřít odkaz: " + ex.Message);
        }
    }

    private void NavigateFromNodeIdIfHasUrl(string? id)
    {
        // An id not in the tree, or a node without a URL, leaves the location unchanged.
        var node = _treeNodes.FirstOrDefault(x => x.Id == id);
        if (node == null || string.IsNullOrWhiteSpace(node.NavNode_Url)) return;
        NavigateToUrl(node.NavNode_Url);
    }

    private void NavigateToUrl(string url)
    {
        try
        {
            // External URLs go to window.open with a new tab; that call's task is not awaited, so
            // a failure inside the script does not reach this catch.
            if (IsExternalUrl(url))
                _JSRuntime.InvokeVoidAsync("open", url, "_blank");
            else
                _navigationManager.NavigateTo(url, forceLoad: false, replace: false);
        }
        catch (Exception ex)
        {
            SentrySdk.CaptureException(ex);
            ShowToast("Chyba", "Nelze otevřít odkaz: " + ex.Message);
        }
    }


    private string GetLeftStaticButtonCss(string url)
    {
        // Same suffix match as GetCssClassForLink, with is-active appended to the static left
        // button classes.
        var currentUrl = _navigationManager.Uri.Split('?')[0];
        var isActive = currentUrl.EndsWith(url, StringComparison.OrdinalIgnoreCase);
        return "e-inherit ralign left-static-btn" + (isActive ? " is-active" : "");
    }

    // označuje „potřebné doklady“ – spodní blok v levém menu (Zákazníci atd.)
    // bere z LEFT_MENU_LINKS podle URL / seznamu konkrétních položek
    private static bool IsLowerSectionItem(Item_LeftMenu l)
    {
        // 1) zákazníci
        if (string.Equals(l.Url, "poweruser/", StringComparison.OrdinalIgnoreCase))
            return true;

        // 2) doklady
        return string.Equals(l.Url, "/objednavky/", StringComparison.OrdinalIgnoreCase) ||
               string.Equals(l.Url, "/poptavky/", StringComparison.OrdinalIgnoreCase) ||
               string.Equals(l.Url, "/faktury/", StringComparison.OrdinalIgnoreCase)
               || string.Equals(l.Url, "company-info/", StringComparison.OrdinalIgnoreCase);
    }

    // Uzel stromu v levém menu
    public class NavNode
    {
        /// <summary>
        /// ParentId is the Id of the main node for sub nodes and null for main nodes; Id has the
        /// form b_ followed by the bit.
        /// </summary>
        public string? ParentId { get; set; }
        public bool HasChildren { get; set; }
        public string? NavNode_Url { get; set; }
        public string? PathLower { get; set; }
        public string? CatLower { get; set; }
        /// <summary>
        /// Bit and ParentBit hold the bit numbers from which Id and ParentId were formed.
        /// </summary>
        public short? Bit { get; set; }
        public short? ParentBit { get; set; }
        public string Id { get; set; } = "";
        public string Text { get; set; } = "";
    }
}
