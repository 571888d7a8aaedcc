// Stand-in for Unity's material and image assets (Material, MaterialPropertyBlock, Texture, Sprite), written for this project: no shaders run; the values set are kept.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>A material: its colour and main texture (data fields) and the shader values set on it.</summary>
    public class Material : Object
    {
        public Color color = Color.white;

        public Texture mainTexture;

        private Dictionary<string, float> floats = new Dictionary<string, float>();

        private Dictionary<string, Vector4> vectors = new Dictionary<string, Vector4>();

        public Material()
        {
        }

        /// <summary>A copy of source, with its own shader values.</summary>
        public Material(Material source)
        {
            name = source.name;
            color = source.color;
            mainTexture = source.mainTexture;
            floats = new Dictionary<string, float>(source.floats);
            vectors = new Dictionary<string, Vector4>(source.vectors);
        }

        public void SetFloat(string propertyName, float value)
        {
            floats[propertyName] = value;
        }

        public void SetVector(string propertyName, Vector4 vector)
        {
            vectors[propertyName] = vector;
        }
    }

    /// <summary>Per-renderer shader values, handed to and from a Renderer.</summary>
    public class MaterialPropertyBlock
    {
        private readonly Dictionary<string, Vector4> vectors = new Dictionary<string, Vector4>();

        public void Clear()
        {
            vectors.Clear();
        }

        public void SetVector(string name, Vector4 value)
        {
            vectors[name] = value;
        }

        internal void CopyFrom(MaterialPropertyBlock source)
        {
            foreach (KeyValuePair<string, Vector4> each in source.vectors)
                vectors[each.Key] = each.Value;
        }
    }

    /// <summary>An image asset; nothing reads its pixels here.</summary>
    public class Texture : Object
    {
    }

    /// <summary>A part of a texture drawn by a SpriteRenderer; nothing reads its pixels here.</summary>
    public class Sprite : Object
    {
    }
}
