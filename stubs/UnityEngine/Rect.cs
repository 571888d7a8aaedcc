// Stand-in for Unity's Rect, written for this project: a 2D rectangle from its corner and size.
using System;

namespace UnityEngine
{
    /// <summary>A rectangle: x, y is its minimum corner, width and height its size.</summary>
    [Serializable]
    public struct Rect
    {
        public float x;

        public float y;

        public float width;

        public float height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        /// <summary>The minimum corner; setting it moves that corner and keeps max.</summary>
        public Vector2 min
        {
            get { return new Vector2(x, y); }
            set
            {
                Vector2 oldMax = max;
                x = value.x;
                y = value.y;
                width = oldMax.x - x;
                height = oldMax.y - y;
            }
        }

        /// <summary>The maximum corner; setting it keeps min.</summary>
        public Vector2 max
        {
            get { return new Vector2(x + width, y + height); }
            set
            {
                width = value.x - x;
                height = value.y - y;
            }
        }
    }
}
