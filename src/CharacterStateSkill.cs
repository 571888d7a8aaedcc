/*
 * Plays one owned skill from start to finish and then hands the character back to idle. Entry
 * resolves the skill, applies chain-skill weapon overrides, seeds its randomness, stops movement,
 * picks the normal or branch animation, starts the skill on the target and begins the chain. Each
 * update watches a flag set by OnSkillAnimationEnd and, for user-controlled characters, applies
 * steering or facing input. Exit reverses entry: lifetime objects are destroyed, overrides
 * cleared, the skill ended, pivot movement stopped and any directing slow-down removed.
 */
using UnityEngine;
using System;
using System.Collections.Generic;


public class CharacterStateSkill : CharacterState
{
	CharacterStateSkillParams	ThisStateParams;
	/// <summary>
	/// Name of the animation actually played, the skill name or its "_Branch" form, reused on exit
	/// to jump that same animation forward.
	/// </summary>
	String	PlayingSkillAnimName = String.Empty;

	GameObject		MovingPivotObject;
	/// <summary>
	/// Offset of the pivot from the avatar, captured when SetMovingPivotOn is called.
	/// </summary>
	Vector3			MovingPivotPreviousPosition;
	/// <summary>
	/// Reset to false on each entry; only SetFlipOn turns it on, and it gates both facing changes
	/// and the flip flag passed to UpdateInput.
	/// </summary>
	bool			UserCanControlFlip;

	CharacterMovingAnimAsist	MovingAnimAsist = new CharacterMovingAnimAsist();
	CharacterMovingControlAsist	MovingControlAsist = new CharacterMovingControlAsist();
	/// <summary>
	/// True only while a BRANCH_AND_MOVING skill is playing and the character stays in branch mode.
	/// </summary>
	bool						SkillIsPlayingMoving;
	/// <summary>
	/// Persists across entries so the moving animation names are set up once per state instance.
	/// </summary>
	bool						MovingAnimAsistIsInitialized;
	bool						IsUserControl;

	bool						SkillAnimationIsEnd;

	/// <summary>
	/// Objects registered through AddOnLifetimeObject, destroyed when the state exits.
	/// </summary>
	List<GameObject>			OnLifetimeObjects = new List<GameObject>();
	/// <summary>
	/// Weapons whose info was replaced by chain-skill overrides, kept so exit can revert exactly
	/// those.
	/// </summary>
	List<WeaponObject>			ExtendedWeapons = new List<WeaponObject>();



	public class CharacterStateSkillParams : CharacterStateParams
	{
		public bool		DirectingMode;
		public bool		SlowOnStarting;
		public Character.CharacterOwnedSkill	AiOwnedSkill;
		public Character						AiTargetCharacter;
		public Vector3							AiTargetLocation;
		public bool								AiIsTargeting;
		/// <summary>
		/// Seed handed to the skill on entry; imports without the field use 1.
		/// </summary>
		public uint								RandomSeed;

		public CharacterStateSkillParams()
			: base()
		{
		}



		public override CharacterState.CharacterStateParams Duplicate()
		{
			return	base.Duplicate();
		}



		public override JSONObject ExportToJsonObject(Character ownerCharacter)
		{
			JSONObject	retJsonObject = base.ExportToJsonObject(ownerCharacter);

			retJsonObject.AddField("DirectingMode", this.DirectingMode);
			retJsonObject.AddField("SlowOnStarting", this.SlowOnStarting);
			// The skill and target are written as references through helpers so the receiver can
			// resolve them against its own characters.
			retJsonObject.AddField("AiOwnedSkill", CharacterOwnedSkillToJSONObject(this.AiOwnedSkill));
			retJsonObject.AddField("AiTargetCharacter", CharacterToJSONObject(this.AiTargetCharacter));
			retJsonObject.AddField("AiTargetLocation", Vector3ToJSONObject(this.AiTargetLocation));
			retJsonObject.AddField("AiIsTargeting", this.AiIsTargeting);
			retJsonObject.AddField("RandomSeed", this.RandomSeed);

			return	retJsonObject;
		}



