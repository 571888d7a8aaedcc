using UnityEngine;

/// <summary>
/// Base of the on-screen controllers (VirtualPad) that steer the user's character. The controller
/// and its character are linked both ways, so the character reads its moving input from here.
/// </summary>
public abstract class UserController : MonoBehaviour
{
    protected Character OwnerCharacter;

    /// <summary>
    /// The character controlled before is released from this controller.
    /// </summary>
    public void SetOwnerCharacter(Character ownerCharacter)
    {
        if (OwnerCharacter != null && OwnerCharacter != ownerCharacter)
        {
            OwnerCharacter.SetUserController(null);
        }

        OwnerCharacter = ownerCharacter;

        if (OwnerCharacter != null)
        {
            OwnerCharacter.SetUserController(gameObject);
        }
    }

    public abstract bool IsPressed();

    public abstract Vector2 GetMovingDir();

    public abstract void SetVisible(bool visible);

    /// <summary>
    /// Reads this frame's input; called once a frame by the stage's LevelManager.
    /// </summary>
    public abstract void LastUpdateInput();
}
