// Stand-in for Unity's script attributes, written for this project.
using System;

namespace UnityEngine
{
    /// <summary>Marks a non-public field as saved data (the prefab reader fills it).</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    /// <summary>Keeps a field out of the inspector; it is still saved data.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute
    {
    }

    /// <summary>Shows a string field as a multi-line text box in the inspector.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class MultilineAttribute : Attribute
    {
        public MultilineAttribute()
        {
        }
    }

    /// <summary>When the class is added to a GameObject, a component of type m_Type0 is added too if it has none.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;

        public RequireComponent(Type requiredComponent)
        {
            m_Type0 = requiredComponent;
        }
    }
}
