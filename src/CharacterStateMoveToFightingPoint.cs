/*
 * Moves a character to a fixed destination as a child of the move state, tinting it by distance on
 * the way and handing control to idle once the movement finishes. OnEnterState enters the parent
 * CharacterStateMove, makes the character unbeatable and in free motion, and issues one move
 * command to DestinationPoint. OnUpdateState recolours the avatar, and a flying character's
 * shadow, every frame and checks the movement's completion flag. OnExitState exits the parent and
 * undoes those changes, optionally putting the character on the layer named in the params, which
 * round-trip through JSON.
 */
using UnityEngine;
using System;

public class CharacterStateMoveToFightingPoint : CharacterState
{
	// Approach 상태가 되는 거리
	public const float ApproachedRadius = 5.0f;



	/// <summary>
	/// Parent move state, taken from ParentState on entry; this child drives the parent's
	/// OnEnterState and OnExitState from its own enter and exit.
	/// </summary>
	CharacterStateMove	StateMove;


	/// <summary>
	/// Typed view of StateParams, set on entry and read by the distance code and by OnExitState,
	/// which assume it has been set.
	/// </summary>
	CharacterStateMoveToFightingPointParams	ThisStateParams = null;
	/// <summary>
	/// Drawn again on each entry as a random float from Random.Range(0, 0.5f).
	/// </summary>
	float	MoveToFormationPointEnteringDelay;


	public class CharacterStateMoveToFightingPointParams : CharacterStateParams
	{
		/// <summary>
		/// Target of the move command and the origin for both the distance-based colouring and
		/// IsApproached.
		/// </summary>
		public UnityEngine.Vector3 DestinationPoint;

		/// <summary>
		/// Layer applied to the character on exit; when left empty the layer is not touched.
		/// </summary>
		public String ExitLayerName = String.Empty;

		public CharacterStateMoveToFightingPointParams()
			: base()
		{
		}



		public override CharacterState.CharacterStateParams Duplicate()
		{
			return base.Duplicate();
		}



		public override JSONObject ExportToJsonObject(Character ownerCharacter)
		{
			JSONObject	retJsonObject = base.ExportToJsonObject(ownerCharacter);

			// Keys written here must match the keys read back in ImportFromJsonObject.
			retJsonObject.AddField("DestinationPoint", Vector3ToJSONObject(this.DestinationPoint));
			retJsonObject.AddField("ExitLayerName", this.ExitLayerName);

			return	retJsonObject;
		}



		public override void ImportFromJsonObject(Character ownerCharacter, JSONObject jsonData)
		{
			base.ImportFromJsonObject(ownerCharacter, jsonData);

			this.DestinationPoint = Vector3FromJSONObject(jsonData.GetField("DestinationPoint"));
			// Falls back to String.Empty when the field is absent, which OnExitState treats as no
			// layer change.
			jsonData.GetField(ref this.ExitLayerName, "ExitLayerName", String.Empty);
		}

	};


	/// <summary>
	/// Avatar tint at or beyond ApproachedColorDistance; the near colour is reached only at
	/// distance zero.
	/// </summary>
	static public Color	ApproachedFarColor = new Color(1.0f/4.0f, 1.0f/4.0f, 1.0f/4.0f, 1.0f);
	static public Color ApproachedNearColor = new Color(1.0f, 1.0f, 1.0f, 1.0f);
	/// <summary>
	/// Horizontal distance at which the fade toward the near colour begins.
	/// </summary>
	private const float	ApproachedColorDistance = 100.0f;

	/// <summary>
	/// Shadow alpha endpoints for the same fade; only flying characters get their shadow painted.
	/// </summary>
	static public float	ShadowFarAlpha = 0.0f;
	static public float	ShadowNearAlpha = 1.0f;



	public CharacterStateMoveToFightingPoint()
		: base()
	{
	}



