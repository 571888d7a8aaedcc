/*
 * Computes a character's per-frame motion and passes it to CharacterController.Move. Each frame,
 * UpdatePhysics lets InternalForce steer the active command, adds follow-pivot motion, and applies
 * gravity or air drag to ExternalForce. It then sums the internal, external and spell velocities
 * with the pivot motion and any leftover arrival motion, and moves the controller. After the move
 * it clips the position against the enemy head and the battle box, tracks ground/air transitions
 * and damps external velocity while grounded. The Command_ methods set MovementType and start an
 * InternalForce command. Facing is resolved into FlipType and pushed to the character at the start
 * of UpdatePhysics.
 */
using UnityEngine;

/// <summary>
/// キャラクターモーションを計算し、CharacterController.Move() に渡す.
/// </summary>
public class CharacterMovement
{
	/// <summary>
	/// Selects the branch that InternalForceChannel.UpdateMovementStateVelocity runs each frame.
	/// None also makes UpdatePhysics return before any motion. Idle and Push get no per-frame
	/// steering, and LocateToPosition has no branch there at all.
	/// </summary>
	public enum MOVEMENT_TYPE
	{
		None = 0,

		Idle,
		Push,
		MoveToward,
		MoveToPosition,
		MoveToAxisPosition,
		MoveToCharacterFormation,

		MoveToTargetCharacterFormation,
		LocateToPosition,
	}

	public enum MOTION_REGION_TYPE
	{
		SYSTEM,
		FREE,
		LINE,
		BOUND,
	}

	/// <summary>
	/// The facing requested by a command. FLIP_TOWARD derives the facing from the X of the
	/// command's initial direction. FLIP_TYPE below is the resolved state kept in FlipType.
	/// </summary>
	public enum FLIP_COMMAND_TYPE
	{
		FLIP_UNKNWON,
		FLIP_NO,
		FLIP_FLIPPED,
		FLIP_TOWARD,
	}
	public enum FLIP_TYPE
	{
		FLIP_UNKNWON,
		FLIP_NO,
		FLIP_FLIPPED,
	}

	/// <summary>
	/// These values act as sentinels compared by exact equality. A DoneOnArrivedRadius equal to
	/// UNLIMITED_RADIUS disables arrival checks, and a DoneOnTimeAfter equal to UNLIMITED_TIME
	/// disables the timeout countdown.
	/// </summary>
	public const  float UNLIMITED_SPEED  = 1000000.0f;
	public const  float UNLIMITED_RADIUS = 1000000.0f;
	public const  float UNLIMITED_TIME   = 1000000.0f;	//一日以上

	public const  bool  UseCharacterMovement  //!< キャラクター移動を新システムで計算（TRIAL002 テストは false に切り替える）
		= true;
	/// <summary>
	/// Used by SetFlip(float). An X of -0.05 leaves the facing unknown, while -0.5 flips the
	/// character.
	/// </summary>
	public const  float FlippingMinDistance   //!< フリッピングが必要となる第１座標中央からの X 方向の最低距離. 
		= 0.1f;
	/// <summary>
	/// Subtracted from the external speed magnitude per second while grounded. With deltaTime 0.016
	/// the speed drops by 16 per frame.
	/// </summary>
	public const  float GroundDragForce = 1000.0f; //!< 接地した際、空中にいる時と違って、暫く接地していると加速度が戻らなくなる抵抗力
	public const  float FlyDragForce    = 500.0f;  //!< 空を飛んでいる際に受ける空気抵抗.

	public const float CharacterMovementAccel       = 1000.0f;   //!< 移動する加速度.

	public const float UsualCancelOnArrivedRadius   = 10.0f;    //!< 移動開始場所からこの距離到達したら、time を無視して移動終了する.
	public const float UsualControlCancelOnTimeAfter= 1.0f;     //!< 移動時間がこれを越える場合は、移動終了する.


	/// <summary>
	/// Keeps its value until the next command. While it is None, UpdatePhysics skips the whole
	/// frame, including gravity and external forces.
	/// </summary>
	public MOVEMENT_TYPE    MovementType    = MOVEMENT_TYPE.None;
	/// <summary>
	/// FLIP_UNKNWON means the character's current facing is left untouched by UpdatePhysics and
	/// ForceUpdateFlip.
	/// </summary>
	public FLIP_TYPE        FlipType        = FLIP_TYPE.FLIP_UNKNWON;


