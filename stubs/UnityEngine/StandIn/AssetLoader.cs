// Stand-in for Unity's asset database behind Resources: prefabs (.prefab) and ScriptableObjects (.asset) are XML
// files under <dataPath>/Resources (format in tools/UNITY_STANDIN.md), looked up case-insensitively and cached per
// path; art has no files and is a blank placeholder of the asked type named after the path's last part.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using UnityEngine.Events;

namespace UnityEngine.StandIn
{
    /// <summary>
    /// Resources calls reach Load, LoadAll and Unload here. Load finds a path's files through a
    /// lower-cased index that is built once per Reset, and reads each file through LoadFile, which
    /// hands the XML to AssetReader and caches the result per file, failures included as null. It
    /// then returns the first result that Match accepts. Unity's Resources.Load gives null for a
    /// path with no asset, but here an art type whose placeholder can be created always comes back
    /// as an object, cached per path and type and remade once destroyed.
    /// </summary>
    internal static class AssetLoader
    {
        private static readonly Dictionary<string, Object> s_Loaded = new Dictionary<string, Object>();
        private static readonly HashSet<GameObject> s_PrefabRoots = new HashSet<GameObject>();
        private static readonly Dictionary<string, Object> s_Placeholders = new Dictionary<string, Object>();
        private static Dictionary<string, List<string>> s_Index;

        internal static void Reset()
        {
            s_Loaded.Clear();
            s_PrefabRoots.Clear();
            s_Placeholders.Clear();
            s_Index = null;
        }

        internal static string ResourcesRoot { get { return Path.Combine(Application.s_DataPath ?? "", "Resources"); } }

        internal static bool IsPrefabRoot(GameObject go) { return s_PrefabRoots.Contains(go); }

        private static string Normalize(string path)
        {
            return (path ?? "").Replace('\\', '/').Trim('/');
        }

        private static void EnsureIndex()
        {
            if (s_Index != null) return;
            s_Index = new Dictionary<string, List<string>>();
            string root = ResourcesRoot;
            if (!Directory.Exists(root)) return;
            foreach (string file in Directory.EnumerateFiles(root, "*", SearchOption.AllDirectories))
            {
                string ext = Path.GetExtension(file).ToLowerInvariant();
                if (ext != ".prefab" && ext != ".asset") continue;
                string rel = Path.GetRelativePath(root, file).Replace('\\', '/');
                string key = rel.Substring(0, rel.Length - ext.Length).ToLowerInvariant();
                List<string> files;
                if (!s_Index.TryGetValue(key, out files)) s_Index[key] = files = new List<string>();
                files.Add(file);
            }
        }

        private static List<string> FilesFor(string path)
        {
            EnsureIndex();
            List<string> files;
            if (s_Index.TryGetValue(path.ToLowerInvariant(), out files)) return files;
            files = new List<string>();
            foreach (string ext in new[] { ".prefab", ".asset" })
            {
                string f = Path.Combine(ResourcesRoot, path + ext);
                if (File.Exists(f)) files.Add(f);
            }
            if (files.Count > 0) s_Index[path.ToLowerInvariant()] = files;
            return files;
        }

        // Resources.Load: the asset at path that fits type (a prefab's component for component types), a placeholder
        // for art types, else null.
        internal static Object Load(string path, Type type)
        {
            path = Normalize(path);
            if (type == null) type = typeof(Object);
            foreach (string file in FilesFor(path))
            {
                Object asset = LoadFile(file);
                object match = Match(asset, type);
                if (match != null) return (Object)match;
            }
            return IsArtType(type) ? Placeholder(path, type) : null;
        }

        internal static T[] LoadAll<T>(string folder) where T : Object
        {
            string prefix = Normalize(folder).ToLowerInvariant();
            if (prefix.Length > 0) prefix += "/";
            EnsureIndex();
            List<T> result = new List<T>();
            // Only .prefab and .asset files are indexed, so unlike Unity's Resources.LoadAll this
            // never returns textures, sprites, audio or other art, and a folder holding only art
            // gives an empty array. Keys are sorted ordinally, so the result order is fixed by the
            // lower-cased paths.
            foreach (string key in s_Index.Keys.Where(k => k.StartsWith(prefix, StringComparison.Ordinal)).OrderBy(k => k, StringComparer.Ordinal).ToList())
            {
                foreach (string file in s_Index[key])
                {
                    object match = Match(LoadFile(file), typeof(T));
                    if (match != null) result.Add((T)match);
                }
            }
            return result.ToArray();
        }

