/*
 * Creates a character for a cinematic from two objects already registered in the dialog. One
 * carries a CinemaAction_CharacterData for the stats, and the other carries a
 * CinemaAction_CharacterLayer for where and how to draw the character. The public SpawnCharacter
 * checks both ids and components, then builds either a GUI avatar or an in-world character
 * depending on the layer's IsGuiCharacter. Both builders place the result at this action's
 * position, apply StartingAnim, Flip and Show, and register it under the action's name so later
 * actions can address it by that id.
 */
using UnityEngine;

public class CinemaAction_CharacterSpawn : CinemaAction
{
    /// <summary>
    /// Unity layer name assigned to every spawned object, whether GUI or world.
    /// </summary>
    public const string CinemaCharacterLayerName = "FreeCharacters";

    //------------------------------------------------------------------------------------
    public string CharacterDataId = string.Empty;
    public string CharacterLayerId = string.Empty;
    public string StartingAnim = string.Empty;
    public bool Show = true;
    public bool Boss = false;

    //------------------------------------------------------------------------------------
    public bool Flip = false;

    //------------------------------------------------------------------------------------
    public CinemaAction_CharacterSpawn()
    {
    }

    //------------------------------------------------------------------------------------
    public override void EnterCinemaAction(CinemaDialog cinemaDialog, CinemaSequence sequence, CinemaAction parentAction)
    {
        base.EnterCinemaAction(cinemaDialog, sequence, parentAction);

        SpawnCharacter(cinemaDialog, parentAction, name);
    }

    //------------------------------------------------------------------------------------
    public void SpawnCharacter(CinemaDialog cinemaDialog, CinemaAction parentAction, string spawnedCharacterId)
    {
        // Each missing id, object or spawned GameObject is logged and ends the spawn. A missing
        // component on an existing object returns without a log.
        if (CharacterDataId == string.Empty)
        {
            Debug.Log("CharacterDataId is empty!");
            return;
        }

        CinemaDialog.CinemaObject characterDataObject = cinemaDialog.FindCinemaObject(CharacterDataId);
        if (characterDataObject == null)
        {
            Debug.Log("Can't find CharacterDataId:" + CharacterDataId);
            return;
        }
        if (characterDataObject.SpawnedObject == null)
        {
            Debug.Log("Can't find characterDataObject.SpawnedObject:" + CharacterDataId);
            return;
        }

        if (CharacterLayerId == string.Empty)
        {
            Debug.Log("CharacterLayerId is empty!");
            return;
        }

        CinemaDialog.CinemaObject characterLayerObject = cinemaDialog.FindCinemaObject(CharacterLayerId);
        if (characterLayerObject == null)
        {
            Debug.Log("Can't find CharacterLayerId:" + CharacterLayerId);
            return;
        }
        if (characterLayerObject.SpawnedObject == null)
        {
            Debug.Log("Can't find characterLayerObject.SpawnedObject:" + CharacterLayerId);
            return;
        }

        CinemaAction_CharacterData characterData = characterDataObject.SpawnedObject.GetComponent<CinemaAction_CharacterData>();
        if (characterData == null)
            return;

        CinemaAction_CharacterLayer characterLayer = characterLayerObject.SpawnedObject.GetComponent<CinemaAction_CharacterLayer>();
        if (characterLayer == null)
            return;


        // This is the data the data action registered when it entered, so that action must have
        // entered earlier in the sequence.
        CinemaAction_CharacterData.CharacterData characterDataData = characterData.GetRegisteredCharacterData();
        if (characterLayer.IsGuiCharacter)
        {
            SpawnGuiCharacter(characterDataData, characterLayer, spawnedCharacterId);
        }
        else
        {
            SpawnCharacter(characterDataData, characterLayer, spawnedCharacterId);
        }
    }

