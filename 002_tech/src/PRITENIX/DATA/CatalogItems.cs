/*
 * Data shapes for the catalogue: record classes that Newtonsoft.Json fills from the
 * welrovel_*_all.json files, and item classes built from those records. ItemLoader reads an array
 * file and hands each record to a factory. The BitItemBase subclasses take (bitCount, bitPosition,
 * record), which fits its bit-assigning overload, so when loaded through it each reference item
 * gets the next consecutive bit in arrays of ItemLoader.BitCount bits. OznaceniItem and
 * PouzitiItem take a single record, which fits the plain overload. Properties a file omits keep
 * their defaults: null for strings, lists and nullable numbers, and 0 for int and decimal.
 */
using System.Collections.ObjectModel;

namespace PRITENIX.DATA
{
    public enum STOREDATA_DATATYPE { Orders, Inquiries }

    /// <summary>How a product's pack is shown: not at all, as MDB text, or as count per unit.</summary>
    public enum ShowPackEnum { None, Text, CountPerUnit }

    /// <summary>Logistics group by catalogue number (see ProductItem.GetProductGroupFromKatalog).</summary>
    public enum WELROVEL_ProductGroup { LOG_A, LOG_B, LOG_C }

    /// <summary>An attachment named TYPE_NAME_SEQ_SHA256_MD5.ext (see ProductItem.ProcessFileName).</summary>
    public class FileItem
    {
        /// <summary>
        /// The name parts stay as plain text; nothing here parses or checks them, and a FileItem is
        /// filled only by setting its properties.
        /// </summary>
        public string OriginalName { get; set; }
        public string FileType { get; set; }
        public string Sequence { get; set; }
        public string SHA256 { get; set; }
        public string MD5Content { get; set; }
        public string Extension { get; set; }
        public string FullFileName { get; set; }
    }

    public class FilterOptions { }
    public class PlodinaItem { }
    public class SkodlivyCinitelItem { }
    public class AktualitaItem { public string ObrazekUrlLokalni { get; set; } }

    /// <summary>One entry of a customer's price list.</summary>
    public class CenyItemJSON
    {
        /// <summary>
        /// Same property name as ProductItemJSON.OUTPUT_POHODA_ProductID.
        /// </summary>
        public string OUTPUT_POHODA_ProductID { get; set; }
        /// <summary>Price as text with a dot (invariant culture).</summary>
        public string OUTPUT_POHODA_Cena { get; set; }
    }

    /// <summary>Entry of a reference list (welrovel_*_all.json): id and name.</summary>
    public class BitItemJSON
    {
        /// <summary>
        /// BitItemBase's constructor copies this into Id and OUTPUT_Name into Name; a file that
        /// omits it yields 0.
        /// </summary>
        public int OUTPUT_id { get; set; }
        public string OUTPUT_Name { get; set; }
    }
    public class UcinnaLatkaItemJSON : BitItemJSON { }
    public class DrzitelPovoleniItemJSON : BitItemJSON { }
    public class VyrobceItemJSON : BitItemJSON { }
    public class RozhodnutiItemJSON : BitItemJSON { }
    public class FormaItemJSON : BitItemJSON { }
    /// <summary>
    /// Only this reference list carries a code besides id and name; BiologickaFunkceItem copies it
    /// into Code.
    /// </summary>
    public class BiologickaFunkceItemJSON : BitItemJSON { public string OUTPUT_Code { get; set; } }

