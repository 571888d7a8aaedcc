/*
 * Static formulas for character stats and ability scores. The first group works on plain numbers:
 * a stat grows linearly with a level, and ability is the geometric mean of HP and power, which
 * ComputeCharacterDiffLevel inverts. The Resolve methods fill caller-supplied AssistStatus and
 * ReinforcementStatus objects from a character's star-level table, reinforcement levels, weapon
 * and socketed soulstones. They return false when a needed table entry or prefab info is missing.
 * The rough-ability methods estimate the same quantity from levels and rule factors alone, without
 * building a full status.
 */
using UnityEngine;

public class StateCalculator
{
    /// <summary>
    /// Linear growth: base 50 with increment 5 at level 4 gives 70.
    /// </summary>
    public static float ComputeState(float baseState, float incState, float diffLevel)
    {
        return baseState + (incState * diffLevel);
    }

    public static float ComputeStageAbility(float baseAbility, float incAbility, float diffLevel)
    {
        return baseAbility + (incAbility * diffLevel);
    }

    /// <summary>
    /// Geometric mean of HP and power: 400 HP and 100 power give sqrt(40000) = 200.
    /// </summary>
    public static float ComputeAbility(float hpState, float pwState)
    {
        return Mathf.Sqrt(hpState * pwState);
    }

    public static float ComputeCharacterDiffLevel(float ability, float baseHp, float incHp, float basePw, float incPw)
    {
        // solve(Abilty^2=(Bh+Ihx)(Bp+Ipx),x)
        float a = (incHp * incPw);
        // Expanding gives a·x² + b·x + c = 0 with these coefficients. Example with Bh = Bp = 100,
        // Ih = Ip = 10 and ability 200: a is 100, b is 2000 and c is −30000, so the root is (−2000
        // + 4000) / 200 = 10, where HP and power are both 200.
        float b = (baseHp * incPw) + (basePw * incHp);
        float c = (baseHp * basePw) - (ability * ability);
        float squareAfterTheRoot = (b * b) - (4 * a * c);
        float squareRootPart = Mathf.Sqrt(squareAfterTheRoot);

        // Only the + root is returned. A zero increment makes a zero and the division non-finite,
        // and a negative discriminant makes Mathf.Sqrt return NaN.
        float answer0 = (-b + squareRootPart) / (2 * a);
        float answer1 = (-b - squareRootPart) / (2 * a);

        return answer0;
    }

    public static float ComputeCharacterAbility(CharacterInfo characterInfo, int starLevel, int diffLevel)
    {
        // Returns 0 when the character has no entry for this star level; the overload below that
        // solves for level does the same.
        StarLevelStatus starLevelStatus = characterInfo.StatusInfo.StarLevels.Find(x => x.StarLevel == starLevel);
        if (starLevelStatus == null)
            return 0;

        float hpState = ComputeState(starLevelStatus.Base.Hp, starLevelStatus.Inc.Hp, diffLevel);
        float pwState = ComputeState(starLevelStatus.Base.Pw, starLevelStatus.Inc.Pw, diffLevel);

        return ComputeAbility(hpState, pwState);
    }

    public static float ComputeCharacterBaseAbility(CharacterInfo characterInfo, int starLevel)
    {
        return ComputeCharacterAbility(characterInfo, starLevel, 0);
    }

    public static float ComputeCharacterDiffLevel(float ability, CharacterInfo characterInfo, int starLevel)
    {
        StarLevelStatus starLevelStatus = characterInfo.StatusInfo.StarLevels.Find(x => x.StarLevel == starLevel);
        if (starLevelStatus == null)
            return 0;

        return ComputeCharacterDiffLevel(ability, starLevelStatus.Base.Hp, starLevelStatus.Inc.Hp, starLevelStatus.Base.Pw, starLevelStatus.Inc.Pw);
    }

    /// <summary>
    /// Star level 3 allows up to level 30.
    /// </summary>
    public static int GetMaxCharacterLevel(int starLevel)
    {
        return starLevel * 10;
    }

