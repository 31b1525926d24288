/*
 * Holds the record types read from JSON and the item types built from them. Each *JSON class
 * mirrors a stored record, and its item subclass is filled by JsonCopy, which serializes the
 * record with Newtonsoft.Json and populates the item from that text. Only members with matching
 * names are carried over, and nested objects come back as new instances. CompanyItem then turns
 * its order and inquiry lists into ObjednavkaItem and PoptavkaItem collections. The item classes
 * add alias properties that read and write the inherited OUTPUT_ members, so no value is stored
 * twice.
 */
using Newtonsoft.Json;
using System.Collections.ObjectModel;

namespace PRITENIX.DATA
{
    /// <summary>Workflow state of an order as the back-end keeps it.</summary>
    public enum StavObjednavky_GLOBAL
    {
        /// <summary>
        /// Members take the values 0 upward in declaration order, so inserting or reordering one
        /// shifts any state stored as a number.
        /// </summary>
        processing, OZ_Ceka_na_vyjadreni_Od_OZ, OZ_Potvrzena_CekaNaVyjadreniLOGISTIKA, OZ_Odmitnuta, LOGISTIK_Odmitnuta,
        objednavka_potvrzena_poptavkujicim, objednavka_odmitnuta_poptavkujicim, objednavka_potvrzena_logistikem, objednavka_odmitnuta_logistikem
    }

    /// <summary>Workflow state of an inquiry as the back-end keeps it.</summary>
    public enum StavPoptavky_GLOBAL
    {
        /// <summary>
        /// OZ_Odmitnuta and OZ_odmitnuta differ only by case but are separate members, with the
        /// values 3 and 4.
        /// </summary>
        processing, OZ_nova_ceka_na_vyjadreni, OZ_schvalena_ceka_na_odsouhlaseni, OZ_Odmitnuta, OZ_odmitnuta,
        ZAK_ceka_na_rozhodnuti, ZAK_Objednano, ZAK_Odmitnuto, ZAK_prijata, ZAK_zrusena
    }

    /// <summary>
    /// A property of this type that is never set holds its first member (value 0), so a record
    /// without a statement reads as schvaleno.
    /// </summary>
    public enum OZ_Stav { schvaleno, zamitnuto, odmitnuto, Zamitnuta }
    public enum LOGISTIK_Stav { schvaleno, zamitnuto, Zamitnuta }
    /// <summary>
    /// An unset value reads as posledni_stav_byla_schvalena, the member with value 0.
    /// </summary>
    public enum Customer_Stav { posledni_stav_byla_schvalena, posledni_stav_byla_odmitnuta }

    /// <summary>
    /// The copy runs through a full JSON string, so its cost grows with the record's nested lists.
    /// Target members the source lacks keep their current values, and members without a setter are
    /// skipped.
    /// </summary>
    internal static class JsonCopy
    {
        /// <summary>Copies every member of a file record onto the item built from it (same names).</summary>
        public static void Into(object source, object target) => JsonConvert.PopulateObject(JsonConvert.SerializeObject(source), target);
    }

    public class UserItem
    {
        public string Email { get; set; }
        public string USER_KEY { get; set; }
    }

    /// <summary>A power user (sales rep / logistics) with the companies he looks after (welrovel_poweruser_&lt;KEY&gt;.json).</summary>
    public class PowerUserItemJSON
    {
        public string OUTPUT_POHODA_PowerUserKey { get; set; }
        public string OUTPUT_POHODA_PowerUserID { get; set; }
        public string OUTPUT_POHODA_Name { get; set; }
        public string OUTPUT_POHODA_Email { get; set; }
        public bool OUTPUT_POHODA_IsOZ { get; set; }
        public bool OUTPUT_POHODA_IsLogistik_A { get; set; }
        public bool OUTPUT_POHODA_IsLogistik_B { get; set; }
        public bool OUTPUT_POHODA_IsLogistik_C { get; set; }
        public List<CompanyItemJSON> OUTPUT_POHODA_Companies { get; set; }
    }

    /// <summary>
    /// Copies only the scalar fields of the record, leaving the company list behind; a null record
    /// throws while the properties are initialized.
    /// </summary>
    public class PowerUserItem(PowerUserItemJSON j)
    {
        public string PowerUserKey { get; set; } = j.OUTPUT_POHODA_PowerUserKey;
        public string POHODA_PowerUserID { get; set; } = j.OUTPUT_POHODA_PowerUserID;
        public string Name { get; set; } = j.OUTPUT_POHODA_Name;
        public string Email { get; set; } = j.OUTPUT_POHODA_Email;
        public bool IsOZ { get; set; } = j.OUTPUT_POHODA_IsOZ;
        public bool IsLogistik_A { get; set; } = j.OUTPUT_POHODA_IsLogistik_A;
        public bool IsLogistik_B { get; set; } = j.OUTPUT_POHODA_IsLogistik_B;
        public bool IsLogistik_C { get; set; } = j.OUTPUT_POHODA_IsLogistik_C;
    }

