/*
 * Static factory that builds Character objects at runtime. Both spawn methods create a new
 * GameObject, add a Character, apply the named CharacterInfo and set team, control type and HP/Pw
 * refactors. They then attach support objects, initialize skill attack times, resolve level into
 * ability, mark the character alive and register it in SpawnedCharacters.
 * SpawnCharacterByCharacterData builds a user character from a DB record, an owner troop and
 * passive items. SpawnCharacter builds a non-user character from raw star level, level, character
 * id, boss flag and killing-ratio values.
 */
using UnityEngine;
using System.Collections.Generic;

public class CharacterMaker
{
    /// <summary>
    /// A single static flag, read by every spawn from both methods.
    /// </summary>
    public static bool AttachAllSkillsForEditor = false;
   
    public static GameObject SpawnCharacterByCharacterData(DbCharacterInfo characterData, int teamId, float hpRefactor, float pwRefactor, List<Item> passiveItems, bool isControllingCharacter, CHARACTER_CONTROL_TYPE characterControlType, bool isCreature, Troop ownerTroop)
    {
        GameObject gameObject = new GameObject(characterData.CharacterName);

        Character character = gameObject.AddComponent<Character>();

        CharacterFactory characterFactory = CharacterFactory.GetFactory();
        CharacterInfo characterInfo = characterFactory.FindCharacterInfo(characterData.CharacterInfoName);

        character.SetOwnerTroop(ownerTroop);

        character.ApplyCharacterInfo(characterInfo);
        character.CharacterGameData = characterData.Duplicate();

        character.TeamId = teamId;     
        character.SetCharacterControlType(characterControlType);
        character.ThisIsUserCharacter = true;
        character.SetAsCreature(isCreature);
        character.SetHpPwRefactor(hpRefactor, pwRefactor);

        // A null list leaves passive items unset. Otherwise the character gets its own List, so
        // later changes to the caller's list don't affect it.
        if (passiveItems != null)
            character.SetEquippedPassiveItems(new List<Item>(passiveItems));

        // In both spawn methods this attach, init and resolve sequence runs after every data
        // setter, so game data, refactors and passive items are already set when abilities are
        // resolved.
        character.AttachAlllSupportObjects(AttachAllSkillsForEditor);
        character.InitSkillAttackableTimes();
        character.ResolveLevelToAbility(); 


        character.SetAliveState(CHARACTER_ALIVE_STATE.ALIVE);
        // User-data spawns are never bosses. Only SpawnCharacter can create a boss.
        character.SetCharacterIsBoss(false);

        character.IsControllingCharacter = isControllingCharacter;

        SpawnedCharacters spawnedCharacters = SpawnedCharacters.GetSpawnedCharacters();
        // Registration is the last step, once the character is fully set up and alive.
        spawnedCharacters.AddCharacter(character);

        return gameObject;
    }
    
    public static Character SpawnCharacter(string characterInfoName, int teamId, float hpRefactor, float pwRefactor, int characterStarLevel, float characterLevel,
        float subStateLevel, bool isBoss, float killingRatioOnStage, ulong characterId, CHARACTER_CONTROL_TYPE characterControlType)
    {
        CharacterFactory characterFactory = CharacterFactory.GetFactory();

        GameObject gameObject = new GameObject(characterInfoName);

        CharacterInfo characterInfo = characterFactory.FindCharacterInfo(characterInfoName);

        Character character = gameObject.AddComponent<Character>();

        character.ApplyCharacterInfo(characterInfo);

        character.TeamId = teamId;
        // Writes into the CharacterGameData that ApplyCharacterInfo left on the character. The
        // float levels are truncated by the int casts, so 4.9 becomes 4.
        character.CharacterGameData.star_level = characterStarLevel;
        character.CharacterGameData.char_level = (int)characterLevel;
        character.CharacterGameData.character_id = characterId;
        character.CharacterGameData.sub_state_level = (int)subStateLevel;
        // Marked as a non-user character. Only this path sets a killing ratio.
        character.ThisIsUserCharacter = false;
        character.SetCharacterControlType(characterControlType);

        character.SetHpPwRefactor(hpRefactor, pwRefactor);
        
        character.AttachAlllSupportObjects(AttachAllSkillsForEditor);
        character.InitSkillAttackableTimes();
        character.ResolveLevelToAbility();
 

        character.SetAliveState(CHARACTER_ALIVE_STATE.ALIVE);
        character.SetCharacterIsBoss(isBoss);
        character.SetKillingRatioOnStage(killingRatioOnStage);
      
        SpawnedCharacters spawnedCharacters = SpawnedCharacters.GetSpawnedCharacters();
        spawnedCharacters.AddCharacter(character);

        // Returns the Character component, while SpawnCharacterByCharacterData returns the
        // GameObject.
        return character;
    }
}
