// Stand-in for Unity's Bounds, written for this project: an axis-aligned box with its overlap and ray tests.
using System;

namespace UnityEngine
{
    /// <summary>An axis-aligned box given by its center and extents (half its size).</summary>
    [Serializable]
    public struct Bounds
    {
        public Vector3 center;

        public Vector3 extents;

        public Bounds(Vector3 center, Vector3 size)
        {
            this.center = center;
            this.extents = size * 0.5f;
        }

        public Vector3 size
        {
            get { return extents * 2f; }
            set { extents = value * 0.5f; }
        }

        public Vector3 min
        {
            get { return center - extents; }
            set { SetMinMax(value, max); }
        }

        public Vector3 max
        {
            get { return center + extents; }
            set { SetMinMax(min, value); }
        }

        public void SetMinMax(Vector3 min, Vector3 max)
        {
            extents = (max - min) * 0.5f;
            center = min + extents;
        }

        /// <summary>True when the boxes overlap or touch.</summary>
        public bool Intersects(Bounds bounds)
        {
            Vector3 aMin = min, aMax = max, bMin = bounds.min, bMax = bounds.max;
            return aMin.x <= bMax.x && aMax.x >= bMin.x
                && aMin.y <= bMax.y && aMax.y >= bMin.y
                && aMin.z <= bMax.z && aMax.z >= bMin.z;
        }

        /// <summary>True when the ray (from its origin forwards) meets the box, also when it starts inside.</summary>
        public bool IntersectRay(Ray ray)
        {
            Vector3 origin = ray.origin, direction = ray.direction, boxMin = min, boxMax = max;
            double tMin = 0.0, tMax = double.PositiveInfinity;
            for (int axis = 0; axis < 3; axis++)
            {
                double o = origin[axis], d = direction[axis], lo = boxMin[axis], hi = boxMax[axis];
                if (Math.Abs(d) < 1e-12)
                {
                    if (o < lo || o > hi)
                        return false;
                    continue;
                }
                double t1 = (lo - o) / d, t2 = (hi - o) / d;
                if (t1 > t2)
                {
                    double swap = t1;
                    t1 = t2;
                    t2 = swap;
                }
                tMin = Math.Max(tMin, t1);
                tMax = Math.Min(tMax, t2);
                if (tMin > tMax)
                    return false;
            }
            return true;
        }
    }
}
