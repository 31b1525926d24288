/*
 * Keeps two kinds of order data: the draft the user is editing and queues of outgoing orders and
 * inquiries. The static members handle the draft. GetActualOrderJSON builds a compact snapshot
 * from products with a nonzero quantity and from the page-state texts,
 * OBJEDNAVKAPOPTAVKA_SaveState stores it in Preferences under "demand_state", and
 * OBJEDNAVKAPOPTAVKA_LoadState writes it back into products and page state. The instance members
 * handle the queues kept in orders.json and inquiry.json in the tasks directory. Each append loads
 * the whole list, adds one entry and rewrites the file. A missing, empty or invalid file is
 * replaced by an empty list.
 */
#pragma warning disable CS0612 // Type or member is obsolete
using System;
using System.IO;
using System.Threading.Tasks;
using System.Linq;
using System.Collections.Generic;
using PRITENIX.ReturnValues;
using PRITENIX.HUB;
using PRITENIX.Log;
using Microsoft.Maui.Storage;
using Newtonsoft.Json;
using Sentry;
using PRITENIX.Paths;

namespace PRITENIX.DATA
{
    /// <summary>
    /// Instance members use the two file paths fixed in the constructor. The static members touch
    /// only Preferences and the objects passed to them.
    /// </summary>
    public class StoreDataService
    {
        /// <summary>
        /// Read only in the constructor, to resolve the tasks directory.
        /// </summary>
        IPathsService _pathsService;
        private readonly GlobalData _globalData;
        /// <summary>
        /// May be null. ACTIVE_ORDER_Clear then returns OK and clears nothing, not even the global
        /// order data.
        /// </summary>
        private readonly IPage_ObjednavkaPoptavkaNabidka_State? _Page_ObjednavkaPoptavkaNabidka_State;
        /// <summary>
        /// Full path of the orders queue file, built once in the constructor. Also used by
        /// SavePoptavka_As_SEND_OrderAsync.
        /// </summary>
        string FILENAME_TASKS_Orders;
        string FILENAME_TASKS_Inquiries;

        /// <summary>
        /// Resets the active draft. Global order and inquiry data are cleared first, then every
        /// text field of the page state is blanked. The requested date is reset and both item lists
        /// are emptied. Returns OK in every path.
        /// </summary>
        public ReturnValue__OK_Error ACTIVE_ORDER_Clear()
        {
            if (_Page_ObjednavkaPoptavkaNabidka_State is null)
            {
                return new() { Result = ResultEnum__OK_Error.OK };
            }

            _globalData.ClearOrderAndInquiry();
            _Page_ObjednavkaPoptavkaNabidka_State.OBJEDNAVKAPOPTAVKA_USER_poznamka = string.Empty;
            _Page_ObjednavkaPoptavkaNabidka_State.OBJEDNAVKAPOPTAVKA_vyjadreniLOGISTIK = string.Empty;
            _Page_ObjednavkaPoptavkaNabidka_State.OBJEDNAVKAPOPTAVKA_vyjadreniLOGISTIKinterni = string.Empty;
            _Page_ObjednavkaPoptavkaNabidka_State.OBJEDNAVKAPOPTAVKA_vyjadreniOZ = string.Empty;
            _Page_ObjednavkaPoptavkaNabidka_State.OBJEDNAVKAPOPTAVKA_vyjadreniOZinterni = string.Empty;
            // Nulled rather than blanked because the field holds a date.
            _Page_ObjednavkaPoptavkaNabidka_State.OBJEDNAVKAPOPTAVKA_datumOZ = null;
            _Page_ObjednavkaPoptavkaNabidka_State.OBJEDNAVKAPOPTAVKA_jmenoOZ = string.Empty;
            _Page_ObjednavkaPoptavkaNabidka_State.OBJEDNAVKAPOPTAVKA_PuvodniPoptavkaCislo = string.Empty;
            _Page_ObjednavkaPoptavkaNabidka_State.OBJEDNAVKAPOPTAVKA_PuvodniObjednavkaCislo = string.Empty;
            // The requested date becomes 14 days from the moment of clearing, time included.
            // Example: cleared on day 1 at 10:00 gives day 15 at 10:00.
            _Page_ObjednavkaPoptavkaNabidka_State.OBJEDNAVKAPOPTAVKA_USER_PozadovaneDatumSplatnosti = DateTime.Now.AddDays(14);
            _Page_ObjednavkaPoptavkaNabidka_State.OBJEDNAVKAPOPTAVKA_List.Clear();
            _Page_ObjednavkaPoptavkaNabidka_State.NABIDKA_List.Clear();
            return new() { Result = ResultEnum__OK_Error.OK };
        }