    public static int StateToIntDisplay(float value)
    {
        // Adding 0.5 and then truncating rounds halves up for non-negative values, so 2.5 gives 3
        // and 2.4 gives 2. Negative values truncate toward zero, so -2.7 gives -2.
        int adjusted = (int)(value + 0.5f);
        return adjusted;
    }

    public static int StateToPercentDisplay(float ratio)
    {
        // For example, 0.256 becomes 25.6 + 0.5 = 26.1, which is shown as 26.
        int value = (int)((ratio * 100) + 0.5f);
        return value;
    }

    public static bool ResolveWeaponStatus(UserData userData
        , ulong weaponId
        , AssistStatus typicalWeaponStatus
        , AssistStatus weaponStatus)
    {
        // An id of 0 is treated as no weapon: both outputs are left untouched and false is
        // returned.
        if (weaponId == 0)
            return false;

        DbWeapon dbWeapon = userData.DbWeaponList.FindWeapon(weaponId);
        if (dbWeapon == null)
            return false;

        // The typical status is written into its own output, while parameter and soulstone bonuses
        // accumulate into weaponStatus through Plus, so callers can combine the two in their own
        // order.
        dbWeapon.ToWeaponTypicalStatus(typicalWeaponStatus);

        AssistStatus tempWeaponStatus = new AssistStatus();
        dbWeapon.ToWeaponParamStatus(tempWeaponStatus);
        weaponStatus.Plus(tempWeaponStatus);

        for (int i = 0; i < dbWeapon.sockets.Length; i++)
        {
            ulong socketedSoulstoneId = dbWeapon.sockets[i];
            // Empty sockets hold 0 and are skipped; a soulstone id missing from the user's list is
            // logged and skipped, so the weapon still resolves.
            if (socketedSoulstoneId == 0)
                continue;

            DbSoulstone dbSoulstone = userData.DbSoulstoneList.FindSoulstone(socketedSoulstoneId);
            if (dbSoulstone == null)
            {
                Debug.Log("player has vanished souldtone id:" + socketedSoulstoneId);
                continue;
            }

            dbSoulstone.ToWeaponStatus(tempWeaponStatus);
            weaponStatus.Plus(tempWeaponStatus);
        }


        return true;
    }

    public static bool ResolveBaseStatus(DbCharacterInfo characterData
        , float hpRefactor
        , float pwRefactor
        , AssistStatus baseStatus)
    {
        StarLevelStatus starLevelStatus = characterData.PrefabCharacterInfo.StatusInfo.FindStarLevelStatus(characterData.star_level);
        if (starLevelStatus == null)
            return false;

        starLevelStatus.ComputeLevelStatus(characterData.char_level, characterData.sub_state_level, baseStatus);

        // A refactor of 0 is treated as no scaling rather than zeroing the stat; a refactor of 1.2
        // raises HP by 20%.
        if (hpRefactor != 0)
            baseStatus.Hp *= hpRefactor;
        if (pwRefactor != 0)
            baseStatus.Pw *= pwRefactor;

        return true;   
    }

    public static ReinforcementStatus ResolveReinforcementStatus(DbCharacterInfo characterData)
    {
        // part_levels is indexed by HeroHpPwType and holds one reinforcement level for HP and one
        // for power.
        int hpLevel = characterData.part_levels[(int)HeroHpPwType.HP];
        int pwLevel = characterData.part_levels[(int)HeroHpPwType.PW];
        return Rules.GetRules().characters_reinforcements.ComputeReinforcementStatus(pwLevel, hpLevel);
    }

    public static float GetReinforcementHpIncRatio(int reinforcementLevel)
    {
        return Rules.GetRules().characters_reinforcements.GetReinforcementHpIncRatio(reinforcementLevel);
    }

    public static float GetReinforcementPwIncRatio(int reinforcementLevel)
    {
        return Rules.GetRules().characters_reinforcements.GetReinforcementPwIncRatio(reinforcementLevel);

    }

