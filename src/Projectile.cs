/*
 * Moves a projectile each frame from a velocity chosen in Start: a given local velocity, a launch
 * toward a target point solved from Gravity and InitialForce, or InitialForce along the object's
 * nose axis. After an optional MoveAfter delay, UpdateProjectile either integrates gravity as a
 * ballistic flight or, once a trace condition is met, steers an internal heading rotation toward
 * TargetLocation and flies along it. TracerRotation holds that heading apart from the transform,
 * which only copies it when a facing type is set and StopProjectile is false. Both update branches
 * cap speed at MaxSpeed. MakeInitialForceByDistance must run before Start to change the launch,
 * since Start reads InitialForce once.
 */
using UnityEngine;

public class Projectile : MonoBehaviour
{
    public GameObject TargetGameObject;
    /// <summary>
    /// World point that tracing steers toward and that IsInTargetCollisionRadius tests; with
    /// TRACING_ACTOR it is refreshed from TargetGameObject on each frame that tracing is enabled.
    /// </summary>
    public Vector3 TargetLocation;
    /// <summary>
    /// Zero disables both the arrival check and the trace stop it triggers.
    /// </summary>
    public float TargetCollisionRadius;

    public PROJECTIL_FACING_TYPE FacingType;
    public PROJECTIL_CONSTRAIN_TYPE ConstrainType;
    /// <summary>
    /// Caps the launch speed taken from InitialForce and, in UpdateProjectile, both the tracing
    /// speed and the ballistic velocity magnitude.
    /// </summary>
    public float MaxSpeed;

    public PROJECTIL_TRACE_TYPE TraceType;
    public bool TracingOnlyFlat;
    public PROJECTIL_TRACE_TARGET_TYPE TraceTargetType;
    /// <summary>
    /// Degrees per second, multiplied by the frame time in ComputeTraceRotation; a negative value
    /// removes the per-step limit.
    /// </summary>
    public float TracingMaxAngularSpeed;
    public float TracingAccel;
    /// <summary>
    /// Seconds to wait before TRACE_AFTER_TIME switches tracing on; counted down only while tracing
    /// is off.
    /// </summary>
    public float TraceAfter;

    //-1 or 0: never give up.
    public float TraceGiveUpDegreeAngle = -1.0f;

    public float InitialForce;
    /// <summary>
    /// Downward acceleration: the ballistic step subtracts Gravity times the frame time from
    /// Velocity.y, and the launch solvers treat it as g.
    /// </summary>
    public float Gravity;
    /// <summary>
    /// Seconds of delay before the first movement; during it neither position nor velocity changes.
    /// </summary>
    public float MoveAfter;
    public GameObject OwnerObject;

    public AudioClip StartingSound;

    public PROJECTIL_INITIAL_VELOCITY_TYPE InitialVelocityType = PROJECTIL_INITIAL_VELOCITY_TYPE.INITIAL_USING_TARGET;
    /// <summary>
    /// World-space velocity once Start has run; with INITIAL_USING_VELOCITY it is given in the
    /// object's local frame and rotated by the starting rotation.
    /// </summary>
    public Vector3 Velocity = new Vector3(0.0f, 0.0f, 0.0f);

    private bool TraceIsOn;
    private float TracingSpeed;
    /// <summary>
    /// Heading rotation used for steering, kept apart from transform.rotation so steering goes on
    /// even when the transform is not written.
    /// </summary>
    private Quaternion TracerRotation;
    /// <summary>
    /// Local axis treated as the projectile's nose; GetProjectileHeading turns it by TracerRotation
    /// into a world direction.
    /// </summary>
    private Vector3 TraceFacingVector;

    /// <summary>
    /// Set by OnSuspendedDestroy; blocks position and rotation writes while velocity and tracing
    /// state keep updating.
    /// </summary>
    private bool StopProjectile;

    /////////////////////////////////////////////////////////////////////////////
    //  Trajectory