		public override void ImportFromJsonObject(Character ownerCharacter, JSONObject jsonData)
		{
			base.ImportFromJsonObject(ownerCharacter, jsonData);

			jsonData.GetField(ref this.DirectingMode, "DirectingMode", false);
			jsonData.GetField(ref this.SlowOnStarting, "SlowOnStarting", false);
			// A null skill here is logged; OnEnterState then sends the character back to idle.
			this.AiOwnedSkill = CharacterOwnedSkillFromJSONObject(ownerCharacter, jsonData.GetField("AiOwnedSkill"));
			this.AiTargetCharacter = CharacterFromJSONObject(jsonData.GetField("AiTargetCharacter"));
			this.AiTargetLocation = Vector3FromJSONObject(jsonData.GetField("AiTargetLocation"));
			jsonData.GetField(ref this.AiIsTargeting, "AiIsTargeting", false);
			jsonData.GetField(ref this.RandomSeed, "RandomSeed", 1u);

			if(this.AiOwnedSkill == null)
			{
				UnityEngine.Debug.Log("skill recv: " + jsonData.print(true));
			}
		}
	};



	public CharacterStateSkill()
		: base()
	{
	}



	public override CharacterStateParams	OnEnterState()
	{
		this.ThisStateParams = (CharacterStateSkillParams)(this.StateParams);

		var character = StateManager.OwnerCharacter;
		if (character == null)
		{
			return	null;
		}

        // Reset before the null-skill check so a stale end flag from an earlier skill cannot end
        // this one.
        this.SkillAnimationIsEnd = false;

		// A skill this peer could not resolve is not played.
		if (this.ThisStateParams.AiOwnedSkill == null)
		{
			return	CharacterStateIdle.MakeStateParams();
		}

		// True when the character has a user controller object; captured once for the whole skill.
		this.IsUserControl = character.GetUserController() != false;

		var ownedSkill = this.ThisStateParams.AiOwnedSkill.AttachedSkill;

		// Paired with ResetPlayingSkillParamsToToAttachedSkill on exit.
		this.ThisStateParams.AiOwnedSkill.SetPlayingSkillParamsToToAttachedSkill();
		this.ChangeToSkillTreeAttackExters(ownedSkill, this.ThisStateParams.AiOwnedSkill.ChainSkillInfoPrefab);

		this.UserCanControlFlip = false;

		// Seeded before StartSkill so the skill's randomness follows the RandomSeed that travels
		// with the params.
		ownedSkill.SetSkillRandomSeed(ThisStateParams.RandomSeed);

		StateManager.OwnerCharacter.CharacterMovement.Command_InternalStop();
		// Branch animations need both the character in branch mode and a skill with a branch type;
		// e.g. a skill object named Slash plays "Slash_Branch".
		if ((StateManager.OwnerCharacter.HasBranchSkillMode() == true) &&
			(this.ThisStateParams.AiOwnedSkill.AttachedSkill.BranchSkillType != BRANCH_SKILL_TYPE.BRANCH_NONE))
		{
			this.PlayingSkillAnimName = this.ThisStateParams.AiOwnedSkill.AttachedSkill.name + "_Branch";
			StateManager.OwnerCharacter.PlayAnimation(this.PlayingSkillAnimName);

			BRANCH_SKILL_TYPE	branchSkillType = this.ThisStateParams.AiOwnedSkill.AttachedSkill.BranchSkillType;
			// Only the moving branch hands the body to the Skill_Idle, Skill_Walk and Skill_Run
			// animations and enables steering.
			if(branchSkillType == BRANCH_SKILL_TYPE.BRANCH_AND_MOVING)
			{
				this.InitMovingAssist();
				this.MovingAnimAsist.PlayMovingAnimation();
				this.SkillIsPlayingMoving = true;
			}
			else
			{
				this.SkillIsPlayingMoving = false;
			}
		}
		else
		{
			this.PlayingSkillAnimName = this.ThisStateParams.AiOwnedSkill.AttachedSkill.name;
			StateManager.OwnerCharacter.PlayAnimation(this.PlayingSkillAnimName);
			this.SkillIsPlayingMoving = false;
		}

		// With no target character the animation still plays but StartSkill is not called.
		if (this.ThisStateParams.AiTargetCharacter != null)
		{
			this.ThisStateParams.AiOwnedSkill.AttachedSkill.StartSkill(this.ThisStateParams.AiTargetCharacter.gameObject, this.ThisStateParams.AiTargetLocation, this);
		}

		this.ThisStateParams.AiOwnedSkill.UseAttackableTime();
		StateManager.OwnerCharacter.StartChainSkill(this.ThisStateParams.AiOwnedSkill);

		// Only socket-attached skills of user characters that are not creatures announce their
		// skill name.
		if(this.ThisStateParams.AiOwnedSkill.SkillTreeDataPrefab.SkillAttachedType == SKILL_ATTACHED_TYPE.SKILL_ATTACHED_SOCKET && 
			StateManager.OwnerCharacter.IsUserCharacter() &&
			StateManager.OwnerCharacter.CharacterGameData.PrefabCharacterInfo.DefaultRoleType != ROLE_TYPE.ROLE_CREATURE )
		{
            SkillTree skillTree = this.ThisStateParams.AiOwnedSkill.SkillTreeDataPrefab.FindSkillTree();
            if (skillTree != null)
            {
                MultiLanguage.ProperLangText skillName = MultiLanguage.ToText(skillTree.gameObject, skillTree.ExplanationName);
                StateManager.OwnerCharacter.SpeakSkillName(skillName.Text);
            }
		}

        if (ThisStateParams.DirectingMode == true)
        {
            this.OnDirectingSkillStart();
        }

		return	null;
	}



