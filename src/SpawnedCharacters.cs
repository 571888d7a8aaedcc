/*
 * Keeps one shared registry of spawned characters and answers team and spatial queries over it.
 * GetSpawnedCharacters creates the hosting GameObject on first use. AddCharacter registers
 * characters, and they are never removed one by one: ReduceNullCharacters sweeps out entries that
 * compare equal to null. Every Find method except FindCharacter, and IsCharacterInRangeX as well,
 * walks the same list and filters in the same order. It skips null or excepted characters, skips
 * dead ones, keeps only those whose IsEnemy result matches the requested side, and applies the
 * unbeatable filter before its own shape or distance test.
 */
using UnityEngine;
using System.Collections.Generic;

public class SpawnedCharacters : MonoBehaviour
{
    /// <summary>
    /// Set only by GetSpawnedCharacters, so every caller shares the same list.
    /// </summary>
    private static SpawnedCharacters SpawnedCharactersInstance = null;

    public enum UNBEATABLE_TYPE { ALL, BEATABLE, UNBEATABLE }

    /// <summary>
    /// Seconds between null sweeps, counted on unscaled time.
    /// </summary>
    private const float ReduceNullCharactersTime = 2.0f;
    /// <summary>
    /// Starts at 0, so the first Update that runs sweeps at once and then rearms the timer.
    /// </summary>
    private float ReduceNullCharactersAfter = 0;

    /// <summary>
    /// Registration order is kept, and nearest-character ties are broken by it.
    /// </summary>
    private List<Character> AllCharacters = new List<Character>();


    //-------------------------------------------------------------------------
    public static SpawnedCharacters GetSpawnedCharacters()
    {
        // The first call creates a new GameObject named SpawnedCharacters and attaches this
        // component to it.
        if (SpawnedCharactersInstance == null)
        {
            GameObject spawnerObject = new GameObject("SpawnedCharacters");
            SpawnedCharactersInstance = spawnerObject.AddComponent<SpawnedCharacters>();
        }

        return SpawnedCharactersInstance;
    }

    //-------------------------------------------------------------------------
    public void AddCharacter(Character character)
    {
        // Duplicates are not checked, so a character added twice is returned twice by the list
        // queries.
        AllCharacters.Add(character);
    }
    //-------------------------------------------------------------------------
    public List<Character> GetAllCharacters()
    {
        // Returns the live list rather than a snapshot, so callers that modify it change the
        // registry itself.
        return AllCharacters;
    }
    //-------------------------------------------------------------------------
    void Start() { enabled = false; }

    //-------------------------------------------------------------------------
    void Update()
    {
        // Start disables the component, so this runs only if something enables it again; otherwise
        // ReduceNullCharacters has to be called directly.
        if (ReduceNullCharactersAfter <= 0)
        {
            ReduceNullCharacters();
        }
        // Unscaled time keeps the sweep interval the same when GameTimer changes the time scale or
        // pauses.
        ReduceNullCharactersAfter -= Time.unscaledDeltaTime;
    }

