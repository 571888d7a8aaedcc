/*
 * Keeps one player's list of characters and runs group operations over it. These cover spawning
 * through CharacterMaker, per-tick cached queries (center, team sight range, head character),
 * mouse picking, and bulk state changes such as idle, run forward, AI, revive and calling the
 * team. Each cached query compares GameUpdatingTicker.GetTick() with the tick it stored, so it
 * computes at most once per tick. The center and sight range keep their previous value when no
 * character is alive. The team id and the leader lookup come from the owning Player.
 */
using UnityEngine;
using System.Collections.Generic;

public class Troop
{
	public		const		float		NextPartMovingCancelRadius	= 20f;

    public		List<Character>		Characters					= new List<Character>();
	
	/// <summary>
	/// Set by SetTroopHasDamage and reset by InitializeForStagePart.
	/// </summary>
	private		bool				TroopHasDamaged;
	
	private		Character			SelectedControlCharacter;
	private		Vector3				SelectedControlCharacterDiffFromGroundPoint;
	
	/// <summary>
	/// Last computed center. It stays unchanged when a recomputation finds no living character.
	/// </summary>
	private		Vector3				CharactersCenter							= Vector3.zero;
	private		int					ComputedTroopCharactersCenterTick;
	private		bool				TroopHasTeamSight;
	/// <summary>
	/// Holds the leftmost x minus 300 in x and the rightmost x plus 300 in y.
	/// </summary>
	private		Vector2				TroopTeamSightRange							= Vector2.zero;
	private		int					ComputedTroopTeamSightTick;
	private		int					ComputedTroopHeadTick;
	/// <summary>
	/// Cached head character. The flip flag used to compute it is not recorded.
	/// </summary>
	private		Character			ComputedTroopHeadCharacter					= null;
	
    private     CHARACTER_DESTORY_TYPE  CharacterDestroyType;
    /// <summary>
    /// Assigned to the root object of every character spawned afterward.
    /// </summary>
    private     int                 CharacterLayerIndex                         = 0;

    private		float				AttackRangeDistanceRatioRefactor			= 1f;
    
    /// <summary>
    /// Passed to CharacterMaker on spawn; null until SetEquippedPassiveItems is called.
    /// </summary>
    private     List<Item>          EquippedPassiveItems                        = null;
    
    /// <summary>
    /// Required for GetTeamId and the leader check in SpawnTroopCharacter, both of which
    /// dereference it.
    /// </summary>
    private     Player              OwnerPlayer                                  = null;

	public		Troop(Player ownerPlayer)
	{
		OwnerPlayer = ownerPlayer;
	}
    
	/// <summary>
	/// Within one tick only the first call computes; later calls return CharactersCenter. A tick
	/// with no living characters leaves the old center in place.
	/// </summary>
	public Vector3 GetTroopCharactersCenter()
	{
		if(GameUpdatingTicker.GetTick() != ComputedTroopCharactersCenterTick)
		{
			bool centerIsComputed = false;
			Vector3 center = ComputeTroopCharactersCenter(out centerIsComputed);
			ComputedTroopCharactersCenterTick = GameUpdatingTicker.GetTick();
			
			if(centerIsComputed)
			{
				CharactersCenter = center;
			}
		}
		
		return CharactersCenter;
	}
	
	/// <summary>
	/// Averages the positions of living, non-null characters. Living characters at (0,0,0) and
	/// (10,0,4) give (5,0,2). With none alive it returns zero and sets centerIsComputed to false.
	/// </summary>
	private Vector3 ComputeTroopCharactersCenter(out bool centerIsComputed)
	{
		centerIsComputed = true;
		Vector3 center = Vector3.zero;
		int aliveCharCount = 0;
		foreach(Character character in Characters)
		{
			if(character == null)                   continue;
			if(!character.IsAlive())                continue;
			
			center = center + character.transform.position;
			aliveCharCount++;
		}
		
		if(0 < aliveCharCount)
		{
			center = center / aliveCharCount;
			centerIsComputed = true;
		}
		else
		{
			center = Vector3.zero;
			centerIsComputed = false;
		}
		return center;
	}
	
