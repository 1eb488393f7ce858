// Stand-in for the engine's colliders: shapes in the object's local space and their world-space bounds.
using System;

namespace UnityEngine
{
    public abstract class Collider : Component
    {
        public bool enabled { get; set; } = true;

        // World-space box around the shape; empty while the collider or its object is off.
        public Bounds bounds
        {
            get
            {
                if (!enabled || gameObject == null || !gameObject.activeInHierarchy) return new Bounds();
                return WorldBounds(transform.localToWorldMatrix);
            }
        }

        protected abstract Bounds WorldBounds(Matrix4x4 localToWorld);

        protected static Bounds BoxAround(Matrix4x4 m, Vector3 center, Vector3 size)
        {
            var e = size * 0.5f;
            var b = new Bounds(m.MultiplyPoint3x4(center), Vector3.zero);
            for (var i = 0; i < 8; i++)
                b.Encapsulate(m.MultiplyPoint3x4(center + new Vector3((i & 1) == 0 ? -e.x : e.x,
                    (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z)));
            return b;
        }

        protected static float AxisScale(Matrix4x4 m, int axis) => ((Vector3)m.GetColumn(axis)).magnitude;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public Vector3 size { get; set; } = Vector3.one;

        protected override Bounds WorldBounds(Matrix4x4 m) => BoxAround(m, center, size);
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public float radius { get; set; } = 0.5f;

        // The sphere stays round: its radius scales by the largest axis scale.
        protected override Bounds WorldBounds(Matrix4x4 m)
        {
            var s = Math.Max(AxisScale(m, 0), Math.Max(AxisScale(m, 1), AxisScale(m, 2)));
            var r = Math.Abs(radius) * s;
            return new Bounds(m.MultiplyPoint3x4(center), new Vector3(r, r, r) * 2f);
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public int direction { get; set; } = 1; // 0 = x, 1 = y, 2 = z

        // Radius scales by the larger of the two cross-axis scales, height by the axis scale.
        protected override Bounds WorldBounds(Matrix4x4 m)
        {
            int a = Math.Clamp(direction, 0, 2), b = (a + 1) % 3, c = (a + 2) % 3;
            var r = Math.Abs(radius) * Math.Max(AxisScale(m, b), AxisScale(m, c));
            var half = Math.Max(Math.Abs(height) * AxisScale(m, a) * 0.5f - r, 0f);
            var axis = ((Vector3)m.GetColumn(a)).normalized;
            var mid = m.MultiplyPoint3x4(center);
            var bounds = new Bounds(mid + axis * half, Vector3.one * (2f * r));
            bounds.Encapsulate(new Bounds(mid - axis * half, Vector3.one * (2f * r)));
            return bounds;
        }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }

        protected override Bounds WorldBounds(Matrix4x4 m)
        {
            var vertices = sharedMesh == null ? new Vector3[0] : sharedMesh.vertices;
            if (vertices.Length == 0) return new Bounds();
            var b = new Bounds(m.MultiplyPoint3x4(vertices[0]), Vector3.zero);
            foreach (var v in vertices) b.Encapsulate(m.MultiplyPoint3x4(v));
            return b;
        }
    }
}
