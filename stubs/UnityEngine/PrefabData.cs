// Stand-in for Unity's saved prefab data, written for this project: reads the Resources/<path>.json files into GameObject trees, and says which fields are saved data (what the reader fills and Instantiate copies).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// One prefab file: a GameObject tree
    /// {"name", "tag", "layer", "active", "transform": {"position", "rotation", "scale"},
    ///  "components": [{"type": class name, "fields": {…}}], "children": […]}.
    /// The root takes the file's name. Field values: numbers, bools, strings, enums by member name or
    /// number, arrays and lists as JSON arrays, data classes and structs as JSON objects,
    /// Vector2/3/4, Quaternion, Color (any struct with a constructor of numbers) as JSON arrays;
    /// object references as {"prefab": "Folder/Name"} (another Resources file), {"path": "a/b",
    /// "component": "Class"} (an object in the same tree; "" is the root) or, for assets that are not
    /// GameObjects or components (AnimationClip, Material …), a JSON object of their fields.
    /// </summary>
    internal class PrefabData
    {
        private static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();

        private static readonly Dictionary<Type, FieldInfo[]> savedFields = new Dictionary<Type, FieldInfo[]>();

        private static bool referencesLoaded;

        private readonly string file;

        private GameObject root;

        /// <summary>The objects whose fields are filled once the whole tree exists (so paths resolve).</summary>
        private readonly List<KeyValuePair<object, JsonElement>> pending = new List<KeyValuePair<object, JsonElement>>();

        private PrefabData(string file)
        {
            this.file = file;
        }

        /// <summary>
        /// Reads the file into an asset tree named assetName. remember gets the root before its fields
        /// are filled, so prefabs that refer to each other (or to themselves) find it.
        /// </summary>
        internal static GameObject Read(string file, string assetName, Action<GameObject> remember)
        {
            JsonDocumentOptions options = new JsonDocumentOptions();
            options.AllowTrailingCommas = true;
            options.CommentHandling = JsonCommentHandling.Skip;
            using (JsonDocument document = JsonDocument.Parse(File.ReadAllText(file), options))
            {
                PrefabData reader = new PrefabData(file);
                reader.root = reader.Build(document.RootElement, null);
                reader.root.name = assetName;
                remember(reader.root);
                foreach (KeyValuePair<object, JsonElement> each in reader.pending)
                    reader.Fill(each.Key, each.Value, false);
                AddRequired(reader.root);
                CompleteTree(reader.root);
                return reader.root;
            }
        }

        /// <summary>A GameObject that is an asset: not in the scene, never destroyed.</summary>
        internal static GameObject NewAsset(string name)
        {
            GameObject asset = new GameObject(name, false);
            asset.isAsset = true;
            asset.transform.isAsset = true;
            return asset;
        }

        private GameObject Build(JsonElement data, Transform parent)
        {
            JsonElement value;
            GameObject built = NewAsset(data.TryGetProperty("name", out value) ? value.GetString() : "GameObject");
            if (data.TryGetProperty("tag", out value))
                built.tag = value.GetString();
            if (data.TryGetProperty("layer", out value))
                built.layer = value.GetInt32();
            if (data.TryGetProperty("active", out value))
                built.SetActiveSilently(value.GetBoolean());
            if (data.TryGetProperty("transform", out value))
            {
                JsonElement part;
                if (value.TryGetProperty("position", out part))
                    built.transform.localPosition = (Vector3)ReadValue(part, typeof(Vector3));
                if (value.TryGetProperty("rotation", out part))
                    built.transform.localRotation = (Quaternion)ReadValue(part, typeof(Quaternion));
                if (value.TryGetProperty("scale", out part))
                    built.transform.localScale = (Vector3)ReadValue(part, typeof(Vector3));
            }
            if (parent != null)
            {
                built.transform.parentTransform = parent;
                parent.children.Add(built.transform);
            }
            if (data.TryGetProperty("components", out value))
            {
                foreach (JsonElement componentData in value.EnumerateArray())
                {
                    string typeName = componentData.GetProperty("type").GetString();
                    Type type = FindType(typeName);
                    if (type == null || !typeof(Component).IsAssignableFrom(type))
                    {
                        Debug.LogWarning(file + ": there is no component class " + typeName);
                        continue;
                    }
                    Component component = type == typeof(Transform) ? built.transform : built.Attach(type);
                    component.isAsset = true;
                    JsonElement fields;
                    if (componentData.TryGetProperty("fields", out fields))
                        pending.Add(new KeyValuePair<object, JsonElement>(component, fields));
                }
            }
            if (data.TryGetProperty("children", out value))
            {
                foreach (JsonElement child in value.EnumerateArray())
                    Build(child, built.transform);
            }
            return built;
        }

        /// <summary>Adds the components that [RequireComponent] asks for and the data does not list.</summary>
        private static void AddRequired(GameObject gameObject)
        {
            foreach (Component component in gameObject.components.ToArray())
            {
                foreach (Type required in Engine.RequiredComponents(component.GetType()))
                {
                    if (gameObject.GetComponent(required) == null)
                        gameObject.Attach(required).isAsset = true;
                }
            }
            foreach (Transform child in gameObject.transform.children)
                AddRequired(child.owner);
        }

        /// <summary>Sets the target's members from the JSON object; what cannot be set is logged as a warning.</summary>
        private void Fill(object target, JsonElement fields, bool skipType)
        {
            Type type = target.GetType();
            foreach (JsonProperty member in fields.EnumerateObject())
            {
                if (skipType && member.Name == "type")
                    continue;
                try
                {
                    if (!SetMember(target, member.Name, member.Value))
                        Debug.LogWarning(file + ": " + type.Name + " has no field " + member.Name);
                }
                catch (Exception e)
                {
                    Debug.LogWarning(file + ": " + type.Name + "." + member.Name + ": " + e.Message);
                }
            }
        }

        /// <summary>A saved field (public or [SerializeField]) of that name, else a public property the engine declares (the engine's own parts keep some data in properties).</summary>
        private bool SetMember(object target, string name, JsonElement value)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type type = target.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, flags);
                if (field != null && !field.IsInitOnly && (field.IsPublic || field.IsDefined(typeof(SerializeField), true)))
                {
                    field.SetValue(target, ReadValue(value, field.FieldType));
                    return true;
                }
            }
            PropertyInfo property = target.GetType().GetProperty(name, BindingFlags.Instance | BindingFlags.Public);
            if (property != null && property.GetSetMethod() != null && property.DeclaringType.Assembly == typeof(Object).Assembly)
            {
                property.SetValue(target, ReadValue(value, property.PropertyType));
                return true;
            }
            return false;
        }

        private object ReadValue(JsonElement value, Type type)
        {
            if (value.ValueKind == JsonValueKind.Null)
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (typeof(Object).IsAssignableFrom(type))
                return ReadReference(value, type);
            if (type == typeof(string))
                return value.GetString();
            if (type == typeof(bool))
                return value.GetBoolean();
            if (type.IsEnum)
            {
                if (value.ValueKind == JsonValueKind.String)
                    return Enum.Parse(type, value.GetString());
                return Enum.ToObject(type, value.GetInt64());
            }
            if (type == typeof(float) || type == typeof(double))
                return Convert.ChangeType(value.GetDouble(), type);
            if (type.IsPrimitive)
                return Convert.ChangeType(value.GetDecimal(), type);
            if (type.IsArray)
            {
                Type elementType = type.GetElementType();
                Array array = Array.CreateInstance(elementType, value.GetArrayLength());
                int index = 0;
                foreach (JsonElement item in value.EnumerateArray())
                    array.SetValue(ReadValue(item, elementType), index++);
                return array;
            }
            if (IsList(type))
            {
                Type elementType = type.GetGenericArguments()[0];
                IList list = (IList)Activator.CreateInstance(type);
                foreach (JsonElement item in value.EnumerateArray())
                    list.Add(ReadValue(item, elementType));
                return list;
            }
            if (value.ValueKind == JsonValueKind.Array && type.IsValueType)
                return ReadNumbers(value, type);
            if (value.ValueKind == JsonValueKind.Object)
            {
                object instance = NewInstance(type);
                Fill(instance, value, false);
                Complete(instance, 1);
                return instance;
            }
            throw new FormatException("a JSON " + value.ValueKind + " cannot be read as " + type.Name);
        }

        private static void CompleteTree(GameObject gameObject)
        {
            foreach (Component component in gameObject.components)
                Complete(component, 0);
            foreach (Transform child in gameObject.transform.children)
                CompleteTree(child.owner);
        }

        /// <summary>
        /// Gives the saved fields that the data left null the value Unity's serializer gives them:
        /// "" for a string, an empty array or list, a new instance of a [Serializable] class (to
        /// Unity's depth of 7).
        /// </summary>
        private static void Complete(object target, int depth)
        {
            foreach (FieldInfo field in SavedFields(target.GetType()))
            {
                Type type = field.FieldType;
                if (typeof(Object).IsAssignableFrom(type) || type.IsValueType)
                    continue;
                object value = field.GetValue(target);
                if (value == null)
                {
                    if (type == typeof(string))
                        value = string.Empty;
                    else if (type.IsArray)
                        value = Array.CreateInstance(type.GetElementType(), 0);
                    else if (IsList(type) || depth < 7)
                        value = NewInstance(type);
                    else
                        continue;
                    field.SetValue(target, value);
                }
                if (type != typeof(string) && !type.IsArray && !IsList(type) && depth < 7)
                    Complete(value, depth + 1);
            }
        }

        /// <summary>A struct made by its constructor that takes as many numbers as the array holds.</summary>
        private static object ReadNumbers(JsonElement value, Type type)
        {
            int count = value.GetArrayLength();
            foreach (ConstructorInfo constructor in type.GetConstructors())
            {
                ParameterInfo[] parameters = constructor.GetParameters();
                if (parameters.Length != count || !Array.TrueForAll(parameters, x => x.ParameterType.IsPrimitive && x.ParameterType != typeof(bool)))
                    continue;
                object[] arguments = new object[count];
                for (int i = 0; i < count; i++)
                    arguments[i] = Convert.ChangeType(value[i].GetDouble(), parameters[i].ParameterType);
                return constructor.Invoke(arguments);
            }
            throw new FormatException(type.Name + " has no constructor of " + count + " numbers");
        }

        private object ReadReference(JsonElement value, Type type)
        {
            JsonElement part;
            if (value.TryGetProperty("prefab", out part))
            {
                string path = part.GetString();
                if (typeof(GameObject).IsAssignableFrom(type) || type.IsAssignableFrom(typeof(GameObject)) || typeof(Component).IsAssignableFrom(type))
                    return Adapt((GameObject)Resources.Load(path, typeof(GameObject)), type);
                return Resources.Load(path, type);
            }
            if (value.TryGetProperty("path", out part))
            {
                string path = part.GetString();
                Transform found = path == string.Empty ? root.transform : root.transform.Find(path);
                if (found == null)
                    throw new FormatException("no object at path " + path);
                JsonElement componentName;
                if (value.TryGetProperty("component", out componentName))
                {
                    Component component = found.gameObject.GetComponent(componentName.GetString());
                    if (component == null || !type.IsInstanceOfType(component))
                        throw new FormatException("no " + componentName.GetString() + " at path " + path);
                    return component;
                }
                return Adapt(found.gameObject, type);
            }
            Type kind = type;
            JsonElement kindName = default(JsonElement);
            bool named = (type == typeof(Object) || type.IsAbstract) && value.TryGetProperty("type", out kindName);
            if (named)
                kind = FindType(kindName.GetString());
            if (kind == null || typeof(GameObject).IsAssignableFrom(kind) || typeof(Component).IsAssignableFrom(kind))
                throw new FormatException("a " + type.Name + " is given as {\"prefab\": …} or {\"path\": …}");
            Object asset = (Object)NewInstance(kind);
            asset.isAsset = true;
            Fill(asset, value, named);
            return asset;
        }

        /// <summary>The GameObject as the field's type: itself, or its component of that type.</summary>
        private static object Adapt(GameObject gameObject, Type type)
        {
            if (type.IsInstanceOfType(gameObject))
                return gameObject;
            if (typeof(Component).IsAssignableFrom(type))
                return gameObject.GetComponent(type);
            return null;
        }

        /// <summary>A class by name (a game class in the global namespace, or an engine class) from the loaded assemblies, or null.</summary>
        internal static Type FindType(string name)
        {
            Type found;
            if (types.TryGetValue(name, out found))
                return found;
            found = SearchLoaded(name);
            if (found == null && !referencesLoaded)
            {
                // The game's assembly may not be loaded yet when the first prefab is read: load what
                // the loaded assemblies refer to and the assemblies in the program's folder, as a
                // player loads its script assemblies.
                referencesLoaded = true;
                List<AssemblyName> names = new List<AssemblyName>();
                foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                    names.AddRange(assembly.GetReferencedAssemblies());
                foreach (string library in Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
                {
                    try
                    {
                        names.Add(AssemblyName.GetAssemblyName(library));
                    }
                    catch (Exception)
                    {
                    }
                }
                foreach (AssemblyName each in names)
                {
                    try
                    {
                        Assembly.Load(each);
                    }
                    catch (Exception)
                    {
                    }
                }
                found = SearchLoaded(name);
            }
            if (found != null)
                types.Add(name, found);
            return found;
        }

        private static Type SearchLoaded(string name)
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly.IsDynamic)
                    continue;
                Type type = assembly.GetType(name, false) ?? assembly.GetType("UnityEngine." + name, false);
                if (type != null)
                    return type;
            }
            return null;
        }

        internal static bool IsList(Type type)
        {
            return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>);
        }

        /// <summary>A new instance through its parameterless constructor (public or not), or a blank one when it has none.</summary>
        internal static object NewInstance(Type type)
        {
            if (type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                return Activator.CreateInstance(type, true);
            return RuntimeHelpers.GetUninitializedObject(type);
        }

        /// <summary>
        /// The fields that are saved data, as Unity's serializer sees them: instance fields that are
        /// public or [SerializeField] (for the engine's own classes also the fields behind
        /// auto-properties), not readonly or [NonSerialized], of a type that can be saved. The
        /// bookkeeping of Object, Component, Behaviour and MonoBehaviour is left out.
        /// </summary>
        internal static FieldInfo[] SavedFields(Type type)
        {
            FieldInfo[] fields;
            if (savedFields.TryGetValue(type, out fields))
                return fields;
            List<FieldInfo> found = new List<FieldInfo>();
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type each = type; each != null && each != typeof(object) && each != typeof(Object) && each != typeof(Component) && each != typeof(Behaviour) && each != typeof(MonoBehaviour); each = each.BaseType)
            {
                bool engineType = each.Assembly == typeof(Object).Assembly;
                foreach (FieldInfo field in each.GetFields(flags))
                {
                    if (field.IsInitOnly || field.IsDefined(typeof(NonSerializedAttribute), false) || !CanSave(field.FieldType))
                        continue;
                    bool backingField = field.Name.EndsWith(">k__BackingField", StringComparison.Ordinal);
                    if (field.IsPublic || field.IsDefined(typeof(SerializeField), true) || (engineType && backingField))
                        found.Add(field);
                }
            }
            fields = found.ToArray();
            savedFields.Add(type, fields);
            return fields;
        }

        /// <summary>
        /// Types Unity saves: primitives, strings, enums, object references, one-level arrays and
        /// lists of those, the engine's structs, and [Serializable] classes and structs outside System.
        /// </summary>
        private static bool CanSave(Type type)
        {
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type))
                return true;
            if (type.IsArray)
                return type.GetArrayRank() == 1 && CanSaveElement(type.GetElementType());
            if (IsList(type))
                return CanSaveElement(type.GetGenericArguments()[0]);
            if (type.IsInterface || type.IsAbstract || typeof(Delegate).IsAssignableFrom(type) || type.IsGenericTypeDefinition)
                return false;
            if (type.Assembly == typeof(Object).Assembly && type.IsValueType)
                return true;
            if (type.Namespace != null && type.Namespace.StartsWith("System", StringComparison.Ordinal))
                return false;
            return type.IsDefined(typeof(SerializableAttribute), false);
        }

        private static bool CanSaveElement(Type type)
        {
            return !type.IsArray && !IsList(type) && CanSave(type);
        }
    }
}