        internal static void Unload(Object asset)
        {
            if (asset is GameObject || asset is Component)
            {
                Debug.LogError("UnloadAsset may only be used on individual assets and can not be used on GameObject's / Components or AssetBundles");
                return;
            }
            foreach (string key in s_Loaded.Where(p => ReferenceEquals(p.Value, asset)).Select(p => p.Key).ToList()) s_Loaded.Remove(key);
            foreach (string key in s_Placeholders.Where(p => ReferenceEquals(p.Value, asset)).Select(p => p.Key).ToList()) s_Placeholders.Remove(key);
        }

        private static object Match(object asset, Type type)
        {
            if (asset == null) return null;
            if (type.IsInstanceOfType(asset)) return asset;
            GameObject go = asset as GameObject;
            if (go != null && (typeof(Component).IsAssignableFrom(type) || type.IsInterface)) return go.GetComponent(type);
            return null;
        }

        // Art and other engine assets that have no files here (Sprite, Texture2D, Material, Mesh, AudioClip, Shader...).
        internal static bool IsArtType(Type type)
        {
            return typeof(Object).IsAssignableFrom(type) && type != typeof(Object) && !type.IsAbstract
                && type != typeof(GameObject) && !typeof(Component).IsAssignableFrom(type) && !typeof(ScriptableObject).IsAssignableFrom(type);
        }

        internal static Object Placeholder(string path, Type type)
        {
            path = Normalize(path);
            string key = path.ToLowerInvariant() + "|" + type.AssemblyQualifiedName;
            Object o;
            if (s_Placeholders.TryGetValue(key, out o) && !o.m_Destroyed) return o;
            try
            {
                o = (Object)Activator.CreateInstance(type, true);
            }
            catch (Exception e)
            {
                Debug.LogError("Resources: can't make a placeholder " + type.Name + " for '" + path + "': " + e.Message);
                return null;
            }
            int slash = path.LastIndexOf('/');
            o.m_Name = slash < 0 ? path : path.Substring(slash + 1);
            s_Placeholders[key] = o;
            return o;
        }

        // ---------------------------------------------------------------- files

        private static Object LoadFile(string file)
        {
            Object asset;
            if (s_Loaded.TryGetValue(file, out asset)) return asset;
            XElement root;
            try
            {
                root = XDocument.Load(file).Root;
            }
            catch (Exception e) when (e is XmlException || e is IOException)
            {
                Debug.LogError("Resources: can't read " + file + ": " + e.Message);
                s_Loaded[file] = null;
                return null;
            }
            AssetReader reader = new AssetReader(file);
            switch (root.Name.LocalName)
            {
                case "GameObject":
                    asset = reader.ReadPrefab(root, go => { s_Loaded[file] = go; s_PrefabRoots.Add(go); });
                    break;
                case "ScriptableObject":
                    asset = reader.ReadScriptableObject(root, so => s_Loaded[file] = so);
                    break;
                default:
                    Debug.LogError("Resources: " + file + ": unknown asset root element <" + root.Name.LocalName + ">");
                    asset = null;
                    break;
            }
            s_Loaded[file] = asset;
            return asset;
        }

        internal static Object LoadForField(string path, Type type, string file)
        {
            Type ask = type;
            if (type.IsInterface || typeof(Component).IsAssignableFrom(type)) ask = typeof(GameObject);
            else if (!typeof(Object).IsAssignableFrom(type)) ask = typeof(Object);
            Object asset = Load(path, ask);
            object match = Match(asset, type);
            if (match == null) Debug.LogError("Resources: " + file + ": no asset '" + path + "' of type " + type.Name);
            return (Object)match;
        }
    }

    // Reads one asset file: a GameObject tree (prefab) or a ScriptableObject, with serialized field values.
    internal sealed class AssetReader
    {
        private readonly string _file;
        private GameObject _root;

        public AssetReader(string file) { _file = file; }

        private void Error(string message) { Debug.LogError("Resources: " + _file + ": " + message); }