    public static bool ResolveCharacterStatus(UserData userData
        , DbCharacterInfo characterData
        , float hpRefactor
        , float pwRefactor
        , AssistStatus totalCharacterStatus)
    {
        // Fails without touching totalCharacterStatus when the prefab info or the star-level entry
        // is missing; otherwise the base status is computed straight into the total.
        if(characterData.PrefabCharacterInfo == null)
            return false;

        if (ResolveBaseStatus(characterData, hpRefactor, pwRefactor, totalCharacterStatus) == false)
            return false;

        ReinforcementStatus refotStatus = ResolveReinforcementStatus(characterData);

        if (userData != null)
        {
            AssistStatus typicalWeaponStatus = new AssistStatus();
            AssistStatus weaponStatus = new AssistStatus();

            ResolveWeaponStatus(userData
                , characterData.weapon_id
                , typicalWeaponStatus
                , weaponStatus);

            // Order of steps: reinforcement and weapon parameters are added before the first
            // ResolveHpPwSpeed, and the typical weapon status only after it, followed by a second
            // resolve. Without user data the weapon steps are skipped, and ClipLimitedDodge runs
            // last in both branches.
            totalCharacterStatus.Plus(refotStatus);
            totalCharacterStatus.Plus(weaponStatus);
            totalCharacterStatus.ResolveHpPwSpeed();
            totalCharacterStatus.Plus(typicalWeaponStatus);
            totalCharacterStatus.ResolveHpPwSpeed();
        }
        else
        {
            totalCharacterStatus.Plus(refotStatus);
            totalCharacterStatus.ResolveHpPwSpeed();
        }

        totalCharacterStatus.ClipLimitedDodge();
        return true;
    }

    /// <summary>
    /// Gives the same total as the overload above, and also hands back each part separately: the
    /// base, reinforcement, weapon typical and weapon param statuses.
    /// </summary>
    public static bool ResolveCharacterStatus(UserData userData
        , DbCharacterInfo characterData
        , float hpRefactor
        , float pwRefactor
        , AssistStatus characterBaseStatus
        , ReinforcementStatus characterReinforcementStatus
        , AssistStatus weaponTypicalStatus
        , AssistStatus weaponParamStatus
        , AssistStatus totalCharacterStatus)
    {
        if (characterData.PrefabCharacterInfo == null)
            return false;

        if (ResolveBaseStatus(characterData, hpRefactor, pwRefactor, characterBaseStatus) == false)
            return false;

        ReinforcementStatus refotStatus = ResolveReinforcementStatus(characterData);
        characterReinforcementStatus.Assign(refotStatus);

        if (userData != null)
        {
            // The return value is not checked, so with no weapon the two weapon statuses are added
            // exactly as the caller passed them in.
            ResolveWeaponStatus(userData
                , characterData.weapon_id
                , weaponTypicalStatus
                , weaponParamStatus);

            totalCharacterStatus.Assign(characterBaseStatus);
            totalCharacterStatus.Plus(refotStatus);
            totalCharacterStatus.Plus(weaponParamStatus);
            totalCharacterStatus.ResolveHpPwSpeed();
            totalCharacterStatus.Plus(weaponTypicalStatus);
            totalCharacterStatus.ResolveHpPwSpeed();
        }
        else
        {
            totalCharacterStatus.Assign(characterBaseStatus);
            totalCharacterStatus.Plus(refotStatus);
            totalCharacterStatus.ResolveHpPwSpeed();
        }

        totalCharacterStatus.ClipLimitedDodge();
        return true;
    }