	/// <summary>
	/// Written only after CharacterController.Move, and only on frames whose motion has a non-zero
	/// vertical component.
	/// </summary>
	public bool             CharacterIsOnGround = false;   //!< ゲームで使用
	bool                    CharacterIsOnGroundEvent = false;   //!< ゲームで使用
	bool                    CharacterIsOnAirEvent = false;     //!< ゲームで使用
	/// <summary>
	/// Set on landing to the absolute vertical external speed, then decayed at the end of each
	/// UpdatePhysics call.
	/// </summary>
	public float            GroundCollisionImpact = 0.0f;   //!< ゲームで使用


    /// <summary>
    /// A non-null MovingPivotObject means follow mode. The previous position is the
    /// pivot-minus-body offset from the last update, and MovingPivotMotion is this frame's change
    /// in that offset.
    /// </summary>
    GameObject MovingPivotObject = null;
    Vector3 MovingPivotPreviousPosition = Vector3.zero;
    Vector3 MovingPivotMotion = Vector3.zero;


    //------------------------------------------------
    //!<    移動コマンド

    public InternalForceChannel InternalForce = new InternalForceChannel();

	public const bool CharacterMoveOnBattleLine = true;		//!< 戦闘ラインに沿ってだけ移動できるか？
	public const bool RistrictCharacterHead     = true;     //!< ゲーム中で、キャラクター頭はボックスから離れないようにする


	/// <summary>
	/// Unlike Command_InternalStop, which uses Idle, this sets None, so UpdatePhysics also stops
	/// applying gravity, drag and external velocity.
	/// </summary>
	public void Command_InternalNone()
	{
		MovementType = MOVEMENT_TYPE.None;
		InternalForce.Stop();
	}
	public void Command_InternalStop()
	{
		MovementType = MOVEMENT_TYPE.Idle;
		InternalForce.Stop();
	}
	/// <summary>
	/// Clears the external velocity and field force only. MovementType and the internal command
	/// stay as they are.
	/// </summary>
	public void Command_ExternalStop()
	{
		ExternalForce.StopForce();
	}


	/// <summary>
	/// The velocity persists unchanged because the Push branch does no steering. SetForce also
	/// clears any field force on the internal channel.
	/// </summary>
	public void Command_InternalPush(Vector3 velocity)
	{
        MovementType = MOVEMENT_TYPE.Push;
        InternalForce.SetForce(velocity);
	}
	public void Command_ExternalPush(Vector3 velocity)
	{
        ExternalForce.SetForce(velocity);
    }

    /// <summary>
    /// MovementType is taken from the params. The params object must be the subtype that
    /// UpdateMovementStateVelocity casts to for that type, or the cast there fails.
    /// </summary>
    public void Command_MoveInternal(InternalMovement.CommandParams movementParams)
	{
        MovementType = movementParams.MovementType;
        InternalForce.StartCommand(movementParams);

        this.SetFlip(movementParams);
    }

    /// <summary>
    /// Each command follows the same order: set the type, build the params, and start the command,
    /// which clears MovementIsDone and sets the initial velocity. Facing is applied last, from the
    /// params.
    /// </summary>
    public void Command_MoveToward(Vector3 towardUnitDir, float speed, float doneOnArrivedRadius, float doneOnTimeAfter, bool ignoreYDistance, FLIP_COMMAND_TYPE flipType)
    {
        MovementType = MOVEMENT_TYPE.MoveToward;

        var movementParams = InternalMovement.MoveTowardParams.MakeParams(towardUnitDir, speed, doneOnArrivedRadius, doneOnTimeAfter, ignoreYDistance, flipType);
        InternalForce.StartCommand(movementParams);

        this.SetFlip(movementParams);
    }

    public void Command_MoveToPosition(Vector3 currentLocation, Vector3 targetLocation, float speed, float doneOnArrivedRadius, float doneOnTimeAfter, bool ignoreYDistance, FLIP_COMMAND_TYPE flipType)
    {
        MovementType = MOVEMENT_TYPE.MoveToPosition;

        var movementParams = InternalMovement.MoveToPositionParams.MakeParams(currentLocation, targetLocation, speed, doneOnArrivedRadius, doneOnTimeAfter, ignoreYDistance, flipType);
        InternalForce.StartCommand(movementParams);

        this.SetFlip(movementParams);
    }

