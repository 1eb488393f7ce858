// Stand-in for the engine's XR layer: a head node and one controller fed by EngineLoop, and a stereo display from the main camera.
using System;
using System.Collections.Generic;
using UnityEngine.XR;

namespace UnityEngine
{
    public static class SubsystemManager
    {
        public static void GetInstances<T>(List<T> subsystems)
        {
            subsystems.Clear();
            if (XRDisplaySubsystem.Instance is T display) subsystems.Add(display);
        }
    }
}

namespace UnityEngine.XR
{
    public class XRDisplaySubsystem
    {
        internal static readonly XRDisplaySubsystem Instance = new XRDisplaySubsystem();
        const float HalfEyeDistance = 0.032f;

        public bool running => Time.frameCount > 0;
        /// <summary>
        /// Fixed at one pass carrying both eyes; on a real XR display the pass count depends on the
        /// device and its stereo mode.
        /// </summary>
        public int GetRenderPassCount() => 1;

        public void GetRenderPass(int renderPassIndex, out XRRenderPass renderPass)
        {
            if (renderPassIndex != 0) throw new IndexOutOfRangeException(nameof(renderPassIndex));
            renderPass = new XRRenderPass();
        }

        public struct XRRenderPass
        {
            public int GetRenderParameterCount() => 2;

            // Parameter 0 is the left eye, 1 the right; each eye sits 0.032 m left or right of the camera.
            public void GetRenderParameter(Camera camera, int renderParameterIndex, out XRRenderParameter renderParameter)
            {
                if (renderParameterIndex < 0 || renderParameterIndex > 1) throw new IndexOutOfRangeException(nameof(renderParameterIndex));
                var view = camera.worldToCameraMatrix;
                view.m03 -= renderParameterIndex == 0 ? -HalfEyeDistance : HalfEyeDistance;
                renderParameter = new XRRenderParameter { view = view, projection = camera.projectionMatrix };
            }
        }

        public struct XRRenderParameter
        {
            public Matrix4x4 view;
            public Matrix4x4 projection;
        }
    }

    [Flags]
    public enum InputDeviceCharacteristics : uint
    {
        HeadMounted = 1, HeldInHand = 4,
        TrackedDevice = 32, Controller = 64, Right = 512
    }

    public struct InputFeatureUsage<T>
    {
        public InputFeatureUsage(string usageName) { name = usageName; }
        public string name { get; }
    }

    public static class CommonUsages
    {
        public static InputFeatureUsage<bool> triggerButton = new InputFeatureUsage<bool>("TriggerButton");
    }

    public struct InputDevice
    {
        internal InputDeviceCharacteristics kind;

        // A controller's trigger is down only in the frame EngineLoop.PressTrigger chose.
        public bool TryGetFeatureValue(InputFeatureUsage<bool> usage, out bool value)
        {
            var has = (kind & InputDeviceCharacteristics.Controller) != 0 && usage.name == CommonUsages.triggerButton.name;
            value = has && EngineLoop.TriggerDown;
            return has;
        }
    }

    public static class InputDevices
    {
        static readonly InputDevice[] Devices =
        {
            new InputDevice { kind = InputDeviceCharacteristics.HeadMounted | InputDeviceCharacteristics.TrackedDevice },
            new InputDevice { kind = InputDeviceCharacteristics.Controller | InputDeviceCharacteristics.TrackedDevice | InputDeviceCharacteristics.HeldInHand | InputDeviceCharacteristics.Right },
        };

        public static void GetDevicesWithCharacteristics(InputDeviceCharacteristics desiredCharacteristics, List<InputDevice> inputDevices)
        {
            inputDevices.Clear();
            foreach (var d in Devices)
                if ((d.kind & desiredCharacteristics) == desiredCharacteristics) inputDevices.Add(d);
        }
    }

    public enum XRNode { Head = 3 }

    public struct XRNodeState
    {
        internal Vector3 pose;
        internal Quaternion turn;
        public XRNode nodeType { get; set; }
        /// <summary>
        /// Always reports success with the stored value, whereas a real node state returns false
        /// for a position or rotation it is not tracking.
        /// </summary>
        public bool TryGetPosition(out Vector3 position) { position = pose; return true; }
        public bool TryGetRotation(out Quaternion rotation) { rotation = turn; return true; }
    }

    public static class InputTracking
    {
        // The head node follows the main camera's local pose (the camera sits under the rig as the tracked head).
        public static void GetNodeStates(List<XRNodeState> nodeStates)
        {
            nodeStates.Clear();
            var cam = Camera.main;
            if (cam == null) return;
            // Only the head node is listed; real tracking reports other nodes too, such as the
            // eyes.
            nodeStates.Add(new XRNodeState { nodeType = XRNode.Head, pose = cam.transform.localPosition, turn = cam.transform.localRotation });
        }
    }
}
