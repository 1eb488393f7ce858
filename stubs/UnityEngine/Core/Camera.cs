// Stand-in for the engine's Camera: the main camera lookup and the view and projection matrices it would render with.
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public float aspect { get; set; } = 16f / 9f;

        // The first enabled camera on an active object tagged "MainCamera", in scene and hierarchy order.
        public static Camera main => SceneManager.LiveObjects().Where(g => g.tag == "MainCamera")
            .SelectMany(g => g.components.OfType<Camera>()).FirstOrDefault(c => c.enabled);

        public Matrix4x4 projectionMatrix => Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane);

        // View space is right-handed and looks down -z: Scale(1, 1, -1) * worldToLocalMatrix.
        public Matrix4x4 worldToCameraMatrix
        {
            get
            {
                var m = transform.worldToLocalMatrix;
                m.m20 = -m.m20; m.m21 = -m.m21; m.m22 = -m.m22; m.m23 = -m.m23;
                return m;
            }
        }
    }
}