        public GameObject ReadPrefab(XElement element, Action<GameObject> register)
        {
            List<KeyValuePair<Component, XElement>> pending = new List<KeyValuePair<Component, XElement>>();
            _root = BuildGameObject(element, null, pending);
            register(_root);
            foreach (KeyValuePair<Component, XElement> p in pending)
            {
                if (p.Key.m_Destroyed) continue;
                SetMembers(p.Key, p.Value);
            }
            return _root;
        }

        public ScriptableObject ReadScriptableObject(XElement element, Action<ScriptableObject> register)
        {
            string typeName = (string)element.Attribute("type");
            Type type = TypeResolver.Resolve(typeName);
            if (type == null || !typeof(ScriptableObject).IsAssignableFrom(type))
            {
                Error("unknown ScriptableObject type '" + typeName + "'");
                return null;
            }
            ScriptableObject so = Runtime.CreateScriptableObject(type);
            if (so == null) return null;
            so.m_Name = (string)element.Attribute("name") ?? Path.GetFileNameWithoutExtension(_file);
            register(so);
            SetMembers(so, element);
            Runtime.AwakeScriptableObject(so);
            return so;
        }

        private GameObject BuildGameObject(XElement e, Transform parent, List<KeyValuePair<Component, XElement>> pending)
        {
            GameObject go = GameObject.CreateDetached((string)e.Attribute("name") ?? "GameObject");
            string layer = (string)e.Attribute("layer");
            if (layer != null)
            {
                int l;
                if (int.TryParse(layer, NumberStyles.Integer, CultureInfo.InvariantCulture, out l)) go.m_Layer = l;
                else if ((l = LayerMask.NameToLayer(layer)) >= 0) go.m_Layer = l;
                else Error("unknown layer '" + layer + "'");
            }
            string tag = (string)e.Attribute("tag");
            if (tag != null) go.m_Tag = tag;
            string active = (string)e.Attribute("active");
            if (active != null) go.m_ActiveSelf = ParseBool(active);
            if (parent != null)
            {
                go.m_Transform.m_Parent = parent;
                parent.m_Children.Add(go.m_Transform);
            }
            foreach (XElement child in e.Elements())
            {
                switch (child.Name.LocalName)
                {
                    case "Transform":
                        ReadTransform(go.m_Transform, child);
                        break;
                    case "RectTransform":
                        // the swap keeps the plain transform's place, measured from the default anchors; a prefab's
                        // RectTransform starts at anchoredPosition 0 as in Unity unless its element gives one
                        RectTransform rectTransform = Runtime.EnsureRectTransform(go);
                        rectTransform.m_AnchoredPosition = Vector2.zero;
                        ReadTransform(rectTransform, child);
                        break;
                    case "Component":
                        ReadComponent(go, child, pending);
                        break;
                    case "GameObject":
                        BuildGameObject(child, go.m_Transform, pending);
                        break;
                    default:
                        Error("unknown element <" + child.Name.LocalName + "> in GameObject '" + go.m_Name + "'");
                        break;
                }
            }
            return go;
        }

        private void ReadComponent(GameObject go, XElement e, List<KeyValuePair<Component, XElement>> pending)
        {
            string typeName = (string)e.Attribute("type");
            Type type = TypeResolver.Resolve(typeName);
            if (type == null || !typeof(Component).IsAssignableFrom(type))
            {
                Error("unknown component type '" + typeName + "' on '" + go.m_Name + "'");
                return;
            }
            Component c = Runtime.AddComponent(go, type, false);
            if (c == null) return;
            string enabled = (string)e.Attribute("enabled");
            Behaviour b = c as Behaviour;
            if (enabled != null && b != null) b.m_Enabled = ParseBool(enabled);
            if (c is Transform) ReadTransform((Transform)c, e);
            else pending.Add(new KeyValuePair<Component, XElement>(c, e));
        }