    public void MakeInitialForceByDistance(float rangeAttackDistance, float degreeAngle)
    {
        //give up by changing speed.
        //constant angle.
        if (Gravity != 0.0f)
        {

            // Turns the launch angle into its tangent, the form ComputeSpeedFromAngle takes; 45
            // degrees gives 1.
            float targetTangentHeight = Mathf.Tan(Mathf.Deg2Rad * degreeAngle);
            float computedSpeed;
            // Solves the speed that lands at rangeAttackDistance on level ground at this angle:
            // with Gravity 9.8, distance 10 and 45 degrees, V squared is 0.5*9.8*100*2/10 = 98, so
            // InitialForce becomes about 9.9. When no speed fits, InitialForce keeps its value.
            if (ComputeSpeedFromAngle(targetTangentHeight, Gravity, rangeAttackDistance, 0.0f, out computedSpeed))
            {
                InitialForce = computedSpeed;
            }
        }
        //constant speed, but use destroyer time.
        else
        {
            float speed = InitialForce;
            // Zero speed is skipped, which also keeps the division below from running with a zero
            // divisor.
            if (speed != 0.0f)
            {
                float raidusDistance = rangeAttackDistance;
                // Straight-line flight time, e.g. 20 units at speed 10 gives 2 seconds, handed to
                // the object's DestroyAfterObject if it has one.
                float time = raidusDistance / speed;

                DestroyAfterObject destroyAfterObject = gameObject.GetComponent<DestroyAfterObject>();

                if (destroyAfterObject != null)
                {
                    destroyAfterObject.SetMinDestroyTime(time);
                }
            }
        }
    }

    protected virtual void Start()
    {
        TraceIsOn = false;
        TracingSpeed = 0.0f;

        TracerRotation = this.transform.rotation;

        // Indexed by the integer value of FacingType, so its order must follow that enum's values
        // as labeled; FACING_NO_FACING still gets +X so GetProjectileHeading has a nose to use.
        Vector3[] FacingVectors = new Vector3[]{new Vector3( 1.0f, 0.0f, 0.0f)	//FACING_NO_FACING
            , new Vector3( 1.0f, 0.0f, 0.0f)	//FACING_X
            , new Vector3( 0.0f, 1.0f, 0.0f)	//FACING_Y
            , new Vector3( 0.0f, 0.0f, 1.0f)	//FACING_Z
            , new Vector3(-1.0f, 0.0f, 0.0f)	//FACING_MINUS_X
            , new Vector3( 0.0f,-1.0f, 0.0f)	//FACING_MINUS_Y
            , new Vector3( 0.0f, 0.0f,-1.0f)		//FACING_MINUS_Z
        };

        TraceFacingVector = FacingVectors[(int)FacingType];

        // INITIAL_USING_TARGET without a target object falls back to INITIAL_USING_FORCE, which
        // the chain below then handles in this same call; with a target, none of the later
        // branches match and the solved velocity stands.
        if (InitialVelocityType == PROJECTIL_INITIAL_VELOCITY_TYPE.INITIAL_USING_TARGET)
        {
            //TargetLocation as target actor.
            if (TargetGameObject != null)
            {
                Velocity = ComputeInitialVelocityForTarget2(TargetGameObject.transform.position);
            }
            else
            {
                InitialVelocityType = PROJECTIL_INITIAL_VELOCITY_TYPE.INITIAL_USING_FORCE;
            }
        }

        if (InitialVelocityType == PROJECTIL_INITIAL_VELOCITY_TYPE.INITIAL_USING_VELOCITY)
        {
            //just start.
            Velocity = TracerRotation * Velocity;
        }
        else if (InitialVelocityType == PROJECTIL_INITIAL_VELOCITY_TYPE.INITIAL_USING_TARGET_LOCATION)
        {
            Velocity = ComputeInitialVelocityForTarget2(TargetLocation);
        }
        else if (InitialVelocityType == PROJECTIL_INITIAL_VELOCITY_TYPE.INITIAL_USING_FORCE)
        {
            // InitialForce itself is lowered to MaxSpeed, so the clamp stays in the field.
            if (MaxSpeed < InitialForce)
                InitialForce = MaxSpeed;

            // Launches along the nose axis of the starting rotation.
            Velocity = GetProjectileHeading() * InitialForce;
        }

        TracingSpeed = Velocity.magnitude;

        // Calls Update directly so one movement step with the velocity just set happens inside
        // Start; being virtual, a subclass override runs here too.
        Update();

        //sound
        if (StartingSound != null)
        {
            // The clip plays only if the object already has an AudioSource.
            AudioSource foundAudioSource = gameObject.GetComponent<AudioSource>();

            if (foundAudioSource != null)
                foundAudioSource.PlayOneShot(StartingSound);
        }
    }

