// Stand-in for Unity's Resources, written for this project: prefabs are read from the data files under Engine.ResourcesRoot (see PrefabData); a path with no file gives a blank placeholder.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    /// <summary>
    /// Loads assets by path (relative to the Resources folder, without extension). Each path is read
    /// once and the same asset returned after. A prefab is a GameObject outside the scene; copy it
    /// into the scene with Instantiate.
    /// </summary>
    public static class Resources
    {
        private static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();

        /// <summary>Blank assets of kinds other than GameObject, by kind and path.</summary>
        private static readonly Dictionary<string, Object> blanks = new Dictionary<string, Object>();

        /// <summary>The prefab at the path; a blank GameObject named after the path's last part when there is no file.</summary>
        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        /// <summary>
        /// For a GameObject the prefab, for a component type that component of the prefab's root, for
        /// other asset kinds a blank asset of that kind named after the path's last part.
        /// </summary>
        public static T Load<T>(string path) where T : Object
        {
            return (T)Load(path, typeof(T));
        }

        internal static Object Load(string path, Type type)
        {
            if (type.IsAssignableFrom(typeof(GameObject)))
                return LoadPrefab(path);
            if (typeof(Component).IsAssignableFrom(type))
            {
                GameObject prefab = LoadPrefab(path);
                Component found = prefab.GetComponent(type);
                if (found == null && !File.Exists(FileOf(path)))
                {
                    found = prefab.Attach(type);
                    found.isAsset = true;
                }
                return found;
            }
            string key = type.FullName + "|" + path;
            Object blank;
            if (!blanks.TryGetValue(key, out blank))
            {
                blank = (Object)PrefabData.NewInstance(type);
                blank.name = LastPart(path);
                blank.isAsset = true;
                blanks.Add(key, blank);
            }
            return blank;
        }

        /// <summary>Every prefab file under the folder (and its subfolders), in path order.</summary>
        public static Object[] LoadAll(string path)
        {
            string root = Engine.ResourcesRoot;
            string folder = Path.Combine(root, path);
            if (!Directory.Exists(folder))
                return new Object[0];
            string[] files = Directory.GetFiles(folder, "*.json", SearchOption.AllDirectories);
            Array.Sort(files, StringComparer.Ordinal);
            List<Object> loaded = new List<Object>();
            foreach (string file in files)
            {
                string relative = Path.GetRelativePath(root, file);
                relative = relative.Substring(0, relative.Length - ".json".Length).Replace(Path.DirectorySeparatorChar, '/');
                loaded.Add(LoadPrefab(relative));
            }
            return loaded.ToArray();
        }

        /// <summary>Loads the path in the next frame; the request's asset is then what Load gives.</summary>
        public static ResourceRequest LoadAsync(string path)
        {
            ResourceRequest request = new ResourceRequest();
            request.Path = path;
            request.Type = typeof(Object);
            Engine.AddOperation(request);
            return request;
        }

        /// <summary>Forgets every loaded asset (the next load reads the files again).</summary>
        internal static void ClearCache()
        {
            prefabs.Clear();
            blanks.Clear();
        }

        private static GameObject LoadPrefab(string path)
        {
            GameObject prefab;
            if (prefabs.TryGetValue(path, out prefab))
                return prefab;
            string file = FileOf(path);
            if (File.Exists(file))
            {
                try
                {
                    prefab = PrefabData.Read(file, LastPart(path), x => prefabs[path] = x);
                }
                catch (Exception e)
                {
                    Debug.LogError(file + ": " + e.Message);
                    prefabs.TryGetValue(path, out prefab);
                }
            }
            if (prefab == null)
            {
                prefab = PrefabData.NewAsset(LastPart(path));
                prefabs[path] = prefab;
            }
            return prefab;
        }

        private static string FileOf(string path)
        {
            return Path.Combine(Engine.ResourcesRoot, path + ".json");
        }

        private static string LastPart(string path)
        {
            return path.Substring(path.LastIndexOf('/') + 1);
        }
    }
}