        private void ReadTransform(Transform t, XElement e)
        {
            RectTransform rt = t as RectTransform;
            string[] order = { "pivot", "anchorMin", "anchorMax", "sizeDelta", "anchoredPosition", "offsetMin", "offsetMax", "localPosition", "localEulerAngles", "localRotation", "localScale", "type", "enabled" };
            foreach (XAttribute a in e.Attributes())
                if (Array.IndexOf(order, a.Name.LocalName) < 0 || (rt == null && a.Name.LocalName.StartsWith("anchor", StringComparison.Ordinal)))
                    Error("unknown transform attribute '" + a.Name.LocalName + "'");
            foreach (string n in order)
            {
                string v = (string)e.Attribute(n);
                if (v == null) continue;
                try
                {
                    switch (n)
                    {
                        case "localPosition": t.localPosition = (Vector3)ParseScalar(typeof(Vector3), v); break;
                        case "localEulerAngles": t.localEulerAngles = (Vector3)ParseScalar(typeof(Vector3), v); break;
                        case "localRotation": t.localRotation = (Quaternion)ParseScalar(typeof(Quaternion), v); break;
                        case "localScale": t.localScale = (Vector3)ParseScalar(typeof(Vector3), v); break;
                    }
                    if (rt == null) continue;
                    switch (n)
                    {
                        case "pivot": rt.m_Pivot = (Vector2)ParseScalar(typeof(Vector2), v); break;
                        case "anchorMin": rt.m_AnchorMin = (Vector2)ParseScalar(typeof(Vector2), v); break;
                        case "anchorMax": rt.m_AnchorMax = (Vector2)ParseScalar(typeof(Vector2), v); break;
                        case "sizeDelta": rt.m_SizeDelta = (Vector2)ParseScalar(typeof(Vector2), v); break;
                        case "anchoredPosition": rt.m_AnchoredPosition = (Vector2)ParseScalar(typeof(Vector2), v); break;
                        case "offsetMin": rt.offsetMin = (Vector2)ParseScalar(typeof(Vector2), v); break;
                        case "offsetMax": rt.offsetMax = (Vector2)ParseScalar(typeof(Vector2), v); break;
                    }
                }
                catch (FormatException ex)
                {
                    Error("bad value '" + v + "' for " + n + ": " + ex.Message);
                }
            }
        }

        // ---------------------------------------------------------------- members

        private void SetMembers(object target, XElement e)
        {
            Type type = target.GetType();
            foreach (XElement child in e.Elements())
            {
                string name = child.Name.LocalName;
                Member m = Member.Find(type, name);
                if (m == null)
                {
                    Error(type.Name + " has no serialized field '" + name + "'");
                    continue;
                }
                object existing = m.CanGet ? m.Get(target) : null;
                bool ok;
                object value = ReadValue(m.Type, child, existing, out ok);
                if (!ok) continue;
                if (m.CanSet) m.Set(target, value);
                else if (!ReferenceEquals(value, existing)) Error(type.Name + "." + name + " can't be set");
            }
        }

        private object ReadValue(Type t, XElement e, object existing, out bool ok)
        {
            ok = true;
            string refPath = (string)e.Attribute("ref");
            if (refPath != null) return ResolveRef(refPath, t, out ok);
            string assetPath = (string)e.Attribute("asset");
            if (assetPath != null) return AssetLoader.LoadForField(assetPath, t, _file);
            if (Serialization.IsUnityEvent(t)) return ReadEvent(t, e, existing as UnityEventBase);
            if (t.IsArray)
            {
                Type et = t.GetElementType();
                List<object> items = ReadItems(et, e);
                Array a = Array.CreateInstance(et, items.Count);
                for (int i = 0; i < items.Count; i++) a.SetValue(items[i], i);
                return a;
            }
            if (Serialization.IsList(t))
            {
                Type et = t.GetGenericArguments()[0];
                System.Collections.IList list = (System.Collections.IList)Activator.CreateInstance(t);
                foreach (object item in ReadItems(et, e)) list.Add(item);
                return list;
            }
            if (typeof(Object).IsAssignableFrom(t))
            {
                if (e.Value.Trim().Length > 0) { Error("<" + e.Name.LocalName + "> needs ref= or asset="); ok = false; }
                return null;
            }
            if (t == typeof(string)) return e.Value;
            if (!e.HasElements)
            {
                try
                {
                    return ParseScalar(t, e.Value.Trim());
                }
                catch (Exception ex) when (ex is FormatException || ex is ArgumentException || ex is OverflowException || ex is InvalidCastException)
                {
                    Error("bad value '" + e.Value.Trim() + "' for " + e.Name.LocalName + " (" + t.Name + ")");
                    ok = false;
                    return null;
                }
            }
            if (t.IsInterface || t.IsAbstract)
            {
                Error("can't create an instance of " + t.Name + " for <" + e.Name.LocalName + ">");
                ok = false;
                return null;
            }
            object instance = existing ?? Serialization.NewInstance(t);
            SetMembers(instance, e);
            return instance;
        }

