/*
 * Records the main camera's world matrix and each eye's view and projection matrices once per
 * frame while the XR display is rendering, stamped with the shared timestamp and user id. Destroy
 * ends the loop.
 */
using System.Collections;
using Ocumen.Piglet;
using Tobii.XR;
using Tobii.XR.Common;

namespace Tobii.Ocumen.Recording
{
    public class TobiiHeadsetPoseRecorder : RecorderBase
    {
        bool _running;
        HeadsetPose _headsetPose;

        public override IEnumerator Run(WorldWriter recorder, ulong userId, ITimestampProvider timestampProvider)
        {
            _running = true;
            while (_running)
            {
                yield return null;

                // Sampling pauses completely while the display is not rendering.
                while (!XRDisplaySubSystemHelper.IsRendering())
                {
                    yield return null;
                }

                var cam = CameraHelper.GetMainCamera();
                // Frames with no main camera are skipped. Frames without eye render parameters are
                // skipped too; in that case the camera matrix is set in the reused struct but not
                // written.
                if (cam == null) continue;

                _headsetPose.camera_to_world_matrix = Matrix4f32.From(cam.transform.localToWorldMatrix);
                if (!XRDisplaySubSystemHelper.TryGetRenderParameters(cam, out var leftEye, out var rightEye)) continue;

                _headsetPose.left_eye_view_matrix = Matrix4f32.From(leftEye.view);
                _headsetPose.right_eye_view_matrix = Matrix4f32.From(rightEye.view);
                _headsetPose.left_eye_projection_matrix = Matrix4f32.From(leftEye.projection);
                _headsetPose.right_eye_projection_matrix = Matrix4f32.From(rightEye.projection);

                var systemTime = SystemTimestamp.From(timestampProvider.GetTimestamp());
                var meta = new UserAtTime
                {
                    time = systemTime,
                    user_id = userId
                };
                recorder.HeadsetPose(meta, ref _headsetPose);
            }
        }

        public override void Destroy()
        {
            _running = false;
        }
    }
}
