/*
 * Runs one movement command at a time for a character, steering Velocity each frame until it
 * arrives or times out. StartCommand stores the params, sets the initial force and copies the
 * limits. UpdateMovementStateVelocity then dispatches on the movement type, and a finished command
 * ends through SetMovementIsDone. Any leftover distance is stored in ArrivingMotion so that
 * CharacterMovement can add it once through PopArrivingMotion.
 */
using UnityEngine;

/// <summary>
/// InternalForceChannel 定数移動（直毎の移動、大砲の飛行移動など）コントロールクラス.
/// </summary>
public class InternalForceChannel : ForceChannel
{
    /// <summary>
    /// UpdateMovementStateVelocity casts this to the params subtype that matches the current
    /// movement type.
    /// </summary>
    public InternalMovement.CommandParams CommandParams;

    /// <summary>
    /// While true, CharacterMovement stops calling UpdateMovementStateVelocity, so the velocity is
    /// no longer steered.
    /// </summary>
    public bool MovementIsDone = false;     //!< 移動が終了しているのか？

    //外部の MovementType.MoveTowardes* でも利用できるように、以下のような値を冗長的に持っている.
    public float DoneOnArrivedRadius = 0;   //!< 停止要求座標への移動に対して、この距離残っている状態で終了する.
    public float DoneOnTimeAfter = 0;       //!< 強制リリース経過時間（終了条件で満たされていても、残り時間が値より大きい場合は処理を実行しない）
    /// <summary>
    /// IsArriving uses this speed as the per-second reach for snapping to the target.
    /// </summary>
    public float Speed = 0.0f;              //!< 移動速度.

    public Vector3 ArrivingMotion = Vector3.zero;     //!< 終了した時余った移動量を使って、このフレームで必ず到着するように制御する.

    public void Stop()
    {
        StopForce();
        // Stop ends the command without storing a remainder, unlike SetMovementIsDone.
        MovementIsDone = true;
    }

    public void StartCommand(InternalMovement.CommandParams movementParams)
    {
        this.MovementIsDone = false;
        this.CommandParams = movementParams;
        // Setting the force here clears any field force from the previous command before the new
        // limits are copied.
        this.SetForce(movementParams.ComputeInitialForce());

        this.DoneOnArrivedRadius = movementParams.DoneOnArrivedRadius;
        this.DoneOnTimeAfter = movementParams.DoneOnTimeAfter;
        this.Speed = movementParams.Speed;
    }

    /// <summary>
    /// Returns true when the remaining distance can be covered this frame at Speed. With Speed 100
    /// and dt 0.02 the reach is 2, so a remainder of 1.5 returns true. An unlimited radius disables
    /// this check.
    /// </summary>
    public bool IsArriving(Vector3 fullMotion, float deltaTime)
    {
        if (this.CommandParams.DoneOnArrivedRadius == CharacterMovement.UNLIMITED_RADIUS)
            return false;
        if (CommandParams.IgnoreYDistance)
        {
            fullMotion.y = 0;
        }

        if (fullMotion.magnitude <= Speed * deltaTime)
            return true;
        return false;
    }

    /// <summary>
    /// Compares squared lengths, so a remainder of 3 against a radius of 2 gives 9 &gt; 4, which is
    /// not arrived.
    /// </summary>
    public bool IsArrived(Vector3 motion)
    {
        if (this.CommandParams.DoneOnArrivedRadius == CharacterMovement.UNLIMITED_RADIUS)
            return false;
        Vector3 fullMotion = motion;
        if (CommandParams.IgnoreYDistance)
        {
            fullMotion.y = 0;
        }
        return fullMotion.sqrMagnitude <= (this.CommandParams.DoneOnArrivedRadius * (this.CommandParams.DoneOnArrivedRadius));
    }
    public bool IsArrived(Character ownerCharacter, Vector3 targetLocation)
    {
        Vector3 vector = ownerCharacter.transform.position - targetLocation;
        return IsArrived(vector);
    }

    /// <summary>
    /// A command created with DoneOnTimeAfter 0 or less times out on its first update.
    /// </summary>
    public bool IsTimeOut()
    {
        if (DoneOnTimeAfter == CharacterMovement.UNLIMITED_TIME)
            return false;

        return DoneOnTimeAfter <= 0.0f;
    }

    /// <summary>
    /// リリースまでの経過時間を集計する.
    /// </summary>
    public void UpdateReleaseTime(float deltaTime)
    {
        if (DoneOnTimeAfter == CharacterMovement.UNLIMITED_TIME)
            return;
        // The countdown stops at the first value at or below zero, so it never drops much further.
        if (0.0f < DoneOnTimeAfter)
        {
            DoneOnTimeAfter -= deltaTime;
        }
    }

    public void SetMovementIsDone()
    {
        SetMovementIsDone(Vector3.zero);
    }

    public void SetMovementIsDone(Vector3 remaindedMotion)
    {
        // The remainder is kept while the velocity is zeroed, so the final step lands on the
        // target without carrying any speed.
        ArrivingMotion = remaindedMotion;
        MovementIsDone = true;
        StopForce();
    }

