// Stand-in for Unity's colliders (Collider, BoxCollider, CharacterController), written for this project: there is no physics engine; shapes give bounds (which Physics reads for trigger contacts), and a controller's moves stop on the ground plane y = 0.
namespace UnityEngine
{
    /// <summary>A shape on an object. bounds is the world box of the shape (center and size in the object's space).</summary>
    public class Collider : Component
    {
        public bool isTrigger;

        public Bounds bounds
        {
            get
            {
                Transform t = transform;
                Vector3 half = Vector3.Scale(LocalSize, t.lossyScale) * 0.5f;
                Quaternion rotation = t.rotation;
                Vector3 x = rotation * new Vector3(half.x, 0f, 0f);
                Vector3 y = rotation * new Vector3(0f, half.y, 0f);
                Vector3 z = rotation * new Vector3(0f, 0f, half.z);
                Vector3 extents = new Vector3(
                    Mathf.Abs(x.x) + Mathf.Abs(y.x) + Mathf.Abs(z.x),
                    Mathf.Abs(x.y) + Mathf.Abs(y.y) + Mathf.Abs(z.y),
                    Mathf.Abs(x.z) + Mathf.Abs(y.z) + Mathf.Abs(z.z));
                Vector3 center = t.position + rotation * Vector3.Scale(LocalCenter, t.lossyScale);
                return new Bounds(center, extents * 2f);
            }
        }

        internal virtual Vector3 LocalCenter
        {
            get { return Vector3.zero; }
        }

        internal virtual Vector3 LocalSize
        {
            get { return Vector3.one; }
        }
    }

    /// <summary>A box collider (data fields center and size).</summary>
    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;

        public Vector3 size = Vector3.one;

        internal override Vector3 LocalCenter
        {
            get { return center; }
        }

        internal override Vector3 LocalSize
        {
            get { return size; }
        }
    }

    /// <summary>
    /// An upright capsule (center, height, radius) moved by Move. With no physics world, the ground is
    /// the plane y = 0: a move that would take the capsule's bottom below it stops on it, and the
    /// controller is grounded while its bottom is on it.
    /// </summary>
    public class CharacterController : Collider
    {
        public Vector3 center = Vector3.zero;

        public float height = 2f;

        public float radius = 0.5f;

        public float slopeLimit = 45f;

        public float stepOffset = 0.3f;

        [System.NonSerialized]
        private bool grounded;

        public bool isGrounded
        {
            get { return grounded; }
        }

        internal override Vector3 LocalCenter
        {
            get { return center; }
        }

        internal override Vector3 LocalSize
        {
            get { return new Vector3(radius * 2f, Mathf.Max(height, radius * 2f), radius * 2f); }
        }

        public void Move(Vector3 motion)
        {
            Transform t = transform;
            Vector3 position = t.position + motion;
            float bottom = position.y + (center.y - Mathf.Max(height, radius * 2f) * 0.5f) * t.lossyScale.y;
            if (bottom < 0f)
                position.y -= bottom;
            grounded = bottom <= 0f;
            t.position = position;
        }
    }
}
