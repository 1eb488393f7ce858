/*
 * Writes Unity's frame count, with the shared timestamp and user id, once per frame until Destroy
 * clears the running flag.
 */
using System.Collections;
using Ocumen.Piglet;
using UnityEngine;

namespace Tobii.Ocumen.Recording
{
    public class TobiiFrameDataRecorder : RecorderBase
    {
        bool _running;

        public override IEnumerator Run(WorldWriter recorder, ulong userId, ITimestampProvider timestampProvider)
        {
            _running = true;
            while (_running)
            {
                // Because it yields first, the first sample is taken on the frame after Run
                // starts.
                yield return null;
                var frameNumber = FrameNumber.From((uint)Time.frameCount);
                var systemTime = SystemTimestamp.From(timestampProvider.GetTimestamp());
                var meta = new UserAtTime
                {
                    time = systemTime,
                    user_id = userId
                };
                recorder.FrameNumber(meta, ref frameNumber);
            }
        }

        public override void Destroy()
        {
            _running = false;
        }
    }
}
