// Stand-in for the engine (UnityEngine): Resources returns the prefab templates and assets that the host
// registered by path, built on first load, or a text file of the game's Resources folder as a TextAsset; else null.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<string, Func<Object>> builders = new Dictionary<string, Func<Object>>();
        static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

        /// <summary>The host registers what a Resources folder holds at that path; a GameObject builder makes a
        /// prefab template.</summary>
        public static void Register(string path, Func<Object> builder) { builders[path] = builder; loaded.Remove(path); }

        internal static void Reset() { loaded.Clear(); }

        public static Object Load(string path)
        {
            Object o;
            if (loaded.TryGetValue(path, out o) && o) return o;
            Func<Object> builder;
            if (!builders.TryGetValue(path, out builder)) return LoadTextFile(path);
            o = null;
            Engine.BuildTemplate(() => { o = builder(); return o as GameObject; });
            loaded[path] = o;
            return o;
        }
        /// <summary>A text file in the Resources folder beside the game (path.txt) is a TextAsset.</summary>
        static Object LoadTextFile(string path)
        {
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".txt");
            return File.Exists(file) ? loaded[path] = new TextAsset(File.ReadAllText(file)) { name = Path.GetFileName(path) } : null;
        }

        public static T Load<T>(string path) where T : Object
        {
            Object o = Load(path);
            if (o is T) return (T)o;
            GameObject go = o as GameObject;
            return go != null && typeof(Component).IsAssignableFrom(typeof(T)) ? (T)(object)go.GetComponent(typeof(T)) : null;
        }
        public static Object Load(string path, Type type)
        {
            Object o = Load(path);
            return type.IsInstanceOfType(o) ? o : null;
        }
        public static T[] LoadAll<T>(string path) where T : Object
        {
            string prefix = path.TrimEnd('/') + "/";
            return builders.Keys.Where(k => path == "" || k.StartsWith(prefix)).OrderBy(k => k)
                .Select(Load<T>).Where(o => o != null).ToArray();
        }
    }
}