    /// <summary>
    /// By default there is no time limit, Y is included and the facing is left unchanged.
    /// </summary>
    public void Command_MoveToAxisPosition(Vector3 towardUnitDir, Vector3 targetLocation, float speed, float doneOnArrivedRadius, float doneOnTimeAfter = UNLIMITED_TIME, bool ignoreYDistance = false, FLIP_COMMAND_TYPE flipType = FLIP_COMMAND_TYPE.FLIP_UNKNWON)
    {
        MovementType = MOVEMENT_TYPE.MoveToAxisPosition;

        var movementParams = InternalMovement.MoveToAxisPositionParams.MakeParams(towardUnitDir, targetLocation, speed, doneOnArrivedRadius, doneOnTimeAfter, ignoreYDistance, flipType);
        InternalForce.StartCommand(movementParams);

        this.SetFlip(movementParams);
    }

    public void Command_MoveToCharacterFormation(Vector3 towardUnitDir, float speed, float tracingSpeed, float doneOnArrivedRadius, float doneOnTimeAfter, bool ignoreYDistance, FLIP_COMMAND_TYPE flipType)
    {
        MovementType = MOVEMENT_TYPE.MoveToCharacterFormation;

        var movementParams = InternalMovement.MoveToCharacterFormationParams.MakeParams(towardUnitDir, speed, tracingSpeed, doneOnArrivedRadius, doneOnTimeAfter, ignoreYDistance, flipType);
        InternalForce.StartCommand(movementParams);

        this.SetFlip(movementParams);
    }



    /// <summary>
    /// キャラクターを指定位置に配置し、向きを指定する.
    /// </summary>
    public void InstantCommand_LocateToPosition(Character character, Vector3 position, FLIP_TYPE flipType)
    {
        // The transform is set directly, bypassing CharacterController collision. A FLIP_UNKNWON
        // argument keeps the previous FlipType.
        this.MovementType = MOVEMENT_TYPE.LocateToPosition;

        character.transform.position = position;
        if (flipType == FLIP_TYPE.FLIP_UNKNWON)
            return;
        FlipType = flipType;
    }

    //------------------------------------------------
    //!<    ローカルコマンド

    /// <summary>
    /// 指定ゲームオブジェクトに追従移動するコマンドに切り替える.
    /// </summary>
    public void LocalCommand_MoveWithPivotOn(GameObject movingPivotObject, Character ownerCharacter)
    {
        // FindAvatarGameObject must return a body object, because its position is read right away.
        this.MovingPivotObject = movingPivotObject;
        GameObject bodyGameObject = ownerCharacter.FindAvatarGameObject();
        // Storing the current offset means the first UpdateLocalCommand yields zero motion unless
        // the pivot has since moved relative to the body.
        this.MovingPivotPreviousPosition = this.MovingPivotObject.transform.position - bodyGameObject.transform.position;

        //追従モードだけに入ったときは、内部制御コマンドは停止.
        InternalForce.Stop();
    }
	

    /// <summary>
    /// LocalCommand_MoveWithPivotOn() で設定されているオブジェクトの追従をはずす.
    /// </summary>
    public void LocalCommand_MoveWithPivotOff()
    {
        this.MovingPivotObject = null;
        // Cleared so that a motion computed before switching off is not added to the next frame.
        this.MovingPivotMotion = Vector3.zero;
    }



    //------------------------------------------------
    //!<    物理モデル

    #region [物理モデル]

    /// <summary>
    /// ダンパで速度を落とす.
    /// </summary>
    private Vector3 ComputeVelocityAppliedDragForce(Vector3 inVelocity, float dragForce, float deltaTime)
    {
        // Shortens the velocity by dragForce*deltaTime and keeps its direction. Speed 20 with drag
        // 1000 and dt 0.016 becomes 4, while speed 10 becomes zero instead of reversing.
        float speed = inVelocity.magnitude;

        //ドラッグフォース（接地時など、空中と違って、重力が加わり続けない状態なのに、空中と同じように移動ベクトルが回復しない状態）を適用
        float totalDragForce = dragForce * deltaTime;
        if (speed <= totalDragForce)
        {
            speed = 0.0f;
            inVelocity = Vector3.zero;
        }
        else
        {
            speed -= totalDragForce;
            inVelocity = inVelocity.normalized * speed;
        }
        return inVelocity;
    }


