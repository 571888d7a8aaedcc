// Stand-in for Unity's renderers (Renderer, SpriteRenderer, MeshRenderer), written for this project: nothing is drawn; the values set on them are kept.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Keeps the material, sorting and property block set on it. bounds is a box around the object's
    /// transform: a unit quad scaled and turned by the transform, unless a subclass knows a better size.
    /// </summary>
    public class Renderer : Component
    {
        /// <summary>The material shared with other renderers (data field).</summary>
        public Material sharedMaterial;

        public string sortingLayerName = "Default";

        public int sortingOrder;

        [System.NonSerialized]
        private bool materialIsOwn;

        [System.NonSerialized]
        private MaterialPropertyBlock propertyBlock;

        /// <summary>
        /// This renderer's own material: the first read makes a copy of the shared material, as Unity does,
        /// so changes to it do not reach other renderers.
        /// </summary>
        public Material material
        {
            get
            {
                if (!materialIsOwn && sharedMaterial != null)
                {
                    sharedMaterial = new Material(sharedMaterial);
                    sharedMaterial.name = sharedMaterial.name + " (Instance)";
                    materialIsOwn = true;
                }
                return sharedMaterial;
            }
            set
            {
                sharedMaterial = value;
                materialIsOwn = true;
            }
        }

        /// <summary>Copies this renderer's per-renderer values into dest.</summary>
        public void GetPropertyBlock(MaterialPropertyBlock dest)
        {
            dest.Clear();
            if (propertyBlock != null)
                dest.CopyFrom(propertyBlock);
        }

        /// <summary>Keeps a copy of the block's values (null clears them).</summary>
        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            if (properties == null)
            {
                propertyBlock = null;
                return;
            }
            propertyBlock = new MaterialPropertyBlock();
            propertyBlock.CopyFrom(properties);
        }

        /// <summary>The world-space box of the renderer.</summary>
        public Bounds bounds
        {
            get
            {
                Transform t = transform;
                Vector3 size = Vector3.Scale(LocalSize, t.lossyScale);
                Vector3 half = size * 0.5f;
                Quaternion rotation = t.rotation;
                Vector3 x = rotation * new Vector3(half.x, 0f, 0f);
                Vector3 y = rotation * new Vector3(0f, half.y, 0f);
                Vector3 z = rotation * new Vector3(0f, 0f, half.z);
                Vector3 extents = new Vector3(
                    Mathf.Abs(x.x) + Mathf.Abs(y.x) + Mathf.Abs(z.x),
                    Mathf.Abs(x.y) + Mathf.Abs(y.y) + Mathf.Abs(z.y),
                    Mathf.Abs(x.z) + Mathf.Abs(y.z) + Mathf.Abs(z.z));
                return new Bounds(t.position, extents * 2f);
            }
        }

        /// <summary>The size of what is drawn, before the transform: a flat unit quad.</summary>
        internal virtual Vector3 LocalSize
        {
            get { return new Vector3(1f, 1f, 0f); }
        }
    }

    /// <summary>Draws a sprite tinted by color.</summary>
    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;

        public Color color = Color.white;

        /// <summary>Without a sprite nothing is drawn, so the box is empty.</summary>
        internal override Vector3 LocalSize
        {
            get { return sprite == null ? Vector3.zero : base.LocalSize; }
        }
    }

    /// <summary>Draws the mesh of its object; beside a TextMesh its box is the text's.</summary>
    public class MeshRenderer : Renderer
    {
        internal override Vector3 LocalSize
        {
            get
            {
                TextMesh textMesh = GetComponent<TextMesh>();
                if (textMesh != null)
                    return textMesh.LocalSize;
                return base.LocalSize;
            }
        }
    }
}