        /// <summary>
        /// Maps a local order onto the send format. Each line is keyed by its catalog code. The
        /// header fields come from the order and from the active power user and company.
        /// </summary>
        ReturnValue_Property__OK_Error<OBJEDNAVKAPOPTAVKA_SEND_State> Convert_ObjednavkaItem_To_LOGISTIKNEW_ObjednavkaSEND(ObjednavkaItem objednavka_LOCAL)
        {
            OBJEDNAVKAPOPTAVKA_SEND_State _data = new OBJEDNAVKAPOPTAVKA_SEND_State();
            // With no lines, ProductDetails is not assigned here and keeps whatever the send state
            // starts with.
            if (objednavka_LOCAL.Radky != null && objednavka_LOCAL.Radky.Any())
            {
                _data.ProductDetails = new Dictionary<string, OBJEDNAVKAPOPTAVKA_SEND_ProductDetails>();
                foreach (var radek in objednavka_LOCAL.Radky)
                {
                    OBJEDNAVKAPOPTAVKA_SEND_ProductDetails value;

                    // A positive unit price makes the line a purchase. Zero, negative or null
                    // prices make it an offer. A null nullable value compared with > gives false,
                    // so null prices take the offer branch.
                    if (radek.OUTPUT_POHODA_KcJedn > 0)
                    {
                        value = new OBJEDNAVKAPOPTAVKA_SEND_ProductDetails
                        {
                            OBJEDNAVKAPOPTAVKA_popis = radek.Text,
                            OBJEDNAVKAPOPTAVKA_ID_Produktu_POHODA = radek.Product_POHODA_ID,
                            OBJEDNAVKAPOPTAVKA_KOD_Produktu_POHODA = radek.Product_POHODA_Katalog,
                            OBJEDNAVKAPOPTAVKA_poznamka = radek.Polozka_Poznamka_Zakaznik,
                            OBJEDNAVKAPOPTAVKA_Objednat = radek.Mnozstvi,
                            OBJEDNAVKAPOPTAVKA_moje_cena = radek.OUTPUT_POHODA_KcJedn,
                            OBJEDNAVKAPOPTAVKA_pozadovana_cena = radek.Polozka_Pozadovana_Cena,
                            OBJEDNAVKAPOPTAVKA_pozadovana_sleva = radek.Polozka_Pozadovana_Sleva_Procenta,
                            OBJEDNAVKAPOPTAVKA_JEDNOTKA_ZAKLADNI = radek.Jednotka,
                        };
                    }
                    else
                    {
                        // In offer lines both prices are negated and null stays null. Example: a
                        // unit price of -120 is sent as 120 in prodejni_moje_cena.
                        value = new OBJEDNAVKAPOPTAVKA_SEND_ProductDetails
                        {
                            OBJEDNAVKAPOPTAVKA_popis = radek.Text,
                            OBJEDNAVKAPOPTAVKA_ID_Produktu_POHODA = radek.Product_POHODA_ID,
                            OBJEDNAVKAPOPTAVKA_KOD_Produktu_POHODA = radek.Product_POHODA_Katalog,
                            OBJEDNAVKAPOPTAVKA_poznamka = radek.Polozka_Poznamka_Zakaznik,
                            OBJEDNAVKAPOPTAVKA_Nabidnout = radek.Mnozstvi,
                            OBJEDNAVKAPOPTAVKA_prodejni_moje_cena = (radek.OUTPUT_POHODA_KcJedn == null ? null : (-1) * radek.OUTPUT_POHODA_KcJedn),
                            OBJEDNAVKAPOPTAVKA_nabizena_cena = (radek.Polozka_Pozadovana_Cena == null ? null : (-1) * radek.Polozka_Pozadovana_Cena),
                            OBJEDNAVKAPOPTAVKA_JEDNOTKA_ZAKLADNI = radek.Jednotka,
                        };
                    }

                    // Checked after the entry is built. The first line without a catalog code
                    // aborts the whole conversion with an error, and the caller then writes
                    // nothing.
                    if (string.IsNullOrWhiteSpace(radek.Product_POHODA_Katalog))
                    {
                        return new ReturnValue_Property__OK_Error<OBJEDNAVKAPOPTAVKA_SEND_State>() { Result = ResultEnum__OK_Error.ERROR, Message = "Chybí číslo katalogu!" };
                    }

                    // The indexer replaces rather than throws. Two lines with the same catalog
                    // code leave only the later one.
                    _data.ProductDetails[radek.Product_POHODA_Katalog] = value;
                }
            }

            // The null-conditional chain yields null when there is no active power user or
            // company, instead of throwing.
            _data.OBJEDNAVKAPOPTAVKA_ID_PowerUser_POHODA = _globalData?.ACTIVE_PowerUserItem?.PowerUserKey;/*v POHODE */
            _data.OBJEDNAVKAPOPTAVKA_ID_PowerUser_Name = _globalData?.ACTIVE_PowerUserItem?.POHODA_PowerUserID;
            _data.OBJEDNAVKAPOPTAVKA_Email_PowerUser_POHODA = _globalData?.ACTIVE_CompanyItem?.POWERUSER_EMAIL;
            _data.OBJEDNAVKAPOPTAVKA_Email_Firmy_POHODA = _globalData?.ACTIVE_CompanyItem?.Email;
            // If ACTIVE_CompanyItem is null, the whole chain including ToString() short-circuits
            // to null.
            _data.OBJEDNAVKAPOPTAVKA_ID_Firmy_POHODA = _globalData?.ACTIVE_CompanyItem?.POHODA_CUSTOMER_ID.ToString();

            _data.OBJEDNAVKAPOPTAVKA_vytvoreno = DateTime.Now; /* datum vytvořeni objednavky  */
            _data.OBJEDNAVKAPOPTAVKA_poznamka = objednavka_LOCAL.USER_Poznamka; /* poznamka ZAKAZNIKA */
            // A missing requested date is replaced by the conversion time.
            _data.OBJEDNAVKAPOPTAVKA_pozadovaneDatum = objednavka_LOCAL.USER_PozadovaneDatumSplatnosti ?? DateTime.Now; /* datum kdy zakaznik pozaduje dodani */
            _data.OBJEDNAVKAPOPTAVKA_Vyjadreni_OZ = objednavka_LOCAL.OZ_VyjadreniText; /* poznamka OZ */
            _data.OBJEDNAVKAPOPTAVKA_Vyjadreni_OZ_Interni = objednavka_LOCAL.OZ_VyjadreniInterniText; /* poznamka OZ interni pro logistiku */
            _data.OBJEDNAVKAPOPTAVKA_Datum_OZ = objednavka_LOCAL.OZ_DatumVyjadreni; /* datum kdy byla provedeny zmeny */
            _data.OBJEDNAVKAPOPTAVKA_Jmeno_OZ = objednavka_LOCAL.OZ_Jmeno; /* jmeno OZ */
            _data.OBJEDNAVKAPOPTAVKA_Vyjadreni_LOGISTIK = objednavka_LOCAL.LOGISTIK_VyjadreniText; /* poznamka LOGISTIK */
            _data.OBJEDNAVKAPOPTAVKA_Vyjadreni_LOGISTIK_Interni = objednavka_LOCAL.LOGISTIK_VyjadreniInterniText; /* poznamka logistik interni pro PowerUSERa */
            _data.OBJEDNAVKAPOPTAVKA_PuvodniPoptavkaCislo = objednavka_LOCAL.ORDER_PuvodniPoptavkaCislo;
            // A fresh GUID on every call, so converting the same order twice queues two entries
            // with different references. CleanupInquiriesAsync matches entries by this value.
            _data.OBJEDNAVKAPOPTAVKA_reference = Guid.NewGuid(); /* docasny GUID pro synchro, abychom nepouzivali string ID a nemuseli to parsovat */
            _data.OBJEDNAVKAPOPTAVKA_pohodacislo = objednavka_LOCAL.Cislo; /* cislo objednavky z POHODY*/
            // Only this conversion sets a status. The inquiry conversion leaves the send state's
            // initial value.
            _data.OBJEDNAVKAPOPTAVKA_stav = OrderStatus.newOrderLogistik; /* local --> novaobjednavka: NEW*/

            return new() { Result = ResultEnum__OK_Error.OK, OkObject = _data };
        }

