using UnityEngine;

/// <summary>
/// Just a wrapper for holding a MaterialPropertyBlock
/// </summary>
public class MaterialPropertyBlockComponent : MonoBehaviour
{
    /// <summary>
    /// Kept on the object so the clippers reuse one block rather than allocating one every time
    /// they assign.
    /// </summary>
    public MaterialPropertyBlock MaterialPropertyBlock;

    public void InitPropertyBlock()
    {
        MaterialPropertyBlock = new MaterialPropertyBlock();
    }


}
