/*
 * Arranges characters into battle formation, with rank taken from where a character's info name
 * sits in CharacterList. A single prefab component is found once through ManualFactory, and every
 * comparison and sort goes through FindCharacterOrder. SeatChatactersToFormation and
 * ComputeUserCharacterSeatedInfo sort the player's battle characters by rank and match list index
 * i to the child transform "Seat"+i under the battle box formation. They then give each character
 * flee and fighting lines based on whether it is melee, a creature or ranged.
 * SetSpawnPointsToFormation sorts spawner entries the same way and fills in each entry's lane (z),
 * spawn distance (x) and battle lines.
 */
using UnityEngine;
using System.Collections.Generic;

public class CharactersToFormation : MonoBehaviour {
	/// <summary>
	/// Cached component on the prefab, shared by all callers through GetCharactersToFormation; it
	/// is not a scene instance.
	/// </summary>
	private static CharactersToFormation CharactersToFormationPrefab = null;
	
	/// <summary>
	/// The index in this list is the formation rank, and lower indices sort first. A name that is
	/// not listed gets -1, so it sorts ahead of every listed name.
	/// </summary>
	public List< string > CharacterList = new List< string >();
	
	[System.Serializable]
	public class SpawningFormationInfo
	{
		/// <summary>
		/// X distance where moving spawns start; each moving spawn without a preset x moves further
		/// along from here.
		/// </summary>
		public float SpawnPointDistance = 800.0f;
		/// <summary>
		/// X distance where standing spawns start; it accumulates separately from
		/// SpawnPointDistance.
		/// </summary>
		public float StandingSpawnPointDistance = 300.0f;
		/// <summary>
		/// Each spawn without a preset x advances its group's x by a random step between half this
		/// gap and the full gap.
		/// </summary>
		public float SpawnPointFormationGapX = 50.0f;
	}
	
	[System.Serializable]
	public class BattleFormationInfo
	{
		/// <summary>
		/// Melee characters get this fighting line and a flee line of 0.
		/// </summary>
		public float MeleeCharacter_FightingLine = 30.0f;
		public float RangeCharacter_FleeLine = 100.0f;
		public float RangeCharacter_FightingLine = 200.0f;
		/// <summary>
		/// Ranged lines grow by this step for each earlier ranged character. With the defaults, the
		/// second ranged character (rank 1) gets a flee line of 100+80=180 and a fighting line of
		/// 200+80=280.
		/// </summary>
		public float RangeCharacter_LineInterval = 80.0f;
		/// <summary>
		/// Creatures get fixed lines that do not depend on rank.
		/// </summary>
		public float CreatureCharacter_FleeLine = 150.0f;
		public float CreatureCharacter_FightingLine = 200.0f;
	}

	public SpawningFormationInfo SpawningFormation = new SpawningFormationInfo();
	public BattleFormationInfo BattleFormation = new BattleFormationInfo();
	
	public static CharactersToFormation GetCharactersToFormation()
	{
		// Lazy lookup. If FindPrefabComponent yields null, the lookup is tried again on the next
		// call.
		if( CharactersToFormationPrefab == null )
		{
			ManualFactory Factory = ManualFactory.GetFactory();
			
			CharactersToFormationPrefab = Factory.FindPrefabComponent< CharactersToFormation >( "CharactersToFormation" );
		}
		
		return CharactersToFormationPrefab;
	}
	
	public int FindCharacterOrder( string characterInfoName )
	{
		// Linear search, so a name listed twice ranks at its first index.
		int Order = CharacterList.FindIndex( x => x == characterInfoName );
		if( Order == -1 )
		{
			Debug.Log( "Unregistered character info name:" + characterInfoName );
		}
		
		return Order;
	}
	
	public int CompareCharacterFormation( string characterInfoNameA, string characterInfoNameB )
	{
		int OrderFirst = FindCharacterOrder( characterInfoNameA );
		int OrderSecond = FindCharacterOrder( characterInfoNameB );
		
		// Subtracting the indices orders by rank. For example, A at index 2 and B at index 5 give
		// -3, so A sorts first. Two unregistered names compare equal.
		return ( OrderFirst - OrderSecond );
	}
	