        /// <summary>
        /// Same line mapping as the order conversion. The header differs: power-user IDs are null,
        /// every OZ and LOGISTIK text is empty, and the inquiry's own number becomes the
        /// original-inquiry number. The POHODA number and status are not set.
        /// </summary>
        ReturnValue_Property__OK_Error<OBJEDNAVKAPOPTAVKA_SEND_State> Convert_PoptavkaItem_To_ObjednavkaSEND(PoptavkaItem poptavka)
        {
            OBJEDNAVKAPOPTAVKA_SEND_State _data = new OBJEDNAVKAPOPTAVKA_SEND_State();
            if (poptavka.Radky != null && poptavka.Radky.Any())
            {
                _data.ProductDetails = new Dictionary<string, OBJEDNAVKAPOPTAVKA_SEND_ProductDetails>();
                foreach (var radek in poptavka.Radky)
                {
                    OBJEDNAVKAPOPTAVKA_SEND_ProductDetails value;

                    if (radek.OUTPUT_POHODA_KcJedn > 0)
                    {
                        value = new OBJEDNAVKAPOPTAVKA_SEND_ProductDetails
                        {
                            OBJEDNAVKAPOPTAVKA_popis = radek.Text,
                            OBJEDNAVKAPOPTAVKA_ID_Produktu_POHODA = radek.Product_POHODA_ID,
                            OBJEDNAVKAPOPTAVKA_KOD_Produktu_POHODA = radek.Product_POHODA_Katalog,
                            OBJEDNAVKAPOPTAVKA_poznamka = radek.Polozka_Poznamka_Zakaznik,
                            OBJEDNAVKAPOPTAVKA_Objednat = radek.Mnozstvi,
                            OBJEDNAVKAPOPTAVKA_moje_cena = radek.OUTPUT_POHODA_KcJedn,
                            OBJEDNAVKAPOPTAVKA_pozadovana_cena = radek.Polozka_Pozadovana_Cena,
                            OBJEDNAVKAPOPTAVKA_pozadovana_sleva = radek.Polozka_Pozadovana_Sleva_Procenta,
                            OBJEDNAVKAPOPTAVKA_JEDNOTKA_ZAKLADNI = radek.Jednotka,
                        };
                    }
                    else
                    {
                        value = new OBJEDNAVKAPOPTAVKA_SEND_ProductDetails
                        {
                            OBJEDNAVKAPOPTAVKA_popis = radek.Text,
                            OBJEDNAVKAPOPTAVKA_ID_Produktu_POHODA = radek.Product_POHODA_ID,
                            OBJEDNAVKAPOPTAVKA_KOD_Produktu_POHODA = radek.Product_POHODA_Katalog,
                            OBJEDNAVKAPOPTAVKA_poznamka = radek.Polozka_Poznamka_Zakaznik,
                            OBJEDNAVKAPOPTAVKA_Nabidnout = radek.Mnozstvi,
                            OBJEDNAVKAPOPTAVKA_prodejni_moje_cena = (radek.OUTPUT_POHODA_KcJedn == null ? null : (-1) * radek.OUTPUT_POHODA_KcJedn),
                            OBJEDNAVKAPOPTAVKA_nabizena_cena = (radek.Polozka_Pozadovana_Cena == null ? null : (-1) * radek.Polozka_Pozadovana_Cena),
                            OBJEDNAVKAPOPTAVKA_JEDNOTKA_ZAKLADNI = radek.Jednotka,
                        };
                    }



                    if (string.IsNullOrWhiteSpace(radek.Product_POHODA_Katalog))
                    {
                        return new ReturnValue_Property__OK_Error<OBJEDNAVKAPOPTAVKA_SEND_State>() { Result = ResultEnum__OK_Error.ERROR, Message = "Chybí číslo katalogu!" };
                    }

                    _data.ProductDetails[radek.Product_POHODA_Katalog] = value;
                }
            }

            /* nedefinujeme ID PowerUsera protoze POWERUSER vubec nepouziva objednavky */
            _data.OBJEDNAVKAPOPTAVKA_ID_PowerUser_Name = null; /* v POHODE */
            // The remaining fields read the active company. The next line dereferences it
            // directly, so an active company is a precondition of this method.
            _data.OBJEDNAVKAPOPTAVKA_ID_PowerUser_POHODA = null;
            _data.OBJEDNAVKAPOPTAVKA_Email_PowerUser_POHODA = _globalData.ACTIVE_CompanyItem.POWERUSER_EMAIL;
            _data.OBJEDNAVKAPOPTAVKA_Email_Firmy_POHODA = _globalData.ACTIVE_CompanyItem?.Email;
            _data.OBJEDNAVKAPOPTAVKA_ID_Firmy_POHODA = _globalData.ACTIVE_CompanyItem?.POHODA_CUSTOMER_ID.ToString();

            _data.OBJEDNAVKAPOPTAVKA_vytvoreno = DateTime.Now; /* datum vytvořeni objednavky  */
            _data.OBJEDNAVKAPOPTAVKA_poznamka = poptavka.USER_Poznamka; /* poznamka ZAKAZNIKA */
            _data.OBJEDNAVKAPOPTAVKA_pozadovaneDatum = poptavka.USER_PozadovaneDatumSplatnosti ?? DateTime.Now; /* datum kdy zakaznik pozaduje dodani */
            _data.OBJEDNAVKAPOPTAVKA_Vyjadreni_OZ = string.Empty;
            _data.OBJEDNAVKAPOPTAVKA_Vyjadreni_OZ_Interni = string.Empty;
            _data.OBJEDNAVKAPOPTAVKA_Vyjadreni_LOGISTIK = string.Empty;
            _data.OBJEDNAVKAPOPTAVKA_Vyjadreni_LOGISTIK_Interni = string.Empty;
            _data.OBJEDNAVKAPOPTAVKA_PuvodniPoptavkaCislo = poptavka.Cislo;
            _data.OBJEDNAVKAPOPTAVKA_reference = Guid.NewGuid(); /* docasny GUID pro synchro, abychom nepouzivali string ID a nemuseli to parsovat */


            return new() { Result = ResultEnum__OK_Error.OK, OkObject = _data };
        }