    /// <summary>
    /// 終了した時余った移動量を使って、このフレームで必ず到着するように制御する.
    /// </summary>
    /// <returns></returns>
    public Vector3 PopArrivingMotion()
    {
        Vector3 vector = ArrivingMotion;
        ArrivingMotion = Vector3.zero;
        return vector;
    }


    /// <summary>
    /// The remaining distance is measured along the direction, and passing the target makes it
    /// negative. With the target at x 10 and direction +X, x 8 leaves 2, while x 11 gives -1 and
    /// counts as arrived.
    /// </summary>
    public bool IsDirArrived(Character ownerCharacter, Vector3 targetLocation, Vector3 targetUnitDirection)
    {
        if (this.DoneOnArrivedRadius == CharacterMovement.UNLIMITED_RADIUS)
            return false;

        Vector3 vector = ownerCharacter.transform.position - targetLocation;
        //目的進行方向に沿った残り距離を求める。
        float radius = -Vector3.Dot(vector, targetUnitDirection);
        return radius <= DoneOnArrivedRadius;
    }

    public void UpdateMovementStateVelocity(CharacterMovement.MOVEMENT_TYPE movementType, Character ownerCharacter, float deltaTime)
    {
        switch (movementType)
        {
            case CharacterMovement.MOVEMENT_TYPE.None:
                break;   // 加速度を持たない.
            case CharacterMovement.MOVEMENT_TYPE.Idle:
                break; // 強制的な力を加える加速度はもたない.
            case CharacterMovement.MOVEMENT_TYPE.Push:
                break; // 強制的な力を加える.
            // The velocity always points along +X at a chosen speed. Within 10 units of the head's
            // formation motion the leader speed is used. If that motion does not point along the
            // head's facing, 0.7 times the leader speed is used, so 100 becomes 70. Otherwise the
            // tracing speed is used.
            case CharacterMovement.MOVEMENT_TYPE.MoveToCharacterFormation:
                {
                    var commandParams = (InternalMovement.MoveToCharacterFormationParams)this.CommandParams;

                    UpdateForce(deltaTime);
                    UpdateReleaseTime(deltaTime);

                    if (ownerCharacter == null)
                    {
                        SetMovementIsDone();
                        return;
                    }

                    Troop troop = ownerCharacter.GetOwnerTroop();

                    // 前側を判断するために（ヘッド判断）
                    bool teamDirectionFlipped = false;
                    var fd = Vector3.right;
                    if (fd.x < 0.0f)
                    {
                        teamDirectionFlipped = true;
                    }
                    Character headCharacterInTeam = troop.GetTroopHeadCharacter(teamDirectionFlipped);

                    // キャラクターはヘッドキャラクターの方向を向いて動く
                    ownerCharacter.CharacterMovement.SetFlip(teamDirectionFlipped);

                    // 基本スピード
                    float leaderSpeed = commandParams.LeaderSpeed;
                    // 陣形追跡スピード
                    float tracingSpeed = commandParams.TracingSpeed;

                    // 想定速度.
                    float referenceSpeed = leaderSpeed;
                    if (headCharacterInTeam == null)
                    {
                        // 戦闘リーダーがいない場合は、基本速度
                        referenceSpeed = leaderSpeed;
                        troop.GetTroopHeadCharacter(teamDirectionFlipped);
                    }
                    else if (headCharacterInTeam == ownerCharacter)
                    {
                        // 自分がリーダーの場合は、基本速度
                        referenceSpeed = leaderSpeed;
                    }
                    else
                    {
                        Vector3 deltaMotion = CharacterFormationUtil.ComputeCharacterFormationTracingMotion(headCharacterInTeam, ownerCharacter);
                        if (commandParams.IgnoreYDistance)
                        {
                            deltaMotion.y = 0;
                        }

                        if (deltaMotion.magnitude < CharacterMovement.UsualCancelOnArrivedRadius)
                        {
                            // とても近い場合は、基本速度.
                            referenceSpeed = leaderSpeed;
                        }
                        else if (0.0f < Vector3.Dot(deltaMotion, headCharacterInTeam.GetFlipDirection()) == false)
                        {
                            // 追跡目標と味方先頭が逆向きなら、減速して移動.
                            referenceSpeed = leaderSpeed * 0.7f;
                        }
                        else
                        {
                            // そうでないなら追跡
                            referenceSpeed = tracingSpeed;
                        }
                    }

                    Vector3 force = fd * referenceSpeed;
                    SetForce(force);
                }
                break;
            case CharacterMovement.MOVEMENT_TYPE.MoveToTargetCharacterFormation:
                {
                    // Ends the command at once if the character or the target is missing.
                    InternalMovement.MoveToTargetCharacterFormationParams commandParams = (InternalMovement.MoveToTargetCharacterFormationParams)this.CommandParams;

                    UpdateForce(deltaTime);
                    UpdateReleaseTime(deltaTime);

                    if (ownerCharacter == null || commandParams.TargetCharacter == null)
                    {
                        SetMovementIsDone();
                        return;
                    }

                    // ターゲットのほうに向く
                    ownerCharacter.CharacterMovement.SetFlip(commandParams.TargetCharacter.IsFlipped());

                    // 目標の座標差分を取得
                    Vector3 deltaMotion = CharacterFormationUtil.ComputeCharacterFormationTracingMotion(commandParams.TargetCharacter, ownerCharacter);
                    if (commandParams.IgnoreYDistance)
                    {
                        deltaMotion.y = 0;
                    }

                    // When the target is within one frame's reach, the whole remaining offset is
                    // handed over as arriving motion.
                    if (IsArriving(deltaMotion, deltaTime))
                    {
                        SetMovementIsDone(deltaMotion);
                        return;
                    }

                    // 描画遅延等により、確実に目標に到達できるように内部値の変更を行う.
                    // 近すぎるのにスピードがでているなら停止して終了する。(時間が詰まったときにずれる問題対策)

                    // 移動のスピード
                    float referenceSpeed = this.Speed; // 基本スピード

                    // The comparison groups as (0 < dot) == false, so a dot product of zero or
                    // less sets the speed to zero.
                    if (0.0f < Vector3.Dot(deltaMotion, commandParams.TargetCharacter.GetFlipDirection()) == false)
                    {
					    // 逆方向であるなら移動をやめる。
					    referenceSpeed = 0;
                    }
                    else if (0.00001f < deltaTime)
                    {
                        // 目標追跡に問題はないのなら、残りスピードを計算
                        referenceSpeed = Mathf.Min(deltaMotion.magnitude / deltaTime, referenceSpeed);
                    }

                    Vector3 velocity = deltaMotion.normalized * referenceSpeed;
                    SetForce(velocity);

                    // These checks run after SetForce, and ending the command zeroes that velocity
                    // again.
                    if (IsTimeOut())
                    {
                        // 時間切れなので終了 
                        SetMovementIsDone();
                        return;
                    }
                    if (IsArrived(deltaMotion))
                    {
                        // 到着
                        SetMovementIsDone();
                        return;
                    }
                }
                break;
            // Keeps its initial velocity plus any field force, and ends only on timeout.
            case CharacterMovement.MOVEMENT_TYPE.MoveToward:
                {
                    UpdateForce(deltaTime);
                    UpdateReleaseTime(deltaTime);

                    if (IsTimeOut())
                    {
                        // 時間切れなので終了
                        SetMovementIsDone();
                        return;
                    }
                }
                break;
            case CharacterMovement.MOVEMENT_TYPE.MoveToAxisPosition:
                {
                    var commandParams = (InternalMovement.MoveToAxisPositionParams)this.CommandParams;

                    UpdateForce(deltaTime);
                    UpdateReleaseTime(deltaTime);

                    Vector3 deltaMotion = commandParams.TargetLocation - ownerCharacter.transform.position;
                    // Keeps only the part along the initial direction. For direction +X and an
                    // offset of (3,4,0), this gives (3,0,0).
                    deltaMotion = Vector3.Dot(deltaMotion, commandParams.InitialUnitDirection) * commandParams.InitialUnitDirection;

                    if (IsArriving(deltaMotion, deltaTime))
                    {
                        //本来の移動量が移動物の移動速度を下回っている場合は、残りの移動量を最後に加算して終了する.
                        SetMovementIsDone(deltaMotion);
                        return;
                    }

                    // Overshooting the target along the direction also ends the command, through
                    // the negative remaining distance.
                    if (IsDirArrived(ownerCharacter, commandParams.TargetLocation, commandParams.InitialUnitDirection) || IsTimeOut())
                    {
                        SetMovementIsDone();
                        return;
                    }
                    else
                    {
                        SetForce(deltaMotion.normalized * Speed);
                    }
                }
                break;
            case CharacterMovement.MOVEMENT_TYPE.MoveToPosition:
                {
                    var commandParams = (InternalMovement.MoveToPositionParams)this.CommandParams;
                    UpdateForce(deltaTime);
                    UpdateReleaseTime(deltaTime);

                    // Uses the full 3D offset. IgnoreYDistance affects only the arrival tests, not
                    // the steering direction set below.
                    Vector3 deltaMotion = commandParams.TargetLocation - ownerCharacter.transform.position;
                    if (IsArriving(deltaMotion, deltaTime))
                    {
                        //本来の移動量が移動物の移動速度を下回っている場合は、残りの移動量を最後に加算して終了する.
                        SetMovementIsDone(deltaMotion);
                        return;
                    }

                    if (IsArrived(ownerCharacter, commandParams.TargetLocation) || IsTimeOut())
                    {
                        SetMovementIsDone();
                        return;
                    }
                    else
                    {
                        SetForce(deltaMotion.normalized * Speed);
                    }
                }
                break;
        }
    }
}