    //------------------------------------------------------------------------------------
    private void SpawnCharacter(CinemaAction_CharacterData.CharacterData spawningCharacterData, CinemaAction_CharacterLayer spawningCharacterLayer, string spawnedCharacterId)
    {
        // Control numbers add the shared static counter to 100000000000, so the spawn made while
        // the counter is 3 gets 100000000003. The counter is then incremented for the next world
        // spawn by any spawn action.
        ulong controlNumber = 100000000000 + (ulong)CinemaAction_CharacterLayer.AutoCharacterNumber;
        CinemaAction_CharacterLayer.AutoCharacterNumber++;

        int teamId = spawningCharacterData.GetTeamId();

        // Apart from name, team, star level, control number and control type, every argument is a
        // fixed value.
        Character character = CharacterMaker.SpawnCharacter(spawningCharacterData.CharacterInfoName, teamId, 1.0f, 1.0f, spawningCharacterData.StarLevel, 1.0f, 1.0f, false, 0.0f, controlNumber, CHARACTER_CONTROL_TYPE.AUTO_TIMER);

        // Local transform values are copied first, then the position is overwritten. Walking
        // characters are raised by their base-to-center height plus 1; other characters sit
        // exactly on this point.
        LocalTransformData.CopyLocalToLocal(this.transform, character.transform);
        if (character.CharacterGameData.PrefabCharacterInfo.CharacterPhysicsType == CHARACTER_PHYSICS_TYPE.CHARACTER_PHYSICS_WALK)
        {
            character.transform.position = this.transform.position + new Vector3(0, character.GetAvatarBaseToCenter() + 1, 0);
        }
        else
        {
            character.transform.position = this.transform.position;
        }


        // AI, damage text and the HP bar are turned off and free motion is turned on, so only
        // cinema actions drive the character.
        character.SetAiIsAllowed(false);
        character.CharacterMovement.SetFreeMotion(true);
        character.SetShowDamgeText(false);
        character.DetachHpBar();

        character.SetCharacterIsBoss(Boss);

        character.gameObject.layer = LayerMask.NameToLayer(CinemaCharacterLayerName);

        // Socket and ultra trees are added only when named. The socket tree uses the stored level,
        // and the ultra tree always uses level 1.
        if (spawningCharacterData.SocketSkillTreeName != string.Empty)
        {
            character.AddSkillTreeOnRealtime(spawningCharacterData.SocketSkillTreeName, SKILL_ATTACHED_TYPE.SKILL_ATTACHED_SOCKET, -1, spawningCharacterData.SocketSkillLevel);
        }

        if (spawningCharacterData.UltraSkillTreeNameId != string.Empty)
        {
            character.AddSkillTreeOnRealtime(spawningCharacterData.UltraSkillTreeNameId, SKILL_ATTACHED_TYPE.SKILL_ATTACHED_ULTRA, -1, 1);
        }

        if (spawningCharacterData.WeaponName != string.Empty)
        {
            // After the weapon is changed, MakeAvatar rebuilds the avatar at the level derived
            // from StarLevel.
            GameObject avatarObject = character.FindAvatarGameObject();
            AvatarInfo avatarInfo = avatarObject.GetComponent<AvatarInfo>();

            avatarInfo.ChangeAvatarWeapon(spawningCharacterData.WeaponName, string.Empty, string.Empty);

            int avatarLevel = AvatarInfo.StarLevelToAvatarLevel(spawningCharacterData.StarLevel);
            avatarInfo.MakeAvatar(avatarLevel);
        }

        // Idle is entered before StartingAnim is played, so the starting animation is the last one
        // requested.
        character.StateManager.ChangeState(CharacterStateIdle.MakeStateParams());

        if (StartingAnim != string.Empty)
            character.PlayAnimation(StartingAnim);

        // Flip is applied to both the movement component and the character.
        character.CharacterMovement.SetFlip(Flip);
        character.SetFlipped(Flip);

        // Hidden characters are still named and registered below.
        character.gameObject.SetActive(Show);

        character.gameObject.name = spawnedCharacterId;

        character.gameObject.layer = LayerMask.NameToLayer(CinemaCharacterLayerName);

        // Without a dialog, the character stays in the scene but is not registered.
        CinemaDialog cinemaDialog = FindCinemaDialog();
        if (cinemaDialog == null)
            return;

        cinemaDialog.SetCinemaObject(spawnedCharacterId, character.gameObject);
    }

    //------------------------------------------------------------------------------------
    private void SpawnGuiCharacter(CinemaAction_CharacterData.CharacterData spawningCharacterData, CinemaAction_CharacterLayer spawningCharacterLayer, string spawnedCharacterId)
    {
        // The sorting order comes from the layer, together with its LayerName and
        // SortingLayerName.
        int autoSortingOrder = spawningCharacterLayer.GetGuiCharacterSortingOrder();

        int outSortingOrder = 0;
        GameObject guiCharacter = GuiCharacterSpawner.SpawnCharacterAvatar(spawningCharacterData.CharacterInfoName, spawningCharacterData.StarLevel, spawningCharacterData.WeaponName, autoSortingOrder, spawningCharacterLayer.LayerName, spawningCharacterLayer.SortingLayerName, out outSortingOrder);
        // A failed GUI spawn spawns nothing.
        if (guiCharacter == null)
            return;
        guiCharacter.transform.position = transform.position;

        if (guiCharacter != null)
        {
            GuiCharacterSpawner.PlayAvatarAnimation(guiCharacter, StartingAnim, WrapMode.Loop);
        }

        if (Flip)
        {
            // GUI avatars are flipped by a 180-degree turn about Y instead of through
            // CharacterMovement.
            FlipGuiCharacter(true, guiCharacter.transform);
        }


        guiCharacter.SetActive(Show);

        guiCharacter.name = spawnedCharacterId;

        // GuiScale scales all axes equally, so 0.5 gives half size.
        guiCharacter.transform.localScale = Vector3.one * spawningCharacterData.GuiScale;


        guiCharacter.gameObject.layer = LayerMask.NameToLayer(CinemaCharacterLayerName);

        CinemaDialog cinemaDialog = FindCinemaDialog();
        if (cinemaDialog == null)
            return;

        cinemaDialog.SetCinemaObject(spawnedCharacterId, guiCharacter);
    }

    //------------------------------------------------------------------------------------
    private void FlipGuiCharacter(bool flipped, Transform targetTransform)
    {
        // False resets to identity, which also clears any other local rotation.
        if (flipped)
            targetTransform.localRotation = Quaternion.Euler(0, 180, 0);
        else
            targetTransform.localRotation = Quaternion.identity;
    }
}