        /// <summary>
        /// Both file paths sit in the directory returned by the paths service. They are fixed for
        /// the life of the instance.
        /// </summary>
        public StoreDataService(IPathsService pathsService, GlobalData globalData, IPage_ObjednavkaPoptavkaNabidka_State? page_ObjednavkaPoptavkaNabidka_State)
        {
            _pathsService = pathsService;
            _globalData = globalData;
            _Page_ObjednavkaPoptavkaNabidka_State = page_ObjednavkaPoptavkaNabidka_State;

            FILENAME_TASKS_Orders = Path.Combine(_pathsService.getTASKSDirectory(), "orders.json");
            FILENAME_TASKS_Inquiries = Path.Combine(_pathsService.getTASKSDirectory(), "inquiry.json");
        }

        /// <summary>
        /// Snapshot of the draft stored in Preferences. The one-letter JSON names keep the stored
        /// string short. Renaming one means a previously saved draft loads that field as its
        /// default, because unknown JSON properties are skipped.
        /// </summary>
        public class OBJEDNAVKAPOPTAVKA_State
        {
            [JsonProperty("n")]
            public string OBJEDNAVKAPOPTAVKA_poznamka { get; set; }

            [JsonProperty("d")]
            public DateTime OBJEDNAVKAPOPTAVKA_pozadovaneDatum { get; set; }

            /// <summary>
            /// Keyed by product catalog code, which is matched against each product's Katalog on
            /// load.
            /// </summary>
            [JsonProperty("p")]
            public Dictionary<string, OBJEDNAVKAPOPTAVKA_ProductDetails> ProductDetails { get; set; }

            [JsonProperty("y")]
            public string OBJEDNAVKAPOPTAVKA_Vyjadreni_OZ { get; set; }

            [JsonProperty("w")]
            public string OBJEDNAVKAPOPTAVKA_Vyjadreni_LOGISTIK { get; set; }

            [JsonProperty("a")]
            public string OBJEDNAVKAPOPTAVKA_Vyjadreni_OZ_Interni { get; set; }

            [JsonProperty("b")]
            public string OBJEDNAVKAPOPTAVKA_Vyjadreni_LOGISTIK_Interni { get; set; }

            /* puvodni poptavka */
            [JsonProperty("z")]
            public string OBJEDNAVKAPOPTAVKA_puvodniPoptavka { get; set; }

            /* puvodni objednavka */
            [JsonProperty("x")]
            public string OBJEDNAVKAPOPTAVKA_puvodniObjednavka { get; set; }
        }

        /// <summary>
        /// Per-product part of the draft snapshot. A null price or discount means the product's own
        /// value is kept on load.
        /// </summary>
        public class OBJEDNAVKAPOPTAVKA_ProductDetails
        {
            /// <summary>
            /// Quantity to buy. Restored prices and discount for buying are applied only when this
            /// is positive.
            /// </summary>
            [JsonProperty("o")]
            public int OBJEDNAVKAPOPTAVKA_Objednat { get; set; }

            [JsonProperty("c")]
            public decimal? OBJEDNAVKAPOPTAVKA_pozadovana_cena { get; set; }

            [JsonProperty("s")] /* sleva */
            public decimal? OBJEDNAVKAPOPTAVKA_pozadovana_sleva { get; set; }

            /// <summary>
            /// Quantity offered for sale. Restored regardless of the buying quantity.
            /// </summary>
            [JsonProperty("i")]
            public int OBJEDNAVKAPOPTAVKA_Nabidnout { get; set; }

            [JsonProperty("p")]
            public decimal? OBJEDNAVKAPOPTAVKA_nabizena_cena { get; set; }

            [JsonProperty("n")]
            public string OBJEDNAVKAPOPTAVKA_poznamka { get; set; }

            /// <summary>
            /// Selected unit. Applied on load only if the product lists it among its alternative
            /// units.
            /// </summary>
            [JsonProperty("b")]
            public string OBJEDNAVKAPOPTAVKA_JEDNOTKA_ZVOLENA { get; set; }
        }

        /// <summary>
        /// Persists the draft only while IsOrderInquiryOfferSaveEnabled is true.
        /// OBJEDNAVKAPOPTAVKA_LoadState turns that flag off while it writes restored values into
        /// products, so a call made during that restore only logs.
        /// </summary>
        public static void OBJEDNAVKAPOPTAVKAPOPTAVKA_SaveState(GlobalData _globalData, IPage_ObjednavkaPoptavkaNabidka_State _Page_ObjednavkaPoptavkaNabidka_State)
        {
            if (_globalData.IsOrderInquiryOfferSaveEnabled)
            {
                ReturnValue_Property__OK_Error<OBJEDNAVKAPOPTAVKA_State> _res = GetActualOrderJSON(_globalData, _Page_ObjednavkaPoptavkaNabidka_State);

                // On failure the draft stored earlier stays untouched in Preferences.
                if (_res.Result == ResultEnum__OK_Error.ERROR || _res is null)
                {
                    return;
                }

                string serializedObjednavka = JsonConvert.SerializeObject(_res.OkObject);
                // Replaces the whole stored draft under the key that OBJEDNAVKAPOPTAVKA_LoadState
                // reads.
                Preferences.Set("demand_state", serializedObjednavka);
            }
            else
            {
                L.xM("neuloženo: Vypnuté ukládání objednávky");
            }
        }