	public int CompareCharacterFormation( Character a, Character b )
	{
		// Null characters sort before non-null ones.
		if( a == null && b == null )	{ return 0;	}
		if( a == null ){			return -1;	}
		if( b == null ){			return 1;	}
		
		return CompareCharacterFormation( a.CharacterGameData.PrefabCharacterInfo.name, b.CharacterGameData.PrefabCharacterInfo.name );
	}
	
	private void SortCharacterFormation( ref List< Character > characters )
	{
		// List.Sort sorts in place and is not stable, so characters of equal rank may swap their
		// relative order.
		characters.Sort (delegate(Character x, Character y) {
			return CompareCharacterFormation( x, y );
		} );
	}
	
	public int CompareCharacterFormation( DbCharacterInfo a, DbCharacterInfo b )
	{
		// Null entries sort first, the same as in the Character overload.
		if( a == null && b == null )	{ return 0;	}
		if( a == null ){			return -1;	}
		if( b == null ){			return 1;	}
		
		return CompareCharacterFormation( a.CharacterInfoName, b.CharacterInfoName );
	}
	
	private void SortCharacterFormation( ref List< DbCharacterInfo > characters )
	{
		characters.Sort (delegate(DbCharacterInfo x, DbCharacterInfo y) {
			return CompareCharacterFormation( x, y );
		} );
	}
	
	/// <summary>
	/// Value type, so SetSeatedInfo receives a copy.
	/// </summary>
	public struct UserCharacterSeatedInfo
	{
		public Transform SeatedTransform;
		public int FormationOrder;
		public float FleeLine;
		public float FightingLine;
	}
	
	/// <summary>
	/// Seats the player's battle characters on child transforms named "Seat0", "Seat1" and so on,
	/// in formation order, with the creature appended last.
	/// </summary>
	public void SeatChatactersToFormation( BattleBox battleBox, Player player )
	{
		// Without a troop there are no Character objects to receive seat info, so nothing is
		// seated.
		if( player.PlayerTroop == null )
		{
			return;
		}
		
		Transform UserCharacterSeatParent = battleBox.GetPrefabBattleBox().GetBattleFormation();
		
		List< DbCharacterInfo > BattleInCharacters = player.FindCurrentGameBattleInCharacters();
		// Sorting happens before the creature is appended, so the creature always takes the last
		// seat whatever its rank in CharacterList.
		SortCharacterFormation( ref BattleInCharacters );
		DbCharacterInfo Creature = player.FindBattleInCreature();
		if( Creature != null )
		{
			BattleInCharacters.Add( Creature );
		}
		
		int FormationOrder = 0;
		// The seat index follows the list index. If "Seat"+index is missing, that character is
		// skipped and gets no seat info.
		for( int BattleInIndex = 0; BattleInIndex < BattleInCharacters.Count; ++ BattleInIndex )
		{
			DbCharacterInfo CharacterData = BattleInCharacters[ BattleInIndex ];
			
			UserCharacterSeatedInfo Info = new UserCharacterSeatedInfo();
			Info.SeatedTransform = null;
			// In this method FormationOrder on the struct is the list index, while the local
			// FormationOrder counts only ranged characters.
			Info.FormationOrder = BattleInIndex;
			Info.FleeLine = 0.0f;
			Info.FightingLine = 0.0f;
			
			Info.SeatedTransform = UserCharacterSeatParent.Find( "Seat" + BattleInIndex );
			if( Info.SeatedTransform == null )
			{
				continue;
			}
			
			// Melee is checked first, so a melee creature gets melee lines.
			bool IsMelee = CharacterInfo.IsMeleeCharacter( CharacterData.PrefabCharacterInfo.AttackType );
			if( IsMelee )
			{
				Info.FleeLine = 0;
				Info.FightingLine = BattleFormation.MeleeCharacter_FightingLine;
			}
			else if( CharacterData.PrefabCharacterInfo.DefaultRoleType == ROLE_TYPE.ROLE_CREATURE )
			{
				Info.FleeLine = BattleFormation.CreatureCharacter_FleeLine;
				Info.FightingLine = BattleFormation.CreatureCharacter_FightingLine;
			}
			else
			{
				// Ranged lines step back by RangeCharacter_LineInterval for each earlier seated
				// ranged character. The third ranged one gets a flee line of 100+2*80=260 with the
				// defaults.
				Info.FleeLine = BattleFormation.RangeCharacter_FleeLine + FormationOrder * BattleFormation.RangeCharacter_LineInterval;
				Info.FightingLine = BattleFormation.RangeCharacter_FightingLine + FormationOrder * BattleFormation.RangeCharacter_LineInterval;
				
				// Only ranged characters that found a seat advance this counter.
				++ FormationOrder;
			}
			
			// The lines are only applied if the troop holds a live Character with this id.
			Character TargetCharacter = player.PlayerTroop.FindCharacter( CharacterData.character_id );
			if( TargetCharacter != null )
			{
				TargetCharacter.SetSeatedInfo( Info );
			}
		}
	}
	
