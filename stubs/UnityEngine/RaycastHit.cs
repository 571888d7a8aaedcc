// Stand-in for Unity's RaycastHit, written for this project: src only declares one; there is no physics engine to fill it.
namespace UnityEngine
{
    /// <summary>The result of a physics ray cast (no member is read by the game).</summary>
    public struct RaycastHit
    {
    }
}
