// Stand-in for Unity's LayerMask, written for this project: the layer names of the engine and of the game's project settings.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Layer names and numbers.</summary>
    public struct LayerMask
    {
        /// <summary>Unity's built-in layers (0..7), then the game's own layers from 8 on.</summary>
        private static readonly Dictionary<string, int> Layers = new Dictionary<string, int>
        {
            { "Default", 0 },
            { "TransparentFX", 1 },
            { "Ignore Raycast", 2 },
            { "Water", 4 },
            { "UI", 5 },
            { "FreeCharacters", 8 },
            { "MonsterCharacters", 9 },
            { "TroopCharacters", 10 },
            { "WallCollider", 11 },
            { "WallFreeCharacters", 12 },
        };

        /// <summary>The layer number of layerName, or -1 if there is no such layer.</summary>
        public static int NameToLayer(string layerName)
        {
            int layer;
            if (layerName != null && Layers.TryGetValue(layerName, out layer))
                return layer;
            return -1;
        }
    }
}
