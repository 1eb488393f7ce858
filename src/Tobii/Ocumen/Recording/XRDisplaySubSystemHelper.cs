using System.Collections.Generic;
using UnityEngine;
using UnityEngine.XR;

namespace Tobii.Ocumen.Recording
{
    /// <summary>
    /// Reads the state and the per-eye render parameters of the engine's XR display subsystem.
    /// </summary>
    public static class XRDisplaySubSystemHelper
    {
        static readonly List<XRDisplaySubsystem> Displays = new List<XRDisplaySubsystem>();

        static XRDisplaySubsystem GetDisplay()
        {
            SubsystemManager.GetInstances(Displays);
            return Displays.Count > 0 ? Displays[0] : null;
        }

        /// <summary>
        /// True while an XR display exists but does not run yet.
        /// </summary>
        public static bool IsXRButNotRenderingYet()
        {
            var display = GetDisplay();
            return display != null && !display.running;
        }

        public static bool IsRendering()
        {
            var display = GetDisplay();
            return display != null && display.running;
        }

        /// <summary>
        /// Gives the left and right eye's parameters of the first render pass (single pass stereo).
        /// </summary>
        public static bool TryGetRenderParameters(Camera camera, out XRDisplaySubsystem.XRRenderParameter left,
            out XRDisplaySubsystem.XRRenderParameter right)
        {
            left = right = default;
            var display = GetDisplay();
            if (display == null || !display.running || display.GetRenderPassCount() < 1) return false;
            display.GetRenderPass(0, out var pass);
            if (pass.GetRenderParameterCount() < 2) return false;
            pass.GetRenderParameter(camera, 0, out left);
            pass.GetRenderParameter(camera, 1, out right);
            return true;
        }
    }
}