	/// <summary>
	/// Same per-tick caching as GetTroopCharactersCenter. The last valid range is kept when nobody
	/// is alive.
	/// </summary>
	public Vector2 ComputeTroopTeamSight()
	{
		if(GameUpdatingTicker.GetTick() != ComputedTroopTeamSightTick)
		{
			bool teamSightIsComputed = false;
			Vector2 teamSight = ComputeTroopTeamSight(out teamSightIsComputed);
			ComputedTroopTeamSightTick = GameUpdatingTicker.GetTick();
			
			if(teamSightIsComputed)
			{
				TroopTeamSightRange = teamSight;
			}
		}
		
		return TroopTeamSightRange;
	}
	
	/// <summary>
	/// Finds the living characters with the smallest and largest x, then pads the span by 300 on
	/// each side. Characters at x=100 and x=250 give (-200, 550). A single character at 50 gives
	/// (-250, 350). On a tie the earlier list entry wins, because the comparisons are strict.
	/// </summary>
	private Vector2 ComputeTroopTeamSight(out bool teamSightIsComputed)
	{
		teamSightIsComputed = true;
		
		Vector3 center = Vector3.zero;
		Vector2 teamSightRange = Vector2.zero;
		
		int aliveCharCount = 0;
		Character leftCharacter = null;
		Character rightCharacter = null;
		foreach(Character character in Characters)
		{
			if(character == null)                   continue;
			if(!character.IsAlive())                continue;
			
			if(leftCharacter == null)
			{
				leftCharacter = character;
			}
			else if(character.transform.position.x < leftCharacter.transform.position.x)
			{
				leftCharacter = character;
			}
			if(rightCharacter == null)
			{
				rightCharacter = character;
			}
			else if(rightCharacter.transform.position.x < character.transform.position.x)
			{
				rightCharacter = character;
			}
		}
		
		if(leftCharacter == null)
		{
			teamSightRange	= Vector2.zero;
			teamSightIsComputed = false;
		}
		else
		{		
			teamSightRange.x = leftCharacter.transform.position.x - 300f;
			teamSightRange.y = rightCharacter.transform.position.x + 300f;
			teamSightIsComputed = true;
		}
		return teamSightRange;
	}
	
	/// <summary>
	/// Only stores the flag. The computed sight range does not read it.
	/// </summary>
	public void SetTeamSightEnable(bool hasSight)
	{
	    TroopHasTeamSight = hasSight;
	}

    public bool IsTeamSightEnabled()
	{
	    return TroopHasTeamSight;
	}
	
    /// <summary>
    /// Outside play mode it computes on every call. During play the cache ignores the flip flag, so
    /// within one tick every call returns the head found by the first call.
    /// </summary>
    public Character GetTroopHeadCharacter(bool troopDirectionIsFlipped)
    {
        if(!Application.isPlaying)
            return ComputeTroopHead(troopDirectionIsFlipped);
            
        if(GameUpdatingTicker.GetTick() != ComputedTroopHeadTick)
        {
            ComputedTroopHeadCharacter = ComputeTroopHead(troopDirectionIsFlipped);
            ComputedTroopHeadTick = GameUpdatingTicker.GetTick();
        }
        
        return ComputedTroopHeadCharacter;
    }
    
	/// <summary>
	/// Picks the non-dead character whose collider edge is furthest along the facing direction.
	/// Unflipped, that is the largest x + radius; flipped, the smallest x - radius. A at x=0 with
	/// radius 1 and B at x=0.5 with radius 0.2 have right edges of 1 and 0.7, so A wins. Null is
	/// returned when no character qualifies.
	/// </summary>
	private Character ComputeTroopHead(bool troopDirectionIsFlipped)
	{
		Vector3 headCharacterPosition = Vector3.zero;
		int aliveCharCount = 0;
		List<Character> characters = Characters;
		float headX = 0f;
		Character headCharacter = null;
		foreach(Character character in characters)
		{
			if(character == null)	continue;
			if(character.IsDead())	continue;

			if(!troopDirectionIsFlipped)
			{
				float characterRightX = character.transform.position.x + character.GetCharacterControllerRadius();
				if(headCharacter == null)
				{
					headX = characterRightX;
					headCharacter = character;
				}
				else if(headX < characterRightX)
				{
					headX = characterRightX;
					headCharacter = character;
				}
			}
			else
			{
				float characterLeftX = character.transform.position.x - character.GetCharacterControllerRadius();
				if(headCharacter == null)
				{
					headX = characterLeftX;
					headCharacter = character;
				}
				else if(characterLeftX < headX)
				{
					headX = characterLeftX;
					headCharacter = character;
				}
			}
		}
		return headCharacter;
	}

