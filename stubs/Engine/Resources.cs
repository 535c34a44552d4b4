// Engine stand-in: Resources, read from the Resources folder beside the program, and the views
// (.prefab) and ScriptableObject assets (.asset) in the text format of STANDIN.md.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

        internal static string Folder => Path.Combine(AppContext.BaseDirectory, "Resources");

        internal static void Forget() => loaded.Clear();

        /// <summary>
        /// Types not listed here, such as Sprite, find no file, so Load&lt;Sprite&gt; gives null,
        /// whereas Unity can load a sprite imported from an image.
        /// </summary>
        static string[] Extensions(Type type) =>
            type == typeof(TextAsset) ? new[] { ".json", ".txt" }
            : type == typeof(Texture2D) ? new[] { ".png" }
            : type == typeof(AudioClip) ? new[] { ".wav" }
            : typeof(ScriptableObject).IsAssignableFrom(type) ? new[] { ".asset" }
            : type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type) ? new[] { ".prefab" }
            : new string[0];

        public static T Load<T>(string path) where T : Object
        {
            foreach (string ext in Extensions(typeof(T)))
            {
                string file = Path.Combine(Folder, path + ext);
                if (File.Exists(file)) return As<T>(LoadFile(file, path));
            }
            return null;
        }

        public static T[] LoadAll<T>(string folder) where T : Object
        {
            string dir = Path.Combine(Folder, folder);
            if (!Directory.Exists(dir)) return new T[0];
            string[] exts = Extensions(typeof(T));
            return Directory.GetFiles(dir).Where(f => exts.Contains(Path.GetExtension(f))).OrderBy(f => f, StringComparer.Ordinal)
                .Select(f => As<T>(LoadFile(f, Path.Combine(folder, Path.GetFileNameWithoutExtension(f))))).Where(a => a != null).ToArray();
        }

        /// <summary>
        /// Does nothing, so every loaded asset stays cached in loaded until Forget.
        /// </summary>
        public static void UnloadUnusedAssets() { }

        static T As<T>(Object asset) where T : Object =>
            asset as T ?? (asset is GameObject go && typeof(Component).IsAssignableFrom(typeof(T)) ? go.GetComponent(typeof(T)) as T : null);

        static Object LoadFile(string file, string path)
        {
            if (loaded.TryGetValue(file, out Object asset)) return asset;
            switch (Path.GetExtension(file))
            {
                case ".png": asset = Texture2D.Decode(File.ReadAllBytes(file), path); break;
                case ".wav": asset = new AudioClip { name = path }; break;
                case ".prefab": asset = View.Build(View.Read(file), false, null); break;
                case ".asset": asset = View.ReadAsset(file); break;
                default: asset = new TextAsset { name = Path.GetFileName(path), text = File.ReadAllText(file) }; break;
            }
            return loaded[file] = asset;
        }
    }

    /// <summary>
    /// A view: one line per GameObject, "NAME [-] Component(member=value; ...) ...", two more spaces
    /// of indent for each level below the root. An odd space left over after the indent belongs to
    /// the name (the child " effects").
    /// </summary>
    internal sealed class View
    {
        sealed class Line
        {
            public int depth;
            public string name;
            public bool inactive;
            public List<(string type, List<(string member, string value)> members)> components;
        }

        readonly List<Line> lines = new List<Line>();
        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();

        internal static View Read(string file)
        {
            var view = new View();
            foreach (string raw in File.ReadAllLines(file))
            {
                if (raw.Trim().Length == 0 || raw.TrimStart().StartsWith("#")) continue;
                int spaces = raw.Length - raw.TrimStart(' ').Length, start = spaces / 2 * 2, end = start + 1;
                while (end < raw.Length && raw[end] != ' ') end++;
                string rest = raw.Substring(end).Trim();
                bool inactive = rest == "-" || rest.StartsWith("- ");
                view.lines.Add(new Line
                {
                    depth = spaces / 2,
                    name = raw.Substring(start, end - start),
                    inactive = inactive,
                    components = Components(inactive ? rest.Substring(1) : rest),
                });
            }
            return view;
        }

        static List<(string, List<(string, string)>)> Components(string s)
        {
            var list = new List<(string, List<(string, string)>)>();
            int i = 0;
            while (i < s.Length)
            {
                if (s[i] == ' ') { i++; continue; }
                int start = i;
                while (i < s.Length && s[i] != ' ' && s[i] != '(') i++;
                string type = s.Substring(start, i - start);
                var members = new List<(string, string)>();
                if (i < s.Length && s[i] == '(')
                {
                    int close = s.IndexOf(')', i);
                    foreach (string pair in s.Substring(i + 1, close - i - 1).Split(';'))
                    {
                        int eq = pair.IndexOf('=');
                        if (eq > 0) members.Add((pair.Substring(0, eq).Trim(), pair.Substring(eq + 1).Trim()));
                    }
                    i = close + 1;
                }
                list.Add((type, members));
            }
            return list;
        }

        /// <summary>Builds the view's objects; in the scene, its behaviours wake once the whole copy is built.</summary>
        internal static GameObject Build(View view, bool inScene, string name)
        {
            var objects = new List<GameObject>();
            var parents = new List<Transform>();
            foreach (Line line in view.lines)
            {
                var go = new GameObject(line.name, inScene, true);
                if (line.inactive) go.SetActive(false);
                if (line.depth > 0)
                {
                    go.transform.parentTransform = parents[line.depth - 1];
                    parents[line.depth - 1].children.Add(go.transform);
                }
                if (parents.Count > line.depth) parents.RemoveRange(line.depth, parents.Count - line.depth);
                parents.Add(go.transform);
                foreach (var (type, _) in line.components)
                    if (type != "RectTransform") go.AddComponent(TypeNamed(type), false);
                objects.Add(go);
            }
            GameObject root = objects[0];
            root.view = view;
            root.name = name ?? root.name;
            for (int i = 0; i < objects.Count; i++)
                foreach (var (type, members) in view.lines[i].components)
                {
                    Component c = type == "RectTransform" ? objects[i].transform : objects[i].GetComponent(TypeNamed(type));
                    foreach (var (member, value) in members) Set(c, member, value, root);
                }
            if (inScene)
            {
                Engine.roots.Add(root);
                if (root.activeInHierarchy) Engine.AwakeTree(root);
            }
            return root;
        }

        /// <summary>An .asset file: one component line for a ScriptableObject type.</summary>
        internal static ScriptableObject ReadAsset(string file)
        {
            var (type, members) = Components(File.ReadAllText(file).Trim())[0];
            var asset = (ScriptableObject)Activator.CreateInstance(TypeNamed(type), true);
            asset.name = Path.GetFileNameWithoutExtension(file);
            foreach (var (member, value) in members) Set(asset, member, value, null);
            return asset;
        }

        static Type TypeNamed(string name)
        {
            if (types.TryGetValue(name, out Type type)) return type;
            type = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException) { return new Type[0]; } })
                .FirstOrDefault(t => t.Name == name && (typeof(Component).IsAssignableFrom(t) || typeof(ScriptableObject).IsAssignableFrom(t)));
            return types[name] = type ?? throw new InvalidOperationException("No component type " + name);
        }

        static void Set(Object target, string member, string value, GameObject root)
        {
            Type t = target.GetType();
            PropertyInfo p = t.GetProperty(member, BindingFlags.Public | BindingFlags.Instance);
            FieldInfo f = p == null ? t.GetField(member, BindingFlags.Public | BindingFlags.Instance) : null;
            Type type = p?.PropertyType ?? f?.FieldType ?? throw new InvalidOperationException($"{t.Name} has no member {member}");
            object v = Parse(type, value, root);
            if (p != null) p.SetValue(target, v); else f.SetValue(target, v);
        }

        static object Parse(Type type, string value, GameObject root)
        {
            float[] n = value.Split(',').Select(x => float.TryParse(x, NumberStyles.Float, CultureInfo.InvariantCulture, out float r) ? r : 0).ToArray();
            if (type == typeof(string)) return value;
            if (type == typeof(bool)) return bool.Parse(value);
            if (type.IsEnum) return Enum.Parse(type, value);
            if (type == typeof(float) || type == typeof(int)) return Convert.ChangeType(n[0], type, CultureInfo.InvariantCulture);
            if (type == typeof(Vector2)) return new Vector2(n[0], n[1]);
            if (type == typeof(Vector3)) return new Vector3(n[0], n[1], n[2]);
            if (type == typeof(Color)) return new Color(n[0], n[1], n[2], n.Length > 3 ? n[3] : 1);
            if (type == typeof(RectOffset)) return new RectOffset { left = (int)n[0], right = (int)n[1], top = (int)n[2], bottom = (int)n[3] };
            if (type == typeof(Sprite)) return Sprite.Named(value);
            GameObject go = value.Length == 0 ? root : root.transform.Find(value)?.gameObject ?? throw new InvalidOperationException("No object " + value);
            return type == typeof(GameObject) ? go : go.GetComponent(type);
        }
    }
}
