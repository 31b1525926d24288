/*
 * Models one catalogue product built from a JSON record. It also holds the quantities and prices a
 * user types on the order, demand and offer page. The constructor copies the record with change
 * notifications suppressed, picks the units and the packaging display, and fills a 2048-bit filter
 * mask from menu flags and lookup items taken from the shared GlobalData. The price and quantity
 * setters recompute page-wide totals by summing over every product in GlobalData.Products and
 * write them into the page state object. Most of them then save that state through
 * StoreDataService, so totals are fresh before each save.
 */
using PRITENIX.HUB;
using Sentry;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;

namespace PRITENIX.DATA
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.Linq;
    using System.ComponentModel;
    using PRITENIX.HUB;

    /// <summary>
    /// Each instance reads its siblings through _globalData.Products, so a change on one item
    /// recomputes totals for the whole product list, not just this item.
    /// </summary>
    public class ProductItem : INotifyPropertyChanged
    {
        /// <summary>
        /// Requested discount as a percentage, not a fraction: 10 means ten percent, and the setter
        /// divides it by 100 before applying it.
        /// </summary>
        private decimal _POPTAVKA_pozadovana_sleva;
        private decimal _OBJEDNAVKAPOPTAVKA_nabizena_cena;
        private bool _OBJEDNAVKAPOPTAVKA_povolit_poptavku;
        private bool _OBJEDNAVKAPOPTAVKA_povolit_nabidku;
        /// <summary>
        /// Requested unit price. It is kept in step with the discount field: setting the discount
        /// recomputes it, and setting it resets the discount to zero.
        /// </summary>
        private decimal _POPTAVKA_pozadovana_cena;
        private int _POPTAVKA_Objednat;
        private int _POPTAVKA_Nabidnout;
        private const bool DPHDisabled = true;

        /// <summary>
        /// True only while the constructor runs. NotifyPropertyChanged returns early while it is
        /// set, so the initial copy from JSON raises no PropertyChanged events.
        /// </summary>
        private bool _suppressNotify = false;

        /// <summary>
        /// Both references are assigned once in the constructor. Every total method reads Products
        /// from the first and writes results into the second.
        /// </summary>
        private readonly GlobalData _globalData;
        private readonly IPage_ObjednavkaPoptavkaNabidka_State _Page_ObjednavkaPoptavkaNabidka_State;

        public string POHODA_ProductID { get; set; } = "";
        /// <summary>
        /// Duration text in seconds with an "s" suffix. It stays "0s" unless the constructor finds
        /// Poradi equal to zero and picks a random delay.
        /// </summary>
        public string SparkleDelay { get; set; } = "0s";
        private string _POPTAVKA_Poznamka = string.Empty;

        /// <summary>
        /// Replaced in the constructor by GetProductGroupFromKatalog, which itself falls back to
        /// LOG_A.
        /// </summary>
        public WELROVEL_ProductGroup LOGISTIK_Type { get; set; } = WELROVEL_ProductGroup.LOG_A;

        public List<string> AlternativniJednotky { get; set; } = new();
        public bool EnforcePackMultiples { get; set; } = true;

        /// <summary>
        /// VAT rate stored as a fraction: 0.21 means 21 percent. The offer total multiplies each
        /// group's net sum by (1 + DPH).
        /// </summary>
        public decimal DPH { get; set; } = 0.21m;


        /// <summary>
        /// Sets the discount and derives the requested price from Cena, then recomputes the demand
        /// total and saves the page state. Only a change of value triggers that chain.
        /// </summary>
        public decimal OBJEDNAVKAPOPTAVKA_pozadovana_sleva
        {
            get { return _POPTAVKA_pozadovana_sleva; }
            set
            {
                // A zero discount switches the demand flag off and resets the requested price to
                // MojeCena before the change check. If the discount was already zero, the chain
                // below does not run and only this reset happens.
                if (value == 0)
                {
                    OBJEDNAVKAPOPTAVKA_povolit_poptavku = false;
                    _POPTAVKA_pozadovana_cena = MojeCena;
                }
                if (_POPTAVKA_pozadovana_sleva != value)
                {
                    _POPTAVKA_pozadovana_sleva = value;
                    // Example: Cena 200 and discount 10 give 200 × (1 − 10/100) = 180. A zero
                    // discount recomputes to Cena itself, overwriting the MojeCena reset above.
                    _POPTAVKA_pozadovana_cena = Cena * (1 - _POPTAVKA_pozadovana_sleva / 100m);
                    NotifyPropertyChanged(nameof(OBJEDNAVKAPOPTAVKA_pozadovana_sleva));
                    NotifyPropertyChanged(nameof(OBJEDNAVKAPOPTAVKA_pozadovana_cena));
                    // The total is recomputed before saving so the persisted state already
                    // contains the new demand total.
                    OBJEDNAVKAPOPTAVKA_TotalPrice_demand__UPDATE();
                    StoreDataService.OBJEDNAVKAPOPTAVKAPOPTAVKA_SaveState(_globalData, _Page_ObjednavkaPoptavkaNabidka_State);
                }
            }
        }

        /// <summary>
        /// Offered price for this item. Zero means fall back to the purchase price and switch the
        /// offer flag off.
        /// </summary>
        public decimal OBJEDNAVKAPOPTAVKA_nabizena_cena
        {
            get { return _OBJEDNAVKAPOPTAVKA_nabizena_cena; }
            set
            {
                if (value == 0)
                {
                    OBJEDNAVKAPOPTAVKA_povolit_nabidku = false;
                    // The substitution happens before the change check. Setting zero when the
                    // field already equals CenaNakup therefore changes only the flag. If CenaNakup
                    // is itself zero, the stored price stays zero.
                    value = CenaNakup;
                }
                if (_OBJEDNAVKAPOPTAVKA_nabizena_cena != value)
                {
                    _OBJEDNAVKAPOPTAVKA_nabizena_cena = value;
                    NotifyPropertyChanged(nameof(_OBJEDNAVKAPOPTAVKA_nabizena_cena));
                    // The offer totals depend on every item's offered price, so they are
                    // recomputed here before the state is saved.
                    OBJEDNAVKAPOPTAVKA_TotalPrice_offer__UPDATE();
                    StoreDataService.OBJEDNAVKAPOPTAVKAPOPTAVKA_SaveState(_globalData, _Page_ObjednavkaPoptavkaNabidka_State);
                }
            }
        }

        /// <summary>
        /// The flag setters only notify. They trigger no recomputation and no save; the price
        /// setters clear them when given zero.
        /// </summary>
        public bool OBJEDNAVKAPOPTAVKA_povolit_poptavku
        {
            get { return _OBJEDNAVKAPOPTAVKA_povolit_poptavku; }
            set
            {
                if (_OBJEDNAVKAPOPTAVKA_povolit_poptavku != value)
                {
                    _OBJEDNAVKAPOPTAVKA_povolit_poptavku = value;
                    NotifyPropertyChanged(nameof(OBJEDNAVKAPOPTAVKA_povolit_poptavku));
                }
            }
        }

        public bool OBJEDNAVKAPOPTAVKA_povolit_nabidku
        {
            get { return _OBJEDNAVKAPOPTAVKA_povolit_nabidku; }
            set
            {
                if (_OBJEDNAVKAPOPTAVKA_povolit_nabidku != value)
                {
                    _OBJEDNAVKAPOPTAVKA_povolit_nabidku = value;
                    NotifyPropertyChanged(nameof(OBJEDNAVKAPOPTAVKA_povolit_nabidku));
                }
            }
        }

        /// <summary>
        /// An explicit requested price overrides the percentage, so the discount is reset to zero
        /// whenever a new price is stored. Zero falls back to MojeCena and switches the demand flag
        /// off.
        /// </summary>
        public decimal OBJEDNAVKAPOPTAVKA_pozadovana_cena
        {
            get { return _POPTAVKA_pozadovana_cena; }
            set
            {
                if (value == 0)
                {
                    OBJEDNAVKAPOPTAVKA_povolit_poptavku = false;
                    value = MojeCena;
                }
                if (_POPTAVKA_pozadovana_cena != value)
                {
                    _POPTAVKA_pozadovana_cena = value;
                    // The backing field is written directly so the discount setter's own price
                    // derivation and zero handling do not run and overwrite the price just stored.
                    _POPTAVKA_pozadovana_sleva = 0;
                    NotifyPropertyChanged(nameof(OBJEDNAVKAPOPTAVKA_pozadovana_cena));
                    NotifyPropertyChanged(nameof(OBJEDNAVKAPOPTAVKA_pozadovana_sleva));
                    OBJEDNAVKAPOPTAVKA_TotalPrice_demand__UPDATE();
                    StoreDataService.OBJEDNAVKAPOPTAVKAPOPTAVKA_SaveState(_globalData, _Page_ObjednavkaPoptavkaNabidka_State);
                }
            }
        }

        /// <summary>
        /// A null note is stored as an empty string, so the getter never returns null. A note
        /// change saves the state but recomputes no totals, since no price depends on it.
        /// </summary>
        public string OBJEDNAVKAPOPTAVKA_Poznamka
        {
            get { return _POPTAVKA_Poznamka; }
            set
            {
                if (value == null)
                    value = string.Empty;

                if (_POPTAVKA_Poznamka != value)
                {
                    _POPTAVKA_Poznamka = value;
                    NotifyPropertyChanged(nameof(_POPTAVKA_Poznamka));
                    StoreDataService.OBJEDNAVKAPOPTAVKAPOPTAVKA_SaveState(_globalData, _Page_ObjednavkaPoptavkaNabidka_State);
                }
            }
        }
        /// <summary>
        /// Order quantity. A change recomputes counts, filter bit 29 and all order totals before
        /// notifying and saving.
        /// </summary>
        public int OBJEDNAVKAPOPTAVKA_Objednat
        {
            get { return _POPTAVKA_Objednat; }
            set
            {
                if (_POPTAVKA_Objednat != value)
                {
                    _POPTAVKA_Objednat = value;
                    OBJEDNAVKAPOPTAVKA_UpdatePrice_all();
                    NotifyPropertyChanged(nameof(OBJEDNAVKAPOPTAVKA_Objednat));
                    StoreDataService.OBJEDNAVKAPOPTAVKAPOPTAVKA_SaveState(_globalData, _Page_ObjednavkaPoptavkaNabidka_State);
                }
            }
        }

        /// <summary>
        /// Offer quantity. Unlike the order setter it notifies first, then recomputes bit 28,
        /// counts and offer totals, then saves.
        /// </summary>
        public int OBJEDNAVKAPOPTAVKA_Nabidnout
        {
            get { return _POPTAVKA_Nabidnout; }
            set
            {
                if (_POPTAVKA_Nabidnout != value)
                {
                    _POPTAVKA_Nabidnout = value;
                    NotifyPropertyChanged(nameof(OBJEDNAVKAPOPTAVKA_Nabidnout));
                    NABIDKA_UpdatePrice_all_NAKUP();
                    StoreDataService.OBJEDNAVKAPOPTAVKAPOPTAVKA_SaveState(_globalData, _Page_ObjednavkaPoptavkaNabidka_State);
                }
            }
        }

        /// <summary>
        /// Sums quantity × requested price over all products. Example: 3 × 180 plus 2 × 50 gives
        /// 640. Each call walks the whole product list.
        /// </summary>
        public void OBJEDNAVKAPOPTAVKA_TotalPrice_demand__UPDATE()
        {
            _Page_ObjednavkaPoptavkaNabidka_State.OBJEDNAVKAPOPTAVKA_TotalPrice_demand =
                _globalData.Products.Sum(item => item.OBJEDNAVKAPOPTAVKA_Objednat * item.OBJEDNAVKAPOPTAVKA_pozadovana_cena);
        }

        /// <summary>
        /// Groups products by VAT rate, sums quantity × offered price per group and adds VAT per
        /// group. Example: items at 0.21 summing 1000 and items at 0.12 summing 500 give 1210 + 560
        /// = 1770 gross. The net total below would be 1500.
        /// </summary>
        public void OBJEDNAVKAPOPTAVKA_TotalPrice_offer__UPDATE()
        {
            // VYPOČET DPH
            // jenom pro nabídku
            var groupedByDPH = _globalData.Products
                .GroupBy(item => item.DPH)
                .ToDictionary(
                    group => group.Key,
                    group => group.Sum(item => item.OBJEDNAVKAPOPTAVKA_Nabidnout * item.OBJEDNAVKAPOPTAVKA_nabizena_cena) * (1 + group.Key)
                );

            // An empty product list yields an empty dictionary, and the sum of its values is zero.
            _Page_ObjednavkaPoptavkaNabidka_State.NABIDKA_TotalPriceNakupVAT_offer = groupedByDPH.Values.Sum();

            // Net counterpart of the gross total above, summed over the same quantities and
            // offered prices without VAT.
            _Page_ObjednavkaPoptavkaNabidka_State.NABIDKA_TotalPriceNakup_offer =
                _globalData.Products.Sum(item => item.OBJEDNAVKAPOPTAVKA_Nabidnout * item.OBJEDNAVKAPOPTAVKA_nabizena_cena);
        }

        /// <summary>
        /// Keeps bit 28 of this item's filter mask equal to "has an offer quantity", then refreshes
        /// counts and offer totals. BitFilterUnlimited must already exist, which holds once the
        /// constructor has finished.
        /// </summary>
        public void NABIDKA_UpdatePrice_all_NAKUP()
        {
            if (OBJEDNAVKAPOPTAVKA_Nabidnout == 0)
            {
                BitFilterUnlimited.Set(28, false);
            }
            else
            {
                BitFilterUnlimited.Set(28, true);
            }

            // Counts are refreshed before the totals, and both run before the caller saves the
            // state.
            OBJEDNAVKAPOPTAVKA_CountNakup__UPDATE();

            OBJEDNAVKAPOPTAVKA_TotalPrice_offer__UPDATE();

            // This total uses CenaNakup rather than the offered price. It differs from
            // NABIDKA_TotalPriceNakup_offer whenever a user has changed an item's offered price.
            _Page_ObjednavkaPoptavkaNabidka_State.NABIDKA_TotalPriceNakup =
            _globalData.Products.Sum(item => item.OBJEDNAVKAPOPTAVKA_Nabidnout * item.CenaNakup);

            // Check for any items with a non-zero OBJEDNAVKA_Nabidnout and zero CenaNakup
            _Page_ObjednavkaPoptavkaNabidka_State.NABIDKA_nulova_cena =
                _globalData.Products.Any(item => item.OBJEDNAVKAPOPTAVKA_Nabidnout > 0 && item.CenaNakup == 0);
        }

        /// <summary>
        /// Keeps bit 29 equal to "has an order quantity", refreshes counts and the demand total,
        /// then recomputes the order price and discount totals in one pass.
        /// </summary>
        public void OBJEDNAVKAPOPTAVKA_UpdatePrice_all()
        {
            if (OBJEDNAVKAPOPTAVKA_Objednat == 0)
            {
                BitFilterUnlimited.Set(29, false);
            }
            else
            {
                BitFilterUnlimited.Set(29, true);
            }

            OBJEDNAVKAPOPTAVKA_Count__UPDATE();

            OBJEDNAVKAPOPTAVKA_TotalPrice_demand__UPDATE();

            // Initialize variables for total price and total discount
            decimal totalPrice = 0m;
            // Despite its name, this accumulates quantity × Cena, while totalPrice accumulates
            // quantity × MojeCena.
            decimal totalDiscountedPrice = 0m;

            // Iterate once over the products
            foreach (var item in _globalData.Products)
            {
                int orderQty = item.OBJEDNAVKAPOPTAVKA_Objednat;
                // Skipping zero quantities gives the same sums as adding zero; it only saves work.
                if (orderQty != 0)
                {
                    totalPrice += orderQty * item.MojeCena;
                    totalDiscountedPrice += orderQty * item.Cena;
                }
            }

            // Calculate total discount
            _Page_ObjednavkaPoptavkaNabidka_State.OBJEDNAVKAPOPTAVKA_TotalPrice = totalPrice;
            // Discount equals the sum of quantity × (Cena − MojeCena). Example: quantity 2, Cena
            // 100 and MojeCena 90 give 200 − 180 = 20.
            _Page_ObjednavkaPoptavkaNabidka_State.OBJEDNAVKAPOPTAVKA_Total_Discount = totalDiscountedPrice - totalPrice;

            // Check for any items with a non-zero OBJEDNAVKAPOPTAVKA_Objednat and zero Cena
            _Page_ObjednavkaPoptavkaNabidka_State.OBJEDNAVKAPOPTAVKA_nulova_cena =
                _globalData.Products.Any(item => item.OBJEDNAVKAPOPTAVKA_Objednat > 0 && item.Cena == 0);
        }

        /// <summary>
        /// Called from OBJEDNAVKAPOPTAVKA_UpdatePrice_all before the totals are recomputed.
        /// </summary>
        void OBJEDNAVKAPOPTAVKA_Count__UPDATE()
        {
            U.LOCAL_OBJEDNAVKAPOPTAVKA_Count__UPDATE(_globalData, _Page_ObjednavkaPoptavkaNabidka_State);
        }

        /// <summary>
        /// Called from NABIDKA_UpdatePrice_all_NAKUP before the offer totals are recomputed.
        /// </summary>
        void OBJEDNAVKAPOPTAVKA_CountNakup__UPDATE()
        {
            U.LOCAL_OBJEDNAVKAPOPTAVKA_CountNakup__UPDATE(_globalData, _Page_ObjednavkaPoptavkaNabidka_State);
        }
        /// <summary>
        /// Builds the item from a JSON record. The globalData lookup tables must already be filled,
        /// because the filter mask and the label and usage lists are resolved from them here.
        /// </summary>
        public ProductItem(int bitCount, short bitPosition, GlobalData globalData, ProductItemJSON item, IPage_ObjednavkaPoptavkaNabidka_State Page_ObjednavkaPoptavkaNabidka_State)
        {
            _suppressNotify = true; // <— počáteční nastavení z JSON
            // The finally block clears the suppress flag even when a lookup or file-name parse
            // throws. The exception still leaves the constructor.
            try
            {

                _globalData = globalData;
                _Page_ObjednavkaPoptavkaNabidka_State = Page_ObjednavkaPoptavkaNabidka_State;

            POHODA_ProductID = item.OUTPUT_POHODA_ProductID ?? "";
            pripravek = item.OUTPUT_MERGE_PRIPRAVEK;
            cisloBalicku = item.OUTPUT_MDB_Sortiment_CisBal;
            Cena = item.MDB_Sortiment_ProdejniCena;
            // MojeCena starts equal to Cena, so the order discount total starts at zero and the
            // requested price starts at the list price.
            MojeCena = Cena;
                // Backing field written directly so no totals are computed and no state is saved
                // while the product list is still being built.
                _POPTAVKA_pozadovana_cena = MojeCena;

            Pohoda_IDS_Produktu = item.OUTPUT_POHODA_EXTID;

            // Base unit fallback order: the merged unit, then the POHODA unit, then "ks".
            // Whitespace-only text counts as present because the helper uses IsNullOrEmpty.
            ZAKLADNI_Jednotka = SetZAKLADNI_JEDNOTKA(
                item.OUTPUT_MERGE_JEDNOTKA,     // preferuj OUTPUT_MERGE_JEDNOTKA v ramci LOGISTIC sheetu
                item.OUTPUT_POHODA_MJ);         // typicky NULL. POHODA nemá povinný pole zaznamu o mj. Používá se jenom při fakturaci.


                // A null or zero count per pack shows the packaging text only when that text is
                // non-blank. Otherwise ShowPack keeps its default enum value. Any other count
                // shows count per unit.
                if (item.OUTPUT_MERGE_JEDNOTEK_V_BALENI == null || item.OUTPUT_MERGE_JEDNOTEK_V_BALENI == 0M)
                {
                    if (!string.IsNullOrWhiteSpace(item.OUTPUT_MDB_Sortiment_Baleni))                     // pokud je v MDB vyplněn text balení, zobrazuji ho
                    {
                        ShowPack = ShowPackEnum.Text;
                    }
                }
                else
                {
                    ShowPack = ShowPackEnum.CountPerUnit;
                }

                // jednotky v balení mají vždy default 1
                ZAKLADNICH_JEDNOTEK_v_JEDNOM_BALENI = (item.OUTPUT_MERGE_JEDNOTEK_V_BALENI as decimal?) ?? 1M;


                // For base units other than "ks" the default unit is taken from MDB with the base
                // unit as fallback. For "ks" all three units are equal.
                if (ZAKLADNI_Jednotka != "ks")
                {
                    VYCHOZI_Jednotka = SetZAKLADNI_JEDNOTKA(
                        item.MDB_JednotkaVychozi,       // preferuj výchozí jednotku z MDB
                        ZAKLADNI_Jednotka);             // pokud nema MDB_Sortiment zadanou jednotku -> pouzit základní jednotku


                    SELECTED_Jednotka = VYCHOZI_Jednotka;
                }
                else
                {
                    VYCHOZI_Jednotka = ZAKLADNI_Jednotka;

                    SELECTED_Jednotka = VYCHOZI_Jednotka;

                    // The input record is changed, and this happens before the
                    // GetAlternativniJednotky call below reads the same field, so that call
                    // receives null for "ks" items.
                    item.MDB_JednotkaAlternativni = null;   // vypnu dynamics
                } // if (ZAKLADNI_Jednotka != "ks")


                // PackToBase is assigned only when the call returns true; otherwise it stays null.
                if (C.TryComputePackToBaseGroup(ZAKLADNI_Jednotka, ZAKLADNICH_JEDNOTEK_v_JEDNOM_BALENI, ZAKLADNI_Jednotka, out var dec))
                    PackToBase = dec;

                AlternativniJednotky = C.GetAlternativniJednotky(
                        ZAKLADNI_Jednotka,                                          //  kg
                        VYCHOZI_Jednotka,                                           //  l
                        item.MDB_JednotkaAlternativni,                             //  MDB_Sortiment_string_06 -->  kg =	ztekuceni_kg_na_l,	0,6
                        ZAKLADNICH_JEDNOTEK_v_JEDNOM_BALENI                                      //  5
                );                                                         //  equation = ZAKLADNI_Jednotka → VYCHOZI_Jednotka i.e., kg -> l


                CenaNakup = item.OUTPUT_MERGE_NakupC;
                // Backing field set directly so the offered price starts at the purchase price
                // without saving state.
                _OBJEDNAVKAPOPTAVKA_nabizena_cena = CenaNakup;

                baleni = item.OUTPUT_MDB_Sortiment_Baleni;
                EXTID_MDB = item.OUTPUT_MDB_Sortiment_Pol;

                // stringID gets an empty string for a null catalogue number, while Katalog keeps
                // the null.
                stringID = item.OUTPUT_MERGE_KATALOG ?? "";

                Katalog = item.OUTPUT_MERGE_KATALOG;
                Poznamka1 = item.OUTPUT_MERGE_poznamka1 ?? "";
                Poznamka2 = item.OUTPUT_MERGE_poznamka2 ?? "";
                string01 = item.OUTPUT_MDB_string_01;

                // A blank catalogue number sends an informational message through Sentry and
                // yields LOG_A.
                LOGISTIK_Type = GetProductGroupFromKatalog(Katalog);


                stringJednotka = item.OUTPUT_POHODA_MJ;


                // Urcuje poradi
                Poradi = item.OUTPUT_MERGE_VIP;
                // Example: NextDouble returning 0.5 gives (int)10 + 8 = 18, so SparkleDelay
                // becomes "18s". Items with any other Poradi keep "0s".
                if (Poradi == 0)
                {
                    // Add a random delay to avoid synchronization
                    int randomDelay = (int)(_rnd.NextDouble() * 20) + 8; // Between 8 and 27 seconds
                    SparkleDelay = randomDelay.ToString() + "s";
                }

                // A null component price becomes zero.
                CenaKomponenty = item.OUTPUT_MDB_Sortiment_CenaKomponenty ?? 0; // Use null coalescing operator

                dostupnost = item.OUTPUT_MERGE_DOSTUPNOST;

                id_komponenty = item.OUTPUT_id_komponenta;


                BiologickaFunkcePlnyText = item.OUTPUT_MDB_Pripravky_BioFunP;
                UcinnaLatkaPlnyText = item.OUTPUT_MDB_Pripravky_NazUcLatP;

                Pripravek_KEY = item.OUTPUT_MDB_key_pripravek;

                // oznaceni
                NaplnOznaceniItems_NO_LINQ(item.OUTPUT_MDB_key_pripravek);

                // pouziti
                NaplnPouzitiItems_NO_LINQ(item.OUTPUT_MDB_key_pripravek);


                // BitFilter initialize 
                BitFilterUnlimited = new BitArray(2048); // Create 2048-bit array with all bits set to false


                // 1) Necháme si pracovní pole ohledně vyberu knihovní položkz
                BitFilterUnlimited.Set((int)PRITENIX.FILTER.Clear, true);

                // 2) Pak přidáme filtry podle JSON (pokud json má null - tak beru false)
                if (item.menu01_welrovel == 1) BitFilterUnlimited.Set((int)PRITENIX.FILTER.NOVINKA, true);
                // Only a flag exactly equal to 1 sets its bit. Null or any other value leaves the
                // bit false, and no bit is ever cleared here.
                if (item.menu02_ochrana == 1) BitFilterUnlimited.Set((int)PRITENIX.FILTER.TITLE_SET_PROTECTION, true);
                if (item.menu02_01 == 1) BitFilterUnlimited.Set((int)PRITENIX.FILTER.KNIHOVNA_1_STANDART, true);
                if (item.menu02_02 == 1) BitFilterUnlimited.Set((int)PRITENIX.FILTER.KNIHOVNA_1_MOJE_KATALOGY, true);
                if (item.menu02_03 == 1) BitFilterUnlimited.Set((int)PRITENIX.FILTER.KNIHOVNA_1_PRESONELVED, true);
                if (item.menu02_04 == 1) BitFilterUnlimited.Set((int)PRITENIX.FILTER.KNIHOVNA_1_PRIVATCHEMIE, true);
                if (item.menu02_05 == 1) BitFilterUnlimited.Set((int)PRITENIX.FILTER.KNIHOVNA_1_AGRO, true);
                if (item.menu02_06 == 1) BitFilterUnlimited.Set((int)PRITENIX.FILTER.KNIHOVNA_1_BERNARD, true);
                if (item.menu02_07 == 1) BitFilterUnlimited.Set((int)PRITENIX.FILTER.KNIHOVNA_1_HIM, true);
                if (item.menu02_08 == 1) BitFilterUnlimited.Set((int)PRITENIX.FILTER.KNIHOVNA_1_CALOF, true);
                if (item.menu02_09 == 1) BitFilterUnlimited.Set((int)PRITENIX.FILTER.KNIHOVNA_1_JODIMA, true);
                if (item.menu02_10 == 1) BitFilterUnlimited.Set((int)PRITENIX.FILTER.KNIHOVNA_1_AMINO, true);
                if (item.menu03_balicky == 1) BitFilterUnlimited.Set((int)PRITENIX.FILTER.TITLE_SET_BALICKY, true);
                if (item.menu04_hnojiva == 1) BitFilterUnlimited.Set((int)PRITENIX.FILTER.TITLE_SET_HNOJIVA, true);
                if (item.menu04_01 == 1) BitFilterUnlimited.Set((int)PRITENIX.FILTER.KNIHOVNA_2_LINTREL, true);
                if (item.menu04_02 == 1) BitFilterUnlimited.Set((int)PRITENIX.FILTER.KNIHOVNA_2_NOVONESIS, true);
                if (item.menu05_biostimulanty == 1) BitFilterUnlimited.Set((int)PRITENIX.FILTER.TITLE_SET_BIOSTIMULSNTD, true);
                if (item.menu05_01 == 1) BitFilterUnlimited.Set((int)PRITENIX.FILTER.NASE_BIOSTIMULATORY_COSMOAGRO, true);
                if (item.menu05_02 == 1) BitFilterUnlimited.Set((int)PRITENIX.FILTER.NASE_BIOSTIMULATORY_KFK, true);
                if (item.menu05_03 == 1) BitFilterUnlimited.Set((int)PRITENIX.FILTER.NASE_BIOSTIMULATORY_SUMINOVA, true);
                if (item.menu06_osiva == 1) BitFilterUnlimited.Set((int)PRITENIX.FILTER.TITLE_SET_OSIVA, true);
                if (item.menu06_01 == 1) BitFilterUnlimited.Set((int)PRITENIX.FILTER.NASE_OSIVA_DK, true);
                if (item.menu06_02 == 1) BitFilterUnlimited.Set((int)PRITENIX.FILTER.NASE_OSIVA_ADVANTA_PDC, true);
                if (item.menu06_03 == 1) BitFilterUnlimited.Set((int)PRITENIX.FILTER.NASE_OSIVA_PEPRICE, true);
                if (item.menu06_04 == 1) BitFilterUnlimited.Set((int)PRITENIX.FILTER.NASE_OSIVA_BROUMOV, true);
                if (item.menu07_komodity == 1) BitFilterUnlimited.Set((int)PRITENIX.FILTER.TITLE_SET_KOMODITNE_ZBOZI, true);

                // je skladem = imlicitne all = nemam tedy definovaný
                if (item.OUTPUT_MERGE_VIDITELNOSTZASOBY == 1) BitFilterUnlimited.Set((int)PRITENIX.FILTER.GARDEN_CENTRA_jen_SKLADEM, true);

                // wipo - cisty wipo
                if (item.OUTPUT_MERGE_VIP < 2) BitFilterUnlimited.Set((int)PRITENIX.FILTER.WIPO_neni_wipo, true); 




                    // === VLASTNI
                    this.VyrobceItem = globalData.GetVyrobceById(item.OUTPUT_id_vyrobce);                                     // with bitFILTER
                    // The lookup result is dereferenced directly. Each lookup must return an item,
                    // or a NullReferenceException leaves the constructor, after the finally block
                    // has reset the suppress flag.
                    BitFilterUnlimited.Set((int)VyrobceItem.BitPosition, true);
                    this.FormaItem = globalData.GetFormaById(item.OUTPUT_id_forma);                                           // with bitFILTER
                    BitFilterUnlimited.Set((int)FormaItem.BitPosition, true);
                    this.DrzitelPovoleniItem = globalData.GetDrzitelPovoleniById(item.OUTPUT_id_drzitelpovoleni);             // with bitFILTER
                    BitFilterUnlimited.Set((int)DrzitelPovoleniItem.BitPosition, true);
                    this.RozhodnutiItem = globalData.GetRozhodnutiId(item.OUTPUT_id_stavrozhodnuti);                          // with bitFILTER
                    BitFilterUnlimited.Set((int)RozhodnutiItem.BitPosition, true);


                    // Both lists are always non-null after construction and empty when the ids are
                    // null. A repeated id adds a repeated entry, while setting its bit twice has
                    // no further effect.
                    BiologickaFunkceItems = new List<BiologickaFunkceItem>();
                    if (item.OUTPUT_id_biologickafunkce != null)
                    {
                        foreach (var bioFunId in item.OUTPUT_id_biologickafunkce)                                               // multiple lookup mechanism
                        {
                        var BiologickaFunkce = globalData.GetBiologickaFunkceById(bioFunId);                                   // with bitFILTER
                                BiologickaFunkceItems.Add(BiologickaFunkce);
                                BitFilterUnlimited.Set((int)BiologickaFunkce.BitPosition, true);
                        }
                    }

                    UcinnaLatkaItems = new List<UcinnaLatkaItem>();
                    if (item.OUTPUT_id_ucinnalatka != null)
                    {
                        foreach (var ucinnaId in item.OUTPUT_id_ucinnalatka)                                                    // multiple lookup mechanism
                        {
                            var UcinnaLatkaItem = globalData.GetUcinnaLatkaById(ucinnaId);                                       // with bitFILTER
                            UcinnaLatkaItems.Add(UcinnaLatkaItem);
                            BitFilterUnlimited.Set((int)UcinnaLatkaItem.BitPosition, true);
                        }
                    }


                // Each key is parsed only for its side effect of adding to pdf or images. A
                // malformed name throws out of the constructor.
                if (item.OUTPUT_HDD_FileKeys != null)
                {
                    foreach (var item1 in item.OUTPUT_HDD_FileKeys)
                    {
                        var fileItem = ProcessFileName(item1.OUTPUT_HDD_FileKey);
                    }
                }

            }
            finally
            {
                _suppressNotify = false; // <— konec inicializace
            }

        }

        /// <summary>
        /// Returns the first non-empty argument, or "ks" when both are null or empty, so the result
        /// is never null.
        /// </summary>
        private string SetZAKLADNI_JEDNOTKA(string Pohoda, string MDB)
        {
            if (!string.IsNullOrEmpty(Pohoda))
            {
                return Pohoda;
            }
            if (!string.IsNullOrEmpty(MDB))
            {
                return MDB;
            }
            return "ks";
        }

        /// <summary>
        /// Unlike the method above, this has no "ks" fallback: it returns MDB as given, including
        /// null or empty.
        /// </summary>
        private string SetVYCHOZI_JEDNOTKA(string Pohoda, string MDB)
        {
            if (!string.IsNullOrEmpty(Pohoda))
            {
                return Pohoda;
            }
            return MDB;
        }

        /// <summary>
        /// Example: "80123" gives LOG_B, "4012" gives LOG_C, and "123" or a blank string gives
        /// LOG_A. Only the leading two characters matter.
        /// </summary>
        public WELROVEL_ProductGroup GetProductGroupFromKatalog(string inputString)
        {
            if (string.IsNullOrWhiteSpace(inputString))
            {
                SentrySdk.CaptureMessage("GetProductGroupFromKatalog: prázný vstupní řetezec - očekáváse KATALOG číslo. používám default LOG_A", SentryLevel.Info);
                return WELROVEL_ProductGroup.LOG_A;
            }

            if (inputString.StartsWith("80"))
            {
                return WELROVEL_ProductGroup.LOG_B;
            }

            if (inputString.StartsWith("40"))
            {
                return WELROVEL_ProductGroup.LOG_C;
            }

            return WELROVEL_ProductGroup.LOG_A;
        }

        // nazev souboru: TYP_NAZEV_SEKVENCE_SHA256_MD5.pripona
        public FileItem ProcessFileName(string inputFileName)
        {
            // Example: "dir/ETIKE_label_001_h1_h2.pdf" gives type ETIKE, name label, sequence 001,
            // SHA256 h1, MD5 h2 and extension ".pdf". A name segment containing an underscore
            // produces more than five parts and throws FormatException.
            if (string.IsNullOrWhiteSpace(inputFileName))
            {
                throw new ArgumentException("Vstupní název souboru nesmí být prázdný.", nameof(inputFileName));
            }

            // Directory components are stripped first, so underscores in folder names do not
            // affect the split.
            string fileName = Path.GetFileName(inputFileName);
            string[] parts = fileName.Split('_');
            if (parts.Length != 5)
            {
                throw new FormatException("Název souboru neodpovídá očekávanému formátu.");
            }

            string lastPart = parts[4];
            string md5Content = Path.GetFileNameWithoutExtension(lastPart);
            string extension = Path.GetExtension(lastPart);

            var fileItem = new FileItem
            {
                OriginalName = parts[1],
                FileType = parts[0],
                Sequence = parts[2],
                SHA256 = parts[3],
                MD5Content = md5Content,
                Extension = extension,
                FullFileName = fileName
            };

            // Types other than ETIKE and GALER are returned but stored in neither list.
            switch (fileItem.FileType)
            {
                case "ETIKE":
                    {
                        // The lists are created on first use, so pdf and images stay null for
                        // products without matching files; readers must check for null.
                        if (pdf == null)
                            pdf = new List<FileItem>();
                        pdf.Add(fileItem);
                        break;
                    }
                case "GALER":
                    {
                        if (images == null)
                            images = new List<FileItem>();
                        images.Add(fileItem);
                        break;
                    }
            }

            return fileItem;
        }

        public List<FileItem> pdf { get; set; }
        public List<FileItem> images { get; set; }




        public string stringID { set; get; }                                // dle vzoru WELROVEL_ProductName()

        public string Pohoda_IDS_Produktu { set; get; }                     // SYMBOLY + CARKY "C00003;C01561" - 
        public int EXTID_MDB { set; get; }

        public int Poradi { set; get; }
        public string Poznamka1 { set; get; }
        public string Poznamka2 { set; get; }

        public string stringJednotka { set; get; }
        private string dostupnost;
        public string string01 { set; get; }
        public string ObrazekUrl { set; get; }

        /// <summary>
        /// The constructor writes the backing field directly, so the initial value raises no event;
        /// later changes notify only when the value differs.
        /// </summary>
        public string Dostupnost { get { return dostupnost; } set { if (dostupnost != value) { dostupnost = value; NotifyPropertyChanged(nameof(Dostupnost)); } } }                      // ADAPT z datagridu for UI




        // DRŽITEL POVOLENI

        public DrzitelPovoleniItem DrzitelPovoleniItem { get; set; }
        /// <summary>
        /// Returns an empty string when no holder item is attached.
        /// </summary>
        public string DrzitelPovoleniName
        {
            get { return DrzitelPovoleniItem?.Name ?? string.Empty; }
        }

        public VyrobceItem VyrobceItem { get; set; }
        public FormaItem FormaItem { get; set; }                                    // AC - ADAPT FOR UI
        public string FormaName
        {
            get { return FormaItem?.Name ?? string.Empty; }
        }

        public RozhodnutiItem RozhodnutiItem { get; set; }
        public string FormulacniUprava { get; set; }                                // AC - ADAPT FOR UI


        public List<BiologickaFunkceItem> BiologickaFunkceItems { get; set; }       // AC - ADAPT FOR UI
        /// <summary>
        /// BiologickaFunkceItems is non-null after construction, so this works; an empty list
        /// yields an empty string.
        /// </summary>
        public string BioFunkceText => string.Join(", ", BiologickaFunkceItems.Select(b => b.Code));    // AC - ADAPT FOR UI

        /// <summary>
        /// Returns an empty string until NaplnKomponenty has filled KomponentaItems with at least
        /// one product.
        /// </summary>
        public string GetKomponentaItemsText()
        {
            if (KomponentaItems == null || !KomponentaItems.Any())
            {
                return string.Empty; // Return empty string if no items are present
            }

            return string.Join(", ", KomponentaItems.Select(item => item.Pripravek + " " + item.Baleni));
        }

        public string BiologickaFunkcePlnyText { get; set; }                              // POZOR RENDER PODMINKY NA NULL



        public List<UcinnaLatkaItem> UcinnaLatkaItems { get; set; }                 // AC - ADAPT FOR UI

        public string UcinnaLatkaPlnyText { get; set; }                              // POZOR RENDER PODMINKY NA NULL
        public string Pripravek_KEY { get; set; }

        public List<PlodinaItem> PlodinaItems { get; set; }                         // AC - ADAPT FOR UI
        public List<SkodlivyCinitelItem> SkodliviCiniteleItems { get; set; }        // AC - ADAPT FOR UI

        public List<int> id_komponenty { get; set; }

        public ShowPackEnum ShowPack { get; set; }  //pohoda a mdb mohou být v konfliktu

        public FilterOptions Filters { get; set; }      // do AC - ADAPT FOR UI


        public string Davkovani { get; set; }  // AC - ADAPT FOR UI (autopatch by VS)
        public string OchrannaLhuta { get; set; }

        public int Skladem { get; set; }   // AC - ADAPT FOR UI (autopatch by VS)

        private string _jednotka;
        /// <summary>
        /// Null is stored as "ks", but the change check compares the raw value, so assigning null
        /// while the field is still null leaves it null.
        /// </summary>
        public string ZAKLADNI_Jednotka
        {
            get => _jednotka;
            set
            {
                if (_jednotka != value)
                {
                    _jednotka = value ?? "ks";
                    NotifyPropertyChanged(nameof(ZAKLADNI_Jednotka));
                }
            }

        } // AC - ADAPT FOR UI (autopatch by VS)


        private string _VychoziJednotka;
        public string VYCHOZI_Jednotka
        {
            get => _VychoziJednotka;
            set
            {
                if (_VychoziJednotka != value)
                {
                    _VychoziJednotka = value ?? "ks";
                    NotifyPropertyChanged(nameof(VYCHOZI_Jednotka));
                }
            }
        }  // AC - ADAPT FOR UI (autopatch by VS)


        private string _selectedJednotka;
        /// <summary>
        /// Unlike the two unit properties above, this one stores null as given.
        /// </summary>
        public string SELECTED_Jednotka
        {
            get => _selectedJednotka;
            set
            {
                if (_selectedJednotka != value)
                {
                    _selectedJednotka = value;
                    NotifyPropertyChanged(nameof(SELECTED_Jednotka));
                }
            }
        }  // AC - ADAPT FOR UI (autopatch by VS)

        public decimal? PackToBase { get; set; }

        // "ZAKLADNI_balení v AGRO pojetí"                              int-03                  / kolikrat se zapocítava castecnecno mnozstvi


        private decimal? _pocetJednotekVBaleni;
        /// <summary>
        /// The setter turns null into 1, so the getter returns null only before the first
        /// assignment. Zero is stored as zero.
        /// </summary>
        public decimal? ZAKLADNICH_JEDNOTEK_v_JEDNOM_BALENI // AC - ADAPT FOR UI (autopatch by VS)
        {
            get => _pocetJednotekVBaleni;
            set
            {
                // null je 1 - jedna jednotka v baleni, uchova tedy integritu
                var normalized = value ?? 1m;
                if (_pocetJednotekVBaleni != normalized)
                {
                    _pocetJednotekVBaleni = normalized;
                    NotifyPropertyChanged(nameof(ZAKLADNICH_JEDNOTEK_v_JEDNOM_BALENI));
                }
            }
        }

        public int? QtyScale { get; set; }

        private string katalog;
        /// <summary>
        /// Název katalogu z MDB datadbáze.
        /// </summary>
        public string Katalog
        {
            get => katalog;
            set
            {
                if (katalog != value)
                {
                    katalog = value;
                    NotifyPropertyChanged(nameof(Katalog));
                }
            }
        }


        private string baleni;       // "balení v AGRO pojetí"                               varchar-50
        /// <summary>
        /// zabalení v nejmensí distribuční jednotce v textové podobě. dáno z MDB - je POUZE DISPLAY TEXT!
        /// </summary>
        public string Baleni
        {
            get { return baleni; }
            set
            {
                if (baleni != value)
                {
                    baleni = value;
                    NotifyPropertyChanged(nameof(Baleni));
                }
            }
        }

        private string cisloBalicku;      //     64_metlicka_hobby        (text)         unikátní číslo pro každý produkt
        /// <summary>
        ///     64_metlicka_hobby        (text)         unikátní číslo pro každý produkt
        /// </summary>
        public string CisloBalicku
        {
            get { return cisloBalicku; }
            set
            {
                if (cisloBalicku != value)
                {
                    cisloBalicku = value;
                    NotifyPropertyChanged(nameof(CisloBalicku));
                }
            }
        }

        private string pripravek;         // "mluvici jmeno produktu                              varchar-50"
        /// <summary>
        /// Mluvící jméno produktu
        /// </summary>
        public string Pripravek
        {
            get { return pripravek; }
            set
            {
                if (pripravek != value)
                {
                    pripravek = value;
                    NotifyPropertyChanged(nameof(Pripravek));
                }
            }
        }


        public ulong BitFilter00 { set; get; }


        /// <summary>
        /// Cena is the base for the requested discount and for the order discount total; MojeCena
        /// is the price summed into the order total.
        /// </summary>
        public decimal Cena { set; get; }
        public decimal MojeCena { set; get; }
        /// <summary>
        /// CenaNakup is the fallback for the offered price and the price in
        /// NABIDKA_TotalPriceNakup.
        /// </summary>
        public decimal CenaNakup { set; get; }

        public decimal CenaKomponenty { set; get; }

        public int KusuvBaleni { set; get; }

        public event PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged unless the constructor is still running.
        /// </summary>
        private void NotifyPropertyChanged(string propertyName)
        {
            if (_suppressNotify) return;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public ObservableCollection<ProductItem> KomponentaItems { get; set; }
        /// <summary>
        /// Without components this shows the product's own name and packaging; with components it
        /// joins each component's name and packaging.
        /// </summary>
        public string KomponentaDisplayText
        {
            get
            {
                if (KomponentaItems == null || !KomponentaItems.Any())
                {
                    return Pripravek + " " + Baleni;
                }

                return string.Join(", ", KomponentaItems.Select(item => item.Pripravek + " " + item.Baleni));
            }
        }

        public string OBJEDNAVKA_DisplayText
        {
            get
            {
                // Without components this returns just the name, with null turned into an empty
                // string; packaging is shown separately by OBJEDNAVKA_DisplayBaleni.
                if (KomponentaItems == null || !KomponentaItems.Any())
                {
                    return Pripravek ?? "";
                }
                return string.Join(", ", KomponentaItems.Select(item => item.Pripravek + " " + item.Baleni));
            }
        }

        public string OBJEDNAVKA_DisplayBaleni
        {
            get
            {
                // Items with components show no packaging line because the component text above
                // already includes each packaging.
                if (KomponentaItems == null || !KomponentaItems.Any())
                {
                    return Baleni ?? "";
                }
                return "";
            }
        }

        public ObservableCollection<PouzitiItem> PouzitiItems { get; set; }         // AC - ADAPT FOR UI
        public ObservableCollection<OznaceniItem>? OznaceniItems { get; set; }        // AC - ADAPT FOR UI

        public BitArray BitFilterUnlimited { get; set; }

        /// <summary>
        /// For each label entry, attaches the usages filtered by the same product key and the
        /// entry's crop. The entries are dereferenced directly, so the lookup must not return null
        /// elements.
        /// </summary>
        public void NaplnOznaceniItems_NO_LINQ(string mdbSortimentKeyPripravek)
        {
            IReadOnlyList<OznaceniItem?> list = _globalData.LookupOznaceni(mdbSortimentKeyPripravek);
            var tempList = new List<OznaceniItem>(list.Count);

            foreach (var item in list)
            {
                item.PouzitiItems = new ObservableCollection<PouzitiItem>(_globalData.LookupPouzitiByKeyPlodina(mdbSortimentKeyPripravek, item.MDB_OZNACENI_PLODINA));
                tempList.Add(item);
            }

            OznaceniItems = new ObservableCollection<OznaceniItem>(tempList);
        }


        public void NaplnPouzitiItems_NO_LINQ(string mdbSortimentKeyPripravek)
        {
            // Replaces the whole collection, so any earlier subscriber to the old collection sees
            // no further changes.
            PouzitiItems = new ObservableCollection<PouzitiItem>(_globalData.LookupPouzitiByKey(mdbSortimentKeyPripravek));

        }


        /// <summary>
        /// Must run after all products exist, because components are other ProductItem instances
        /// matched by EXTID_MDB. The constructor does not call it, so KomponentaItems stays null
        /// until then.
        /// </summary>
        public void NaplnKomponenty(ObservableCollection<ProductItem> vsechnyProdukty)
        {
            if (id_komponenty == null || !id_komponenty.Any())
            {
                KomponentaItems = new ObservableCollection<ProductItem>();
                return;
            }

            // Results follow the order of vsechnyProdukty, not of id_komponenty. Unknown ids are
            // skipped, and a repeated id does not repeat a product.
            var komponentaList = vsechnyProdukty
                .Where(product => id_komponenty.Contains(product.EXTID_MDB))
                .ToList();

            KomponentaItems = new ObservableCollection<ProductItem>(komponentaList);
        }

        // AC ADAPT FOR UI - TRI RADKY FOR LABEL iN Expedice

        public (string text1, string text2, string text3) GetFilterTexts()
        {
            // BALICKY
            if (IsAnySet(BitFilterUnlimited,
                    (int)FILTER.TITLE_SET_BALICKY))
            {
                // The checks run in order and the first match wins: a package item is labelled as
                // a package even when its osiva or commodity bits are also set.
                return (
                    text1: string.IsNullOrWhiteSpace(KomponentaDisplayText) ? Pripravek : KomponentaDisplayText,
                    text2: "balíček",
                    text3: null
                );
            }

            // OSIVA
            if (IsAnySet(BitFilterUnlimited,
                    (int)FILTER.TITLE_SET_OSIVA,
                    (int)FILTER.NASE_OSIVA_DK,
                    (int)FILTER.NASE_OSIVA_ADVANTA_PDC,
                    (int)FILTER.NASE_OSIVA_PEPRICE,
                    (int)FILTER.NASE_OSIVA_BROUMOV))
            {
                // Seed items show name, producer and packaging, and text2 is null when no producer
                // is attached.
                return (
                    text1: Pripravek,
                    text2: VyrobceItem?.Name,
                    text3: Baleni
                );
            }

            // KOMODITY
            if (IsAnySet(BitFilterUnlimited,
                    (int)FILTER.TITLE_SET_KOMODITNE_ZBOZI))
            {
                string text1, text2, text3 = null;
                // Splits at the first dash. Example: "Wheat - food grade" gives "Wheat" and "food
                // grade". Without a dash text2 is null. Pripravek must not be null here.
                int dash = Pripravek.IndexOf('-');
                if (dash >= 0)
                {
                    text1 = Pripravek.Substring(0, dash).Trim();
                    text2 = Pripravek.Substring(dash + 1).Trim();
                }
                else
                {
                    text1 = Pripravek.Trim();
                    text2 = null;
                }
                return (text1, text2, text3);
            }

            // MOZNOST "BALENI"
            string text4 = null;
            // Other items show name plus packaging. Example: CountPerUnit with 5 and "kg" gives
            // "Balení 5 kg" with a non-breaking space. Any other ShowPack value leaves text2 null.
            switch (ShowPack)
            {
                case ShowPackEnum.CountPerUnit:
                    {
                        text4 = FormatPack(ZAKLADNICH_JEDNOTEK_v_JEDNOM_BALENI, ZAKLADNI_Jednotka);
                        break;
                    }
                case ShowPackEnum.Text:
                    {
                        text4 = Baleni;
                        break;
                    }
            }
            return (text1: Pripravek, text2: text4, text3: null);
        }

        // text1
        public string GetText1() => GetFilterTexts().text1;

        // text2
        public string GetText2() => GetFilterTexts().text2;

        // text3
        public string GetText3() => GetFilterTexts().text3;


        /// <summary>
        /// Positions outside the array are ignored rather than throwing, and an empty positions
        /// list returns false.
        /// </summary>
        static bool IsAnySet(BitArray bits, params int[] positions)
        {
            foreach (var pos in positions)
            {
                if (pos >= 0 && pos < bits.Length && bits[pos])
                    return true;
            }
            return false;
        }

        // heleper - formatuje pokud je to realne mozne
        static string FormatPack(object count, string unit)
        {
            // Returns an empty string when QtyHelpers.TryGetDecimal cannot read the count, for
            // example when it is null.
            if (!QtyHelpers.TryGetDecimal(count, out var dec))
                return string.Empty;

            // G29 drops trailing zeros, so 5.000 prints as "5". The decimal separator follows the
            // current culture, so 2.5 prints as "2,5" under a comma culture.
            string formattedCount = dec.ToString("G29", CultureInfo.CurrentCulture);
            string nbsp = "\u00A0";
            string unitPart = string.IsNullOrWhiteSpace(unit) ? "" : nbsp + unit;

            return $"Balení {formattedCount}{unitPart}";
        }

        /// <summary>
        /// One static instance is shared by all products, so items built in quick succession draw
        /// successive values rather than each creating a fresh generator.
        /// </summary>
        static readonly Random _rnd = new Random();
    }


}
