/*
 * Coroutine that, at each yielded step, writes every new TobiiXR advanced sample to the
 * WorldWriter, tagged with the given user id and the sample's system timestamp.
 */
using Ocumen.Piglet;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Tobii.XR;
using UnityEngine;

namespace Tobii.Ocumen.Recording
{
	public class TobiiAdvancedEyeTrackingRecorder : RecorderBase
	{
		long _lastSavedAdvancedEyeTrackingTimestamp = 0;

		public override IEnumerator Run(
			WorldWriter recorder,
			ulong userId,
			ITimestampProvider timestampProvider)
		{
			while (true)
			{
				yield return null;

				long newLastSavedTimestamp = _lastSavedAdvancedEyeTrackingTimestamp;
				// Reads the queue without removing entries and skips leading ones at or before the
				// last saved device timestamp. For example, with last saved 500 and queued 480,
				// 500, 520, only 520 is written and 520 is stored.
				foreach (var data in TobiiXR.Advanced.QueuedData
					.SkipWhile(x => x.DeviceTimestamp <= _lastSavedAdvancedEyeTrackingTimestamp))
				{
					newLastSavedTimestamp = data.DeviceTimestamp;

					var advancedData = global::Ocumen.Piglet.AdvancedEyeTrackingData
						.From(data);

					var timestamp = global::Ocumen.Piglet.SystemTimestamp
						.From(data.SystemTimestamp);

					var userData = new UserAtTime
					{
						time = timestamp,
						user_id = userId
					};

					recorder.AdvancedGaze(userData, ref advancedData);
				}

				_lastSavedAdvancedEyeTrackingTimestamp = newLastSavedTimestamp;
			}
		}
	}
}
