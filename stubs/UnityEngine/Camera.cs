// Stand-in for Unity's Camera, written for this project: nothing is drawn; the projection maths between world, viewport and screen points is done from the camera's transform and settings.
namespace UnityEngine
{
    /// <summary>
    /// A camera looking along its transform's forward axis. Orthographic cameras see a box
    /// orthographicSize high (half height); perspective ones a frustum fieldOfView degrees high.
    /// The viewport rect maps onto Screen.width × Screen.height.
    /// </summary>
    public class Camera : Behaviour
    {
        public bool orthographic;

        public float orthographicSize = 5f;

        public float fieldOfView = 60f;

        public float nearClipPlane = 0.3f;

        public float farClipPlane = 1000f;

        /// <summary>The part of the screen the camera draws to, in 0..1 screen units.</summary>
        public Rect rect = new Rect(0f, 0f, 1f, 1f);

        [System.NonSerialized]
        private bool aspectIsSet;

        [System.NonSerialized]
        private float aspectSet;

        /// <summary>Width over height; the pixel rect's unless set.</summary>
        public float aspect
        {
            get
            {
                if (aspectIsSet)
                    return aspectSet;
                Rect pixels = pixelRect;
                return pixels.height != 0f ? pixels.width / pixels.height : 1f;
            }
            set
            {
                aspectSet = value;
                aspectIsSet = true;
            }
        }

        /// <summary>The part of the screen the camera draws to, in pixels.</summary>
        public Rect pixelRect
        {
            get
            {
                return new Rect(rect.x * Screen.width, rect.y * Screen.height, rect.width * Screen.width, rect.height * Screen.height);
            }
        }

        /// <summary>Half the height of the view at the given distance in front of the camera.</summary>
        private float HalfHeightAt(float distance)
        {
            if (orthographic)
                return orthographicSize;
            return Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * distance;
        }

        /// <summary>(0,0) bottom left to (1,1) top right of the view; z is the distance in front of the camera.</summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float halfHeight = HalfHeightAt(local.z);
            if (halfHeight == 0f)
                return new Vector3(0.5f, 0.5f, local.z);
            return new Vector3(
                local.x / (2f * halfHeight * aspect) + 0.5f,
                local.y / (2f * halfHeight) + 0.5f,
                local.z);
        }

        /// <summary>Pixels from the bottom left of the screen; z is the distance in front of the camera.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 viewport = WorldToViewportPoint(position);
            Rect pixels = pixelRect;
            return new Vector3(pixels.x + viewport.x * pixels.width, pixels.y + viewport.y * pixels.height, viewport.z);
        }

        /// <summary>The world point at the screen point, position.z in front of the camera.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return ViewportToWorldPoint(ScreenToViewportPoint(position));
        }

        private Vector3 ScreenToViewportPoint(Vector3 position)
        {
            Rect pixels = pixelRect;
            float x = pixels.width != 0f ? (position.x - pixels.x) / pixels.width : 0.5f;
            float y = pixels.height != 0f ? (position.y - pixels.y) / pixels.height : 0.5f;
            return new Vector3(x, y, position.z);
        }

        private Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float halfHeight = HalfHeightAt(position.z);
            Vector3 local = new Vector3(
                (position.x - 0.5f) * 2f * halfHeight * aspect,
                (position.y - 0.5f) * 2f * halfHeight,
                position.z);
            return transform.position + transform.rotation * local;
        }

        /// <summary>The ray from the near plane through the viewport point.</summary>
        public Ray ViewportPointToRay(Vector3 position)
        {
            Vector3 origin = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            Vector3 direction = orthographic ? transform.rotation * Vector3.forward : (origin - transform.position).normalized;
            return new Ray(origin, direction);
        }

        /// <summary>The ray from the near plane through the screen point.</summary>
        public Ray ScreenPointToRay(Vector3 position)
        {
            return ViewportPointToRay(ScreenToViewportPoint(position));
        }
    }
}
