/*
 * Leaves a trail of fading copies of the owning character's avatar. A copy is made every
 * CapturingInterval seconds, or sooner once the character has moved more than CapturingDistance.
 * Each copy clones the avatar's "root" hierarchy under a new object that carries CapturedAvatar
 * for color blending, a SortingLayer and a DestroyAfterObject for its lifetime. Copies remove
 * themselves, and the list prunes destroyed entries so the number of live copies stays below
 * CapturingMaxCount.
 */
using System.Collections.Generic;
using UnityEngine;

public class CharacterAfterImage : MonoBehaviour
{
    public Color StartColor;
    public Color EndColor;

    public float CapturedAvatarLifeTime = 0.3f;

    public float CapturingInterval = 3.0f;
    public float CapturingDistance = 100.0f;
    /// <summary>
    /// Compared against an int count; capturing pauses once this many copies are alive.
    /// </summary>
    public float CapturingMaxCount = 5;

    private Character OwnerCharacter;
    private float CapturingRemainedTime;

    private Vector3 OldCharacterPos;
    private List<GameObject> CapturedObjects = new List<GameObject>();

    private void Start()
    {
        // The owner is found only once; if none is found, Update does nothing for the component's
        // whole life.
        OwnerCharacter = Character.FindCharacterFromEffectObject(gameObject);

        CapturingRemainedTime = CapturingInterval;
        if (OwnerCharacter == null) {
            return;
        }
        OldCharacterPos = OwnerCharacter.transform.position;
    }

    private void Update()
    {
        if (OwnerCharacter == null) {
            return;
        }

        // The timer keeps counting while capped, so a capture happens as soon as a slot frees up
        // after a long wait.
        CapturingRemainedTime -= Time.deltaTime;

        if (CapturedAvatarReducingCount() >= CapturingMaxCount) {
            return;
        }

        // Example: with interval 3 and distance 100, a still character is captured every 3
        // seconds, and a moving one as soon as it is more than 100 units from the last capture
        // point. Either case resets both the timer and the reference position.
        if (CapturingRemainedTime < 0.0f ||
            CapturingDistance < (OldCharacterPos - OwnerCharacter.transform.position).magnitude) {
            CapturingRemainedTime = CapturingInterval;

            OldCharacterPos = OwnerCharacter.transform.position;

            CaptureAvatar();
        }
    }

    private int CapturedAvatarReducingCount()
    {
        // Iterates backwards so RemoveAt does not skip entries; Unity's == reports destroyed
        // objects as null.
        for (int k = CapturedObjects.Count - 1; 0 <= k; k--) {
            if (CapturedObjects[k] == null) {
                CapturedObjects.RemoveAt(k);
            }
        }
        return CapturedObjects.Count;
    }

    private void CaptureAvatar()
    {
        if (OwnerCharacter == null) {
            return;
        }

        Character character = OwnerCharacter.GetComponent<Character>();
        GameObject avatarObject = character.FindAvatarGameObject();
        if (avatarObject == null) {
            return;
        }

        AvatarInfo avatarInfo = avatarObject.GetComponent<AvatarInfo>();
        if (avatarInfo == null) {
            return;
        }

        // Only the "root" subtree is cloned; components on the avatar object itself are not
        // copied.
        Transform rootObject = avatarObject.transform.Find("root");
        if (rootObject == null) {
            return;
        }

        GameObject clonedObject = new GameObject("captured_avatar");
        CapturedAvatar capturedAvatarScript = clonedObject.AddComponent<CapturedAvatar>();
        capturedAvatarScript.SetBlendingColor(StartColor, EndColor);

        SortingLayer completeSortingLayer = clonedObject.AddComponent<SortingLayer>();
        completeSortingLayer.SortType = SortingLayer.SORT_TYPE.SORT_DESCENDANT;
        completeSortingLayer.VirtualDepth = CapturingDistance * 2;

        DestroyAfterObject destroyAfterObject = clonedObject.AddComponent<DestroyAfterObject>();
        // Sets the copy's lifetime, which CapturedAvatar reads in Start as the full duration of
        // the fade.
        destroyAfterObject.SetMinDestroyTime(CapturedAvatarLifeTime);

        GameObject normalRoot = GameObject.Instantiate(rootObject.gameObject);
        normalRoot.name = "root";
        LocalTransformData.AttachKeepingLocal(normalRoot.transform, clonedObject.transform);

        // The clone has no parent, so its local transform takes the avatar's world pose, freezing
        // the copy where the avatar stands this frame.
        LocalTransformData.CopyWorldToLocal(avatarObject.transform, clonedObject.transform);

        CapturedObjects.Add(clonedObject);
    }
}
