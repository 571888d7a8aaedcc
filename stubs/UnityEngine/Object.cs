// Stand-in for Unity's UnityEngine.Object, written for this project: names, destruction (a destroyed object compares equal to null), copies and the scene-wide searches.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// The base of everything the engine keeps: GameObjects, their components and assets.
    /// Once destroyed, an object compares equal to null and converts to false, as in Unity.
    /// </summary>
    public class Object
    {
        private string objectName = string.Empty;

        /// <summary>Set when the object has been destroyed; == null is true from then on.</summary>
        internal bool destroyed;

        /// <summary>Set on objects read from Resources; those are never destroyed.</summary>
        internal bool isAsset;

        /// <summary>A component's name is its GameObject's.</summary>
        public virtual string name
        {
            get { return objectName; }
            set { objectName = value; }
        }

        public static bool operator ==(Object x, Object y)
        {
            bool xIsNull = IsNull(x);
            bool yIsNull = IsNull(y);
            if (xIsNull || yIsNull)
                return xIsNull && yIsNull;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y)
        {
            return !(x == y);
        }

        public static implicit operator bool(Object exists)
        {
            return !IsNull(exists);
        }

        public override bool Equals(object other)
        {
            if (other != null && !(other is Object))
                return false;
            return this == (Object)other;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        /// <summary>A missing or destroyed object.</summary>
        internal static bool IsNull(Object o)
        {
            return ReferenceEquals(o, null) || o.destroyed;
        }

        /// <summary>Destroys the object at the end of the frame (at once outside a frame); a GameObject takes its children and components with it.</summary>
        public static void Destroy(Object obj)
        {
            Destroy(obj, 0f);
        }

        /// <summary>Destroys the object t seconds (scaled time) from now.</summary>
        public static void Destroy(Object obj, float t)
        {
            Engine.Destroy(obj, t);
        }

        public static void DestroyImmediate(Object obj)
        {
            Engine.DestroyNow(obj);
        }

        /// <summary>
        /// A copy of original. A GameObject (or a component, whose whole GameObject is copied) becomes a
        /// new root object in the scene named "… (Clone)", placed where the original is in the world; its
        /// scripts then wake as for a new object. References inside the copied tree point at the copies.
        /// </summary>
        public static Object Instantiate(Object original)
        {
            return Engine.Instantiate(original);
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Engine.Instantiate(original);
        }

        /// <summary>The first object of the type on an active object in the scene, or null.</summary>
        public static Object FindObjectOfType(Type type)
        {
            foreach (Object found in Engine.FindObjects(type))
                return found;
            return null;
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return (T)FindObjectOfType(typeof(T));
        }

        /// <summary>Every object of the type on active objects in the scene.</summary>
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            List<T> found = new List<T>();
            foreach (Object each in Engine.FindObjects(typeof(T)))
                found.Add((T)each);
            return found.ToArray();
        }

        /// <summary>
        /// Keeps a root GameObject (or the GameObject of a component) and everything under it when
        /// another scene is loaded.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
            Engine.DontDestroyOnLoad(target);
        }
    }
}
