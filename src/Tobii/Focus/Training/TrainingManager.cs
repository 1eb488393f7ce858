/*
 * Runs a training session. Start turns each addressable scene's key into a scenario name, wires
 * the operation panel's events to handlers, lists the names in the panel, and aligns the camera
 * rig with the head. Each request runs the selected scenarios in an order from Randomize.Array.
 * Each scenario's scene is loaded additively, its single IScenario is run, and the scene is
 * unloaded. Dry Run records nothing, Record One wraps all scenarios in one recording, and Record
 * Separately opens a new recording for each scenario. A new request cancels the one running before
 * it, Abort cancels the current one, and the panel is reset when an operation finishes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Tobii.Ocumen.Recording;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.AddressableAssets.ResourceLocators;
using UnityEngine.ResourceManagement.ResourceLocations;
using UnityEngine.SceneManagement;
using UnityEngine.XR;

namespace Tobii.Focus.Training {
    public class TrainingManager : MonoBehaviour {
        /// <summary>
        /// This is the same user id value as in the scenario base class.
        /// </summary>
        private const int UnassignedUserId = 1;

        [SerializeField] private Transform cameraRig;
        [SerializeField] private GameObject instructionsView;
        [SerializeField] private OperationsView operationsView;

        [SerializeField] private AssetReference[] scenarioScenes;

        [SerializeField] private bool recordVideo;
        [SerializeField] private bool recordEyeImages;

        [SerializeField] private bool deleteLocalRecordingAfterUpload = true;
        [SerializeField] private string uploadAccountId = "<UPLOAD_ACCOUNT_ID>";
        [SerializeField] private string uploadPublicKey = "<UPLOAD_PUBLIC_KEY>";

        private IScenario _currentScenario;

        private readonly Dictionary<string, AssetReference> _scenarios = new Dictionary<string, AssetReference>();
        /// <summary>
        /// The generator is seeded with 5 and shared across requests, so each request draws the
        /// next values from the same sequence.
        /// </summary>
        private readonly System.Random _seededRandom = new System.Random(5);

        private CancellationTokenSource _cancellationTokenSource;
        private Task _uploadTask;

        private async void Start() {
            // Resolve the type of each asset ref.
            foreach (var sceneAsset in scenarioScenes) {
                var locations = await Addressables.LoadResourceLocationsAsync(new List<object> {sceneAsset.RuntimeKey},
                    Addressables.MergeMode.None).Task;
                // The scenario name is the part of the key after the last slash and before the
                // last "Scenario", with trailing spaces trimmed. For example, ".../Smooth Pursuit
                // Scenario.unity" gives "Smooth Pursuit". A key with no "Scenario" after its last
                // slash makes Substring throw, and a repeated name makes Add throw.
                var key = locations.First().PrimaryKey;
                var lastSlashIndex = key.LastIndexOf("/", StringComparison.Ordinal) + 1;
                var scenarioIndex = key.LastIndexOf("Scenario", StringComparison.Ordinal);
                _scenarios.Add(key.Substring(lastSlashIndex, scenarioIndex - lastSlashIndex).TrimEnd(), sceneAsset);
            }

            operationsView.DryRunRequested += OnDryRunRequested;
            operationsView.RecordOneRequested += OnOneRecordingRequested;
            operationsView.RecordSeparatelyRequested += OnIndividualRecordingsRequested;
            operationsView.AbortRequested += OnAbortRequested;
            // The panel is filled only after every key has been resolved, so the list shows all
            // scenarios at once.
            operationsView.Init(_scenarios.Keys);

            // Align playspace (if any) with instructions.
            var nodeStates = new List<XRNodeState>();
            // The rig is turned by the negated yaw and offset by the negated head position, turned
            // the same way, so the user starts at the origin facing forward.
            InputTracking.GetNodeStates(nodeStates);
            var headNodeIndex = nodeStates.FindIndex(x => x.nodeType == XRNode.Head);
            // If no head node is found, or its position or rotation is unavailable, the rig is
            // left where it is.
            if (headNodeIndex >= 0)
                if (nodeStates[headNodeIndex].TryGetPosition(out var headPosition))
                    if (nodeStates[headNodeIndex].TryGetRotation(out var headRotation)) {
                        cameraRig.rotation = Quaternion.Euler(0.0f, -headRotation.eulerAngles.y, 0.0f);
                        cameraRig.position = cameraRig.rotation * new Vector3(-headPosition.x, 0.0f, -headPosition.z);
                    }
        }

        private async void OnDryRunRequested(OperationRequestArgs req) {
            // Passing a null recorder means AddGroundTruth writes nothing in any scenario.
            await WithCancellationToken(async ct => await RunSelectedScenarios(req.Scenarios, null, false, ct));
        }

        private async void OnOneRecordingRequested(OperationRequestArgs req) {
            // One recording spans every selected scenario and is stopped after the last one ends
            // or the run is cancelled.
            await WithCancellationToken(async ct => {
                await WithNewRecording(async recorder =>
                    await RunSelectedScenarios(req.Scenarios, recorder, false, ct), ct);
            });
        }

        private async void OnIndividualRecordingsRequested(OperationRequestArgs req) {
            // The null recorder is replaced inside RunSelectedScenarios by a fresh recording for
            // each scenario.
            await WithCancellationToken(async ct => await RunSelectedScenarios(req.Scenarios, null, true, ct));
        }

        private async Task WithCancellationToken(Func<CancellationToken, Task> fn) {
            // The earlier operation's token is cancelled, so its scenario loop ends on its next
            // frame.
            _cancellationTokenSource?.Cancel();
            using (_cancellationTokenSource = new CancellationTokenSource()) {
                await fn(_cancellationTokenSource.Token);
            }

            _cancellationTokenSource = null;

            // Unity's equality makes a destroyed manager compare equal to null, so the UI is not
            // touched after destruction.
            if (this != null) ResetView();
        }

        private async Task RunSelectedScenarios(string[] scenarioNames, RecordingManager recorder,
            bool newRecordingPerScenario, CancellationToken cancellationToken) {
            instructionsView.SetActive(false);

            var randomizedScenarios = Randomize.Array(scenarioNames, _seededRandom);
            foreach (var scenarioName in randomizedScenarios) {
                // Cancellation is checked only between scenarios. A scenario already running stops
                // through the token passed to its Run.
                if (cancellationToken.IsCancellationRequested) break;

                if (newRecordingPerScenario)
                    await WithNewRecording(async r =>
                        await ExecuteScenario(scenarioName, r, cancellationToken), cancellationToken);
                else
                    await ExecuteScenario(scenarioName, recorder, cancellationToken);
            }
        }

        private async Task ExecuteScenario(string scenarioName, RecordingManager recorder,
            CancellationToken cancellationToken) {
            // The scene is loaded additively and activated. The scenario's Start then sees another
            // active scene and waits for this Run.
            var currScene = await _scenarios[scenarioName].LoadSceneAsync(LoadSceneMode.Additive, true).Task;

            // Single throws unless exactly one root object in the scene carries an IScenario.
            _currentScenario = currScene.Scene.GetRootGameObjects().Select(x => x.GetComponent<IScenario>())
                .Single(x => x != null);

            await _currentScenario.Run(cancellationToken, recorder);

            // The unload follows Run's return, whether the scenario finished or was cancelled.
            await _scenarios[scenarioName].UnLoadScene().Task;
        }

        private async Task WithNewRecording(Func<RecordingManager, Task> fn, CancellationToken cancellationToken) {
            var recorder = new RecordingManager();

            // Only RecorderBase components that are enabled on this manager's GameObject are
            // recorded.
            var recorders = new List<IRecorder>(gameObject.GetComponents<RecorderBase>().Where(x => x.enabled));

            var currentOutputFile = Path.Combine(Application.persistentDataPath,
                $"{DateTime.Now:yyyy-MM-dd_HH-mm-ss}.ocumen");
            recorder.Start(this, UnassignedUserId, recorders, currentOutputFile);

            // Stop is reached even if fn throws.
            try {
                await fn(recorder);
            } finally {
                recorder.Stop();
            }
        }

        private void OnAbortRequested() {
            // Only reachable while an operation runs, because the Abort button is shown only then.
            // Otherwise _cancellationTokenSource is null.
            _cancellationTokenSource.Cancel();
        }

        private void ResetView() {
            // Clearing the field drops the reference to the scenario in the unloaded scene.
            _currentScenario = null;
            instructionsView.SetActive(true);
            operationsView.ResetView();
        }

        private void OnDestroy() {
            // Cancelling on destroy makes any running scenario loop and pending wait return.
            _cancellationTokenSource?.Cancel();
            _cancellationTokenSource?.Dispose();
            _cancellationTokenSource = null;
        }
    }
}
