using PRITENIX.DATA;
using System.Collections;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Text;

namespace PRITENIX
{
    /// <summary>Who sees a menu entry (GlobalData.IsVisibleForThisUser).</summary>
    public enum TargetAudience { only_basic_user, all, only_public, basic_admin_or_power_user, power_user_or_admin_or_user_with_more_companies, power_user_or_admin, only_admin }

    public enum FilterState { Hidden }

    /// <summary>
    /// Bit numbers in ProductItem.BitFilterUnlimited. 1–26 follow the menu (GlobalData's menu bits);
    /// 27 (customer price), 28 (offered), 29 (ordered) are set by the code; reference items start at 33.
    /// </summary>
    public enum FILTER
    {
        Clear = 0, NOVINKA = 1, TITLE_SET_PROTECTION = 2, KNIHOVNA_1_STANDART = 3, KNIHOVNA_1_MOJE_KATALOGY = 4,
        KNIHOVNA_1_PRESONELVED = 5, KNIHOVNA_1_PRIVATCHEMIE = 6, KNIHOVNA_1_AGRO = 7, KNIHOVNA_1_BERNARD = 8,
        KNIHOVNA_1_HIM = 9, KNIHOVNA_1_CALOF = 10, KNIHOVNA_1_JODIMA = 11, KNIHOVNA_1_AMINO = 12,
        TITLE_SET_BALICKY = 13, TITLE_SET_HNOJIVA = 14, KNIHOVNA_2_LINTREL = 15, KNIHOVNA_2_NOVONESIS = 16,
        TITLE_SET_BIOSTIMULSNTD = 17, NASE_BIOSTIMULATORY_COSMOAGRO = 18, NASE_BIOSTIMULATORY_KFK = 19, NASE_BIOSTIMULATORY_SUMINOVA = 20,
        TITLE_SET_OSIVA = 21, NASE_OSIVA_DK = 22, NASE_OSIVA_ADVANTA_PDC = 23, NASE_OSIVA_PEPRICE = 24, NASE_OSIVA_BROUMOV = 25,
        TITLE_SET_KOMODITNE_ZBOZI = 26, WIPO_neni_wipo = 30, GARDEN_CENTRA_jen_SKLADEM = 31,
    }

    /// <summary>A menu entry: its text, target, audience and the filter bit it stands for.</summary>
    public class Item_LeftMenu
    {
        public Item_LeftMenu(int bitCount, int bitPosition, string text, string url, string icon, TargetAudience targetAudience,
            FilterState filter1, FilterState filter2, FilterState filter3, FilterState filter4, FilterState filter5)
        {
            BitMaskUnlimited = new BitArray(bitCount);
            BitMaskUnlimited.Set(bitPosition, true);
            Text = text;
            Url = url;
            Icon = icon;
            TargetAudience = targetAudience;
        }

        public string Text { get; set; }
        public string Url { get; set; }
        public string Icon { get; set; }
        public TargetAudience TargetAudience { get; set; }
        public BitArray BitMaskUnlimited { get; set; }
        public Dictionary<string, string> UrlParams { get; set; }
    }

    public static partial class QtyHelpers
    {
        /// <summary>Reads a number from a boxed numeric value or a string (invariant or current culture).</summary>
        public static bool TryGetDecimal(object value, out decimal result)
        {
            result = 0m;
            switch (value)
            {
                case null: return false;
                case decimal d: result = d; return true;
                case string s:
                    return decimal.TryParse(s, NumberStyles.Number, CultureInfo.CurrentCulture, out result)
                        || decimal.TryParse(s, NumberStyles.Number, CultureInfo.InvariantCulture, out result);
                case IConvertible c:
                    try { result = c.ToDecimal(CultureInfo.InvariantCulture); return true; }
                    catch (Exception e) when (e is FormatException or InvalidCastException or OverflowException) { return false; }
                default: return false;
            }
        }
    }

    public static class U
    {
        public static string RemoveDiacritics(this string text)
        {
            if (string.IsNullOrEmpty(text)) return text ?? string.Empty;
            var sb = new StringBuilder(text.Length);
            foreach (var ch in text.Normalize(NormalizationForm.FormD))
                if (CharUnicodeInfo.GetUnicodeCategory(ch) != UnicodeCategory.NonSpacingMark) sb.Append(ch);
            return sb.ToString().Normalize(NormalizationForm.FormC);
        }

        /// <summary>Number of products in the basket to order (badge in the layout).</summary>
        public static void LOCAL_OBJEDNAVKAPOPTAVKA_Count__UPDATE(GlobalData globalData, IPage_ObjednavkaPoptavkaNabidka_State state)
            => state.OBJEDNAVKAPOPTAVKA_Count = globalData.Products?.Count(p => p.OBJEDNAVKAPOPTAVKA_Objednat > 0) ?? 0;

