/*
 * A debug GUI for a skill viewing scene that spawns one editable character and one monster and
 * lets the user drive them. OnGUI draws every button on each frame, and a click calls
 * SpawnCharacter, SpawnMonster, FightMonster or DestroyMonster, or plays an animation or skill on
 * SpawnedCharacter. The spawn methods create units through CharacterMaker, give them fixed base
 * stats with AI off, and make each the only member of its player's troop. SpawnedCharacter and
 * SpawnedMonster hold the current units, and each spawn destroys the previous unit of its kind
 * first.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class CharacterSelector : MonoBehaviour 
{
	public List< GameObject > EditingCharacterInfoPrefabs;
	public GameObject EditingMonsterPrefab;
	

	
	/// <summary>
	/// Origin of the character button grid. Each column moves right by CharacterButtonSize.x plus
	/// the gap, and each row moves down by CharacterButtonSize.y plus the gap.
	/// </summary>
	public Vector2 CharacterButtonPosition = new Vector2(100f, 10f);
	public Vector2 CharacterButtonSize = new Vector2(100f, 20f);
	public float CharacterButtonGap = 10f;
	/// <summary>
	/// Rows per column. With three columns, at most 3 * MaxCharacterList prefabs get buttons.
	/// </summary>
	public int MaxCharacterList = 30;
	
		
	public Rect MonsterButtonRect = new Rect(200f, 10f, 100f, 20f);
	public Rect ChangeMonsterTeamButtonRect = new Rect(200f, 40f, 100f, 20f);
	public Rect FightMonsterButtonRect = new Rect(200f, 40f, 100f, 20f);
	public Rect DestroyMonsterButtonRect = new Rect(200f, 40f, 100f, 20f);
	
	public Rect IdleButtonRect = new Rect(300f, 10f, 100f, 20f);
	public Rect WalkButtonRect = new Rect(300f, 40f, 100f, 20f);
	public Rect RunButtonRect = new Rect(300f, 70f, 100f, 20f);
	public Rect BackButtonRect = new Rect(300f, 100f, 100f, 20f);


	public Vector2 SkillButtonPosition = new Vector2(600f, 10f);
	public Vector2 SkillButtonSize = new Vector2(100f, 20f);
	public float SkillButtonGap = 10f;
	
	private bool PlayingSkill = false;
	
	public Character SpawnedCharacter = null;
	public Character SpawnedMonster = null;
	
	public GameObject SkillViewerCameraObject = null;
	
	public float MonsterSpawnX = 200f;
	public float SpawnHeight = 300f;

	void OnGUI()
	{
		// Team 1 spawns an opposing monster and team 0 a friendly one, both from
		// EditingMonsterPrefab.
		if( GUI.Button( MonsterButtonRect, "spawn monster" ) ) {
			SpawnMonster(1);
		}
		
		if( GUI.Button( ChangeMonsterTeamButtonRect, "spawn friend" ) ) {
			SpawnMonster(0);
		}
				
		if( GUI.Button( FightMonsterButtonRect, "fight monster" ) ) {
			FightMonster();
		}
		
		if( GUI.Button( DestroyMonsterButtonRect, "destroy monster" ) ) {
			DestroyMonster();
		}

		// GUI.Button runs before the null check, so the button is drawn even when no character
		// exists. FixAnimationIsUsed is cleared before each plain animation and set before a skill
		// runs.
		if( GUI.Button( WalkButtonRect, "walk character" ) && null != SpawnedCharacter ) {
			SpawnedCharacter.FixAnimationIsUsed = false;
			SpawnedCharacter.PlayAnimation("Walk");
		}
		
		if( GUI.Button( RunButtonRect, "run character" ) && null != SpawnedCharacter ) {
			Character character = SpawnedCharacter.GetComponent<Character>();
			character.FixAnimationIsUsed = false;
			character.PlayAnimation("Run");
		}
		
		if( GUI.Button( BackButtonRect, "back character" ) && null != SpawnedCharacter ) {
			Character character = SpawnedCharacter.GetComponent<Character>();
			character.FixAnimationIsUsed = false;
			character.PlayAnimation("Back");
		}

		
		// count is the flat index into the prefab list, while x picks the column and y the row.
		// With the default values, x = 1 and y = 2 place a button at (100 + 110, 10 + 60) = (210,
		// 70).
		Vector2 recentArea = CharacterButtonPosition; 
		int count = 0;
		for ( int x = 0; x < 3; ++x ) {
			for ( int y = 0; y < MaxCharacterList; ++y ) {
				GameObject editingCharacterInfoPrefab = EditingCharacterInfoPrefabs[count];
				
				recentArea = CharacterButtonPosition;
				recentArea.x += x * (CharacterButtonSize.x + CharacterButtonGap);
				recentArea.y += y * (CharacterButtonSize.y + CharacterButtonGap);

				// A null entry still uses up its slot and index, so it leaves a gap in the grid.
				if ( null != editingCharacterInfoPrefab ) {

					Rect rect = new Rect();
					rect.min = recentArea;
					rect.max = recentArea + CharacterButtonSize;

					CharacterInfo characterInfo = editingCharacterInfoPrefab.GetComponent<CharacterInfo>();
					string name = characterInfo.name;

					if ( GUI.Button( rect , name ) ) {

						// Only one character exists at a time, so the old one is destroyed before
						// the new one spawns.
						if ( null != SpawnedCharacter) {
							GameObject.Destroy( SpawnedCharacter.gameObject);
						}

						SpawnCharacter( characterInfo );
					}
				}

				++count;

				// Stops once every prefab has a slot, and the outer check repeats this to leave
				// the column loop too. For example, 35 prefabs with 30 rows fill column 0 and the
				// first 5 rows of column 1.
				if ( EditingCharacterInfoPrefabs.Count <= count ) {
					break;
				}

			}
			
			if ( EditingCharacterInfoPrefabs.Count <= count ) {
				break;
			}

		}
		
		
		
		
		if ( null != SpawnedCharacter ) {
			Character character = SpawnedCharacter;
			List< Skill > skills = character.GetAttachedSkills();
			
			recentArea = SkillButtonPosition;
			foreach ( Skill skill in skills ) {
				
				Rect rect = new Rect();
				rect.min = recentArea;
				rect.max = recentArea + SkillButtonSize;
				// Skill buttons stack downward in one column, 30 pixels apart with the default
				// size and gap.
				recentArea.y += SkillButtonSize.y + SkillButtonGap;
				if ( GUI.Button( rect, skill.DisplayName ) ) {

					// A click while skill input is disabled is ignored, and the loop goes on to
					// the next button.
					if ( false == character.IsSkillInputEnable() ) {
						continue;
					}
					// When a skill is already running, the click is passed to that skill as
					// continuous input, whichever button was pressed. Otherwise the clicked skill
					// is started by its name.
					if ( null != character.GetPlayingSkill() ) {
						character.GetPlayingSkill().TriggerContinuousActionInput();
						character.GetPlayingSkill().TriggerContinuousAction();
					} else {
						character.FixAnimationIsUsed = true;
						character.ForceRunSkillManualyFaked( skill.name );
						PlayingSkill = true;
					}
				}
			}
		}
	}
	
	private void SpawnCharacter ( CharacterInfo characterInfo)
	{

		// A static flag on CharacterMaker, set before the spawn call and not cleared here.
		CharacterMaker.AttachAllSkillsForEditor = true;
		SpawnedCharacter = CharacterMaker.SpawnCharacter(
			characterInfo.name, 
			0, 
			1f, 
			1f, 
			1, 
			1f, 
			1f,
			false,
			0f,
			100000000000,
			CHARACTER_CONTROL_TYPE.AUTO_TIMER
			) ;


		SpawnedCharacter.transform.position = new Vector3( 0, SpawnHeight, 0 );
		Character character = SpawnedCharacter;
		character.TeamId = 0;
		
		character.ApplyBaseStatus( 200000, 1000, 100 );
		character.SetAiIsAllowed( false );
		
		character.gameObject.layer = LayerMask.NameToLayer("TroopCharacters");


		// The troop and camera setup runs only when a GameStage exists. Without one, the character
		// is still spawned and positioned.
		GameStage gameStage = GameStage.GetGameStage();
		if ( null != gameStage ) {
			PlayerManager playerManager = GameInfo.GetPlayerManager();
			// This id matches the team 0 player that SkillViewr.InitPlayers creates. The troop is
			// cleared first, so the new character becomes its only member.
			Player player = playerManager.FindPlayer( 100000000000 );
			player.PlayerTroop.GetCharacters().Clear();
			player.PlayerTroop.AddCharacter( character );
			player.PlayerTroop.SetTroopAsIdle();
			player.PlayerTroop.AllowAi (false);


			gameStage.SetUserControlCharacter( character ) ;
		
			SceneCamera sceneCamera = SceneCamera.GetSceneCamera();
			SkillViewerCamera skillViewerCamera = (SkillViewerCamera)(object)sceneCamera;
			if ( null != skillViewerCamera ) {
				skillViewerCamera.FocusedGameObject = character.gameObject;
			}
		}
	}
	

	/// <summary>
	/// Replaces the current monster with a new one from EditingMonsterPrefab on the given team. It
	/// is placed at MonsterSpawnX, flipped, and kept with AI off until FightMonster.
	/// </summary>
	private void SpawnMonster( int teamId )
	{
		// destroy previous one
		if ( null !=  SpawnedMonster) {
			GameObject.Destroy( SpawnedMonster.gameObject);
		}

		CharacterInfo characterInfo = EditingMonsterPrefab.GetComponent<CharacterInfo>();
		string name = characterInfo.name;

		SpawnedMonster = CharacterMaker.SpawnCharacter(
			name, 
			teamId, 
			1f, 
			1f, 
			1, 
			1f, 
			1f,
			false,
			0f,
			100000000000,
			CHARACTER_CONTROL_TYPE.AUTO_TIMER
			) ;
		
		
		if ( null != SpawnedMonster) {
			SpawnedMonster.gameObject.transform.position = new Vector3( MonsterSpawnX, SpawnHeight, 0 );
			Character monster = SpawnedMonster;
			monster.TeamId = teamId;
			
			monster.ApplyBaseStatus( 200000, 1000, 100 );
			monster.SetAiIsAllowed( false );
			monster.SetCharacterControlType( CHARACTER_CONTROL_TYPE.AUTO_TIMER );
			monster.CharacterGameData.char_level = 100;
			monster.CharacterMovement.SetFlip( true );
			
			monster.gameObject.layer = LayerMask.NameToLayer("MonsterCharacters");


			PlayerManager playerManager = GameInfo.GetPlayerManager();
			Player player = playerManager.FindPlayerByTeam( teamId );
			Troop troop = player.PlayerTroop;
			// Clearing first leaves this monster as the only member of the team's troop.
			troop.GetCharacters().Clear();
			troop.AddCharacter( monster );
			troop.SetTroopAsIdle();
			troop.AllowAi (false);
		}
	}
	
	/// <summary>
	/// Only the monster's AI is switched on here, and the character's AI stays off.
	/// </summary>
	private void FightMonster()
	{
		if ( null != SpawnedMonster) {
			SpawnedMonster.SetAiIsAllowed( true );;
		}
	}
	
	
	/// <summary>
	/// The reference is cleared so that FightMonster and the next SpawnMonster find no monster.
	/// </summary>
	private void DestroyMonster()
	{
		if ( null != SpawnedMonster) {
			GameObject.Destroy( SpawnedMonster.gameObject);
			SpawnedMonster = null;
		}
	}
}