        private List<object> ReadItems(Type et, XElement e)
        {
            List<object> items = new List<object>();
            foreach (XElement item in e.Elements())
            {
                if (item.Name.LocalName != "item") { Error("expected <item> in <" + e.Name.LocalName + ">, found <" + item.Name.LocalName + ">"); continue; }
                bool ok;
                object v = ReadValue(et, item, null, out ok);
                items.Add(ok ? v : (et.IsValueType ? Activator.CreateInstance(et) : null));
            }
            return items;
        }

        private object ResolveRef(string path, Type t, out bool ok)
        {
            ok = false;
            if (_root == null) { Error("ref='" + path + "' is only allowed inside a prefab"); return null; }
            Transform tr = path.Length == 0 ? _root.m_Transform : _root.m_Transform.Find(path);
            if (tr == null) { Error("ref='" + path + "': no such object in the prefab"); return null; }
            GameObject go = tr.m_GameObject;
            object result;
            if (t == typeof(GameObject) || t == typeof(Object) || t == typeof(object)) result = go;
            else if (typeof(Transform).IsAssignableFrom(t)) result = t.IsInstanceOfType(go.m_Transform) ? go.m_Transform : null;
            else if (typeof(Component).IsAssignableFrom(t) || t.IsInterface) result = go.GetComponent(t);
            else { Error("ref='" + path + "' can't fill a field of type " + t.Name); return null; }
            if (result == null) { Error("ref='" + path + "': object '" + go.m_Name + "' has no " + t.Name); return null; }
            ok = true;
            return result;
        }

        private UnityEventBase ReadEvent(Type t, XElement e, UnityEventBase ev)
        {
            if (ev == null) ev = (UnityEventBase)Serialization.NewInstance(t);
            foreach (XElement call in e.Elements())
            {
                if (call.Name.LocalName != "call") { Error("expected <call> in <" + e.Name.LocalName + ">"); continue; }
                string method = (string)call.Attribute("method");
                if (string.IsNullOrEmpty(method)) { Error("<call> without method"); continue; }
                Object target = ResolveCallTarget((string)call.Attribute("target") ?? "", (string)call.Attribute("component") ?? "");
                if (target == null) continue;
                var persistent = new PersistentCall { Target = target, MethodName = method, Argument = (string)call.Attribute("arg") };
                string argRef = (string)call.Attribute("argRef");
                if (argRef != null)
                {
                    bool ok;
                    persistent.ObjectArgument = (Object)ResolveRef(argRef, typeof(GameObject), out ok);
                    if (!ok) continue;
                }
                ev.AddPersistentCall(persistent);
            }
            return ev;
        }

        private Object ResolveCallTarget(string path, string component)
        {
            if (_root == null) { Error("<call> targets are only allowed inside a prefab"); return null; }
            Transform tr = path.Length == 0 ? _root.m_Transform : _root.m_Transform.Find(path);
            if (tr == null) { Error("<call target='" + path + "'>: no such object in the prefab"); return null; }
            if (component.Length == 0 || component == "GameObject") return tr.m_GameObject;
            Type type = TypeResolver.Resolve(component);
            if (type == null) { Error("<call component='" + component + "'>: unknown type"); return null; }
            Component c = tr.m_GameObject.GetComponent(type);
            if (c == null) Error("<call>: object '" + tr.m_GameObject.m_Name + "' has no " + component);
            return c;
        }

        // ---------------------------------------------------------------- scalars

        private static bool ParseBool(string s)
        {
            s = s.Trim();
            if (s == "1") return true;
            if (s == "0") return false;
            return bool.Parse(s);
        }

        private static float[] Floats(string s, int min, int max)
        {
            string[] parts = s.Split(',');
            if (parts.Length < min || parts.Length > max) throw new FormatException("expected " + min + (max != min ? "-" + max : "") + " comma-separated numbers");
            float[] r = new float[parts.Length];
            for (int i = 0; i < parts.Length; i++) r[i] = float.Parse(parts[i].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture);
            return r;
        }

