/*
 * Draws an outline around a character's avatar by cloning its "root" hierarchy SpannedCount times
 * and tinting every cloned sprite with OutlineColor, optionally applying a material and sorting
 * layer. Each clone is offset by one of the eight unit directions scaled by OutlineThickness.
 * CaptureAvatar builds the clones once in Start and pairs each source part with its counterpart in
 * every clone by walking the hierarchy by child name. Each LateUpdate re-applies the color, resets
 * each clone container to the avatar's local transform plus its offset, and copies the local pose
 * of every part. This keeps the outline following the animated avatar.
 */
using System.Collections.Generic;
using UnityEngine;

public class CharacterOutlineImage : MonoBehaviour {
    public Material OutlineMaterial;

    public float OutlineThickness = 1.0f;
    public string SortingLayerName = string.Empty;

    public int SpannedCount = 8;

    public Color OutlineColor = Color.black;

    /// <summary>
    /// Four axis directions followed by four diagonals; clone i uses entry i, so the first
    /// SpannedCount entries are used in order.
    /// </summary>
    private Vector3[] SpannedVectors = {
        new Vector3() { x = -1.0f, y = 0.0f, z = 0.0f },
        new Vector3() { x = +1.0f, y = 0.0f, z = 0.0f },
        new Vector3() { x = 0.0f, y = -1.0f, z = 0.0f },
        new Vector3() { x = 0.0f, y = +1.0f, z = 0.0f },
        new Vector3() { x = -1.0f, y = -1.0f, z = 0.0f },
        new Vector3() { x = +1.0f, y = +1.0f, z = 0.0f },
        new Vector3() { x = +1.0f, y = -1.0f, z = 0.0f },
        new Vector3() { x = -1.0f, y = +1.0f, z = 0.0f },
    };

    /// <summary>
    /// Counterpart of one source part inside a single clone, with its renderer cached.
    /// </summary>
    private class TargetObject
    {
        public Transform TargetTransform;
        public SpriteRenderer TargetSpriteRenderer;
    }

    /// <summary>
    /// One source part paired with its counterpart in each clone, indexed by clone number.
    /// </summary>
    private class TransformPair
    {
        public Transform TransformSource;
        public TargetObject[] TargetObjects = new TargetObject[8];
    }

    /// <summary>
    /// Every part of the source hierarchy, added depth-first.
    /// </summary>
    private List<TransformPair> SpriteTransformPairs = new List<TransformPair>();

    /// <summary>
    /// Clone containers named "captured" plus the index, all children of this object.
    /// </summary>
    private List<Transform> CapturedTransforms = new List<Transform>();
    /// <summary>
    /// The avatar's top object; its local transform is copied to every container each frame before
    /// the offset is added.
    /// </summary>
    private Transform CapturedTransformSource;

    private void Start()
    {
        CaptureAvatar();
    }

    /// <summary>
    /// Order matters: color first, then container placement, then the per-part pose copy.
    /// </summary>
    private void LateUpdate()
    {
        UpdateSpriteColors();
        UpdateCapturedAvatarToSpannedLocation();
        UpdateCapturedAvatarTransforms();
    }

    /// <summary>
    /// Update the colors of spannedAvatars. (always same color across the change of expressions)
    /// </summary>
    private void UpdateSpriteColors()
    {
        foreach (var pair in SpriteTransformPairs) {
            for (int i = 0; i < pair.TargetObjects.Length; ++i) {
                // TargetObjects always has 8 slots but only SpannedCount are filled, so the first
                // empty slot ends the loop for this part.
                if (pair.TargetObjects[i] == null) {
                    break;
                }
                // Stops at the first clone of this part that has no SpriteRenderer.
                if (pair.TargetObjects[i].TargetSpriteRenderer == null) {
                    break;
                }

                // updat color.
                pair.TargetObjects[i].TargetSpriteRenderer.color = OutlineColor;
            }
        }
    }

    /// <summary>
    /// move effects to outside area to realize outline.
    /// </summary>
    private void UpdateCapturedAvatarToSpannedLocation()
    {
        // Bounded by the container count as well, so nothing runs if CaptureAvatar returned early.
        for (int i = 0; i < SpannedCount && i < CapturedTransforms.Count; i++) {
            // to get original graphic.
            LocalTransformData.CopyLocalToLocal(CapturedTransformSource, CapturedTransforms[i]);

            // move out original graphic.
            Vector3 v = CapturedTransforms[i].localPosition;
            // Example: thickness 2 with clone 4 gives an offset of (-2, -2, 0) from the avatar's
            // local position.
            CapturedTransforms[i].localPosition = v + SpannedVectors[i] * OutlineThickness;
        }
    }

