// Stand-in for Unity's Component, written for this project: a part attached to one GameObject, with shortcuts to its GameObject's members.
using System;

namespace UnityEngine
{
    /// <summary>
    /// A part of a GameObject. Components are made by GameObject.AddComponent (or by copying and
    /// reading prefabs), never attached to two objects, and gone when their object is.
    /// </summary>
    public class Component : Object
    {
        internal GameObject owner;

        public GameObject gameObject
        {
            get { return owner; }
        }

        public Transform transform
        {
            get { return owner != null ? owner.transform : null; }
        }

        /// <summary>The name of the GameObject.</summary>
        public override string name
        {
            get { return owner != null ? owner.name : base.name; }
            set
            {
                if (owner != null)
                    owner.name = value;
                else
                    base.name = value;
            }
        }

        public string tag
        {
            get { return owner.tag; }
            set { owner.tag = value; }
        }

        public T GetComponent<T>()
        {
            return owner.GetComponent<T>();
        }

        public Component GetComponent(Type type)
        {
            return owner.GetComponent(type);
        }

        public Component GetComponent(string type)
        {
            return owner.GetComponent(type);
        }

        public T[] GetComponents<T>()
        {
            return owner.GetComponents<T>();
        }

        /// <summary>Calls the named method on every script of the GameObject (see GameObject.SendMessage).</summary>
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            owner.SendMessage(methodName, value, options);
        }

        /// <summary>
        /// Run once a frame by the frame loop, after the scripts' Update and before their LateUpdate, on
        /// each component of an active scene object (enabled Behaviours only). Engine parts that move by
        /// themselves (Animation) override it.
        /// </summary>
        internal virtual void EngineUpdate()
        {
        }
    }
}