	// get the nearest alive character from the character in this troop
	public Character FindNearestAliveCharacter(Character character)
	{
		// Compares squared distances, which keeps the order without a square root. The given
		// character itself is excluded, and null is returned when no other living character
		// exists.
		Vector3 characterPos = character.transform.position;
		Character nearestCharacter = null;
		float	 nearestDistance = 0f;
		foreach(Character targetCharacter in Characters)
		{
			if(targetCharacter == null)							continue;
			if(!targetCharacter.IsAlive())						continue;
			if(targetCharacter == character)						continue;
			
			if(nearestCharacter == null)
			{
				nearestCharacter = targetCharacter;
				nearestDistance = (characterPos - targetCharacter.transform.position).sqrMagnitude;
			}
			else
			{
				float distance = (characterPos - targetCharacter.transform.position).sqrMagnitude;
				if(distance < nearestDistance)
				{
					nearestCharacter = targetCharacter;
					nearestDistance = distance;
				}
			}
		}
		return nearestCharacter;
	}
	
    public List<Character> GetCharacters()
    {
        return Characters;
    }

    /// <summary>
    /// Stores the caller's list itself, so later changes to it show up here. Unlike AddCharacter,
    /// it does not set the owner troop.
    /// </summary>
    public void SetCharacters(List<Character> characters) 
    {
        Characters = characters;
    }
    
    /// <summary>
    /// Does not check for duplicates, so the same character can appear twice.
    /// </summary>
    public void AddCharacter(Character character)
    {
        character.SetOwnerTroop(this);
        Characters.Add(character);
    }
    
    public void RemoveCharacter(Character character)
    {
        // Removes only the first match; a character not in the list leaves it unchanged.
        int index = Characters.FindIndex(x => x == character);
        if(index != -1)
            Characters.RemoveAt(index);
    }
    
    public void InitializeForStagePart()
    {        
        TroopHasDamaged = false;
        
        // Null entries are skipped, and dead characters are initialized too.
        foreach(Character character in Characters)
        {
            if(character == null)
                continue;
                
            character.InitializeForStagePart();
        }
    }
    
		public Vector3 MouseRayIntersectedGround()
		{
			// With no camera named "MainCamera" the result is Vector3.zero.
			Camera mainCamera = SceneSystem.GetSystemObject<Camera>("MainCamera");
			if(mainCamera == null)	
				return Vector3.zero;
			
			Ray screenToWorldRay = mainCamera.ScreenPointToRay(Input.mousePosition);
			
			// The ground is taken as the horizontal plane through the origin, y = 0.
			Plane groundPlane = new Plane(Vector3.up, Vector3.zero);
			float distance;
			groundPlane.Raycast(screenToWorldRay, out distance);
			
			Vector3 groundIntersectPosition = screenToWorldRay.GetPoint(distance);
			
			return groundIntersectPosition;
		}
			
