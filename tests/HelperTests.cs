/*
 * Checks small shared helpers with hand-traceable numbers: cycling an enum, filling and scaling a
 * cube mesh, seeded shuffles and random ranges, projecting a ray onto a plane at a given depth,
 * and the native recording library's version calls and translation matrix.
 */
using System;
using System.Linq;
using Tobii.Ocumen.Common;
using UnityEngine;
using Xunit;

public class HelperTests : EngineTest
{
    enum Three { A, B, C }

    [Fact]
    public void NextWrapsToTheFirstValueAndRefusesNonEnums()
    {
        // Next steps to the following value and wraps after the last; a value outside the enum
        // also gives the first, and a non-enum type throws.
        Assert.Equal(Three.B, Three.A.Next());
        Assert.Equal(Three.A, Three.C.Next());
        Assert.Equal(Three.A, ((Three) 7).Next());
        Assert.Throws<ArgumentException>(() => 3.Next());
    }

    [Fact]
    public void CubeMeshSpansCenterPlusMinusRadiusAndZeroRadiusLeavesMeshAlone()
    {
        var mesh = new Mesh();
        // A centre of (1, 0, 0) with (1, 2, 3) spans (0, −2, −3) to (2, 2, 3), with 8 shared
        // corners and 12 triangles, that is 36 indices.
        MeshHelper.FillCubeMeshFrom(new Vector3(1, 0, 0), new Vector3(1, 2, 3), mesh);
        Assert.Equal(8, mesh.vertices.Length);
        Assert.Equal(36, mesh.triangles.Length);
        Assert.Equal(new Vector3(0, -2, -3), mesh.bounds.min);
        Assert.Equal(new Vector3(2, 2, 3), mesh.bounds.max);

        // A zero component is rejected with a log line, and the mesh keeps its previous 8
        // vertices.
        MeshHelper.FillCubeMeshFrom(Vector3.zero, new Vector3(1, 0, 1), mesh);
        Assert.Equal(8, mesh.vertices.Length);
        Assert.True(Logged("Illegal cube"));

        // Scaling is per axis: the old max (2, 2, 3) times (2, 1, 0.5) gives (4, 2, 1.5).
        MeshHelper.ScaleMesh(mesh, new Vector3(2, 1, 0.5f));
        Assert.Equal(new Vector3(4, 2, 1.5f), mesh.bounds.max);
    }

    [Fact]
    public void ShuffleIsASeededPermutationThatLeavesItsInputAlone()
    {
        var input = Enumerable.Range(0, 20).ToArray();
        // The shuffle returns a new permutation that is the same for the same seed, whether it
        // starts from an array or a list.
        var a = Randomize.Array(input, new System.Random(5));
        Assert.Equal(Enumerable.Range(0, 20), input);
        Assert.Equal(input, a.OrderBy(x => x));
        Assert.NotEqual(input, a);
        Assert.Equal(a, Randomize.Array(input, new System.Random(5)));
        Assert.Equal(a, Randomize.List(input.ToList(), new System.Random(5)));

        var rand = new System.Random(1);
        for (var i = 0; i < 200; i++)
        {
            var v = Randomize.Range(rand, 2f, 4f);
            Assert.InRange(v, 2f, 3.98f);
        }
    }

    [Fact]
    public void ProjectOnXYPlaneMeetsThePlaneAtTheDistance()
    {
        Assert.Equal(new Vector3(0.2f, 0, 2), MathHelper.ProjectOnXYPlane(Vector3.zero, new Vector3(0.1f, 0, 1), 2));
        // The plane is z = distance, not a distance along the ray: from (1, 1, 1) along (0.5, 0,
        // 2), reaching z = 3 takes one step, giving (1.5, 1, 3).
        Assert.Equal(new Vector3(1.5f, 1, 3), MathHelper.ProjectOnXYPlane(new Vector3(1, 1, 1), new Vector3(0.5f, 0, 2), 3));
    }

    [Fact]
    public void NativeVersionsAreTheRecordingsVersionsAndTheTranslationMatrixIsColumnMajor()
    {
        var file = System.IO.Path.Combine(Dir, "empty.ocumen");
        // An empty recording is written and disposed before the connector opens it.
        Ocumen.Piglet.WorldWriter.FromUri(file).Dispose();
        using (var connector = Ocumen.Piglet.WorldConnector.FromFile(file))
        {
            connector.AppVersion(out var app);
            connector.StreamVersion(out var stream);
            Assert.Equal(Ocumen.Piglet.Interop.version_piglet(), app);
            Assert.Equal(Ocumen.Piglet.Interop.version_postal(), stream);
            // The app and stream versions match the two native version calls and differ from each
            // other.
            Assert.NotEqual(app, stream);
        }
        // The managed matrix from a translation-only TRS must equal the native translation matrix.
        Assert.Equal(Tobii.XR.Common.Matrix4f32.From(Matrix4x4.TRS(new Vector3(1, 2, 3), Quaternion.identity, Vector3.one)),
            Ocumen.Piglet.Interop.math_matrix4_from_translation(1, 2, 3));
    }
}