    /// <summary>
    /// Changes only the Y component. Speed is not clamped, so the fall speed keeps growing until
    /// the ground step zeroes Y.
    /// </summary>
    private Vector3 ComputeVelocityAppliedGravity(Vector3 inVelocity, float gravity, float deltaTime)
    {
        //重力を適用.
        inVelocity.y -= gravity * deltaTime;
        return inVelocity;
    }
    /// <summary>
    /// Same idea as the ground drag, with the result clamped at zero. A zero velocity stays zero
    /// because Unity normalizes it to zero.
    /// </summary>
    private Vector3 ComputeVelocityAppliedFlyingDragForce(Vector3 inVelocity, float dragForce, float deltaTime)
    {
        //フライングドラッグフォース（空中にいる状態）を適用.
        {
            float speed = inVelocity.magnitude - dragForce * deltaTime;
            if (speed < 0) 
                speed = 0;
            inVelocity = inVelocity.normalized * speed;
        }
        return inVelocity;
    }


	private Vector3 ComputeVelocityAppliedForce(Vector3 inVelocity, Vector3 force, float deltaTime)
    {
        inVelocity += force * deltaTime;
        return inVelocity;
    }
    

    /// <summary>
    /// Steering runs only while a command is active. Once done, the internal velocity stays at
    /// whatever was left, which is zero after SetMovementIsDone.
    /// </summary>
    private void UpdateMovementStateVelocity(Character ownerCharacter, float deltaTime)
    {
        if (InternalForce.MovementIsDone == false)
        {
            InternalForce.UpdateMovementStateVelocity(MovementType, ownerCharacter, deltaTime);
        }
    }

    /// <summary>
    /// The motion is reset first, so every early return contributes no pivot motion to this frame.
    /// </summary>
    public void UpdateLocalCommand(Character ownerCharacter, float deltaTime)
    {
        //ピボットの移動量を返す.
        this.MovingPivotMotion = Vector3.zero;

        //追従モードでない場合は、なにもしない.
        if (this.MovingPivotObject == null)
            return;
        if (ownerCharacter == null)
            return;

        //ピボットの移動を計算する.
        GameObject bodyGameObject = ownerCharacter.FindAvatarGameObject();
        Vector3 pivotPosition = this.MovingPivotObject.transform.position - bodyGameObject.transform.position;
        // The offset is pivot minus body: if the pivot moves +2 in x relative to
        // the body, the body gets +2 motion.
        this.MovingPivotMotion = (pivotPosition - this.MovingPivotPreviousPosition);
        // Saved so that the next call measures only the change since this frame.
        this.MovingPivotPreviousPosition = pivotPosition;
    }