    public void ReduceNullCharacters()
    {
        // Calling this directly also restarts the two-second countdown.
        ReduceNullCharactersAfter = ReduceNullCharactersTime;

        // Iterating backwards keeps RemoveAt from shifting entries that are still unvisited; a
        // forward loop would skip the element after each removal.
        for (int i = AllCharacters.Count - 1; i >= 0; i--)
        {
            if (AllCharacters[i] == null)
            {
                AllCharacters.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// ALL accepts everyone. UNBEATABLE accepts only characters where IsUnbeatable is true, and
    /// BEATABLE only those where it is false. For example, BEATABLE with an unbeatable character
    /// gives false == true, so the character is skipped.
    /// </summary>
    static bool IsCheckNeed(Character character, UNBEATABLE_TYPE unbeatableTyp)
    {
        if(unbeatableTyp == UNBEATABLE_TYPE.ALL)
        {
            return true;
        }

        if((unbeatableTyp == UNBEATABLE_TYPE.UNBEATABLE) == character.IsUnbeatable())
        {
            return true;
        }

        return false;
    }
    // 사각형 Bound와 부딪히는 캐릭터들 찾기
    public List<Character> FindBoundInstersectCharacters(Character exceptCharacter, Bounds bound, int myTeamId, OPPOSITE_TEAM_TYPE oppositeTeamType, UNBEATABLE_TYPE unbeatableTyp)
    {
        List<Character> characters = new List<Character>();
        // Any OPPOSITE_TEAM_TYPE other than ENEMY makes bIsEnemy false, so the query keeps
        // characters for which IsEnemy(myTeamId) is false.
        bool bIsEnemy = (oppositeTeamType == OPPOSITE_TEAM_TYPE.OPPOSITE_TEAM_ENEMY);

        foreach (Character character in AllCharacters)
        {
            // Null entries are skipped here as well, because the list can hold them until the next
            // sweep.
            if (character == null || character == exceptCharacter) continue;

            if (!character.IsAlive()) continue;

            if (character.IsEnemy(myTeamId) != bIsEnemy) continue;

            if (IsCheckNeed(character, unbeatableTyp) == false) continue;

            if (character.CharacterBoundIntersectBound(bound))
            {
                characters.Add(character);
            }
        }
        // Returns null rather than an empty list when nothing matches, so callers must null-check.
        if (characters.Count == 0) return null;
        return characters;
    }

    // 원형 범위에 걸리는 캐릭터들 찾기
    public List<Character> FindRadiusCharacters(Character exceptCharacter, Vector3 center, float radius, int characterTeamId, OPPOSITE_TEAM_TYPE oppositeTeamType, bool bRadiusToRadius, UNBEATABLE_TYPE unbeatableTyp)
    {
        // Squared distances are compared throughout to avoid a square root per character.
        float radiusSq = radius * radius;

        List<Character> characters = new List<Character>();
        bool bIsEnemy = (oppositeTeamType == OPPOSITE_TEAM_TYPE.OPPOSITE_TEAM_ENEMY);

        foreach (Character character in AllCharacters)
        {
            if (character == null || character == exceptCharacter) continue;

            if (!character.IsAlive()) continue;

            if (character.IsEnemy(characterTeamId) != bIsEnemy) continue;

            if (IsCheckNeed(character, unbeatableTyp) == false) continue;

            // In radius-to-radius mode the character's controller radius is added. For example,
            // radius 100 and controller radius 20 accept centers up to 120 away, which is 14400
            // squared.
            if (bRadiusToRadius == true)
            {
                float targetRadiusSum = character.GetCharacterControllerRadius() + radius;
                if ((character.transform.position - center).sqrMagnitude <= (targetRadiusSum * targetRadiusSum))
                {
                    characters.Add(character);
                }
            }
            else
            {
                if ((character.transform.position - center).sqrMagnitude <= radiusSq)
                {
                    characters.Add(character);
                }
            }
        }
        if (characters.Count == 0) return null;
        return characters;
    }
    //-------------------------------------------------------------------------
    // 부채꼴 범위에 걸리는 캐릭터들 찾기
    public List<Character> FindConeCharacters(Character exceptCharacter, Vector3 center, float radius, Vector3 shootingDirection, float shootingConeAngle, float shootingStartingConeRadius, float limitHalfWidth, int characterTeamId, OPPOSITE_TEAM_TYPE oppositeTeamType, UNBEATABLE_TYPE unbeatableTyp)
    {
        float D = 0;

        // Below 89.999 degrees the apex sits D behind center, where D = startRadius / tan(angle),
        // so the wedge is already startRadius wide at center. For example, angle 45 and
        // startRadius 50 give tan 1 and D = 50. At 89.999 or more D stays 0, which avoids the
        // tangent blowing up near 90, and the apex is center itself.
        if (shootingConeAngle < 89.999F)
        {
            // 반원이하 부채꼴
            D = shootingStartingConeRadius / Mathf.Tan(shootingConeAngle * Mathf.Deg2Rad);
        }

        float DSq = D * D;   // Cone 정점, D만큼 뒤에 있다, D는 0일수가 있으니 조심요.
        // coneZero lies exactly D units behind center only when shootingDirection has unit length;
        // a longer vector pushes the apex farther back.
        Vector3 coneZero = center - shootingDirection * D;

        // Range is measured from the apex, so it is lengthened by D to keep radius measured from
        // center. For example, radius 200 and D 50 give 250 squared, which is 62500.
        float maxDistSq = (radius + D) * (radius + D);

        List<Character> characters = new List<Character>();
        bool bIsEnemy = (oppositeTeamType == OPPOSITE_TEAM_TYPE.OPPOSITE_TEAM_ENEMY);
        foreach (Character character in AllCharacters)
        {
            if (character == null || character == exceptCharacter) continue;

            if (!character.IsAlive()) continue;

            if (character.IsEnemy(characterTeamId) != bIsEnemy) continue;

            if (IsCheckNeed(character, unbeatableTyp) == false) continue;

            // The half-space test that follows rejects anything behind center, including points
            // between the apex and center that the apex-based angle test alone would accept.
            Vector3 fromCenter = character.transform.position - center;

            // 90도 보다 큰면 Cone 밖
            if (Vector3.Angle(shootingDirection, fromCenter) > 90.0F) continue;

            Vector3 fromSphere = character.transform.position - coneZero;
            // The angle is compared with the full shootingConeAngle, so it acts as a half-angle:
            // 45 accepts a wedge 90 degrees wide.
            if (Vector3.Angle(shootingDirection, fromSphere) > shootingConeAngle) continue;

            if (maxDistSq < fromSphere.sqrMagnitude) continue;

            // Width is limited on the world z axis only, measured from the apex, whatever
            // shootingDirection is. For example, limitHalfWidth 30 drops a character with a z
            // offset of 31.
            if (limitHalfWidth < Mathf.Abs(fromSphere.z)) continue;

            characters.Add(character);
        }

        if (characters.Count == 0) return null;

        return characters;
    }

    //-------------------------------------------------------------------------
    // 캐릭터 범위 내에서 하는 검색은 딱 한 번만 Find 한다. 다른 검색이 필요하면 만든다.
    public bool IsCharacterInRangeX(Character exceptCharacter, Character me, Vector2 rangeX, OPPOSITE_TEAM_TYPE oppositeTeamType, UNBEATABLE_TYPE unbeatableTyp)
    {
        // The endpoints may come in either order. Both (300, 100) and (100, 300) give centerX 200
        // and halfSizeX 100, so a character at x 250 is inside because 50 <= 100. Only world x is
        // compared.
        float centerX = (rangeX.x + rangeX.y) * 0.5F;
        float halfSizeX = Mathf.Abs(rangeX.x - rangeX.y) * 0.5F;

        List<Character> characters = new List<Character>();
        bool bIsEnemy = (oppositeTeamType == OPPOSITE_TEAM_TYPE.OPPOSITE_TEAM_ENEMY);
        foreach (Character character in AllCharacters)
        {
            if (character == null || character == exceptCharacter) continue;

            if (!character.IsAlive()) continue;

            // me is dereferenced without a check, so it must not be null here.
            if (character.IsEnemy(me.TeamId) != bIsEnemy) continue;

            if (IsCheckNeed(character, unbeatableTyp) == false) continue;

            float sprtDist = Mathf.Abs(character.transform.position.x - centerX);
            // Returns on the first match, so this answers only whether any character is in range;
            // both ends of the range count as inside.
            if (sprtDist <= halfSizeX) return true;
        }

        return false;
    }
    //-------------------------------------------------------------------------
    public Character FindNearestCharacter(Character exceptCharacter, Character me, OPPOSITE_TEAM_TYPE oppositeTeamType, UNBEATABLE_TYPE unbeatableTyp)
    {
        // Unlike IsCharacterInRangeX, a null me is accepted and simply yields null.
        if (me == null) return null;

        float nearestDistSq = 0;
        Character nearestCharacter = null;

        List<Character> characters = new List<Character>();
        bool bIsEnemy = (oppositeTeamType == OPPOSITE_TEAM_TYPE.OPPOSITE_TEAM_ENEMY);
        foreach (Character character in AllCharacters)
        {
            if (character == null || character == exceptCharacter) continue;

            if (!character.IsAlive()) continue;

            if (character.IsEnemy(me.TeamId) != bIsEnemy) continue;

            if (IsCheckNeed(character, unbeatableTyp) == false) continue;

            float distSq = (character.transform.position - me.transform.position).sqrMagnitude;

            // The first candidate seeds the minimum, and later ones replace it only when strictly
            // closer, so on a tie the earlier list entry wins. Distance is full 3D, and the result
            // is null when no one passes the filters.
            if(nearestCharacter == null)
            {
                nearestCharacter = character;
                nearestDistSq = distSq;
            }
            else if(distSq < nearestDistSq)
            {
                nearestCharacter = character;
                nearestDistSq = distSq;
            }
        }

        return nearestCharacter;
    }
    //-------------------------------------------------------------------------

    public Character FindCharacter(ulong characterId)
    {
        // Matches on CharacterGameData.character_id and skips only null entries, ignoring alive,
        // team and unbeatable state; returns the first match in list order, or null.
        return AllCharacters.Find(x => x != null && x.CharacterGameData.character_id == characterId);
    }


    /// <summary>
    /// Unlike the shape queries, this returns an empty list when nothing matches and null only when
    /// me is null.
    /// </summary>
    public List<Character> FindAliveTeamCharacters(Character exceptCharacter, Character me, OPPOSITE_TEAM_TYPE oppositeTeamType, UNBEATABLE_TYPE unbeatableTyp)
    {
        if (me == null) return null;

        List<Character> results = new List<Character>();

        bool bIsEnemy = (oppositeTeamType == OPPOSITE_TEAM_TYPE.OPPOSITE_TEAM_ENEMY);
        foreach (Character character in AllCharacters)
        {
            if (character == null || character == exceptCharacter) continue;

            if (!character.IsAlive()) continue;

            if (character.IsEnemy(me.TeamId) != bIsEnemy) continue;

            if (IsCheckNeed(character, unbeatableTyp) == false) continue;

            results.Add(character);
        }

        return results;

    }
}
