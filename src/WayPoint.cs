/*
 * Pairs a world position with an angular speed in degrees.
 */
using UnityEngine;

public struct WayPoint
{
    public Vector3 Position;
    public float AngularSpeedDeg;
}