    /// <summary>A customer company with its price list and documents (welrovel_company_&lt;KEY&gt;.json, welrovel_user_&lt;KEY&gt;.json).</summary>
    public class CompanyItemJSON
    {
        public int OUTPUT_POHODA_CUSTOMER_ID { get; set; }
        public string OUTPUT_POHODA_COMPANY_KEY { get; set; }
        public string OUTPUT_POHODA_USER_KEY { get; set; }
        public string OUTPUT_POHODA_Firma { get; set; }
        public string OUTPUT_POHODA_Jmeno { get; set; }
        public string OUTPUT_POHODA_Ulice { get; set; }
        public string OUTPUT_POHODA_Obec { get; set; }
        public string OUTPUT_POHODA_PSC { get; set; }
        public string OUTPUT_POHODA_IC { get; set; }
        public string OUTPUT_POHODA_DIC { get; set; }
        public string OUTPUT_POHODA_Email { get; set; }
        public string OUTPUT_POHODA_POWERUSER_EMAIL { get; set; }
        public string OUTPUT_POHODA_IndiPodm { get; set; }
        public bool OUTPUT_POHODA_IsUserAceessEnabled { get; set; }
        public DateTime? OUTPUT_POHODA_DatumPosledniAktivity { get; set; }
        public int OUTPUT_POHODA_OBJ_OZ_TODO { get; set; }
        public int OUTPUT_POHODA_OBJ_LOGA_TODO { get; set; }
        public int OUTPUT_POHODA_OBJ_LOGB_TODO { get; set; }
        public int OUTPUT_POHODA_OBJ_LOGC_TODO { get; set; }
        public int OUTPUT_POHODA_POP_OZ_TODO { get; set; }
        public int OUTPUT_POHODA_POP_ZAKAZNIK_TODO { get; set; }
        public DateTime? OUTPUT_POHODA_OBJ_OZ_FIRST { get; set; }
        public DateTime? OUTPUT_POHODA_OBJ_LA_FIRST { get; set; }
        public DateTime? OUTPUT_POHODA_OBJ_LB_FIRST { get; set; }
        public DateTime? OUTPUT_POHODA_OBJ_LC_FIRST { get; set; }
        public DateTime? OUTPUT_POHODA_POP_OZ_FIRST { get; set; }
        public DateTime? OUTPUT_POHODA_POP_ZAK_FIRST { get; set; }
        public List<CenyItemJSON> OUTPUT_POHODA_Prices { get; set; }
        public List<ObjednavkaItemJSON> OUTPUT_POHODA_Objednavky { get; set; }
        public List<PoptavkaItemJSON> OUTPUT_POHODA_Poptavky { get; set; }
        public List<FakturaItem> OUTPUT_POHODA_Faktury { get; set; }
    }

    public class CompanyItem : CompanyItemJSON
    {
        /// <summary>
        /// The members are copied first, so the alias properties below already return the record's
        /// values once the collections are built.
        /// </summary>
        public CompanyItem(CompanyItemJSON json, bool bOnline, GlobalData globalData)
        {
            JsonCopy.Into(json, this);
            // A missing list becomes an empty collection. The items are built from the source
            // record's lists, not from the copies JsonCopy placed in OUTPUT_POHODA_Objednavky and
            // OUTPUT_POHODA_Poptavky, so edits to these collections do not reach those members.
            Objednavky = new(json.OUTPUT_POHODA_Objednavky?.Select(o => new ObjednavkaItem(o, globalData)) ?? []);
            Poptavky = new(json.OUTPUT_POHODA_Poptavky?.Select(p => new PoptavkaItem(p, globalData)) ?? []);
            // Unlike the two lines above, this uses this object's own copied list. The collection
            // gets its own list, but it holds the same FakturaItem objects as
            // OUTPUT_POHODA_Faktury, so a change to an invoice shows in both, while adding or
            // removing one does not.
            Faktury = new(OUTPUT_POHODA_Faktury ?? []);
        }