    /// <summary>
    /// 自身の移動を更新する.
    /// </summary>
    public void UpdatePhysics(Character ownerCharacter)
    {
        //------------------------------------------------
        //!<    0. 前準備

        #region [0. 前準備]

        if (ownerCharacter == null)
            return;
        // Returning here for None also skips the facing update below.
        if (this.MovementType == MOVEMENT_TYPE.None)
            return;

        // Facing is applied even when the physics type is NONE, because that check comes later.
        if (this.FlipType != FLIP_TYPE.FLIP_UNKNWON)
        {
            ownerCharacter.SetFlipped(this.FlipType == FLIP_TYPE.FLIP_FLIPPED);
        }


        float deltaTime = ownerCharacter.GetDeltaTime();

        CHARACTER_PHYSICS_TYPE physicsType = ownerCharacter.CharacterPhysicsType;
		
		//スペル情報反映
		Vector3 spellForce = ownerCharacter.GetSpellManager().ComputeCharacterForce();

        // If there is no CharacterController, the move step is skipped but the clipping below
        // still adjusts the transform.
        CharacterController characterController = ownerCharacter.gameObject.GetComponent<CharacterController>();
        #endregion //[0. 前準備]




        //------------------------------------------------
        //!<    物理要素計算

        #region [物理要素計算]
        if (physicsType == CHARACTER_PHYSICS_TYPE.CHARACTER_PHYSICS_NONE)
            return;

        //------------------------------------------------
        //!<    1. 要素計算

        //------------------------------------------------
        //!<    1-1.内部要素

        UpdateMovementStateVelocity(ownerCharacter, deltaTime);

        //------------------------------------------------
        //!<    1-2.外部要素

        //こちらは単に推進
        UpdateLocalCommand(ownerCharacter, deltaTime);

        // Caps the external speed at 1000 regardless of ForceChannel.MaxSpeed, so a velocity of
        // (3000,0,0) becomes (1000,0,0).
        if (1000.0f < this.ExternalForce.Velocity.magnitude)
        {
            this.ExternalForce.Velocity = this.ExternalForce.Velocity.normalized * 1000.0f;
        }
        // Gravity applies when walking, or for any physics type while an unmovable spell is
        // active. A configured Gravity of zero skips the step entirely.
        if (physicsType == CHARACTER_PHYSICS_TYPE.CHARACTER_PHYSICS_WALK ||
            ownerCharacter.HasUnmovableSpell())
        {
            //  地面付近では接地効果.
            if (GameConfig.GetGameConfig().Gravity != 0f)       //重力の値が指定されていたらそれを使う。
            {
                float gravity = GameConfig.GetGameConfig().Gravity;
                this.ExternalForce.Velocity = ComputeVelocityAppliedGravity(this.ExternalForce.Velocity, gravity, deltaTime);
            }
        }
        else if (physicsType == CHARACTER_PHYSICS_TYPE.CHARACTER_PHYSICS_FLY)
        {
            //  飛行中は空気抵抗.
            this.ExternalForce.Velocity = ComputeVelocityAppliedFlyingDragForce(this.ExternalForce.Velocity, FlyDragForce, deltaTime);
        }



        #endregion //[物理要素計算]


        //------------------------------------------------
        //!<    2. 移動量決定

        #region [2. 移動量決定]

        Vector3 arrivingMotion = InternalForce.PopArrivingMotion();

        // 余りの移動量はこの時点では頭打ちがないので、強引な移動の元になる.
        Vector3 totalVelocity = this.ExternalForce.Velocity + this.InternalForce.Velocity + spellForce;
		
		// Velocities are scaled by deltaTime, but pivot and arriving motion are already distances.
		// Velocity (100,0,0) at dt 0.02 gives 2, plus pivot 0.5 and arriving 0.3, for 2.8 in X.
		Vector3 frameMotion = totalVelocity * deltaTime + this.MovingPivotMotion + arrivingMotion;
        // Without FreeMotion, all depth motion is dropped so the character stays in its current Z
        // plane.
        if (this.FreeMotion == false)
        {
            frameMotion.z = 0.0f;
        }
        #endregion //[2. 移動量決定]


        //------------------------------------------------
        //!<    3. 移動

        //ゲーム演出的なフラグ.
        bool characterIsOnGroundPreviously = this.CharacterIsOnGround;

        #region [3. 移動]

        if (characterController != null)
        {
            characterController.Move(frameMotion);

            // Frames with y < 0 take the controller's grounded result. Frames with y > 0 can only
            // clear the flag, and frames with y == 0 keep the previous value.
            if (frameMotion.y < 0)
            {
                if (characterController.isGrounded == true)
                    this.CharacterIsOnGround = true;
                else
                    this.CharacterIsOnGround = false;
            }
            else if (frameMotion.y > 0)
            {
                if (characterController.isGrounded == false)
                    this.CharacterIsOnGround = false;
            }
        }

        //------------------------------------------------
        //!<    4. 移動後の位置のクリッピング

        if(ApplicationConfig.ApplicationName != "SkillViewer")
        {
            //  敵の先頭を越えそうなら押し戻す
            if (!ownerCharacter.IsDead())
            {
                PlayerManager playerManager = GameInfo.GetPlayerManager();
                PlayTeam playTeam = playerManager.FindEnemyTeam(ownerCharacter.TeamId);
                if (playTeam != null)
                {
                    Vector3 outLocation;
                    Character headCharacter = playTeam.PlayTeamUtil.GetLocatedCharacter(CHARACTER_LOCATED_TYPE.HEAD, null, out outLocation);
                    if (headCharacter != null)
                    {
                        bool teamFlipped = PlayTeamUtil.IsTeamDirectionFlipped(ownerCharacter.TeamId);
                        float radius = ownerCharacter.GetCharacterControllerRadius();
                        // For a team that is not flipped, ownerCharacterLeft is the position plus
                        // the radius. With the enemy head at x 10, radius 1 and the character at x
                        // 9.5, the edge 10.5 passes 10, so x becomes 9.
                        if (teamFlipped == false)
                        {
                            float ownerCharacterLeft = ownerCharacter.transform.position.x + radius;
                            if (outLocation.x < ownerCharacterLeft)
                            {
                                Vector3 ownerCharacterPos = ownerCharacter.transform.position;
                                ownerCharacterPos.x = outLocation.x - radius;
                                ownerCharacter.transform.position = ownerCharacterPos;
                            }
                        }
                        else
                        {
                            // This mirrors the case above for a flipped team: the edge is the
                            // position minus the radius, and x is pushed to the head's x plus the
                            // radius.
                            float ownerCharacterRight = ownerCharacter.transform.position.x - radius;
                            if ( ownerCharacterRight < outLocation.x)
                            {
                                Vector3 ownerCharacterPos = ownerCharacter.transform.position;
                                ownerCharacterPos.x = outLocation.x + radius;
                                ownerCharacter.transform.position = ownerCharacterPos;
                            }
                        }
                    }
                }
            }


            //  キャラクターを戦場領域で制限.
            if (ownerCharacter.IsDead() == false)
            {
                // With FreeMotion on, the character is not held inside the battle box.
                if (this.FreeMotion == false)
                {
                    GameStage gameStage = GameStage.GetGameStage();
                    if (gameStage != null)
                    {
                        BattleBox battleBox = GameStage.GetGameStage().GetBattleBox();
                        ClipToBattleBox(battleBox, ownerCharacter);
                    }
                }
            }
        }

        //------------------------------------------------
        //!<    5. 移動後の差分計算

        //  地面にぶつかったか調べてみる.
        if (characterIsOnGroundPreviously != this.CharacterIsOnGround)
        {
            //  地面に当たった.
            if (this.CharacterIsOnGround == true)
            {
                this.CharacterIsOnGroundEvent = true;
                this.CharacterIsOnAirEvent = false;
                this.GroundCollisionImpact = Mathf.Abs(this.ExternalForce.Velocity.y);
            }
            else
            {
                this.CharacterIsOnGroundEvent = false;
                this.CharacterIsOnAirEvent = true;
                //  地面を離れた
            }
        }

        //  地面に接地してたら速度の回復を抑制する.
        if (this.CharacterIsOnGround == true)
        {
            // 接地（地面に当たってぐらぐらしている状態）終了後、空中にいる時と違って、暫く接地していると加速度が戻らなくなるダンパ
            this.ExternalForce.Velocity = ComputeVelocityAppliedDragForce(
                this.ExternalForce.Velocity, GroundDragForce, deltaTime);

            this.ExternalForce.Velocity.y = 0.0f;
        }

        //地面に当たった影響で持っている力を少しずつ減衰させていく.
        if (0.0f < this.GroundCollisionImpact)
        {
            float gravity = GameConfig.GetGameConfig().Gravity;
            this.GroundCollisionImpact -= gravity * deltaTime * 2.0f;
            if (this.GroundCollisionImpact < 1.0f)
            {
                this.GroundCollisionImpact = 0.0f;
            }
        }
        #endregion //[3. 移動]
    }