    protected virtual void Update()
    {
        UpdateProjectile();
    }

    protected void UpdateProjectile()
    {
        // lag after
        if (0.0f < MoveAfter)
        {
            // While the delay lasts the method returns before gravity, tracing or movement;
            // MoveAfter 0.5 at 60 frames per second holds for about 30 frames.
            MoveAfter -= Time.deltaTime;
            return;
        }
        else
        {
            MoveAfter = 0.0f;
        }
        //---------------------------------------------------------
        if (TraceType == PROJECTIL_TRACE_TYPE.TRACE_NONE)
        {
            TraceIsOn = false;
        }
        else
        {
            // A missing target object, which with Unity's null comparison includes a destroyed
            // one, turns tracing off for good; TraceIsOn is cleared by the TRACE_NONE branch next
            // frame, so this frame still steers toward the last stored TargetLocation.
            if (TraceTargetType == PROJECTIL_TRACE_TARGET_TYPE.TRACING_ACTOR && TargetGameObject == null)
            {
                TraceType = PROJECTIL_TRACE_TYPE.TRACE_NONE;
            }
            else
            {
                //update target location.
                if (TraceTargetType == PROJECTIL_TRACE_TARGET_TYPE.TRACING_ACTOR)
                {
                    TargetLocation = TargetGameObject.transform.position;
                }

                if (TraceType == PROJECTIL_TRACE_TYPE.TRACE_AFTER_TIME)
                {
                    //first, check tracer start, time.
                    if (!TraceIsOn)
                    {
                        // Counts down only until tracing starts, then TraceAfter is pinned at 0.
                        TraceAfter -= Time.deltaTime;
                        if (TraceAfter < 0.0f)
                        {
                            TraceAfter = 0.0f;
                            TraceIsOn = true;
                            // Tracing starts at the current speed, then accelerates by
                            // TracingAccel.
                            TracingSpeed = Velocity.magnitude;
                        }
                    }
                }
                else if (TraceType == PROJECTIL_TRACE_TYPE.TRACE_AFTER_TOWARD_DOWN)
                {
                    if (!TraceIsOn)
                    {
                        // Starts tracing once the projectile is falling, that is past the top of
                        // its arc.
                        if (Velocity.y < 0.0f)
                        {
                            TraceIsOn = true;
                            TracingSpeed = Velocity.magnitude;
                        }
                    }
                }
            }
        }
        // trace stop
        if (TraceIsOn && IsInTargetCollisionRadius())
        {
            // Arrival ends tracing permanently, so the projectile flies on ballistically from
            // here.
            TraceIsOn = false;
            TraceType = PROJECTIL_TRACE_TYPE.TRACE_NONE;
        }


        //----------------------------------------------------------

        //update pos & vel
        if (TraceIsOn)
        {
            //trace rotation update
            ComputeTraceRotation(Time.deltaTime);


            //update tracing vel.
            Vector3 TraceHeading = GetProjectileHeading();
            // Speed grows linearly with time up to MaxSpeed; starting at 5 with TracingAccel 10
            // and MaxSpeed 20 it hits the cap after 1.5 seconds.
            TracingSpeed += TracingAccel * Time.deltaTime;

            if (MaxSpeed < TracingSpeed)
                TracingSpeed = MaxSpeed;

            if (!TracingOnlyFlat)
            {
                // Velocity is fully replaced by heading times speed, so gravity has no effect
                // while this kind of trace runs.
                Velocity = TraceHeading * TracingSpeed;
            }
            else
            {
                // Only the horizontal parts follow the heading; Velocity.y keeps falling under
                // gravity, and ComputeVelocityRotation then turns TracerRotation to the resulting
                // velocity so the next heading includes that drop.
                Vector3 NewVelocity = TraceHeading * TracingSpeed;
                Velocity.x = NewVelocity.x;
                Velocity.z = NewVelocity.z;
                Velocity.y += -Gravity * Time.deltaTime;

                ComputeVelocityRotation();

            }

            if (FacingType != PROJECTIL_FACING_TYPE.FACING_NO_FACING && !StopProjectile)
            {
                bool bTurned = false;
                // A positive give-up angle compares the facing the transform holds now with the
                // heading after this step's turn; if they differ by more, tracing ends for good
                // and the transform is left unrotated this step.
                if (0.0f < TraceGiveUpDegreeAngle)
                {
                    Vector3 CurFacingVector = this.transform.rotation * TraceFacingVector;
                    float CurTargetAngle = Vector3.Angle(CurFacingVector, TraceHeading);
                    if (TraceGiveUpDegreeAngle < CurTargetAngle)
                    {
                        TraceIsOn = false;
                        TraceType = PROJECTIL_TRACE_TYPE.TRACE_NONE;
                        bTurned = true;
                    }
                }

                if (!bTurned)
                {
                    this.transform.rotation = TracerRotation;
                }
            }
        }
        else
        {
            // Ballistic step: gravity is integrated, then speed is clamped with direction kept,
            // e.g. (0, -20, 0) with MaxSpeed 15 becomes (0, -15, 0).
            Velocity += new Vector3(0.0f, -Gravity, 0.0f) * Time.deltaTime;

            if (MaxSpeed < Velocity.magnitude)
            {
                Velocity = Velocity.normalized * MaxSpeed;
            }

            if (FacingType != PROJECTIL_FACING_TYPE.FACING_NO_FACING)
            {
                // TracerRotation is first turned to match the velocity, then constrained, so the
                // visible facing follows the arc.
                ComputeVelocityRotation();

                Quaternion ConstrainedRotation = ComputeConstrainRotation(TracerRotation);

                if (!StopProjectile)
                {
                    this.transform.rotation = ConstrainedRotation;
                }
            }
        }

        if (!StopProjectile)
        {
            // Euler step using the velocity already updated this frame.
            transform.position += Velocity * Time.deltaTime;
        }
    }

