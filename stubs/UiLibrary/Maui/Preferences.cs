// Stand-in for Microsoft.Maui.Storage.Preferences (MAUI Essentials; its served package throws on
// plain net10.0): the app's string preferences, kept as one JSON file (StorageFile).
using System.Text.Json;

namespace Microsoft.Maui.Storage;

public static class Preferences
{
    private static readonly object Gate = new();

    /// <summary>The file the preferences live in; the program points it into its data folder.</summary>
    public static string StorageFile { get; set; } = Path.Combine(AppContext.BaseDirectory, "preferences.json");

    private static Dictionary<string, string> Read()
        => File.Exists(StorageFile) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(StorageFile)) ?? new() : new();

    public static bool ContainsKey(string key)
    {
        lock (Gate) return Read().ContainsKey(key);
    }

    public static string Get(string key, string defaultValue)
    {
        lock (Gate) return Read().TryGetValue(key, out var value) ? value : defaultValue;
    }

    public static void Set(string key, string value)
    {
        lock (Gate)
        {
            var all = Read();
            all[key] = value;
            File.WriteAllText(StorageFile, JsonSerializer.Serialize(all));
        }
    }
}
