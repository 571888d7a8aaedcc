// Stand-in for Unity's GameObject, written for this project: an object in the scene tree holding components, with activation, tags, layers and messages.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// A node of the scene tree. It always has a Transform (its first component). new GameObject(…)
    /// is in the scene at once; prefab assets from Resources are not in the scene until copied
    /// with Instantiate.
    /// </summary>
    public class GameObject : Object
    {
        private readonly Transform transformComponent;

        /// <summary>The components in the order added; the Transform first.</summary>
        internal readonly List<Component> components = new List<Component>();

        private bool isActiveSelf = true;

        /// <summary>Part of the scene (gets the scripts' messages), not an asset.</summary>
        internal bool inScene;

        /// <summary>Belongs to the objects kept when another scene loads (DontDestroyOnLoad).</summary>
        internal bool keptOnLoad;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, true)
        {
        }

        /// <summary>A new object, in the scene or (inScene false) an asset or a copy under construction.</summary>
        internal GameObject(string name, bool inScene)
        {
            this.name = name;
            tag = "Untagged";
            transformComponent = new Transform();
            transformComponent.owner = this;
            components.Add(transformComponent);
            if (inScene)
                Engine.Register(this);
        }

        public Transform transform
        {
            get { return transformComponent; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        public int layer { get; set; }

        public string tag { get; set; }

        /// <summary>The object's own switch.</summary>
        public bool activeSelf
        {
            get { return isActiveSelf; }
        }

        /// <summary>On, and so are all its parents.</summary>
        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = transformComponent; t != null; t = t.parentTransform)
                {
                    if (!t.owner.isActiveSelf)
                        return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Switches the object on or off. When that changes whether it and its children are active,
        /// their scripts get Awake (the first time) and OnEnable, or OnDisable and their coroutines stop.
        /// </summary>
        public void SetActive(bool value)
        {
            if (isActiveSelf == value)
                return;
            bool wasActive = activeInHierarchy;
            isActiveSelf = value;
            if (wasActive != activeInHierarchy)
                Engine.ActiveChanged(this, !wasActive);
        }

        /// <summary>Sets the switch without any messages (for objects not yet in the scene).</summary>
        internal void SetActiveSilently(bool value)
        {
            isActiveSelf = value;
        }

        public T GetComponent<T>()
        {
            foreach (Component component in components)
            {
                if (component is T)
                    return (T)(object)component;
            }
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            foreach (Component component in components)
            {
                if (type.IsInstanceOfType(component))
                    return component;
            }
            return null;
        }

        /// <summary>The component whose class has this name.</summary>
        public Component GetComponent(string type)
        {
            foreach (Component component in components)
            {
                Type componentType = component.GetType();
                if (componentType.Name == type || componentType.FullName == type)
                    return component;
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            List<T> found = new List<T>();
            foreach (Component component in components)
            {
                if (component is T)
                    found.Add((T)(object)component);
            }
            return found.ToArray();
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        /// <summary>
        /// Adds a new component of the type, after the components its [RequireComponent] attributes
        /// name (those missing are added first). On an active scene object a script gets Awake and
        /// OnEnable at once.
        /// </summary>
        public Component AddComponent(Type componentType)
        {
            foreach (Type required in Engine.RequiredComponents(componentType))
            {
                if (GetComponent(required) == null)
                    AddComponent(required);
            }
            Component component = Attach(componentType);
            Engine.ComponentAdded(component);
            return component;
        }

        /// <summary>Makes and attaches a component with no messages and no required components.</summary>
        internal Component Attach(Type componentType)
        {
            Component component = (Component)Activator.CreateInstance(componentType, true);
            component.owner = this;
            components.Add(component);
            return component;
        }

        /// <summary>
        /// Calls the method named methodName on every script of this object that has one: with value
        /// as its argument if it takes one, or with none. With RequireReceiver, no such method is an error.
        /// </summary>
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            bool received = false;
            foreach (Component component in components.ToArray())
            {
                MonoBehaviour script = component as MonoBehaviour;
                if (script != null && !script.destroyed && Engine.SendMessage(script, methodName, value))
                    received = true;
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        /// <summary>The first active scene object with this name (or path from a root, "a/b").</summary>
        public static GameObject Find(string name)
        {
            return Engine.FindGameObject(name);
        }

        /// <summary>The first active scene object with this tag.</summary>
        public static GameObject FindGameObjectWithTag(string tag)
        {
            foreach (GameObject each in Engine.SceneObjects())
            {
                if (each.tag == tag && each.activeInHierarchy)
                    return each;
            }
            return null;
        }
    }
}
