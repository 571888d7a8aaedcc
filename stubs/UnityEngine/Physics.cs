// Stand-in for Unity's Physics, written for this project: there is no physics engine; the collision rules set are recorded and can be read back.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Records which layer pairs and collider pairs are set to ignore each other.</summary>
    public static class Physics
    {
        private static readonly HashSet<long> ignoredLayers = new HashSet<long>();

        private static readonly List<KeyValuePair<Collider, Collider>> ignoredColliders = new List<KeyValuePair<Collider, Collider>>();

        private static long LayerPair(int layer1, int layer2)
        {
            return layer1 < layer2 ? ((long)layer1 << 32) | (uint)layer2 : ((long)layer2 << 32) | (uint)layer1;
        }

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            if (ignore)
                ignoredLayers.Add(LayerPair(layer1, layer2));
            else
                ignoredLayers.Remove(LayerPair(layer1, layer2));
        }

        public static bool GetIgnoreLayerCollision(int layer1, int layer2)
        {
            return ignoredLayers.Contains(LayerPair(layer1, layer2));
        }

        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
        {
            // Pairs whose colliders were destroyed are dropped too.
            ignoredColliders.RemoveAll(x => IsPair(x, collider1, collider2) || x.Key == null || x.Value == null);
            if (ignore)
                ignoredColliders.Add(new KeyValuePair<Collider, Collider>(collider1, collider2));
        }

        public static bool GetIgnoreCollision(Collider collider1, Collider collider2)
        {
            return ignoredColliders.Exists(x => IsPair(x, collider1, collider2));
        }

        private static bool IsPair(KeyValuePair<Collider, Collider> pair, Collider collider1, Collider collider2)
        {
            return (ReferenceEquals(pair.Key, collider1) && ReferenceEquals(pair.Value, collider2))
                || (ReferenceEquals(pair.Key, collider2) && ReferenceEquals(pair.Value, collider1));
        }
    }
}