	/// <summary>
	/// Walks the same sorted seating as SeatChatactersToFormation and returns the info from the
	/// iteration whose character_id matches seatingCharacter. This list comes from ClientUserData
	/// and no creature is appended. If no id matches, the result holds the values of the last
	/// seated entry, or all zeros if none was seated. seatingCharacter is dereferenced for every
	/// entry that has a seat, so it must be non-null.
	/// </summary>
	public UserCharacterSeatedInfo ComputeUserCharacterSeatedInfo( BattleBox battleBox, Player player, DbCharacterInfo seatingCharacter )
	{
		Transform UserCharacterSeatParent = battleBox.GetPrefabBattleBox().GetBattleFormation();
		
 		UserCharacterSeatedInfo Info = new UserCharacterSeatedInfo();
		Info.SeatedTransform = null;
		Info.FormationOrder = 0;
		Info.FleeLine = 0.0f;
		Info.FightingLine = 0.0f;
		
		int FormationOrder = 0;
		
		List< DbCharacterInfo > ActiveCharacters = player.ClientUserData.FindBattleInCharacters( GameInfo.GetCurrentGameId().BattleId );
		
		SortCharacterFormation( ref ActiveCharacters );
		int RangeFormationOrder = 0;
		for( int i=0; i<ActiveCharacters.Count; ++i )
		{
			DbCharacterInfo CharacterData = ActiveCharacters[ i ];
			
			// Null and seatless entries still use up their seat index i but do not advance
			// FormationOrder.
			if( CharacterData == null )
			{
				continue;
			}
			
			Transform SeatedTransform = UserCharacterSeatParent.Find( "Seat" + i );
			if( SeatedTransform == null )
			{
				continue;
			}
			
			Info.SeatedTransform = SeatedTransform;
			// Here FormationOrder counts only earlier entries that had a seat.
			Info.FormationOrder = FormationOrder;
			
			bool IsMelee = CharacterInfo.IsMeleeCharacter( CharacterData.PrefabCharacterInfo.AttackType );
			if( IsMelee )
			{
				Info.FleeLine = 0.0f;
				Info.FightingLine = BattleFormation.MeleeCharacter_FightingLine;
			}
			else if( CharacterData.PrefabCharacterInfo.DefaultRoleType == ROLE_TYPE.ROLE_CREATURE )
			{
				Info.FleeLine = BattleFormation.CreatureCharacter_FleeLine;
				Info.FightingLine = BattleFormation.CreatureCharacter_FightingLine;
			}
			else
			{
				Info.FleeLine = BattleFormation.RangeCharacter_FleeLine + RangeFormationOrder * BattleFormation.RangeCharacter_LineInterval;
				Info.FightingLine = BattleFormation.RangeCharacter_FightingLine + RangeFormationOrder * BattleFormation.RangeCharacter_LineInterval;
				
				++ RangeFormationOrder;
			}
			
			// Breaking here keeps this character's seat and lines in Info.
			if( seatingCharacter.character_id == CharacterData.character_id )
			{
				break;
			}
			
			++ FormationOrder;
		}
		
		return Info;
	}
	