		/// <summary>
		/// Collects living characters whose collider bounds the mouse ray crosses. It sorts them by
		/// z with BasicCompare.CompareFloat and returns the first, or null when none is hit or no
		/// camera exists.
		/// </summary>
		public Character MouseRayIntersectedCharacter()
		{
			Camera mainCamera = SceneSystem.GetSystemObject<Camera>("MainCamera");
			if(mainCamera == null)	
				return null;
			
			Ray screenToWorldRay = mainCamera.ScreenPointToRay(Input.mousePosition);

			List<Character> intersectedCharacters = new List<Character>();
			foreach(Character character in Characters)
			{
				if(character == null)	continue;
				
				if(character.IsDead())	continue;
				
				// Characters without a Collider cannot be picked.
				if(character.GetComponent<Collider>() != null)
				if(character.GetComponent<Collider>().bounds.IntersectRay(screenToWorldRay))
				{
					intersectedCharacters.Add(character);
				}
			}

			if(0 < intersectedCharacters.Count)
			{
				intersectedCharacters.Sort(
								(Character x, Character y) => BasicCompare.CompareFloat(x.transform.position.z,  y.transform.position.z)
															);
				// nearest character place in characterList[0]
				Character operatingCharacter = intersectedCharacters[0];
				return operatingCharacter;
			}

			return null;
		}

			
	
	public void SetTroopHasDamage()
	{
		TroopHasDamaged = true;
	}

	/// <summary>
	/// Returns null without adding anything when the factory or the spawned object is missing.
	/// Otherwise the new character is added to Characters and owned by this troop.
	/// </summary>
	public Character SpawnTroopCharacter(DbCharacterInfo characterData, CHARACTER_CONTROL_TYPE characterControlType, bool isCreature)
	{
		CharacterFactory characterFactory = CharacterFactory.GetFactory();
		if(characterFactory == null)    
			return null;
		
		DbCharacterInfo  mainCharacterData = OwnerPlayer.ClientUserData.FindCurrentGameBattleInLeader();
		bool isLeader = false;
		// The character counts as leader when its character_id equals that of the current battle's
		// leader.
		if(mainCharacterData.character_id == characterData.character_id)
		{
		    isLeader = true;
		}
		
		LevelDesign.BattleData battleData = AttackOnLevels.FindBattleData(GameInfo.GetCurrentGameId().BattleId);
		float hpPwRefactor = 0f;
		float pwRefactor = 0f;
		// The two refactors come from the current battle's data, chosen by the character's star
		// level.
		battleData.GetHeroHpPwRefactors(characterData.star_level, out hpPwRefactor, out pwRefactor);
		
		GameObject characterObject = CharacterMaker.SpawnCharacterByCharacterData(characterData,
		                                                                        GetTeamId(),
		                                                                        hpPwRefactor,
																				pwRefactor, 
		                                                                        EquippedPassiveItems,
		                                                                        isLeader,
		                                                                        characterControlType,
		                                                                        isCreature,
		                                                                        this
		                                                                        );
		if(characterObject == null)
		    return null;
		    
		Character spawnedCharacter = characterObject.GetComponent<Character>();
			
		// Only the root object's layer changes; children keep their own layers.
		characterObject.layer = CharacterLayerIndex;
			
		spawnedCharacter.AttachAvatarWeapon();
		    
		// level_ability resolve
		spawnedCharacter.ResolveLevelToAbility();
		
		spawnedCharacter.SetOwnerTroop(this);
		Characters.Add(spawnedCharacter);

		return spawnedCharacter;
	}

	/// <summary>
	/// The list is cleared before the factory check, so a missing factory returns false with an
	/// empty troop. Null entries are skipped and failed spawns are not reported, so any other run
	/// returns true.
	/// </summary>
	public bool SpawnTroopCharacters(List<DbCharacterInfo> characterDataList, CHARACTER_CONTROL_TYPE characterControlType, bool isCreature)
	{
	    Characters.Clear();
	    
		CharacterFactory characterFactory = CharacterFactory.GetFactory();
		if(characterFactory == null)    
			return false;
		
		foreach(DbCharacterInfo characterData in characterDataList)
		{
			if(characterData == null)
				continue;

			SpawnTroopCharacter(characterData, characterControlType, isCreature);
		}
		
		return true;
	}

	#region Procedure helper
	
