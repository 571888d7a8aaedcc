// Stand-in for Unity's Transform, written for this project: the parent/child tree of GameObjects and their local and world position, rotation and scale.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Where an object is: a position, rotation and scale relative to its parent (local), from which
    /// the world values follow. foreach visits the children in order.
    /// </summary>
    public class Transform : Component, IEnumerable
    {
        internal Transform parentTransform;

        internal readonly List<Transform> children = new List<Transform>();

        private Vector3 localPositionValue = Vector3.zero;

        private Quaternion localRotationValue = Quaternion.identity;

        private Vector3 localScaleValue = Vector3.one;

        public Vector3 localPosition
        {
            get { return localPositionValue; }
            set { localPositionValue = value; }
        }

        public Quaternion localRotation
        {
            get { return localRotationValue; }
            set { localRotationValue = value; }
        }

        public Vector3 localScale
        {
            get { return localScaleValue; }
            set { localScaleValue = value; }
        }

        public Vector3 position
        {
            get { return parentTransform == null ? localPositionValue : parentTransform.TransformPoint(localPositionValue); }
            set { localPositionValue = parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return parentTransform == null ? localRotationValue : parentTransform.rotation * localRotationValue; }
            set { localRotationValue = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
        }

        /// <summary>The world scale, taken as the product of the scales up the tree (rotations ignored, as "lossy" says).</summary>
        public Vector3 lossyScale
        {
            get { return parentTransform == null ? localScaleValue : Vector3.Scale(parentTransform.lossyScale, localScaleValue); }
        }

        /// <summary>Setting the parent keeps the world position, rotation and scale.</summary>
        public Transform parent
        {
            get { return parentTransform; }
            set { SetParent(value, true); }
        }

        /// <summary>
        /// Moves this object under newParent (null: to the top). With worldPositionStays the world
        /// position, rotation and scale are kept, else the local ones. The object joins the scene
        /// group of its new parent (kept on load or not), and gets activation messages if its
        /// active state changes.
        /// </summary>
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            if (newParent == null)
                newParent = null; // a destroyed parent counts as none
            if (ReferenceEquals(newParent, parentTransform))
                return;
            bool wasActive = owner.activeInHierarchy;
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            Vector3 worldScale = lossyScale;

            if (parentTransform != null)
                parentTransform.children.Remove(this);
            parentTransform = newParent;
            if (newParent != null)
            {
                newParent.children.Add(this);
                Engine.SetKeptOnLoad(owner, newParent.owner.keptOnLoad);
            }

            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
                localScaleValue = newParent == null ? worldScale : Divide(worldScale, newParent.lossyScale);
            }
            if (wasActive != owner.activeInHierarchy)
                Engine.ActiveChanged(owner, !wasActive);
        }

        /// <summary>The topmost transform above this one (itself when it has no parent).</summary>
        public Transform root
        {
            get
            {
                Transform top = this;
                while (top.parentTransform != null)
                    top = top.parentTransform;
                return top;
            }
        }

        public int childCount
        {
            get { return children.Count; }
        }

        public Transform GetChild(int index)
        {
            return children[index];
        }

        /// <summary>The descendant at the path of names ("a/b": child a, then its child b), or null.</summary>
        public Transform Find(string name)
        {
            return FindPath(this, name.Split('/'), 0);
        }

        private static Transform FindPath(Transform from, string[] names, int index)
        {
            if (index == names.Length)
                return from;
            foreach (Transform child in from.children)
            {
                if (child.owner.name != names[index])
                    continue;
                Transform found = FindPath(child, names, index + 1);
                if (found != null)
                    return found;
            }
            return null;
        }

        /// <summary>Goes through the children by index, as Unity's enumerator does.</summary>
        public IEnumerator GetEnumerator()
        {
            return new ChildEnumerator(this);
        }

        private class ChildEnumerator : IEnumerator
        {
            private readonly Transform outer;
            private int index = -1;

            public ChildEnumerator(Transform outer)
            {
                this.outer = outer;
            }

            public object Current
            {
                get { return outer.GetChild(index); }
            }

            public bool MoveNext()
            {
                index++;
                return index < outer.childCount;
            }

            public void Reset()
            {
                index = -1;
            }
        }

        /// <summary>A point given in this transform's space, in world space.</summary>
        internal Vector3 TransformPoint(Vector3 point)
        {
            Vector3 inParent = localPositionValue + localRotationValue * Vector3.Scale(localScaleValue, point);
            return parentTransform == null ? inParent : parentTransform.TransformPoint(inParent);
        }

        /// <summary>A world point, in this transform's space.</summary>
        internal Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 inParent = parentTransform == null ? point : parentTransform.InverseTransformPoint(point);
            return Divide(Quaternion.Inverse(localRotationValue) * (inParent - localPositionValue), localScaleValue);
        }

        /// <summary>a / b by component; 0 where b is 0.</summary>
        private static Vector3 Divide(Vector3 a, Vector3 b)
        {
            return new Vector3(b.x != 0f ? a.x / b.x : 0f, b.y != 0f ? a.y / b.y : 0f, b.z != 0f ? a.z / b.z : 0f);
        }
    }
}