	public override CharacterStateParams OnEnterState()
	{
		// The parent must be a CharacterStateMove or this cast throws; it is entered first so its
		// setup comes before this child's move command.
		this.StateMove = (CharacterStateMove)(this.ParentState);
		this.StateMove.OnEnterState();


		this.ThisStateParams = (CharacterStateMoveToFightingPointParams)this.StateParams;

		this.MoveToFormationPointEnteringDelay = UnityEngine.Random.Range(0, 0.5f);


		// Without an owner nothing else is set up, but StateMove and ThisStateParams are already
		// assigned for OnExitState.
		if (StateManager.OwnerCharacter == null)
		{
			return	null;
		}
		// Unbeatable and free motion are both reverted in OnExitState.
		StateManager.OwnerCharacter.SetUnbeatable(true);

		this.StateManager.OwnerCharacter.CharacterMovement.SetFreeMotion(true);

		// One command covers the whole trip from the current position at the current speed; its
		// completion is read back through InternalForce.MovementIsDone in OnUpdateState.
		this.StateManager.OwnerCharacter.CharacterMovement.Command_MoveToPosition(
			this.StateManager.OwnerCharacter.transform.position,
			this.ThisStateParams.DestinationPoint,
			CharacterMovement.GetCurrentSpeed(StateManager.OwnerCharacter),
			0.0f,
			1000000.0f,
			true,
			CharacterMovement.FLIP_COMMAND_TYPE.FLIP_UNKNWON
		);

		return	null;
	}



	/// <summary>
	/// Compares horizontal distance to the destination with ApproachedRadius; e.g. an offset of (3,
	/// 10, 4) loses its y, giving 9 + 16 = 25, which is not below 25, so the result is false.
	/// </summary>
	bool	IsApproached()
    {
        Character   ownerCharacter = StateManager.OwnerCharacter;
        if (ownerCharacter == null)
        {
            return  false;
        }

		Vector3		sumVector = ownerCharacter.transform.position - ThisStateParams.DestinationPoint;
		sumVector.y = 0.0f;

		if (sumVector.sqrMagnitude < ApproachedRadius * ApproachedRadius)   // sqrMagnitude로 최적화
		{
			return	true;
		}

		return	false;
	}



	// 목표지점에 가까와 질수록 그림자를 검게.
	void	ChangeCharacterColor()
	{
        Character   ownerCharacter = StateManager.OwnerCharacter;
        if (ownerCharacter == null)
        {
            return;
        }

        UnityEngine.Vector3		sumVector = ownerCharacter.transform.position - ThisStateParams.DestinationPoint;
		sumVector.y = 0.0f;

		float	distance = sumVector.magnitude;

		Color	color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
		float	shadowAlpha = ShadowFarAlpha;

		// Linear fade: at distance 25, inverseRate is 0.25, so RGB is 1 × 0.75 + 0.25 × 0.25 =
		// 0.8125 and shadow alpha is 1 × 0.75 + 0 × 0.25 = 0.75; at 100 or more the far colour and
		// ShadowFarAlpha are used unchanged.
		if (distance < ApproachedColorDistance)
		{
			float		inverseRate = distance / ApproachedColorDistance;
			color = (ApproachedNearColor * (1.0f - inverseRate)) + (ApproachedFarColor * inverseRate);
			shadowAlpha = (ShadowNearAlpha * (1.0f - inverseRate)) + (ShadowFarAlpha * inverseRate);
		}
		else
		{
			color = ApproachedFarColor;
		}

        // Non-flying characters keep their shadow untouched while only the avatar is tinted.
        if (ownerCharacter.CharacterPhysicsType == CHARACTER_PHYSICS_TYPE.CHARACTER_PHYSICS_FLY)
        {
            this.PaintShadow(shadowAlpha);
        }
		this.ChangeAvatarColor(color);
	}



	/// <summary>
	/// Does nothing when there is no avatar object or it carries no AvatarInfo.
	/// </summary>
	void	ChangeAvatarColor(Color color)
	{
        Character   ownerCharacter = StateManager.OwnerCharacter;
        if (ownerCharacter == null)
        {
            return;
        }

        GameObject	avatarGameObject = ownerCharacter.FindAvatarGameObject();
		if (avatarGameObject != null)
		{
			AvatarInfo	avatarInfo = avatarGameObject.GetComponent<AvatarInfo>();
			if (avatarInfo != null)
			{
				avatarInfo.PaintAvatar(color);
			}
		}
	}



