// Stand-in for UnityEngine.Resources: loads assets from the Resources folders under Application.dataPath (001_MT/Assets).
// TextAsset from text/binary files, a ScriptableObject subclass from a .json of its fields, an empty GameObject from a
// .prefab file (a blank placeholder for missing art); anything else (sprites, ...) is absent: null.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly HashSet<string> s_TextExtensions = new HashSet<string> { ".txt", ".json", ".bytes", ".csv", ".xml", ".html", ".htm", ".yaml", ".fnt" };
        static readonly Dictionary<string, Object> s_Loaded = new Dictionary<string, Object>();
        static Dictionary<string, List<string>> s_Index;
        static string s_IndexedPath;

        // Resource path (lower case, no extension) -> files, over every Resources folder.
        static Dictionary<string, List<string>> Index
        {
            get
            {
                var root = Application.dataPath;
                if (s_Index != null && s_IndexedPath == root)
                    return s_Index;
                s_IndexedPath = root;
                s_Index = new Dictionary<string, List<string>>();
                if (!Directory.Exists(root))
                    return s_Index;
                foreach (var dir in Directory.EnumerateDirectories(root, "Resources", SearchOption.AllDirectories))
                    foreach (var file in Directory.EnumerateFiles(dir, "*", SearchOption.AllDirectories)) {
                        if (file.EndsWith(".meta", StringComparison.OrdinalIgnoreCase))
                            continue;
                        var rel = Path.GetRelativePath(dir, file).Replace('\\', '/');
                        var key = rel.Substring(0, rel.Length - Path.GetExtension(rel).Length).ToLowerInvariant();
                        if (!s_Index.TryGetValue(key, out var files))
                            s_Index[key] = files = new List<string>();
                        files.Add(file);
                    }
                return s_Index;
            }
        }

        static string Key(string path) => path.Replace('\\', '/').Trim('/').ToLowerInvariant();

        public static Object Load(string path) => Load(path, typeof(Object));

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (path == null || !Index.TryGetValue(Key(path), out var files))
                return null;
            foreach (var file in files) {
                var asset = LoadFile(file, systemTypeInstance);
                if (asset != null)
                    return asset;
            }
            return null;
        }

        static Object LoadFile(string file, Type type)
        {
            var ext = Path.GetExtension(file).ToLowerInvariant();
            Type kind;
            if (ext == ".prefab" && type.IsAssignableFrom(typeof(GameObject)))
                kind = typeof(GameObject);
            else if (typeof(ScriptableObject).IsAssignableFrom(type) && type != typeof(ScriptableObject) && !type.IsAbstract && ext == ".json")
                kind = type;
            else if (type.IsAssignableFrom(typeof(TextAsset)) && s_TextExtensions.Contains(ext))
                kind = typeof(TextAsset);
            else
                return null;

            var cacheKey = kind.FullName + "|" + file;
            if (s_Loaded.TryGetValue(cacheKey, out var cached) && cached)
                return cached;

            Object asset;
            // An empty GameObject with no components or children stands for the prefab here, where
            // Unity would load the prefab's saved hierarchy.
            if (kind == typeof(GameObject)) {
                // a prefab asset is not in the scene
                var prefab = new GameObject();
                GameObject.s_All.Remove(prefab);
                asset = prefab;
            } else if (kind == typeof(TextAsset)) {
                asset = new TextAsset(File.ReadAllBytes(file));
            } else {
                var so = (ScriptableObject)Activator.CreateInstance(kind, true);
                using (var doc = JsonDocument.Parse(File.ReadAllText(file)))
                    SerializedFields.Populate(so, doc.RootElement);
                so.Enable();
                asset = so;
            }
            asset.name = Path.GetFileNameWithoutExtension(file);
            s_Loaded[cacheKey] = asset;
            return asset;
        }

        /// <summary>
        /// Only forgets the cached entry, so a later Load builds a fresh object and the given one
        /// stays usable. It also accepts GameObjects and components, which Unity rejects when it
        /// unloads an asset's data.
        /// </summary>
        public static void UnloadAsset(Object assetToUnload)
        {
            foreach (var key in s_Loaded.Where(p => ReferenceEquals(p.Value, assetToUnload)).Select(p => p.Key).ToList())
                s_Loaded.Remove(key);
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            // Finishes at once without unloading anything, and every loaded asset stays cached.
            var op = new AsyncOperation();
            op.SetDone();
            return op;
        }

        public static T[] FindObjectsOfTypeAll<T>() where T : Object => FindObjectsOfTypeAll(typeof(T)).Cast<T>().ToArray();

        // Every object loaded: GameObjects and their components, active or not, and loaded assets.
        public static Object[] FindObjectsOfTypeAll(Type type)
        {
            var found = new List<Object>();
            foreach (var go in GameObject.s_All) {
                if (type.IsInstanceOfType(go))
                    found.Add(go);
                found.AddRange(go.m_Components.Where(type.IsInstanceOfType));
            }
            found.AddRange(s_Loaded.Values.Where(o => o && type.IsInstanceOfType(o)));
            return found.ToArray();
        }
    }
}
