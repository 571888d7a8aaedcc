// Stand-in for Unity's Gizmos, written for this project: there is no editor view, so nothing is drawn; the colour is kept.
namespace UnityEngine
{
    /// <summary>Editor debug drawing; the calls draw nothing here.</summary>
    public static class Gizmos
    {
        public static Color color = Color.white;

        public static void DrawWireCube(Vector3 center, Vector3 size)
        {
        }

        public static void DrawLine(Vector3 from, Vector3 to)
        {
        }

        public static void DrawSphere(Vector3 center, float radius)
        {
        }

        public static void DrawWireSphere(Vector3 center, float radius)
        {
        }
    }
}
