/*
 * Shared moving behaviour used as a parent state. It drives a CharacterMovingAnimAsist that works
 * with the Idle, Walk and Run animations and exposes its controlling speed and moving-back flag.
 * Every entry rebinds the owner and plays the moving animation. Exit resets the root transform and
 * marks the internal force movement done.
 */
using UnityEngine;

public class CharacterStateMove : CharacterState
{
    private bool Initialized;
    private CharacterMovingAnimAsist MovingAnimAsist = new CharacterMovingAnimAsist();

    public CharacterMovingAnimAsist GetMovingAnimAsist() { return MovingAnimAsist; }

    public void SetControllingMovingSpeed(float controllingMovingSpeed) { MovingAnimAsist.ControllingMovingSpeed = controllingMovingSpeed; }
    public float GetControllingMovingSpeed() { return MovingAnimAsist.ControllingMovingSpeed; }

    // 이동방향을 조이스틱 방향으로 하지 않고, 뒤로 이동하게 해준다.
    public void SetMovingBack(bool movingBack) { MovingAnimAsist.MovingBack = movingBack; }
    public bool GetMovingBack() { return MovingAnimAsist.MovingBack; }

    public override CharacterStateParams OnEnterState()
    {
        MovingAnimAsist.OwnerCharacter = StateManager.OwnerCharacter;

        // Initialized persists across entries, so the Idle, Walk, Run name list is filled and the
        // helper initialised only once per state instance.
        if (!Initialized) {
            MovingAnimAsist.MovingAnimationNames.Clear();
            MovingAnimAsist.MovingAnimationNames.Add("Idle");
            MovingAnimAsist.MovingAnimationNames.Add("Walk");
            MovingAnimAsist.MovingAnimationNames.Add("Run");

            MovingAnimAsist.InitCharacterMovingAnimAsist(0);
            Initialized = true;
        }

        MovingAnimAsist.PlayMovingAnimation();

        return null;
    }

    public override void OnExitState()
    {
        StateManager.OwnerCharacter.ResetRootTransform();

        StateManager.OwnerCharacter.CharacterMovement.InternalForce.SetMovementIsDone(Vector3.zero);
    }

    public void UpdateMovingAnimation()
    {
        MovingAnimAsist.UpdateMovingAnimation();
    }

    public void PlayMovingAnimation()
    {
        MovingAnimAsist.PlayMovingAnimation();
    }

} // CharacterStateMove