    /// <summary>Reference item with its own bit in the products' filter bits.</summary>
    public abstract class BitItemBase
    {
        /// <summary>
        /// Reads item.OUTPUT_id and item.OUTPUT_Name, so item must not be null; bitCount and
        /// bitPosition are stored as given, with no check that the position lies below the count.
        /// Through ItemLoader, bitCount is 2048 and positions start at the caller's firstBit: with
        /// firstBit 10 and three records the items get bits 10, 11 and 12, and the loader returns
        /// 13 as the next free bit.
        /// </summary>
        protected BitItemBase(int bitCount, short bitPosition, BitItemJSON item)
        {
            BitCount = bitCount;
            BitPosition = bitPosition;
            Id = item.OUTPUT_id;
            Name = item.OUTPUT_Name;
        }
        /// <summary>
        /// BitCount and BitPosition are fixed at construction, unlike Id and Name, which callers
        /// may overwrite.
        /// </summary>
        public int BitCount { get; }
        public short BitPosition { get; }
        public int Id { get; set; }
        public string Name { get; set; }
    }
    /// <summary>
    /// Each subclass only narrows the record type; its (int, short, record) constructor lets a
    /// lambda such as (c, p, r) =&gt; new UcinnaLatkaItem(c, p, r) serve as the loader's factory.
    /// </summary>
    public class UcinnaLatkaItem(int bitCount, short bitPosition, UcinnaLatkaItemJSON item) : BitItemBase(bitCount, bitPosition, item) { }
    public class DrzitelPovoleniItem(int bitCount, short bitPosition, DrzitelPovoleniItemJSON item) : BitItemBase(bitCount, bitPosition, item) { }
    public class VyrobceItem(int bitCount, short bitPosition, VyrobceItemJSON item) : BitItemBase(bitCount, bitPosition, item) { }
    public class RozhodnutiItem(int bitCount, short bitPosition, RozhodnutiItemJSON item) : BitItemBase(bitCount, bitPosition, item) { }
    public class FormaItem(int bitCount, short bitPosition, FormaItemJSON item) : BitItemBase(bitCount, bitPosition, item) { }
    public class BiologickaFunkceItem(int bitCount, short bitPosition, BiologickaFunkceItemJSON item) : BitItemBase(bitCount, bitPosition, item)
    {
        /// <summary>
        /// Set once from the primary-constructor parameter; the record is not kept, so later
        /// changes to item.OUTPUT_Code don't reach Code.
        /// </summary>
        public string Code { get; set; } = item.OUTPUT_Code;
    }

    /// <summary>Plant-protection label data of a preparation for one crop (welrovel_oznaceni_all.json).</summary>
    public class OznaceniItemJSON
    {
        /// <summary>
        /// Every field is text exactly as read from the file; nothing here parses it.
        /// </summary>
        public string MDB_OZNACENI_KEYPRIPRAVEK { get; set; }
        public string MDB_OZNACENI_PLODINA { get; set; }
        public string MDB_OZNACENI_NAZPRIPRU { get; set; }
        public string MDB_OZNACENI_OP1 { get; set; }
        public string MDB_OZNACENI_OP2 { get; set; }
        public string MDB_OZNACENI_POVRCH { get; set; }
        public string MDB_OZNACENI_SVAH1 { get; set; }
        public string MDB_OZNACENI_SVAH2 { get; set; }
        public string MDB_OZNACENI_OKRAJ1 { get; set; }
        public string MDB_OZNACENI_OKRAJ2 { get; set; }
        public string MDB_OZNACENI_VCELY { get; set; }
        public string MDB_OZNACENI_POZEMEK { get; set; }
    }

    public class OznaceniItem : OznaceniItemJSON
    {
        /// <summary>
        /// Copies the record's properties one by one in tuple groups, so j must not be null, and a
        /// property added to OznaceniItemJSON stays null here until it is added to these
        /// assignments too. PouzitiItems is not set here and stays null until assigned. The
        /// single-record constructor fits the factory of
        /// ItemLoader.ONLINE_LoadItemsFromFilePLAINAsync.
        /// </summary>
        public OznaceniItem(OznaceniItemJSON j)
        {
            (MDB_OZNACENI_KEYPRIPRAVEK, MDB_OZNACENI_PLODINA, MDB_OZNACENI_NAZPRIPRU) = (j.MDB_OZNACENI_KEYPRIPRAVEK, j.MDB_OZNACENI_PLODINA, j.MDB_OZNACENI_NAZPRIPRU);
            (MDB_OZNACENI_OP1, MDB_OZNACENI_OP2, MDB_OZNACENI_POVRCH) = (j.MDB_OZNACENI_OP1, j.MDB_OZNACENI_OP2, j.MDB_OZNACENI_POVRCH);
            (MDB_OZNACENI_SVAH1, MDB_OZNACENI_SVAH2, MDB_OZNACENI_OKRAJ1, MDB_OZNACENI_OKRAJ2) = (j.MDB_OZNACENI_SVAH1, j.MDB_OZNACENI_SVAH2, j.MDB_OZNACENI_OKRAJ1, j.MDB_OZNACENI_OKRAJ2);
            (MDB_OZNACENI_VCELY, MDB_OZNACENI_POZEMEK) = (j.MDB_OZNACENI_VCELY, j.MDB_OZNACENI_POZEMEK);
        }
        /// <summary>Uses of the same preparation on this crop (filled by ProductItem).</summary>
        public ObservableCollection<PouzitiItem> PouzitiItems { get; set; }
    }