        /// <summary>
        /// Builds the draft snapshot. Any exception is sent to Sentry and returned as ERROR with
        /// its message, so the caller can skip saving.
        /// </summary>
        public static ReturnValue_Property__OK_Error<OBJEDNAVKAPOPTAVKA_State> GetActualOrderJSON(GlobalData _globalData, IPage_ObjednavkaPoptavkaNabidka_State _Page_ObjednavkaPoptavkaNabidka_State)
        {
            try
            {
                // Only products with a positive buy or offer quantity and a non-empty catalog code
                // are included. Two such products with the same catalog code make ToDictionary
                // throw, and the result is ERROR. Values equal to their defaults are stored as
                // null. Example: MojeCena 100 and requested price 100 store null, while 90 stores
                // 90. A discount or offer price of 0 also stores null.
                var productDetails = _globalData.Products
                        .Where(p => (p.OBJEDNAVKAPOPTAVKA_Objednat > 0 || p.OBJEDNAVKAPOPTAVKA_Nabidnout > 0))
                        .Where(p => !String.IsNullOrEmpty(p.Katalog))
                        .ToDictionary(
                            p => p.Katalog ?? "",
                            p => new OBJEDNAVKAPOPTAVKA_ProductDetails()
                            {
                                OBJEDNAVKAPOPTAVKA_Objednat = p.OBJEDNAVKAPOPTAVKA_Objednat,
                                OBJEDNAVKAPOPTAVKA_pozadovana_cena = p.OBJEDNAVKAPOPTAVKA_pozadovana_cena == p.MojeCena ? null : p.OBJEDNAVKAPOPTAVKA_pozadovana_cena,
                                OBJEDNAVKAPOPTAVKA_pozadovana_sleva = p.OBJEDNAVKAPOPTAVKA_pozadovana_sleva == 0 ? null : p.OBJEDNAVKAPOPTAVKA_pozadovana_sleva,
                                OBJEDNAVKAPOPTAVKA_Nabidnout = p.OBJEDNAVKAPOPTAVKA_Nabidnout,
                                OBJEDNAVKAPOPTAVKA_nabizena_cena = p.OBJEDNAVKAPOPTAVKA_nabizena_cena == 0 ? null : p.OBJEDNAVKAPOPTAVKA_nabizena_cena,
                                OBJEDNAVKAPOPTAVKA_poznamka = p.OBJEDNAVKAPOPTAVKA_Poznamka,
                                OBJEDNAVKAPOPTAVKA_JEDNOTKA_ZVOLENA = p.SELECTED_Jednotka
                            }
                        );

                // Page-state texts and the original order and inquiry numbers are copied as they
                // are. Nulls are turned into empty strings only on load.
                OBJEDNAVKAPOPTAVKA_State _state = new()
                {
                    OBJEDNAVKAPOPTAVKA_poznamka = _Page_ObjednavkaPoptavkaNabidka_State.OBJEDNAVKAPOPTAVKA_USER_poznamka,
                    OBJEDNAVKAPOPTAVKA_pozadovaneDatum = _Page_ObjednavkaPoptavkaNabidka_State.OBJEDNAVKAPOPTAVKA_USER_PozadovaneDatumSplatnosti,
                    OBJEDNAVKAPOPTAVKA_Vyjadreni_OZ = _Page_ObjednavkaPoptavkaNabidka_State.OBJEDNAVKAPOPTAVKA_vyjadreniOZ,
                    OBJEDNAVKAPOPTAVKA_Vyjadreni_OZ_Interni = _Page_ObjednavkaPoptavkaNabidka_State.OBJEDNAVKAPOPTAVKA_vyjadreniOZinterni,
                    OBJEDNAVKAPOPTAVKA_Vyjadreni_LOGISTIK = _Page_ObjednavkaPoptavkaNabidka_State.OBJEDNAVKAPOPTAVKA_vyjadreniLOGISTIK,
                    OBJEDNAVKAPOPTAVKA_Vyjadreni_LOGISTIK_Interni = _Page_ObjednavkaPoptavkaNabidka_State.OBJEDNAVKAPOPTAVKA_vyjadreniLOGISTIKinterni,
                    OBJEDNAVKAPOPTAVKA_puvodniPoptavka = _Page_ObjednavkaPoptavkaNabidka_State.OBJEDNAVKAPOPTAVKA_PuvodniPoptavkaCislo,
                    OBJEDNAVKAPOPTAVKA_puvodniObjednavka = _Page_ObjednavkaPoptavkaNabidka_State.OBJEDNAVKAPOPTAVKA_PuvodniObjednavkaCislo,
                    ProductDetails = productDetails
                };

                return new ReturnValue_Property__OK_Error<OBJEDNAVKAPOPTAVKA_State>() { Result = ResultEnum__OK_Error.OK, OkObject = _state };
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
                return new ReturnValue_Property__OK_Error<OBJEDNAVKAPOPTAVKA_State>() { Result = ResultEnum__OK_Error.ERROR, Message = ex.Message };
            }
        }