        /// <summary>
        /// Each alias has no field of its own. A write through COMPANY_KEY, for example, lands in
        /// OUTPUT_POHODA_COMPANY_KEY and is serialized under both names.
        /// </summary>
        public int POHODA_CUSTOMER_ID { get => OUTPUT_POHODA_CUSTOMER_ID; set => OUTPUT_POHODA_CUSTOMER_ID = value; }
        public string COMPANY_KEY { get => OUTPUT_POHODA_COMPANY_KEY; set => OUTPUT_POHODA_COMPANY_KEY = value; }
        public string Firma { get => OUTPUT_POHODA_Firma; set => OUTPUT_POHODA_Firma = value; }
        public string Jmeno { get => OUTPUT_POHODA_Jmeno; set => OUTPUT_POHODA_Jmeno = value; }
        public string Ulice { get => OUTPUT_POHODA_Ulice; set => OUTPUT_POHODA_Ulice = value; }
        public string Obec { get => OUTPUT_POHODA_Obec; set => OUTPUT_POHODA_Obec = value; }
        public string PSC { get => OUTPUT_POHODA_PSC; set => OUTPUT_POHODA_PSC = value; }
        public string IC { get => OUTPUT_POHODA_IC; set => OUTPUT_POHODA_IC = value; }
        public string DIC { get => OUTPUT_POHODA_DIC; set => OUTPUT_POHODA_DIC = value; }
        public string Email { get => OUTPUT_POHODA_Email; set => OUTPUT_POHODA_Email = value; }
        public string POWERUSER_EMAIL { get => OUTPUT_POHODA_POWERUSER_EMAIL; set => OUTPUT_POHODA_POWERUSER_EMAIL = value; }
        /// <summary>Internal note of the sales rep about the company.</summary>
        public string IndiPodm { get => OUTPUT_POHODA_IndiPodm; set => OUTPUT_POHODA_IndiPodm = value; }
        /// <summary>
        /// Read-only aliases: these values can change only through their OUTPUT_ members.
        /// </summary>
        public bool IsUserAceessEnabled => OUTPUT_POHODA_IsUserAceessEnabled;
        public DateTime? DatumPosledniAktivity => OUTPUT_POHODA_DatumPosledniAktivity;
        public int OBJ_OZ_TODO => OUTPUT_POHODA_OBJ_OZ_TODO;
        /// <summary>The oldest date something waits for; null when nothing waits.</summary>
        public DateTime? SortKey_TodoEarliestDate => new[] { OUTPUT_POHODA_OBJ_OZ_FIRST, OUTPUT_POHODA_OBJ_LA_FIRST, OUTPUT_POHODA_OBJ_LB_FIRST,
            OUTPUT_POHODA_OBJ_LC_FIRST, OUTPUT_POHODA_POP_OZ_FIRST, OUTPUT_POHODA_POP_ZAK_FIRST }.Min();

        /// <summary>
        /// Filled once by the constructor and not kept in step with the OUTPUT_ lists afterwards.
        /// </summary>
        public ObservableCollection<ObjednavkaItem> Objednavky { get; set; }
        public ObservableCollection<PoptavkaItem> Poptavky { get; set; }
        public ObservableCollection<FakturaItem> Faktury { get; set; }
    }

    /// <summary>A document row; a price of 0 or less marks an offered (sold to us) row.</summary>
    public class ObjednavkaRadekItem
    {
        public string Product_POHODA_ID { get; set; }
        public string Product_POHODA_Katalog { get; set; }
        public string Text { get; set; }
        public int Mnozstvi { get; set; }
        public string Jednotka { get; set; }
        /// <summary>
        /// Only the unit price is nullable. A record without OUTPUT_POHODA_PriceNoTax reads it as
        /// 0.
        /// </summary>
        public decimal? OUTPUT_POHODA_KcJedn { get; set; }
        public decimal OUTPUT_POHODA_PriceNoTax { get; set; }
        public decimal? Polozka_Pozadovana_Cena { get; set; }
        public decimal? Polozka_Pozadovana_Sleva_Procenta { get; set; }
        public string Polozka_Poznamka_Zakaznik { get; set; }
    }

    /// <summary>
    /// Adds no members; the separate type only keeps inquiry rows and order rows in differently
    /// typed lists.
    /// </summary>
    public class PoptavkaRadekItem : ObjednavkaRadekItem { }

    /// <summary>Header fields both documents share, with the sales rep's statement.</summary>
    public abstract class DokladItemJSON
    {
        /// <summary>
        /// The number is stored here, once for both document kinds, and each item class exposes it
        /// as Cislo.
        /// </summary>
        public string OUTPUT_POHODA_Cislo { get; set; }
        public DateTime? DatumVytvoreni { get; set; }
        public string USER_Poznamka { get; set; }
        public DateTime? USER_PozadovaneDatumSplatnosti { get; set; }
        public string OZ_VyjadreniText { get; set; }
        public string OZ_VyjadreniInterniText { get; set; }
        public string OZ_Jmeno { get; set; }
        public DateTime? OZ_DatumVyjadreni { get; set; }
        /// <summary>
        /// An absent statement reads as schvaleno, the value 0 of OZ_Stav.
        /// </summary>
        public OZ_Stav OZ_StavVyjadreni { get; set; }
    }