    /// <summary>
    /// Update the position and other Transform member of spanned avatars and original one.
    /// </summary>
    private void UpdateCapturedAvatarTransforms()
    {
        foreach (var pair in SpriteTransformPairs) {
            // The list is empty if CaptureAvatar returned early, so these SpannedCount entries
            // exist whenever this loop runs.
            for (int i = 0; i < SpannedCount; ++i) {
                // Local values are copied because each clone hierarchy mirrors the source's parent
                // chain, so the parts match pose for pose.
                pair.TargetObjects[i].TargetTransform.localPosition = pair.TransformSource.localPosition;
                pair.TargetObjects[i].TargetTransform.localRotation = pair.TransformSource.localRotation;
                pair.TargetObjects[i].TargetTransform.localScale = pair.TransformSource.localScale;
            }
        }
    }

    /// <summary>
    /// Gives a cloned part the outline look: the sorting layer is always set, and the material only
    /// when OutlineMaterial is assigned. Returns null for parts without a SpriteRenderer.
    /// </summary>
    private SpriteRenderer ChangeSpriteMaterial(GameObject capturedPart)
    {
        SpriteRenderer spriteRenderer = capturedPart.GetComponent<SpriteRenderer>();
        if (spriteRenderer != null) {
            spriteRenderer.sortingLayerName = SortingLayerName;
            if (OutlineMaterial != null) {
                spriteRenderer.sharedMaterial = OutlineMaterial;
            }
            spriteRenderer.color = this.OutlineColor;
        }
        return spriteRenderer;
    }

    /// <summary>
    /// Recursively pairs a source part with its counterparts, then finds each child's same-named
    /// counterpart in every clone. The child array is reused between siblings, which works because
    /// each call copies the entries into its pair before the array is overwritten.
    /// </summary>
    private void MakeSpriteTransformPairs(Transform sourceTransform,
                                          Transform[] targetTransforms,
                                          List<TransformPair> spriteTransformPairs)
    {
        TransformPair pair = new TransformPair();
        pair.TransformSource = sourceTransform;
        for (int i = 0; i < targetTransforms.Length; ++i) {
            pair.TargetObjects[i] = new TargetObject();
            pair.TargetObjects[i].TargetTransform = targetTransforms[i];
            pair.TargetObjects[i].TargetSpriteRenderer = ChangeSpriteMaterial(targetTransforms[i].gameObject);
        }
        spriteTransformPairs.Add(pair);

        Transform[] childSpannedTransforms = new Transform[targetTransforms.Length];
        foreach (Transform child in sourceTransform) {
            for (int i = 0; i < targetTransforms.Length; ++i) {
                // Find matches by name, so siblings with duplicate names map to the first match.
                childSpannedTransforms[i] = targetTransforms[i].Find(child.name);
            }
            MakeSpriteTransformPairs(child, childSpannedTransforms, spriteTransformPairs);
        }
    }

    private void CaptureAvatar()
    {
        Character character = Character.FindCharacterFromEffectObject(gameObject);
        if (character == null) {
            return;
        }

        var avatarGameObject = character.FindAvatarGameObject();
        if (avatarGameObject == null) {
            return;
        }

        Transform rootObject = avatarGameObject.transform.Find("root");
        if (rootObject == null) {
            return;
        }

        // locat it character position
        transform.position = character.transform.position;

        // record rootObject transform.
        CapturedTransformSource = avatarGameObject.transform;

        // capture avatar as spannedCount.
        Transform[] capturedRootTransforms = new Transform[SpannedCount];
        for (int i = 0; i < SpannedCount; ++i) {
            // The copy starts without a parent; AttachKeepingLocal then keeps its local transform
            // under the container.
            GameObject avatarPart = GameObject.Instantiate(rootObject.gameObject) as GameObject;
            avatarPart.name = "root";
            GameObject spannedAvatar = new GameObject("captured" + i);

            // recursive to child-root
            LocalTransformData.AttachKeepingLocal(avatarPart.transform, spannedAvatar.transform);

            // attach to spanned avatar.
            LocalTransformData.AttachKeepingLocal(spannedAvatar.transform, transform);

            CapturedTransforms.Add(spannedAvatar.transform);
            capturedRootTransforms[i] = avatarPart.transform;
        }

        // spanned avatars detect.
        SpriteTransformPairs.Clear();
        // Pairing starts from the source root and the matching root of each clone.
        MakeSpriteTransformPairs(rootObject, capturedRootTransforms, SpriteTransformPairs);

        if (character != null) {
            GameObject characterEffectBaseObject = character.FindEffectBase();
            // Setting parent directly keeps the world position, so the outline stays on the
            // character while following its effect base.
            transform.parent = characterEffectBaseObject.transform;
        }

        // Applied once immediately so the outline is correct on its first rendered frame, before
        // any LateUpdate runs.
        UpdateSpriteColors();
        UpdateCapturedAvatarToSpannedLocation();
        UpdateCapturedAvatarTransforms();
    }
}