        /// <summary>
        /// Restores the draft saved by OBJEDNAVKAPOPTAVKA_SaveState. Unreadable JSON is ignored and
        /// nothing is restored. Products absent from the snapshot keep their current values, so the
        /// result merges with what is already set. The save flag ends up true in every path.
        /// </summary>
        public static void OBJEDNAVKAPOPTAVKA_LoadState(GlobalData _globalData, IPage_ObjednavkaPoptavkaNabidka_State _Page_ObjednavkaPoptavkaNabidka_State)
        {
            if (Preferences.ContainsKey("demand_state"))
            {
                string serializedState = Preferences.Get("demand_state", string.Empty);
                OBJEDNAVKAPOPTAVKA_State? state = null;
                try
                {
                    state = JsonConvert.DeserializeObject<OBJEDNAVKAPOPTAVKA_State>(serializedState);
                }
                catch
                {
                    //do nothing
                }

                if (state != null)
                {
                    _Page_ObjednavkaPoptavkaNabidka_State.OBJEDNAVKAPOPTAVKA_USER_poznamka = state.OBJEDNAVKAPOPTAVKA_poznamka;
                    // The date is assigned as stored. Page-state texts below replace null with an
                    // empty string.
                    _Page_ObjednavkaPoptavkaNabidka_State.OBJEDNAVKAPOPTAVKA_USER_PozadovaneDatumSplatnosti = state.OBJEDNAVKAPOPTAVKA_pozadovaneDatum;
                    _Page_ObjednavkaPoptavkaNabidka_State.OBJEDNAVKAPOPTAVKA_vyjadreniOZ = state.OBJEDNAVKAPOPTAVKA_Vyjadreni_OZ ?? string.Empty;
                    _Page_ObjednavkaPoptavkaNabidka_State.OBJEDNAVKAPOPTAVKA_vyjadreniOZinterni = state.OBJEDNAVKAPOPTAVKA_Vyjadreni_OZ_Interni ?? string.Empty;

                    _Page_ObjednavkaPoptavkaNabidka_State.OBJEDNAVKAPOPTAVKA_vyjadreniLOGISTIK = state.OBJEDNAVKAPOPTAVKA_Vyjadreni_LOGISTIK ?? string.Empty;
                    _Page_ObjednavkaPoptavkaNabidka_State.OBJEDNAVKAPOPTAVKA_vyjadreniLOGISTIKinterni = state.OBJEDNAVKAPOPTAVKA_Vyjadreni_LOGISTIK_Interni ?? string.Empty;

                    _Page_ObjednavkaPoptavkaNabidka_State.OBJEDNAVKAPOPTAVKA_PuvodniPoptavkaCislo = state.OBJEDNAVKAPOPTAVKA_puvodniPoptavka ?? string.Empty;
                    _Page_ObjednavkaPoptavkaNabidka_State.OBJEDNAVKAPOPTAVKA_PuvodniObjednavkaCislo = state.OBJEDNAVKAPOPTAVKA_puvodniObjednavka ?? string.Empty;

                    // Turned off so that changes to products during the restore do not save a
                    // half-restored draft. The finally block turns it back on even if the loop
                    // throws.
                    _globalData.IsOrderInquiryOfferSaveEnabled = false;
                    try
                    {
                        foreach (var produkt in _globalData.Products)
                        {
                            // If the stored JSON has no "p" member, ProductDetails is null and
                            // this throws. The catch below swallows it and no product is restored.
                            // An exception midway leaves the earlier products already updated.
                            if (produkt.Katalog != null && state.ProductDetails.ContainsKey(produkt.Katalog))
                            {
                                var detail = state.ProductDetails[produkt.Katalog];

                                //zmena jednotky
                                if (produkt.AlternativniJednotky.Contains(detail.OBJEDNAVKAPOPTAVKA_JEDNOTKA_ZVOLENA))
                                    produkt.SELECTED_Jednotka = detail.OBJEDNAVKAPOPTAVKA_JEDNOTKA_ZVOLENA;

                                produkt.OBJEDNAVKAPOPTAVKA_Objednat = detail.OBJEDNAVKAPOPTAVKA_Objednat;

                                if (produkt.OBJEDNAVKAPOPTAVKA_Objednat > 0) /* zboží nabízené ke koupi */
                                {
                                    if (detail.OBJEDNAVKAPOPTAVKA_pozadovana_cena != null)
                                    {
                                        // A null saved price means it equalled MojeCena when
                                        // saved, so the current value stays. The price is written,
                                        // and the request flag set, only when it differs from the
                                        // current one.
                                        if (produkt.OBJEDNAVKAPOPTAVKA_pozadovana_cena != detail.OBJEDNAVKAPOPTAVKA_pozadovana_cena)
                                        {
                                            produkt.OBJEDNAVKAPOPTAVKA_pozadovana_cena = (decimal)detail.OBJEDNAVKAPOPTAVKA_pozadovana_cena;

                                            /* musime nastavit pro ulozeni POZADOVANE CENY */
                                            produkt.OBJEDNAVKAPOPTAVKA_povolit_poptavku = true;
                                        }
                                    }

                                    // A missing discount is restored as 0, the value
                                    // GetActualOrderJSON turns into null.
                                    produkt.OBJEDNAVKAPOPTAVKA_pozadovana_sleva = detail.OBJEDNAVKAPOPTAVKA_pozadovana_sleva ?? 0.0M;
                                }

                                produkt.OBJEDNAVKAPOPTAVKA_Nabidnout = detail.OBJEDNAVKAPOPTAVKA_Nabidnout; /* zboží nabízené k prodeji naší firmou */
                                // The offer price is restored whenever present, regardless of the
                                // offer quantity. The same null and changed-only rules as the
                                // buying price apply.
                                if (detail.OBJEDNAVKAPOPTAVKA_nabizena_cena != null)
                                {
                                    if (produkt.OBJEDNAVKAPOPTAVKA_nabizena_cena != detail.OBJEDNAVKAPOPTAVKA_nabizena_cena)
                                    {
                                        produkt.OBJEDNAVKAPOPTAVKA_nabizena_cena = (decimal)detail.OBJEDNAVKAPOPTAVKA_nabizena_cena;

                                        /* musime nastavit pro ulozeni NABIZENE CENY */
                                        produkt.OBJEDNAVKAPOPTAVKA_povolit_nabidku = true;
                                    }
                                }

                                produkt.OBJEDNAVKAPOPTAVKA_Poznamka = detail.OBJEDNAVKAPOPTAVKA_poznamka ?? string.Empty;

                                // Bits 29 and 28 are set true or false from whether the buy and
                                // offer quantities are positive.
                                produkt.BitFilterUnlimited.Set(29, produkt.OBJEDNAVKAPOPTAVKA_Objednat > 0);
                                produkt.BitFilterUnlimited.Set(28, produkt.OBJEDNAVKAPOPTAVKA_Nabidnout > 0);
                            }
                        }
                    }
                    catch (Exception)
                    {
                        //do nothing
                    }
                    finally
                    {
                        _globalData.IsOrderInquiryOfferSaveEnabled = true;
                    }

                    // Runs once after the loop, and only when a snapshot was parsed.
                    U.LOCAL_OBJEDNAVKAPOPTAVKA_Count__UPDATE(_globalData, _Page_ObjednavkaPoptavkaNabidka_State);
                }
            }

            // Also reached when no draft was stored, so saving is enabled after every call.
            _globalData.IsOrderInquiryOfferSaveEnabled = true;
        }

        /// <summary>
        /// Converts an order and appends it to the orders file. A conversion error is returned
        /// before any file is touched. File or JSON exceptions are sent to Sentry, logged, and
        /// returned as ERROR with the prefixed message.
        /// </summary>
        public async Task<ReturnValue__OK_Error> SaveObjednavka_As_SEND_OrderAsync(ObjednavkaItem item)
        {
            var _res = Convert_ObjednavkaItem_To_LOGISTIKNEW_ObjednavkaSEND(item);
            if (_res.Result == ResultEnum__OK_Error.ERROR)
            {
                return new ReturnValue__OK_Error() { Result = ResultEnum__OK_Error.ERROR, Message = _res.Message };
            }
            // Safe to unwrap, since an OK result from the conversion always carries the object.
            OBJEDNAVKAPOPTAVKA_SEND_State newOrder = _res.OkObject!;

            try
            {
                // Načtení existujících objednávek
                List<OBJEDNAVKAPOPTAVKA_SEND_State> orders = await LoadAsync(FILENAME_TASKS_Orders) ?? new List<OBJEDNAVKAPOPTAVKA_SEND_State>();

                // Přidání nové objednávky do seznamu
                orders.Add(newOrder);

                // Uložení všech objednávek zpět do souboru
                await SaveOrdersAsync(orders);
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
                await L.MAsync("Error during OrderSave: " + ex.Message);
                return new ReturnValue__OK_Error()
                {
                    Result = ResultEnum__OK_Error.ERROR,
                    Message = "Error during OrderSave: " + ex.Message
                };
            }

            return new() { Result = ResultEnum__OK_Error.OK };
        }