    public class ObjednavkaItemJSON : DokladItemJSON
    {
        public string OUTPUT_POHODA_OBJEDNAVKA_ID { get; set; }
        public string LOGISTIK_VyjadreniText { get; set; }
        public string LOGISTIK_VyjadreniInterniText { get; set; }
        public DateTime? LOGISTIK_DatumVyjadreni { get; set; }
        /// <summary>
        /// As with OZ_StavVyjadreni, an unset value reads as schvaleno.
        /// </summary>
        public LOGISTIK_Stav LOGISTIK_StavVyjadreni { get; set; }
        public string ORDER_PuvodniPoptavkaCislo { get; set; }
        public StavObjednavky_GLOBAL StavObjednavky_GLOBAL { get; set; }
        public List<ObjednavkaRadekItem> Radky { get; set; }
    }

    public class ObjednavkaItem : ObjednavkaItemJSON
    {
        /// <summary>
        /// After the copy, a record without rows still gets an empty list, so callers can enumerate
        /// Radky without a null check.
        /// </summary>
        public ObjednavkaItem(ObjednavkaItemJSON json, GlobalData globalData)
        {
            JsonCopy.Into(json, this);
            Radky ??= new();
        }
        /// <summary>
        /// Both aliases write through to the inherited members, so Cislo and OUTPUT_POHODA_Cislo
        /// never disagree.
        /// </summary>
        public string Cislo { get => OUTPUT_POHODA_Cislo; set => OUTPUT_POHODA_Cislo = value; }
        public string POHODA_OBJEDNAVKA_ID { get => OUTPUT_POHODA_OBJEDNAVKA_ID; set => OUTPUT_POHODA_OBJEDNAVKA_ID = value; }
    }

    public class PoptavkaItemJSON : DokladItemJSON
    {
        public string OUTPUT_POHODA_POPTAVKA_ID { get; set; }
        public StavPoptavky_GLOBAL StavPoptavky_GLOBAL { get; set; }
        public Customer_Stav USER_StavVyjadreni { get; set; }
        /// <summary>
        /// The name contains an accented letter, and a JSON member is matched to it only when
        /// spelled the same way.
        /// </summary>
        public DateTime? USER_DatumRozhodnutí { get; set; }
        public decimal HodnotaSDPH { get; set; }
        public List<PoptavkaRadekItem> Radky { get; set; }
    }

    public class PoptavkaItem : PoptavkaItemJSON
    {
        /// <summary>
        /// Same pattern as ObjednavkaItem: copy every member, then make sure Radky is never null.
        /// </summary>
        public PoptavkaItem(PoptavkaItemJSON json, GlobalData globalData)
        {
            JsonCopy.Into(json, this);
            Radky ??= new();
        }
        public string Cislo { get => OUTPUT_POHODA_Cislo; set => OUTPUT_POHODA_Cislo = value; }
        public string POHODA_POPTAVKA_ID { get => OUTPUT_POHODA_POPTAVKA_ID; set => OUTPUT_POHODA_POPTAVKA_ID = value; }
    }

    /// <summary>An invoice; the PDF is PDF_File ("type_md5.pdf"), AES-encrypted with the hex key PDF_Key.</summary>
    public class FakturaItem
    {
        /// <summary>
        /// Used directly as read, without a JSON record class or aliases; CompanyItem.Faktury
        /// shares these instances with OUTPUT_POHODA_Faktury.
        /// </summary>
        public string Cislo { get; set; }
        public DateTime? DatumFakturace { get; set; }
        public DateTime? DatumSplatnosti { get; set; }
        public DateTime? DatumUhrady { get; set; }
        /// <summary>
        /// Nullable, unlike the amounts below, so a record can leave it out without reading as zero
        /// days.
        /// </summary>
        public int? DnyPoSplatnosti { get; set; }
        public string DnyPoSplatnostiText { get; set; }
        public decimal CelkemsDPH { get; set; }
        public decimal HodnotaKLikvidaci { get; set; }
        /// <summary>
        /// Kept as its own flag and not derived from DatumUhrady or HodnotaKLikvidaci.
        /// </summary>
        public bool Uhrazeno { get; set; }
        public string PDF_File { get; set; }
        public string PDF_Key { get; set; }
    }
}
