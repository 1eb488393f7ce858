/*
 * Intersects a ray with the plane z = distance; origin 0 and direction (0.1, 0, 1) at 2 give (0.2,
 * 0, 2).
 */
using UnityEngine;

public static class MathHelper
{
    public static Vector3 ProjectOnXYPlane(Vector3 origin, Vector3 direction, float distance)
    {
        var deltaZ = distance - origin.z;
        return origin + deltaZ * direction / direction.z;
    }
}
