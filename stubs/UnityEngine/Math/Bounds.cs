// Stand-in for the engine's Bounds: an axis-aligned box kept as center and extents.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Bounds : IEquatable<Bounds>
    {
        Vector3 _center, _extents;

        public Bounds(Vector3 center, Vector3 size) { _center = center; _extents = size * 0.5f; }

        public Vector3 center => _center;
        public Vector3 size => _extents * 2f;
        public Vector3 min => _center - _extents;
        public Vector3 max => _center + _extents;

        // Grows the box to hold the point.
        public void Encapsulate(Vector3 p)
        {
            Vector3 lo = min, hi = max;
            lo = new Vector3(Math.Min(lo.x, p.x), Math.Min(lo.y, p.y), Math.Min(lo.z, p.z));
            hi = new Vector3(Math.Max(hi.x, p.x), Math.Max(hi.y, p.y), Math.Max(hi.z, p.z));
            _extents = (hi - lo) * 0.5f;
            _center = lo + _extents;
        }

        public void Encapsulate(Bounds b)
        {
            Encapsulate(b.min);
            Encapsulate(b.max);
        }

        public bool Equals(Bounds o) => _center.Equals(o._center) && _extents.Equals(o._extents);
        public override bool Equals(object o) => o is Bounds b && Equals(b);
        public override int GetHashCode() => HashCode.Combine(_center, _extents);
        public override string ToString() => $"Center: {_center}, Extents: {_extents}";
    }
}