    #endregion [物理モデル]


    /// <summary>
    /// Returns 0 for a null character, otherwise the Speed of its current status.
    /// </summary>
    public static float GetCurrentSpeed(Character character)
    {
        if (character == null)
            return 0;

        AssistStatus status = character.GetCurrentCharacterStatus();
        return status.Speed;
    }


    #region [フリップ状態制御]

    /// <summary>
    /// FLIP_UNKNWON leaves FlipType unchanged, while FLIP_TOWARD resolves the facing through the
    /// 0.1 threshold in SetFlip(float).
    /// </summary>
    private void SetFlip(InternalMovement.CommandParams commandParams)
    {
        switch (commandParams.FlipType)
        {
            case FLIP_COMMAND_TYPE.FLIP_UNKNWON:
                //なにもしない.
                break;
            case FLIP_COMMAND_TYPE.FLIP_NO:
                SetFlip(false);
                break;
            case FLIP_COMMAND_TYPE.FLIP_FLIPPED:
                SetFlip(true);
                break;
            case FLIP_COMMAND_TYPE.FLIP_TOWARD:
                SetFlip(commandParams.InitialUnitDirection.x);
                break;
        }
    }



    /// <summary>
    /// Unlike SetFlipStateToDirection, a small X here resets FlipType to unknown instead of keeping
    /// the old facing.
    /// </summary>
    public void SetFlip(float directionX)
    {
        if (Mathf.Abs(directionX) <= FlippingMinDistance)
        {
            this.FlipType = FLIP_TYPE.FLIP_UNKNWON;
            return;
        }
        SetFlip(directionX < 0.0f);
    }

