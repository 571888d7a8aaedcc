/*
 * At Start, spawns avatars for the characters of "adventure_battle" on up to three configured
 * points and plays their looping "Idle" animation. Each avatar is named "Avatar", attached to its
 * point with its local transform kept, and turned 180° around Y when the point is flipped.
 * DestroyPreviousSpawnedCharacters relies on that name to find and remove the avatars. AttachLevel
 * places a level text above an avatar's bounds.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MainMenuBattleInCharacterPoints : MonoBehaviour
{
    [Serializable]
    public class CharacterPoint
    {
        public bool isFlipped;
        public GameObject CharacterPointObject;
    }

    /// <summary>
    /// Upper bound on placed avatars; the spawn loop stops once this many have been handled.
    /// </summary>
    private const int SpwanPointCount = 3;

    public List<CharacterPoint> CharacterPoints;
    /// <summary>
    /// Characters in placement order, so index n matches the avatar on CharacterPoints[n].
    /// </summary>
    public List<DbCharacterInfo> PointsCharacterDataList = new List<DbCharacterInfo>();

    public string CharacterLayerName = string.Empty;
    public GameObject InactivatedLevelTextPrefab;
    public float HeadTextShift;
    public float LevelTexHeight;


    // Use this for initialization
    void Start()
    {
        SpawnedCharacters();
    }


    public void DestroyPreviousSpawnedCharacters()
    {
        foreach (CharacterPoint characterPoint in CharacterPoints)
        {
            if (characterPoint == null)
            {
                continue;
            }

            if (characterPoint.CharacterPointObject == null)
            {
                continue;
            }

            // Find returns only the first child named "Avatar", so each point is expected to hold
            // one avatar.
            Transform avatartransform = characterPoint.CharacterPointObject.transform.Find("Avatar");
            if (avatartransform != null)
            {
                // Detaching first removes the avatar from the hierarchy at once. Destroy only
                // takes effect at the end of the frame, so a respawn in the same frame will not
                // find the old avatar.
                avatartransform.gameObject.transform.parent = null;
                Destroy(avatartransform.gameObject);
            }

        }
    }


    public void SpawnedCharacters()
    {
        GameInfo gameInfo = GameInfo.GetGameInfo();
        UserData userData = GameInfo.GetMyUserData();

        List<DbCharacterInfo> dbCharacterInfos = userData.FindBattleInCharacters("adventure_battle");
        // A null list returns before the data list is cleared, so earlier data stays in place.
        if (dbCharacterInfos == null)
        {
            return;
        }

        PointsCharacterDataList.Clear();
        // Each spawn reports the layer it used through out, and that layer becomes the base for
        // the next spawn. For example, if the first spawn reports layer 3, the second starts from
        // 3.
        int baseLayer = 0;

        int addedCount = 0;
        //ここから、dbCharacterInfosを、
        //SpwanPointCountだけ、Instantiateしリストに覚える
        for (int i = 0; i < dbCharacterInfos.Count; i++)
        {
            // A null character entry is skipped without using up a point.
            if (dbCharacterInfos[i] == null)
            {
                continue;
            }

            if (CharacterPoints[addedCount] == null)
            {
                continue;
            }

            if (CharacterPoints[addedCount].CharacterPointObject == null)
            {
                continue;
            }

            PointsCharacterDataList.Add(dbCharacterInfos[i]);

            int layer;
            // The index refers to the entry that was just added above.
            GameObject avatarObject = GuiCharacterSpawner.SpawnCharacterAvatar(userData, PointsCharacterDataList[addedCount], baseLayer, CharacterLayerName, "Sprites", out layer);

            if (avatarObject != null)
            {
                GuiCharacterSpawner.PlayAvatarAnimation(avatarObject, "Idle", WrapMode.Loop);
                avatarObject.name = "Avatar";
            }

            baseLayer = layer;

            if (avatarObject != null)
            {
                SetFlip(avatarObject.transform, CharacterPoints[addedCount].isFlipped);
                float headShift = HeadTextShift;
                if (CharacterPoints[addedCount].isFlipped)
                {
                    headShift = -headShift;
                }

                // Parents the avatar under the point while keeping its local position, rotation
                // and scale.
                LocalTransformData.AttachKeepingLocal(avatarObject.transform, CharacterPoints[addedCount].CharacterPointObject.transform);

            }
            addedCount++;
            if (SpwanPointCount <= addedCount)
            {
                break;
            }
        }
    }

    private void SetFlip(Transform avatarTransform, bool flipped)
    {
        if (flipped)
        {
            // A half turn around Y mirrors the avatar horizontally.
            avatarTransform.localRotation = Quaternion.Euler(0f, 180f, 0f);
        }
        else
        {
            avatarTransform.localRotation = Quaternion.identity;
        }
    }





    /// <summary>
    /// Without a Collider, returns bounds centred at the origin with extents of 1, that is a 2×2×2
    /// box.
    /// </summary>
    public Bounds GetAvatarBounds(GameObject avatarObject)
    {
        if (avatarObject.GetComponent<Collider>() != null)
        {
            return avatarObject.GetComponent<Collider>().bounds;
        }
        Bounds bounds = new Bounds();
        bounds.center = Vector3.zero;
        bounds.extents = Vector3.one;
        return bounds;
    }


    /// <summary>
    /// Places the text at the avatar's x plus headShift, at the top of its bounds plus
    /// LevelTexHeight, and at the same z. It is then parented so it follows the avatar.
    /// </summary>
    public void AttachLevel(GameObject avatarObject, int starLevel, int charLevel, float headShift)
    {
        if (avatarObject == null)
        {
            return;
        }

        if (InactivatedLevelTextPrefab == null)
        {
            return;
        }


        Bounds bounds = GetAvatarBounds(avatarObject);
        GameObject levelObject = Instantiate(InactivatedLevelTextPrefab);
        levelObject.name = "LevelText";
        if (levelObject != null)
        {
            // The copy is activated explicitly because its prefab may be kept inactive.
            levelObject.SetActive(true);
            levelObject.transform.position = new Vector3(avatarObject.transform.position.x + headShift, bounds.max.y + LevelTexHeight, avatarObject.transform.position.z);
            levelObject.transform.parent = avatarObject.transform;
            TextMeshSetter.SetLetterText(levelObject.transform, "LS" + starLevel + "SSS" + charLevel);
        }
    }
}