        /// <summary>
        /// Converts an inquiry and appends it to the orders file, not the inquiries file. Error
        /// handling is the same as in SaveObjednavka_As_SEND_OrderAsync.
        /// </summary>
        public async Task<ReturnValue__OK_Error> SavePoptavka_As_SEND_OrderAsync(PoptavkaItem item)
        {
            var _res = Convert_PoptavkaItem_To_ObjednavkaSEND(item);
            if (_res.Result == ResultEnum__OK_Error.ERROR)
            {
                return new ReturnValue__OK_Error() { Result = ResultEnum__OK_Error.ERROR, Message = _res.Message };
            }
            OBJEDNAVKAPOPTAVKA_SEND_State newOrder = _res.OkObject!;

            try
            {
                // Načtení existujících objednávek
                List<OBJEDNAVKAPOPTAVKA_SEND_State> orders = await LoadAsync(FILENAME_TASKS_Orders) ?? new List<OBJEDNAVKAPOPTAVKA_SEND_State>();

                // Přidání nové objednávky do seznamu
                orders.Add(newOrder);

                // Uložení všech objednávek zpět do souboru
                await SaveOrdersAsync(orders);
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
                await L.MAsync("Error during OrderSave: " + ex.Message);
                return new ReturnValue__OK_Error()
                {
                    Result = ResultEnum__OK_Error.ERROR,
                    Message = "Error during OrderSave: " + ex.Message
                };
            }

            return new() { Result = ResultEnum__OK_Error.OK };
        }

        /// <summary>
        /// Appends an already built send state to the orders file with the same load-append-rewrite
        /// steps and error handling.
        /// </summary>
        public async Task<ReturnValue__OK_Error> SaveOrderAsync(OBJEDNAVKAPOPTAVKA_SEND_State order)
        {
            try
            {
                // Načtení existujících objednávek
                List<OBJEDNAVKAPOPTAVKA_SEND_State> orders = await LoadAsync(FILENAME_TASKS_Orders) ?? new List<OBJEDNAVKAPOPTAVKA_SEND_State>();

                // Přidání nové objednávky do seznamu
                orders.Add(order);

                // Uložení všech objednávek zpět do souboru
                await SaveOrdersAsync(orders);
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
                await L.MAsync("Error during OrderSave: " + ex.Message);
                return new ReturnValue__OK_Error()
                {
                    Result = ResultEnum__OK_Error.ERROR,
                    Message = "Error during OrderSave: " + ex.Message
                };
            }

            return new() { Result = ResultEnum__OK_Error.OK };
        }

        /// <summary>
        /// Same as SaveOrderAsync, but on the inquiries file and with InquirySave in the error
        /// text.
        /// </summary>
        public async Task<ReturnValue__OK_Error> SaveInquiryAsync(OBJEDNAVKAPOPTAVKA_SEND_State inquiry)
        {
            try
            {
                // Načtení existující poptávky
                List<OBJEDNAVKAPOPTAVKA_SEND_State> inquiries = await LoadAsync(FILENAME_TASKS_Inquiries) ?? new List<OBJEDNAVKAPOPTAVKA_SEND_State>();

                // Přidání nové poptávky do seznamu
                inquiries.Add(inquiry);

                // Uložení všech poptávek zpět do souboru
                await SaveInquiriesAsync(inquiries);
            }
            catch (Exception ex)
            {
                SentrySdk.CaptureException(ex);
                await L.MAsync("Error during InquirySave: " + ex.Message);
                return new ReturnValue__OK_Error()
                {
                    Result = ResultEnum__OK_Error.ERROR,
                    Message = "Error during InquirySave: " + ex.Message
                };
            }

            return new() { Result = ResultEnum__OK_Error.OK };
        }

        /// <summary>
        /// Returns a list in every path shown. A missing or empty file is rewritten as an empty
        /// JSON list, reported to Sentry, and read as empty. Invalid JSON is handled the same way,
        /// and then the only copy of the lost content is the Sentry event's extra data.
        /// </summary>
        private async Task<List<OBJEDNAVKAPOPTAVKA_SEND_State>?> LoadAsync(string sFile)
        {
            if (!File.Exists(sFile))
            {
                await SaveEmptyFileAsync(sFile);

                // Odeslání informace do Sentry
                SendToSentry($"Soubor '{sFile}' neexistoval a byl vytvořen jako prázdný.");
                return new List<OBJEDNAVKAPOPTAVKA_SEND_State>();
            }

            string? serializedOrders = await File.ReadAllTextAsync(sFile);

            if (string.IsNullOrEmpty(serializedOrders))
            {
                await SaveEmptyFileAsync(sFile);

                // Odeslání informace do Sentry
                SendToSentry($"Soubor '{sFile}' byl prázdný a byl nahrazen prázdným seznamem.");
                return new List<OBJEDNAVKAPOPTAVKA_SEND_State>();
            }
            else
            {
                try
                {
                    // Deserialize the JSON back into the list
                    var orders = JsonConvert.DeserializeObject<List<OBJEDNAVKAPOPTAVKA_SEND_State>>(serializedOrders);
                    // A file holding the JSON literal null deserializes to null. It becomes an
                    // empty list without the file being rewritten.
                    return orders ?? new List<OBJEDNAVKAPOPTAVKA_SEND_State>();
                }
                catch (Exception ex)
                {
                    await SaveEmptyFileAsync(sFile);

                    // Odeslání informace do Sentry
                    SendToSentry($"Soubor '{sFile}' obsahoval neplatný JSON a byl nahrazen prázdným seznamem.", new Dictionary<string, string>
                    {
                        { "FileContent", serializedOrders },
                        { "Exception", ex.ToString() }
                    });
                    return new List<OBJEDNAVKAPOPTAVKA_SEND_State>();
                }
            }
        }

