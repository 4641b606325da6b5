// Stand-in for the Unity engine: Resources (JSON prefabs and assets, text files, blank art), ResourceRequest, Instantiate's copier.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    public sealed class ResourceRequest : AsyncOperation
    {
        readonly Object m_asset;
        internal ResourceRequest(Object asset) : base(null) { m_asset = asset; }
        public Object asset => m_asset;
    }

    public static class Resources
    {
        static readonly Dictionary<(string, Type), Object> s_cache = new Dictionary<(string, Type), Object>();
        static readonly string[] s_textExtensions = { ".txt", ".xml", ".json", ".bytes", ".csv" };

        internal static void ClearCache()
        {
            foreach (Object o in s_cache.Values) DestroyAsset(o);
            s_cache.Clear();
        }
        static void DestroyAsset(Object o)
        {
            if (o is GameObject go) foreach (GameObject g in go.SelfAndDescendants(true).ToArray()) { g.m_destroyed = true; foreach (Component c in g.m_components) c.m_destroyed = true; }
            else if (o != null) o.m_destroyed = true;
        }

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
        public static Object Load(string path) => Load(path, typeof(Object));
        public static Object Load(string path, Type systemTypeInstance)
        {
            if (path == null) return null;
            path = path.Replace('\\', '/').Trim('/');
            // A prefab loaded as a component type gives that component of the prefab's root.
            if (typeof(Component).IsAssignableFrom(systemTypeInstance)) return (Load(path, typeof(GameObject)) as GameObject)?.GetComponent(systemTypeInstance);
            if (systemTypeInstance == typeof(Object)) return Load(path, typeof(GameObject)) ?? LoadUntypedAsset(path) ?? Load(path, typeof(TextAsset));
            var key = (path, systemTypeInstance);
            if (s_cache.TryGetValue(key, out Object cached) && Object.Alive(cached)) return cached;
            Object asset = LoadFile(Path.Combine(EngineHost.ResourcesPath, path), systemTypeInstance);
            if (asset != null) s_cache[key] = asset;
            return asset;
        }

        // An untyped load of a ScriptableObject: the asset names its class in "m_Script", as Unity's asset files do.
        static Object LoadUntypedAsset(string path)
        {
            string file = Path.Combine(EngineHost.ResourcesPath, path) + ".asset.json";
            if (!File.Exists(file)) return null;
            using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(file)))
                return doc.RootElement.TryGetProperty("m_Script", out JsonElement script) && Prefab.FindType(script.GetString()) is Type type
                    ? Load(path, type) : null;
        }

        // Loads the asset of the given type whose path (without extensions) is `full`.
        static Object LoadFile(string full, Type type)
        {
            if (type == typeof(GameObject))
                return File.Exists(full + ".prefab.json") ? Prefab.Load(full + ".prefab.json") : null;
            if (typeof(ScriptableObject).IsAssignableFrom(type))
                return File.Exists(full + ".asset.json") ? LoadScriptable(full + ".asset.json", type) : null;
            if (type == typeof(TextAsset))
            {
                string file = s_textExtensions.Select(x => full + x).FirstOrDefault(File.Exists) ?? (File.Exists(full) ? full : null);
                return file == null ? null : new TextAsset(File.ReadAllBytes(file)) { name = AssetName(file) };
            }
            if (type.IsAbstract) return null;
            // Art (sprites, textures, sounds, materials, fonts...) is a blank placeholder named after the path.
            var art = (Object)Activator.CreateInstance(type, true);
            art.name = Path.GetFileName(full);
            return art;
        }

        static Object LoadScriptable(string file, Type type)
        {
            var so = ScriptableObject.CreateInstance(type);
            so.name = AssetName(file);
            using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(file), new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip }))
                Serialization.Populate(so, doc.RootElement, null);
            Serialization.FillDefaults(so);
            return so;
        }

        internal static string AssetName(string file)
        {
            string name = Path.GetFileName(file);
            foreach (string x in new[] { ".prefab.json", ".asset.json" })
                if (name.EndsWith(x)) return name.Substring(0, name.Length - x.Length);
            return Path.GetFileNameWithoutExtension(name);
        }

        public static T[] LoadAll<T>(string path) where T : Object => LoadAll(path, typeof(T)).Cast<T>().ToArray();
        public static Object[] LoadAll(string path) => LoadAll(path, typeof(Object));
        // Every asset of the type in the folder and its subfolders.
        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            string root = EngineHost.ResourcesPath;
            string folder = Path.Combine(root, (path ?? "").Replace('\\', '/').Trim('/'));
            if (!Directory.Exists(folder)) return new Object[0];
            var result = new List<Object>();
            foreach (string file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
            {
                string rel = Path.GetRelativePath(root, file).Replace('\\', '/');
                string dir = Path.GetDirectoryName(rel).Replace('\\', '/');
                string assetPath = (dir.Length > 0 ? dir + "/" : "") + AssetName(file);
                bool prefab = file.EndsWith(".prefab.json"), scriptable = file.EndsWith(".asset.json");
                bool text = !prefab && !scriptable && (s_textExtensions.Contains(Path.GetExtension(file)) || Path.GetExtension(file) == "");
                bool wanted = prefab ? systemTypeInstance == typeof(GameObject) || systemTypeInstance == typeof(Object) || typeof(Component).IsAssignableFrom(systemTypeInstance)
                    : scriptable ? typeof(ScriptableObject).IsAssignableFrom(systemTypeInstance)
                    : text && (systemTypeInstance == typeof(TextAsset) || systemTypeInstance == typeof(Object));
                if (!wanted) continue;
                Object asset = text ? new TextAsset(File.ReadAllBytes(file)) { name = AssetName(file) } : Load(assetPath, systemTypeInstance);
                if (asset != null && systemTypeInstance.IsInstanceOfType(asset)) result.Add(asset);
            }
            return result.ToArray();
        }

        // The asset is read at once and the request is done on the next frame.
        public static ResourceRequest LoadAsync<T>(string path) where T : Object => LoadAsync(path, typeof(T));
        public static ResourceRequest LoadAsync(string path) => LoadAsync(path, typeof(Object));
        public static ResourceRequest LoadAsync(string path, Type type) => new ResourceRequest(Load(path, type));
    }

    // Reads <name>.prefab.json into an inactive template outside the scene.
    internal static class Prefab
    {
        static Dictionary<string, Type> s_types;
        static int s_assemblyCount;

        internal static Type FindType(string name)
        {
            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
            if (s_types == null || (!s_types.ContainsKey(name) && assemblies.Length != s_assemblyCount))
            {
                try { Assembly.Load("Assembly-CSharp"); } catch (Exception) { }
                assemblies = AppDomain.CurrentDomain.GetAssemblies();
                s_assemblyCount = assemblies.Length;
                s_types = new Dictionary<string, Type>();
                var shortNames = new Dictionary<string, List<Type>>();
                foreach (Assembly a in assemblies)
                {
                    Type[] types;
                    try { types = a.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                    foreach (Type t in types)
                    {
                        if (!typeof(Component).IsAssignableFrom(t) && !typeof(ScriptableObject).IsAssignableFrom(t)) continue;
                        s_types[t.FullName] = t;
                        if (!shortNames.TryGetValue(t.Name, out List<Type> l)) shortNames[t.Name] = l = new List<Type>();
                        l.Add(t);
                    }
                }
                foreach (var kv in shortNames) if (kv.Value.Count == 1 && !s_types.ContainsKey(kv.Key)) s_types[kv.Key] = kv.Value[0];
            }
            return s_types.TryGetValue(name, out Type type) ? type : null;
        }

        internal static GameObject Load(string file)
        {
            using JsonDocument doc = JsonDocument.Parse(File.ReadAllText(file), new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip });
            var pending = new List<(Component, JsonElement)>();
            GameObject root = Build(doc.RootElement, null, Resources.AssetName(file), pending);
            Serialization.RefResolver refs = (path, type) =>
            {
                Transform t = string.IsNullOrEmpty(path) ? root.transform : root.transform.Find(path);
                if (t == null) { Debug.LogWarning("Prefab " + root.name + ": no object at '" + path + "'"); return null; }
                if (type == typeof(GameObject) || type == typeof(Object)) return t.gameObject;
                return t.gameObject.GetComponent(type);
            };
            foreach (var (c, fields) in pending) Serialization.Populate(c, fields, refs);
            foreach (var (c, _) in pending) Serialization.FillDefaults(c);
            return root;
        }

        static GameObject Build(JsonElement n, Transform parent, string defaultName, List<(Component, JsonElement)> pending)
        {
            string name = n.TryGetProperty("name", out JsonElement e) ? e.GetString() : defaultName;
            bool rect = n.TryGetProperty("rect", out e) && e.ValueKind == JsonValueKind.True;
            var go = new GameObject(name, false, rect);
            if (n.TryGetProperty("active", out e)) go.m_activeSelf = e.GetBoolean();
            if (n.TryGetProperty("tag", out e)) go.tag = e.GetString();
            if (n.TryGetProperty("layer", out e)) go.layer = e.GetInt32();
            if (parent != null) go.transform.SetParent(parent, false);
            if (n.TryGetProperty("position", out e)) go.transform.localPosition = (Vector3)Serialization.FromJson(e, typeof(Vector3), null);
            if (n.TryGetProperty("rotation", out e)) go.transform.localRotation = Quaternion.Euler((Vector3)Serialization.FromJson(e, typeof(Vector3), null));
            if (n.TryGetProperty("scale", out e)) go.transform.localScale = (Vector3)Serialization.FromJson(e, typeof(Vector3), null);

            var claimed = new HashSet<Component>();
            if (n.TryGetProperty("components", out e))
                foreach (JsonElement ce in e.EnumerateArray())
                {
                    string typeName = ce.GetProperty("type").GetString();
                    Type type = FindType(typeName);
                    if (type == null) { Debug.LogError("Prefab " + name + ": unknown component type '" + typeName + "'"); continue; }
                    Component c;
                    if (typeof(Transform).IsAssignableFrom(type))
                    {
                        if (!type.IsInstanceOfType(go.transform)) go.SwapTransform((Transform)Activator.CreateInstance(type, true));
                        c = go.transform;
                    }
                    else c = go.m_components.FirstOrDefault(x => x.GetType() == type && !claimed.Contains(x)) ?? go.AddComponent(type);
                    claimed.Add(c);
                    if (ce.TryGetProperty("enabled", out JsonElement en) && c is Behaviour b) b.m_enabled = en.GetBoolean();
                    if (ce.TryGetProperty("fields", out JsonElement fields)) pending.Add((c, fields));
                }
            if (n.TryGetProperty("children", out e))
                foreach (JsonElement ch in e.EnumerateArray()) Build(ch, go.transform, "GameObject", pending);
            return go;
        }
    }

    // Instantiate: deep copy of an object tree (or of an asset), references inside the copy remapped.
    internal static class Cloner
    {
        internal static Object Clone(Object original, Vector3? position, Quaternion? rotation)
        {
            if (!Object.Alive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject src = original as GameObject ?? (original as Component)?.gameObject;
            if (src == null)
            {
                var copy = (Object)Serialization.Create(original.GetType());
                Serialization.CopyFields(original, copy, o => o);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            GameObject clone = CloneTree(src, null, map);
            clone.name = src.name + "(Clone)";
            Transform st = src.transform, ct = clone.transform;
            ct.localPosition = position ?? st.position;
            ct.localRotation = rotation ?? st.rotation;
            Func<Object, Object> remap = o => map.TryGetValue(o, out Object m) ? m : o;
            foreach (var kv in map)
                if (kv.Key is Component sc && !(sc is Transform)) Serialization.CopyFields(sc, kv.Value, remap);
            foreach (GameObject g in clone.SelfAndDescendants(true).ToArray())
            {
                g.m_inScene = true;
                World.AddObject(g);
                World.s_components.AddRange(g.m_components.Where(c => !(c is Transform)));
            }
            World.RefreshTree(clone);
            return map[original];
        }

        static GameObject CloneTree(GameObject src, Transform parent, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name, false, src.transform is RectTransform) { layer = src.layer, tag = src.tag, hideFlags = src.hideFlags };
            go.m_activeSelf = src.m_activeSelf;
            map[src] = go;
            Transform st = src.transform, t = go.transform;
            if (!(st is RectTransform) && st.GetType() != typeof(Transform)) go.SwapTransform((Transform)Activator.CreateInstance(st.GetType(), true));
            map[st] = go.transform;
            go.transform.localPosition = st.localPosition;
            go.transform.localRotation = st.localRotation;
            go.transform.localScale = st.localScale;
            if (st is RectTransform sr && go.transform is RectTransform r)
            {
                r.anchorMin = sr.anchorMin; r.anchorMax = sr.anchorMax; r.pivot = sr.pivot; r.sizeDelta = sr.sizeDelta;
            }
            if (parent != null) { go.transform.m_parent = parent; parent.m_children.Add(go.transform); }
            foreach (Component c in src.m_components)
            {
                if (c is Transform || c.m_destroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.m_gameObject = go;
                go.m_components.Add(copy);
                map[c] = copy;
            }
            foreach (Transform child in st.m_children) CloneTree(child.gameObject, go.transform, map);
            return go;
        }
    }
}