	/// <summary>
	/// Returns the position of the living, active character with the largest x, with bExist false
	/// and zero when none qualifies. Unlike ComputeTroopHead, it ignores radius and flip and skips
	/// inactive objects.
	/// </summary>
	public Vector3 GetHeadCharacterPosition(out bool bExist)
	{
		bExist = false;
		Vector3 HeadCharacterPosition = new Vector3(0.0f, 0.0f ,0.0f);
		
		foreach (Character character in Characters)
		{
			if (character == null)
                continue;

			if (character.IsDead())
				continue;
				
			if (!character.gameObject.activeSelf)
				continue;

			if (false == bExist)
			{
				HeadCharacterPosition = character.transform.position;
				bExist = true;
			}
			else
			{
				if (HeadCharacterPosition.x < character.transform.position.x)
				{
					HeadCharacterPosition = character.transform.position;
                }
            }
        }
        
		return HeadCharacterPosition;
	}

    #endregion
	
    public void LocateChatactersToFormation(Vector3 troopFormationPosition, CharacterMovement.FLIP_TYPE flipType)
    {
	    foreach(Character character in Characters)
	    {
		    if(character == null)
		        continue;

            character.LocateFormation(troopFormationPosition, flipType);	
        }
    }

    /// <summary>
    /// Dead characters count as well. When nothing intersects it returns null rather than an empty
    /// list, so callers must check for null.
    /// </summary>
    public List<Character> FindBoundInstersectCharacter(Bounds bound)
    {
        List<Character> intersectedCharacters = new List<Character>();
        foreach(Character character in Characters)
        {
			if(character == null)							continue;
			
			if(character.gameObject.GetComponent<Collider>() != null)
			if(bound.Intersects(character.gameObject.GetComponent<Collider>().bounds))
			{
			        intersectedCharacters.Add(character);
			}
        }
        
        if(intersectedCharacters.Count == 0)
            return null;

        return intersectedCharacters;
    }
    
    /// <summary>
    /// Null entries are ignored, so an empty or all-null troop counts as dead.
    /// </summary>
    public bool IsAllCharactersDead()
	{
		foreach(Character character in Characters)
		{
			if(character == null)							continue;
			
			if(character.IsDead() == false)					return false;
		}
		return true;
	}
    
    /// <summary>
    /// Creatures are ignored, so a troop with only creatures alive counts as dead.
    /// </summary>
    public bool IsAllCharactersDeadExceptCreature()
	{
		foreach(Character character in Characters)
		{
			if(character == null)							continue;
			
			if(character.IsCreature())                       continue;
			
			if(character.IsDead() == false)					return false;
		}
		return true;
	}
	
	/// <summary>
	/// Returns the first character whose game data id matches, or null.
	/// </summary>
	public Character FindCharacter(ulong characterId)
	{
		foreach(Character character in Characters)
		{
			if(character == null)
				continue;

			DbCharacterInfo targetCharacterData = character.CharacterGameData;
			
			if(targetCharacterData.character_id == characterId)
			{
				return character;
			}
		}
		return null;
	}
	
	/// <summary>
	/// Each living character with a state manager switches to moving forward at its current speed.
	/// </summary>
	public void RunForward()
	{	
		foreach(Character character in Characters)
		{
			if(character == null)							continue;
			if(character.StateManager == null)				continue;
			if(character.IsDead())							continue;

			character.StateManager.ChangeState(
	                                          CharacterStateMoveTo.MakeStateParams_MoveForward(
	                                                                                          CharacterMovement.GetCurrentSpeed(character)
	                                                                                          )
	                                          );
		}
	}
	
	public void SetTroopAsIdle()
	{
		SetTroopAsIdle(0);
	}
	
	/// <summary>
	/// Characters that are dead, lack a state manager, or equal exceptCharacter are left in their
	/// current state. A null exceptCharacter excludes nobody.
	/// </summary>
	public void SetTroopAsIdle(float idleWait, Character exceptCharacter)
	{
		foreach(Character character in Characters)
		{
			if(character == null)							continue;
			if(character.StateManager == null)				continue;
			if(character.IsDead())							continue;
			if(exceptCharacter == character)               continue;
			
			character.StateManager.ChangeState(
		                                          CharacterStateIdle.MakeStateParams(idleWait)
		                                          );
		}
	}

