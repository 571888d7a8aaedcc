// Stand-in for Unity's Physics, written for this project: no forces or solid contacts; the collision rules set are recorded and can be read back, and trigger contacts are found from the colliders' bounds.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Records which layer pairs and collider pairs are set to ignore each other.</summary>
    public static class Physics
    {
        private static readonly HashSet<long> ignoredLayers = new HashSet<long>();

        private static readonly List<KeyValuePair<Collider, Collider>> ignoredColliders = new List<KeyValuePair<Collider, Collider>>();

        private static readonly HashSet<KeyValuePair<Collider, Collider>> touching = new HashSet<KeyValuePair<Collider, Collider>>();

        /// <summary>
        /// The frame's trigger contacts, as Unity raises them: a trigger collider and a collider on a
        /// moving body (a CharacterController here) whose bounds overlap, unless their layers or the
        /// pair are set to ignore each other. Both objects' scripts get OnTriggerEnter in the first
        /// frame, OnTriggerStay in the next ones and OnTriggerExit once they are apart, with the other collider.
        /// </summary>
        internal static void StepTriggers(IEnumerable<GameObject> objects)
        {
            List<Collider> colliders = new List<Collider>();
            foreach (GameObject each in objects)
            {
                if (!each.destroyed && each.activeInHierarchy)
                    colliders.AddRange(each.GetComponents<Collider>());
            }
            HashSet<KeyValuePair<Collider, Collider>> now = new HashSet<KeyValuePair<Collider, Collider>>();
            foreach (Collider trigger in colliders)
            {
                if (!trigger.isTrigger)
                    continue;
                foreach (Collider other in colliders)
                {
                    if (other.gameObject == trigger.gameObject
                        || !(other is CharacterController || trigger is CharacterController)
                        || GetIgnoreLayerCollision(trigger.gameObject.layer, other.gameObject.layer)
                        || GetIgnoreCollision(trigger, other) || !trigger.bounds.Intersects(other.bounds))
                        continue;
                    // A pair of two triggers is met from both sides; it is raised once.
                    if (other.isTrigger && now.Contains(new KeyValuePair<Collider, Collider>(other, trigger)))
                        continue;
                    now.Add(new KeyValuePair<Collider, Collider>(trigger, other));
                }
            }
            foreach (KeyValuePair<Collider, Collider> pair in now)
                Raise(pair, touching.Contains(pair) ? "OnTriggerStay" : "OnTriggerEnter");
            foreach (KeyValuePair<Collider, Collider> pair in touching)
            {
                if (!now.Contains(pair))
                    Raise(pair, "OnTriggerExit");
            }
            touching.Clear();
            touching.UnionWith(now);
        }

        /// <summary>Nothing is sent for a pair one of whose colliders is destroyed, also by the first receiver.</summary>
        private static void Raise(KeyValuePair<Collider, Collider> pair, string message)
        {
            if (pair.Key != null && pair.Value != null)
                pair.Key.gameObject.SendMessage(message, pair.Value, SendMessageOptions.DontRequireReceiver);
            if (pair.Key != null && pair.Value != null)
                pair.Value.gameObject.SendMessage(message, pair.Key, SendMessageOptions.DontRequireReceiver);
        }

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
