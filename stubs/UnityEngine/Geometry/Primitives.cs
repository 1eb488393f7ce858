// Stand-in for the engine's built-in primitives: GameObject.CreatePrimitive with real meshes, renderer and collider.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum PrimitiveType
    {
        Sphere = 0,
        Capsule = 1,
        Cylinder = 2,
        Cube = 3,
        Plane = 4,
        Quad = 5
    }

    public partial class GameObject
    {
        static Material _defaultMaterial;

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            var mesh = PrimitiveMeshes.Build(type);
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            if (_defaultMaterial == null)
                _defaultMaterial = new Material(Shader.Find("Standard")) { name = "Default-Material" };
            go.AddComponent<MeshRenderer>().sharedMaterial = _defaultMaterial;
            switch (type)
            {
                case PrimitiveType.Cube:
                    go.AddComponent<BoxCollider>();
                    break;
                case PrimitiveType.Sphere:
                    go.AddComponent<SphereCollider>();
                    break;
                case PrimitiveType.Capsule:
                case PrimitiveType.Cylinder: // the engine gives a cylinder a capsule collider too
                    go.AddComponent<CapsuleCollider>();
                    break;
                default:
                    go.AddComponent<MeshCollider>().sharedMesh = mesh;
                    break;
            }
            return go;
        }
    }

    static class PrimitiveMeshes
    {
        const int Segments = 24;

        public static Mesh Build(PrimitiveType type)
        {
            var m = new MeshBuilder();
            switch (type)
            {
                case PrimitiveType.Cube:
                    foreach (var (n, u, v) in new[]
                             {
                                 (Vector3.right, Vector3.up, Vector3.forward), (-Vector3.right, Vector3.forward, Vector3.up),
                                 (Vector3.up, Vector3.forward, Vector3.right), (-Vector3.up, Vector3.right, Vector3.forward),
                                 (Vector3.forward, Vector3.right, Vector3.up), (-Vector3.forward, Vector3.up, Vector3.right)
                             })
                        m.Quad(n * 0.5f, u * 0.5f, v * 0.5f, n);
                    break;
                case PrimitiveType.Quad:
                    m.Quad(Vector3.zero, Vector3.up * 0.5f, Vector3.right * 0.5f, -Vector3.forward);
                    break;
                case PrimitiveType.Plane:
                    m.Grid(10f, 10);
                    break;
                case PrimitiveType.Sphere:
                    m.Lathe(Rings(0f, (float)Math.PI, 16, 0f));
                    break;
                case PrimitiveType.Capsule:
                    var rows = Rings(0f, (float)Math.PI / 2f, 8, 0.5f);
                    rows.AddRange(Rings((float)Math.PI / 2f, (float)Math.PI, 8, -0.5f));
                    m.Lathe(rows);
                    break;
                case PrimitiveType.Cylinder:
                    m.Lathe(new List<(float, float, Vector2)> { (0.5f, 1f, new Vector2(1, 0)), (0.5f, -1f, new Vector2(1, 0)) });
                    m.Cap(1f, true);
                    m.Cap(-1f, false);
                    break;
            }
            return m.ToMesh(type.ToString());
        }

        // Rows of a sphere of radius 0.5 from polar angle a0 to a1 (top to bottom), shifted by dy:
        // (ring radius, height, normal as (radial, up)).
        static List<(float, float, Vector2)> Rings(float a0, float a1, int steps, float dy)
        {
            var rows = new List<(float, float, Vector2)>();
            for (var i = 0; i <= steps; i++)
            {
                var a = a0 + (a1 - a0) * i / steps;
                float s = Mathf.Sin(a), c = Mathf.Cos(a);
                rows.Add((0.5f * s, 0.5f * c + dy, new Vector2(s, c)));
            }
            return rows;
        }

        // Front faces wind clockwise seen from outside: triangle (a, b, c) faces along (b - a) x (c - a).
        class MeshBuilder
        {
            readonly List<Vector3> _v = new List<Vector3>(), _n = new List<Vector3>();
            readonly List<int> _t = new List<int>();

            int Add(Vector3 p, Vector3 n)
            {
                _v.Add(p);
                _n.Add(n);
                return _v.Count - 1;
            }

            // A square at center spanning +-u and +-v, facing n = u x v.
            public void Quad(Vector3 c, Vector3 u, Vector3 v, Vector3 n)
            {
                var i = Add(c - u - v, n);
                Add(c + u - v, n);
                Add(c - u + v, n);
                Add(c + u + v, n);
                _t.AddRange(new[] { i, i + 1, i + 2, i + 2, i + 1, i + 3 });
            }

            // A size x size grid in the XZ plane facing up.
            public void Grid(float size, int cells)
            {
                for (var j = 0; j <= cells; j++)
                for (var i = 0; i <= cells; i++)
                    Add(new Vector3(size * ((float)i / cells - 0.5f), 0f, size * ((float)j / cells - 0.5f)), Vector3.up);
                for (var j = 0; j < cells; j++)
                for (var i = 0; i < cells; i++)
                {
                    int a = j * (cells + 1) + i, b = a + 1, c = a + cells + 1, d = c + 1;
                    _t.AddRange(new[] { a, c, b, b, c, d });
                }
            }

            // A surface of revolution about y from rows ordered top to bottom.
            public void Lathe(List<(float r, float y, Vector2 n)> rows)
            {
                var first = _v.Count;
                foreach (var (r, y, n) in rows)
                    for (var j = 0; j <= Segments; j++)
                    {
                        var phi = 2f * (float)Math.PI * j / Segments;
                        float cos = Mathf.Cos(phi), sin = Mathf.Sin(phi);
                        Add(new Vector3(r * cos, y, r * sin), new Vector3(n.x * cos, n.y, n.x * sin).normalized);
                    }
                for (var i = 0; i + 1 < rows.Count; i++)
                for (var j = 0; j < Segments; j++)
                {
                    int a = first + i * (Segments + 1) + j, b = a + 1, c = a + Segments + 1, d = c + 1;
                    if (rows[i].r > 0f) _t.AddRange(new[] { a, b, c });
                    if (rows[i + 1].r > 0f) _t.AddRange(new[] { b, d, c });
                }
            }

            // A disc of radius 0.5 at height y, facing up (top) or down.
            public void Cap(float y, bool top)
            {
                var n = top ? Vector3.up : -Vector3.up;
                var center = Add(new Vector3(0f, y, 0f), n);
                for (var j = 0; j <= Segments; j++)
                {
                    var phi = 2f * (float)Math.PI * j / Segments;
                    Add(new Vector3(0.5f * Mathf.Cos(phi), y, 0.5f * Mathf.Sin(phi)), n);
                }
                for (var j = 0; j < Segments; j++)
                    _t.AddRange(top ? new[] { center, center + j + 2, center + j + 1 } : new[] { center, center + j + 1, center + j + 2 });
            }

            /// <summary>
            /// These meshes hold only positions, normals and triangles, while the engine's
            /// primitives also carry UVs.
            /// </summary>
            public Mesh ToMesh(string name)
            {
                var mesh = new Mesh { name = name, vertices = _v.ToArray(), normals = _n.ToArray() };
                mesh.triangles = _t.ToArray();
                return mesh;
            }
        }
    }
}