	public void SetTroopAsIdle(float idleWait)
	{
	    SetTroopAsIdle(idleWait, null);
    }
	
	public void AllowAi(bool allowAi)
	{	
		foreach(Character character in Characters)
		{
			if(character == null)							continue;
			if(character.IsDead())							continue;

			character.SetAiIsAllowed(allowAi);
		}
	}

	public void SetCharactersAutoPlay(CHARACTER_CONTROL_TYPE characterControlType)
	{	
		foreach(Character character in Characters)
		{
			if(character == null)							continue;
			if(character.IsDead())							continue;

			character.SetCharacterControlType(characterControlType);
		}
	}

	/// <summary>
	/// Only dead characters are revived; living ones are untouched.
	/// </summary>
	public void Revive()
	{
		foreach(Character character in Characters)
		{
			if(character == null)	continue;
			if(character.IsDead())
			{
			    character.Revive();
			}
		}
	}
    
    /// <summary>
    /// Sends every other living character to the formation around the caller, with a release time.
    /// Characters in AI_SKILL_DIRECTING_READY are left alone. So are those in AI_ATTACK_TARGET
    /// whose playing skill is an ultra skill. The follow-me effect plays only when the caller is
    /// the controlled character.
    /// </summary>
    public void CharacterCallMyTeam(Character callerCharacter, float releaseTime)
    {
	    foreach(Character character in Characters)
	    {
		    if(character == null)							continue;
		    
		    if(character == callerCharacter)               continue;
		    
		    if(character.IsAlive())
		    {
		        CharacterState currentState = character.StateManager.GetCurrentState();
		        
		        CHARACTER_AI_PATTERN aiPattern = currentState.GetAiPattern();

		        if(aiPattern == CHARACTER_AI_PATTERN.AI_SKILL_DIRECTING_READY)
		            continue; 

		        if(aiPattern == CHARACTER_AI_PATTERN.AI_ATTACK_TARGET)  // if attacking ultra skill, it can not be interrupted.
		        {
		            Character.CharacterOwnedSkill  skill =  character.GetPlayingOwnedSkill();
		            if(skill.SkillTreeDataPrefab.SkillAttachedType == SKILL_ATTACHED_TYPE.SKILL_ATTACHED_ULTRA) 
		                continue; 
		        }
		        
			    character.StateManager.ChangeState(
			                                        CharacterStateMoveTo.MakeStateParams_MoveToTargetCharacterFormation(
			                                                                                                            callerCharacter,
			                                                                                                            character,
			                                                                                                            CharacterMovement.GetCurrentSpeed(character),
			                                                                                                            1000000f,    // big enough
			                                                                                                            releaseTime,
			                                                                                                            true
			                                                                                                            )
			                                       );
            }
	    }
	    
	    if(callerCharacter.IsControllingCharacter)
	    {
	        callerCharacter.PlayFollowMeEffect();
	    }
    }
	
	#region attribute setter / getter
	public int GetTeamId()
	{
		return OwnerPlayer.GetTeamId();
	}
	
	public CHARACTER_DESTORY_TYPE GetCharacterDestroyType()
	{
	    return CharacterDestroyType;
	}

	public void SetCharacterDestroyType(CHARACTER_DESTORY_TYPE characterDestroyType)
	{
	    CharacterDestroyType = characterDestroyType;
	}
	
	/// <summary>
	/// NameToLayer returns -1 for a layer name it does not know.
	/// </summary>
	public void SetCharacterLayer(string layerName)
	{
	    CharacterLayerIndex = LayerMask.NameToLayer(layerName);
	}

	public void SetCharacterLayer(int characterLayerIndex)
	{
	    CharacterLayerIndex = characterLayerIndex;
	}
	
	public int GetCharacterLayerIndex()
	{
	    return CharacterLayerIndex;
	}
	
	public void SetEquippedPassiveItems(List<Item> equippedItems)
	{
	    EquippedPassiveItems = equippedItems;
    }

	public Player GetOwnerPlayer()
	{
	    return OwnerPlayer;
	}
    #endregion
}
