// Stand-in for Unity's Ray, written for this project: an origin and a unit direction.
using System;

namespace UnityEngine
{
    /// <summary>A half-line from origin along direction (kept normalized).</summary>
    [Serializable]
    public struct Ray
    {
        private Vector3 m_Origin;

        private Vector3 m_Direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            m_Origin = origin;
            m_Direction = direction.normalized;
        }

        public Vector3 origin
        {
            get { return m_Origin; }
        }

        public Vector3 direction
        {
            get { return m_Direction; }
        }

        /// <summary>The point distance units along the ray.</summary>
        public Vector3 GetPoint(float distance)
        {
            return m_Origin + m_Direction * distance;
        }
    }
}
