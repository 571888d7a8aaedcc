/*
 * Holds a velocity plus a timed field force that accelerates it. SetForce replaces the velocity,
 * the max speed and the field force together. AddForce adds to the velocity but still replaces the
 * other values. UpdateForce applies the field force for as long as the remaining time is positive.
 */
using UnityEngine;

/// <summary>
/// ForceChannel 基本クラス.
/// </summary>
public class ForceChannel
{
    public float FieldForceTime = 0;        // 場の力を適用している時間(秒)

    // ローカル値 ----------------
    public Vector3 FieldForce = UnityEngine.Vector3.zero;         // 場の力(エフェクトパワーや、ノックバック直後の力)
    public Vector3 Velocity = UnityEngine.Vector3.zero;           // 前フレームからの移動.
    public float MaxSpeed = 1000.0f;                              // 最大速度.

    /// <summary>
    /// 強制移動を停止する.
    /// </summary>
    public void StopForce()
    {
        // Zeroes the velocity, the field force and its time, and also sets MaxSpeed to 0.
        this.SetForce(Vector3.zero, 0.0f, Vector3.zero, 0.0f);
    }

    /// <summary>
    /// 強制移動速度を設定する.
    /// </summary>
    public void SetForce(Vector3 force)
    {
        this.SetForce(force, CharacterMovement.UNLIMITED_SPEED, Vector3.zero, 0.0f);
    }
    public void SetForce(Vector3 force, float maxSpeed)
    {
        this.SetForce(force, maxSpeed, Vector3.zero, 0.0f);
    }
    public void SetForce(Vector3 force, float maxSpeed, Vector3 fieldForce, float fieldForceTime)
    {
        this.Velocity = force;
        this.MaxSpeed = maxSpeed;
        this.FieldForce = fieldForce;
        this.FieldForceTime = fieldForceTime;
    }

    /// <summary>
    /// 強制移動速度を追加する.
    /// </summary>
    public void AddForce(Vector3 force)
    {
        this.AddForce(force, CharacterMovement.UNLIMITED_SPEED, Vector3.zero, 0.0f);
    }

    public void AddForce(Vector3 force, float maxSpeed)
    {
        this.AddForce(force, maxSpeed, Vector3.zero, 0.0f);
    }

    public void AddForce(Vector3 force, float maxSpeed, Vector3 fieldForce, float fieldForceTime)
    {
        // Only the velocity accumulates. A later call overwrites the field force and time set by
        // an earlier one.
        this.Velocity += force;
        this.MaxSpeed = maxSpeed;
        this.FieldForce = fieldForce;
        this.FieldForceTime = fieldForceTime;
    }

    /// <summary>
    /// The last step is applied whole: with 0.01 s left and a dt of 0.016, the full field force
    /// step still applies and the time goes negative.
    /// </summary>
    public void UpdateForce(float deltaTime)
    {
        if (this.FieldForceTime <= 0.0f)
            return;

        this.FieldForceTime -= deltaTime;

        //場の力を適用.
        this.Velocity += this.FieldForce * deltaTime;
    }
}
