/*
 * Base for scenarios that show an instructions view, wait for a controller button, trigger, space
 * key or SimulateInput, call OnScenarioStarting, and then call Tick about once per frame until it
 * returns false or cancellation is requested. When its scene is the active scene, Start runs the
 * scenario itself and can record into a new timestamped file. When its scene is loaded into
 * another active scene, Start makes its scene active, deactivates that scene's cameras, and leaves
 * Run to the caller. AddGroundTruth writes into whichever recorder Run received. A coroutine
 * repeats the clock sync job every 10 seconds.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ocumen.Piglet;
using Tobii.Ocumen.Recording;
using Tobii.XR;
using Unity.Jobs;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

public abstract class ScenarioWithInstructionsBase : MonoBehaviour, IScenario {
    /// <summary>
    /// This user id is passed to the recorder and to every ground-truth descriptor.
    /// </summary>
    private const int UnassignedUserId = 1;

    [SerializeField] private GameObject instructionsView;

    [SerializeField] private bool recordWhenStandalone = true;
    [SerializeField] private string uploadAccountId = "<UPLOAD_ACCOUNT_ID>";
    [SerializeField] private string uploadPublicKey = "<UPLOAD_PUBLIC_KEY>";

    [SerializeField] private bool recordVideo;
    [SerializeField] private bool recordEyeImages;

    /// <summary>
    /// This flag is set by SimulateInput and cleared after the instructions phase, so one simulated
    /// press skips one wait.
    /// </summary>
    private bool _inputSimulated;
    private RecordingManager _recorder;
    private GameObject _progressIndicator;
    private Task _uploadTask;

    protected abstract void OnScenarioStarting();

    protected abstract bool Tick();

    protected virtual void Awake() {
        _progressIndicator = Object.Instantiate((GameObject) Resources.Load("TobiiProgressIndicator"));
        _progressIndicator.SetActive(false);
    }

    protected virtual async void Start() {
        StartCoroutine(Timesync());

        // A different active scene means this scene was loaded additively by another scene.
        if (SceneManager.GetActiveScene() != gameObject.scene) {
            SceneManager.SetActiveScene(gameObject.scene);

            // Hide all the cameras in the scene.
            foreach (var camera in gameObject.scene.GetRootGameObjects().SelectMany(x => x.GetComponentsInChildren<Camera>()))
                camera.gameObject.SetActive(false);
        }
        else {
            // Run as standalone only when this scenario is in its own scene.
            using (var cancellationTokenSource = new CancellationTokenSource()) {
                _recorder = null;
                if (recordWhenStandalone) {
                    // Only RecorderBase components that are enabled on this GameObject feed the
                    // recording.
                    var recorders = new System.Collections.Generic.List<IRecorder>(gameObject.GetComponents<RecorderBase>().Where(x => x.enabled));
                    _recorder = new RecordingManager();
                    var currentOutputFile = Path.Combine(Application.persistentDataPath,
                        $"{DateTime.Now:yyyy-MM-dd_HH-mm-ss}.ocumen");
                    _recorder.Start(this, UnassignedUserId, recorders, currentOutputFile);

                    // This token source is never cancelled here, so a standalone run ends only
                    // when Tick returns false.
                    await Run(cancellationTokenSource.Token, _recorder);

                    _recorder?.Stop();
                    _recorder = null;
                    return;
                }

                await Run(cancellationTokenSource.Token, null);
            }
        }
    }

    public async Task Run(CancellationToken cancellationToken, RecordingManager recorder) {
        _recorder = recorder;

        if (instructionsView != null) {
            instructionsView.SetActive(true);
            // Each pass yields once and resumes on a later frame, polling the inputs and the
            // cancellation token until one of them fires.
            while (!_inputSimulated && !Input.GetKeyDown(KeyCode.Joystick1Button0) && !XRInputHelper.AnyTriggerPressed() &&
                   !Input.GetKeyUp(KeyCode.Space)) {
                if (cancellationToken.IsCancellationRequested) return;
                await Task.Yield();
            }

            instructionsView.SetActive(false);
        }

        // The flag is cleared even when there is no instructions view, so a stale SimulateInput
        // cannot skip a later wait.
        _inputSimulated = false;

        OnScenarioStarting();
        // One frame passes between OnScenarioStarting and the first Tick.
        await Task.Yield();

        if (cancellationToken.IsCancellationRequested) return;

        while (!cancellationToken.IsCancellationRequested && Tick()) await Task.Yield();
    }

    public void SimulateInput() {
        _inputSimulated = true;
    }

    protected unsafe void AddGroundTruth(ulong colliderId, float groundTruth) {
        // Without a recorder, as in a dry run, the sample is dropped silently.
        if (_recorder?.Writer == null) return;
        // The descriptor is keyed by the concrete class name, the property "GroundTruth" and the
        // collider id, and holds one F32 value.
        _recorder.Writer.GenericDescriptor(new DescriptorRequestFFI {
            cls = GetType().Name, prop = "GroundTruth", entity_id = colliderId, user = UnassignedUserId, len = 1,
            well_known_type = WellKnownType.F32
        }, out var descriptor);
        var times = new[] {SystemTimestamp.From(TobiiXR.Advanced.GetSystemTimestamp())};
        // The pointer targets the groundTruth parameter, which stays valid for the length of this
        // call.
        _recorder.Writer.GenericData(descriptor, times, (IntPtr) (&groundTruth));
    }

    private void ShowProgressIndicator() {
        var headCamera = CameraHelper.GetMainCamera();
        _progressIndicator.transform.SetParent(headCamera.transform, false);

        var canvas = _progressIndicator.GetComponent<Canvas>();
        canvas.worldCamera = headCamera;
        canvas.planeDistance = 0.8f;

        _progressIndicator.SetActive(true);
    }

    /// <summary>
    /// This loop never exits by itself. It stops only when Unity stops the coroutine, for example
    /// when the GameObject is destroyed or deactivated.
    /// </summary>
    private static IEnumerator Timesync() {
        while (true) {
            var job = TobiiXR.Advanced.StartTimesyncJob();
            while (!job.IsCompleted) yield return null;

            TobiiXR.Advanced.FinishTimesyncJob();
            yield return new WaitForSeconds(10);
        }
    }
}