	/// <summary>
	/// Writes only the alpha of the SpriteRenderer on the shadow base object's first child, keeping
	/// its RGB; nothing happens without that child or renderer.
	/// </summary>
	void	PaintShadow(float a)
	{
        Character   ownerCharacter = StateManager.OwnerCharacter;
        if (ownerCharacter == null)
        {
            return;
        }

        GameObject	shadow = ownerCharacter.GetShadowBaseObject();
        if (shadow != null && 0 < shadow.transform.childCount)
        {
            UnityEngine.Transform shadowTransform = shadow.transform.GetChild(0);
            if (shadowTransform != null)
            {
                UnityEngine.SpriteRenderer shadowRenderer = shadowTransform.gameObject.GetComponent<SpriteRenderer>();
                if (shadowRenderer != null)
                {
                    Color col = shadowRenderer.color;
                    col.a = a;
                    shadowRenderer.color = col;
                }
            }
        }
	}



	public override CharacterStateParams OnUpdateState()
	{
		if (this.StateParams == null)
		{
			return	null;
		}

		if (StateManager.OwnerCharacter == null)
		{
			return	null;
		}

		// Colour is refreshed before the unmovable check, so the tint keeps tracking distance even
		// while movement is blocked.
		ChangeCharacterColor();

		if (StateManager.OwnerCharacter.HasUnmovableSpell())
		{
			return	null;
		}

        // Completion of the single move command issued in OnEnterState is the only way this state
        // hands over to idle.
        if (StateManager.OwnerCharacter.CharacterMovement.InternalForce.MovementIsDone)
		{
			return	CharacterStateIdle.MakeStateParams();
		}

		return	null;
	}



	public override void OnExitState()
	{
		// The parent is exited before the owner check, so it is left even when the owner is gone.
		this.StateMove.OnExitState();

        Character   ownerCharacter = StateManager.OwnerCharacter;
        if (ownerCharacter == null)
        {
            return;
        }

        // Full shadow alpha and a white avatar undo whatever tint ChangeCharacterColor last
        // applied.
        this.PaintShadow(1.0f);
		this.ChangeAvatarColor(Color.white);

		if (this.ThisStateParams.ExitLayerName != String.Empty)
		{
			int	mapLayerIndex = LayerMask.NameToLayer(this.ThisStateParams.ExitLayerName);
            ownerCharacter.gameObject.layer = mapLayerIndex;
		}

        ownerCharacter.SetUnbeatable(false);

        ownerCharacter.CharacterMovement.SetFreeMotion(false);
	}



	public override CHARACTER_AI_PATTERN	GetClassAiPattern()
	{
		return	CHARACTER_AI_PATTERN.AI_MOVE_TO_FIGHTING_POINT;
	}



	static public CharacterStateParams	MakeStateParams(Vector3 destinationPoint,
														String exitLayerName)
	{
		return	new CharacterStateMoveToFightingPointParams
		{
			DestinationPoint = destinationPoint,
			ExitLayerName = exitLayerName,
			AiPattern = CHARACTER_AI_PATTERN.AI_MOVE_TO_FIGHTING_POINT
		};
	}



	/// <summary>
	/// Carries the same pattern tag as MakeStateParams but leaves DestinationPoint at Vector3.zero
	/// and ExitLayerName empty, so the fields must be filled, e.g. by ImportFromJsonObject, before
	/// the state is entered.
	/// </summary>
	static public CharacterState.CharacterStateParams	NewStateParams()
	{
		CharacterState.CharacterStateParams	stateParams;
		stateParams = new CharacterStateMoveToFightingPointParams();
		stateParams.AiPattern = CHARACTER_AI_PATTERN.AI_MOVE_TO_FIGHTING_POINT;

		return	stateParams;
	}
};