    /// <summary>A use of a preparation: crop, pest, dose, … (welrovel_pouziti_all.json).</summary>
    public class PouzitiItemJSON
    {
        public string MDB_Sortiment_KeyPripravek { get; set; }
        public string MDB_Pouziti_Plodina { get; set; }
        public string MDB_Pouziti_NazPriprU { get; set; }
        public string MDB_Pouziti_SkodCin { get; set; }
        public string MDB_Pouziti_Davkovani { get; set; }
        public string MDB_Pouziti_OchrLh { get; set; }
        public string MDB_Pouziti_Poznamka { get; set; }
        /// <summary>
        /// Even the count of applications is text, so any arithmetic on it needs parsing by the
        /// caller.
        /// </summary>
        public string MDB_Pouziti_PocetAplikaci { get; set; }
        public string MDB_Pouziti_LetApl { get; set; }
        public string MDB_Pouziti_Moreni { get; set; }
    }

    public class PouzitiItem : PouzitiItemJSON
    {
        /// <summary>
        /// Same field-by-field copy as OznaceniItem: any new property of PouzitiItemJSON must be
        /// added here, or it stays null on the item.
        /// </summary>
        public PouzitiItem(PouzitiItemJSON j)
        {
            (MDB_Sortiment_KeyPripravek, MDB_Pouziti_Plodina, MDB_Pouziti_NazPriprU, MDB_Pouziti_SkodCin) = (j.MDB_Sortiment_KeyPripravek, j.MDB_Pouziti_Plodina, j.MDB_Pouziti_NazPriprU, j.MDB_Pouziti_SkodCin);
            (MDB_Pouziti_Davkovani, MDB_Pouziti_OchrLh, MDB_Pouziti_Poznamka) = (j.MDB_Pouziti_Davkovani, j.MDB_Pouziti_OchrLh, j.MDB_Pouziti_Poznamka);
            (MDB_Pouziti_PocetAplikaci, MDB_Pouziti_LetApl, MDB_Pouziti_Moreni) = (j.MDB_Pouziti_PocetAplikaci, j.MDB_Pouziti_LetApl, j.MDB_Pouziti_Moreni);
        }
    }

    /// <summary>
    /// One key per entry; ProductItemJSON.OUTPUT_HDD_FileKeys is a list of these and is null when a
    /// product omits it.
    /// </summary>
    public class FileKeyJSON { public string OUTPUT_HDD_FileKey { get; set; } }

