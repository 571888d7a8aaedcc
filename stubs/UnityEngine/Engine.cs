// Stand-in for the Unity player's runtime, written for this project: the scene objects, the frame loop that calls the scripts' messages and runs coroutines, destruction, copies and scene loading.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// The runtime the player stand-in and the tests drive. Scenes holds a builder for each scene
    /// name; LoadScene swaps the scene; RunFrame runs one frame:
    /// time and input advance, pending loads are taken up, then Start (for scripts not yet started),
    /// Update, coroutines, the engine parts (Component.EngineUpdate), LateUpdate, OnGUI, and at the
    /// end the destroys and a scene load requested during the frame.
    /// </summary>
    public static class Engine
    {
        private static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();

        private static readonly List<GameObject> sceneObjects = new List<GameObject>();

        private static readonly List<Coroutine> coroutines = new List<Coroutine>();

        private static List<AsyncOperation> pendingOperations = new List<AsyncOperation>();

        private static readonly List<Object> destroyQueue = new List<Object>();

        private static readonly List<KeyValuePair<Object, float>> timedDestroys = new List<KeyValuePair<Object, float>>();

        private static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        private static readonly Dictionary<Type, Type[]> requiredComponents = new Dictionary<Type, Type[]>();

        private static bool inFrame;

        private static string pendingScene;

        private static SceneLoad pendingSceneLoad;

        private static string resourcesRoot;

        /// <summary>The scene builders by scene name (filled by the player stand-in): each makes the scene's objects.</summary>
        public static Dictionary<string, Action> Scenes
        {
            get { return scenes; }
        }

        /// <summary>Set by Application.Quit.</summary>
        public static bool QuitRequested { get; set; }

        /// <summary>The name of the scene loaded last (null before the first).</summary>
        public static string CurrentScene { get; private set; }

        /// <summary>
        /// The folder of the prefab data files. By default the Resources folder beside the first
        /// Game.sln found going up from the current folder, else from the program's folder.
        /// Setting it empties the Resources cache.
        /// </summary>
        public static string ResourcesRoot
        {
            get
            {
                if (resourcesRoot == null)
                    resourcesRoot = FindResourcesRoot();
                return resourcesRoot;
            }
            set
            {
                resourcesRoot = value;
                Resources.ClearCache();
            }
        }

        private static string FindResourcesRoot()
        {
            foreach (string start in new string[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
            {
                for (DirectoryInfo folder = new DirectoryInfo(start); folder != null; folder = folder.Parent)
                {
                    if (File.Exists(Path.Combine(folder.FullName, "Game.sln")))
                        return Path.Combine(folder.FullName, "Resources");
                }
            }
            return Path.Combine(Directory.GetCurrentDirectory(), "Resources");
        }

        /// <summary>
        /// What Application.LoadLevel does: destroys every scene object not kept by
        /// DontDestroyOnLoad (their scripts get OnDisable and OnDestroy), then runs the scene's
        /// builder. An unknown name is logged as an error and leaves an empty scene.
        /// </summary>
        public static void LoadScene(string name)
        {
            // The current objects are destroyed before the scene name is checked, so an unknown
            // name leaves an empty scene in this stub, unlike Unity, which logs the error and
            // keeps the current scene loaded.
            foreach (GameObject each in sceneObjects.ToArray())
            {
                if (!each.destroyed && each.transform.parentTransform == null && !each.keptOnLoad)
                    DestroyNow(each);
            }
            CurrentScene = name;
            Action build;
            if (!scenes.TryGetValue(name, out build))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings.");
                return;
            }
            try
            {
                build();
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }

        /// <summary>Runs one frame that took unscaledDeltaSeconds of real time.</summary>
        public static void RunFrame(float unscaledDeltaSeconds)
        {
            inFrame = true;
            try
            {
                Time.Advance(unscaledDeltaSeconds);
                Input.NextFrame();

                List<AsyncOperation> operations = pendingOperations;
                pendingOperations = new List<AsyncOperation>();
                foreach (AsyncOperation operation in operations)
                {
                    try
                    {
                        operation.Begin();
                    }
                    catch (Exception e)
                    {
                        Debug.LogError(e);
                    }
                }

                foreach (KeyValuePair<Object, float> timed in timedDestroys.ToArray())
                {
                    if (timed.Value <= Time.time)
                        Destroy(timed.Key, 0f);
                }
                timedDestroys.RemoveAll(x => x.Value <= Time.time);

                GameObject[] objects = sceneObjects.ToArray();
                foreach (GameObject each in objects)
                {
                    foreach (MonoBehaviour script in RunningScripts(each, false))
                    {
                        script.started = true;
                        // The return value of Start is discarded here, so a Start declared as
                        // IEnumerator never runs its body in this stub, unlike Unity, which runs
                        // such a Start as a coroutine.
                        Call(script, "Start");
                    }
                }
                // This stub never calls FixedUpdate and steps triggers once per frame, between
                // Start and Update, unlike Unity, which calls FixedUpdate and handles physics
                // triggers on its own fixed timestep, which may run zero or several times in one
                // frame.
                Physics.StepTriggers(objects);
                foreach (GameObject each in objects)
                {
                    foreach (MonoBehaviour script in RunningScripts(each, true))
                        Call(script, "Update");
                }

                ResumeCoroutines();

                foreach (GameObject each in objects)
                {
                    foreach (Component component in each.components.ToArray())
                    {
                        if (component is MonoBehaviour || component.destroyed || each.destroyed || !each.activeInHierarchy)
                            continue;
                        Behaviour behaviour = component as Behaviour;
                        if (behaviour != null && !behaviour.enabled)
                            continue;
                        try
                        {
                            component.EngineUpdate();
                        }
                        catch (Exception e)
                        {
                            Debug.LogError(e);
                        }
                    }
                }

                foreach (GameObject each in objects)
                {
                    foreach (MonoBehaviour script in RunningScripts(each, true))
                        Call(script, "LateUpdate");
                }

                GUI.BeginFrame();
                // OnGUI is called once per frame in this stub, unlike Unity, which calls it once
                // for each GUI event, so at least twice (layout and repaint) in a frame.
                foreach (GameObject each in SceneObjects())
                {
                    foreach (MonoBehaviour script in RunningScripts(each, true))
                        Call(script, "OnGUI");
                }
                GUI.EndFrame();

                while (destroyQueue.Count > 0)
                {
                    Object target = destroyQueue[0];
                    destroyQueue.RemoveAt(0);
                    DestroyNow(target);
                }
            }
            finally
            {
                inFrame = false;
            }

            if (pendingScene != null)
            {
                string name = pendingScene;
                SceneLoad load = pendingSceneLoad;
                pendingScene = null;
                pendingSceneLoad = null;
                LoadScene(name);
                if (load != null)
                {
                    load.progress = 1f;
                    load.isDone = true;
                }
            }
        }

        /// <summary>
        /// The enabled scripts of an active, not destroyed object that are due: started ones for
        /// Update/LateUpdate, or (started false) awoken ones whose Start has not run yet. Each is
        /// checked again just before it is handed out.
        /// </summary>
        private static IEnumerable<MonoBehaviour> RunningScripts(GameObject owner, bool started)
        {
            foreach (Component component in owner.components.ToArray())
            {
                MonoBehaviour script = component as MonoBehaviour;
                if (script == null || script.destroyed || owner.destroyed || !script.enabled || !script.awoken || script.started != started || !owner.activeInHierarchy)
                    continue;
                yield return script;
            }
        }

        /// <summary>Destroys every object (kept ones too) and forgets all runtime state: time, input, coroutines, pending loads, the Resources cache.</summary>
        public static void Reset()
        {
            inFrame = false;
            foreach (GameObject each in sceneObjects.ToArray())
            {
                if (!each.destroyed && each.transform.parentTransform == null)
                    DestroyNow(each);
            }
            sceneObjects.Clear();
            coroutines.Clear();
            pendingOperations.Clear();
            destroyQueue.Clear();
            timedDestroys.Clear();
            pendingScene = null;
            pendingSceneLoad = null;
            QuitRequested = false;
            CurrentScene = null;
            Time.Reset();
            Input.Reset();
            GUI.Reset();
            Resources.ClearCache();
        }

        /// <summary>A scene load asked for with Application.LoadLevelAsync.</summary>
        private class SceneLoad : AsyncOperation
        {
            public string SceneName;

            internal override void Begin()
            {
                progress = 0.9f;
                pendingScene = SceneName;
                pendingSceneLoad = this;
            }
        }

        internal static void RequestScene(string name)
        {
            if (inFrame)
            {
                pendingScene = name;
                pendingSceneLoad = null;
            }
            else
            {
                LoadScene(name);
            }
        }

        internal static AsyncOperation RequestSceneAsync(string name)
        {
            SceneLoad load = new SceneLoad();
            load.SceneName = name;
            AddOperation(load);
            return load;
        }

        /// <summary>The operation is taken up at the start of the next frame.</summary>
        internal static void AddOperation(AsyncOperation operation)
        {
            pendingOperations.Add(operation);
        }

        internal static void Register(GameObject gameObject)
        {
            gameObject.inScene = true;
            sceneObjects.Add(gameObject);
        }

        /// <summary>The scene objects not destroyed, in the order they were made.</summary>
        internal static IEnumerable<GameObject> SceneObjects()
        {
            foreach (GameObject each in sceneObjects.ToArray())
            {
                if (!each.destroyed)
                    yield return each;
            }
        }

        /// <summary>GameObjects and components of the type on active scene objects.</summary>
        internal static IEnumerable<Object> FindObjects(Type type)
        {
            foreach (GameObject each in SceneObjects())
            {
                if (!each.activeInHierarchy)
                    continue;
                if (type.IsInstanceOfType(each))
                    yield return each;
                foreach (Component component in each.components.ToArray())
                {
                    if (!component.destroyed && type.IsInstanceOfType(component))
                        yield return component;
                }
            }
        }

        internal static GameObject FindGameObject(string name)
        {
            if (name.Contains("/"))
            {
                string path = name.TrimStart('/');
                int slash = path.IndexOf('/');
                string rootName = slash < 0 ? path : path.Substring(0, slash);
                foreach (GameObject each in SceneObjects())
                {
                    if (each.transform.parentTransform != null || each.name != rootName)
                        continue;
                    Transform found = slash < 0 ? each.transform : each.transform.Find(path.Substring(slash + 1));
                    if (found != null && found.gameObject.activeInHierarchy)
                        return found.gameObject;
                }
                return null;
            }
            foreach (GameObject each in SceneObjects())
            {
                if (each.name == name && each.activeInHierarchy)
                    return each;
            }
            return null;
        }

        internal static void DontDestroyOnLoad(Object target)
        {
            GameObject gameObject = target as GameObject;
            Component component = target as Component;
            if (component != null)
                gameObject = component.gameObject;
            if (gameObject == null)
                return;
            if (gameObject.transform.parentTransform != null)
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
                return;
            }
            SetKeptOnLoad(gameObject, true);
        }

        /// <summary>Puts the object and everything under it among the objects kept on load, or takes them out.</summary>
        internal static void SetKeptOnLoad(GameObject gameObject, bool kept)
        {
            gameObject.keptOnLoad = kept;
            foreach (Transform child in gameObject.transform.children)
                SetKeptOnLoad(child.owner, kept);
        }

        // ---- messages -------------------------------------------------------------------------

        /// <summary>The parameterless method of that name on the script's class or a base class below MonoBehaviour.</summary>
        private static MethodInfo FindMessage(Type type, string message)
        {
            (Type, string) key = (type, message);
            MethodInfo method;
            if (messages.TryGetValue(key, out method))
                return method;
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type each = type; each != null && each != typeof(MonoBehaviour) && method == null; each = each.BaseType)
                method = each.GetMethod(message, flags, null, Type.EmptyTypes, null);
            messages.Add(key, method);
            return method;
        }

        /// <summary>Calls the message if the script has it; what it throws is logged as an error.</summary>
        private static void Call(MonoBehaviour script, string message)
        {
            MethodInfo method = FindMessage(script.GetType(), message);
            if (method == null)
                return;
            try
            {
                method.Invoke(script, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
            }
        }

        /// <summary>
        /// Calls the script's method named methodName that takes value (or nothing); false when it has
        /// none. What the method throws is logged as an error.
        /// </summary>
        internal static bool SendMessage(MonoBehaviour script, string methodName, object value)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type type = script.GetType(); type != null && type != typeof(MonoBehaviour); type = type.BaseType)
            {
                foreach (MethodInfo method in type.GetMethods(flags))
                {
                    if (method.Name != methodName)
                        continue;
                    ParameterInfo[] parameters = method.GetParameters();
                    object[] arguments;
                    if (parameters.Length == 0)
                        arguments = null;
                    else if (parameters.Length == 1 && (value == null ? !parameters[0].ParameterType.IsValueType : parameters[0].ParameterType.IsInstanceOfType(value)))
                        arguments = new object[] { value };
                    else
                        continue;
                    try
                    {
                        method.Invoke(script, arguments);
                    }
                    catch (TargetInvocationException e)
                    {
                        Debug.LogError(e.InnerException);
                    }
                    return true;
                }
            }
            return false;
        }

        // ---- lifecycle ------------------------------------------------------------------------

        /// <summary>Awake (the first time) and OnEnable (when enabled) for a script on an active scene object.</summary>
        private static void Wake(MonoBehaviour script)
        {
            GameObject owner = script.gameObject;
            if (script.destroyed || owner.destroyed || !owner.activeInHierarchy)
                return;
            if (!script.awoken)
            {
                script.awoken = true;
                Call(script, "Awake");
            }
            if (script.enabled && !script.enableCalled && !script.destroyed && owner.activeInHierarchy)
            {
                script.enableCalled = true;
                Call(script, "OnEnable");
            }
        }

        private static void Disable(MonoBehaviour script)
        {
            if (!script.enableCalled)
                return;
            script.enableCalled = false;
            Call(script, "OnDisable");
        }

        internal static void ComponentAdded(Component component)
        {
            MonoBehaviour script = component as MonoBehaviour;
            if (script != null && component.gameObject.inScene)
                Wake(script);
        }

        internal static void EnabledChanged(MonoBehaviour script)
        {
            GameObject owner = script.gameObject;
            if (owner == null || !owner.inScene || !script.awoken || script.destroyed || !owner.activeInHierarchy)
                return;
            if (script.enabled)
                Wake(script);
            else
                Disable(script);
        }

        /// <summary>
        /// The object's active state in the hierarchy has changed: it and the children that are on
        /// themselves wake (becameActive) or are disabled and lose their coroutines.
        /// </summary>
        internal static void ActiveChanged(GameObject gameObject, bool becameActive)
        {
            if (!gameObject.inScene)
                return;
            List<GameObject> affected = new List<GameObject>();
            CollectActive(gameObject, affected);
            foreach (GameObject each in affected)
            {
                foreach (Component component in each.components.ToArray())
                {
                    MonoBehaviour script = component as MonoBehaviour;
                    if (script == null)
                        continue;
                    if (becameActive)
                    {
                        Wake(script);
                    }
                    else
                    {
                        Disable(script);
                        StopCoroutines(script);
                    }
                }
            }
        }

        private static void CollectActive(GameObject gameObject, List<GameObject> affected)
        {
            affected.Add(gameObject);
            foreach (Transform child in gameObject.transform.children.ToArray())
            {
                if (child.owner.activeSelf)
                    CollectActive(child.owner, affected);
            }
        }

        internal static Type[] RequiredComponents(Type componentType)
        {
            Type[] required;
            if (requiredComponents.TryGetValue(componentType, out required))
                return required;
            List<Type> found = new List<Type>();
            foreach (RequireComponent attribute in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (FieldInfo field in typeof(RequireComponent).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    Type type = field.FieldType == typeof(Type) ? (Type)field.GetValue(attribute) : null;
                    if (type != null && !found.Contains(type))
                        found.Add(type);
                }
            }
            required = found.ToArray();
            requiredComponents.Add(componentType, required);
            return required;
        }

        // ---- coroutines -----------------------------------------------------------------------

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (owner.gameObject == null || !owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine coroutine = new Coroutine(owner, routine);
            coroutines.Add(coroutine);
            Step(coroutine);
            return coroutine;
        }

        /// <summary>Runs the routine on until it yields something not yet done (or ends).</summary>
        private static void Step(Coroutine coroutine)
        {
            while (!coroutine.Finished)
            {
                bool more;
                try
                {
                    more = coroutine.Routine.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                    more = false;
                }
                if (!more)
                {
                    coroutine.Finished = true;
                    // Coroutines waiting for this one go on in the same frame.
                    foreach (Coroutine waiting in coroutines.ToArray())
                    {
                        if (!waiting.Finished && ReferenceEquals(waiting.Waiting, coroutine))
                            Step(waiting);
                    }
                    return;
                }
                coroutine.Waiting = coroutine.Routine.Current;
                if (!IsOver(coroutine.Waiting, true))
                    return;
            }
        }

        /// <summary>Whether what a coroutine waits for is over; null and unknown things wait one frame (over on the next).</summary>
        private static bool IsOver(object waiting, bool sameFrame)
        {
            Coroutine other = waiting as Coroutine;
            if (other != null)
                return other.Finished;
            AsyncOperation operation = waiting as AsyncOperation;
            if (operation != null)
                return operation.isDone;
            return !sameFrame;
        }

        private static void ResumeCoroutines()
        {
            foreach (Coroutine coroutine in coroutines.ToArray())
            {
                if (coroutine.Finished)
                    continue;
                if (Object.IsNull(coroutine.Owner) || coroutine.Owner.gameObject.destroyed || !coroutine.Owner.gameObject.activeInHierarchy)
                {
                    coroutine.Finished = true;
                    continue;
                }
                if (IsOver(coroutine.Waiting, false))
                    Step(coroutine);
            }
            coroutines.RemoveAll(x => x.Finished);
        }

        private static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine coroutine in coroutines)
            {
                if (ReferenceEquals(coroutine.Owner, owner))
                    coroutine.Finished = true;
            }
        }

        // ---- destruction ----------------------------------------------------------------------

        internal static void Destroy(Object target, float delay)
        {
            if (Object.IsNull(target))
                return;
            if (delay > 0f)
                timedDestroys.Add(new KeyValuePair<Object, float>(target, Time.time + delay));
            else if (!inFrame)
                DestroyNow(target);
            else if (!destroyQueue.Contains(target))
                destroyQueue.Add(target);
        }

        /// <summary>
        /// Destroys at once: a GameObject with its children and components (scripts that woke get
        /// OnDisable and OnDestroy), a component alone, or any other object. Assets read from
        /// Resources and Transforms are refused with an error, as in Unity.
        /// </summary>
        internal static void DestroyNow(Object target)
        {
            if (Object.IsNull(target))
                return;
            if (target.isAsset)
            {
                Debug.LogError("Destroying assets is not permitted to avoid data loss.");
                return;
            }
            if (target is Transform)
            {
                Debug.LogError("Can't destroy Transform component of '" + target.name + "'. If you want to destroy the game object, please call 'Destroy' on the game object instead.");
                return;
            }
            GameObject gameObject = target as GameObject;
            Component component = target as Component;
            if (gameObject != null)
            {
                if (gameObject.transform.parentTransform != null)
                    gameObject.transform.parentTransform.children.Remove(gameObject.transform);
                DestroyTree(gameObject);
                sceneObjects.RemoveAll(x => x.destroyed);
            }
            else if (component != null)
            {
                DestroyComponent(component);
                component.gameObject.components.RemoveAll(x => ReferenceEquals(x, component));
            }
            else
            {
                target.destroyed = true;
            }
        }

        private static void DestroyTree(GameObject gameObject)
        {
            foreach (Transform child in gameObject.transform.children.ToArray())
                DestroyTree(child.owner);
            foreach (Component component in gameObject.components.ToArray())
                DestroyComponent(component);
            gameObject.destroyed = true;
        }

        private static void DestroyComponent(Component component)
        {
            MonoBehaviour script = component as MonoBehaviour;
            if (script != null)
            {
                StopCoroutines(script);
                if (script.awoken && component.gameObject.inScene)
                {
                    Disable(script);
                    Call(script, "OnDestroy");
                }
            }
            component.destroyed = true;
        }

        // ---- copies ---------------------------------------------------------------------------

        internal static Object Instantiate(Object original)
        {
            if (Object.IsNull(original))
                throw new ArgumentException("The Object you want to instantiate is null.");
            Component originalComponent = original as Component;
            GameObject originalObject = originalComponent != null ? originalComponent.gameObject : original as GameObject;
            Copier copier = new Copier();
            if (originalObject == null)
            {
                Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
                copier.Map.Add(original, copy);
                copier.CopyFields(original, copy);
                copy.name = original.name + "(Clone)";
                return copy;
            }

            GameObject root = copier.CopyTree(originalObject);
            root.name = originalObject.name + "(Clone)";
            root.transform.localPosition = originalObject.transform.position;
            root.transform.localRotation = originalObject.transform.rotation;
            root.transform.localScale = originalObject.transform.lossyScale;
            foreach (KeyValuePair<object, object> pair in new List<KeyValuePair<object, object>>(copier.Map))
            {
                if (pair.Key is Component && !(pair.Key is Transform))
                    copier.CopyFields(pair.Key, pair.Value);
            }
            RegisterTree(root);
            if (root.activeInHierarchy)
                ActiveChanged(root, true);
            return originalComponent != null ? (Object)copier.Map[originalComponent] : root;
        }

        private static void RegisterTree(GameObject gameObject)
        {
            Register(gameObject);
            foreach (Transform child in gameObject.transform.children)
                RegisterTree(child.owner);
        }

        /// <summary>
        /// Copies objects as Unity's Instantiate does: the saved data (PrefabData.SavedFields) is
        /// copied, lists, arrays and data classes deeply; references to objects inside the copied tree
        /// go to their copies, other object references are shared.
        /// </summary>
        private class Copier
        {
            /// <summary>Original → copy, for the objects of the tree and the data objects copied so far.</summary>
            public readonly Dictionary<object, object> Map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);

            public GameObject CopyTree(GameObject original)
            {
                GameObject copy = new GameObject(original.name, false);
                copy.tag = original.tag;
                copy.layer = original.layer;
                copy.SetActiveSilently(original.activeSelf);
                Transform from = original.transform;
                Transform to = copy.transform;
                to.localPosition = from.localPosition;
                to.localRotation = from.localRotation;
                to.localScale = from.localScale;
                Map.Add(original, copy);
                Map.Add(from, to);
                foreach (Component component in original.components)
                {
                    if (component is Transform || component.destroyed)
                        continue;
                    Component added = copy.Attach(component.GetType());
                    Behaviour behaviour = component as Behaviour;
                    if (behaviour != null)
                        ((Behaviour)added).enabled = behaviour.enabled;
                    Map.Add(component, added);
                }
                foreach (Transform child in from.children)
                {
                    if (child.owner.destroyed)
                        continue;
                    GameObject childCopy = CopyTree(child.owner);
                    childCopy.transform.parentTransform = to;
                    to.children.Add(childCopy.transform);
                }
                return copy;
            }

            public void CopyFields(object original, object copy)
            {
                foreach (FieldInfo field in PrefabData.SavedFields(original.GetType()))
                    field.SetValue(copy, CopyValue(field.GetValue(original)));
            }

            private object CopyValue(object value)
            {
                if (value == null)
                    return null;
                Object asObject = value as Object;
                if (asObject != null)
                {
                    object mapped;
                    return Map.TryGetValue(asObject, out mapped) ? mapped : value;
                }
                Type type = value.GetType();
                if (type.IsPrimitive || type.IsEnum || value is string)
                    return value;
                if (type.IsValueType)
                {
                    CopyFields(value, value);
                    return value;
                }
                object existing;
                if (Map.TryGetValue(value, out existing))
                    return existing;
                if (type.IsArray)
                {
                    Array array = (Array)value;
                    Array arrayCopy = Array.CreateInstance(type.GetElementType(), array.Length);
                    Map.Add(value, arrayCopy);
                    for (int i = 0; i < array.Length; i++)
                        arrayCopy.SetValue(CopyValue(array.GetValue(i)), i);
                    return arrayCopy;
                }
                if (PrefabData.IsList(type))
                {
                    IList listCopy = (IList)Activator.CreateInstance(type);
                    Map.Add(value, listCopy);
                    foreach (object item in (IList)value)
                        listCopy.Add(CopyValue(item));
                    return listCopy;
                }
                object copy = PrefabData.NewInstance(type);
                Map.Add(value, copy);
                CopyFields(value, copy);
                return copy;
            }
        }
    }
}