	/// <summary>
	/// UpdateMovingSkillMode runs first so a character that left branch mode stops steering this
	/// same frame; remote characters never leave through the animation-end flag here.
	/// </summary>
	public override CharacterStateParams	OnUpdateState()
	{
		if(StateManager.OwnerCharacter == null)
		{
			return null;
		}

		this.UpdateMovingSkillMode();

		if (!StateManager.OwnerCharacter.IsRemoteCharacter() && this.SkillAnimationIsEnd == true)
		{
			return  CharacterStateIdle.MakeStateParams();
		}

		if (this.IsUserControl == false)
		{
			return	null;
		}

		if (this.SkillIsPlayingMoving == true)
		{
			this.UpdateUserUserControl();
		}
		else
		{
			this.UpdateUserFlipControl();
		}

		return	null;
	}



	/// <summary>
	/// Facing follows the sign of the input's x; e.g. x = -0.3 flips the character, x = 0 leaves it
	/// as it is.
	/// </summary>
	private void	UpdateUserFlipControl()
	{
		if (this.UserCanControlFlip == false)
		{
			return;
		}

		GameObject character = StateManager.OwnerCharacter.GetUserController();
		if (character == null)
		{
			return;
		}

		UserController userController = character.GetComponent<UserController>();
		if (userController.IsPressed() == true)
		{
			Vector2	moveDir = userController.GetMovingDir();
			if (moveDir.x != 0)
			{
				if (moveDir.x < 0)
				{
					this.StateManager.OwnerCharacter.SetFlipped(true);
				}
				else
				{
					this.StateManager.OwnerCharacter.SetFlipped(false);
				}
			}
		}
	}



	/// <summary>
	/// Speed follows input every frame with no smoothing, and the animation assistant picks the
	/// matching moving animation.
	/// </summary>
	private void	UpdateUserUserControl()
	{
		// 입력에 따라 바로바로 스피드가 결정된다.
		float	controllingSpeed = 0.0f;
		bool	inputIsOn;
		Vector2	moveDir;
		this.MovingControlAsist.UpdateInput(this.UserCanControlFlip, out controllingSpeed, out inputIsOn, out moveDir);

		this.MovingAnimAsist.ControllingMovingSpeed = controllingSpeed;
		this.MovingAnimAsist.UpdateMovingAnimation();
	}



	/// <summary>
	/// Snaps the transform to the received data, then keeps moving toward the given direction at
	/// full animation speed.
	/// </summary>
	public override void	SetMovementByRemoteUser(RelayPackets.TransformData transformData, Vector3 toward, float speed)
	{
		var character = StateManager.OwnerCharacter;
		if (character == null)
		{
			return;
		}

		transformData.CopyTo(character.transform);

		character.CharacterMovement.Command_MoveToward(toward,
													   speed,
													   1000000.0f,
													   1000000.0f,
													   true,
													   CharacterMovement.FLIP_COMMAND_TYPE.FLIP_UNKNWON);

		this.MovingAnimAsist.ControllingMovingSpeed = 1f;
		this.MovingAnimAsist.UpdateMovingAnimation();
	}



	/// <summary>
	/// Lifetime objects are destroyed before the null-skill return, so they are cleaned up in both
	/// paths.
	/// </summary>
	public override void	OnExitState()
	{
		this.DestroyOnLifetimeObjects();

		// Nothing was started for an unresolved skill (see OnEnterState).
		if (this.ThisStateParams.AiOwnedSkill == null)
		{
			this.ThisStateParams = null;
			this.StateParams = null;
			return;
		}

		var ownedSkill = this.ThisStateParams.AiOwnedSkill.AttachedSkill;

		this.ThisStateParams.AiOwnedSkill.ResetPlayingSkillParamsToToAttachedSkill();
		this.ClearSkillTreeAttackExters();

		// The played animation is jumped to 1.0 before EndSkill runs.
		StateManager.OwnerCharacter.JumpAnimationTo(this.PlayingSkillAnimName, 1.0f);
		ownedSkill.EndSkill();

		this.SetMovingPivotOff();

		StateManager.OwnerCharacter.CharacterMovement.Command_InternalStop();

        if (this.ThisStateParams.DirectingMode == true)
        {
            this.OnDirectingSkillEnd();
        }

        this.ThisStateParams = null;
        this.StateParams = null;
	}