    /// <summary>A product of welrovel_produkty_all.json (read by the ProductItem constructor).</summary>
    public class ProductItemJSON
    {
        public string OUTPUT_POHODA_ProductID { get; set; }
        public string OUTPUT_POHODA_EXTID { get; set; }
        public string OUTPUT_POHODA_MJ { get; set; }
        public string OUTPUT_MERGE_PRIPRAVEK { get; set; }
        public string OUTPUT_MERGE_KATALOG { get; set; }
        public string OUTPUT_MERGE_JEDNOTKA { get; set; }
        /// <summary>
        /// If passed as unitsPerPack to the C unit helpers, null or a value of 0 or below makes
        /// C.TryComputePackToBaseGroup return false, and the pack is offered as a unit only above
        /// 1. Example: 5 per pack with unit "l" and base unit "ml" gives factor 1000 / 1 = 1000, so
        /// one pack holds 5000 ml.
        /// </summary>
        public decimal? OUTPUT_MERGE_JEDNOTEK_V_BALENI { get; set; }
        /// <summary>
        /// Non-nullable, so a missing property reads as 0 and can't be told apart from a real 0,
        /// while Newtonsoft rejects an explicit JSON null for it and the whole file fails to
        /// deserialize.
        /// </summary>
        public decimal OUTPUT_MERGE_NakupC { get; set; }
        public string OUTPUT_MERGE_poznamka1 { get; set; }
        public string OUTPUT_MERGE_poznamka2 { get; set; }
        public int OUTPUT_MERGE_VIP { get; set; }
        public string OUTPUT_MERGE_DOSTUPNOST { get; set; }
        public int? OUTPUT_MERGE_VIDITELNOSTZASOBY { get; set; }
        public decimal MDB_Sortiment_ProdejniCena { get; set; }
        /// <summary>
        /// When given to C.GetAlternativniJednotky, only the text before '=' of
        /// MDB_JednotkaAlternativni is taken: "kg = ztekuceni_kg_na_l, 0,6" yields "kg " trimmed to
        /// "kg". A unit equal to the base or default unit after normalization is not added twice.
        /// </summary>
        public string MDB_JednotkaVychozi { get; set; }
        /// <summary>Extra unit with its conversion, e.g. "kg = ztekuceni_kg_na_l, 0,6".</summary>
        public string MDB_JednotkaAlternativni { get; set; }
        public string OUTPUT_MDB_Sortiment_CisBal { get; set; }
        public string OUTPUT_MDB_Sortiment_Baleni { get; set; }
        public int OUTPUT_MDB_Sortiment_Pol { get; set; }
        public decimal? OUTPUT_MDB_Sortiment_CenaKomponenty { get; set; }
        public string OUTPUT_MDB_string_01 { get; set; }
        public string OUTPUT_MDB_Pripravky_BioFunP { get; set; }
        public string OUTPUT_MDB_Pripravky_NazUcLatP { get; set; }
        public string OUTPUT_MDB_key_pripravek { get; set; }
        public int OUTPUT_id_vyrobce { get; set; }
        public int OUTPUT_id_forma { get; set; }
        public int OUTPUT_id_drzitelpovoleni { get; set; }
        public int OUTPUT_id_stavrozhodnuti { get; set; }
        /// <summary>
        /// These id lists stay null, not empty, when a file omits them, so readers must check
        /// before enumerating.
        /// </summary>
        public List<int> OUTPUT_id_komponenta { get; set; }
        public List<int> OUTPUT_id_biologickafunkce { get; set; }
        public List<int> OUTPUT_id_ucinnalatka { get; set; }
        public List<FileKeyJSON> OUTPUT_HDD_FileKeys { get; set; }
        /// <summary>
        /// The menu fields are int?, so a missing value (null) stays distinct from 0.
        /// </summary>
        public int? menu01_welrovel { get; set; }
        public int? menu02_ochrana { get; set; }
        public int? menu02_01 { get; set; }
        public int? menu02_02 { get; set; }
        public int? menu02_03 { get; set; }
        public int? menu02_04 { get; set; }
        public int? menu02_05 { get; set; }
        public int? menu02_06 { get; set; }
        public int? menu02_07 { get; set; }
        public int? menu02_08 { get; set; }
        public int? menu02_09 { get; set; }
        public int? menu02_10 { get; set; }
        public int? menu03_balicky { get; set; }
        public int? menu04_hnojiva { get; set; }
        public int? menu04_01 { get; set; }
        public int? menu04_02 { get; set; }
        public int? menu05_biostimulanty { get; set; }
        public int? menu05_01 { get; set; }
        public int? menu05_02 { get; set; }
        public int? menu05_03 { get; set; }
        public int? menu06_osiva { get; set; }
        public int? menu06_01 { get; set; }
        public int? menu06_02 { get; set; }
        public int? menu06_03 { get; set; }
        public int? menu06_04 { get; set; }
        public int? menu07_komodity { get; set; }
    }

