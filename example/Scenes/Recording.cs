using System;
using System.Linq;
using Tobii.Ocumen.Recording;
using UnityEngine;

static partial class Scenes
{
    /// <summary>
    /// Recording: the manager with the four recorders and the toggler, a camera, a box, a swinging
    /// sphere, a capsule and a mesh with renderers, a collider without a renderer and one switched
    /// off. Arguments `[PATH] [stream]`, else RECORDING_PATH and RECORDING_STREAM (1, true or on):
    /// PATH is the folder for files, or with stream the port (or 127.0.0.1:PORT) to serve on.
    /// </summary>
    static void Recording(string[] args)
    {
        var stream = Array.IndexOf(args, "stream") >= 0 || Flag(Environment.GetEnvironmentVariable("RECORDING_STREAM"));
        var path = Array.Find(args, a => a != "stream") ?? Environment.GetEnvironmentVariable("RECORDING_PATH");
        EngineLoop.RegisterScene("recording", () =>
        {
            var camera = MainCamera();
            var recording = Make("Recording");
            var manager = recording.AddComponent<TobiiRecordingManager>();
            if (stream) path = LoopbackAddress(path, manager.NetworkPort);
            manager.recordingPath = path;
            manager.stream = stream;
            AddRecorders(recording);
            Set(recording.AddComponent<TobiiRecordingToggler>(), "recordingManager", manager);

            Primitive(PrimitiveType.Cube, "Box", new Vector3(-1.5f, 0, 4));
            Primitive(PrimitiveType.Sphere, "Sphere", new Vector3(0, 1, 4)).AddComponent<PendularMove>();
            Primitive(PrimitiveType.Capsule, "Capsule", new Vector3(1.5f, 0, 4)).transform.localScale = new Vector3(0.5f, 1, 0.5f);
            var pyramid = new GameObject("Pyramid");
            pyramid.transform.position = new Vector3(0, -1, 4);
            var mesh = new Mesh
            {
                name = "Pyramid",
                vertices = new[] { new Vector3(-0.5f, 0, -0.5f), new Vector3(0.5f, 0, -0.5f), new Vector3(0.5f, 0, 0.5f), new Vector3(-0.5f, 0, 0.5f), new Vector3(0, 1, 0) },
                triangles = new[] { 0, 1, 2, 0, 2, 3, 0, 4, 1, 1, 4, 2, 2, 4, 3, 3, 4, 0 },
            };
            pyramid.AddComponent<MeshFilter>().sharedMesh = mesh;
            pyramid.AddComponent<MeshRenderer>();
            pyramid.AddComponent<MeshCollider>().sharedMesh = mesh;
            var zone = new GameObject("Trigger Zone");
            zone.transform.position = new Vector3(0, 0, 2);
            zone.AddComponent<BoxCollider>().size = new Vector3(4, 3, 0.5f);
            Primitive(PrimitiveType.Cube, "Switched Off", new Vector3(0, -2, 5)).GetComponent<Collider>().enabled = false;
            Activate(camera, recording);
        });
        EngineLoop.LoadScene("recording");

        static GameObject Primitive(PrimitiveType type, string name, Vector3 position)
        {
            var go = GameObject.CreatePrimitive(type);
            go.name = name;
            go.transform.position = position;
            return go;
        }

        static bool Flag(string value) => value == "1" || value == "on" || string.Equals(value, "true", StringComparison.OrdinalIgnoreCase);

        // The stream address is on 127.0.0.1, at the port of PATH (PORT or HOST:PORT), else the
        // manager's default port.
        static string LoopbackAddress(string path, int defaultPort)
        {
            var port = path?.Substring(path.LastIndexOf(':') + 1);
            if (string.IsNullOrEmpty(port) || !port.All(char.IsDigit)) port = defaultPort.ToString();
            if (!string.IsNullOrEmpty(path) && path != port && path != "127.0.0.1:" + port)
                Console.WriteLine($"streams stay on loopback: {path} becomes 127.0.0.1:{port}");
            return "127.0.0.1:" + port;
        }
    }
}