    public static bool ResolveBookCharacterStatus(CharacterInfo characterInfo
       , int starLevel
       , int charLevel
       , int subStateLevel
       , int hpPwReinforcementLevel
       , AssistStatus characterBaseStatus
       , ReinforcementStatus characterReinforcementStatus
       , AssistStatus totalCharacterStatus)
    {
        if (characterInfo == null)
            return false;

        // Computes a status from raw levels with no user data and no weapon; the single
        // hpPwReinforcementLevel is used for both reinforcement arguments.
        StarLevelStatus starLevelStatus = characterInfo.StatusInfo.FindStarLevelStatus(starLevel);
        if (starLevelStatus == null)
            return false;

        //level status
        starLevelStatus.ComputeLevelStatus(charLevel, subStateLevel, characterBaseStatus);

        //reinforcement status
        ReinforcementStatus refotStatus = Rules.GetRules().characters_reinforcements.ComputeReinforcementStatus(hpPwReinforcementLevel, hpPwReinforcementLevel);
        characterReinforcementStatus.Assign(refotStatus);

        totalCharacterStatus.Assign(characterBaseStatus);
        totalCharacterStatus.Plus(refotStatus);
        totalCharacterStatus.ResolveHpPwSpeed();
        totalCharacterStatus.ClipLimitedDodge();

        return true;
    }

    public static float ComputeRoughCharacterAbility(int characterStarLevel
        , int charLevel
        , int hpReinLevel
        , int pwReinLevel
        , int weaponStarLevel)
    {
        // Base ability grows by a factor of 1.6 per star above 1, so star 3 gives 2.56 times
        // HeroBaseHpPwAbility.
        rule_characters_reinforcements refRule = Rules.GetRules().characters_reinforcements;
        rule_characters_abilities abilityRule = Rules.GetRules().characters_abilities;
        //base
        float baseAbility = Mathf.Pow(1.6f, characterStarLevel - 1) * abilityRule.HeroBaseHpPwAbility;
        //char lev
        float charAbility = baseAbility;
        // The level factor grows by 1/(star×10) per level, matching GetMaxCharacterLevel: star 3
        // at level 30 gives 1 + 29/30 ≈ 1.97.
        float charLevelFactor = 1.0f + ((charLevel - 1) * (1.0f / (characterStarLevel * 10)));
        //in reinforcement
        float reinforcementFactor = Mathf.Sqrt((1 + hpReinLevel * refRule.HpIncRatioToReinforcement)
            * (1 + pwReinLevel * refRule.PwIncRatioToReinforcement));
        //in weapon
        float weaponFactor = 1;
        // Star level 0 keeps the weapon factor at 1.
        if(weaponStarLevel != 0)
        {
            rule_weapons_weapon_options.StarLevelWeapon starLevelWeapon = Rules.GetRules().weapons_weapon_options.GetStarLevelWeapon(weaponStarLevel);
            weaponFactor = starLevelWeapon.StateAvrFactor;
        }

        // The reinforcement factor above is the geometric mean of the HP and power multipliers,
        // the same form as ComputeAbility, and the four factors are simply multiplied together.
        return charAbility * charLevelFactor * reinforcementFactor * weaponFactor;
    }

    public static float ApplyWeaponParamGradeRatioToRoughCharacterAbility(float roughCharacterAbility
        , float weaponParamGradeRatio)
    {
        // Scaled so that a ratio of 0.5 leaves the ability unchanged, while 0 gives about 0.67
        // times and 1 gives about 1.33 times.
        float normalizedWeaponParamGradeFactor = (1.0f + weaponParamGradeRatio) / 1.5f;
        return roughCharacterAbility * normalizedWeaponParamGradeFactor;
    }

    public static float ComputeRoughCharacterAbility(UserData userData
        , DbCharacterInfo characterData)
    {
        // Missing data yields 0 rather than a partial estimate.
        if(characterData == null || userData == null)
            return 0;

        int hpReinLevel = characterData.part_levels[(int)HeroHpPwType.HP];
        int pwReinLevel = characterData.part_levels[(int)HeroHpPwType.PW];

        int weaponStarLevel = 0;
        if (characterData.weapon_id != 0)
        {
            DbWeapon dbWeapon = userData.DbWeaponList.FindWeapon(characterData.weapon_id);
            // A weapon id not found in the user's list is treated like no weapon, so its factor
            // stays 1.
            if (dbWeapon != null)
                weaponStarLevel = dbWeapon.star_level;
        }

        return ComputeRoughCharacterAbility(characterData.star_level
            , characterData.char_level
            , hpReinLevel
            , pwReinLevel
            , weaponStarLevel);
    }
}
