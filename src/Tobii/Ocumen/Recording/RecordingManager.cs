/*
 * Runs one recording session. Start opens a WorldWriter for the path and starts a coroutine on the
 * owner. That coroutine waits until XR rendering begins, then starts each recorder's own coroutine
 * with the shared writer, user id and timestamp provider. After that, each frame it lets the
 * writer handle I/O and refreshes the shared timestamp, so the timestamp recorders read changes at
 * most once per frame. Stop halts the coroutines, lets each recorder clean up and disposes the
 * writer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Ocumen.Piglet;
using UnityEngine;

namespace Tobii.Ocumen.Recording
{
    public class RecordingManager
    {
        public string FilePath { get; private set; }
        public WorldWriter Writer => _recording;

        readonly List<(MonoBehaviour behavior, Coroutine coroutine)> _startedCoroutines = new List<(MonoBehaviour owner, Coroutine coroutine)>();
        readonly List<IRecorder> _recorders = new List<IRecorder>();
        WorldWriter _recording;
        MonoBehaviour _owner;
        bool _running;
        ulong _userId;

        public void Start(MonoBehaviour owner, ulong userId, IEnumerable<IRecorder> recorders, string filePath)
        {
            _recorders.AddRange(recorders);
            // Recorders pile up across calls because only Stop clears the list; an empty total
            // throws before any writer is opened.
            if (!_recorders.Any())
            {
                throw new Exception("Must have a least 1 recorder");
            }

            _userId = userId;
            _owner = owner;
            FilePath = filePath;
            _recording = WorldWriter.FromUri(filePath);
            Debug.Log($"Creating recording with path {FilePath}");
            // The manager's own coroutine is tracked alongside the recorders' coroutines so that
            // Stop halts it as well.
            _startedCoroutines.Add((owner, owner.StartCoroutine(Run())));
        }

        public void Stop()
        {
            _running = false;
            foreach (var coroutine in _startedCoroutines)
            {
                var (behavior, routine) = coroutine;
                if (routine != null)
                { 
                    behavior.StopCoroutine(routine);
                }
            }

            _startedCoroutines.Clear();
            foreach (var recorder in _recorders)
            {
                recorder.Destroy();
            }

            _recorders.Clear();
            _recording?.Dispose();
        }

        IEnumerator Run()
        {
            var timestampProvider = new TimestampProvider();
            while (XRDisplaySubSystemHelper.IsXRButNotRenderingYet())
            {
                yield return new WaitForEndOfFrame();
            }

            foreach (var recorder in _recorders)
            {
                var routine = _owner.StartCoroutine(recorder.Run(_recording, _userId, timestampProvider));
                _startedCoroutines.Add((_owner, routine));
            }
            _running = true;

            while (_running)
            {
                _recording.HandleIo();
                timestampProvider.Tick();
                yield return null;
            }
        }

        public void Flush()
        {
            _recording.Flush();
        }
    }

    /// <summary>
    /// Caches one system timestamp; the constructor samples it once so GetTimestamp has a value
    /// before the first Tick.
    /// </summary>
    class TimestampProvider : ITimestampProvider
    {
        private long _timestamp;

        public TimestampProvider()
        {
            Tick();
        }

        public long GetTimestamp()
        {
            return _timestamp;
        }

        public void Tick()
        {
            _timestamp = Tobii.XR.TobiiXR.Advanced.GetSystemTimestamp();
        }
    }
}