        /// <summary>Number of products offered to buy (badge in the layout).</summary>
        public static void LOCAL_OBJEDNAVKAPOPTAVKA_CountNakup__UPDATE(GlobalData globalData, IPage_ObjednavkaPoptavkaNabidka_State state)
            => state.NABIDKA_CountNakup = globalData.Products?.Count(p => p.OBJEDNAVKAPOPTAVKA_Nabidnout > 0) ?? 0;

        /// <summary>The companies of a user file; the active one is the one with the given POHODA id, else the first.</summary>
        public static (ObservableCollection<CompanyItem> CompaniesInList, CompanyItem activeCompany) GetListOfCompaniesFrom_UserItemJSON(
            List<CompanyItemJSON> companies, int? activeCustomerId, GlobalData globalData)
        {
            var list = new ObservableCollection<CompanyItem>(companies.Select(c => new CompanyItem(c, false, globalData)));
            return (list, list.FirstOrDefault(c => c.POHODA_CUSTOMER_ID == activeCustomerId) ?? list.FirstOrDefault());
        }

        /// <summary>The companies a power user looks after, as listed in the power user's file.</summary>
        public static ObservableCollection<CompanyItem> GetListOfCompaniesFromPowerUserItemJSON(PowerUserItemJSON powerUser, GlobalData globalData)
            => new(powerUser.OUTPUT_POHODA_Companies?.Select(c => new CompanyItem(c, false, globalData)) ?? []);
    }
}

namespace PRITENIX.ENUM
{
    public class FILTER
    {
        /// <summary>The basket bits of ProductItem.BitFilterUnlimited: offered (28) and ordered (29).</summary>
        public enum FILTER_BOOLPROPERTYS { isPoptavka = 28, isObjednavka = 29 }
    }
}

namespace PRITENIX.Utils
{
    public static class U
    {
        public static byte[] HexStringToBytes(this string hex) => Convert.FromHexString(hex.Trim());

        /// <summary>AES-256-CBC with PKCS7 padding; the first 16 bytes of <paramref name="data"/> are the IV.</summary>
        public static byte[] DecryptBytes_AES256(byte[] data, byte[] key)
        {
            using var aes = System.Security.Cryptography.Aes.Create();
            aes.Key = key;
            return aes.DecryptCbc(data.AsSpan(16), data.AsSpan(0, 16));
        }

        /// <summary>The content of the first file in a ZIP archive.</summary>
        public static byte[] UnzipArchive(byte[] zip)
        {
            using var archive = new System.IO.Compression.ZipArchive(new MemoryStream(zip));
            using var entry = archive.Entries.First(e => e.Name != "").Open();
            using var ms = new MemoryStream();
            entry.CopyTo(ms);
            return ms.ToArray();
        }

        /// <summary>
        /// Writes an opened document to its fixed temp file. While a viewer still holds that file open, a
        /// separate copy is written beside it. Returns the path written.
        /// </summary>
        public static async Task<string> WriteTempFileAsync(string tempPath, byte[] data)
        {
            try
            {
                await File.WriteAllBytesAsync(tempPath, data);
                return tempPath;
            }
            catch (IOException)
            {
                var copyPath = Path.Combine(Path.GetDirectoryName(tempPath), $"{Path.GetFileNameWithoutExtension(tempPath)}_{Guid.NewGuid():N}{Path.GetExtension(tempPath)}");
                await File.WriteAllBytesAsync(copyPath, data);
                return copyPath;
            }
        }
    }
}

namespace PRITENIX.MSIX
{
    /// <summary>State of an application update as the updater reports it (implemented by GlobalData).</summary>
    public interface IMSIXDataService
    {
        bool MSIX_FileReady { get; set; }
        int MSIX_ProgressPercent { get; set; }
        string MSIX_UpdateFileName { get; set; }
        bool MSIX_UpdateReady { get; set; }
        bool MSIX_UpdateRequired { get; set; }
    }
}

namespace keyboardListener
{
    /// <summary>Last barcode read by a scanner (implemented by GlobalData).</summary>
    public interface IBarcodeListenerDataService
    {
        string ScannedBarcode { get; set; }
        Dictionary<string, int> Barcodes { get; set; }
    }
}

namespace Instalation
{
    /// <summary>The installation's identity sent with every hub message (implemented by GlobalData).</summary>
    public interface IInstalationDataService
    {
        Guid InstallationId { get; set; }
        Guid ActiveGuid { get; set; }
        Guid NextGuid { get; set; }
    }
}