	/// <summary>
	/// The null test also skips objects already destroyed elsewhere; the list is cleared so the
	/// next skill starts empty.
	/// </summary>
	void	DestroyOnLifetimeObjects()
	{
		foreach (var onLifetimeObject in this.OnLifetimeObjects)
		{
			if (onLifetimeObject != null)
			{
				GameObject.Destroy(onLifetimeObject);
			}
		}

		this.OnLifetimeObjects.Clear();
	}



	/// <summary>
	/// Turns toward AiTargetLocation only for non-melee skills not aimed at the caster itself, and
	/// only when AiIsTargeting is set.
	/// </summary>
	void	FlipToTargetIfRangeSkill(Skill skill, Character ownerCharacter)
	{
		if (skill.IsMeleeDamageAttack() != true &&
			skill.TargetSide != SKILL_TARGET_SIDE_TYPE.TARGET_ME &&
			this.ThisStateParams.AiIsTargeting == true)
		{
			ownerCharacter.CharacterMovement.SetFlipStateToAiTargetLocation(ownerCharacter, this.ThisStateParams.AiTargetLocation, 0.0f);
			ownerCharacter.CharacterMovement.ForceUpdateFlip(ownerCharacter);
		}
	}



	/// <summary>
	/// Stores the pivot and its offset from the avatar, then lets movement follow the pivot until
	/// SetMovingPivotOff.
	/// </summary>
	public void	SetMovingPivotOn(GameObject movingPivotGameObject)
	{
        if (StateManager.OwnerCharacter == null)
        {
            return;
        }

        GameObject	avatarObject = StateManager.OwnerCharacter.FindAvatarGameObject();

		this.MovingPivotObject = movingPivotGameObject;
		this.MovingPivotPreviousPosition = this.MovingPivotObject.transform.position - avatarObject.transform.position;

        StateManager.OwnerCharacter.CharacterMovement.LocalCommand_MoveWithPivotOn(this.MovingPivotObject, StateManager.OwnerCharacter);
	}



	/// <summary>
	/// Called on every exit of a resolved skill, whether or not a pivot was set.
	/// </summary>
	public void	SetMovingPivotOff()
	{
		this.MovingPivotObject = null;

		StateManager.OwnerCharacter.CharacterMovement.LocalCommand_MoveWithPivotOff();
	}



	/// <summary>
	/// One-way switch: once branch mode ends mid-skill, steering stops and the skill's continuous
	/// action is ignored for the rest of this skill.
	/// </summary>
	void	UpdateMovingSkillMode()
	{
		if (this.SkillIsPlayingMoving == true && StateManager.OwnerCharacter.HasBranchSkillMode() == false)
		{
			this.SkillIsPlayingMoving = false;
			this.ThisStateParams.AiOwnedSkill.AttachedSkill.SetContinuousActionIsIgnored(true);
		}
	}


    // Trigger or Key input으로 바로 내려가기 때문에 스킬이 처음 시전될때 호출해주어야 함
    void OnDirectingSkillStart()
    {
        // The time-scale entry added here is removed in OnDirectingSkillEnd only while
        // SlowOnStarting is still true, keeping the two calls balanced.
        if (ThisStateParams.SlowOnStarting == true)
        {
            UltimateSkillDirector ultimateSkillDirector = UltimateSkillDirector.GetUltimateSkillDirector();
            ultimateSkillDirector.AddUltimateSkillTimeScale(StateManager.OwnerCharacter);
		}
	}



	// 이 함수는 외부에서 호출한다. 따라서 public이 되었음...
	public void OnDirectingSkillEnd()
	{
		if (ThisStateParams.SlowOnStarting == true)
		{
			UltimateSkillDirector ultimateSkillDirector = UltimateSkillDirector.GetUltimateSkillDirector();
			ultimateSkillDirector.RemoveUltimateSkillTimeScale(StateManager.OwnerCharacter);
		}
	}



	public void	SetFlipOn(bool flipOn)
	{
		this.UserCanControlFlip = flipOn;
	}



