/*
 * Represents one combatant as a Unity component. It builds the combatant's child hierarchy: the
 * avatar under AvatarBase, effect bases that flip or stay unflipped, a shadow, a state manager,
 * and Skill objects. It owns the per-skill gauges that decide when a skill may fire. It also turns
 * base stats, spell stats and passive item buffs into the current status that damage resolution
 * reads. Setup runs ApplyCharacterInfo, then AttachAlllSupportObjects, then
 * InitSkillAttackableTimes, because each step reads what the one before it filled in. After setup,
 * Update drives the state machine, spells, scale, animation speed, physics, skill timers and the
 * queue of puzzle skills every frame.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class Character : MonoBehaviour
{
    /// <summary>
    /// Names given to the children that the Attach methods create. The Find methods look children
    /// up by these same strings through Transform.Find, so both sides must keep using the shared
    /// constant.
    /// </summary>
    private const string ChildSkillsObjectName = "Skills";
    private const string ChildAvatarBaseObjectName = "AvatarBase";
    private const string ChildSkillTreeBaseObjectName = "SkillTreeBase";
    private const string ChildEffectBaseObjectName = "EffectBase";
    private const string ChildNoFlipEffectBaseObjectName = "NoFlipEffectBase";
    private const string ChildShadowBaseObjectName = "ShadowBase";
    private const string ChildShadowObjectName = "Shadow";

    private const float AiApprochedDetermineCircleRadus = 20.0f;
    private const float AiApprochDistanceFromSkillDistance = 0.9f;

    /// <summary>
    /// Fixed world height of the shadow plane. AttachShadow offsets ShadowBase from the feet by
    /// this amount, UpdateShadow pins the shadow to this y, and LocateFormation uses it as the
    /// ground y for walking characters.
    /// </summary>
    public const float ShadowHeightFromBase = 5.0f;
    /// <summary>
    /// World y at which UpdateTeamGlow places the team glow under the character.
    /// </summary>
    public const float TeamGlowFromBase = 3.0f;

    private const float FollowingFarteastCheckingDistance = 245.0f;
    private const float FollowingDistance = 215.0f;

    private const float SkillCoolWaitTime = 1.0f;

    public const float AttackSlowSpeed = 0.01f;
    /// <summary>
    /// Default lifetime of a spawned damage effect. DisplayDamageEffect uses it when the weapon
    /// supplies no DamagePoint delay.
    /// </summary>
    public const float AttackSlowRecoverTime = 0.1f;

    private const float FlippingMinDistance = 5.0f;

    public const float UserControlSpeedScale = 1.0f;

    public const float MaxPushedSpeed = 1000.0f;

    public const float FlyingHeightInterval = 20.0f;

    public const float NewTargetingMinDistance = 20.0f;

    /// <summary>
    /// Lower bound for the combined spell, boss and shape scale in UpdateCharacterScale.
    /// </summary>
    public const float MinSpellScale = 0.7f;

    /// <summary>
    /// Upper bound for the same combined scale. For example, 1.0 spell × 1.5 boss × 1.6 shape =
    /// 2.4, which is clamped to 2.0.
    /// </summary>
    public const float MaxSpellScale = 2.0f;

    public const float DamageImpactDetermineSpeed = 2.0f;

    public const float InitializedFormationHeight = 5.0f;

    /// <summary>
    /// Vertical step between stacked ranged damage numbers in DisplayDamage. With a hit index of 2,
    /// the text rises 100 units above the strike point.
    /// </summary>
    public const float DamageTextHeight = 50.0f;

    public string AvatarName;
    /// <summary>
    /// One usable chain skill from one skill tree at one level. It carries two independent gauges:
    /// AttackableTime, filled by elapsed time and compared against the cooldown, and AttackPoint,
    /// filled by AddAttackPoint and compared against the socket point cost.
    /// </summary>
    public class CharacterOwnedSkill
    {
        /// <summary>
        /// Only activated entries gain time in UpdateSkillAttackableTimes or get picked by
        /// FindSkillToAttack. InitSkillAttackableTime and StartChainSkill use this flag to leave
        /// just one chain count of a tree active.
        /// </summary>
        public bool SkillIsActivated;
        public int ActiveSkillTreeLevel;
        /// <summary>
        /// Point gauge for socket skills. HasAttackablePoint reports ready once it reaches
        /// GetCoolAttackPoint().
        /// </summary>
        public float AttackPoint;
        /// <summary>
        /// Accumulated ready time. It is compared with GetCooltime() and capped at AttackableCount
        /// cooldowns by AddAttackableTime.
        /// </summary>
        public float AttackableTime;
        public CharacterInfo.SkillTreeData SkillTreeDataPrefab;
        public SkillTree.SkillTreeLevelInfo SkillTreeLevelInfoPrefab;
        public SkillTree.ChainSkillInfo ChainSkillInfoPrefab;
        public Skill AttachedSkill;
        public Skill SkillPrefab;
        /// <summary>
        /// Cap multiplier for AttackPoint. For example, a cost of 30 with a count of 10 caps the
        /// gauge at 300. InitSkillAttackableTime lowers it to 2 for a creature's socket skills.
        /// </summary>
        public int AttackPointFullCount = 10; // default value
        /// <summary>
        /// Number of cooldowns that can be banked. With 1, time beyond one full cooldown is
        /// discarded. Creature socket skills get 2.
        /// </summary>
        public int AttackableCount = 1; // default value
        /// <summary>
        /// Name that ForceRunSkillManualyFaked matches. For socket-type trees it carries the same
        /// "Skill_&lt;short name&gt;_" prefix that AttachSkills uses for the Skill object.
        /// </summary>
        public string RawSkillName = string.Empty;

        /// <summary>
        /// Only socket skills can report points ready. A cost of 0 counts as not ready. For
        /// example, with a cost of 50, AttackPoint 60 gives true and 40 gives false.
        /// </summary>
        public bool HasAttackablePoint()
        {
            if (SkillTreeDataPrefab.SkillAttachedType == SKILL_ATTACHED_TYPE.SKILL_ATTACHED_SOCKET)
            {
                float coolAttackPoint = GetCoolAttackPoint();
                if (coolAttackPoint != 0 && coolAttackPoint <= AttackPoint)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A zero cooldown counts as never ready in both branches. Control types not listed in the
        /// switch fall through to false.
        /// </summary>
        public bool IsAttackableNow(CHARACTER_CONTROL_TYPE characterControlType)
        {
            if (SkillTreeDataPrefab.SkillAttachedType == SKILL_ATTACHED_TYPE.SKILL_ATTACHED_FOLLOWING)
            {
                return false;
            }

            switch (characterControlType)
            {
                // In timer mode, any attached type except following is gated purely by its timer.
                case CHARACTER_CONTROL_TYPE.AUTO_TIMER:
                    float cooltimeTimer = GetCooltime();
                    if (cooltimeTimer != 0 && cooltimeTimer <= AttackableTime)
                    {
                        return true;
                    }

                    break;
                // In puzzle modes, main and socket skills are excluded here because they are
                // started through the puzzle and point paths instead. Other types still wait on
                // their timer.
                case CHARACTER_CONTROL_TYPE.AUTO_PUZZLE:
                case CHARACTER_CONTROL_TYPE.MANUAL_PUZZLE:
                    if (SkillTreeDataPrefab.SkillAttachedType == SKILL_ATTACHED_TYPE.SKILL_ATTACHED_SOCKET
                        || SkillTreeDataPrefab.SkillAttachedType == SKILL_ATTACHED_TYPE.SKILL_ATTACHED_MAIN)
                    {
                        return false;
                    }

                    float cooltimePuzzle = GetCooltime();
                    if (cooltimePuzzle != 0 && cooltimePuzzle <= AttackableTime)
                    {
                        return true;
                    }

                    break;
            }

            return false;
        }

        /// <summary>
        /// When CooltimeOnStarting is set, the gauge starts empty, so the first use waits one full
        /// cooldown. Otherwise the skill is ready at once. The point gauge is always cleared.
        /// </summary>
        public void InitSkillAttackableTime()
        {
            if (SkillTreeDataPrefab.CooltimeOnStarting)
            {
                AttackableTime = 0;
            }
            else
            {
                AttackableTime = GetCooltime();
            }

            AttackPoint = 0;
        }

        public float GetCooltime()
        {
            return ChainSkillInfoPrefab.SkillCoolTime;
        }

        public float GetCoolAttackPoint()
        {
            return ChainSkillInfoPrefab.SkillAttackPoint;
        }

        /// <summary>
        /// Negative values spend time. The result stays between 0 and AttackableCount × cooldown.
        /// For example, with a cooldown of 4 and a count of 2, 7.5 + 1 is clamped to 8, and a zero
        /// cooldown pins the gauge at 0.
        /// </summary>
        public void AddAttackableTime(float attackableTime)
        {
            AttackableTime += attackableTime;
            float maxAttackableTime = AttackableCount * GetCooltime();
            AttackableTime = Mathf.Clamp(AttackableTime, 0, maxAttackableTime);
        }

        /// <summary>
        /// Works like AddAttackableTime, but the cap is AttackPointFullCount × point cost.
        /// </summary>
        public void AddAttackPoint(float attackPoint)
        {
            AttackPoint += attackPoint;
            float maxAttackPoint = AttackPointFullCount * GetCoolAttackPoint();
            AttackPoint = Mathf.Clamp(AttackPoint, 0, maxAttackPoint);
        }
        /// <summary>
        /// Spends exactly one cooldown. With a count of 1 and a full gauge, this leaves 0, so the
        /// next use waits a whole cooldown.
        /// </summary>
        public void UseAttackableTime()
        {
            AddAttackableTime(-GetCooltime());
        }

        public void UseAttackPoint()
        {
            AddAttackPoint(-GetCoolAttackPoint());
        }

        /// <summary>
        /// Forwards to the shared Skill object. AttachedSkill is set by AttachSkills, so this must
        /// not run before skills are attached.
        /// </summary>
        public void SetPlayingSkillParamsToToAttachedSkill()
        {
            AttachedSkill.SetPlayingSkillParamsToToAttachedSkill(this);
        }

        public void ResetPlayingSkillParamsToToAttachedSkill()
        {
            AttachedSkill.ResetPlayingSkillParamsToToAttachedSkill();
        }
    }

    public class CharacterOwnedSkillTree
    {
        public SkillTree SkillTreePrefab;
        public SkillTree.SkillTreeLevelInfo SkillTreeLevelInfoPrefab;
    }

    public ATTACK_TYPE AttackType;
    public CHARACTER_PHYSICS_TYPE CharacterPhysicsType;
    public float FlyingHeight;
    public bool IsControllingCharacter;

    /// <summary>
    /// When true, main, socket and ultra entries are left out of timer ticking, and main and socket
    /// are left out of chain randomization in InitSkillAttackableTime and StartChainSkill.
    /// </summary>
    public bool ThisIsUserCharacter;

    /// <summary>
    /// Extra HP granted by spells, kept apart from base HP. AddCurrentHp drains this pool first,
    /// and UpdateCharacterSpellStatus caps it each frame at the spell status Hp.
    /// </summary>
    private float CurrentInstantSpellHp;

    private float SpellCharacterStatus_PdRatio;
    private float SpellCharacterStatus_MdRatio;

    /// <summary>
    /// Tint that OnCharacterSelectState applies to the avatar's direct child renderers.
    /// </summary>
    private Color CharacterSelectedColor = new Color(0.5f, 0.5f, 0.5f, 1.0f);

    private BattleBox.BATTLE_LINE_TYPE BattleLineType;
    private GameObject FormationParentPrefab;
    private int FormationOrder;
    private float FightingLine;
    private float FleeLine;

    /// <summary>
    /// Name of the last animation started on layer 0 through PlayLayerAnimation. AnimToAnimEnd and
    /// AnimToDeathVanish compare it with "Damage" and "Death".
    /// </summary>
    private string PlayingAnimationNameLayer0;
    private Animation CharacterAnimation;
    private GameObject TeamGlowUi;
    private GameObject FollowMeUi;

    private CharacterSpellManager SpellManager;
    private GameObject ScannedNearstEnemy;
    /// <summary>
    /// Time.time stamps. A value of 0 means the event never happened, and IsUnderAttack and its
    /// siblings treat that as false. ClearAi and InitializeForStagePart reset all three.
    /// </summary>
    private float LastMeleeDamageTime;
    private float LastDamageTime;
    private float LastAttackTime;

    private float MakeWayRestRemainedTime;
    private float SkillCoolRemainedTime;
    private GameObject LastAttackerToMe;

    private bool AiIsReserved;

    private bool CharacterIsFlipped;
    /// <summary>
    /// Distance from the feet to the root transform at unit scale, computed in AttachAvatar. The
    /// base/center conversions multiply it by the current scale.
    /// </summary>
    private float AvatarBaseToCenter;
    private float CharacterControllerRadius;

    /// <summary>
    /// Mirrors of the current status and state, overwritten at the start of each Update, so
    /// assigning them from outside has no lasting effect.
    /// </summary>
    public int CurrentHp;
    public int CurrentAttackPower;
    public float CurrentMoveSpeed;
    public CHARACTER_AI_PATTERN CurrentAiPattern;
    public GameObject CurrentAiTargetActor;
    public string CurrentSkillName;
    public bool bUseAiPatternTextDebug;
    private GameObject AiPatternText;

    private GameObject AvatarBaseObject;
    private GameObject AvatarObject;
    private List<PassiveSkillTree> PassiveSkillTrees = new List<PassiveSkillTree>();
    public CharacterStateManager StateManager;
    private GameObject EffectBaseObject;
    private GameObject NoFlipEffectBaseObject;
    private GameObject ShadowBaseObject;
    private GameObject ShadowObject;
    private bool CharacterIsAutoPlay;
    private CHARACTER_CONTROL_TYPE CharacterControlType;

    private List<Skill> BundleSkills = new List<Skill>();
    /// <summary>
    /// Kept sorted by SkillUsingOrder and then ChainCount through SortOwnedSkilles.
    /// FindSkillToAttack walks it in this order, so earlier entries win ties.
    /// </summary>
    private List<CharacterOwnedSkill> OwnedSkills = new List<CharacterOwnedSkill>();
    /// <summary>
    /// Instantiated Skill components under the avatar, one per distinct skill name. Several owned
    /// entries can point to the same Skill.
    /// </summary>
    private List<Skill> AttachedSkills = new List<Skill>();
    /// <summary>
    /// BaseStatus holds the level-derived maximum. CurrentBaseStatus holds the live values whose Hp
    /// falls with damage and rises with healing up to BaseStatus.Hp.
    /// </summary>
    private AssistStatus BaseStatus = new AssistStatus();
    private AssistStatus CurrentBaseStatus = new AssistStatus();
    /// <summary>
    /// Reused result object of GetCurrentCharacterStatus. Every call overwrites it, and
    /// CharacterSpellStatus is rebuilt from the spell manager each frame.
    /// </summary>
    private AssistStatus CachedCurrentStatus = new AssistStatus();
    private AssistStatus CharacterSpellStatus = new AssistStatus();
    private GameObject UserController;
    private CHARACTER_ALIVE_STATE AliveState;
    private bool Unbeatable;
    private bool CharacterIsCreature;
    private Troop OwnerTroop;
    public int TeamId;
    private bool CharacterIsBoss;
    private float KillingRatioOnStage;

    private float MoveToFormationPointEnteringDelay;
    private Vector3 DirectingMovePoint;

    public bool CharacterIsMovable = true;
    private GameObject AiPrefab;

    private List<Item> EquippedPassiveItems;
    private List<InGameActivePotion> EquippedActiveItemPotions;

    /// <summary>
    /// Passive item effects. The ratios multiply and default to 1, while Defense is added to both
    /// Pd and Md.
    /// </summary>
    public class ItemBuff
    {
        public float Defense;
        public float PowerRatio = 1.0f;
        public float ExpRatio = 1.0f;
        public float CooltimeRatio = 1.0f;
    };

    private ItemBuff PassiveItemBuff = new ItemBuff();

    public DbCharacterInfo CharacterGameData = new DbCharacterInfo();

    /// <summary>
    /// CharacterColorTime drives UpdateCharacterColor. A value of 0 means no tint, -1 holds
    /// CharacterColor indefinitely, and a positive value is the seconds left before reverting to
    /// white.
    /// </summary>
    private Color CharacterColor = Color.white;
    private Color PaintedColor = Color.white;
    private float CharacterColorTime;

    private const float DamageColorReleaseTime = 0.2f;

    private bool AiIsAllowed = true;
    private Vector3 ReservedAiNextMoveBasePoint = new Vector3( 0, 0, 0 );
    /// <summary>
    /// Both factors are multiplied into the spell scale in UpdateCharacterScale. They are set by
    /// SetCharacterIsBoss and RefreshAvtarInfo.
    /// </summary>
    private float AvatarSpawningBossScale = 1.0f;
    private float AvatarSpawningShapeScale = 1.0f;
    public bool FixAnimationIsUsed = true;
    /// <summary>
    /// Selects Time.deltaTime or the unscaled game timer in GetDeltaTime, so this character's tint
    /// fading can ignore the global time scale.
    /// </summary>
    public bool TimeScalingIsOn = true;

    /// <summary>
    /// Multipliers handed to StateCalculator.ResolveCharacterStatus when stats are rebuilt from the
    /// level.
    /// </summary>
    private float HpRefactor = 1.0f;
    private float PwRefactor = 1.0f;

    /// <summary>
    /// Last animation speed pushed to every AnimationState. HasUnmovableSpell treats 0 as frozen.
    /// </summary>
    private float UpdatedCharacterAnimSpeed = 1.0f;

    /// <summary>
    /// When false, UpdateSkillAttackableTimes does nothing, which freezes every skill timer.
    /// </summary>
    private bool UpdatingSkillCooltime = true;

    public Vector3 PreviousPosition = Vector3.zero;

    private bool ShowDamgeText = true;

    private List<int> RewardItemIndices = new List<int>();

    public CharacterMovement CharacterMovement = new CharacterMovement();

    /// <summary>
    /// A pending skill request. NextAttacking marks follow-ups inserted by InsertNextSkill, which
    /// do not roll another follow-up of their own.
    /// </summary>
    public struct ChainSkill
    {
        public string SkillTreeName;
        public int ChainCount;
        public bool NextAttacking;
    }
    /// <summary>
    /// Queue of skill requests. New puzzle skills are appended, follow-ups are inserted at the
    /// front, and UpdatePuzzleSkill removes one per frame when the character is free.
    /// </summary>
    public List<ChainSkill> PuzzleSkills = new List<ChainSkill>();

    /// <summary>
    /// The tick stamps pair with the cached ranges so that each range is recomputed at most once
    /// per GameUpdatingTicker tick.
    /// </summary>
    private int MinSkillRangeUpdatingTick;
    private int MinMeleeSkillRangeUpdatingTick;
    private float MinSkillRange;
    private float MinMeleeSkillRange;

    private float AggroValue;

    /// <summary>
    /// The spell manager exists from Awake on, because Update and several queries use it without
    /// null checks.
    /// </summary>
    private void Awake()
    {
        SpellManager = new CharacterSpellManager( this );
        ClearAi();
    }

    /// <summary>
    /// Uses scaled frame time when TimeScalingIsOn is set, and the game timer's unscaled delta
    /// otherwise.
    /// </summary>
    public float GetDeltaTime()
    {
        if( TimeScalingIsOn == true )
        {
            return Time.deltaTime;
        }
        return GameTimer.GetUnscaledDeltaTime();
    }

    private void Start()
    {
    }

    /// <summary>
    /// Does nothing until AttachCharacterStateManager has run and a current state exists.
    /// </summary>
    private void Update()
    {
        if( StateManager == null )
        {
            return;
        }

        // The returned object is the shared cache. UpdateCharacterAnimSpeed receives it after
        // UpdateCharacterSpellStatus has not yet run this frame, so it reflects last frame's spell
        // status.
        AssistStatus currentStatus = GetCurrentCharacterStatus();
        CurrentHp = (int)currentStatus.Hp;
        CurrentAttackPower = (int)currentStatus.Pw;
        CurrentMoveSpeed = currentStatus.Speed;

        CharacterState currentState = StateManager.GetCurrentState();
        if( currentState == null )
        {
            return;
        }
        CurrentAiPattern = currentState.GetAiPattern();

        if( StateManager.AiBrain != null )
        {
            CurrentAiTargetActor = StateManager.AiBrain.GetAiTarget();
        }

        // The state machine runs first so that spells, scale and physics see this frame's state.
        // The queued puzzle skill and the tint run last.
        UpdateCharacterState();
        UpdateShadow();
        UpdateTeamGlow();
        SpellManager.UpdateSpells();
        UpdateCharacterAnimSpeed( currentStatus );
        UpdateCharacterScale();
        UpdateCharacterSpellStatus();
        UpdateCharacterAggro();

        // Debug label showing the AI pattern. It is created once on demand and parented so that it
        // follows the character.
        if( bUseAiPatternTextDebug == true )
        {
            if( AiPatternText == null )
            {
                GameWorldPrefabFactory factory = GameWorldPrefabFactory.GetFactory();
                AiPatternText = factory.CreatePrefab( "AiPatternText" );
                AiPatternText.transform.position = transform.position + new Vector3( 0, 0, -25 );
                AiPatternText.transform.parent = transform;
            }

            CHARACTER_AI_PATTERN pattern = currentState.GetAiPattern();
            string text = pattern.ToString();
            TextMeshSetter.SetText( AiPatternText.transform, "front", text );
            TextMeshSetter.SetText( AiPatternText.transform, "back", text );

            // The label is a child of the root, which SetFlipped rotates 180° about y. Rotating
            // the label another 180° locally brings it back to its unflipped world facing.
            if( IsFlipped() == true )
            {
                AiPatternText.transform.localRotation = Quaternion.Euler( 0, 180, 0 );
            }
            else
            {
                AiPatternText.transform.localRotation = Quaternion.identity;
            }
        }

        // Physics runs after the state update. Skill timers and the puzzle queue come next so that
        // a skill freed this frame can start a queued one.
        CharacterMovement.UpdatePhysics( this );
        UpdateSkillAttackableTimes();
        UpdatePuzzleSkill();
        UpdateCharacterColor();
    }

    /// <summary>
    /// Credits gauges when a skill identified by tree name and chain count is used: its
    /// GenSocketAttackPoint goes to this character's socket skill and its GenCreatureAttackPoint to
    /// the battle creature's socket skill. An unknown skill credits nothing.
    /// </summary>
    public void AddAttackPoint( string skillTreeName, int chainCount )
    {
        CharacterOwnedSkill ownedSkill = FindCharacterOnwedSkill( skillTreeName, chainCount );
        if (ownedSkill == null)
        {
            return;
        }
        AddSocketAttackPoint( ownedSkill );
        AddCreatureAttackPoint( ownedSkill );
    }

    /// <summary>
    /// Find returns the first socket entry, so with several socket chain entries only that one
    /// gains points.
    /// </summary>
    private void AddSocketAttackPoint(CharacterOwnedSkill ownedSkill)
    {
        CharacterOwnedSkill socketOwnedSkill = FindCharacterOnwedSkill( SKILL_ATTACHED_TYPE.SKILL_ATTACHED_SOCKET );
        if (socketOwnedSkill == null)
        {
            return;
        }

        socketOwnedSkill.AddAttackPoint( ownedSkill.ChainSkillInfoPrefab.GenSocketAttackPoint );
    }

    /// <summary>
    /// Follows owner troop, player, the player's battle creature info, the creature Character in
    /// the troop, and its socket skill. Any missing link stops silently. After crediting, the
    /// creature UI bar is refreshed.
    /// </summary>
    private void AddCreatureAttackPoint(CharacterOwnedSkill ownedSkill)
    {
        if (OwnerTroop == null)
        {
            return;
        }

        PlayerManager playerManager = GameInfo.GetPlayerManager();
        Player player = OwnerTroop.GetOwnerPlayer();
        if (player == null)
        {
            return;
        }
        DbCharacterInfo creatureCharacterInfo = player.FindBattleInCreature();

        if (creatureCharacterInfo == null)
        {
            return;
        }

        Character creatureCharacter = player.PlayerTroop.FindCharacter( creatureCharacterInfo.character_id );
        if ( creatureCharacter == null )
        {
            return;
        }

        CharacterOwnedSkill socketOwnedSkill = creatureCharacter.FindCharacterOnwedSkill( SKILL_ATTACHED_TYPE.SKILL_ATTACHED_SOCKET );
        if ( socketOwnedSkill == null )
        {
            return;
        }

        socketOwnedSkill.AddAttackPoint( ownedSkill.ChainSkillInfoPrefab.GenCreatureAttackPoint );

        StageCreatureSkillUi creatureUi = StageCreatureSkillUi.StaticGetComponent();
        if ( creatureUi == null )
        {
            return;
        }

        creatureUi.UpdateCreatureSpBar( creatureCharacter );
    }

    /// <summary>
    /// When the character is busy with a non-main skill, or is a walker in the air, the request is
    /// queued for UpdatePuzzleSkill. A playing main skill does not block: the new skill starts at
    /// once and replaces the state through RunSkill.
    /// </summary>
    public void AddPuzzleSkill( string puzzleSkillTreeName, int chainCount )
    {
        CharacterOwnedSkill ownedSkill = GetPlayingOwnedSkill();
        bool ignoreSkill = false;
        if (ownedSkill != null && ownedSkill.SkillTreeDataPrefab.SkillAttachedType != SKILL_ATTACHED_TYPE.SKILL_ATTACHED_MAIN)
        {
            ignoreSkill = true;
        }
        else if (IsCharacterOnAirStruggling() == true)
        {
            ignoreSkill = true;
        }

        if( ignoreSkill == true )
        {
            ChainSkill addingSkill;
            addingSkill = new ChainSkill();
            addingSkill.SkillTreeName = puzzleSkillTreeName;
            addingSkill.ChainCount = chainCount;
            addingSkill.NextAttacking = false;
            PuzzleSkills.Add( addingSkill );
        }
        else
        {
            ForceRunSkillManualy( puzzleSkillTreeName, chainCount );
        }
    }

    /// <summary>
    /// Dequeues at most one request per frame, using the same busy test as AddPuzzleSkill, so
    /// queued skills wait until the current non-main skill ends or the walker lands.
    /// </summary>
    private void UpdatePuzzleSkill()
    {
        if( PuzzleSkills.Count == 0 )
        {
            return;
        }

        CharacterOwnedSkill ownedSkill = GetPlayingOwnedSkill();
        bool ignoreSkill = false;
        if( ownedSkill != null && ownedSkill.SkillTreeDataPrefab.SkillAttachedType != SKILL_ATTACHED_TYPE.SKILL_ATTACHED_MAIN )
        {
            ignoreSkill = true;
        }
        else if( IsCharacterOnAirStruggling() == true )
        {
            ignoreSkill = true;
        }

        if( ignoreSkill == true )
        {
            return;
        }

        ChainSkill puzzle = PuzzleSkills[ 0 ];
        PuzzleSkills.RemoveAt( 0 );
        // Passes !NextAttacking so that ordinary queued requests may roll a follow-up, while a
        // follow-up taken from the queue does not roll another, which prevents endless chains.
        ForceRunSkillManualyWithCheckingNextSkill( puzzle.SkillTreeName, puzzle.ChainCount, !puzzle.NextAttacking );
    }

    /// <summary>
    /// Example: AttackByWeapon sets a time of 0.2. Each frame subtracts delta time while keeping
    /// the tint, and once the value reaches 0 or less it becomes exactly 0 and the avatar is
    /// painted white.
    /// </summary>
    private void UpdateCharacterColor()
    {
        if( CharacterColorTime == 0 )
        {
            return;
        }

        // A time of -1 repaints CharacterColor every frame until SetCharacterColorTime changes it.
        if( CharacterColorTime == -1 )
        {
            PaintAvatar( CharacterColor );
            return;
        }

        CharacterColorTime -= GetDeltaTime();
        if( CharacterColorTime <= 0 )
        {
            CharacterColorTime = 0;
            PaintAvatar( Color.white );
        }
        else
        {
            PaintAvatar( CharacterColor );
        }
    }

    /// <summary>
    /// Records the color before painting so that GetPaintedColor reports the last requested color.
    /// The avatar object must carry an AvatarInfo component.
    /// </summary>
    public void PaintAvatar( Color color )
    {
        GameObject avatarObject = FindAvatarGameObject();
        if (avatarObject == null)
        {
            return;
        }

        AvatarInfo avatarInfo = avatarObject.GetComponent<AvatarInfo>();
        PaintedColor = color;
        avatarInfo.PaintAvatar( color );
    }

    public Color GetPaintedColor()
    {
        return PaintedColor;
    }

    public void SetUpdatingSkillAttackableTimes( bool updatingSkillCooltime )
    {
        UpdatingSkillCooltime = updatingSkillCooltime;
    }

    public bool IsUpdatingSkillCooltime()
    {
        return UpdatingSkillCooltime;
    }

    /// <summary>
    /// Resets the gauges of one skill tree's entries and decides which chain count is active. The
    /// lookup returns the first owned entry with this tree name, and a tree without level info is
    /// skipped.
    /// </summary>
    private void InitSkillAttackableTime( CharacterInfo.SkillTreeData skillTreeDataPrefab )
    {
        CharacterOwnedSkill ownedSkill = OwnedSkills.Find( x => x.SkillTreeDataPrefab.SkillTreeName == skillTreeDataPrefab.SkillTreeName );
        if( ownedSkill == null )
        {
            return;
        }

        SkillTree.SkillTreeLevelInfo levelInfo = ownedSkill.SkillTreeLevelInfoPrefab;
        if ( levelInfo == null )
        {
            return;
        }

        // For a user character's main and socket trees, every chain entry keeps its activation and
        // only has its gauges reset. Other trees pick one chain count at random.
        bool sameChainCount = true;
        if( IsUserCharacter() == true)
        {
            if( ( skillTreeDataPrefab.SkillAttachedType == SKILL_ATTACHED_TYPE.SKILL_ATTACHED_MAIN )
              || ( skillTreeDataPrefab.SkillAttachedType == SKILL_ATTACHED_TYPE.SKILL_ATTACHED_SOCKET ) )
            {
                sameChainCount = false;
            }
        }

        // Entries are matched by the same SkillTreeData instance (reference equality), not by
        // name.
        if(sameChainCount == false )
        {
            foreach( CharacterOwnedSkill ownedItemSkill in OwnedSkills )
            {
                if( ownedItemSkill.SkillTreeDataPrefab == skillTreeDataPrefab )
                {
                    ownedItemSkill.InitSkillAttackableTime();
                }
            }
        }
        else
        {
            // Random.Range with ints excludes the upper bound, so every chain is equally likely.
            // For example, with chains 1, 2 and 3, picking index 1 activates the chain-2 entries
            // and deactivates the chain-1 and chain-3 entries of the same tree and attached type.
            int pickedIndex = UnityEngine.Random.Range( 0, levelInfo.ChainSkills.Count );
            int pickedChainCount = levelInfo.ChainSkills[pickedIndex].ChainCount;
            SkillTree refData = skillTreeDataPrefab.FindSkillTree();

            foreach( CharacterOwnedSkill ownedItemSkill in OwnedSkills )
            {
                SkillTree info = ownedItemSkill.SkillTreeDataPrefab.FindSkillTree();
                if( info.name != refData.name )
                {
                    continue;
                }

                if( ownedItemSkill.SkillTreeDataPrefab.SkillAttachedType != ownedSkill.SkillTreeDataPrefab.SkillAttachedType )
                {
                    continue;
                }

                ownedItemSkill.SkillIsActivated = ( ownedItemSkill.ChainSkillInfoPrefab.ChainCount == pickedChainCount );
                ownedItemSkill.InitSkillAttackableTime();
            }
        }

        // A creature's socket entries can bank two uses and two point costs. The loop covers all
        // entries, so repeating it on every call gives the same result.
        foreach( CharacterOwnedSkill ownedItemSkill in OwnedSkills )
        {
            if(CharacterIsCreature)
            {
                if(ownedItemSkill.SkillTreeDataPrefab.SkillAttachedType == SKILL_ATTACHED_TYPE.SKILL_ATTACHED_SOCKET)
                {
                    ownedItemSkill.AttackableCount = 2;
                    ownedItemSkill.AttackPointFullCount = 2;
                }
            }
        }
    }

    /// <summary>
    /// Covers the trees listed on the character prefab. Call it after ResolveSkillTrees, since
    /// entries that do not exist yet are skipped.
    /// </summary>
    public void InitSkillAttackableTimes()
    {
        foreach (CharacterInfo.SkillTreeData skillTreeDataPrefab in CharacterGameData.PrefabCharacterInfo.SkillTreeList)
        {
            InitSkillAttackableTime( skillTreeDataPrefab );
        }
    }

    /// <summary>
    /// Ticks the timers of activated entries using scaled Time.deltaTime, not GetDeltaTime.
    /// </summary>
    public void UpdateSkillAttackableTimes()
    {
        if( UpdatingSkillCooltime == false )
        {
            return;
        }

        AssistStatus currentStatus = GetCurrentCharacterStatus();

        bool isUserCharacter = IsUserCharacter();
        foreach (CharacterOwnedSkill ownedSkill in OwnedSkills)
        {
            if(isUserCharacter==true)
            {
                if( (ownedSkill.SkillTreeDataPrefab.SkillAttachedType == SKILL_ATTACHED_TYPE.SKILL_ATTACHED_MAIN)
                 || ( ownedSkill.SkillTreeDataPrefab.SkillAttachedType == SKILL_ATTACHED_TYPE.SKILL_ATTACHED_ULTRA )
                 || ( ownedSkill.SkillTreeDataPrefab.SkillAttachedType == SKILL_ATTACHED_TYPE.SKILL_ATTACHED_SOCKET ))
                {
                    continue;
                }
            }

            // A cooltime ratio below 1 speeds the timer up. For example, 0.8 gives ×1.25, so a 5 s
            // cooldown fills in 4 s. A ratio of 0 falls back to normal speed instead of dividing
            // by zero.
            float cooltimeRatio = currentStatus.ToCooltimeRatio();

            float addingRatio = 1.0f;
            if( cooltimeRatio != 0.0f )
            {
                addingRatio = 1.0f / cooltimeRatio;
            }
            float addingTime = Time.deltaTime * addingRatio;
            if (ownedSkill.SkillIsActivated == true)
            {
                ownedSkill.AddAttackableTime( addingTime );
            }
        }

    }

    private void UpdateCharacterState()
    {
        StateManager.UpdateState();
    }

    /// <summary>
    /// Clears the combat timestamps so that the IsUnderAttack and IsAttacking queries report
    /// nothing recent.
    /// </summary>
    private void ClearAi()
    {
        LastMeleeDamageTime = 0;
        LastDamageTime = 0;
        LastAttackTime = 0;
    }

    public void InitializeForStagePart()
    {
        LastMeleeDamageTime = 0;
        LastDamageTime = 0;
        LastAttackTime = 0;
    }

    public GameObject GetLastAttackerToMe()
    {
        return LastAttackerToMe;
    }

    /// <summary>
    /// The null test also skips Skill objects that have been destroyed, because Unity's equality
    /// treats them as null.
    /// </summary>
    public Skill FindAttachedSkill( string skillName )
    {
        foreach( Skill item in AttachedSkills )
        {
            if( (item != null) && (item.name == skillName))
            {
                return item;
            }
        }

        return null;
    }

    public GameObject FindAvatarBaseGameObject()
    {
        if (AvatarBaseObject != null)
        {
            return AvatarBaseObject;
        }

        Transform child = gameObject.transform.Find( ChildAvatarBaseObjectName );
        if (child != null)
        {
            return child.gameObject;
        }
        return null;
    }

    /// <summary>
    /// Relies on AttachAvatar parenting the avatar before creating the effect bases, which makes
    /// the avatar child 0 of AvatarBase.
    /// </summary>
    public GameObject FindAvatarGameObject()
    {
        if (AvatarObject != null)
        {
            return AvatarObject;
        }

        Transform child = gameObject.transform.Find( ChildAvatarBaseObjectName );
        if ( (child != null) && (0 < child.gameObject.transform.childCount ))
        {
            // Used when the cached field is empty, for example in edit mode before AttachAvatar
            // has run in this session.
            Transform avatarPrefab = child.gameObject.transform.GetChild( 0 );
            if(avatarPrefab!=null)
            {
                return avatarPrefab.gameObject;
            }
        }
        return null;
    }

    public GameObject FindSkillTreeBaseGameObject()
    {
        Transform child = transform.Find( ChildSkillTreeBaseObjectName );
        if (child != null)
        {
            return child.gameObject;
        }
        return null;
    }

    /// <summary>
    /// Returns the cached base when set; otherwise it looks under AvatarBase by name.
    /// FindNoFlipEffectBase below follows the same pattern.
    /// </summary>
    public GameObject FindEffectBase()
    {
        if( EffectBaseObject != null )
        {
            return EffectBaseObject;
        }

        Transform avatarBaseTransform = gameObject.transform.Find( ChildAvatarBaseObjectName );
        if ( avatarBaseTransform != null )
        {
            Transform childTransform = avatarBaseTransform.Find( ChildEffectBaseObjectName );
            if( childTransform != null )
            {
                return childTransform.gameObject;
            }
        }

        return null;
    }

    public GameObject FindNoFlipEffectBase()
    {
        if( NoFlipEffectBaseObject != null )
        {
            return NoFlipEffectBaseObject;
        }

        Transform avatarBaseTransform = gameObject.transform.Find( ChildAvatarBaseObjectName );
        if( avatarBaseTransform != null )
        {
            Transform childTransform = avatarBaseTransform.Find( ChildNoFlipEffectBaseObjectName );
            if( childTransform != null )
            {
                return childTransform.gameObject;
            }
        }

        return null;
    }

    /// <summary>
    /// The hierarchy is character → AvatarBase → avatar → skill, because AttachSkill parents skills
    /// under the avatar. That puts the character three parents up, and a missing level returns
    /// null.
    /// </summary>
    public static Character FindCharacterFromSkill( GameObject skillGameObject )
    {
        if( skillGameObject.transform.parent == null )
        {
            return null;
        }

        if( skillGameObject.transform.parent.parent == null )
        {
            return null;
        }
        if( skillGameObject.transform.parent.parent.parent == null )
        {
            return null;
        }

        Character outputCharacter = GameObjectToCharacter( skillGameObject.transform.parent.parent.parent.gameObject );
        return outputCharacter;
    }

    /// <summary>
    /// A skill box is a direct child of a Skill object. If the parent has no Skill component, the
    /// result is null.
    /// </summary>
    public static Character FindCharacterFromSkillBox( GameObject skillBoxGameObject )
    {
        if( skillBoxGameObject.transform.parent == null )
        {
            return null;
        }

        Skill skill = skillBoxGameObject.transform.parent.GetComponent<Skill>();
        if( skill != null )
        {
                return FindCharacterFromSkill( skill.gameObject );
        }

        return null;
    }

    /// <summary>
    /// The hierarchy is character → AvatarBase → avatar, so the character is two parents up.
    /// </summary>
    public static Character FindCharacterFromAvatar( GameObject avatarGameObject )
    {
        if( avatarGameObject.transform.parent == null )
        {
            return null;
        }

        if( avatarGameObject.transform.parent.parent == null )
        {
            return null;
        }

        Character outputCharacter = GameObjectToCharacter( avatarGameObject.transform.parent.parent.gameObject );
        return outputCharacter;
    }

    /// <summary>
    /// The hierarchy is character → AvatarBase → EffectBase or NoFlipEffectBase → effect, so the
    /// character is three parents up.
    /// </summary>
    public static Character FindCharacterFromEffectObject( GameObject effectObject )
    {
        if (effectObject.transform.parent == null)
        {
            return null;
        }

        if (effectObject.transform.parent.parent == null)
        {
            return null;
        }

        if (effectObject.transform.parent.parent.parent == null)
        {
            return null;
        }

        Character outputCharacter = GameObjectToCharacter( effectObject.transform.parent.parent.parent.gameObject );
        return outputCharacter;
    }

    public static Skill FindSkillFromSkillBox( GameObject skillBoxGameObject )
    {
        if( skillBoxGameObject.transform.parent == null )
        {
            return null;
        }

        GameObject skillObject = skillBoxGameObject.transform.parent.gameObject;
        Skill outputSkill = skillObject.GetComponent<Skill>();

        return outputSkill;
    }

    public void SetFormationParentPrefab( GameObject formationParentPrefab)
    {
        FormationParentPrefab = formationParentPrefab;
    }

    public GameObject GetFormationParentPrefab()
    {
        return FormationParentPrefab;
    }

    public Vector3 GetParentFormationPoint()
    {
        if (FormationParentPrefab != null)
        {
            Vector3 basePosition = FormationParentPrefab.transform.position;
            return basePosition;
        }
        return Vector3.zero;
    }

    /// <summary>
    /// Places the character at its seat relative to the troop position. Without a seat nothing
    /// moves.
    /// </summary>
    public void LocateFormation(Vector3 troopFormationPosition, CharacterMovement.FLIP_TYPE flipType )
    {
        if ( FormationParentPrefab != null )
        {
            Vector3 parentFormationPoint = GetParentFormationPoint();
            // Mirrors the seat across x for a flipped troop. For example, a seat at x = 40 becomes
            // -40.
            if(flipType==CharacterMovement.FLIP_TYPE.FLIP_FLIPPED)
            {
                parentFormationPoint.x *= -1;
            }

            Vector3 pointToLocate = parentFormationPoint + troopFormationPosition;
            // Fliers take the prefab's flying height. Walkers are placed with their feet at
            // ShadowHeightFromBase and then raised to their center. For example, seat (-40, 0, 10)
            // plus troop (100, 0, 0) gives base (60, 5, 10), and with a gap of 30 at scale 1 the
            // center is (60, 35, 10).
            if( CharacterGameData.PrefabCharacterInfo.CharacterPhysicsType == CHARACTER_PHYSICS_TYPE.CHARACTER_PHYSICS_FLY )
            {
                pointToLocate.y = CharacterGameData.PrefabCharacterInfo.FlyingHeight;
            }
            else
            {
                pointToLocate.y = Character.ShadowHeightFromBase;
                pointToLocate = GetCharacterCenterPositionFromBasePosition( pointToLocate );
            }

            CharacterMovement.InstantCommand_LocateToPosition( this, pointToLocate, flipType );
        }
    }

    /// <summary>
    /// Subtracting (0, -gap·scale.y, 0) adds the scaled gap. For example, a gap of 30 at scale 2
    /// raises the base point by 60.
    /// </summary>
    public Vector3 GetCharacterCenterPositionFromBasePosition( Vector3 basePosition )
    {
        Vector3 center = basePosition - Vector3.Scale( this.gameObject.transform.lossyScale, new Vector3( 0, ( -AvatarBaseToCenter ), 0 ) );
        return center;
    }

    /// <summary>
    /// Inverse of GetCharacterCenterPositionFromBasePosition: the world position of the feet,
    /// computed from the current lossy scale.
    /// </summary>
    public Vector3 GetCharacterBasePosition()
    {
        Vector3 centerPosition = this.gameObject.transform.position;
        Vector3 calcVector = Vector3.Scale( this.gameObject.transform.lossyScale, new Vector3( 0, ( -AvatarBaseToCenter ), 0 ) );
        return centerPosition + calcVector;
    }

    private Vector3 GetTargetBasePosition( GameObject targetActor )
    {
        Character character = targetActor.GetComponent<Character>();
        Vector3 basePosition;
        if( character != null )
        {
            basePosition = character.GetCharacterBasePosition();
        }
        else
        {
            basePosition = targetActor.transform.position;
        }
        return basePosition;
    }

    public void SetFormationOrder(int formationOrder)
    {
        FormationOrder = formationOrder;
    }

    public int GetFormationOrder()
    {
        return FormationOrder;
    }

    public void SetFightingLine(float fightingLine)
    {
        FightingLine = fightingLine;
    }

    public float GetFightingLine()
    {
        return FightingLine;
    }

    public void SetFleeLine(float fleeLine)
    {
        FleeLine = fleeLine;
    }

    public float GetFleeLine()
    {
        return FleeLine;
    }

    /// <summary>
    /// A seat without a transform is ignored, and the previous seat, order and lines stay in place.
    /// </summary>
    public void SetSeatedInfo(CharactersToFormation.UserCharacterSeatedInfo seatedInfo )
    {
        if(seatedInfo.SeatedTransform == null )
        {
            return;
        }

        FormationParentPrefab = seatedInfo.SeatedTransform.gameObject;
        FormationOrder = seatedInfo.FormationOrder;
        FleeLine = seatedInfo.FleeLine;
        FightingLine = seatedInfo.FightingLine;
    }

    public void AiGoIdle()
    {
        CharacterState.CharacterStateParams characterStateParams = CharacterStateIdle.MakeStateParams();
        StateManager.ChangeState( characterStateParams );
    }


    /// <summary>
    /// Casting DateTime.Now.Ticks to uint keeps the low 32 bits of the tick count for the last
    /// parameter.
    /// </summary>
    public void AiGoSkill(Character targetCharacter, Vector3 targetLocatin, CharacterOwnedSkill targetOwnedSkill )
    {
        CharacterState.CharacterStateParams characterStateParams = CharacterStateSkill
                                                                   .MakeStateParams( targetCharacter, targetLocatin, targetOwnedSkill, false, false, (uint)DateTime.Now.Ticks );
        StateManager.ChangeState( characterStateParams );
    }

    public void AiGoDamage()
    {
        CharacterState.CharacterStateParams characterStateParams = CharacterStateDamage.MakeStateParams();
        StateManager.ChangeState( characterStateParams );
    }

    public void AiGoUserControl()
    {
        CharacterState.CharacterStateParams characterStateParams = CharacterStateMoveUserControl.MakeStateParams();
        StateManager.ChangeState( characterStateParams );
    }

    public void AttachAlllSupportObjects()
    {
        AttachAlllSupportObjects( false );
    }

    /// <summary>
    /// The order matters. The avatar comes first because everything after it finds the avatar
    /// object. The skill trees fill OwnedSkills before AttachSkills creates Skill objects, and
    /// skill animations are read from those Skills. The CharacterController added with the avatar
    /// is the collider that head and base anchors use for the HP bar and team glow.
    /// </summary>
    public void AttachAlllSupportObjects( bool attachAlllSkillsForEditor )
    {
        AttachAvatar( true );
        AttachCharacterStateManager();
        ResolveSkillTrees( attachAlllSkillsForEditor );
        AttachSkills( attachAlllSkillsForEditor );
        AttachSkillAnimations();
        AttachUsualAnimations();
        AddAnimnotifierToAvatar();
        AttachSortingLayer();
        AttachShadow();
        AttachHpBar();
        AttachTeamGlow();
    }

    /// <summary>
    /// Must run before AttachAvatar(bool) and AttachCharacterStateManager, since those read
    /// AvatarName and AiPrefab set here.
    /// </summary>
    public void ApplyCharacterInfo( CharacterInfo characterInfo )
    {
        AvatarName = characterInfo.AvatarName;
        AttackType = characterInfo.AttackType;
        CharacterPhysicsType = characterInfo.CharacterPhysicsType;
        FlyingHeight = characterInfo.FlyingHeight;
        CharacterIsMovable = characterInfo.CharacterIsMovable;
        AiPrefab = characterInfo.AiPrefab;

        CharacterGameData.CharacterInfoName = characterInfo.name;
        CharacterGameData.character_info_id = Rules.GetRules().characters_ids.FindCharacterInfoId( characterInfo.name );
        CharacterGameData.ExtendClientRedundantFields();
    }

    public void AttachCharacterEffectBase(GameObject avatarBaseObject)
    {
        GameObject effectBaseObject = new GameObject( ChildEffectBaseObjectName );
        effectBaseObject.transform.parent = avatarBaseObject.transform;
        effectBaseObject.transform.localPosition = new Vector3( 0, 0, 0 );
        effectBaseObject.transform.localRotation = Quaternion.identity;
        effectBaseObject.transform.localScale = Vector3.one;
        EffectBaseObject = effectBaseObject;
    }

    public void AttachCharacterNoFlipEffectBase( GameObject avatarBaseObject )
    {
        GameObject effectBaseObject = new GameObject( ChildNoFlipEffectBaseObjectName );
        effectBaseObject.transform.parent = avatarBaseObject.transform;
        effectBaseObject.transform.localPosition = new Vector3( 0, 0, 0 );
        effectBaseObject.transform.localRotation = Quaternion.identity;
        effectBaseObject.transform.localScale = Vector3.one;
        NoFlipEffectBaseObject = effectBaseObject;
    }

    /// <summary>
    /// Builds root → AvatarBase → avatar, with the effect bases under AvatarBase. The avatar's own
    /// CharacterController supplies the shape for a new one added on the root.
    /// </summary>
    public GameObject AttachAvatar(GameObject avatarObject, bool bUseAvatarCharacterController )
    {
        GameObject avatarBaseObject = new GameObject( ChildAvatarBaseObjectName );

        AvatarInfo avatarInfo = avatarObject.GetComponent<AvatarInfo>();

        AvatarBaseToCenter = avatarInfo.ComputeAvatarBaseToCenter();
        // Raises the root by the avatar's feet-to-center gap. AvatarBase is then placed at the new
        // root position, so the feet end up where the root originally stood.
        gameObject.transform.position += new Vector3( 0, AvatarBaseToCenter, 0 );
        avatarBaseObject.transform.position = transform.position;
        avatarBaseObject.transform.parent = transform;

        avatarObject.transform.parent = avatarBaseObject.transform;
        avatarObject.transform.localPosition = new Vector3( 0, 0, 0 );
        avatarObject.name = AvatarName;

        // The root's controller copies the avatar controller's shape when one exists. Otherwise it
        // keeps Unity's defaults.
        CharacterController characterController = gameObject.AddComponent<CharacterController>();
        CharacterController avatarCharacterController = avatarObject.GetComponent<CharacterController>();
        if( (avatarCharacterController != null) && characterController != null)
        {
            characterController.center = avatarCharacterController.center;
            characterController.height = avatarCharacterController.height;
            characterController.radius = avatarCharacterController.radius;
            characterController.slopeLimit = avatarCharacterController.slopeLimit;
            characterController.stepOffset = avatarCharacterController.stepOffset;
            characterController.isTrigger = avatarCharacterController.isTrigger;
        }
        // The copy above runs first, so destroying the avatar's controller keeps the shape on the
        // root. Unity's Destroy takes effect at the end of the frame.
        if (bUseAvatarCharacterController == true)
        {
            Destroy( avatarCharacterController );
            avatarCharacterController = null;
        }

        // An Animation component is ensured on the avatar so that later clip attachment and
        // playback have a target.
        CharacterAnimation = avatarObject.GetComponent<Animation>();
        if (CharacterAnimation == null)
        {
            CharacterAnimation = avatarObject.AddComponent<Animation>();
        }

        // Created after the avatar is parented, so the avatar stays child 0 of AvatarBase.
        AttachCharacterEffectBase( avatarBaseObject );
        AttachCharacterNoFlipEffectBase( avatarBaseObject );

        AvatarBaseObject = avatarBaseObject;
        AvatarObject = avatarObject;
        RefreshAvtarInfo();

        return avatarObject;
    }

    /// <summary>
    /// Spawns the prefab named AvatarName. It returns null when the factory or the prefab is
    /// missing, and nothing is attached in that case.
    /// </summary>
    public GameObject AttachAvatar(bool bUseAvatarCharacterController)
    {
        AvatarFactory factory = AvatarFactory.GetFactory();
        if (factory == null)
        {
            return null;
        }

        GameObject avatarObject = factory.CreatePrefab( AvatarName );
        if (avatarObject == null)
        {
            return null;
        }

        return AttachAvatar( avatarObject, bUseAvatarCharacterController );
    }

    /// <summary>
    /// A weapon id of 0 means no weapon. The weapon is looked up in the owner player's user data
    /// and applied to the avatar by its name id, after which the avatar is rebuilt.
    /// </summary>
    public void AttachAvatarWeapon()
    {
        if( CharacterGameData.weapon_id == 0ul )
        {
            return;
        }

        if( OwnerTroop == null )
        {
            return;
        }

        PlayerManager playerManager = GameInfo.GetPlayerManager();
        Player player = OwnerTroop.GetOwnerPlayer();
        DbWeapon dbWeapon = player.ClientUserData.DbWeaponList.FindWeapon( CharacterGameData.weapon_id );
        if( dbWeapon == null)
        {
            return;
        }

        string weaponNameId = dbWeapon.GetWeaponNameId();

        GameObject avatarObject = FindAvatarGameObject();
        AvatarInfo avatarInfo = avatarObject.GetComponent<AvatarInfo>();
        if( avatarInfo == null )
        {
            return;
        }

        avatarInfo.ChangeAvatarWeapon( weaponNameId, string.Empty, string.Empty );
        RefreshAvtarInfo();
        return;
    }

    /// <summary>
    /// Active in play mode only. The avatar is rebuilt for the level derived from the star level,
    /// and the shape scale for that level is taken, defaulting to 1 when the level has no shape.
    /// </summary>
    public void RefreshAvtarInfo()
    {
        if( AvatarObject == null )
        {
            return;
        }

        if( Application.isPlaying == true )
        {
            AvatarInfo avatarInfo = AvatarObject.GetComponent<AvatarInfo>();

            int avatarLevel = AvatarInfo.StarLevelToAvatarLevel( CharacterGameData.star_level );
            avatarInfo.MakeAvatar( avatarLevel );

            AvatarSpawningShapeScale = 1.0f;
            AvatarInfo.AvatarShape avatarShape = avatarInfo.FindAvatarShape( avatarLevel );
            if( avatarShape != null )
            {
                AvatarSpawningShapeScale = avatarShape.AvatarScale;
            }
        }
    }


    /// <summary>
    /// Until this succeeds, StateManager stays null and Update returns at its first check.
    /// </summary>
    public void AttachCharacterStateManager()
    {
        PrefabFactory prefaPrefabFactory = PrefabFactory.GetFactory();
        if (prefaPrefabFactory == null)
        {
            return;
        }

        GameObject characterStateManagerPrefab = prefaPrefabFactory.CreatePrefab( "CharacterStateManager" );
        if (characterStateManagerPrefab == null )
        {
            return;
        }

        characterStateManagerPrefab.name = "CharacterStateManager";
        
        // Parented while keeping its local transform, then linked back to this character. Terminal
        // states are gathered, the AI brain is created from AiPrefab, and the machine starts in
        // the None state.
        LocalTransformData.AttachKeepingLocal( characterStateManagerPrefab.transform, transform );
        StateManager = characterStateManagerPrefab.GetComponent<CharacterStateManager>();
        if(StateManager != null)
        {
            StateManager.OwnerCharacter = this;
            StateManager.GatherTerminalStates();
            StateManager.CreateAiBrain( AiPrefab );
            StateManager.ChangeState( CharacterStateNone.MakeStateParams() );
        }
    }

    /// <summary>
    /// Scans only the avatar's direct children, which is where AttachSkill places skills.
    /// </summary>
    public Skill FindAttachedSkill( GameObject avatarGameObject, string skillName )
    {
        foreach( Transform childTransform in avatarGameObject.transform )
        {
            Skill skill = childTransform.gameObject.GetComponent<Skill>();
            if (skill != null)
            {
                if(skill.name == skillName)
                {
                    return skill;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Links every owned entry to a Skill object. Safe to call again, as AddSkillTreeOnRealtime
    /// does: names already in AttachedSkills are reused, not duplicated.
    /// </summary>
    public void AttachSkills(bool attachAlllSkillsForEditor )
    {
        SkillFactory factory = SkillFactory.GetFactory();
        if (factory == null)
        {
            return;
        }

        GameObject avatarGameObject = FindAvatarGameObject();
        foreach ( CharacterOwnedSkill ownedSkill in OwnedSkills )
        {
            SkillTree attachedSkillTree = ownedSkill.SkillTreeDataPrefab.FindSkillTree();
            string skillName = ownedSkill.ChainSkillInfoPrefab.SkillName;
            // Socket-type trees get the character-specific name "Skill_" + short info name + "_" +
            // skill name, matching RawSkillName set in AddSkillTree.
            if(attachedSkillTree.IsSocketType==true)
            {
                skillName = "Skill_" + CharacterGameData.ShortCharacterInfoName + "_" + skillName;
            }

            // Entries with the same skill name share one Skill object, and only the prefab
            // reference is refreshed.
            Skill attachedSkill = AttachedSkills.Find( x => x.name == skillName );
            Skill skillPrefab = factory.FindSkill( skillName );
            if (attachedSkill != null)
            {
                ownedSkill.AttachedSkill = attachedSkill;
                ownedSkill.SkillPrefab = skillPrefab;
                continue;
            }

            // The new object is parented under the avatar and renamed to the resolved name, which
            // is what FindAttachedSkill and FindCharacterFromSkill rely on.
            GameObject skillGameObject = factory.CreatePrefab( skillName );
            Skill skill = skillGameObject.GetComponent<Skill>();
            if (skill != null)
            {
                AttachSkill( avatarGameObject, skillGameObject, skillName );
                AttachedSkills.Add( skill );
                ownedSkill.AttachedSkill = skill;
                ownedSkill.SkillPrefab = skillPrefab;
                skill.SetOwnerCharacter( this );
            }
        }
    }

    public bool AttachSkill( GameObject avatarGameObject, GameObject skillGameObject, string skillName )
    {
        if (avatarGameObject != null && skillGameObject != null )
        {
            skillGameObject.transform.parent = avatarGameObject.transform;
            skillGameObject.transform.localPosition = new Vector3( 0, 0, 0 );
            skillGameObject.name = skillName;

            return true;
        }
        return false;
    }

    /// <summary>
    /// Registers the passive tree under the skill tree base and resolves its active passive skill
    /// from the current character level.
    /// </summary>
    public bool AttachPassiveSkillTree(GameObject skillTreeBaseObject, GameObject avatarGameObject, GameObject passiveSkillTreeGameObject )
    {
        if ( passiveSkillTreeGameObject == null)
        {
            return false;
        }

        PassiveSkillTree passiveSkillTree = passiveSkillTreeGameObject.GetComponent<PassiveSkillTree>();
        PassiveSkillTrees.Add( passiveSkillTree );
        passiveSkillTreeGameObject.transform.parent = skillTreeBaseObject.transform;

        passiveSkillTree.ResolveActivatedPassiveSkill( CharacterGameData.char_level );

        return true;
    }


    /// <summary>
    /// Runtime path for adding a tree: add the entries, create any new Skill objects, add their
    /// animation clips, then restore the sorted order that FindSkillToAttack relies on.
    /// </summary>
    public void AddSkillTreeOnRealtime( CharacterInfo.SkillTreeData dynamicSkillTreeData, int skillLevel )
    {
        AddSkillTree( dynamicSkillTreeData, skillLevel );
        AttachSkills( false );
        AttachSkillAnimations();
        SortOwnedSkilles();
    }

    public void AddSkillTreeOnRealtime( string skillTreeName, SKILL_ATTACHED_TYPE skillAttachedType, int skillUsingOrder, int skillLevel )
    {
        CharacterInfo.SkillTreeData skillData = new CharacterInfo.SkillTreeData();
        skillData.SkillTreeName = skillTreeName;
        skillData.SkillAttachedType = skillAttachedType;
        skillData.SkillUsingOrder = skillUsingOrder;

        AddSkillTreeOnRealtime( skillData, skillLevel );
    }

    /// <summary>
    /// Matches against the SkillTree object's name, not the SkillTreeData name, and returns the
    /// first owner found.
    /// </summary>
    public SkillTree FindCharacterOnwedSkillTree( string skillTreeName )
    {
        CharacterOwnedSkill ownedSkill = OwnedSkills.Find( x => x.SkillTreeDataPrefab.FindSkillTree().name == skillTreeName );
        if (ownedSkill == null)
        {
            return null;
        }

        SkillTree skillTree = ownedSkill.SkillTreeDataPrefab.FindSkillTree();
        return skillTree;
    }

    public CharacterOwnedSkill FindCharacterOnwedSkill( string skillTreeName, int chainCount )
    {
        CharacterOwnedSkill ownedSkill = OwnedSkills.Find( x => (x.SkillTreeDataPrefab.FindSkillTree().name == skillTreeName)
                                                         && (x.ChainSkillInfoPrefab.ChainCount==chainCount) );
        return ownedSkill;
    }

    public List<CharacterOwnedSkill> FindCharacterOnwedSkills(SKILL_ATTACHED_TYPE skillAttachedType)
    {
        return OwnedSkills.FindAll( x => x.SkillTreeDataPrefab.SkillAttachedType == skillAttachedType );
    }

    public CharacterOwnedSkill FindCharacterOnwedSkill( SKILL_ATTACHED_TYPE skillAttachedType )
    {
        return OwnedSkills.Find( x => x.SkillTreeDataPrefab.SkillAttachedType == skillAttachedType);
    }

    private SkillTree.SkillTreeLevelInfo FindSkillTreeLevelInfoFromSkillTree( CharacterInfo.SkillTreeData skillTreeDataPrefab, int skillLevel )
    {
        SkillTree skillTree = skillTreeDataPrefab.FindSkillTree();
        if( skillTree == null)
        {
            Debug.Log( "have no skill tree data: " + skillTreeDataPrefab.SkillTreeName );
            return null;
        }

        SkillTree.SkillTreeLevelInfo skillTreeLevelInfo = skillTree.GetSkillTreeLevelInfo( skillLevel );
        return skillTreeLevelInfo;
    }

    /// <summary>
    /// Adds one activated entry per chain skill at the given level. For example, a level with
    /// chains 1, 2 and 3 adds three entries.
    /// </summary>
    public void AddSkillTree( CharacterInfo.SkillTreeData skillTreeDataPrefab, int skillLevel )
    {
        // Duplicate guard: a tree counts as already added when an entry with chain count 1 from a
        // tree of this name exists.
        CharacterOwnedSkill ownedSkillTree = FindCharacterOnwedSkill( skillTreeDataPrefab.SkillTreeName, 1 );
        if (ownedSkillTree != null)
        {
            return;
        }

        SkillTree.SkillTreeLevelInfo skillTreeLevelInfo = FindSkillTreeLevelInfoFromSkillTree( skillTreeDataPrefab, skillLevel );
        if (skillTreeLevelInfo == null )
        {
            return;
        }

        // Each entry points to the shared level info and its own chain skill info. Gauges start at
        // 0 unless the tree is ready on start.
        for ( int chainSkilllIndex = 0; chainSkilllIndex < skillTreeLevelInfo.ChainSkills.Count; chainSkilllIndex++)
        {
            CharacterOwnedSkill ownedSkill = new CharacterOwnedSkill();
            ownedSkill.SkillIsActivated = true;
            ownedSkill.ActiveSkillTreeLevel = skillLevel;
            ownedSkill.AttackableTime = 0;
            ownedSkill.AttackPoint = 0;

            ownedSkill.SkillTreeDataPrefab = skillTreeDataPrefab;
            ownedSkill.SkillTreeLevelInfoPrefab = skillTreeLevelInfo;
            ownedSkill.ChainSkillInfoPrefab = skillTreeLevelInfo.ChainSkills[chainSkilllIndex];

            if (skillTreeDataPrefab.FindSkillTree().IsSocketType == true)
            {
                ownedSkill.RawSkillName = "Skill_" + CharacterGameData.ShortCharacterInfoName + "_" + ownedSkill.ChainSkillInfoPrefab.SkillName;
            }
            else
            {
                ownedSkill.RawSkillName = ownedSkill.ChainSkillInfoPrefab.SkillName;
            }

            // Without CooltimeOnStarting, the timer starts full, so the skill is usable at once.
            if (skillTreeDataPrefab.CooltimeOnStarting == false)
            {
                ownedSkill.AttackableTime = ownedSkill.ChainSkillInfoPrefab.SkillCoolTime;
            }
            OwnedSkills.Add( ownedSkill );
        }
    }

    /// <summary>
    /// Editor path that adds every chain skill of every level. The entries are left unactivated, at
    /// level 0, with empty gauges.
    /// </summary>
    public void AddAllSkillsWithIgnoreLevel( CharacterInfo.SkillTreeData skillTreeDataPrefab )
    {
        CharacterOwnedSkill ownedSkillTree = FindCharacterOnwedSkill( skillTreeDataPrefab.SkillTreeName, 1 );
        if (ownedSkillTree != null)
        {
            return;
        }

        SKILL_ATTACHED_TYPE skillType = skillTreeDataPrefab.SkillAttachedType;
        USER_SKILL_TREE_TYPE userSkillType = CharacterInfo.SkillAttachedTypeToUserSkillTreeType( skillType );

        SkillTree skillTree = skillTreeDataPrefab.FindSkillTree();
        for (int skillLevelIndex = 0; skillLevelIndex < skillTree.SkillTreeLevelList.Count; skillLevelIndex++)
        {
            for( int chainSkillIndex = 0; chainSkillIndex < skillTree.SkillTreeLevelList[skillLevelIndex].ChainSkills.Count; chainSkillIndex++)
            {
                // Skips a chain skill whose name any owned entry already uses, even one from
                // another tree.
                if(OwnedSkills.Find(x => x.ChainSkillInfoPrefab.SkillName == skillTree.SkillTreeLevelList[skillLevelIndex].ChainSkills[chainSkillIndex].SkillName) != null)
                {
                    continue;
                }

                CharacterOwnedSkill ownedSkill = new CharacterOwnedSkill();
                ownedSkill.ActiveSkillTreeLevel = 0;
                ownedSkill.AttackableTime = 0;
                ownedSkill.AttackPoint = 0;

                ownedSkill.SkillTreeDataPrefab = skillTreeDataPrefab;
                ownedSkill.SkillTreeLevelInfoPrefab = skillTree.SkillTreeLevelList[skillLevelIndex];
                ownedSkill.ChainSkillInfoPrefab = skillTree.SkillTreeLevelList[skillLevelIndex].ChainSkills[chainSkillIndex];

                if (skillTreeDataPrefab.FindSkillTree().IsSocketType == true)
                {
                    ownedSkill.RawSkillName = "Skill_" + CharacterGameData.ShortCharacterInfoName + "_" + ownedSkill.ChainSkillInfoPrefab.SkillName;
                }
                else
                {
                    ownedSkill.RawSkillName = ownedSkill.ChainSkillInfoPrefab.SkillName;
                }

                OwnedSkills.Add( ownedSkill );
            }
        }
    }

    /// <summary>
    /// Ascending by SkillUsingOrder, then by ChainCount. For example, (order 2, chain 1), (1, 3)
    /// and (1, 1) sort to (1, 1), (1, 3), (2, 1).
    /// </summary>
    int OwnedSkillSorter(CharacterOwnedSkill a, CharacterOwnedSkill b)
    {
        int comp = a.SkillTreeDataPrefab.SkillUsingOrder - b.SkillTreeDataPrefab.SkillUsingOrder;
        if( comp != 0 )
        {
            return comp;
        }

        return a.ChainSkillInfoPrefab.ChainCount - b.ChainSkillInfoPrefab.ChainCount;
    }

    /// <summary>
    /// List.Sort is not stable, so entries with equal order and chain count may swap.
    /// </summary>
    public void SortOwnedSkilles()
    {
        OwnedSkills.Sort( (x, y) => (OwnedSkillSorter(x, y)) );
    }

    /// <summary>
    /// Main uses main_skill_level, raised to at least 1. Socket uses socket_skill_level, except for
    /// creatures, which take 1. Every other type takes 1.
    /// </summary>
    public int GetSkillLevel( CharacterInfo.SkillTreeData skillTreeDataPrefab )
    {
        int skillLevel = 1;
        if ( skillTreeDataPrefab.SkillAttachedType == SKILL_ATTACHED_TYPE.SKILL_ATTACHED_MAIN )
        {
            skillLevel = CharacterGameData.main_skill_level;

            if(skillLevel < 1)
            {
                skillLevel = 1;
            }
        }
        else if ( skillTreeDataPrefab.SkillAttachedType == SKILL_ATTACHED_TYPE.SKILL_ATTACHED_SOCKET )
        {
            skillLevel = CharacterGameData.socket_skill_level;

            if(CharacterGameData.PrefabCharacterInfo.DefaultRoleType == ROLE_TYPE.ROLE_CREATURE)
            {
                skillLevel = 1; // creature default socket skill level is 1. ( unregarded to gamedata )
            }
        }
        return skillLevel;
    }

    /// <summary>
    /// Fills OwnedSkills for this character and finishes by sorting.
    /// </summary>
    public void ResolveSkillTrees( bool attachAlllSkillsForEditor )
    {
        bool isAddedDynamicSocketSkill = false;

        // With a socket_skill_id, the dynamic socket tree is added and attached right away, and
        // the prefab's own socket trees are skipped in the loop below.
        if(string.IsNullOrEmpty( CharacterGameData.socket_skill_id ) == false )
        {
            CharacterInfo.SkillTreeData dynamicSocketSkillTreeData = CharacterInfo.CreateDynamicSocketSkillTreeData( CharacterGameData.SocketSkillTreeName );
            int dynamicSocketSkillLevel = GetSkillLevel( dynamicSocketSkillTreeData );
            AddSkillTreeOnRealtime( dynamicSocketSkillTreeData, dynamicSocketSkillLevel );
            isAddedDynamicSocketSkill = true;
        }

        foreach (CharacterInfo.SkillTreeData skillTreeDataPrefab in CharacterGameData.PrefabCharacterInfo.SkillTreeList)
        {
            if(attachAlllSkillsForEditor == true)
            {
                AddAllSkillsWithIgnoreLevel( skillTreeDataPrefab );
            }
            else
            {
                if( (isAddedDynamicSocketSkill == true)
                  &&( skillTreeDataPrefab.SkillAttachedType == SKILL_ATTACHED_TYPE.SKILL_ATTACHED_SOCKET))
                {
                    continue;
                }

                int skillLevel = GetSkillLevel( skillTreeDataPrefab );
                AddSkillTree( skillTreeDataPrefab, skillLevel );
            }
        }

        // Editor only: also adds every socket-type tree for this class whose base star level is
        // within the character's maximum star level.
        if(attachAlllSkillsForEditor == true)
        {
            SkillTreeFactory socketTypeSkillTreeFactory = SkillTreeFactory.GetFactory();
            List<PrefabInfo> socketTypeSkillTreeList = socketTypeSkillTreeFactory.LoadAll();
            foreach( PrefabInfo socketSkillTerePrefabInfo in socketTypeSkillTreeList )
            {
                if( socketSkillTerePrefabInfo.Prefab == null )
                {
                    continue;
                }

                SkillTree socketTypeSkillTree = socketSkillTerePrefabInfo.Prefab.GetComponent<SkillTree>();

                if( socketTypeSkillTree.IsSocketType == false )
                {
                    continue;
                }
                if( socketTypeSkillTree.SocketTypeCondition.ClassType != CharacterGameData.PrefabCharacterInfo.ClassType )
                {
                    continue;
                }

                int minStartLevel;
                int maxStartLevel;
                CharacterGameData.PrefabCharacterInfo.GetMinMaxStarLevel( out minStartLevel, out maxStartLevel );
                // A tree needing 5 stars is skipped for a character whose maximum star level is 4.
                if( maxStartLevel < socketTypeSkillTree.SocketTypeCondition.BaseStarLevel )
                {
                    continue;
                }

                CharacterInfo.SkillTreeData dynamicSocketSkillTreeData = CharacterInfo.CreateDynamicSocketSkillTreeData( socketTypeSkillTree.name );
                AddAllSkillsWithIgnoreLevel( dynamicSocketSkillTreeData );
            }
        }

        SortOwnedSkilles();
    }

    /// <summary>
    /// Ensures an Animation component. A non-null clip is registered under the given name with the
    /// given wrap mode, and a null clip adds nothing.
    /// </summary>
    public void AttachAnimationClip( GameObject avatarGameObject, AnimationClip animationClip, string skillName, WrapMode wrapMode )
    {
        Animation avatarAnimation = avatarGameObject.GetComponent<Animation>();
        if( avatarAnimation == null )
        {
            avatarAnimation = avatarGameObject.AddComponent<Animation>();
        }

        if( animationClip != null )
        {
            if( avatarAnimation != null )
            {
                avatarAnimation.AddClip( animationClip, skillName );
            }

            AnimationState animationState = avatarAnimation[skillName];
            if( animationState != null )
            {
                animationState.wrapMode = wrapMode;
            }
        }
    }

    /// <summary>
    /// Skill clips use ClampForever, which holds the last frame instead of looping.
    /// </summary>
    public void AttachSkillAnimations()
    {
        SkillAnimationFactory factory = SkillAnimationFactory.GetFactory();
        if (factory == null)
        {
            return;
        }

        GameObject avatarGameObject = FindAvatarGameObject();
        foreach( Skill skill in AttachedSkills)
        {
            List<string> skillAnimationNames = skill.FindAllAnimationNames();
            foreach ( string skillAnimationName in skillAnimationNames)
            {
                AnimationClip skillAnimationClip = factory.FindAnimationClip( skillAnimationName );
                if( skillAnimationClip != null )
                {
                    AttachAnimationClip( avatarGameObject, skillAnimationClip, skillAnimationName, WrapMode.ClampForever );
                }
            }
        }
    }
    /// <summary>
    /// Tries, in order, the explicit ClipName, then "&lt;info name&gt;_&lt;Name&gt;", then
    /// "&lt;avatar name&gt;_&lt;Name&gt;", then the bare Name. The first clip found is registered
    /// under Name, so states call it by the generic name.
    /// </summary>
    public void AttachUsualAnimations()
    {
        UsualAnimationFactory factory = UsualAnimationFactory.GetFactory();
        if (factory == null)
        {
            return;
        }

        GameObject avatarGameObject = FindAvatarGameObject();
        foreach (CharacterInfo.UsualAnimation usualAnimation in CharacterGameData.PrefabCharacterInfo.UsualAnimations)
        {
            string nameInCharacterInfoPrefab = usualAnimation.Name;
            AnimationClip foundAnimationClip = null;

            if(usualAnimation.ClipName != string.Empty )
            {
                foundAnimationClip = factory.FindAnimationClip( usualAnimation.ClipName );
            }

            if( foundAnimationClip == null)
            {
                string findingCharacterandAni = CharacterGameData.CharacterInfoName + "_" + nameInCharacterInfoPrefab;
                foundAnimationClip = factory.FindAnimationClip( findingCharacterandAni );
            }
            if( foundAnimationClip == null )
            {
                string findingCharacterandAni = AvatarName + "_" + nameInCharacterInfoPrefab;
                foundAnimationClip = factory.FindAnimationClip( findingCharacterandAni );
            }
            if ( foundAnimationClip == null )
            {
                string findingAni = nameInCharacterInfoPrefab;
                foundAnimationClip = factory.FindAnimationClip( findingAni );
            }

            if( foundAnimationClip != null )
            {
                AttachAnimationClip( avatarGameObject, foundAnimationClip, nameInCharacterInfoPrefab, GetUnusualAnimationWrapMode( nameInCharacterInfoPrefab ) );
            }
        }
    }

    /// <summary>
    /// The listed one-shot animations hold their last frame. Every other usual animation loops.
    /// </summary>
    private WrapMode GetUnusualAnimationWrapMode( string unualAnimationName )
    {
        if( unualAnimationName=="Damage" || unualAnimationName=="Death" ||
            unualAnimationName == "Destroy" || unualAnimationName == "Failed" || unualAnimationName == "Success")
        {
            return WrapMode.ClampForever;
        }
        return WrapMode.Loop;
    }

    public void AddAnimnotifierToAvatar()
    {
        GameObject avatarGameObject = FindAvatarGameObject();
        CharacterAnimNotifier animNotifier = avatarGameObject.AddComponent<CharacterAnimNotifier>();
    }

    public void AttachSortingLayer()
    {
        SortingLayer sortLayer = this.gameObject.AddComponent<SortingLayer>();
        sortLayer.SetAsCharacterSortingLayer( true );
    }

    /// <summary>
    /// Created only when the avatar defines a shadow prefab.
    /// </summary>
    public void AttachShadow()
    {
        GameObject avatarGameObject = FindAvatarGameObject();

        if(avatarGameObject != null)
        {
            AvatarInfo foundAvatarInfo = avatarGameObject.GetComponent<AvatarInfo>();
            if( foundAvatarInfo != null && foundAvatarInfo.ShadowGameObject != null )
            {
                ShadowBaseObject = new GameObject( ChildShadowBaseObjectName );
                if( ShadowBaseObject != null )
                {
                    ShadowBaseObject.transform.parent = transform;
                    // Places the shadow ShadowHeightFromBase above the feet. UpdateShadow later
                    // moves it in world space.
                    ShadowBaseObject.transform.localPosition = new Vector3( 0, (-AvatarBaseToCenter) + Character.ShadowHeightFromBase, 0 );

                    ShadowObject = Instantiate( foundAvatarInfo.ShadowGameObject );
                    ShadowObject.name = ChildShadowObjectName;
                    if(ShadowObject != null)
                    {
                        ShadowObject.transform.parent = ShadowBaseObject.transform;
                        ShadowObject.transform.localPosition = Vector3.zero;

                        AvatarShadow avatarShadow = ShadowObject.GetComponent<AvatarShadow>();
                        if(avatarShadow != null)
                        {
                            avatarShadow.LinkBodyObject( avatarGameObject );
                        }
                    }
                }
            }
        }
    }

    public void AttachSpeechBubble()
    {
        GameWorldPrefabFactory factory = GameWorldPrefabFactory.GetFactory();
        GameObject speechBubblePrefab = factory.CreatePrefab( "CharacterSpeechBubble" );
        speechBubblePrefab.name = "CharacterSpeechBubble";
        Vector3 anchorPosition = GetCharacterAnchorPosition( CHARACTER_ANCHOR_POSITION_TYPE.CHARACTER_ANCHOR_HEAD );
        AttachNoFlipEffectObject( speechBubblePrefab, anchorPosition );
    }

    /// <summary>
    /// The bubble is created lazily on first use and found again by name under NoFlipEffectBase, so
    /// it is not mirrored when the character flips. SpeakTalkText works the same way with its own
    /// bubble.
    /// </summary>
    public void SpeakSkillName( string skillText )
    {
        GameObject speechBubbleObject = FindNoFlipEffectObject( "CharacterSpeechBubble" );
        if(speechBubbleObject == null)
        {
            AttachSpeechBubble();
            speechBubbleObject = FindNoFlipEffectObject( "CharacterSpeechBubble" );
            if(speechBubbleObject == null)
            {
                return;
            }
        }

        CharacterSpeechBubble speechBubble = speechBubbleObject.GetComponent<CharacterSpeechBubble>();
        if(speechBubble == null)
        {
            return;
        }

        speechBubble.OwnerCharacter = this;
        speechBubble.StartBubbleSpeech( skillText );
    }


    public void AttachTalkBubble()
    {
        GameWorldPrefabFactory factory = GameWorldPrefabFactory.GetFactory();
        GameObject speechBubblePrefab = factory.CreatePrefab( "CharacterTalkBubble" );
        speechBubblePrefab.name = "CharacterTalkBubble";
        Vector3 anchorPosition = GetCharacterAnchorPosition( CHARACTER_ANCHOR_POSITION_TYPE.CHARACTER_ANCHOR_HEAD );
        AttachNoFlipEffectObject( speechBubblePrefab, anchorPosition );
    }

    public void SpeakTalkText( string talkText )
    {
        GameObject talkBubbleObject = FindNoFlipEffectObject( "CharacterTalkBubble" );
        if( talkBubbleObject == null )
        {
            AttachTalkBubble();
            talkBubbleObject = FindNoFlipEffectObject( "CharacterTalkBubble" );
            if( talkBubbleObject == null )
            {
                return;
            }
        }

        CharacterSpeechBubble talkBubble = talkBubbleObject.GetComponent<CharacterSpeechBubble>();
        if( talkBubble == null )
        {
            return;
        }

        talkBubble.OwnerCharacter = this;
        talkBubble.StartBubbleSpeech( talkText );
    }

    public GameObject GetShadowBaseObject()
    {
        return ShadowBaseObject;
    }

    public AssistStatus GetBaseStatus()
    {
        return BaseStatus;
    }

    /// <summary>
    /// Order: current base stats plus spell stats (Hp excluded), plus the instant spell HP pool,
    /// then ResolveHpPwSpeed, then item buffs. For example, Pw 100 with PowerRatio 1.2 gives 120,
    /// and Defense 10 adds 10 to both Pd and Md. The shared cache object is returned and
    /// overwritten by the next call.
    /// </summary>
    public AssistStatus GetCurrentCharacterStatus()
    {
        CachedCurrentStatus.Assign( CurrentBaseStatus );
        CachedCurrentStatus.PlusExceptHp( CharacterSpellStatus );

        CachedCurrentStatus.Hp += CurrentInstantSpellHp;
        CachedCurrentStatus.ResolveHpPwSpeed();

        CachedCurrentStatus.Pw *= PassiveItemBuff.PowerRatio;
        CachedCurrentStatus.Pd += PassiveItemBuff.Defense;
        CachedCurrentStatus.Md += PassiveItemBuff.Defense;
        
        return CachedCurrentStatus;
    }

    /// <summary>
    /// Split into the base pool and the instant pool so that ChangeCurrentHpFromRemotedHp can set
    /// both on a remote copy.
    /// </summary>
    public void GetCurrentHp(out float currentBaseHp, out float currentInstantSpellHp)
    {
        currentBaseHp = CurrentBaseStatus.Hp;
        currentInstantSpellHp = CurrentInstantSpellHp;
    }

    public void ChangeCurrentHpFromRemotedHp(float remotedCurrentBaseHp, float remotedCurrentInstantSpellHp)
    {
        CurrentBaseStatus.Hp = remotedCurrentBaseHp;
        CurrentInstantSpellHp = remotedCurrentInstantSpellHp;
    }

    /// <summary>
    /// Sets the base stats and resets live HP to full through the ShallowCopy. AddCurrentHp treats
    /// BaseStatus.Hp as the ceiling.
    /// </summary>
    public void ApplyBaseStatus(float health, float attackPower, float speed)
    {
        BaseStatus.Clear();
        BaseStatus.Hp = health;
        BaseStatus.Pw = attackPower;
        BaseStatus.Speed = speed;
        CurrentBaseStatus = BaseStatus.ShallowCopy();
    }

    public void ApplyLevel(int characterStarLevel, int characterLevel)
    {
        CharacterGameData.star_level = characterStarLevel;
        CharacterGameData.char_level = characterLevel;

        ResolveLevelToAbility();
    }

    /// <summary>
    /// Rebuilds base stats from the level data and the optional owner user data (null without a
    /// troop or player), then resets live stats to the new maximum.
    /// </summary>
    public void ResolveLevelToAbility()
    {
        if(CharacterGameData.PrefabCharacterInfo == null )
        {
            return;
        }

        UserData ownerUserData = null;
        PlayerManager playerManager = GameInfo.GetPlayerManager();
        if ( OwnerTroop != null )
        {
            Player ownerPlayer = OwnerTroop.GetOwnerPlayer();
            if( ownerPlayer != null)
            {
                ownerUserData = ownerPlayer.ClientUserData;
            }
        }

        StateCalculator.ResolveCharacterStatus( ownerUserData, CharacterGameData, HpRefactor, PwRefactor, BaseStatus );
        CurrentBaseStatus = BaseStatus.ShallowCopy();
    }

    public void SetEquippedPassiveItems(List<Item> passiveItems)
    {
        EquippedPassiveItems = passiveItems;
    }

    /// <summary>
    /// Items of the same class merge into one potion by adding their counts. A new class creates a
    /// potion with the item's cooldown.
    /// </summary>
    public void AddActiveItems(Item_Active item, int itemCount)
    {
        string itemClass = item.GetItemClassType();
        if( EquippedActiveItemPotions == null )
        {
            EquippedActiveItemPotions = new List<InGameActivePotion>();
        }


        int foundIndex = EquippedActiveItemPotions.FindIndex( x => x.ActiveItem.GetItemClassType() == itemClass );
        if(foundIndex != -1) // already found
        {
            EquippedActiveItemPotions[foundIndex].ItemCount += itemCount;

            return;
        }
        else
        {
            InGameActivePotion activePotion = new InGameActivePotion();
            activePotion.InitPotion( item, item.CoolTime, itemCount );
            EquippedActiveItemPotions.Add( activePotion );
        }

    }

    public List<InGameActivePotion> GetActivePotions()
    {
        return EquippedActiveItemPotions;
    }

    public ItemBuff GetPassiveItemBuff()
    {
        return PassiveItemBuff;
    }

    /// <summary>
    /// Rebuilds the buff from defaults, matching items by GameObject name. A later item of the same
    /// kind overwrites an earlier one rather than stacking. For example, CooltimeDecRatio 0.2 gives
    /// CooltimeRatio 0.8.
    /// </summary>
    private void ResolveEquippedPassiveItems()
    {
        PassiveItemBuff = new ItemBuff();
        PassiveItemBuff.CooltimeRatio = 1.0f;
        PassiveItemBuff.Defense = 0;
        PassiveItemBuff.PowerRatio = 1.0f;
        PassiveItemBuff.ExpRatio = 1.0f;

        if(EquippedPassiveItems == null)
        {
            return;
        }

        if( EquippedPassiveItems.Count <= 0 )
        {
            return;
        }

        foreach( Item item in EquippedPassiveItems )
        {
            if(item.gameObject.name == "Item_PassiveArmor")
            {
                Item_PassiveArmor itemObject = (Item_PassiveArmor)item;
                PassiveItemBuff.Defense = itemObject.Defense;
            }

            if(item.gameObject.name == "Item_PassiveCooltime")
            {
                Item_PassiveCooltime itemObject = (Item_PassiveCooltime)item;
                PassiveItemBuff.CooltimeRatio = 1.0f - itemObject.CooltimeDecRatio;
            }

            if(item.gameObject.name == "Item_PassiveExp")
            {
                Item_PassiveExp itemObject = (Item_PassiveExp)item;
                PassiveItemBuff.ExpRatio = 1.0f + itemObject.ExpIncRatio;
            }

            if(item.gameObject.name == "Item_PassivePower")
            {
                Item_PassivePower itemObject = (Item_PassivePower)item;
                PassiveItemBuff.PowerRatio = 1.0f + itemObject.PowerIncRatio;
            }
        }
    }

    /// <summary>
    /// Returns the HP actually changed: negative for damage, 0 for a remote character or a zero
    /// diff.
    /// </summary>
    public float AddCurrentHp(float diffHp)
    {
        if( IsRemoteCharacter() )
        {
            return 0.0f; // remote character's hp will be set from remote change packet
        }

        if(diffHp == 0)
        {
            return 0.0f;
        }

        float realChangedHp = 0;
        if ( 0 < diffHp )
        {
            // Healing fills only the base pool, capped at BaseStatus.Hp. For example, 90/100
            // healed by 20 ends at 100 and returns 10.
            float addedHp = Mathf.Min( BaseStatus.Hp, CurrentBaseStatus.Hp + diffHp );
            realChangedHp = addedHp - CurrentBaseStatus.Hp;
            CurrentBaseStatus.Hp = addedHp;
        }
        else if ( diffHp < 0 )
        {
            // Damage drains the instant spell pool first.
            float changedSpellHp = Mathf.Max( 0.0f, CurrentInstantSpellHp + diffHp );
            realChangedHp = changedSpellHp - CurrentInstantSpellHp;
            CurrentInstantSpellHp = changedSpellHp;

            // if not all killed, substract base hp
            if ( diffHp < realChangedHp)
            {
                // Example: pool 30, base 100, diff -50. The pool goes to 0 (change -30), the
                // remaining -20 takes base to 80, and -50 is returned.
                float reDiffHp = -( realChangedHp - diffHp );
                float changedBaseHp = Mathf.Max( 0.0f, CurrentBaseStatus.Hp + reDiffHp );
                realChangedHp += changedBaseHp - CurrentBaseStatus.Hp;
                CurrentBaseStatus.Hp = changedBaseHp;
            }

            // Damage is relayed to other clients when a multiplayer game exists. Healing is not
            // relayed here.
            MultiplayGame multiplayGame = MultiplayGame.GetMultiplayGame();
            if (multiplayGame != null )
            {
                multiplayGame.SendRelay_HpPackets(this);
            }
        }
        return realChangedHp;
    }

    /// <summary>
    /// The pool is floored at 0, and UpdateCharacterSpellStatus caps it from above each frame.
    /// </summary>
    public void AddInstantSpellHp(int hp)
    {
        CurrentInstantSpellHp += hp;
        if (CurrentInstantSpellHp < 0)
        {
            CurrentInstantSpellHp = 0;
        }
    }

    public bool IsFullCharacterLevel()
    {
        return IsFullCharacterLevel( CharacterGameData.star_level, CharacterGameData.char_level );
    }

    /// <summary>
    /// The level cap is star level × 10. For example, star 3 caps at level 30, so level 30 reports
    /// full.
    /// </summary>
    public static bool IsFullCharacterLevel( int characterStarLevel, int characterLevel )
    {
        if ( (characterStarLevel*10) <= characterLevel )
        {
            return true;
        }
        return false;
    }

    public void AddExperience(int addingExperience)
    {
        CharacterGameData.char_acc_exp += addingExperience;
    }

    private void ThinkStateAi()
    {
    }

    public bool IsUnmovableAiPattern()
    {
        CharacterState characterState = StateManager.GetCurrentState();
        if (characterState != null)
        {
            CHARACTER_AI_PATTERN aiPattern = characterState.GetAiPattern();
            if (aiPattern == CHARACTER_AI_PATTERN.AI_GRABBED)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Main skills are never auto-played. Socket skills are auto-played except under MANUAL_PUZZLE
    /// control.
    /// </summary>
    private bool CanBeAutoPlayingSkill(CharacterOwnedSkill ownedSkill)
    {
        SKILL_ATTACHED_TYPE skillAttachedType = ownedSkill.SkillTreeDataPrefab.SkillAttachedType;
        if( skillAttachedType == SKILL_ATTACHED_TYPE.SKILL_ATTACHED_MAIN )
        {
            return false;
        }

        if( IsCharacterAutoPlay() == false && skillAttachedType == SKILL_ATTACHED_TYPE.SKILL_ATTACHED_SOCKET )
        {
            return false;
        }

        return true;
    }

    private void ClearAttachedSkillsChecked()
    {
        foreach( Skill attachedSkill in AttachedSkills)
        {
            attachedSkill.SetAttachedSkillIsChecked( false );
        }
    }

    /// <summary>
    /// Returns the first sorted entry that is activated, auto-playable, ready, attached, unchecked
    /// and matches the trigger, together with a target within its X range. Null means no skill
    /// fits.
    /// </summary>
    public CharacterOwnedSkill FindSkillToAttack(SKILL_TRIGGER_TYPE triggerType, out Character outTarget )
    {
        outTarget = null;
        ClearAttachedSkillsChecked();

        PlayTeam enemyTeam = FindEnemyTeam();
        Vector3 addingPosition;
        // One random aggro enemy is drawn per call and tried first for every candidate skill.
        Character randomCharacter = enemyTeam.PlayTeamUtil.FindRandomAggroCharacter( null, out addingPosition );

        foreach (CharacterOwnedSkill ownedSkill in OwnedSkills)
        {
            if (ownedSkill.SkillIsActivated == false)
            {
                continue;
            }

            if(CanBeAutoPlayingSkill(ownedSkill) == false)
            {
                continue;
            }


            if ( ownedSkill.IsAttackableNow(CharacterControlType) == false )
            {
                continue;
            }

            if (ownedSkill.AttachedSkill == null)
            {
                continue;
            }

            Skill attachedSkill = ownedSkill.AttachedSkill;
            // Several entries can share one Skill. The flags are cleared at the top, and a Skill
            // flagged checked is skipped.
            if( attachedSkill.IsAttachedSkillChecked() == true )
            {
                continue;
            }

            // Melee triggers accept melee and body-throw skills, and range triggers accept range
            // and forward-range skills. Any other trigger type applies no attack-type filter.
            if(triggerType == SKILL_TRIGGER_TYPE.TRIGGER_MELEE)
            {
                if( ownedSkill.AttachedSkill.AttackType != ATTACK_TYPE.ATTACK_MELEE &&
                   ownedSkill.AttachedSkill.AttackType != ATTACK_TYPE.ATTACK_BODY_THROW )
                {
                    continue;
                }
            }
            else if( triggerType == SKILL_TRIGGER_TYPE.TRIGGER_RANGE )
            {
                if( ownedSkill.AttachedSkill.AttackType != ATTACK_TYPE.ATTACK_RANGE &&
                   ownedSkill.AttachedSkill.AttackType != ATTACK_TYPE.ATTACK_RANGE_FORWARED )
                {
                    continue;
                }
            }

            // Falls back to the skill's own target search when the random enemy is out of range.
            if ( randomCharacter != null )
            {
                if ( attachedSkill.IsAttackableRangeX( this, randomCharacter ) == true )
                {
                    outTarget = randomCharacter;
                    return ownedSkill;
                }
            }

            Character attackableTarget = attachedSkill.FindTargetCharacter();
            if( attackableTarget != null )
            {
                if ( attachedSkill.IsAttackableRangeX( this, attackableTarget ) == true )
                {
                    outTarget = attackableTarget;
                    return ownedSkill;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// A zero range means unbounded, and the bounds are inclusive. For example, with a range of
    /// (-50, 50), x = 50 is in range.
    /// </summary>
    private bool IsInRangeX( Vector2 rangeX, Vector3 position )
    {
        if (rangeX == Vector2.zero )
        {
            return true;
        }

        if (rangeX.x <= position.x && position.x <= rangeX.y)
        {
            return true;
        }

        return false;
    }

    public void SetAiIsAllowed( bool aiIsAllowed )
    {
        AiIsAllowed = aiIsAllowed;
    }

    public bool IsAiIsAllowed()
    {
        return AiIsAllowed;
    }

    /// <summary>
    /// A stun spell, or an animation speed of exactly 0, blocks movement.
    /// </summary>
    public bool HasUnmovableSpell()
    {
        bool hasStunSpell = SpellManager.HasSpellTypeObject( CHARACTER_SPELL_TYPE.SPELL_STUN );
        if(hasStunSpell == true)
        {
            return true;
        }


        if(UpdatedCharacterAnimSpeed == 0)
        {
            return true;
        }

        return false;
    }

    public bool HasSpell(CHARACTER_SPELL_TYPE spellType)
    {
        return SpellManager.HasSpellTypeObject( spellType );
    }

    /// <summary>
    /// Resolves one weapon hit from attacker to victim: damage, lifesteal, score, death or stagger,
    /// sound and text, and destruction when flagged. The attacker may be null, and a null weapon or
    /// victim does nothing.
    /// </summary>
    public static void AttackByWeapon( Character attackCharacter, Character victimCharacter, WeaponObject weaponObject, out bool bDestroyedVictimCharacter )
    {
        bDestroyedVictimCharacter = false;
        if (weaponObject == null)
        {
            return;
        }
        if (victimCharacter == null)
        {
            return;
        }

        WeaponObject.WeaponParams weaponParamData = weaponObject.GetWeaponParamData();

        // Dead victims take no further hits, so death handling runs once.
        if(victimCharacter.IsDead() == true)
        {
            return;
        }

        // Melee and body-throw hits stamp LastMeleeDamageTime on the victim.
        bool onAttackedMeleeUint = false; // melee attack will be applied on this flag
        if (weaponParamData.SkillPrefab.AttackType == ATTACK_TYPE.ATTACK_MELEE
         || weaponParamData.SkillPrefab.AttackType == ATTACK_TYPE.ATTACK_BODY_THROW)
        {
            onAttackedMeleeUint = true;
        }

        // A null attacker leaves the timestamps and last attacker untouched.
        if(attackCharacter != null)
        {
            attackCharacter.LastAttackTime = Time.time;
            victimCharacter.LastAttackerToMe = attackCharacter.gameObject;
        }

        bool bCharacterShouldBeDestroyed = false;
        bool bCharacterIsDead = false;
        int attackerDamage = 0;
        int receivedDamage = 0;
        int realReceivedDamage = 0;
        victimCharacter.OnDamage( attackCharacter, weaponParamData, onAttackedMeleeUint, out bCharacterShouldBeDestroyed, out bCharacterIsDead, out attackerDamage, out receivedDamage, out realReceivedDamage );

        if(attackCharacter != null)
        {
            // AttackerBs, clamped to 0–1, is the share of received damage healed back to the
            // attacker. For example, 0.25 × 80 = 20 HP.
            float backStep = Mathf.Clamp01( weaponParamData.AttackerBs );
            if( 0 < backStep && 0 < receivedDamage )
            {
                float refreshingHp = receivedDamage * backStep;
                attackCharacter.AddCurrentHp( refreshingHp );
            }
        }

        // Unbeatable victims skip scoring, death and stagger. OnDamage leaves receivedDamage at 0
        // for them, and the 0 is still displayed below.
        if ( victimCharacter.Unbeatable == false)
        {
            GameStage gameState = GameStage.GetGameStage();

            if (gameState != null)
            {
                gameState.AddPlayerDamageScore( weaponParamData.AttackerPlayerId, realReceivedDamage, victimCharacter.CharacterGameData.user_id, attackerDamage );
                gameState.OnCharacterIsDamaged( weaponObject, victimCharacter, receivedDamage, receivedDamage );
            }

            // A remote victim does not enter the death state here, and no reward boxes are spawned
            // for it.
            if ( bCharacterIsDead == true )
            {
                if( victimCharacter.IsRemoteCharacter() == false )
                {
                    CharacterState.CharacterStateParams characterStateParams = CharacterStateDeath.MakeStateParams( weaponParamData.AttackerCharacterId );
                    victimCharacter.StateManager.ChangeState( characterStateParams );

                    // Each reward index is recorded on the battle runtime and gets a box, offset
                    // by its order.
                    List<int> rewardIndices = victimCharacter.GetRewardItemIndices();
                    if( rewardIndices.Count != 0 )
                    {
                        for(int rewardIterIndex=0; rewardIterIndex< rewardIndices.Count; rewardIterIndex++)
                        {
                            int itemIndex = rewardIndices[rewardIterIndex];
                            GameInfo gameInfo = GameInfo.GetGameInfo();
                            gameInfo.BattleRuntime.UserCaughtRewardItems.Add( itemIndex );

                            SpawnTreasureBox( victimCharacter, itemIndex, rewardIterIndex );
                        }
                    }

                    if ( gameState != null )
                    {
                        gameState.OnCharacterIsDead( weaponParamData.AttackerCharacterId, victimCharacter);
                    }
                }
            }
            else
            {
                // Super armor takes the damage but skips the stagger state.
                if( victimCharacter.HasSpell( CHARACTER_SPELL_TYPE.SPELL_SUPER_ARMOR ) == false )
                {
                    victimCharacter.GoDamageState();
                }

                // Only victims not on the local player's team flash red, for
                // DamageColorReleaseTime seconds.
                if( victimCharacter.IsMyTeam() == false)
                {
                    victimCharacter.CharacterColor = Color.red;
                    victimCharacter.CharacterColorTime = DamageColorReleaseTime;
                }
            }
        }

        // Hits after the first (OnAttackCount > 0) are shown as secondary and stacked higher for
        // ranged attacks.
        int displayDamageIndex = weaponParamData.OnAttackCount;
        PlayDamageSound( weaponObject );
        DisplayDamage( receivedDamage, attackCharacter, victimCharacter, weaponObject, displayDamageIndex );

        StageMonsterInfo stageMonsterInfo = StageMonsterInfo.StaticGetComponent();
        if( stageMonsterInfo != null )
        {
            stageMonsterInfo.OnDamage( victimCharacter );
        }

        if( bCharacterShouldBeDestroyed == true)
        {
            Destroy( victimCharacter.gameObject );
            bDestroyedVictimCharacter = true;
        }
    }
    /// <summary>
    /// Rounds toward zero to the leading magnitude of a thousand, a hundred or ten. For example,
    /// 1234 → 1000, 567 → 500, 42 → 40, 7 → 7, and 25300 → 25000.
    /// </summary>
    private static int DamageToRepresentDamage(int damage)
    {
        if(damage / 1000 != 0)
        {
            return (damage / 1000) * 1000;
        }
        else if(damage / 100 != 0)
        {
            return (damage / 100) * 100;
        }
        else if(damage / 10 != 0)
        {
            return (damage / 10) * 10;
        }

        return damage;
    }

    /// <summary>
    /// Plays on the first hit of an attack only. It needs a damage sound prefab with a SoundObject
    /// and an owned skill, whose attached type is passed to the sound manager.
    /// </summary>
    private static void PlayDamageSound( WeaponObject weaponObject )
    {
        WeaponObject.WeaponParams weaponParamData = weaponObject.GetWeaponParamData();
        if( weaponParamData.OnAttackCount != 0)
        {
            return;
        }

        GameObject damageSoundObject = weaponObject.GetDamageSoundPrefab();
        if(damageSoundObject == null)
        {
            return;
        }

        SoundObject soundObject = damageSoundObject.GetComponent<SoundObject>();
        if(soundObject == null)
        {
            return;
        }

        if (weaponParamData.CharacterOwnedSkill == null)
        {
            return;
        }

        CharacterOwnedSkill ownedSkill = weaponParamData.CharacterOwnedSkill;
        if( ownedSkill != null )
        {
            SKILL_ATTACHED_TYPE skillAttachedType = ownedSkill.SkillTreeDataPrefab.SkillAttachedType;
            SoundManager soundManager = SoundManager.GetSoundManager();
            if(soundManager == null)
            {
                return;
            }

            soundManager.PlayDamageSound( soundObject.AudioClipObject, skillAttachedType );
        }
    }
    /// <summary>
    /// Spawns the hit effect and the damage number. For melee they go where the blow lands; for
    /// ranged, on the victim's edge facing the projectile.
    /// </summary>
    private static void DisplayDamage( int damage, Character attackCharacter, Character victimCharacter, WeaponObject weaponObject, int displayDamageIndex )
    {
        WeaponObject.WeaponParams weaponParamData = weaponObject.GetWeaponParamData();

        bool isMainDamage = true;
        if( weaponParamData.OnAttackCount != 0 )
        {
            isMainDamage = false;
        }

        int representDamage = damage;

        if( weaponParamData.SkillPrefab.AttackType == ATTACK_TYPE.ATTACK_MELEE
           || weaponParamData.SkillPrefab.AttackType == ATTACK_TYPE.ATTACK_BODY_THROW )
        {
            // The effect's display time becomes the text's first delay, so the number can follow
            // the effect.
            Vector3 damageStrikedPosition = ComputeStrikedDamagePosition( attackCharacter, victimCharacter, weaponObject );

            float damageEffectDisplayTiem = 0;
            DisplayDamageEffect( damageStrikedPosition, weaponObject.GetDamageEffectLocationObject(), out damageEffectDisplayTiem );
            victimCharacter.DisplayDamageText( damageStrikedPosition, representDamage, damageEffectDisplayTiem, isMainDamage, weaponObject ); // close to victim damage point position;
        }
        else
        {
            Vector3 damageStrikedPosition = ComputeRangeStrikedDamagePosition( victimCharacter, weaponObject );
            float damageEffectDisplayTiem = 0;
            DisplayDamageEffect( damageStrikedPosition, weaponObject.GetDamageEffectLocationObject(), out damageEffectDisplayTiem ); // on center of victim

            Vector3 offsetDamageStrikedPosition = damageStrikedPosition;
            // Stacks ranged hits: hit index 0 at the strike point, index 1 at 50 units above it,
            // and so on.
            offsetDamageStrikedPosition.y += displayDamageIndex * Character.DamageTextHeight;

            victimCharacter.DisplayDamageText( offsetDamageStrikedPosition, representDamage, damageEffectDisplayTiem, isMainDamage, weaponObject );
        }
    }


    /// <summary>
    /// Computes damage for one hit. Timestamps and the troop damage flag are updated even for
    /// dodged or unbeatable hits.
    /// </summary>
    private void OnDamage( Character attaker, WeaponObject.WeaponParams weaponData, bool meleeAttack, out bool bShouldBeDestroy, out bool bCharacterIsDead, out int attackerDamage, out int receivedDamage, out int realReceivedDamage )
    {
        float attackPower = weaponData.OnAttackPower;

        bShouldBeDestroy = false;
        bCharacterIsDead = false;
        attackerDamage = 0;
        receivedDamage = 0;
        realReceivedDamage = 0;
        LastDamageTime = Time.time;
        if( meleeAttack == true )
        {
            LastMeleeDamageTime = Time.time;
        }

        AssistStatus currentStatus = GetCurrentCharacterStatus();
        if (Unbeatable == false)
        {
            if(weaponData.WeaponRandomResult.IsDodge == true )
            {
            }
            else
            {
                // Defense comes from the star-level balance plus the victim's stat, minus the
                // attacker's penetration, floored at 0.
                LevelDesign.BattleBalanceStatus battleBalanceStatus = BattleSceneBalaceConfig.GetBattleBalanceStatus( CharacterGameData.star_level );


                DAMAGE_ATTRIBUTE_TYPE damageType = weaponData.CharacterOwnedSkill.SkillPrefab.DamageAttributeType;
                float damageRatio = 0;
                if( damageType == DAMAGE_ATTRIBUTE_TYPE.MAGICAL )
                {
                    // Example: balance 10 + Md 20 - penetration 40 = -10, which is floored to 0,
                    // the weakest defense. Damage types other than magical or physical keep a
                    // ratio of 0 and deal nothing.
                    float defensePower = battleBalanceStatus.Md + currentStatus.Md - weaponData.AttackerMdp;
                    if( defensePower < 0 )
                    {
                        defensePower = 0;
                    }
                    damageRatio = AssistStatus.ToDamageReceiveRatio( defensePower, currentStatus.RvRatio_Md );
                }
                else if( damageType == DAMAGE_ATTRIBUTE_TYPE.PHYSICAL )
                {
                    float defensePower = battleBalanceStatus.Pd + currentStatus.Pd - weaponData.AttackerPdp;
                    if( defensePower < 0 )
                    {
                        defensePower = 0;
                    }
                    damageRatio = AssistStatus.ToDamageReceiveRatio( defensePower, currentStatus.RvRatio_Pd );
                }
                // Clamped so that defense never amplifies damage and never heals.
                damageRatio = Mathf.Clamp01( damageRatio );

                float criticalRatio = 1.0f;
                if( weaponData.WeaponRandomResult.IsCri == true )
                {
                    criticalRatio = 1.5f;
                }

                // Critical hits deal ×1.5. attackerDamage ignores defense. For example, power 100,
                // ratio 0.6 with a crit gives attackerDamage 150 and receivedDamage ceil(90) = 90.
                attackerDamage = Mathf.CeilToInt( attackPower * criticalRatio );
                receivedDamage = Mathf.CeilToInt( damageRatio * attackPower * criticalRatio );
                float realChangedhp = AddCurrentHp( -receivedDamage );
                realReceivedDamage = Mathf.CeilToInt( -realChangedhp );
            }
        }

        // Death is judged on base HP alone. The instant pool has already been drained first by
        // AddCurrentHp.
        if (CurrentBaseStatus.Hp <= 0)
        {
            bCharacterIsDead = true;
        }

        // The troop is flagged on every hit that reaches this method, dodged or not.
        if( OwnerTroop != null )
        {
            OwnerTroop.SetTroopHasDamage();
        }
    }

    /// <summary>
    /// Picks the point where a melee blow lands. With no attacker, the victim's center is used.
    /// </summary>
    private static Vector3 ComputeStrikedDamagePosition( Character attackCharacter, Character victimCharacter, WeaponObject weaponObject )
    {
        if( attackCharacter == null)
        {
            return victimCharacter.transform.position;
        }

        // The default point is the attacker's front edge: center plus facing × scaled radius,
        // unless the weapon reports its own damage location.
        Vector3 strikedDamageCandidatePosition = attackCharacter.transform.position + attackCharacter.GetCharacterDirection() * attackCharacter.GetCharacterControllerRadius();

        bool damagePointResolved = false;
        if (weaponObject != null)
        {
            Vector3 damagePoint = weaponObject.GetDamageEffectLocation( out damagePointResolved );
            if(damagePointResolved == true)
            {
                strikedDamageCandidatePosition = damagePoint;
            }
        }

        Vector3 victimPosition = victimCharacter.transform.position;
        victimPosition.y = strikedDamageCandidatePosition.y; // manual equalize ground position
                                                             // it is supposed that attacker and victim is on same ground zone

        Vector3 directionToAttackCharacter = strikedDamageCandidatePosition - victimPosition;

        // Multiplying the facing with the offset from victim to candidate makes x negative when
        // the candidate lies short of the victim along the attacker's facing.
        Vector3 direction = Vector3.Scale( attackCharacter.GetCharacterDirection(), directionToAttackCharacter );

        Vector3 fixedStrikedDamagePosition = attackCharacter.transform.position;
        // Example: the attacker faces +x, the victim is at x 100 and the candidate at x 80, so x =
        // -20 and the point snaps to the victim's near edge. Otherwise the candidate itself is
        // used.
        if(direction.x < 0)// right
        {
            fixedStrikedDamagePosition = victimPosition + ( directionToAttackCharacter.normalized * victimCharacter.GetCharacterControllerRadius() );
        }
        else
        {
            fixedStrikedDamagePosition = strikedDamageCandidatePosition;
        }

        // less than Z
        if( victimPosition.z < strikedDamageCandidatePosition.z)
        {
            // Keeps the smaller of the two z values.
            fixedStrikedDamagePosition.z = victimPosition.z;
        }
        else
        {
            fixedStrikedDamagePosition.z = strikedDamageCandidatePosition.z;
        }

        return fixedStrikedDamagePosition;
    }

    private static Vector3 ComputeRangeStrikedDamagePosition( Character victimCharacter, WeaponObject weaponObject )
    {
        Vector3 victimPosition = victimCharacter.transform.position;
        Vector3 damagePoint = weaponObject.transform.position;
        Vector3 directionToDamagePoint = damagePoint - victimPosition;
        directionToDamagePoint.y = 0;// manual equalize ground position
        // it is supposed that attacker and victim is on same ground zone

        directionToDamagePoint.Normalize();
        // The offset is flattened to the horizontal before normalizing. A weapon directly above
        // the victim normalizes to zero, which places the point at the victim's center.
        Vector3 fixedStrikedDamagePosition = victimPosition + directionToDamagePoint * victimCharacter.GetCharacterControllerRadius();
        fixedStrikedDamagePosition.y = damagePoint.y;
        fixedStrikedDamagePosition.z = victimPosition.z;

        return fixedStrikedDamagePosition;
    }

    public void DisplayHealText( int healingHp )
    {
        DamageTextManager damageTextManager = DamageTextManager.GetDamageTextManager();

        DamageText healText = damageTextManager.CreateDamageText( DamageTextManager.DAMAGE_SHAPE_TYPE.DAMAGE_HEAL, DamageTextManager.DAMAGE_COLOR_TYPE.COLOR_HEAL, healingHp );
        if (healText != null && healText.NumberText!=null )
        {
            healText.NumberText.SetNumberText( healingHp.ToString() );
            healText.transform.position = transform.position;
        }
    }

    /// <summary>
    /// Chooses shape, color and height for the number. firstDelay and isMainDamage come from
    /// DisplayDamage.
    /// </summary>
    public void DisplayDamageText( Vector3 strikedPosition, int damage, float firstDelay, bool isMainDamage, WeaponObject weaponObject )
    {
        if (ShowDamgeText == false)
        {
            return;
        }

        WeaponObject.WeaponParams weaponParamData = weaponObject.GetWeaponParamData();
        bool isMyTeam = IsMyTeam();

        DamageTextManager.DAMAGE_SHAPE_TYPE damageShapeType = DamageTextManager.DAMAGE_SHAPE_TYPE.DAMAGE_NORMAL;
        DamageTextManager.DAMAGE_COLOR_TYPE damageColorType = DamageTextManager.DAMAGE_COLOR_TYPE.COLOR_ENEMY_NORMAL;

        // A dodge shows the miss shape and keeps the enemy-normal color. A critical hit picks team
        // or enemy critical shape and color, and a normal hit picks only the color by team.
        if (weaponParamData.WeaponRandomResult.IsDodge == true)
        {
            damageShapeType = DamageTextManager.DAMAGE_SHAPE_TYPE.DAMAGE_MISS;
        }
        else if( weaponParamData.WeaponRandomResult.IsCri == true)
        {
            if (isMyTeam == true)
            {
                damageColorType = DamageTextManager.DAMAGE_COLOR_TYPE.COLOR_MYTEAM_CRITICAL;
                damageShapeType = DamageTextManager.DAMAGE_SHAPE_TYPE.DAMAGE_MYTEAM_CRITICAL;
            }
            else
            {
                damageColorType = DamageTextManager.DAMAGE_COLOR_TYPE.COLOR_ENEMY_CRITICAL;
                damageShapeType = DamageTextManager.DAMAGE_SHAPE_TYPE.DAMAGE_ENEMY_CRITICAL;
            }
        }
        else if( isMyTeam == true)
        {
            damageColorType = DamageTextManager.DAMAGE_COLOR_TYPE.COLOR_MYTEAM_NORMAL;
        }
        else
        {
            damageColorType = DamageTextManager.DAMAGE_COLOR_TYPE.COLOR_ENEMY_NORMAL;
        }

        DamageTextManager damageTextManager = DamageTextManager.GetDamageTextManager();
        DamageText damageText = damageTextManager.CreateDamageText( damageShapeType, damageColorType, damage );
        if( damageText != null )
        {
            if(damageText.NumberText != null)
            {
                damageText.NumberText.SetNumberText( damage.ToString() );
            }

            // Critical numbers sit at the manager's fixed height, misses at the victim's center
            // height, and others at the strike point.
            if( damageShapeType == DamageTextManager.DAMAGE_SHAPE_TYPE.DAMAGE_MYTEAM_CRITICAL
             || damageShapeType == DamageTextManager.DAMAGE_SHAPE_TYPE.DAMAGE_ENEMY_CRITICAL)
            {
                Vector3 criticalDamageTextPosition = strikedPosition;
                criticalDamageTextPosition.y = damageTextManager.CriticalDamageTextHeight;
                damageText.transform.position = criticalDamageTextPosition;
            }
            else if( damageShapeType == DamageTextManager.DAMAGE_SHAPE_TYPE.DAMAGE_MISS )
            {
                Vector3 missDamageTextPosition = strikedPosition;
                missDamageTextPosition.y = this.transform.position.y; // equal to victim's foot position
                damageText.transform.position = missDamageTextPosition;
            }
            else
            {
                damageText.transform.position = strikedPosition;
            }
        }
    }

    /// <summary>
    /// Spawns a hit effect at a point, and returns through the out parameter how long it lives.
    /// </summary>
    public static void DisplayDamageEffect( Vector3 damagePointPosition, GameObject damagePointObject, out float damageEffectDisplayTime )
    {
        damageEffectDisplayTime = Character.AttackSlowRecoverTime;
        GameObject damageEffectPrefabObject = null;

        // resolve damage effec object
        Quaternion spawnedRotation = Quaternion.identity;
        Vector3 spawnedScale = Vector3.one;
        // A DamagePoint component on the weapon's location object supplies rotation, scale,
        // lifetime and prefab. Its delay replaces the default time even when it has no prefab.
        if ( damagePointObject != null )
        {
            DamagePoint damageEffectObject = damagePointObject.GetComponent<DamagePoint>();
            if( damageEffectObject != null )
            {
                spawnedRotation = damageEffectObject.transform.rotation;
                spawnedScale = damageEffectObject.transform.lossyScale;
                damageEffectDisplayTime = damageEffectObject.DamageEffectDelayTime;
                if( damageEffectObject.DamageEffectPrefab != null )
                {
                    damageEffectPrefabObject = Instantiate( damageEffectObject.DamageEffectPrefab );
                }
            }
        }

        // Falls back to the generic center effect. Without the world factory nothing spawns, and
        // the default time is returned.
        if( damageEffectPrefabObject == null )
        {
            GameWorldPrefabFactory worldPrefab = GameWorldPrefabFactory.GetFactory();
            if( worldPrefab == null )
            {
                return;
            }

            damageEffectPrefabObject = worldPrefab.CreatePrefab( "DamageEffectCenter" );
        }

        if(damageEffectPrefabObject != null)
        {
            // A holder object carries position, scale and rotation, and destroys itself after the
            // display time. The effect is attached under it while keeping its local transform.
            GameObject spawnObject = new GameObject("SpawnedDamageEffect");
            DestroyAfterObject spawnObjectDestoryer = spawnObject.AddComponent<DestroyAfterObject>();
            spawnObjectDestoryer.DestroyAfterTime = damageEffectDisplayTime;

            spawnObject.transform.position = damagePointPosition;
            spawnObject.transform.localScale = spawnedScale;
            spawnObject.transform.localRotation = spawnedRotation;

            LocalTransformData.AttachKeepingLocal( damageEffectPrefabObject.transform, spawnObject.transform );

            // A zero time skips setting the effect's own DestroyAfterObject.
            if ( damageEffectDisplayTime != 0.0f )
            {
                DestroyAfterObject damageEffectDestoryer = damageEffectPrefabObject.GetComponent<DestroyAfterObject>();
                damageEffectDestoryer.DestroyAfterTime = damageEffectDisplayTime;
            }
        }
    }

    /// <summary>
    /// Example: last melee hit at 10.0, now 10.4, interval 0.5 gives true. A stamp of 0 means never
    /// hit. IsUnderAttack and IsAttacking follow the same rule.
    /// </summary>
    public bool IsUnderAttackFromMeleeUnit(float timeInterval)
    {
        if( LastMeleeDamageTime == 0)
        {
            return false;
        }
        float timeTick = Time.time - LastMeleeDamageTime;
        if( timeTick <= timeInterval)
        {
            return true;
        }
        return false;
    }

    public bool IsUnderAttack(float timeInterval)
    {
        if (LastDamageTime == 0)
        {
            return false;
        }
        float timeTick = Time.time - LastDamageTime;
        if (timeTick <= timeInterval)
        {
            return true;
        }
        return false;
    }

    public bool IsAttacking( float timeInterval )
    {
        if( LastAttackTime == 0 )
        {
            return false;
        }
        float timeTick = Time.time - LastAttackTime;
        if( timeTick <= timeInterval )
        {
            return true;
        }
        return false;
    }

    private void RecordAvatarShape()
    {
    }

    private void RecoverToRecordedAvatarShape()
    {
    }

    public string GetPlayingAnimation()
    {
        return PlayingAnimationNameLayer0;
    }

    public void PlayAnimation( string animationName )
    {
        PlayLayerAnimation( animationName, 0, PlayMode.StopAll );
    }

    /// <summary>
    /// An unknown animation name does nothing and leaves PlayingAnimationNameLayer0 unchanged. Only
    /// layer 0 is recorded.
    /// </summary>
    public void PlayLayerAnimation( string animationName, int layer, PlayMode playMode )
    {
        if( CharacterAnimation != null )
        {
            AnimationState state = CharacterAnimation[animationName];
            if(state != null)
            {
                if(layer==0)
                {
                    PlayingAnimationNameLayer0 = animationName;
                }
                state.layer = layer;
                CharacterAnimation.Play( animationName, playMode );
            }
        }
    }

    /// <summary>
    /// Moves the recorded layer-0 animation to an absolute time in seconds.
    /// JumpAnimationToNormalizedTime below uses 0–1 of the clip length instead.
    /// </summary>
    public void JumpPlayingAnimation(float jumpTime)
    {
        if( CharacterAnimation !=null )
        {
            AnimationState state = CharacterAnimation[PlayingAnimationNameLayer0];
            if( state != null )
            {
                state.time = jumpTime;
            }
        }
    }

    public void JumpAnimationToNormalizedTime(float jumpToNormalizedTime, string animationName )
    {
        if( CharacterAnimation != null )
        {
            AnimationState state = CharacterAnimation[animationName];
            if( state != null )
            {
                state.normalizedTime = jumpToNormalizedTime;
            }
        }
    }

    public AnimationState GetAnimationState( string stateName )
    {
        if( CharacterAnimation != null )
        {
            AnimationState state = CharacterAnimation[stateName];
            return state;
        }
        return null;
    }

    /// <summary>
    /// A skill is playing only in the AI_ATTACK_TARGET pattern, whose state params are cast to the
    /// skill-state params. Otherwise the result is null.
    /// </summary>
    public CharacterOwnedSkill GetPlayingOwnedSkill()
    {
        CharacterState currentState = StateManager.GetCurrentState();
        if( currentState != null )
        {
            if( currentState.GetAiPattern() == CHARACTER_AI_PATTERN.AI_ATTACK_TARGET )
            {
                CharacterStateSkill.CharacterStateSkillParams stateParam = (CharacterStateSkill.CharacterStateSkillParams)( currentState.GetStateParams() );
                return stateParam.AiOwnedSkill;
            }
        }

        return null;
    }

    public Skill GetPlayingSkill()
    {
        CharacterOwnedSkill playingOwnedSkill = GetPlayingOwnedSkill();
        if (playingOwnedSkill == null)
        {
            return null;
        }

        return playingOwnedSkill.AttachedSkill;
    }

    /// <summary>
    /// Enables the state at full weight, then samples immediately, so the pose changes now rather
    /// than at the next animation update.
    /// </summary>
    public void JumpAnimationTo( string animationName, float normalizedTime )
    {
        if ( CharacterAnimation != null )
        {
            AnimationState state = CharacterAnimation[animationName];
            if ( state != null )
            {
                state.enabled = true;
                state.weight = 1.0f;
                state.normalizedTime = normalizedTime;
                CharacterAnimation.Sample();
            }
        }
    }

    public Animation GetCharacterAnimation()
    {
        return CharacterAnimation;
    }

    /// <summary>
    /// Local +x turned by the root rotation, so a flipped character (rotated 180° about y) gets -x.
    /// </summary>
    public Vector3 GetCharacterForward()
    {
        Vector3 temp = transform.rotation *  new Vector3( 1.0f, 0.0f, 0.0f );
        return temp;
    }

    public int GetTeamId()
    {
        return TeamId;
    }

    public bool IsEnemy( Character otherCharacter )
    {
        return IsEnemy( otherCharacter.TeamId );
    }

    /// <summary>
    /// Any different team id counts as an enemy.
    /// </summary>
    public bool IsEnemy( int otherCharacterTeamId )
    {
        if( TeamId == otherCharacterTeamId )
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Compares with the local player's team. With no local player, nothing counts as the player's
    /// team.
    /// </summary>
    public bool IsMyTeam()
    {
        PlayerManager playerManager = GameInfo.GetPlayerManager();
        Player mePlayer = playerManager.GetMe();
        if( mePlayer == null )
        {
            return false;
        }

        return ( IsEnemy( mePlayer.GetTeamId() ) == false );
    }

    public bool IsMyCharacter()
    {
        UserData ownerUserData = GameInfo.GetMyUserData();
        if( ownerUserData == null )
        {
            return false;
        }

        if( OwnerTroop == null )
        {
            return false;
        }
        return ( OwnerTroop.GetOwnerPlayer().PlayerId == ownerUserData.GetUserId() );
    }

    /// <summary>
    /// Returns the owning player's id, or 0 when there is no local user data or no troop.
    /// </summary>
    public ulong GetPlayerId()
    {
        UserData ownerUserData = GameInfo.GetMyUserData();
        if (ownerUserData == null)
        {
            return 0;
        }

        if (OwnerTroop == null)
        {
            return 0;
        }
        return OwnerTroop.GetOwnerPlayer().PlayerId;
    }

    public bool IsUserCharacter()
    {
        return ThisIsUserCharacter;
    }

    public PlayTeam FindMyTeam()
    {
        PlayerManager playerManager = GameInfo.GetPlayerManager();
        return playerManager.FindPlayTeam( TeamId );
    }

    public PlayTeam FindEnemyTeam()
    {
        PlayerManager playerManager = GameInfo.GetPlayerManager();
        return playerManager.FindEnemyTeam( TeamId );
    }

    public static Character GameObjectToCharacter( GameObject gameObject)
    {
        Character outputCharacter = gameObject.GetComponent<Character>();
        return outputCharacter;
    }

    /// <summary>
    /// Returns the next sprite order after the avatar's sprites. Without an avatar the input comes
    /// back unchanged.
    /// </summary>
    public int SortSpriteOrder(int spriteOrder)
    {
        GameObject avatarObject = FindAvatarGameObject();
        if(avatarObject == null)
        {
            return spriteOrder;
        }

        AvatarInfo avatarInfo = avatarObject.GetComponent<AvatarInfo>();
        int sortedOrder = avatarInfo.SortChildSprites( spriteOrder );
        return sortedOrder;
    }

    /// <summary>
    /// Needs a collider; the CharacterController added by AttachAvatar is one. The head anchor is
    /// the top of the collider bounds at the root's x and z. Without a collider, or for an unlisted
    /// anchor type, the root position is returned.
    /// </summary>
    public Vector3 GetCharacterAnchorPosition(CHARACTER_ANCHOR_POSITION_TYPE anchorType)
    {
        if (GetComponent<Collider>() != null)
        {
            switch ( anchorType )
            {
                case CHARACTER_ANCHOR_POSITION_TYPE.CHARACTER_ANCHOR_BODY:
                    return transform.position;
                case CHARACTER_ANCHOR_POSITION_TYPE.CHARACTER_ANCHOR_BASE:
                    return GetCharacterBasePosition();
                case CHARACTER_ANCHOR_POSITION_TYPE.CHARACTER_ANCHOR_HEAD:
                    Vector3 headPos = new Vector3( transform.position.x, GetComponent<Collider>().bounds.max.y, transform.position.z );
                    return headPos;
            }
        }
        return transform.position;
    }

    /// <summary>
    /// Twenty units above the collider top. Without a collider, the root position is used.
    /// </summary>
    public Vector3 GetNamePlatePos()
    {
        if (GetComponent<Collider>() != null)
        {
            Vector3 headPos = new Vector3( transform.position.x, GetComponent<Collider>().bounds.max.y, transform.position.z );
            headPos += new Vector3( 0f, 20f, 0f );
            return headPos;
        }
        return transform.position;
    }

    /// <summary>
    /// At the bottom of the collider bounds, below the feet.
    /// </summary>
    public Vector3 GetFreezeEffectPos()
    {
        if (GetComponent<Collider>() != null)
        {
            Vector3 headPos = new Vector3( transform.position.x, GetComponent<Collider>().bounds.min.y, transform.position.z );
            return headPos;
        }
        return transform.position;
    }

    public Vector3 GetOverHeadEffectPos()
    {
        if (GetComponent<Collider>() != null)
        {
            Vector3 headPos = new Vector3( transform.position.x, GetComponent<Collider>().bounds.max.y, transform.position.z );
            return headPos;
        }
        return transform.position;
    }

    public Vector3 GetStunEffectPos()
    {
        return GetOverHeadEffectPos();
    }

    public Vector3 GetHealingEffectPos()
    {
        return GetOverHeadEffectPos();
    }

    public Vector3 GetAvatarEffectPos()
    {
        return GetCharacterBasePosition();
    }

    /// <summary>
    /// Without a collider, a 2×2×2 box centered on the root is returned.
    /// </summary>
    public Bounds GetAvatarBounds()
    {
        if (GetComponent<Collider>() != null)
        {
            return GetComponent<Collider>().bounds;
        }
        return new Bounds() { center = transform.position, extents = new Vector3(1.0f, 1.0f, 1.0f) };
    }

    /// <summary>
    /// Creatures get no HP bar. The bar is initialized for this character and hung at the head on
    /// the non-flipping base, where DetachHpBar finds it by name.
    /// </summary>
    private void AttachHpBar()
    {
        if( CharacterGameData.PrefabCharacterInfo.DefaultRoleType == ROLE_TYPE.ROLE_CREATURE )
        {
            return;
        }
        GameWorldPrefabFactory worldFactory = GameWorldPrefabFactory.GetFactory();
        if (worldFactory == null)
        {
            return;
        }

        GameObject hpBarPrefab = worldFactory.CreatePrefab( "StageCharacterHpBarUi" );
        if( hpBarPrefab == null )
        {
            return;
        }
        hpBarPrefab.name = "StageCharacterHpBarUi";

        StageCharacterHpBarUi hpBarUi = hpBarPrefab.GetComponent<StageCharacterHpBarUi>();
        if( hpBarUi == null )
        {
            return;
        }
        hpBarUi.InitializeUi( this );

        Vector3 anchorPosition = GetCharacterAnchorPosition( CHARACTER_ANCHOR_POSITION_TYPE.CHARACTER_ANCHOR_HEAD );
        AttachNoFlipEffectObject( hpBarPrefab, anchorPosition );
    }

    /// <summary>
    /// Unparents before Destroy, which is deferred to the end of the frame, so a lookup by name
    /// later in the same frame no longer finds it.
    /// </summary>
    public void DetachHpBar()
    {
        GameObject hpBarObject = FindNoFlipEffectObject( "StageCharacterHpBarUi" );
        if(hpBarObject != null)
        {
            hpBarObject.transform.parent = null;
            Destroy( hpBarObject );
        }
    }

    /// <summary>
    /// Only in troop-battle contexts. The prefab depends on whether the character is on the local
    /// player's team, and UpdateTeamGlow keeps it under the feet.
    /// </summary>
    private void AttachTeamGlow()
    {
        GameStage stageObject = GameStage.GetGameStage();
        if(stageObject == null)
        {
            return;
        }
        GameStateContext context = stageObject.GetGameStateContext();
        if(context == null)
        {
            return;
        }
        if(context.GetContextType() != GAME_STATE_CONTEXT_TYPE.GAME_STATE_CONTEXT_TROOP_BATTLE)
        {
            return;
        }

        GameWorldPrefabFactory worldFactory = GameWorldPrefabFactory.GetFactory();
        if (worldFactory == null)
        {
            return;
        }

        GameObject teamGlowPrefab = null;
        if(IsMyTeam())
        {
            teamGlowPrefab = worldFactory.CreatePrefab( "MyTeamGlow" );
        }
        else
        {
            teamGlowPrefab = worldFactory.CreatePrefab( "EnemyTeamGlow" );
        }

        if(teamGlowPrefab == null)
        {
            return;
        }

        TeamGlowUi = teamGlowPrefab;
        Vector3 anchorPosition = GetCharacterAnchorPosition( CHARACTER_ANCHOR_POSITION_TYPE.CHARACTER_ANCHOR_BASE );
        AttachNoFlipEffectObject( teamGlowPrefab, anchorPosition );
    }

    private void AttachFollowMeEffect()
    {
        if(IsControllingCharacter == false)
        {
            return;
        }

        GameWorldPrefabFactory worldFactory = GameWorldPrefabFactory.GetFactory();
        if(worldFactory == null)
        {
            return;
        }

        GameObject followMePrefab = worldFactory.CreatePrefab( "FollowMe" );
        if (followMePrefab == null)
        {
            return;
        }

        FollowMeUi = followMePrefab;
        Vector3 anchorPosition = GetCharacterAnchorPosition( CHARACTER_ANCHOR_POSITION_TYPE.CHARACTER_ANCHOR_BASE );
        AttachNoFlipEffectObject( followMePrefab, anchorPosition );
    }

    /// <summary>
    /// Writes the character level into each TextMesh under the "Level" child, assigning only when
    /// the text differs.
    /// </summary>
    private void ChangeAttachedLevelText(GameObject levelHpObject)
    {
        GameObject levelObject = levelHpObject.transform.Find( "Level" ).gameObject;

        if (levelHpObject != null)
        {
            foreach(Transform levelTextObject in levelObject.gameObject.transform)
            {
                TextMesh textMesh = levelTextObject.gameObject.GetComponent<TextMesh>();
                if(textMesh != null)
                {
                    if(textMesh.text != CharacterGameData.char_level.ToString())
                    {
                        textMesh.text = CharacterGameData.char_level.ToString();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Tints only the avatar's direct children. Reading renderer.material creates a per-renderer
    /// material instance in Unity. OnCharacterUnselectState restores white.
    /// </summary>
    public void OnCharacterSelectState()
    {
        GameObject avatarGameObject = FindAvatarGameObject();
        foreach(Transform child in avatarGameObject.transform)
        {
            Renderer renderer = child.gameObject.GetComponent<Renderer>();
            if( renderer != null )
            {
                if( renderer.material!=null )
                {
                    renderer.material.color = CharacterSelectedColor;
                }
            }
        }
    }

    public void OnCharacterUnselectState()
    {
        GameObject avatarGameObject = FindAvatarGameObject();
        foreach (Transform child in avatarGameObject.transform)
        {
            Renderer renderer = child.gameObject.GetComponent<Renderer>();
            if (renderer != null)
            {
                if (renderer.material != null)
                {
                    renderer.material.color = Color.white;
                }
            }
        }
    }

    public bool CharacterBoundIntersectBound(Bounds bound)
    {
        if (GetComponent<Collider>() != null)
        {
            return bound.Intersects( GetComponent<Collider>().bounds );
        }
        return false;
    }

    /// <summary>
    /// Draws a sphere at the feet. In play mode it also draws one at the position
    /// GetLocatedCharacter reports for the enemy's head slot.
    /// </summary>
    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.white;
        Gizmos.DrawSphere( GetCharacterBasePosition(), Character.ShadowHeightFromBase );

        if( Application.isPlaying == false )
        {
            return;
        }

        PlayerManager playerManager = GameInfo.GetPlayerManager();
        PlayTeam enemyTeam = playerManager.FindEnemyTeam( TeamId );
        if (enemyTeam != null)
        {
            Vector3 addingPosition;
            Character randomCharacter = enemyTeam.PlayTeamUtil.GetLocatedCharacter( CHARACTER_LOCATED_TYPE.HEAD, null, out addingPosition );

            if( randomCharacter != null )
            {
                Gizmos.DrawSphere( addingPosition, Character.ShadowHeightFromBase );
            }
        }
    }

    /// <summary>
    /// Spell speed is multiplied by skill speed while a skill plays. For example, 0.5 × 1.2 gives
    /// 0.6. States are updated only when the value changes.
    /// </summary>
    private void UpdateCharacterAnimSpeed(AssistStatus currentStatus)
    {
        float animSpeed = SpellManager.ComputeCharacterAnimSpeed();

        if( GetPlayingSkill() != null)
        {
            animSpeed *= currentStatus.ToSkillSpeed();
        }

        if (animSpeed != UpdatedCharacterAnimSpeed)
        {
            UpdatedCharacterAnimSpeed = animSpeed;
            if( CharacterAnimation != null )
            {
                foreach (AnimationState animationState in CharacterAnimation)
                {
                    if (animationState != null)
                    {
                        animationState.speed = UpdatedCharacterAnimSpeed;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Combines spell, boss and shape scale, clamped to MinSpellScale–MaxSpellScale.
    /// </summary>
    private void UpdateCharacterScale()
    {
        float computedScale = SpellManager.ComputeCharacterScale();

        computedScale *= AvatarSpawningBossScale * AvatarSpawningShapeScale;

        if(computedScale < MinSpellScale)
        {
            computedScale = MinSpellScale;
        }
        if(MaxSpellScale < computedScale)
        {
            computedScale = MaxSpellScale;
        }

        // Keeps the feet in place on a rescale. The base is read at the old scale, and the center
        // is set at gap × new scale above it. For example, with a gap of 30, going from 1 to 2
        // raises the center from base + 30 to base + 60.
        if(transform.localScale != (Vector3.one * computedScale) )
        {
            Vector3 characterPosition = GetCharacterBasePosition();
            characterPosition.y += AvatarBaseToCenter * computedScale;
            transform.position = characterPosition;

            transform.localScale = Vector3.one * computedScale;
        }
    }

    /// <summary>
    /// Caps the instant HP pool at the spell-granted Hp. For example, a pool of 50 with a spell Hp
    /// of 30 drops to 30, and an expired spell (Hp 0) empties it.
    /// </summary>
    private void UpdateCharacterSpellStatus()
    {
        float[] computedStatus = SpellManager.ComputeCharacterStatus();
        CharacterSpellStatus.AssignFromSpells( computedStatus );

        if( CharacterSpellStatus.Hp <= CurrentInstantSpellHp)
        {
            CurrentInstantSpellHp = CharacterSpellStatus.Hp;
        }
    }

    private void UpdateCharacterAggro()
    {
        AggroValue = SpellManager.ComputeCharacterAggro();
    }

    public float GetAggro()
    {
        return AggroValue;
    }

    public CharacterSpellManager GetSpellManager()
    {
        return SpellManager;
    }

    /// <summary>
    /// Flippable effects sit under EffectBase and turn with the character. Non-flip effects sit
    /// under NoFlipEffectBase, which SetFlipped counter-rotates. The local transform is kept, then
    /// the world position is set.
    /// </summary>
    private void AttachEffectObject( GameObject effectObject, Vector3 position, bool flipAbleEffect )
    {
        Character character = this;
        GameObject effectBaseObject;
        if(flipAbleEffect == true)
        {
            effectBaseObject = character.FindEffectBase();
        }
        else
        {
            effectBaseObject = character.FindNoFlipEffectBase();
        }
        if ( (effectBaseObject == null) && (effectObject != null) )
        {
            return;
        }

        LocalTransformData.AttachKeepingLocal( effectObject.transform, effectBaseObject.transform );
        effectObject.transform.position = position;
    }

    private GameObject FindEffectObject( string effectObjectName, bool flipAbleEffect )
    {
        Character character = this;

        GameObject effectBaseObject;
        if( flipAbleEffect == true )
        {
            effectBaseObject = character.FindEffectBase();
        }
        else
        {
            effectBaseObject = character.FindNoFlipEffectBase();
        }
        if ( effectBaseObject != null )
        {
            Transform effectObjectTransform = effectBaseObject.transform.Find( effectObjectName );
            if ( effectObjectTransform != null )
            {
                return effectObjectTransform.gameObject;
            }
        }

        return null;
    }

    public void AttachEffectObject( GameObject effectObject, Vector3 position )
    {
        AttachEffectObject( effectObject, position, true );
    }

    public void AttachNoFlipEffectObject( GameObject effectObject, Vector3 position )
    {
        AttachEffectObject( effectObject, position, false );
    }

    public GameObject FindEffectObject( string effectObjectName )
    {
        return FindEffectObject( effectObjectName, true );
    }

    public GameObject FindNoFlipEffectObject( string effectObjectName )
    {
        return FindEffectObject( effectObjectName, false );
    }

    /// <summary>
    /// Switches to damage only from idle, damage, user-control and movement patterns, so skills,
    /// grabs and death are not interrupted. Returns whether it switched.
    /// </summary>
    public bool GoDamageState()
    {
        CharacterState currentState = StateManager.GetCurrentState();
        if( currentState != null )
        {
            CHARACTER_AI_PATTERN stateAiPattern = currentState.GetAiPattern();
            if(stateAiPattern == CHARACTER_AI_PATTERN.AI_IDLE
              || stateAiPattern == CHARACTER_AI_PATTERN.AI_DAMAGE
              || stateAiPattern == CHARACTER_AI_PATTERN.AI_USER_CONTROL
              || stateAiPattern == CHARACTER_AI_PATTERN.AI_MOVE_FOR_ATTACK
              || stateAiPattern == CHARACTER_AI_PATTERN.AI_MOVE_TO
              || stateAiPattern == CHARACTER_AI_PATTERN.AI_MOVE_TO_FIGHTING_LINE
              || stateAiPattern == CHARACTER_AI_PATTERN.AI_MOVE_BACK_MY_POSITION
              )
            {
                AiGoDamage();
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Super armor ignores every push except internal ones.
    /// </summary>
    public void SetPushedVelocity( Vector3 pushedVelocity, AttackExtender.SPELL_TARGET pushTarget )
    {
        if(HasSpell( CHARACTER_SPELL_TYPE.SPELL_SUPER_ARMOR ) == true)
        {
            if(pushTarget != AttackExtender.SPELL_TARGET.PUSH_ONLY_INTERNAL )
            {
                return;
            }
        }

        // Internal pushes skip the weight scaling and the IgnoreExternalPush flag. External pushes
        // are divided by a non-zero weight; for example, 300 with weight 2 becomes 150.
        if( pushTarget == AttackExtender.SPELL_TARGET.PUSH_ONLY_INTERNAL )
        {
            CharacterMovement.Command_InternalPush( pushedVelocity );
        }
        else
        {
            if(CharacterMovement.IgnoreExternalPush == true)
            {
                return;
            }

            if( CharacterGameData.PrefabCharacterInfo.Weight != 0.0f )
            {
                pushedVelocity /= CharacterGameData.PrefabCharacterInfo.Weight;
            }
            CharacterMovement.Command_ExternalPush( pushedVelocity );
        }
    }

    public bool IsFlipped()
    {
        return CharacterIsFlipped;
    }

    /// <summary>
    /// Flipping rotates the root 180° about y.
    /// </summary>
    public void SetFlipped(bool flipped)
    {
        if( flipped == true)
        {
            transform.localRotation = Quaternion.Euler( 0, 180, 0 );
        }
        else
        {
            transform.localRotation = Quaternion.identity;
        }

        CharacterIsFlipped = flipped;
        // Rotating NoFlipEffectBase another 180° cancels the root's rotation, so its contents keep
        // their unflipped world facing.
        if(NoFlipEffectBaseObject != null )
        {
            if(flipped == true)
            {
                NoFlipEffectBaseObject.transform.localRotation = Quaternion.Euler( 0, 180, 0 );
            }
            else
            {
                NoFlipEffectBaseObject.transform.localRotation = Quaternion.identity;
            }
        }
    }

    public Quaternion GetCharacterRotation()
    {
        return transform.rotation;
    }

    /// <summary>
    /// World +x for an unflipped character and -x when flipped, the same as GetCharacterForward.
    /// </summary>
    public Vector3 GetCharacterDirection()
    {
        return ComputeCharacterDirection( Vector3.right );
    }

    public Vector3 ComputeCharacterDirection( Vector3 directionInModel )
    {
        Vector3 direction = GetCharacterRotation() * ( directionInModel );
        return direction;
    }

    public Vector3 ComputeCharacterDirectionInModel( Vector3 directionInWorld )
    {
        Quaternion characterRotation = GetCharacterRotation();
        Quaternion inverseRotation = Quaternion.Inverse( characterRotation );
        Vector3 direction = inverseRotation * directionInWorld;
        return direction;
    }

    public Vector3 GetFlipDirection()
    {
        if( IsFlipped() == false )
        {
            return Vector3.right;
        }
        else
        {
            return Vector3.left;
        }
    }

    public float GetAvatarBaseToCenter()
    {
        return AvatarBaseToCenter;
    }

    /// <summary>
    /// The controller radius times the root's lossy x scale. For example, radius 20 at scale 1.5
    /// gives 30. Without a controller the result is 0.
    /// </summary>
    public float GetCharacterControllerRadius()
    {
        CharacterController characterController = this.gameObject.GetComponent<CharacterController>();
        if(characterController == null)
        {
            return 0;
        }
        return ( characterController.radius * ( transform.lossyScale.x ));
    }

    /// <summary>
    /// Target: the random aggro enemy when within the skill's X range, else the skill's own search.
    /// Without a target, the position is the character's own.
    /// </summary>
    private void RunSkill( CharacterOwnedSkill owndSkillToRun )
    {
        PlayTeam enemyTeam = FindEnemyTeam();
        Vector3 characterRandomAroundPosition;
        Character characterInEnemeyTeam = null;
        if(enemyTeam != null )
        {
            characterInEnemeyTeam = enemyTeam.PlayTeamUtil.FindRandomAggroCharacter( null, out characterRandomAroundPosition );
        }

        Character targetCharacter = null;
        if ( (characterInEnemeyTeam != null) && (owndSkillToRun.AttachedSkill.IsAttackableRangeX( this, characterInEnemeyTeam )) )
        {
            targetCharacter = characterInEnemeyTeam;
        }
        if( targetCharacter == null )
        {
            targetCharacter = owndSkillToRun.AttachedSkill.FindTargetCharacter();
        }
        Vector3 targetPosition = transform.position;
        if (targetCharacter != null)
        {
            targetPosition = targetCharacter.transform.position;
        }

        // Instant skills run without changing state. Other skills enter the skill state.
        if(owndSkillToRun.AttachedSkill.SkillStartingType == SKILL_STARTING_TYPE.STARTING_INSTANT )
        {
            owndSkillToRun.AttachedSkill.RunInstantStartingSkill( owndSkillToRun );
        }
        else
        {
            AiGoSkill( targetCharacter, targetPosition, owndSkillToRun );
        }
    }

    /// <summary>
    /// Ground is the plane y = 0, and the shadow stays on the ShadowHeightFromBase plane under the
    /// feet.
    /// </summary>
    private void UpdateShadow()
    {
        if(ShadowBaseObject != null )
        {
            Vector3 basePosition = GetCharacterBasePosition();

            Vector3 shadowGroundPosition = new Vector3( basePosition.x, 0, basePosition.z );
            Vector3 shadowHeightPosition = new Vector3( basePosition.x, Character.ShadowHeightFromBase, basePosition.z );
            // The height of the feet above ground decides the three cases below.
            float shadowHeighDiff = basePosition.y - shadowGroundPosition.y;
            float avgShadowScale = 1.0f;
            if ( 0 <= shadowHeighDiff )
            {
                if ( ShadowBaseObject.activeSelf == false)
                {
                    ShadowBaseObject.SetActive( true );
                }
                // Shrinks 0.5% per unit of height, down to 0.4. For example, height 40 gives 0.8,
                // and 120 or more gives 0.4.
                float shadowRatio = 1.0f - shadowHeighDiff * 0.005f;
                if( shadowRatio < 0.4f )
                {
                    shadowRatio = 0.4f;
                }

                ShadowBaseObject.transform.localScale = new Vector3( shadowRatio, shadowRatio, shadowRatio );
                ShadowBaseObject.transform.position = shadowHeightPosition;

                avgShadowScale = shadowRatio;
            }
            else if ( -( GetAvatarBounds().size.y ) <= shadowHeighDiff )
            {
                // Slightly below ground, down to the avatar's height, the shadow shows at full
                // scale. Deeper than that it is hidden.
                ShadowBaseObject.transform.localScale = Vector3.one;
                ShadowBaseObject.transform.position = shadowHeightPosition;
            }
            else
            {
                ShadowBaseObject.SetActive( false );
            }

            // A sprite shadow's alpha follows its scale times the tint alpha, so it fades as the
            // character rises.
            if (ShadowObject != null && ( ShadowObject.GetComponent<Renderer>() != null ) && ( ShadowObject.GetComponent<Renderer>() is SpriteRenderer ))
            {
                SpriteRenderer shadowSpriteRenderer = (SpriteRenderer)( ShadowObject.GetComponent<Renderer>() );
                Color shadowColor = shadowSpriteRenderer.color;
                shadowColor.a = avgShadowScale * CharacterColor.a;
                shadowSpriteRenderer.color = shadowColor;
            }
        }
    }

    private void UpdateTeamGlow()
    {
        if(TeamGlowUi != null )
        {
            Vector3 basePosition = GetCharacterBasePosition();
            Vector3 TeamGlowPosition = new Vector3( basePosition.x, Character.TeamGlowFromBase, basePosition.z );
            TeamGlowUi.transform.position = TeamGlowPosition;
        }
    }

    public List<CharacterOwnedSkill> GetOwnedSkills()
    {
        return OwnedSkills;
    }

    public List<Skill> GetAttachedSkills()
    {
        return AttachedSkills;
    }


    /// <summary>
    /// Runs the skill and may roll a follow-up.
    /// </summary>
    public void ForceRunSkillManualy(string skillTreeName, int chainCount)
    {
        ForceRunSkillManualyWithCheckingNextSkill( skillTreeName, chainCount, true );
    }

    /// <summary>
    /// An unknown tree and chain count does nothing.
    /// </summary>
    public void ForceRunSkillManualyWithCheckingNextSkill( string skillTreeName, int chainCount , bool checkNextSkill)
    {
        CharacterOwnedSkill ownedSkill = FindCharacterOnwedSkill( skillTreeName, chainCount );
        if (ownedSkill == null)
        {
            return;
        }

        RunSkill( ownedSkill );
        if( checkNextSkill == true )
        {
            InsertNextSkill( ownedSkill );
        }
    }

    /// <summary>
    /// Rolls the chain skill's follow-up probability. A probability of 0 never adds one. Because
    /// Random.Range on floats includes both ends, a probability of 1 always adds one.
    /// </summary>
    private void InsertNextSkill( CharacterOwnedSkill ownedSkill )
    {
        SkillTree.NextAttackSkillTree nextSkillTree = ownedSkill.ChainSkillInfoPrefab.NextAttackSkillTree;
        if (nextSkillTree == null)
        {
            return;
        }

        if( nextSkillTree.Probability == 0 )
        {
            return;
        }

        // Example: Probability 0.3 with a roll of 0.25 queues the follow-up, while a roll of 0.31
        // does not.
        float probValue = UnityEngine.Random.Range( 0.0f, 1.0f );
        bool takeNextAttack = ( probValue <= nextSkillTree.Probability );
        if( takeNextAttack == false )
        {
            return;
        }

        ChainSkill addingSkill;
        addingSkill = new ChainSkill();
        addingSkill.SkillTreeName = nextSkillTree.SkillTreeName;
        addingSkill.ChainCount = nextSkillTree.ChainCount;
        addingSkill.NextAttacking = true;
        // Inserted at the front so that it runs before older queued requests. NextAttacking keeps
        // it from rolling again.
        PuzzleSkills.Insert( 0, addingSkill );
    }

    /// <summary>
    /// Looks up by RawSkillName and runs without rolling a follow-up.
    /// </summary>
    public void ForceRunSkillManualyFaked( string skillName )
    {
        CharacterOwnedSkill ownedSkill = OwnedSkills.Find( x => x.RawSkillName == skillName );
        if( ownedSkill == null )
        {
            return;
        }

        RunSkill( ownedSkill );
    }

    /// <summary>
    /// Resets the avatar's "root" child to its identity local transform. It does nothing when
    /// either the avatar or "root" is missing.
    /// </summary>
    public void ResetRootTransform()
    {
        GameObject avatarObject = FindAvatarGameObject();
        if(avatarObject == null)
        {
            return;
        }

        Transform rootTransform = avatarObject.transform.Find("root");
        if(rootTransform == null )
        {
            return;
        }

        rootTransform.localPosition = Vector3.zero;
        rootTransform.localScale = Vector3.one;
        rootTransform.localRotation = Quaternion.identity;
    }

    /// <summary>
    /// Forwards the end of the recorded layer-0 animation to the matching state, and only when the
    /// current pattern agrees: Damage goes to the damage state, Death to the death state.
    /// </summary>
    public void AnimToAnimEnd()
    {
        if(this.PlayingAnimationNameLayer0 == "Damage")
        {
            if (StateManager == null)
            {
                return;
            }

            CharacterState currentState = StateManager.GetCurrentState();
            if (currentState == null)
            {
                return;
            }

            if (currentState.GetAiPattern() == CHARACTER_AI_PATTERN.AI_DAMAGE)
            {
                CharacterStateDamage damageState = (CharacterStateDamage)currentState;
                damageState.OnDamageAnimationEnd();
            }
        }
        else if(this.PlayingAnimationNameLayer0 == "Death")
        {
            if (StateManager == null)
            {
                return;
            }

            CharacterState currentState = StateManager.GetCurrentState();
            if (currentState == null)
            {
                return;
            }

            if (currentState.GetAiPattern() == CHARACTER_AI_PATTERN.AI_DEATH)
            {
                CharacterStateDeath damageState = (CharacterStateDeath)currentState;
                damageState.OnDeathAnimationEnd();
            }
        }
    }

    /// <summary>
    /// Forwards the vanish point of the death animation to the death state.
    /// </summary>
    public void AnimToDeathVanish()
    {
        if( this.PlayingAnimationNameLayer0 == "Death" )
        {
            if( StateManager == null )
            {
                return;
            }

            CharacterState currentState = StateManager.GetCurrentState();
            if( currentState == null )
            {
                return;
            }

            if( currentState.GetAiPattern() == CHARACTER_AI_PATTERN.AI_DEATH )
            {
                CharacterStateDeath damageState = (CharacterStateDeath)currentState;
                damageState.OnAnimToDeathVanish();
            }
        }
    }

    /// <summary>
    /// Every control type except MANUAL_PUZZLE counts as auto-play.
    /// </summary>
    public bool IsCharacterAutoPlay()
    {
        return ( (CharacterControlType != CHARACTER_CONTROL_TYPE.MANUAL_PUZZLE) );
    }

    public void SetCharacterControlType( CHARACTER_CONTROL_TYPE characterControlType )
    {
        CharacterControlType = characterControlType;
    }

    public void SetHpPwRefactor( float hpRefactor, float pwRefactor )
    {
        HpRefactor = hpRefactor;
        PwRefactor = pwRefactor;
    }

    /// <summary>
    /// Zero or negative gold spawns nothing. The gold is dropped at the feet.
    /// </summary>
    public void SpawnEarningGold(int destroyGold)
    {
        if( destroyGold <= 0 )
        {
            return;
        }

        Vector3 spawnPosition = GetCharacterBasePosition();
        PrefabFactory prefabFactory = PrefabFactory.GetFactory();
        if( prefabFactory == null )
        {
            return;
        }

        GameObject deathMoneyGameObject = prefabFactory.CreatePrefab( "DeathMoney" );
        DeathMoney deathMoney = deathMoneyGameObject.GetComponent<DeathMoney>();
        if (deathMoney == null)
        {
            return;
        }

        deathMoney.transform.position = spawnPosition;
        deathMoney.SetDestroyGold( destroyGold );
    }

    public void SetUserController( GameObject controllerGameObject )
    {
        UserController = controllerGameObject;
    }

    public GameObject GetUserController()
    {
        return UserController;
    }

    /// <summary>
    /// Only walking characters can be airborne. Fliers never count.
    /// </summary>
    public bool IsCharacterOnAirStruggling()
    {
        if( ( CharacterPhysicsType == CHARACTER_PHYSICS_TYPE.CHARACTER_PHYSICS_WALK ) && ( CharacterMovement.CharacterIsOnGround == false ) )
        {
            return true;
        }

        return false;
    }

    public bool IsGroundCharacterOnGround()
    {
        if( ( CharacterPhysicsType == CHARACTER_PHYSICS_TYPE.CHARACTER_PHYSICS_WALK ) && CharacterMovement.CharacterIsOnGround == true )
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// In the damage state, the character counts as thrown about when its push speed exceeds 1 or
    /// any ground impact is recorded.
    /// </summary>
    public bool IsCharacterOnAirDamageImpact()
    {
        bool isDamageState = false;
        CharacterState state = StateManager.GetCurrentState();
        if( state != null && (state.GetAiPattern() == CHARACTER_AI_PATTERN.AI_DAMAGE ) )
        {
            isDamageState = true;
        }

        if(isDamageState==false)
        {
            return false;
        }

        Vector3 pushedVolocity = CharacterMovement.ExternalForce.Velocity;
        if(1.0f < pushedVolocity.magnitude )
        {
            return true;
        }
        if( 0 < CharacterMovement.GroundCollisionImpact )
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Same idea as above, with a threshold of 2 on both push speed and ground impact.
    /// </summary>
    private bool IsDamagedImpact()
    {
        CharacterState state = StateManager.GetCurrentState();
        if( state != null )
        {
            CHARACTER_AI_PATTERN pattern = state.GetAiPattern();
            if( pattern == CHARACTER_AI_PATTERN.AI_DAMAGE )
            {
                if(2.0f < CharacterMovement.ExternalForce.Velocity.magnitude)
                {
                    return true;
                }

                if(2.0f < CharacterMovement.GroundCollisionImpact)
                {
                    return true;
                }

            }
        }
        return false;
    }

    private bool IsGrabbed()
    {
        CharacterState state = StateManager.GetCurrentState();
        if( state != null )
        {
            CHARACTER_AI_PATTERN pattern = state.GetAiPattern();
            if( pattern == CHARACTER_AI_PATTERN.AI_GRABBED )
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// False while grabbed, while thrown by damage, or while stunned or frozen.
    /// </summary>
    public bool IsControllable()
    {
        if(IsGrabbed() == true)
        {
            return false;
        }

        if( IsDamagedImpact() == true )
        {
            return false;
        }

        if (HasUnmovableSpell() == true)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Blocks skill input for the same conditions as IsControllable.
    /// </summary>
    public bool IsSkillInputEnable()
    {
        if (IsGrabbed() == true)
        {
            return false;
        }

        if (IsDamagedImpact() == true)
        {
            return false;
        }

        if (HasUnmovableSpell() == true)
        {
            return false;
        }

        if( (CharacterMovement.CharacterIsOnGround == false) && GetPlayingOwnedSkill() != null )
        {
            return true;
        }

        return true;
    }

    public bool IsFlipEable()
    {
        if( IsControllable() == false)
        {
            return false;
        }

        return true;
    }


    /// <summary>
    /// Zero with pressed = false when there is no controller or it is not pressed.
    /// </summary>
    public Vector2 GetMovingInput(out bool pressed)
    {
        pressed = false;

        GameObject controllerGameObject = GetUserController();
        if( controllerGameObject == null )
        {
            return Vector2.zero;
        }

        UserController userController = controllerGameObject.GetComponent<UserController>();
        if( userController == null )
        {
            return Vector2.zero;
        }

        if( userController.IsPressed() == true)
        {
            pressed = true;
            return userController.GetMovingDir();
        }
        else
        {
            return Vector2.zero;
        }
    }

    public CHARACTER_ALIVE_STATE GetAliveState()
    {
        return AliveState;
    }

    public void SetAliveState(CHARACTER_ALIVE_STATE aliveState)
    {
        AliveState = aliveState;
    }

    public bool IsDead()
    {
        return ( AliveState == CHARACTER_ALIVE_STATE.DEAD );
    }


    public bool IsAlive()
    {
        return ( AliveState == CHARACTER_ALIVE_STATE.ALIVE );
    }

    public bool IsSpawnning()
    {
        return ( AliveState == CHARACTER_ALIVE_STATE.SPAWNNING);
    }

    /// <summary>
    /// Marks the character alive, resets it to the None state, and reactivates the object if it was
    /// hidden.
    /// </summary>
    public void Revive()
    {
        SetAliveState( CHARACTER_ALIVE_STATE.ALIVE );
        StateManager.ChangeState( CharacterStateNone.MakeStateParams() );
        if( this.gameObject.activeSelf == false )
        {
            this.gameObject.SetActive( true );
        }
    }

    public Troop GetOwnerTroop()
    {
        return OwnerTroop;
    }

    public void SetOwnerTroop( Troop troop )
    {
        OwnerTroop = troop;
    }

    public void SetUnbeatable( bool unbeatable )
    {
        Unbeatable = unbeatable;
    }

    public bool IsUnbeatable()
    {
        return Unbeatable;
    }

    public void SetAsCreature( bool characterIsCreature )
    {
        CharacterIsCreature = characterIsCreature;
    }

    public bool IsCreature()
    {
        return CharacterIsCreature;
    }

    public bool HasBranchSkillMode()
    {
        return SpellManager.HasSpellTypeObject( CHARACTER_SPELL_TYPE.SPELL_BRANCH_SKILL );
    }

    public CHARACTER_AI_PATTERN GetAiPattern()
    {
        CharacterState currentState = StateManager.GetCurrentState();
        if(currentState != null)
        {
            return currentState.GetAiPattern();
        }

        return CHARACTER_AI_PATTERN.AI_NONE;
    }

    /// <summary>
    /// Randomly picks which chain count of this tree is active next, with the same selection rule
    /// as InitSkillAttackableTime but without resetting gauges. User main or socket trees and
    /// single-chain levels are left alone.
    /// </summary>
    public void StartChainSkill(CharacterOwnedSkill ownedSkill)
    {
        if( IsUserCharacter() == true)
        {
            if( ( ownedSkill.SkillTreeDataPrefab.SkillAttachedType == SKILL_ATTACHED_TYPE.SKILL_ATTACHED_MAIN )
             || ( ownedSkill.SkillTreeDataPrefab.SkillAttachedType == SKILL_ATTACHED_TYPE.SKILL_ATTACHED_SOCKET ) )
            {
                return;
            }
        }

        List<SkillTree.ChainSkillInfo> chainSkillInfoPrefabList = ownedSkill.SkillTreeLevelInfoPrefab.ChainSkills;
        if ( chainSkillInfoPrefabList.Count == 1 )
        {
            return;
        }

        int pickedChainSkillIndex = UnityEngine.Random.Range( 0, ownedSkill.SkillTreeLevelInfoPrefab.ChainSkills.Count );
        int pickedChainCount = ownedSkill.SkillTreeLevelInfoPrefab.ChainSkills[pickedChainSkillIndex].ChainCount;

        SkillTree callingSkillTree = ownedSkill.SkillTreeDataPrefab.FindSkillTree();
        foreach ( CharacterOwnedSkill skillItem in OwnedSkills )
        {
            SkillTree skillInfo = skillItem.SkillTreeDataPrefab.FindSkillTree();
            if ( skillInfo.name != callingSkillTree.name )
            {
                continue;
            }

            if(skillItem.SkillTreeDataPrefab.SkillAttachedType != ownedSkill.SkillTreeDataPrefab.SkillAttachedType )
            {
                continue;
            }

            skillItem.SkillIsActivated = ( skillItem.ChainSkillInfoPrefab.ChainCount == pickedChainCount );
        }

    }

    /// <summary>
    /// The largest range among activated, auto-playable skills, or 0 when none qualify.
    /// </summary>
    public float GetSkillMaxRange()
    {
        float maxDistance = 0;
        bool isFlipped = IsFlipped();

        foreach (CharacterOwnedSkill ownedSkill in OwnedSkills)
        {
            if (ownedSkill.SkillIsActivated == false)
            {
                continue;
            }

            if (CanBeAutoPlayingSkill( ownedSkill ) == true)
            {
                Skill skill = ownedSkill.AttachedSkill;
                float distance = skill.GetPlayingAttackableRange( isFlipped );
                if (maxDistance < distance)
                {
                    maxDistance = distance;
                }
            }
        }

        return maxDistance;
    }

    /// <summary>
    /// The smallest range among attached skills that do not target self, activated or not. Without
    /// such skills the result is 0.
    /// </summary>
    private float ComputeMinSkillRange()
    {
        float minDistance = 0;
        Skill minSkill = null;
        bool isFlipped = IsFlipped();

        foreach (Skill skill in AttachedSkills)
        {
            if (skill.TargetSide == SKILL_TARGET_SIDE_TYPE.TARGET_ME)
            {
                continue;
            }

            float distance = skill.GetPlayingAttackableRange( isFlipped );
            if (minSkill == null)
            {
                minSkill = skill;
                minDistance = distance;
            }
            else
            {
                if (distance < minDistance)
                {
                    minSkill = skill;
                    minDistance = distance;
                }
            }
        }

        return minDistance;
    }
    /// <summary>
    /// Like ComputeMinSkillRange, but counts only ATTACK_MELEE skills, not body throws.
    /// </summary>
    private float ComputeMinMeleeSkillRange()
    {
        float minDistance = 0;
        Skill minSkill = null;
        bool isFlipped = IsFlipped();

        foreach (Skill skill in AttachedSkills)
        {
            if (skill.TargetSide == SKILL_TARGET_SIDE_TYPE.TARGET_ME)
            {
                continue;
            }

            if (skill.AttackType != ATTACK_TYPE.ATTACK_MELEE)
            {
                continue;
            }

            float distance = skill.GetPlayingAttackableRange( isFlipped );
            if (minSkill == null)
            {
                minSkill = skill;
                minDistance = distance;
            }
            else
            {
                if (distance < minDistance)
                {
                    minSkill = skill;
                    minDistance = distance;
                }
            }
        }

        return minDistance;
    }

    /// <summary>
    /// In play mode the value is computed once per game tick and reused within that tick. In the
    /// editor it is recomputed on every call.
    /// </summary>
    public float GetMinSkillRange()
    {
        if( Application.isPlaying == false )
        {
            return ComputeMinSkillRange();
        }

        if( GameUpdatingTicker.GetTick() != MinSkillRangeUpdatingTick )
        {
            MinSkillRange = ComputeMinSkillRange();
            MinSkillRangeUpdatingTick = GameUpdatingTicker.GetTick();
        }
        return MinSkillRange;
    }

    public float GetMinMeleeSkillRange()
    {
        if( Application.isPlaying == false )
        {
            return ComputeMinMeleeSkillRange();
        }

        if( GameUpdatingTicker.GetTick() != MinMeleeSkillRangeUpdatingTick )
        {
            MinMeleeSkillRange = ComputeMinMeleeSkillRange();
            MinMeleeSkillRangeUpdatingTick = GameUpdatingTicker.GetTick();
        }
        return MinMeleeSkillRange;
    }



    public void PlayFollowMeEffect()
    {
        if(FollowMeUi == null)
        {
            return;
        }

        Animation animation = FollowMeUi.GetComponent<Animation>();
        animation.Play();
    }

    public bool IsMeleeCharacter()
    {
        return CharacterInfo.IsMeleeCharacter( AttackType );
    }

    public bool IsBossCharacter()
    {
        return CharacterIsBoss;
    }

    /// <summary>
    /// The boss scale comes from the avatar's AvatarInfo. Without an avatar, a boss keeps its
    /// previous scale factor.
    /// </summary>
    public void SetCharacterIsBoss( bool characterIsBoss )
    {
        CharacterIsBoss = characterIsBoss;
        if( characterIsBoss == false )
        {
            AvatarSpawningBossScale = 1.0f;
        }
        else
        {
            GameObject avatarGameObject = FindAvatarGameObject();
            if ( avatarGameObject != null )
            {
                AvatarInfo avatarInfo = avatarGameObject.GetComponent<AvatarInfo>();
                AvatarSpawningBossScale = avatarInfo.BossScale;
            }
        }
    }

    public void SetKillingRatioOnStage(float killingRatioOnStage)
    {
        KillingRatioOnStage = killingRatioOnStage;
    }

    public float GetKillingRatioOnStage()
    {
        return KillingRatioOnStage;
    }

    public void ChangeAi( GameObject aiPrefab )
    {
        StateManager.CreateAiBrain( aiPrefab );
    }


    public void SetRewardItemIndices(List<int> itemIndices)
    {
        RewardItemIndices = itemIndices;
    }

    public List<int> GetRewardItemIndices()
    {
        return RewardItemIndices;
    }

    /// <summary>
    /// Boxes spread 30 units along x by order: 0, 30, 60 and so on.
    /// </summary>
    private static void SpawnTreasureBox( Character victimCharacter, int rewardItemIndex, int boxOrderedIndex )
    {
        PrefabFactory prefabFactory = PrefabFactory.GetFactory();
        GameObject treasureBoxObject = prefabFactory.CreatePrefab( "TreasureBox" );

        if (treasureBoxObject != null)
        {
            Vector3 spawningPosition = victimCharacter.transform.position;
            spawningPosition.x += (boxOrderedIndex * 30);
            treasureBoxObject.transform.position = spawningPosition;
        }

        CDebug.Log( "Spawned TreasureBox: monster = " + victimCharacter.gameObject.name + ", reward index = " + rewardItemIndex );
    }

    /// <summary>
    /// A character without a troop counts as not computer-controlled.
    /// </summary>
    public bool IsComputerCharacter()
    {
        if(OwnerTroop == null)
        {
            return false;
        }

        return (GetOwnerTroop().GetOwnerPlayer().IsUser()==false);
    }

    /// <summary>
    /// Pair with SetCharacterColorTime. A time of -1 holds the color until changed.
    /// </summary>
    public void SetCharacterColor( Color characterColor )
    {
        CharacterColor = characterColor;
    }

    public void SetCharacterColorTime(float characterColorTime)
    {
        CharacterColorTime = characterColorTime;
    }

    /// <summary>
    /// A character without a troop counts as local.
    /// </summary>
    public bool IsRemoteCharacter()
    {
        if( OwnerTroop != null )
        {
            return OwnerTroop.GetOwnerPlayer().IsRemotePlayer();
        }
        return false;
    }

    public void SetShowDamgeText( bool showDamgeText )
    {
        ShowDamgeText = showDamgeText;
    }

}