	/// <summary>
	/// Sorts a copy of the list, but SpawningInfo is a class (its fields are assigned through the
	/// list indexer), so every change reaches the caller's objects. Melee and non-melee entries get
	/// lanes from separate lane lists. An entry's preset SpawnLine is kept and the rest are drawn
	/// from shuffled leftover lanes.
	/// </summary>
	public void SetSpawnPointsToFormation( List< Spawner.SpawningInfo > spawningInfos, BattleBox battleBox )
	{
		BattleBox PrefabBattleBox = battleBox.GetPrefabBattleBox();
		
		int BattleLineCount = PrefabBattleBox.RightBattleLines.Count;
		
		List< int > BattleLines = new List< int >();
		// The copy leaves the caller's list order unchanged.
		List< Spawner.SpawningInfo > Sorts = new List< Spawner.SpawningInfo >( spawningInfos );
		Sorts.Sort (delegate(Spawner.SpawningInfo x, Spawner.SpawningInfo y) {
			return CompareCharacterFormation( x.PrefabSpawnData.CharacterName, y.PrefabSpawnData.CharacterName );
		} );
		
		int MeleeCount = 0;
		int RangeCount = 0;
		
		for( int i=0; i<Sorts.Count; ++i )
		{
			// The rank in the sorted copy is written back to each entry.
			Sorts[ i ].FormationOrder = i;
			
			// Anything that is not ATTACK_MELEE counts as ranged here.
			if( Sorts[ i ].PrefabCharacterInfo.AttackType == ATTACK_TYPE.ATTACK_MELEE )
			{
				++ MeleeCount;
			}
			else
			{
				++ RangeCount;
			}
		}
		
		BattleBox.BATTLE_LINE_TYPE BattleLineType = BattleBox.BATTLE_LINE_TYPE.RIGHT_BATTLE_LINE;
		int MaxLineCount;
		float StartZ;
		float DistanceZ;
		// Lane count, start z and lane spacing come from band 0 of the right battle line and are
		// used by both groups.
		PrefabBattleBox.GetBattleLineInfo( BattleLineType, 0, out MaxLineCount, out StartZ, out DistanceZ );
		
		if( 0 < MeleeCount )
		{
			// The lane list is rebuilt for the melee group, with its size given by the larger of
			// the melee count and the lane count.
			RandomUtil.InitSeats( BattleLines, Mathf.Max( MeleeCount, MaxLineCount ) );
			for( int i=0; i<Sorts.Count; ++i )
			{
				if( Sorts[ i ].PrefabCharacterInfo.AttackType != ATTACK_TYPE.ATTACK_MELEE )
				{
					continue;
				}
				
				// Fixed lanes are taken out so random assignment cannot hand them to another melee
				// entry.
				if( Sorts[ i ].SpawnLine != -1
					&& BattleLines.Contains( Sorts[ i ].SpawnLine ) )
				{
					// Removing by value, so each fixed line removes its own lane number.
					BattleLines.Remove( Sorts[ i ].SpawnLine );
				}
			}
			
			RandomUtil.ShuffleSeats( BattleLines );
			float Z;
			float DistanceZPerCharacter;
			// When there are more melee entries than lanes, they spread across the band box depth
			// instead. For example, 4 melee entries in a band 300 deep are placed 300/3=100 apart
			// starting at min.z.
			if( MaxLineCount < MeleeCount )
			{
				Bounds Box = PrefabBattleBox.GetLocalBattleBandBox( BattleLineType, 0 );
				Z = Box.min.z;
				DistanceZPerCharacter = Box.size.z / Mathf.Max( 1, MeleeCount - 1 );
			}
			else
			{
				Z = StartZ;
				DistanceZPerCharacter = DistanceZ;
			}
			
			int CurrentMeleeCount = 0;
			for( int i=0; i<Sorts.Count; ++i )
			{
				if( Sorts[ i ].PrefabCharacterInfo.AttackType != ATTACK_TYPE.ATTACK_MELEE )
				{
					continue;
				}
				
				int Line = Sorts[ i ].SpawnLine;
				if( Line == -1 )
				{
					// CurrentMeleeCount advances only for entries without a fixed lane, so the
					// unfixed entries take shuffled lanes in sorted order.
					Line = BattleLines[ CurrentMeleeCount ];
					++ CurrentMeleeCount;
				}
				
				// Spawn z is the start plus the lane number times the spacing.
				Sorts[ i ].SpawnPosition.z = ( Z + Line * DistanceZPerCharacter );
			}
		}
		
		if( 0 < RangeCount )
		{
			RandomUtil.InitSeats( BattleLines, Mathf.Max( RangeCount, MaxLineCount ) );
			for( int i=0; i<Sorts.Count; ++i )
			{
				if( Sorts[ i ].PrefabCharacterInfo.AttackType == ATTACK_TYPE.ATTACK_MELEE )
				{
					continue;
				}
				
				if( Sorts[ i ].SpawnLine != -1
					&& BattleLines.Contains( Sorts[ i ].SpawnLine ) )
				{
					BattleLines.Remove( Sorts[ i ].SpawnLine );
				}
			}
			
			RandomUtil.ShuffleSeats( BattleLines );
			int CurrentRangeCount = 0;
			// Ranged entries always use the band's own start and spacing, even when they outnumber
			// the lanes.
			float Z = StartZ;
			float DistanceZPerCharacter = DistanceZ;
			for( int i=0; i<Sorts.Count; ++i )
			{
				if( Sorts[ i ].PrefabCharacterInfo.AttackType == ATTACK_TYPE.ATTACK_MELEE )
				{
					continue;
				}
				
				int Line = Sorts[ i ].SpawnLine;
				if( Line == -1 )
				{
					Line = BattleLines[ CurrentRangeCount ];
					++ CurrentRangeCount;
				}
				
				Sorts[ i ].SpawnPosition.z = ( Z + Line * DistanceZPerCharacter );
			}
		}
		
		// Standing and moving spawns build up x separately, so later-sorted entries in each group
		// stand further out. For example, with StandZ at 300 and a gap of 50, the first standing
		// spawn lands between 325 and 350.
		float StandZ = SpawningFormation.StandingSpawnPointDistance;
		float MoveZ = SpawningFormation.SpawnPointDistance;
		int RangeFormationOrder = 0;
		for( int i=0; i<Sorts.Count; ++i )
		{
			Spawner.SpawningInfo SortInfo = Sorts[ i ];
			
			if( SortInfo.IsStandingSpawn )
			{
				// An x of exactly 0 means no preset position. A preset x is kept and does not
				// advance the running value.
				if( SortInfo.SpawnPosition.x == 0.0f )
				{
					StandZ += Random.Range( SpawningFormation.SpawnPointFormationGapX * 0.5f, SpawningFormation.SpawnPointFormationGapX );
					SortInfo.SpawnPosition.x = StandZ;
				}
			}
			else
			{
				if( SortInfo.SpawnPosition.x == 0.0f )
				{
					MoveZ += Random.Range( SpawningFormation.SpawnPointFormationGapX * 0.5f, SpawningFormation.SpawnPointFormationGapX );
					SortInfo.SpawnPosition.x = MoveZ;
				}
			}
			
			CharacterInfo PrefabInfo = SortInfo.PrefabCharacterInfo;
			// An entry with no prefab info keeps its current lines.
			if( PrefabInfo != null )
			{
				if( PrefabInfo.AttackType == ATTACK_TYPE.ATTACK_MELEE )
				{
					SortInfo.FightingLine = BattleFormation.MeleeCharacter_FightingLine;
					SortInfo.FleeLine = 0;
				}
				else
				{
					// The ranged rank counts every non-melee entry across the whole sorted list,
					// creatures included.
					SortInfo.FightingLine = BattleFormation.RangeCharacter_FightingLine + RangeFormationOrder * BattleFormation.RangeCharacter_LineInterval;
					SortInfo.FleeLine = BattleFormation.RangeCharacter_FleeLine + RangeFormationOrder * BattleFormation.RangeCharacter_LineInterval;
					
					++ RangeFormationOrder;
				}
			}
		}
		
	}
}
