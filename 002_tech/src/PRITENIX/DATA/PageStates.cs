/*
 * Page state objects that the views bind to. Interfaces describe what each page exposes: two
 * header rows from IPage_default_info_base, then either products with search, filtering and
 * selection, or documents of a given item type. Page_State_Base implements change notification
 * once through Set, and Page_Product_State and Page_List_State<T> hold the shared fields, so most
 * page classes add nothing beyond their interface. The basket state stores lines, staff statements
 * and totals that other code computes and assigns; every property written through Set raises
 * PropertyChanged, and nothing here recalculates anything.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace PRITENIX.DATA
{
    /// <summary>Header texts of a page (from welrovel_appsettings_all.json) and its top panel.</summary>
    public interface IPage_default_info_base
    {
        /// <summary>
        /// Page_State_Base starts both rows null and the top panel visible.
        /// </summary>
        string InfoRow1 { get; set; }
        string InfoRow2 { get; set; }
        bool IsTopPanelVisible { get; set; }
    }

    /// <summary>State of a product page: its products, the filtered ones, search and selection.</summary>
    public interface IPage_default_product_base : IPage_default_info_base
    {
        /// <summary>
        /// LIST_ProductItems holds the page's products and LIST_FilteredProductItems the filtered
        /// subset; both start null in Page_Product_State, so they must be assigned before code
        /// enumerates them.
        /// </summary>
        bool IsFooterPanelVisible { get; set; }
        string SearchText { get; set; }
        ObservableCollection<ProductItem> LIST_ProductItems { get; set; }
        ObservableCollection<ProductItem> LIST_FilteredProductItems { get; set; }
        ProductItem SELECTED_ProductItem { get; set; }
    }

    /// <summary>State of a document list page.</summary>
    public interface IPage_list_base<T> : IPage_default_info_base
    {
        /// <summary>
        /// Repeats the footer and search members of the product base, so list pages, which don't
        /// derive from it, expose them as well.
        /// </summary>
        bool IsFooterPanelVisible { get; set; }
        string SearchText { get; set; }
        ObservableCollection<T> LIST_Items { get; set; }
        ObservableCollection<T> LIST_FilteredItems { get; set; }
        T SELECTED_Item { get; set; }
    }

    /// <summary>Filters chosen on a page: any-of values per field, and yes/no per field.</summary>
    public class FilterResult
    {
        /// <summary>
        /// Keys use the default ordinal, case-sensitive string comparison, and both dictionaries
        /// start empty, not null.
        /// </summary>
        public Dictionary<string, List<string>> OrFilters { get; set; } = new();
        public Dictionary<string, bool?> AndFilters { get; set; } = new();
    }

    public interface IPage_WelrovelCzechGold_State : IPage_default_product_base { }
    public interface IPage_OchranaRostlin_State : IPage_default_product_base { }
    public interface IPage_Hnojiva_State : IPage_default_product_base { }
    public interface IPage_Biostimulanty_State : IPage_default_product_base { }
    public interface IPage_Osiva_State : IPage_default_product_base { }
    public interface IPage_Komodity_State : IPage_default_product_base { }
    public interface IPage_DlePouziti_State : IPage_default_product_base { }
    public interface IPage_Novinky_State : IPage_default_product_base { }
    public interface IPage_Akce_State : IPage_default_product_base { }
    /// <summary>
    /// Adds a second selection, kept apart from SELECTED_ProductItem.
    /// </summary>
    public interface IPage_Balicky_State : IPage_default_product_base { ProductItem SELECTED_KomponentaItem { get; set; } }
    /// <summary>
    /// The implementing class exposes FilterResult as a plain auto-property, with no change
    /// notification.
    /// </summary>
    public interface IPage_Doporucujeme_State : IPage_default_product_base { FilterResult FilterResult { get; set; } }
    public interface IPage_Faktury_State : IPage_list_base<FakturaItem> { }
    public interface IPage_Objednavky_State : IPage_list_base<ObjednavkaItem> { }
    public interface IPage_Poptavky_State : IPage_list_base<PoptavkaItem> { FilterResult FilterResult { get; set; } }
    /// <summary>
    /// Only this page interface extends INotifyPropertyChanged itself; Page_State_Base supplies the
    /// event.
    /// </summary>
    public interface IPage_MojeFirma_State : IPage_default_info_base, INotifyPropertyChanged { string TextovaAdresa { get; set; } }
    public interface IPage_WelrovelCzech_State : IPage_default_info_base { }
    public interface IPage_Admin_State { }
    /// <summary>
    /// Does not extend IPage_default_info_base, yet Page_PowerUser_State still has the header rows
    /// through Page_State_Base.
    /// </summary>
    public interface IPage_PowerUser_State
    {
        string SearchText { get; set; }
        ObservableCollection<CompanyItem> LIST_FilteredItems { get; set; }
    }

    /// <summary>Base of the page states: every setter that changes a value raises PropertyChanged.</summary>
    public abstract class Page_State_Base : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Compares with EqualityComparer&lt;T&gt;.Default and returns before assigning when the
        /// values are equal, so no event fires for an equal string ("a" set to "a") or for the same
        /// collection instance. ObservableCollection compares by reference, so adding items to it
        /// raises no PropertyChanged here, only its own CollectionChanged. The field is written
        /// before the event, so handlers read the new value, and CallerMemberName makes name the
        /// property's name when Set is called from a setter.
        /// </summary>
        protected void Set<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return;
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        private string _infoRow1, _infoRow2;
        /// <summary>
        /// The top panel starts visible; the header rows start null.
        /// </summary>
        private bool _isTopPanelVisible = true;
        public string InfoRow1 { get => _infoRow1; set => Set(ref _infoRow1, value); }
        public string InfoRow2 { get => _infoRow2; set => Set(ref _infoRow2, value); }
        public bool IsTopPanelVisible { get => _isTopPanelVisible; set => Set(ref _isTopPanelVisible, value); }
    }

    public abstract class Page_Product_State : Page_State_Base, IPage_default_product_base
    {
        /// <summary>
        /// The footer starts visible and SearchText empty rather than null; the lists and the
        /// selection start null.
        /// </summary>
        private bool _isFooterPanelVisible = true;
        private string _searchText = "";
        private ObservableCollection<ProductItem> _items, _filtered;
        private ProductItem _selected;
        public bool IsFooterPanelVisible { get => _isFooterPanelVisible; set => Set(ref _isFooterPanelVisible, value); }
        public string SearchText { get => _searchText; set => Set(ref _searchText, value); }
        public ObservableCollection<ProductItem> LIST_ProductItems { get => _items; set => Set(ref _items, value); }
        public ObservableCollection<ProductItem> LIST_FilteredProductItems { get => _filtered; set => Set(ref _filtered, value); }
        public ProductItem SELECTED_ProductItem { get => _selected; set => Set(ref _selected, value); }
    }

    /// <summary>
    /// Same shape as Page_Product_State, generic over the document item; only stored values live
    /// here, no filtering logic.
    /// </summary>
    public abstract class Page_List_State<T> : Page_State_Base, IPage_list_base<T>
    {
        private bool _isFooterPanelVisible = true;
        private string _searchText = "";
        private ObservableCollection<T> _items, _filtered;
        private T _selected;
        public bool IsFooterPanelVisible { get => _isFooterPanelVisible; set => Set(ref _isFooterPanelVisible, value); }
        public string SearchText { get => _searchText; set => Set(ref _searchText, value); }
        public ObservableCollection<T> LIST_Items { get => _items; set => Set(ref _items, value); }
        public ObservableCollection<T> LIST_FilteredItems { get => _filtered; set => Set(ref _filtered, value); }
        public T SELECTED_Item { get => _selected; set => Set(ref _selected, value); }
    }

    public class Page_WelrovelCzechGold_State : Page_Product_State, IPage_WelrovelCzechGold_State { }
    public class Page_OchranaRostlin_State : Page_Product_State, IPage_OchranaRostlin_State { }
    public class Page_Hnojiva_State : Page_Product_State, IPage_Hnojiva_State { }
    public class Page_Biostimulanty_State : Page_Product_State, IPage_Biostimulanty_State { }
    public class Page_Osiva_State : Page_Product_State, IPage_Osiva_State { }
    public class Page_Komodity_State : Page_Product_State, IPage_Komodity_State { }
    public class Page_DlePouziti_State : Page_Product_State, IPage_DlePouziti_State { }
    public class Page_Novinky_State : Page_Product_State, IPage_Novinky_State { }
    public class Page_Akce_State : Page_Product_State, IPage_Akce_State { }
    public class Page_Balicky_State : Page_Product_State, IPage_Balicky_State
    {
        private ProductItem _komponenta;
        public ProductItem SELECTED_KomponentaItem { get => _komponenta; set => Set(ref _komponenta, value); }
    }
    public class Page_Doporucujeme_State : Page_Product_State, IPage_Doporucujeme_State
    {
        /// <summary>
        /// Replacing FilterResult, or changing its dictionaries, raises no PropertyChanged, so
        /// views bound to it are not notified.
        /// </summary>
        public FilterResult FilterResult { get; set; } = new();
    }
    public class Page_Faktury_State : Page_List_State<FakturaItem>, IPage_Faktury_State { }
    public class Page_Objednavky_State : Page_List_State<ObjednavkaItem>, IPage_Objednavky_State { }
    public class Page_Poptavky_State : Page_List_State<PoptavkaItem>, IPage_Poptavky_State
    {
        /// <summary>
        /// As in Page_Doporucujeme_State, changes to FilterResult are not notified.
        /// </summary>
        public FilterResult FilterResult { get; set; } = new();
    }
    public class Page_MojeFirma_State : Page_State_Base, IPage_MojeFirma_State
    {
        private string _textovaAdresa;
        public string TextovaAdresa { get => _textovaAdresa; set => Set(ref _textovaAdresa, value); }
    }
    public class Page_WelrovelCzech_State : Page_State_Base, IPage_WelrovelCzech_State { }
    /// <summary>
    /// Its interface is empty, so only the header members inherited from the base are available.
    /// </summary>
    public class Page_Admin_State : Page_State_Base, IPage_Admin_State { }
    public class Page_PowerUser_State : Page_State_Base, IPage_PowerUser_State
    {
        private string _searchText = "";
        private ObservableCollection<CompanyItem> _filtered;
        public string SearchText { get => _searchText; set => Set(ref _searchText, value); }
        public ObservableCollection<CompanyItem> LIST_FilteredItems { get => _filtered; set => Set(ref _filtered, value); }
    }

    /// <summary>The basket: order/inquiry lines, offer lines, their totals and the staff statements.</summary>
    public class Page_ObjednavkaPoptavkaNabidka_State : Page_State_Base, IPage_ObjednavkaPoptavkaNabidka_State
    {
        /// <summary>
        /// Both line lists start as empty collections, unlike the product pages' lists, so the
        /// basket can be enumerated and added to right away.
        /// </summary>
        private ObservableCollection<ProductItem> _list = new(), _nabidkaList = new();
        private ProductItem _selected, _nabidkaSelected;
        /// <summary>
        /// Defaults to 14 days after the moment the state is created, in local time: created on day
        /// 1 at 10:00, it holds day 15 at 10:00; it is not recalculated later.
        /// </summary>
        private DateTime _datum = DateTime.Now.AddDays(14);
        /// <summary>
        /// Null until assigned; unlike the requested date it has no default.
        /// </summary>
        private DateTime? _datumOZ;
        /// <summary>
        /// All text fields start as empty strings.
        /// </summary>
        private string _poznamka = "", _vyjadreniOZ = "", _vyjadreniOZinterni = "", _jmenoOZ = "", _vyjadreniLOGISTIK = "", _vyjadreniLOGISTIKinterni = "", _puvodniPoptavka = "", _puvodniObjednavka = "";
        private int _count, _countNakup;
        private bool _nulovaCena, _nabidkaNulovaCena;
        /// <summary>
        /// Totals start at 0 and only change when assigned, not when lines in the lists change.
        /// </summary>
        private decimal _total, _totalVAT, _discount, _totalVATMy, _totalDemand, _totalVATDemand;
        private decimal _nTotal, _nTotalVAT, _nTotalMy, _nTotalVATMy, _nTotalOffer, _nTotalVATOffer;

        /// <summary>
        /// Replacing a list raises PropertyChanged; changing its contents raises only the
        /// collection's own CollectionChanged and leaves the counts and totals untouched.
        /// </summary>
        public ObservableCollection<ProductItem> OBJEDNAVKAPOPTAVKA_List { get => _list; set => Set(ref _list, value); }
        public ObservableCollection<ProductItem> NABIDKA_List { get => _nabidkaList; set => Set(ref _nabidkaList, value); }
        public ProductItem OBJEDNAVKAPOPTAVKA_SELECTED_Item { get => _selected; set => Set(ref _selected, value); }
        public ProductItem NABIDKA_SELECTED_Item { get => _nabidkaSelected; set => Set(ref _nabidkaSelected, value); }
        public DateTime OBJEDNAVKAPOPTAVKA_USER_PozadovaneDatumSplatnosti { get => _datum; set => Set(ref _datum, value); }
        public string OBJEDNAVKAPOPTAVKA_USER_poznamka { get => _poznamka; set => Set(ref _poznamka, value); }
        public string OBJEDNAVKAPOPTAVKA_vyjadreniOZ { get => _vyjadreniOZ; set => Set(ref _vyjadreniOZ, value); }
        public string OBJEDNAVKAPOPTAVKA_vyjadreniOZinterni { get => _vyjadreniOZinterni; set => Set(ref _vyjadreniOZinterni, value); }
        public string OBJEDNAVKAPOPTAVKA_jmenoOZ { get => _jmenoOZ; set => Set(ref _jmenoOZ, value); }
        public DateTime? OBJEDNAVKAPOPTAVKA_datumOZ { get => _datumOZ; set => Set(ref _datumOZ, value); }
        public string OBJEDNAVKAPOPTAVKA_vyjadreniLOGISTIK { get => _vyjadreniLOGISTIK; set => Set(ref _vyjadreniLOGISTIK, value); }
        public string OBJEDNAVKAPOPTAVKA_vyjadreniLOGISTIKinterni { get => _vyjadreniLOGISTIKinterni; set => Set(ref _vyjadreniLOGISTIKinterni, value); }
        public string OBJEDNAVKAPOPTAVKA_PuvodniPoptavkaCislo { get => _puvodniPoptavka; set => Set(ref _puvodniPoptavka, value); }
        public string OBJEDNAVKAPOPTAVKA_PuvodniObjednavkaCislo { get => _puvodniObjednavka; set => Set(ref _puvodniObjednavka, value); }
        /// <summary>
        /// A stored count, assigned along with the totals; it is not derived from
        /// OBJEDNAVKAPOPTAVKA_List.Count.
        /// </summary>
        public int OBJEDNAVKAPOPTAVKA_Count { get => _count; set => Set(ref _count, value); }
        public bool OBJEDNAVKAPOPTAVKA_nulova_cena { get => _nulovaCena; set => Set(ref _nulovaCena, value); }
        public decimal OBJEDNAVKAPOPTAVKA_TotalPrice { get => _total; set => Set(ref _total, value); }
        public decimal OBJEDNAVKAPOPTAVKA_TotalPriceVAT { get => _totalVAT; set => Set(ref _totalVAT, value); }
        public decimal OBJEDNAVKAPOPTAVKA_Total_Discount { get => _discount; set => Set(ref _discount, value); }
        public decimal OBJEDNAVKAPOPTAVKA_TotalPriceVAT_MyPrice { get => _totalVATMy; set => Set(ref _totalVATMy, value); }
        public decimal OBJEDNAVKAPOPTAVKA_TotalPrice_demand { get => _totalDemand; set => Set(ref _totalDemand, value); }
        public decimal OBJEDNAVKAPOPTAVKA_TotalPriceVAT_demand { get => _totalVATDemand; set => Set(ref _totalVATDemand, value); }
        /// <summary>
        /// The NABIDKA count and totals are set independently of the order/inquiry ones above; most
        /// come in pairs whose names differ by VAT.
        /// </summary>
        public int NABIDKA_CountNakup { get => _countNakup; set => Set(ref _countNakup, value); }
        public bool NABIDKA_nulova_cena { get => _nabidkaNulovaCena; set => Set(ref _nabidkaNulovaCena, value); }
        public decimal NABIDKA_TotalPriceNakup { get => _nTotal; set => Set(ref _nTotal, value); }
        public decimal NABIDKA_TotalPriceNakupVAT { get => _nTotalVAT; set => Set(ref _nTotalVAT, value); }
        public decimal NABIDKA_TotalPriceNakup_MyPrice { get => _nTotalMy; set => Set(ref _nTotalMy, value); }
        public decimal NABIDKA_TotalPriceVATNakup_MyPrice { get => _nTotalVATMy; set => Set(ref _nTotalVATMy, value); }
        public decimal NABIDKA_TotalPriceNakup_offer { get => _nTotalOffer; set => Set(ref _nTotalOffer, value); }
        public decimal NABIDKA_TotalPriceNakupVAT_offer { get => _nTotalVATOffer; set => Set(ref _nTotalVATOffer, value); }
    }
}