	/// <summary>
	/// OwnerCharacter is rebound on every entry, while the animation name list is built only the
	/// first time.
	/// </summary>
	void	InitMovingAssist()
	{
		this.MovingControlAsist.OwnerCharacter = StateManager.OwnerCharacter;

		this.MovingAnimAsist.OwnerCharacter = StateManager.OwnerCharacter;
		if (this.MovingAnimAsistIsInitialized == false)
		{
			this.MovingAnimAsist.MovingAnimationNames.Clear();
			this.MovingAnimAsist.MovingAnimationNames.Add("Skill_Idle");
			this.MovingAnimAsist.MovingAnimationNames.Add("Skill_Walk");
			this.MovingAnimAsist.MovingAnimationNames.Add("Skill_Run");
			this.MovingAnimAsist.InitCharacterMovingAnimAsist(1);

			this.MovingAnimAsistIsInitialized = true;
		}
	}



	public void		AddOnLifetimeObject(GameObject onLifetimeObject)
	{
		this.OnLifetimeObjects.Add(onLifetimeObject);
	}



	/// <summary>
	/// For each child of the extended-ability prefab, the same-named direct child of the skill gets
	/// its weapon info replaced; e.g. a prefab child "Blade" changes skill child "Blade", and each
	/// changed WeaponObject is remembered for exit.
	/// </summary>
	private void	ChangeToSkillTreeAttackExters(Skill attachedSkill, SkillTree.ChainSkillInfo chainSkillInfoPrefab)
	{
		if (chainSkillInfoPrefab.SkillExtendedAbilityPrefab == null)
		{
			return;
		}

		this.ExtendedWeapons.Clear();
		if (chainSkillInfoPrefab.SkillExtendedAbilityPrefab.transform.childCount == 0)
		{
			return;
		}

		foreach(Transform childTransform in chainSkillInfoPrefab.SkillExtendedAbilityPrefab.transform)
		{
			Transform skillChildTansform = attachedSkill.transform.Find(childTransform.name);
			if (skillChildTansform == null)
			{
				continue;
			}

			bool	isChanged = attachedSkill.ChangeSkillTreeWeaponInfo(skillChildTansform, childTransform.gameObject);
			if (isChanged == true)
			{
				WeaponObject	weaponObject = skillChildTansform.gameObject.GetComponent<WeaponObject>();
				this.ExtendedWeapons.Add(weaponObject);
			}
		}
	}



	/// <summary>
	/// Reverts each override recorded by ChangeToSkillTreeAttackExters and empties the list.
	/// </summary>
	private void	ClearSkillTreeAttackExters()
	{
		foreach (WeaponObject extendedWeapon in this.ExtendedWeapons)
		{
			this.ThisStateParams.AiOwnedSkill.AttachedSkill.ClearSkillTreeWeaponInfo(extendedWeapon);
		}

		this.ExtendedWeapons.Clear();
	}



	/// <summary>
	/// Only sets the flag; OnUpdateState makes the transition to idle on its next run.
	/// </summary>
	public void		OnSkillAnimationEnd()
	{
		this.SkillAnimationIsEnd = true;
	}



	public override CHARACTER_AI_PATTERN	GetClassAiPattern()
	{
		return	CHARACTER_AI_PATTERN.AI_ATTACK_TARGET;
	}


	/// <summary>
	/// Params built here always have AiIsTargeting set, so ranged skills may turn toward
	/// AiTargetLocation.
	/// </summary>
	static public CharacterStateSkillParams	MakeStateParams(Character targetCharacter, Vector3 targetLocation, Character.CharacterOwnedSkill targetSkill,
															bool directingMode, bool slowOnStarting, uint randomSeed)
	{
		CharacterStateSkill.CharacterStateSkillParams stateParams;

		stateParams = new CharacterStateSkill.CharacterStateSkillParams();
		stateParams.DirectingMode = directingMode;
		stateParams.SlowOnStarting = slowOnStarting;
		stateParams.AiPattern = CHARACTER_AI_PATTERN.AI_ATTACK_TARGET;
		stateParams.AiIsTargeting = true;
		stateParams.AiTargetCharacter = targetCharacter;
		stateParams.AiTargetLocation = targetLocation;
		stateParams.AiOwnedSkill = targetSkill;
		stateParams.RandomSeed = randomSeed;

		return	stateParams;
	}



	/// <summary>
	/// Leaves AiOwnedSkill null and AiIsTargeting false until fields are filled; entered as is, the
	/// state goes straight to idle.
	/// </summary>
	static public CharacterState.CharacterStateParams	NewStateParams()
	{
		CharacterState.CharacterStateParams	stateParams;
		stateParams = new CharacterStateSkill.CharacterStateSkillParams();
		stateParams.AiPattern = CHARACTER_AI_PATTERN.AI_ATTACK_TARGET;

		return	stateParams;
	}
};