        /// <summary>
        /// Writes "[]", the serialized empty list, which every loader here reads back as an empty
        /// list.
        /// </summary>
        private static async Task SaveEmptyFileAsync(string sFile)
        {
            // Create a new empty file with the specified structure
            string serializedEmptyOrders = JsonConvert.SerializeObject(new List<OBJEDNAVKAPOPTAVKA_SEND_State>());

            await File.WriteAllTextAsync(sFile, serializedEmptyOrders);
        }

        /// <summary>
        /// Reports a message with optional extra key-value data to Sentry. A failure to report is
        /// printed to the console and swallowed, so file recovery goes on.
        /// </summary>
        private static void SendToSentry(string message, Dictionary<string, string>? additionalData = null)
        {
            try
            {
                var sentryEvent = new SentryEvent
                {
                    Message = message
                };

                if (additionalData != null)
                {
                    foreach (var kvp in additionalData)
                    {
                        sentryEvent.SetExtra(kvp.Key, kvp.Value);
                    }
                }

                SentrySdk.CaptureEvent(sentryEvent);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Chyba při odesílání do Sentry: {ex.Message}");
            }
        }

        /// <summary>
        /// Overwrites the orders file with the given list.
        /// </summary>
        private async Task SaveOrdersAsync(List<OBJEDNAVKAPOPTAVKA_SEND_State> orders)
        {
            await SaveAllAsync(orders, FILENAME_TASKS_Orders);
        }

        /// <summary>
        /// Overwrites the inquiries file with the given list.
        /// </summary>
        private async Task SaveInquiriesAsync(List<OBJEDNAVKAPOPTAVKA_SEND_State> orders)
        {
            await SaveAllAsync(orders, FILENAME_TASKS_Inquiries);
        }

        /// <summary>
        /// Writes compact JSON. SaveAsync writes indented JSON, and both loaders read either form.
        /// </summary>
        private async Task SaveAllAsync(List<OBJEDNAVKAPOPTAVKA_SEND_State> orders, string sFile)
        {
            /* orders --> JSON */
            var serializedOrders = JsonConvert.SerializeObject(orders);

            await File.WriteAllTextAsync(sFile, serializedOrders);
        }

        /// <summary>
        /// Removes only inquiries whose status is pohodaready and whose reference is not in
        /// validReferences. All other statuses are kept. Example: with references {A}, a
        /// pohodaready inquiry with reference B is dropped, while one with reference A, or any
        /// other status, stays. An empty list drops every pohodaready inquiry. The file is
        /// rewritten only if something was removed.
        /// </summary>
        public async Task CleanupInquiriesAsync(List<Guid> validReferences)
        {
            // Načtení existující poptávky
            var inquiries = await LoadAsync(FILENAME_TASKS_Inquiries) ?? new List<OBJEDNAVKAPOPTAVKA_SEND_State>();

            // Filtrujeme poptávky s odchozím statusem, které mají platná reference a nechat dál ve stavu Odchozí 

            var validInquiries = inquiries
                .Where(order => !(order.OBJEDNAVKAPOPTAVKA_stav == OrderStatus.pohodaready && !validReferences.Contains(order.OBJEDNAVKAPOPTAVKA_reference)))
                .ToList();

            /* POKUD pocet prvku v Serialized VALID INQUIRIES <> pocet prvku v Serialized INQUIRIES */
            if (validInquiries.Count != inquiries.Count)
                await SaveInquiriesAsync(validInquiries);
        }

        /// <summary>
        /// Overwrites the chosen file with items. For send states, items with status HOTOVO are
        /// left out first, so they also disappear from the file. Other types are written
        /// unfiltered. An unknown datatype throws before any write.
        /// </summary>
        public async Task SaveAsync<T>(STOREDATA_DATATYPE datatype, List<T> items)
        {
            if (typeof(T) == typeof(OBJEDNAVKAPOPTAVKA_SEND_State))
            {
                //vyber veskere objednavky, ktere nejsou HOTOVE/DOKONCENE a resit HOTOVE jinde
                items = items
                    .Cast<OBJEDNAVKAPOPTAVKA_SEND_State>()
                    .Where(x => x.OBJEDNAVKAPOPTAVKA_stav != OrderStatus.HOTOVO)
                    .Cast<T>()
                    .ToList();
            }

            string sFile = datatype switch
            {
                STOREDATA_DATATYPE.Orders => FILENAME_TASKS_Orders,
                STOREDATA_DATATYPE.Inquiries => FILENAME_TASKS_Inquiries,
                _ => throw new ArgumentOutOfRangeException(nameof(datatype), datatype, null)
            };

            /* orders --> JSON */
            var serializedOrders = JsonConvert.SerializeObject(items, Formatting.Indented);
            await File.WriteAllTextAsync(sFile, serializedOrders);
        }

        /// <summary>
        /// Unlike the private loader, a missing file gives null and the file is not created.
        /// Invalid JSON is not recovered here: the deserializer's exception reaches the caller.
        /// </summary>
        public async Task<List<T>?> LoadAsync<T>(STOREDATA_DATATYPE datatype)
        {
            string sFile = datatype switch
            {
                STOREDATA_DATATYPE.Orders => FILENAME_TASKS_Orders,
                STOREDATA_DATATYPE.Inquiries => FILENAME_TASKS_Inquiries,
                _ => throw new ArgumentOutOfRangeException(nameof(datatype), datatype, null)
            };

            if (!File.Exists(sFile))
            {
                return null;
            }

            var serializedOrders = await File.ReadAllTextAsync(sFile);
            var ret = JsonConvert.DeserializeObject<List<T>?>(serializedOrders);

            // Send states with status HOTOVO are dropped from the returned list, though they stay
            // in the file until the next write.
            if (typeof(T) == typeof(OBJEDNAVKAPOPTAVKA_SEND_State))
            {
                //vyber veskere objednavky, ktere nejsou HOTOVE/DOKONCENE a resit HOTOVE jinde
                ret = ret
                    .Cast<OBJEDNAVKAPOPTAVKA_SEND_State>()
                    .Where(x => x.OBJEDNAVKAPOPTAVKA_stav != OrderStatus.HOTOVO)
                    .Cast<T>()
                    .ToList();
            }

            return ret;
        }
    }
}
#pragma warning restore CS0612 // Type or member is obsolete
