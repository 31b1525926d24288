using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace PRITENIX.DATA
{
    /// <summary>
    /// Shared state for the order/inquiry (OBJEDNAVKAPOPTAVKA) and quote (NABIDKA) pages. Because
    /// it extends INotifyPropertyChanged, an implementer must raise PropertyChanged from each
    /// setter, or bound pages will not see the new value. ObservableCollection reports items added
    /// or removed, but assigning a whole new list is reported only through PropertyChanged. The
    /// selected items and datumOZ are nullable, so readers must handle null. The two static
    /// readonly limits belong to the interface itself, so they are read through the interface name
    /// and cannot differ between implementations.
    /// </summary>
    public interface
        IPage_ObjednavkaPoptavkaNabidka_State : IPage_default_info_base, INotifyPropertyChanged
    {
        //Blazor  - OBJEDNAVKA/POPTAVKA
        ObservableCollection<ProductItem> OBJEDNAVKAPOPTAVKA_List { get; set; }
        //Blazor  - Nabidka
        ObservableCollection<ProductItem> NABIDKA_List { get; set; }
        //Blazor  - OBJEDNAVKA/POPTAVKA
        ProductItem? OBJEDNAVKAPOPTAVKA_SELECTED_Item { get; set; }
        //Blazor  - Nabidka
        ProductItem? NABIDKA_SELECTED_Item { get; set; }
        // Blazor - OBJEDNAVKA/POPTAVKA
        DateTime OBJEDNAVKAPOPTAVKA_USER_PozadovaneDatumSplatnosti { get; set; }
        // Blazor - OBJEDNAVKA/POPTAVKA
        string OBJEDNAVKAPOPTAVKA_USER_poznamka { get; set; }
        // Blazor - OBJEDNAVKA/POPTAVKA
        string OBJEDNAVKAPOPTAVKA_vyjadreniOZ { get; set; }
        // Blazor - OBJEDNAVKA/POPTAVKA
        string OBJEDNAVKAPOPTAVKA_vyjadreniOZinterni { get; set; }
        // Blazor - OBJEDNAVKA/POPTAVKA
        string OBJEDNAVKAPOPTAVKA_jmenoOZ { get; set; }
        // Blazor - OBJEDNAVKA/POPTAVKA
        DateTime? OBJEDNAVKAPOPTAVKA_datumOZ { get; set; }
        // Blazor - OBJEDNAVKA/POPTAVKA
        string OBJEDNAVKAPOPTAVKA_vyjadreniLOGISTIK { get; set; }
        // Blazor - OBJEDNAVKA/POPTAVKA
        string OBJEDNAVKAPOPTAVKA_vyjadreniLOGISTIKinterni { get; set; }
        // Blazor - OBJEDNAVKA/POPTAVKA
        string OBJEDNAVKAPOPTAVKA_PuvodniPoptavkaCislo { get; set; }
        // Blazor - OBJEDNAVKA/POPTAVKA
        string OBJEDNAVKAPOPTAVKA_PuvodniObjednavkaCislo { get; set; }
        // Blazor - OBJEDNAVKA/POPTAVKA
        int OBJEDNAVKAPOPTAVKA_Count { get; set; }
        // Blazor - OBJEDNAVKA/POPTAVKA
        bool OBJEDNAVKAPOPTAVKA_nulova_cena { get; set; }
        // Blazor - OBJEDNAVKA/POPTAVKA
        decimal OBJEDNAVKAPOPTAVKA_TotalPrice { get; set; }
        // Blazor - OBJEDNAVKA/POPTAVKA
        decimal OBJEDNAVKAPOPTAVKA_TotalPriceVAT { get; set; }
        // Blazor - OBJEDNAVKA/POPTAVKA
        decimal OBJEDNAVKAPOPTAVKA_Total_Discount { get; set; }
        // Blazor - OBJEDNAVKA/POPTAVKA
        decimal OBJEDNAVKAPOPTAVKA_TotalPriceVAT_MyPrice { get; set; }
        // Blazor - OBJEDNAVKA/POPTAVKA
        decimal OBJEDNAVKAPOPTAVKA_TotalPrice_demand { get; set; }
        // Blazor - OBJEDNAVKA/POPTAVKA
        decimal OBJEDNAVKAPOPTAVKA_TotalPriceVAT_demand { get; set; }
        // Blazor - NABIDKA
        int NABIDKA_CountNakup { get; set; }
        // Blazor - NABIDKA
        bool NABIDKA_nulova_cena { get; set; }
        // Blazor - NABIDKA
        decimal NABIDKA_TotalPriceNakup { get; set; }
        // Blazor - NABIDKA
        decimal NABIDKA_TotalPriceNakupVAT { get; set; }
        // Blazor - NABIDKA
        decimal NABIDKA_TotalPriceNakup_MyPrice { get; set; }
        // Blazor - NABIDKA
        decimal NABIDKA_TotalPriceVATNakup_MyPrice { get; set; }
        // Blazor - NABIDKA
        decimal NABIDKA_TotalPriceNakup_offer { get; set; }
        // Blazor - NABIDKA
        decimal NABIDKA_TotalPriceNakupVAT_offer { get; set; }
        // Blazor - NABIDKA
        public static readonly decimal PriceAdjustmentPercentageMax = 0.3M;
        // Blazor - NABIDKA
        public static readonly decimal PriceAdjustmentPercentageMin = 0.3M;
    }
}
