/*
 * Builds and rescales Unity meshes in place. One method overwrites a given mesh with a box of
 * eight shared corners and twelve triangles. The other multiplies every vertex by a per-axis
 * factor, then both let Unity recompute normals and bounds.
 */
using UnityEngine;

namespace Tobii.Ocumen.Common
{
    public static class MeshHelper
    {
        public static void FillCubeMeshFrom(Vector3 center, Vector3 radius, Mesh mesh)
        {
            // Any half-extent within float.Epsilon of zero is rejected: an error is logged and the
            // mesh is left as it was. Negative half-extents pass the check and only mirror the
            // corners.
            if (Mathf.Abs(radius.x) <= float.Epsilon || Mathf.Abs(radius.y) <= float.Epsilon ||
                Mathf.Abs(radius.z) <= float.Epsilon)
            {
                Debug.LogError($"Illegal cube with at least one dimension zero.");
                return;
            }

            // radius is a half-extent: center (0,0,0) with radius (1,2,3) gives corners at ±1, ±2,
            // ±3, a 2×4×6 box. Indices 0–3 lie on the −z face and 4–7 on the +z face.
            var cubeVertices = new[]
            {
                center - radius,
                center + new Vector3(radius.x, -radius.y, -radius.z),
                center + new Vector3(radius.x, radius.y, -radius.z),
                center + new Vector3(-radius.x, radius.y, -radius.z),
                center + new Vector3(-radius.x, radius.y, radius.z),
                center + radius,
                center + new Vector3(radius.x, -radius.y, radius.z),
                center + new Vector3(-radius.x, -radius.y, radius.z)
            };

            // With two triangles per face over shared corners, RecalculateNormals averages the
            // normals at each corner instead of producing flat faces.
            var cubeIndices = new[]
            {
                0, 2, 1,
                0, 3, 2,

                2, 3, 4,
                2, 4, 5,

                1, 2, 5,
                1, 5, 6,

                0, 7, 4,
                0, 4, 3,

                5, 4, 7,
                5, 7, 6,

                0, 6, 7,
                0, 1, 6
            };

            var cubeNormals = new Vector3[cubeVertices.Length];
            for (var i = 0; i < cubeNormals.Length; i++)
            {
                cubeNormals[i] = Vector3.forward;
            }

            // Clearing first drops the old triangles, so no old index can point past the new
            // eight-vertex array.
            mesh.Clear();
            mesh.vertices = cubeVertices;
            mesh.triangles = cubeIndices;
            mesh.RecalculateBounds();
            mesh.RecalculateNormals();
        }

        public static void ScaleMesh(Mesh mesh, Vector3 scale)
        {
            var vertices = mesh.vertices;

            var newVertices = new Vector3[vertices.Length];
            for (var i = 0; i < newVertices.Length; i++)
            {
                var vertex = vertices[i];
                // Scaling is per axis about the local origin: vertex (1,2,3) with scale (2,1,0.5)
                // becomes (2,2,1.5).
                vertex.x *= scale.x;
                vertex.y *= scale.y;
                vertex.z *= scale.z;
                newVertices[i] = vertex;
            }

            mesh.vertices = newVertices;
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
        }
    }
}
