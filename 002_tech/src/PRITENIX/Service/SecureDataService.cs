using Newtonsoft.Json;
using PRITENIX.HUB;
using PRITENIX.Paths;
using System.Security.Cryptography;
using System.Text.RegularExpressions;

namespace PRITENIX.Service;

/// <summary>
/// What this installation keeps about itself: its id, the app mode the hub granted, the data
/// file list (file name → MD5 of its content) and when the hub last confirmed that list. Kept in
/// one JSON file in the app data folder.
/// </summary>
public class SecureDataService
{
    /// <summary>A list the hub has not confirmed for this long is no longer current.</summary>
    public static readonly TimeSpan MaxListAge = TimeSpan.FromDays(30);

    private static readonly Regex Md5Hex = new("^[0-9a-f]{32}$");
    private readonly string _file;
    private readonly object _lock = new();

    private class Store
    {
        public Guid InstallationId { get; set; }
        public AppUserMode AppMode { get; set; }
        public Dictionary<string, string> FileList { get; set; }
        public DateTime TimeStamp { get; set; }
    }

    public SecureDataService(IPathsService paths)
    {
        _file = Path.Combine(paths.getAppDataDirectory(), "secure.json");
    }

    private T Use<T>(Func<Store, T> action, bool save = false)
    {
        lock (_lock)
        {
            var store = File.Exists(_file) ? JsonConvert.DeserializeObject<Store>(File.ReadAllText(_file)) ?? new Store() : new Store();
            var result = action(store);
            if (save) File.WriteAllText(_file, JsonConvert.SerializeObject(store, Formatting.Indented));
            return result;
        }
    }

    /// <summary>The installation's id: made on the first call, the same one ever after.</summary>
    public Task<Guid> GetInstallationIdAsync()
        => Task.FromResult(Use(s => s.InstallationId == Guid.Empty ? s.InstallationId = Guid.NewGuid() : s.InstallationId, true));

    public Task<AppUserMode> GetAppModeAsync() => Task.FromResult(Use(s => s.AppMode));

    public Task UpdateAppModeAsync(AppUserMode mode) => Task.FromResult(Use(s => s.AppMode = mode, true));

    public Task<Dictionary<string, string>> LoadFileListAsync() => Task.FromResult(Use(s => s.FileList));

    public Task SaveFileListAsync(Dictionary<string, string> fileList) => Task.FromResult(Use(s => s.FileList = new(fileList), true));

    public Task UpdateTimestampAsync(DateTime timeStamp) => Task.FromResult(Use(s => s.TimeStamp = timeStamp, true));

    /// <summary>
    /// The stored list is valid when it names plain file names, each with a lowercase hex MD5, and
    /// the hub confirmed it within <see cref="MaxListAge"/>.
    /// </summary>
    public Task<bool> IsDataValidAsync() => Task.FromResult(Use(s =>
        s.FileList is { Count: > 0 }
        && s.FileList.All(f => !string.IsNullOrWhiteSpace(f.Key) && Path.GetFileName(f.Key) == f.Key && Md5Hex.IsMatch(f.Value ?? ""))
        && s.TimeStamp != default
        && DateTime.UtcNow - s.TimeStamp.ToUniversalTime() <= MaxListAge));

    /// <summary>MD5 as lowercase hex without dashes, the form of the hub's file list.</summary>
    public static string ComputeMd5(byte[] data) => Convert.ToHexString(MD5.HashData(data)).ToLowerInvariant();
}
