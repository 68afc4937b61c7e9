// Stand-in for the engine's stores (UnityEngine): PlayerPrefs kept in memory, Resources read from the Resources
// folder beside the program (a ScriptableObject from path.json, a TextAsset from path.txt).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private static readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public static int GetInt(string key, int defaultValue = 0) => values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static void SetInt(string key, int value) => values[key] = value;
        public static string GetString(string key, string defaultValue = "") => values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public static void SetString(string key, string value) => values[key] = value;
        public static bool HasKey(string key) => values.ContainsKey(key);
        public static void DeleteAll() => values.Clear();
    }

    public class TextAsset : Object
    {
        public string text { get; }
        public TextAsset(string text) { this.text = text; }
    }

    public static class Resources
    {
        private static readonly Dictionary<(string, Type), Object> loaded = new Dictionary<(string, Type), Object>();

        public static T Load<T>(string path) where T : Object
        {
            if (loaded.TryGetValue((path, typeof(T)), out var cached) && cached) return (T)cached;
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path);
            Object asset = null;
            if (typeof(T).IsAssignableFrom(typeof(TextAsset)) && File.Exists(file + ".txt"))
                asset = new TextAsset(File.ReadAllText(file + ".txt"));
            else if (typeof(ScriptableObject).IsAssignableFrom(typeof(T)) && File.Exists(file + ".json"))
                asset = Serialization.FromJson(typeof(T), File.ReadAllText(file + ".json"));
            if (asset == null) return null;
            asset.name = Path.GetFileName(path);
            return (T)(loaded[(path, typeof(T))] = asset);
        }

        // Host's reset: loaded assets count as destroyed, so the next Load reads the files again.
        internal static void Unload()
        {
            foreach (var asset in loaded.Values) asset.destroyed = true;
            loaded.Clear();
        }
    }
}
