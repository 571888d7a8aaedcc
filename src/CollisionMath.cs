using UnityEngine;

/// <summary>
/// The t values are distances along ray.direction, so they fall in 0..1 only when the direction
/// spans the segment length.
/// </summary>
public class CollisionMath
{
    // http://www.realtimerendering.com/intersections.html
    // http://stackoverflow.com/questions/5883169/intersection-between-a-sphere-and-a-line-segment
    public static bool IntersectSphereRay(
        Vector3 sphereC, float sphereR,
        Ray ray, out float intersectT)   // intersectT is between 0 and 1
    {
        intersectT = 0;

        Vector3 PC = sphereC - ray.origin;
        float dotPCdir = Vector3.Dot(PC, ray.direction);
        float sqrRadius = sphereR * sphereR;

        // Origin outside the sphere while pointing away from it means no hit.
        if (dotPCdir < 0 && PC.sqrMagnitude > sqrRadius)
        {
            return false;
        }

        float sqrPCdir = dotPCdir * dotPCdir;
        float sqrdPC = PC.sqrMagnitude;
        // Squared distance from the centre to the closest point on the line, by Pythagoras.
        float sqrdMC = sqrdPC - sqrPCdir;

        if (sqrdMC > sqrRadius)
        {
            return false;
        }

        float Mprime = Mathf.Sqrt(sqrRadius - sqrdMC);

        float t0 = dotPCdir - Mprime;
        float t1 = dotPCdir + Mprime;

        // Prefers the nearer entry point; the exit point is used when the origin is inside or
        // entry is out of range.
        bool validT0 = 0.0f <= t0 && t0 <= 1.0f;
        bool validT1 = 0.0f <= t1 && t1 <= 1.0f;

        if (validT0)
        {
            intersectT = t0;
            return true;
        }
        else if (validT1)
        {
            intersectT = t1;
            return true;
        }

        // Sphere lies wholly beyond the segment end.
        if (t0 > 1.0f)
        {
            return false;
        }

        // Reports a hit with t left at 0 when the segment lies wholly inside the sphere.
        return true;    /* hit behind sphere */
    }
}
