/*
 * Turns a Unity collider into a SimpleGeometry, which holds a shape kind and two points: a center
 * and a full size vector, both in the collider's local space. Boxes keep their own center and
 * size. Spheres become a sphere whose size is the diameter on every axis. Capsules and mesh
 * colliders are approximated as axis-aligned boxes. Any other collider type is logged and reported
 * with false.
 */
using System;
using Ocumen.Piglet;
using Tobii.XR.Common;
using UnityEngine;

namespace Tobii.Ocumen.Recording
{
    public static class GeometryHelper
    {
        public static bool TryGetGeometryFrom(Collider collider, out SimpleGeometry geometry)
        {
            // The geometry is assigned before the switch so the out parameter holds a default
            // value on the false path too.
            geometry = new SimpleGeometry();

            switch (collider)
            {
                case BoxCollider box:
                    geometry.shape = SimpleShape.AABB;
                    geometry.points0 = Point3f32.From(box.center);
                    geometry.points1 = Point3f32.From(box.size);
                    return true;
                case SphereCollider sphere:
                    geometry.shape = SimpleShape.Sphere;
                    geometry.points0 = Point3f32.From(sphere.center);
                    // The size is the diameter, so radius 0.5 gives (1, 1, 1).
                    geometry.points1 = Point3f32.From(2f * sphere.radius * Vector3.one);
                    return true;
                case CapsuleCollider capsule:
                    // convex hull of two spheres of radius r at points c +/- dir * (h/2 - r) https://en.wikipedia.org/wiki/Capsule_(geometry)#Capsule_as_a_set
                    // ... that's kind of a boring way to think of it. basically a box: +/- (r,r,h/2) in the local frame of the capsule defined by the rotation, dir.
                    var center = capsule.center;
                    var height = capsule.height;
                    var direction = capsule.direction;
                    var radius = capsule.radius;
                    // The size starts as the diameter on all three axes, and then the axis the
                    // capsule runs along is set to its full height; for example, radius 0.5,
                    // height 3 and direction 1 give (1, 3, 1).
                    var size = new Vector3(radius, radius, radius) * 2f;
                    switch (direction)
                    {
                        case 0: // x axis
                            size.x = height;
                            break;
                        case 1: // y axis
                            size.y = height;
                            break;
                        case 2: // z axis
                            size.z = height;
                            break;
                        default: throw new Exception("This should never happen! If it does check Unity documentation for capsule colliders direction.");
                    }
                    geometry.shape = SimpleShape.AABB;
                    geometry.points0 = Point3f32.From(center);
                    geometry.points1 = Point3f32.From(size);
                    return true;
                case MeshCollider mesh:
                    // do a bbox
                    geometry.shape = SimpleShape.AABB;
                    geometry.points0 = Point3f32.From(mesh.sharedMesh.bounds.center);
                    geometry.points1 = Point3f32.From(mesh.sharedMesh.bounds.size);
                    return true;
            }

            Debug.Log($"No support for type {collider.GetType().Name} used by {collider.gameObject.name}.");
            return false;
        }
    }
}