    public bool IsInTargetCollisionRadius()
    {
        // Squared distances avoid a square root: radius 2 and distance 1.5 give 2.25 < 4, a hit.
        // ProjectileCollisionDestroyer polls this every frame.
        if (TargetCollisionRadius != 0.0f)
        {
            Vector3 DistanceX = this.transform.position - TargetLocation;
            if (DistanceX.sqrMagnitude < TargetCollisionRadius * TargetCollisionRadius)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Also overwrites TargetLocation, from the actor when one is given. Picks the angle halfway
    /// between straight up and the line to the target, the one that carries farthest along that
    /// line at a given speed, then solves the speed for it; when no positive speed fits it falls
    /// back to InitialForce, and the result is capped at MaxSpeed.
    /// </summary>
    private Vector3 ComputeInitialVelocityForTarget(GameObject targetActor, Vector3 targetLocation)
    {
        if (targetActor != null)
        {
            TargetLocation = targetActor.transform.position;
        }
        else
        {
            TargetLocation = targetLocation;
        }

        Vector3 DeltaHeight = TargetLocation - this.transform.position;
        Vector3 PlaneDeltaHeight = new Vector3(DeltaHeight.x, 0.0f, DeltaHeight.z);
        float x = PlaneDeltaHeight.magnitude;
        float y = DeltaHeight.y;
        // Vector3.Angle is unsigned, so the sign is restored from the height difference; the value
        // is in degrees.
        float tanAlpha = Vector3.Angle(DeltaHeight, PlaneDeltaHeight);//+-90
        if (DeltaHeight.y < PlaneDeltaHeight.y)
            tanAlpha = -tanAlpha;

        // A target level with the start gives 45 degrees; one 30 degrees above gives 60.
        float theta = (90.0f + tanAlpha) * 0.5f;

        float tanTheta = Mathf.Tan(Mathf.Deg2Rad * theta);

        // {(X*tanTheta -Y)}V^2 = 0.5fgX^2 * (tanTheta * tanTheta + 1.0f)
        // V^2 = {0.5fgX^2 * (tanTheta * tanTheta + 1.0f)}/{(X*tanTheta -Y)}
        // V   = Sqrt[{0.5fgX^2 * (tanTheta * tanTheta + 1.0f)}/{(X*tanTheta -Y)}]

        float computedSpeed = (0.5f * Gravity * x * x * (tanTheta * tanTheta + 1.0f)) / (x * tanTheta - y);

        float initialSpeed = 0.0f;
        if (computedSpeed < 0.0f)
        {
            initialSpeed = InitialForce;
        }
        else
        {
            initialSpeed = Mathf.Sqrt(computedSpeed);
        }

        if (MaxSpeed < initialSpeed)
            initialSpeed = MaxSpeed;

        // Unit horizontal direction plus tanTheta upward has elevation theta; normalizing keeps
        // that angle at unit length.
        Vector3 XHeading = (PlaneDeltaHeight.normalized + new Vector3(0.0f, tanTheta, 0.0f)).normalized;

        Vector3 initialVelocity = XHeading * initialSpeed;
        //initialVelocity is global coordinate.

        return initialVelocity;
    }

    /// <summary>
    /// Returns false for a negative discriminant, meaning no real root, or for a == 0; otherwise
    /// minV takes the minus root, which is the smaller one when a is positive.
    /// </summary>
    private bool QuadraticEquation(float a, float b, float c, out float minV, out float maxV)
    {
        minV = 0.0f;
        maxV = 0.0f;
        //b^2 - 4*a*c
        float sqrValue = b * b - 4.0f * a * c;
        if (sqrValue < 0.0f)
        {
            return false;
        }
        if (a == 0.0f)
        {
            return false;
        }

        float sqrResult = Mathf.Sqrt(sqrValue);
        minV = (-b - sqrResult) * 0.5f / a;
        maxV = (-b + sqrResult) * 0.5f / a;
        return true;
    }

    /// <summary>
    /// From y = x*tanTheta - g*x*x*(1 + tanTheta*tanTheta)/(2*V*V) for a shot at angle theta; a
    /// negative result means the target lies above the launch line and no speed reaches it.
    /// </summary>
    private bool ComputeSpeedFromAngle(float tangentHeight, float gravity, float x,//forward
                                         float y,//up
                                         out float speed)
    {
        speed = 0.0f;

        float tanTheta = tangentHeight;

        // {(X*tanTheta - Y)}V^2 = 0.5*g*X*X * (tanTheta*tanTheta + 1.0f)
        // V^2 = {0.5*g*X*X * (tanTheta*tanTheta + 1.0f)} / {(X*tanTheta - Y)}
        // V   = Sqrt[{0.5*g*X*X * (tanTheta*tanTheta + 1.0f)} / {(X*tanTheta - Y)}]

        float computedSpeed = (0.5f * gravity * x * x * (tanTheta * tanTheta + 1.0f)) / (x * tanTheta - y);

        if (computedSpeed < 0.0f)
        {
            return false;
        }

        speed = Mathf.Sqrt(computedSpeed);

        return true;

    }

    private bool ComputeAngleFromSpeed(float speed, float gravity, float x,//forward
                                        float y,//up
                                        out float minTanHeight, out float maxTanHeight)
    {
        float initialSpeed = speed;

        // The same trajectory equation as a quadratic in the tangent T: Gravity*x*x*T*T -
        // 2*V*V*x*T + Gravity*x*x + 2*V*V*y = 0. Speed 10, Gravity 10, x 5, y 0 give tangents of
        // about 0.268 and 3.732, the 15 and 75 degree shots; a negative discriminant means the
        // target is out of reach at this speed.
        float A = Gravity * x * x;
        float B = -initialSpeed * initialSpeed * 2.0f * x;
        float C = Gravity * x * x + 2.0f * initialSpeed * initialSpeed * y;

        bool bComputed = QuadraticEquation(A, B, C
            , out minTanHeight, out maxTanHeight
            );

        //with min_tan_height or max_tan_height
        if (bComputed) return true;

        return false;	//recompute with U'.

    }

    /// <summary>
    /// Solves u*u - 2*g*y*u - g*g*x*x = 0, the coefficients below scaled by 4*x*x, for u = V*V,
    /// giving u = g*(y + sqrt(x*x + y*y)): the least squared speed that reaches the point, where
    /// the two launch angles coincide. x 10, y 0, g 10 give u 100 and a force of 10.
    /// </summary>
    private bool ComputeEqualAngleForce(float x,//forward
                                         float y,//up
                                         float gravity,
                                         out float equalAngleForce)
    {
        equalAngleForce = 0.0f;

        //A = 4*X*X//sqrValue = b*b-4*a*c;
        float A = 4.0f * x * x;
        //B = -8*Y*g*X*X//sqrValue = b*b-4*a*c;
        float B = -8.0f * y * gravity * x * x;
        //C = -4*g*g*X*X*X*X//sqrValue = b*b-4*a*c;
        float C = -4.0f * gravity * gravity * x * x * x * x;

        float minV = 0.0f, maxV = 0.0f;
        bool bComputed = QuadraticEquation(A, B, C, out minV, out maxV);

        if (bComputed)
        {
            if (maxV < 0.0f)
            {
                return false;
            }

            equalAngleForce = Mathf.Sqrt(maxV);
            return true;

        }
        return false;
    }

    /// <summary>
    /// Keeps the speed at InitialForce and chooses only the direction: with positive Gravity, the
    /// flatter of the two hitting angles when one exists, else the farthest-reaching angle toward
    /// the target. MaxSpeed is not applied here.
    /// </summary>
    private Vector3 ComputeInitialVelocityForTarget2(Vector3 targetLocation)
    {
        Vector3 TargetHeight = targetLocation - this.transform.position;
        Vector3 PlaneHeight = new Vector3(TargetHeight.x, 0.0f, TargetHeight.z);
        float x = PlaneHeight.magnitude;
        float y = TargetHeight.y;


        float minTanHeight, maxTanHeight;
        bool bComputeAngle = ComputeAngleFromSpeed(InitialForce, Gravity, x, y
            , out minTanHeight, out maxTanHeight
            );

        //using min_tan_height, max_tan_height as comma
        float tanTheta = 0.0f;
        if (bComputeAngle)
        {
            tanTheta = minTanHeight;
        }
        else
        {
            float tanAlpha = Vector3.Angle(TargetHeight, PlaneHeight);//+-90
            if (TargetHeight.y < PlaneHeight.y)
                tanAlpha = -tanAlpha;

            float theta = (90.0f + tanAlpha) * 0.5f;
            tanTheta = Mathf.Tan(Mathf.Deg2Rad * theta);
        }
        //	 We can't achieve the target under this force.
        //	 so, try to compute equal angle from target.
        //	 and continue.

        Vector3 ZDir = PlaneHeight.normalized + new Vector3(0.0f, tanTheta, 0.0f);
        ZDir = ZDir.normalized;

        Vector3 computedVelocity = ZDir * InitialForce;
        return computedVelocity;

    }

    /// <summary>
    /// World direction of the nose under TracerRotation, not under the transform.
    /// </summary>
    private Vector3 GetProjectileHeading()
    {
        Vector3 heading = TracerRotation * TraceFacingVector;

        return heading;
    }

    private Quaternion ComputeConstrainRotation(Quaternion inRotation)
    {
        if (ConstrainType == PROJECTIL_CONSTRAIN_TYPE.CONSTRAIN_NO_CONSTRAIN)
        {
            return inRotation;
        }
        else if (ConstrainType == PROJECTIL_CONSTRAIN_TYPE.CONSTRAIN_Z && FacingType == PROJECTIL_FACING_TYPE.FACING_X)
        {
            // Only an X-facing projectile with CONSTRAIN_Z is changed: the head direction loses
            // its Z part, and the result looks along the cross of that flattened head with the
            // original up while keeping that up; a head pointing almost along Z leaves the
            // rotation unchanged.
            Vector3 HeadDir = TracerRotation * Vector3.right;
            Vector3 OriginalUpDir = TracerRotation * Vector3.up;

            HeadDir.z = 0.0f;
            Vector3 UpDir = Vector3.Cross(HeadDir, OriginalUpDir);

            if (0.001f < HeadDir.magnitude)
            {
                Quaternion result = Quaternion.LookRotation(UpDir, OriginalUpDir);
                return result;
            }
        }

        return inRotation;
    }

    /// <summary>
    /// An axis at right angles to heading, for turning it half round, where the cross product of
    /// two opposite directions gives none.
    /// </summary>
    private static Vector3 ComputeAxisAcross(Vector3 heading)
    {
        Vector3 axis = Vector3.Cross(heading, Vector3.up);
        // A heading of (0, 1, 0) is parallel to up, so the axis becomes (0, 0, -1).
        if (axis.sqrMagnitude < 0.0001f)
            axis = Vector3.Cross(heading, Vector3.right);
        return axis;
    }

    private void ComputeVelocityRotation()
    {
        if (Velocity.magnitude < 0.0f)
            return;

        // Turns TracerRotation by the full angle between the nose and the velocity direction,
        // about their common perpendicular, so the heading then matches the velocity.
        Vector3 FwdVector = Velocity.normalized;
        Vector3 HeadingVec = GetProjectileHeading();

        Vector3 rightAxis = Vector3.Cross(HeadingVec, FwdVector);
        float SinAmount = rightAxis.magnitude;
        float Angle = Vector3.Angle(HeadingVec, FwdVector);

        // A tiny cross product means parallel or opposite, and the angle tells which: under 0.1
        // degrees nothing is done, near 180 a perpendicular axis is taken instead.
        if (SinAmount < 0.0001f && Angle < 0.1f)
            return;

        if (SinAmount < 0.0001f)
        {
            rightAxis = ComputeAxisAcross(HeadingVec);
            SinAmount = rightAxis.magnitude;
        }

        // Makes the axis unit length before building the rotation.
        rightAxis /= SinAmount;

        Quaternion addRotation = Quaternion.AngleAxis(Angle, rightAxis);

        //update
        Vector3 afterRotatedHeadingDir = addRotation * HeadingVec;

        // Multiplying on the left applies the turn in world space on top of the current heading
        // rotation.
        TracerRotation = addRotation * TracerRotation;
    }

    private void ComputeTraceRotation(float deltaTime)
    {
        if (TraceAfter < 0.0f)
            return;

        // Same turn as ComputeVelocityRotation, but toward TargetLocation and limited per step.
        Vector3 HeadingVec = GetProjectileHeading();
        Vector3 TraceTarget = TargetLocation;

        Vector3 TraceLocation = this.transform.position;
        Vector3 TracingVector = TraceTarget - TraceLocation;
        float tracingDistance = TracingVector.magnitude;
        // Within 0.0001 of the target the direction is undefined, so the heading is kept.
        if (tracingDistance < 0.0001f)
            return;

        Vector3 towardTraceTarget = (TraceTarget - TraceLocation) / tracingDistance;

        Vector3 rightAxis = Vector3.Cross(HeadingVec, towardTraceTarget);
        float SinOfAngle = rightAxis.magnitude;

        float angle = Vector3.Angle(HeadingVec, towardTraceTarget);

        if (SinOfAngle < 0.0001f && angle < 0.1f)
            return;

        if (SinOfAngle < 0.0001f)
        {
            rightAxis = ComputeAxisAcross(HeadingVec);
            SinOfAngle = rightAxis.magnitude;
        }

        rightAxis /= SinOfAngle;

        // A negative limit leaves the angle as is, so the heading turns fully onto the target this
        // step.
        if (TracingMaxAngularSpeed < 0.0f)
        {

        }
        else
        {
            // 90 degrees per second at 0.02 seconds per frame allows 1.8 degrees per step, so a 30
            // degree error closes in about 17 steps.
            if (TracingMaxAngularSpeed * deltaTime < angle)
                angle = TracingMaxAngularSpeed * deltaTime;

        }

        Quaternion addRotation = Quaternion.AngleAxis(angle, rightAxis);

        //update
        Vector3 afterRotatedHeadingDir = addRotation * HeadingVec;

        TracerRotation = addRotation * TracerRotation;
    }

    void OnSuspendedDestroy()
    {
        StopProjectile = true;
    }
}