        internal static object ParseScalar(Type t, string s)
        {
            if (t == typeof(bool)) return ParseBool(s);
            if (t.IsEnum) return Enum.Parse(t, s.Replace('|', ','), true);
            if (t == typeof(char)) return s.Length > 0 ? s[0] : '\0';
            if (t.IsPrimitive || t == typeof(decimal)) return Convert.ChangeType(s, t, CultureInfo.InvariantCulture);
            if (t == typeof(Vector2)) { float[] f = Floats(s, 2, 2); return new Vector2(f[0], f[1]); }
            if (t == typeof(Vector3)) { float[] f = Floats(s, 2, 3); return new Vector3(f[0], f[1], f.Length > 2 ? f[2] : 0f); }
            if (t == typeof(Quaternion)) { float[] f = Floats(s, 4, 4); return new Quaternion(f[0], f[1], f[2], f[3]); }
            if (t == typeof(Rect)) { float[] f = Floats(s, 4, 4); return new Rect(f[0], f[1], f[2], f[3]); }
            if (t == typeof(Color))
            {
                Color c;
                if (s.StartsWith("#", StringComparison.Ordinal))
                {
                    if (!ColorUtility.TryParseHtmlString(s, out c)) throw new FormatException("bad color " + s);
                    return c;
                }
                float[] f = Floats(s, 3, 4);
                return new Color(f[0], f[1], f[2], f.Length > 3 ? f[3] : 1f);
            }
            if (t.IsValueType)
            {
                // other numeric structs of the stand-in (Vector4, Color32, ...): comma-separated values in field order
                FieldInfo[] fields = t.GetFields(BindingFlags.Instance | BindingFlags.Public);
                string[] parts = s.Split(',');
                if (fields.Length == 0 || parts.Length != fields.Length || fields.Any(f => !f.FieldType.IsPrimitive)) throw new FormatException("can't read a " + t.Name + " from '" + s + "'");
                object boxed = Activator.CreateInstance(t);
                for (int i = 0; i < fields.Length; i++)
                    fields[i].SetValue(boxed, Convert.ChangeType(parts[i].Trim(), fields[i].FieldType, CultureInfo.InvariantCulture));
                return boxed;
            }
            throw new FormatException("can't read a " + t.Name + " from text");
        }
    }

    // A serialized field (or, on the stand-in's own classes, a property) that a prefab element names.
    internal sealed class Member
    {
        private static readonly Dictionary<string, Member> s_Cache = new Dictionary<string, Member>();

        private FieldInfo _field;
        private PropertyInfo _property;

        public Type Type { get { return _field != null ? _field.FieldType : _property.PropertyType; } }
        public bool CanGet { get { return _field != null || _property.CanRead; } }
        public bool CanSet { get { return _field != null || _property.CanWrite; } }
        public object Get(object target) { return _field != null ? _field.GetValue(target) : _property.GetValue(target); }
        public void Set(object target, object value) { if (_field != null) _field.SetValue(target, value); else _property.SetValue(target, value); }

        public static Member Find(Type type, string name)
        {
            string key = type.AssemblyQualifiedName + "|" + name;
            Member m;
            lock (s_Cache)
            {
                if (s_Cache.TryGetValue(key, out m)) return m;
            }
            m = Build(type, name);
            lock (s_Cache) s_Cache[key] = m;
            return m;
        }

        private static Member Build(Type type, string name)
        {
            FieldInfo[] fields = Serialization.SerializedFields(type);
            foreach (FieldInfo f in fields)
                if (f.Name == name) return new Member { _field = f };
            foreach (FieldInfo f in fields)
                foreach (global::UnityEngine.Serialization.FormerlySerializedAsAttribute a in f.GetCustomAttributes(typeof(global::UnityEngine.Serialization.FormerlySerializedAsAttribute), false))
                    if (a.oldName == name) return new Member { _field = f };
            foreach (FieldInfo f in fields)
                if (f.Name == "<" + name + ">k__BackingField") return new Member { _field = f };
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
            {
                if (!Serialization.IsStandInType(t)) continue;
                PropertyInfo p = t.GetProperty(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly);
                if (p != null && p.GetIndexParameters().Length == 0 && (p.CanWrite || (p.CanRead && Serialization.IsUnityEvent(p.PropertyType))))
                    return new Member { _property = p };
            }
            return null;
        }
    }
}
