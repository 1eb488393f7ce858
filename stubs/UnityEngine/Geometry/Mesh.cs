// Stand-in for the engine's Mesh: vertex/normal/index arrays with bounds and normals computed from them.
using System;
using System.Linq;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        Vector3[] _vertices = new Vector3[0];
        Vector3[] _normals = new Vector3[0];
        int[] _triangles = new int[0];

        public Mesh() { name = ""; }

        // Getters and setters copy, as the engine does.
        public Vector3[] vertices
        {
            get => (Vector3[])_vertices.Clone();
            set
            {
                _vertices = (Vector3[])(value ?? new Vector3[0]).Clone();
                if (_normals.Length != _vertices.Length) _normals = new Vector3[0];
            }
        }

        public Vector3[] normals
        {
            get => (Vector3[])_normals.Clone();
            set
            {
                value = value ?? new Vector3[0];
                if (value.Length != 0 && value.Length != _vertices.Length)
                {
                    Debug.LogError("Mesh.normals is out of bounds. The supplied array needs to be the same size as the Mesh.vertices array.");
                    return;
                }
                _normals = (Vector3[])value.Clone();
            }
        }

        // Assigning triangles checks them against the vertices and recomputes the bounds.
        public int[] triangles
        {
            get => (int[])_triangles.Clone();
            set
            {
                value = value ?? new int[0];
                if (value.Length % 3 != 0 || value.Any(i => i < 0 || i >= _vertices.Length))
                {
                    Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices.");
                    return;
                }
                _triangles = (int[])value.Clone();
                RecalculateBounds();
            }
        }

        public Bounds bounds { get; private set; }

        public void Clear()
        {
            _vertices = new Vector3[0];
            _normals = new Vector3[0];
            _triangles = new int[0];
            bounds = new Bounds();
        }

        public void RecalculateBounds()
        {
            if (_vertices.Length == 0) { bounds = new Bounds(); return; }
            var b = new Bounds(_vertices[0], Vector3.zero);
            foreach (var v in _vertices) b.Encapsulate(v);
            bounds = b;
        }

        // Each vertex gets the normalised sum of the (area-weighted) normals of the triangles using it; a
        // triangle (a, b, c) faces along (b - a) x (c - a), i.e. its front is where it winds clockwise.
        public void RecalculateNormals()
        {
            var n = new Vector3[_vertices.Length];
            for (var i = 0; i + 2 < _triangles.Length; i += 3)
            {
                int a = _triangles[i], b = _triangles[i + 1], c = _triangles[i + 2];
                var face = Vector3.Cross(_vertices[b] - _vertices[a], _vertices[c] - _vertices[a]);
                n[a] += face; n[b] += face; n[c] += face;
            }
            for (var i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            _normals = n;
        }
    }
}
