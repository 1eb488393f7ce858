/*
 * Unity component that drives recording for its game object. On enable it sets up native logging
 * once, starts a periodic time sync loop and, if autostartRecording is set, begins recording with
 * every enabled RecorderBase on the same object. Recording goes to a network address when stream
 * is set and to a timestamped file otherwise, through a RecordingManager that exists only while
 * recording. Update passes queued native log messages to the Unity console each frame.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;
using AOT;
using Ocumen.Piglet;
using Tobii.XR;
using Tobii.XR.Common;
using UnityEngine;

namespace Tobii.Ocumen.Recording
{
    public class TobiiRecordingManager : MonoBehaviour
    {
        [SerializeField] public string recordingPath;
        [SerializeField] public bool autostartRecording = true;
        [SerializeField] public bool stream;
        public int NetworkPort { get; private set; } = 6162;

        [SerializeField, HideInInspector] public bool userDefined;

        const int UnassignedUserId = 1;

        static bool _loggingInitialized;

        private void OnEnable()
        {
            // The flag is static, so only the first enabled instance configures native logging.
            if (!_loggingInitialized)
            {
                Interop.init_logging(new Tobii.XR.Common.LoggerConfiguration
                {
                    log_level = Tobii.XR.Common.LogLevel.Trace,
                    max_log_wait_ms = 1000,
                });
                _loggingInitialized = true;
            }
            _timesyncCoroutine = Timesync();
            StartCoroutine(_timesyncCoroutine);
            if (autostartRecording)
            {
                StartRecording();
            }
        }

        private void OnDisable()
        {
            // Time sync stops with the component, and an active recording is stopped so that its
            // writer is disposed.
            StopCoroutine(_timesyncCoroutine);
            if (IsRecording)
            {
                StopRecording();
            }
        }

        private void OnApplicationPause(bool isPaused)
        {
            if (isPaused && IsRecording)
            {
                Debug.Log("Flushing recording due to application pause");
                // A pause only flushes buffered data; the recording is not stopped.
                _recordingManager.Flush();
            }
        }

        private void Update()
        {
            Interop.process_log_messages(OnLogMessage);
        }

        /// <summary>
        /// Marked as a native callback so it can be passed to native code in AOT builds. It maps
        /// native levels to Unity log calls, drops Off and throws for any other value.
        /// </summary>
        [MonoPInvokeCallback(typeof(global::Ocumen.Piglet.LogCallback))]
        private static void OnLogMessage(LogMessage message)
        {
            var formattedMessage = $"{message.file}:{message.line} - {message.message}";
            switch (message.level)
            {
                case LogLevel.Error:
                    Debug.LogError(formattedMessage);
                    break;
                case LogLevel.Warn:
                    Debug.LogWarning(formattedMessage);
                    break;
                case LogLevel.Info:
                case LogLevel.Debug:
                case LogLevel.Trace:
                    Debug.Log(formattedMessage);
                    break;
                case LogLevel.Off:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public bool IsRecording => _recordingManager != null;

        RecordingManager _recordingManager;
        IEnumerator _timesyncCoroutine;

        public void StartRecording()
        {
            // Only enabled recorders are used; an empty set only warns here, but
            // RecordingManager.Start throws when it gets none.
            var recorders = new List<IRecorder>(gameObject.GetComponents<RecorderBase>().Where(x => x.enabled));
            if (recorders.Count == 0)
            {
                Debug.LogWarning("No recorders were added. Your recording will be empty.");
            }
            _recordingManager = new RecordingManager();
            if (stream)
            {
                if (string.IsNullOrEmpty(recordingPath))
                {
                    // With no path set, streaming targets this host's first IPv4 address, or
                    // loopback if there is none, as address:NetworkPort; the result is stored in
                    // recordingPath and reused on later starts.
                    recordingPath = (GetLocalIPAddress() ?? "127.0.0.1") + $":{NetworkPort}";
                }

                // we don't have protocol versioning figured out atm so userId is always [UnassignedUserId]
                _recordingManager.Start(this, UnassignedUserId, recorders, recordingPath);
            }
            else
            {
                // File mode names the file after the local start time to the second and puts it in
                // recordingPath, or in the persistent data path when recordingPath is empty.
                var filePath = Path.Combine(string.IsNullOrEmpty(recordingPath) ? Application.persistentDataPath : recordingPath, $"{DateTime.Now:yyyy-MM-dd_HH-mm-ss}.ocumen");
                _recordingManager.Start(this, UnassignedUserId, recorders, filePath);
            }
            Debug.Log("Started recording");
        }

        public void StopRecording()
        {
            if (!IsRecording)
            {
                Debug.LogWarning("Tried to stop recording when no recording was started.");
                return;
            }

            _recordingManager.Stop();
            _recordingManager = null;
            Debug.Log("Stopped recording");
        }

        /// <summary>
        /// Starts a time sync job, polls each frame until it completes and finishes it before
        /// waiting; the loop runs until the coroutine is stopped.
        /// </summary>
        static IEnumerator Timesync()
        {
            while (true)
            {
                var job = Tobii.XR.TobiiXR.Advanced.StartTimesyncJob();
                while (!job.IsCompleted)
                {
                    yield return null;
                }

                Tobii.XR.TobiiXR.Advanced.FinishTimesyncJob();

                // redo timesync every 10s
                yield return new WaitForSeconds(10);
            }
        }

        static string GetLocalIPAddress()
        {
            var host = Dns.GetHostEntry(Dns.GetHostName());
            return host.AddressList.Where(ip => ip.AddressFamily == AddressFamily.InterNetwork).Select(ip => ip.ToString()).FirstOrDefault();
        }
    }
}
