/*
 * Picks characters of the owning team from all spawned characters: the head (furthest forward
 * along the team's facing), the middle (nearest the team's average x), the tail (furthest back) or
 * a random character with positive aggro. Each pick also yields a head point whose x is the
 * character's x moved by its controller radius toward the facing: +x normally and -x for a
 * RIGHT_TEAM team. Located and aggro results are cached per game tick and excluded character, so
 * repeated queries in one tick reuse one scan. Outside play mode, located picks are computed fresh
 * on every call.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PlayTeamUtil
{
    /// <summary>
    /// Cache entry for one query: the tick it was computed on, the character found, the character
    /// excluded from the search and the head position.
    /// </summary>
    public class LocatedCharacterInfo
    {
        public int       ComputedTick; 
        public Character ComputedCharacter;
        public Character ComputedExceptCharacter;
        public Vector3   ComputedHead = Vector3.zero;
    }

	private PlayTeam OwnerPlayTeam;

    /// <summary>
    /// One entry per located type, indexed by the enum value; only the constructor that takes a
    /// PlayTeam creates the entries, so only such an instance can answer GetLocatedCharacter in
    /// play mode.
    /// </summary>
    private LocatedCharacterInfo[] LocatedCharacterInfos = new LocatedCharacterInfo[(int)CHARACTER_LOCATED_TYPE.MAX_COUNT];
	private List<LocatedCharacterInfo> AggroCharacterInfos = new List<LocatedCharacterInfo>();

    /// <summary>
    /// Tick at which AggroCharacterInfos was last rebuilt; the list is reused within the same tick
    /// for the same excluded character.
    /// </summary>
    public int AggroCharacterComputedTick;
	/// <summary>
	/// The excluded character the aggro list was built for; a call with a different one rebuilds
	/// the list even within the same tick.
	/// </summary>
	private Character AggroExceptCharacter;
	public PlayTeamUtil()
	{
	}

	public PlayTeamUtil(PlayTeam playTeam)
	{
		OwnerPlayTeam = playTeam;

        for (int i = 0; i < LocatedCharacterInfos.Length; i++)
        {
            LocatedCharacterInfos[i] = new LocatedCharacterInfo();
        }
    }

	/// <summary>
	/// Looks the team up through PlayerManager, so the team must already be registered there;
	/// RIGHT_TEAM means the team faces toward -x.
	/// </summary>
	public static bool IsTeamDirectionFlipped(int teamId)
	{
		PlayerManager playerManager = GameInfo.GetPlayerManager();
		PlayTeam playTeam = playerManager.FindPlayTeam(teamId);

		return (playTeam.TeamPlace == PlayTeam.TEAM_PLACE.RIGHT_TEAM);
	}

    /// <summary>
    /// Takes the first non-null spawned character of any team and computes its head with that
    /// character's own team facing, not the owning team's.
    /// </summary>
    public Character GetAnyCharacter(Character exceptCharacter, out Vector3 characterHead)
    {
        characterHead = Vector3.zero;

        SpawnedCharacters spawnedCharacters = SpawnedCharacters.GetSpawnedCharacters();
        List<Character> allCharacter = spawnedCharacters.GetAllCharacters();

        Character findCharacter = allCharacter.Find(x => x != null);

        if (findCharacter != null)
        {
            bool flipped = IsTeamDirectionFlipped(findCharacter.TeamId);

            characterHead = ComputeCharacterHeadPosition(findCharacter, flipped);
        }

        return findCharacter;
    }

    public Character GetLocatedCharacter(CHARACTER_LOCATED_TYPE    locatedType,
                                         Character                 exceptCharacter, out Vector3 characterHead)
	{
        // The integer overload of Random.Range excludes its upper bound, so the pick lies among
        // the enum values from HEAD up to the one before MAX_COUNT.
        if (locatedType == CHARACTER_LOCATED_TYPE.RANDOM)
        {
            locatedType = (CHARACTER_LOCATED_TYPE)UnityEngine.Random.Range(
                                                    (int)CHARACTER_LOCATED_TYPE.HEAD, 
                                                    (int)CHARACTER_LOCATED_TYPE.MAX_COUNT);
        }

        // Outside play mode the tick cache is bypassed, so editor calls always scan the characters
        // and never touch the stored entries.
        if (false == Application.isPlaying)
        {
            float characterHeadX;
            Character locatedCharacter = ComputeLocatedCharacter(locatedType, exceptCharacter, out characterHeadX);

            if (locatedCharacter != null)
            {
                characterHead = locatedCharacter.transform.position;
                characterHead.x = characterHeadX;
            }
            else
            {
                characterHead = Vector3.zero;
            }

            return locatedCharacter;
        }

        LocatedCharacterInfo locatedCharacterInfo = LocatedCharacterInfos[(int)locatedType];

        // The cache is per located type and exceptCharacter, so within one tick a later call with the
        // same exceptCharacter gets the earlier result. A null cached character is always recomputed.
        if (GameUpdatingTicker.GetTick() != locatedCharacterInfo.ComputedTick ||
            locatedCharacterInfo.ComputedCharacter == null ||
            locatedCharacterInfo.ComputedExceptCharacter != exceptCharacter)
        {
            float characterHeadX;
            locatedCharacterInfo.ComputedCharacter = ComputeLocatedCharacter(locatedType, exceptCharacter, out characterHeadX);

            if (locatedCharacterInfo.ComputedCharacter != null)
            {
                // The head point keeps the character's y and z and takes only x from the computed
                // edge.
                locatedCharacterInfo.ComputedHead = locatedCharacterInfo.ComputedCharacter.transform.position;
                locatedCharacterInfo.ComputedHead.x = characterHeadX;
            }

            // Recording the tick and the exclusion here lets the next call in the same tick with
            // the same exclusion skip the scan.
            locatedCharacterInfo.ComputedTick = GameUpdatingTicker.GetTick();
            locatedCharacterInfo.ComputedExceptCharacter = exceptCharacter;
        }

        characterHead = locatedCharacterInfo.ComputedHead;

        return locatedCharacterInfo.ComputedCharacter;
    }

    /// <summary>
    /// Only HEAD, MIDDLE and TAIL are searched; any other type yields no character and an x of 0.
    /// </summary>
    private Character ComputeLocatedCharacter(CHARACTER_LOCATED_TYPE locatedType, Character exceptCharacter, out float characterHeadX)
    {
        switch (locatedType)
        {
            case CHARACTER_LOCATED_TYPE.HEAD:
                return ComputeTeamHeadCharacter(exceptCharacter, out characterHeadX);

            case CHARACTER_LOCATED_TYPE.MIDDLE:
                return ComputeTeamMiddleCharacter(exceptCharacter, out characterHeadX);

            case CHARACTER_LOCATED_TYPE.TAIL:
                return ComputeTeamTailCharacter(exceptCharacter, out characterHeadX);
        }

        characterHeadX = 0;
        return null;
    }

	/// <summary>
	/// Scans every spawned character and keeps those that are non-null, not the excluded one, on
	/// this team, alive, not a creature and active. From these it picks the one whose front edge
	/// lies furthest toward the facing. For an unflipped team with A at x=2, radius 0.5 and B at
	/// x=3, radius 0.3, the edges are 2.5 and 3.3, so B wins; on a tie the earlier one in the list
	/// stays. teamHeadX returns that edge, or 0 when no character qualifies.
	/// </summary>
	private Character ComputeTeamHeadCharacter(Character exceptCharacter, out float teamHeadX)
	{
		int teamId = OwnerPlayTeam.TeamId;
		bool teamDirectionIsFlipped = IsTeamDirectionFlipped(teamId);
        SpawnedCharacters spawnedCharacters = SpawnedCharacters.GetSpawnedCharacters();
        List<Character> allCharacter = spawnedCharacters.GetAllCharacters();

		Character headCharacter = null;
		teamHeadX = 0;

		// Sign of the facing: +1 moves the edge toward +x, and -1 moves it toward -x for a flipped
		// team.
		float direction = 1.0f;
		
		if (teamDirectionIsFlipped == true)
		{
			direction = -1.0f;
		}

        foreach (var character in allCharacter)
        {
			if (character == null)
			{
				continue;
			}

			if (character == exceptCharacter)
			{
				continue;
			}

			if (character.TeamId != teamId)
			{
				continue;
			}

			if (character.IsDead())
			{
				continue;
			}

			if (character.IsCreature() == true)
			{
				continue;
			}

			if (character.gameObject.activeSelf == false)
			{
				continue;
			}

            float checkingCharacterX = character.transform.position.x + (character.GetCharacterControllerRadius() * direction);

            if (headCharacter == null)
			{
                headCharacter = character;
                teamHeadX = checkingCharacterX;
				continue;
            }

            // Unflipped teams advance toward +x, so a larger edge is further ahead; flipped teams
            // compare the other way round.
            if (teamDirectionIsFlipped == false)
			{
				if (teamHeadX < checkingCharacterX)
				{
                    headCharacter = character;
                    teamHeadX = checkingCharacterX;
				}
			}
			else
			{
                if (checkingCharacterX < teamHeadX)
				{
                    headCharacter = character;
                    teamHeadX = checkingCharacterX;
				}
			}
        }
		
		return headCharacter;
	}


    /// <summary>
    /// Makes two passes with the same filter as the head search: the first averages the x of every
    /// eligible character, and the second picks the character nearest that average. With eligible x
    /// values 0, 4 and 5, the mean is 3 and the gaps are 3, 1 and 2, so the character at 4 is
    /// chosen. With no eligible character it returns null and an x of 0.
    /// </summary>
    private Character ComputeTeamMiddleCharacter(Character exceptCharacter, out float middleCharacterHeadX)
	{
        middleCharacterHeadX = 0;

		int teamId = OwnerPlayTeam.TeamId;

		bool teamDirectionIsFlipped = IsTeamDirectionFlipped(teamId);
		
        SpawnedCharacters spawnedCharacters = SpawnedCharacters.GetSpawnedCharacters();
        List<Character> allCharacter = spawnedCharacters.GetAllCharacters();

        float middleX = 0;
        int foundCount = 0;

        foreach (var character in allCharacter)
        {
			if (character == null)
			{
				continue;
			}

			if (character == exceptCharacter)
			{
				continue;
			}

			if (character.TeamId != teamId)
			{
				continue;
			}

			if (character.IsDead())
			{
				continue;
			}

			if (character.IsCreature() == true)
			{
				continue;
			}

			if (character.gameObject.activeSelf == false)
			{
				continue;
			}

			middleX += character.transform.position.x;
            foundCount++;
        }

        if (foundCount == 0)
        {
            return null;
        }

        // foundCount is at least 1 here, so the division is defined.
        middleX /= foundCount;

        float middleGap = 0;
        Character middleCharacter = null;

        foreach (var character in allCharacter)
        {
			if (character == null)
			{
				continue;
			}

			if (character == exceptCharacter)
			{
				continue;
			}

			if (character.TeamId != teamId)
			{
				continue;
			}

			if (character.IsDead())
			{
				continue;
			}
			
			if (character.IsCreature() == true)
			{
				continue;
			}

			if (character.gameObject.activeSelf == false)
			{
				continue;
			}

            float gap = Mathf.Abs(middleX - character.transform.position.x);

            if (middleCharacter == null)
			{
                middleCharacter = character;
                middleGap = gap;
            }
			else if (gap < middleGap)
			{
                middleCharacter = character;
                middleGap = gap;
            }
        }

        // The head x is computed only for the chosen character, from its own position and radius,
        // not from the mean.
        if (middleCharacter != null)
        {
            middleCharacterHeadX = ComputeCharacterHeadX(middleCharacter, teamDirectionIsFlipped);
        }

        return middleCharacter;
    }

	/// <summary>
	/// Ranks eligible characters by bare position x, without the radius: the smallest x wins for an
	/// unflipped team and the largest for a flipped one, which is the character furthest behind.
	/// Only the head x of the result adds the radius toward the facing.
	/// </summary>
	private Character ComputeTeamTailCharacter(Character exceptCharacter, out float tailCharacterHeadX)
	{
		int teamId = OwnerPlayTeam.TeamId;
		bool teamDirectionIsFlipped = IsTeamDirectionFlipped(teamId);
		
        SpawnedCharacters spawnedCharacters = SpawnedCharacters.GetSpawnedCharacters();
        List<Character> allCharacter = spawnedCharacters.GetAllCharacters();

        Character tailCharacter = null;

        foreach (var character in allCharacter)
        {
			if (character == null)
			{
				continue;
			}

			if (character == exceptCharacter)
			{
				continue;
			}

			if (character.TeamId != teamId)
			{
				continue;
			}

			if (character.IsDead())
			{
				continue;
			}

			if (character.IsCreature() == true)
			{
				continue;
			}

			if (character.gameObject.activeSelf == false)
			{
				continue;
			}

            if (tailCharacter == null)
            {
                tailCharacter = character;
                continue;
            }

            if (teamDirectionIsFlipped == false)
			{
                if (character.transform.position.x < tailCharacter.transform.position.x)
				{
                    tailCharacter = character;
                }
			}
			else
			{
                if (tailCharacter.transform.position.x < character.transform.position.x)
				{
                    tailCharacter = character;
                }
			}
        }

        tailCharacterHeadX = 0;
        if (tailCharacter != null && tailCharacter != null)
        {
            tailCharacterHeadX = ComputeCharacterHeadX(tailCharacter, teamDirectionIsFlipped);
        }

        return tailCharacter;
    }

	/// <summary>
	/// The candidate list is rebuilt once per tick, or again for another excluded character; each call then picks a random entry, so
	/// repeated calls in one tick can return different characters.
	/// </summary>
	public Character FindRandomAggroCharacter(Character exceptCharacter, out Vector3 aggroCharacterHead)
	{
        int currentTick = GameUpdatingTicker.GetTick();

        // Rebuilds when the tick has moved on or the exclusion has changed; otherwise the list
        // built earlier in this tick is reused as it is.
        if (currentTick != AggroCharacterComputedTick ||
            AggroExceptCharacter != exceptCharacter)
        {
            AggroCharacterInfos.Clear();

            int teamId = OwnerPlayTeam.TeamId;
            bool teamDirectionIsFlipped = IsTeamDirectionFlipped(teamId);

            SpawnedCharacters spawnedCharacters = SpawnedCharacters.GetSpawnedCharacters();
            List<Character> allCharacter = spawnedCharacters.GetAllCharacters();
            
            foreach (var character in allCharacter)
            {
                if (character == null)
                {
                    continue;
                }

                if (character == exceptCharacter)
                {
                    continue;
                }

                if (character.TeamId != teamId)
                {
                    continue;
                }

                if (character.IsDead())
                {
                    continue;
                }

                if (character.IsCreature() == true)
                {
                    continue;
                }

                if (character.gameObject.activeSelf == false)
                {
                    continue;
                }

                // On top of the shared filter, only characters with aggro above zero become
                // candidates.
                if (character.GetAggro() <= 0)
                {
                    continue;
                }

                // ComputedExceptCharacter stays unset on these entries; the exclusion for the
                // whole list is kept in AggroExceptCharacter.
                LocatedCharacterInfo resultInfo = new LocatedCharacterInfo();

                resultInfo.ComputedTick      = currentTick;
                resultInfo.ComputedCharacter = character;

                resultInfo.ComputedHead   = character.transform.position;
                resultInfo.ComputedHead.x = ComputeCharacterHeadX(character, teamDirectionIsFlipped);

                AggroCharacterInfos.Add(resultInfo);
            }

            AggroCharacterComputedTick = currentTick;
            AggroExceptCharacter = exceptCharacter;
        }

        
        // With no candidates, the head stays Vector3.zero and the result is null.
        aggroCharacterHead = Vector3.zero;

        if (0 < AggroCharacterInfos.Count)
        {
            // The integer Random.Range excludes Count, so index always points to an existing
            // entry.
            int index = UnityEngine.Random.Range(0, AggroCharacterInfos.Count);

            Character findCharacter = AggroCharacterInfos[index].ComputedCharacter;

            if (findCharacter != null)
            {
                aggroCharacterHead = AggroCharacterInfos[index].ComputedHead;
            }

            return findCharacter;
        }

        return null;
	}

    /// <summary>
    /// Front edge x of a character: its position x plus its controller radius toward the facing. At
    /// x=10 with radius 0.5, this gives 10.5 unflipped and 9.5 flipped.
    /// </summary>
    private float ComputeCharacterHeadX(Character character, bool teamDirectionIsFlipped)
    {
        float direction = 1.0f;

        if (teamDirectionIsFlipped == true)
        {
            direction = -1.0f;
        }

        float characterHeadX = character.transform.position.x + (character.GetCharacterControllerRadius() * direction);

        return characterHeadX;
    }

    /// <summary>
    /// Keeps the character's y and z and replaces only x with the front edge.
    /// </summary>
    private Vector3 ComputeCharacterHeadPosition(Character character, bool teamDirectionIsFlipped)
    {
        float characterHeadX = ComputeCharacterHeadX(character, teamDirectionIsFlipped);

        Vector3 characterHeadPosition = character.transform.position;
        characterHeadPosition.x = characterHeadX;

        return characterHeadPosition;
    }
}