    /// <summary>
    /// This only records the state. The character itself changes facing in UpdatePhysics or
    /// ForceUpdateFlip.
    /// </summary>
    public void SetFlip(bool flipped)
    {
        if (flipped)
        {
            //左が前方の場合.
            this.FlipType = FLIP_TYPE.FLIP_FLIPPED;
        }
        else
        {
            //右が前方の場合.
            this.FlipType = FLIP_TYPE.FLIP_NO;
        }
        return;
    }

    public void SetFlipStateToAiTargetLocation(Character ownerCharacter, Vector3 aiTargetLoation, float flippingMinDistance)
    {
        float directionX = aiTargetLoation.x - ownerCharacter.transform.position.x;
        SetFlipStateToDirection(directionX, flippingMinDistance);
    }

    /// <summary>
    /// Only a distance strictly greater than the threshold changes the facing. Otherwise FlipType
    /// keeps its value.
    /// </summary>
    public void SetFlipStateToDirection(float directionX, float flippingMinDistance)
    {
        if (flippingMinDistance < Mathf.Abs(directionX))
        {
            if (0.0f < directionX)            //なら右に移動
            {
                SetFlip(false);
                return;
            }
            else
            {
                SetFlip(true);
                return;
            }
        }
        return;
    }

    private void SetFlipStateToAiTarget(Character ownerCharacter, GameObject aiTargetActor, float flippingMinDistance)
    {
        // A null target leaves the facing unchanged.
        if (aiTargetActor != null)
        {
            //それ以上離れていたら、フリップ方向を修正し反転させる.
            SetFlipStateToAiTargetLocation(ownerCharacter, aiTargetActor.transform.position, flippingMinDistance);
        }
    }


    public void SetFlipStateToDirection(float directionX)
    {
        // Any non-zero X sets the facing, while zero keeps the current one.
        if (directionX != 0.0f)
        {
            if (0 < directionX)            //なら右に移動
            {
                SetFlip(false);
                return;
            }
            else
            {
                SetFlip(true);
                return;
            }
        }
        return;
    }

    /// <summary>
    /// 強制的にフリップ.
    /// </summary>
    /// <param name="ownerCharacter"></param>
    public void ForceUpdateFlip(Character ownerCharacter)
    {
        // Applies the stored facing at once instead of waiting for UpdatePhysics. The character
        // must not be null.
        if (this.FlipType != FLIP_TYPE.FLIP_UNKNWON)
        {
            ownerCharacter.SetFlipped(this.FlipType == FLIP_TYPE.FLIP_FLIPPED);
        }
    }

    #endregion //[フリップ状態制御]

    #region [禁止]

    /// <summary>
    /// When true, depth motion is kept and the battle box clamp is skipped.
    /// </summary>
    private bool FreeMotion = false;
    public bool IgnoreExternalPush;
    public ExternalForceChannel ExternalForce = new ExternalForceChannel();

    public void SetFreeMotion(bool freeMotion)
    {
        FreeMotion = freeMotion;
    }
    public bool GetFreeMotion()
    {
        return FreeMotion;
    }
    /// <summary>
    /// Clamps X inset by the radius so the body stays inside the box, and clamps Z without an
    /// inset. Y is untouched. With x bounds -10..10 and radius 1, x 9.5 becomes 9.
    /// </summary>
    public static void ClipToBattleBox(BattleBox battleBox, Character ownerCharacter)
    {
        if (battleBox == null)
            return;

        // 領域を制限する.
        Bounds bounds = battleBox.GetBounds();
        Vector3 position = ownerCharacter.transform.position;
        float radius = ownerCharacter.GetCharacterControllerRadius();
        if (position.x < bounds.min.x + radius)
            position.x = bounds.min.x + radius;
        if (bounds.max.x - radius < position.x)
            position.x = bounds.max.x - radius;

        if (position.z < bounds.min.z)
            position.z = bounds.min.z;
        if (bounds.max.z < position.z)
            position.z = bounds.max.z;

        ownerCharacter.transform.position = position;
    }
    #endregion
}
