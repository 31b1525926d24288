using Newtonsoft.Json;
using PRITENIX.Paths;
using PRITENIX.ReturnValues;

namespace PRITENIX.DATA
{
    /// <summary>
    /// Reads the data files the hub lists (JSON, Newtonsoft) from the app data folder, or, online,
    /// straight from the download service, and turns their records into items.
    /// </summary>
    public class ItemLoader(IPathsService pathsService)
    {
        private async Task<string> ReadAsync(string fileName, bool online, GlobalData globalData)
        {
            if (string.IsNullOrWhiteSpace(fileName))
                throw new ArgumentException("Chybí název datového souboru.", nameof(fileName));
            if (!online)
                return await File.ReadAllTextAsync(Path.Combine(pathsService.getAppDataDirectory(), fileName));
            var ret = await globalData.GETONLINE_DownloadFileFromWebAsync(fileName, globalData.RECEIVED_LOCAL_DATA_KEYS?.GetValueOrDefault(fileName));
            return ret.Result == ResultEnum__OK_Error.OK ? ret.OkObject : throw new IOException(ret.Message);
        }

        private async Task<List<TJson>> ReadListAsync<TJson>(string fileName, bool online, GlobalData globalData)
            => JsonConvert.DeserializeObject<List<TJson>>(await ReadAsync(fileName, online, globalData)) ?? new();

        /// <summary>A file holding one JSON object.</summary>
        public async Task<ReturnValue_Property__OK_Error<T>> ONLINE_LoadJsonDataOBJECT_Async<T>(string dataKey, bool online, GlobalData globalData)
        {
            try
            {
                var obj = JsonConvert.DeserializeObject<T>(await ReadAsync(dataKey, online, globalData));
                return obj == null
                    ? new() { Result = ResultEnum__OK_Error.ERROR, Message = $"Soubor {dataKey} je prázdný." }
                    : new() { Result = ResultEnum__OK_Error.OK, OkObject = obj };
            }
            catch (Exception ex)
            {
                return new() { Result = ResultEnum__OK_Error.ERROR, Message = $"Nelze načíst {dataKey}: {ex.Message}" };
            }
        }

        public Task<ReturnValue_Property__OK_Error<T>> ONLINE_LoadItemFromFileAsync<T>(string fileName, bool online, GlobalData globalData)
            => ONLINE_LoadJsonDataOBJECT_Async<T>(fileName, online, globalData);

        /// <summary>A file holding a JSON array; each record becomes an item. Null when the file can't be read.</summary>
        public async Task<List<TItem>> ONLINE_LoadItemsFromFilePLAINAsync<TItem, TJson>(string fileName, bool online, GlobalData globalData, Func<TJson, TItem> factory)
        {
            try
            {
                return (await ReadListAsync<TJson>(fileName, online, globalData)).Select(factory).ToList();
            }
            catch (Exception ex)
            {
                await Log.L.MAsync($"Nelze načíst {fileName}: {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// A JSON array whose items each get their own filter bit, consecutive from
        /// <paramref name="firstBit"/>; returns the items and the next free bit.
        /// </summary>
        public async Task<(List<TItem>, short)> ONLINE_LoadItemsFromFileAsync<TItem, TJson>(string fileName, short firstBit, bool online, GlobalData globalData,
            Func<int, short, TJson, TItem> factory)
        {
            var records = await ReadListAsync<TJson>(fileName, online, globalData);
            var items = records.Select((r, i) => factory(BitCount, (short)(firstBit + i), r)).ToList();
            return (items, (short)(firstBit + records.Count));
        }

        public Task<(List<TItem>, short)> ONLINE_LoadItemsFromFileAsync<TItem, TJson>(string fileName, short firstBit, bool online,
            Func<int, short, GlobalData, TJson, IPage_ObjednavkaPoptavkaNabidka_State, TItem> factory, GlobalData globalData, IPage_ObjednavkaPoptavkaNabidka_State pageState)
            => ONLINE_LoadItemsFromFileAsync<TItem, TJson>(fileName, firstBit, online, globalData, (bitCount, bit, r) => factory(bitCount, bit, globalData, r, pageState));

        /// <summary>Size of the filter bit arrays (ProductItem.BitFilterUnlimited).</summary>
        public const int BitCount = 2048;
    }

    public static class DedupHelpers
    {
        /// <summary>
        /// Keeps one item per catalogue number, in place and in order: of several, the one with the
        /// higher tie-break key (numeric ids: longer is higher) stays. Items without a catalogue number all stay.
        /// </summary>
        public static void RemoveDuplicatesByCatalog_LINEAR<T>(List<T> items, Func<T, string> catalog, Func<T, string> tieBreak)
        {
            var keep = new Dictionary<string, T>(StringComparer.Ordinal);
            foreach (var item in items)
            {
                var key = catalog(item);
                if (string.IsNullOrEmpty(key)) continue;
                if (!keep.TryGetValue(key, out var kept) || Higher(tieBreak(item) ?? "", tieBreak(kept) ?? ""))
                    keep[key] = item;
            }
            items.RemoveAll(i => !string.IsNullOrEmpty(catalog(i)) && !ReferenceEquals(keep[catalog(i)], i));
        }

        private static bool Higher(string a, string b) => a.Length != b.Length ? a.Length > b.Length : string.CompareOrdinal(a, b) > 0;
    }
}