    /// <summary>Texts of the page headers and of the supplier's page (welrovel_appsettings_all.json).</summary>
    public class AppSettingsJSON
    {
        /// <summary>
        /// Texts come in pairs ending in 1 and 2, one pair per header; the file is a single object,
        /// the shape that ItemLoader.ONLINE_LoadJsonDataOBJECT_Async deserializes, rather than an
        /// array.
        /// </summary>
        public string OUTPUT_POHODA_PLstromNovCzGold1 { get; set; }
        public string OUTPUT_POHODA_PLstromNovCzGold2 { get; set; }
        public string OUTPUT_POHODA_PLstromOchrRostlin1 { get; set; }
        public string OUTPUT_POHODA_PLstromOchrRostlin2 { get; set; }
        public string OUTPUT_POHODA_PLstromBalProd1 { get; set; }
        public string OUTPUT_POHODA_PLstromBalProd2 { get; set; }
        public string OUTPUT_POHODA_PLstromHnojiva1 { get; set; }
        public string OUTPUT_POHODA_PLstromHnojiva2 { get; set; }
        public string OUTPUT_POHODA_PLstromBiostim1 { get; set; }
        public string OUTPUT_POHODA_PLstromBiostim2 { get; set; }
        public string OUTPUT_POHODA_PLstromOsiva1 { get; set; }
        public string OUTPUT_POHODA_PLstromOsiva2 { get; set; }
        public string OUTPUT_POHODA_PLstromKomodity1 { get; set; }
        public string OUTPUT_POHODA_PLstromKomodity2 { get; set; }
        public string OUTPUT_POHODA_PLstromDlePouziti1 { get; set; }
        public string OUTPUT_POHODA_PLstromDlePouziti2 { get; set; }
        public string OUTPUT_POHODA_PLstromAktualne1 { get; set; }
        public string OUTPUT_POHODA_PLstromAktualne2 { get; set; }
        public string OUTPUT_POHODA_PLstromDoporuc1 { get; set; }
        public string OUTPUT_POHODA_PLstromDoporuc2 { get; set; }
        public string OUTPUT_POHODA_PLstromAkce1 { get; set; }
        public string OUTPUT_POHODA_PLstromAkce2 { get; set; }
        public string OUTPUT_POHODA_PLstromObjPopt1 { get; set; }
        public string OUTPUT_POHODA_PLstromObjPopt2 { get; set; }
        public string OUTPUT_POHODA_PLstromFaktury1 { get; set; }
        public string OUTPUT_POHODA_PLstromFaktury2 { get; set; }
        public string OUTPUT_POHODA_PLstromSeznamObjednavek1 { get; set; }
        public string OUTPUT_POHODA_PLstromSeznamObjednavek2 { get; set; }
        public string OUTPUT_POHODA_PLstromSeznamPoptavek1 { get; set; }
        public string OUTPUT_POHODA_PLstromSeznamPoptavek2 { get; set; }
        public string OUTPUT_POHODA_PLstromKontakt1 { get; set; }
        public string OUTPUT_POHODA_PLstromKontakt2 { get; set; }
        public string OUTPUT_POHODA_PLstromWelrovelCzech1 { get; set; }
        public string OUTPUT_POHODA_PLstromWelrovelCzech2 { get; set; }
        /// <summary>
        /// The WelrovelCZech fields hold the supplier's company data and ten description texts, all
        /// as plain strings.
        /// </summary>
        public string OUTPUT_MDB_WelrovelCZech_Firma { get; set; }
        public string OUTPUT_MDB_WelrovelCZech_IC { get; set; }
        public string OUTPUT_MDB_WelrovelCZech_DIC { get; set; }
        public string OUTPUT_MDB_WelrovelCZech_SidloSpolecnosti { get; set; }
        public string OUTPUT_MDB_WelrovelCZech_Provozovna { get; set; }
        public string OUTPUT_MDB_WelrovelCZech_Popis01 { get; set; }
        public string OUTPUT_MDB_WelrovelCZech_Popis02 { get; set; }
        public string OUTPUT_MDB_WelrovelCZech_Popis03 { get; set; }
        public string OUTPUT_MDB_WelrovelCZech_Popis04 { get; set; }
        public string OUTPUT_MDB_WelrovelCZech_Popis05 { get; set; }
        public string OUTPUT_MDB_WelrovelCZech_Popis06 { get; set; }
        public string OUTPUT_MDB_WelrovelCZech_Popis07 { get; set; }
        public string OUTPUT_MDB_WelrovelCZech_Popis08 { get; set; }
        public string OUTPUT_MDB_WelrovelCZech_Popis09 { get; set; }
        public string OUTPUT_MDB_WelrovelCZech_Popis10 { get; set; }
    }
}
