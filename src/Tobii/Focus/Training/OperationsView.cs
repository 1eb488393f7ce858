/*
 * Drives the control panel. Init creates one toggle row per scenario name. Dry Run, Record One and
 * Record Separately each hide the start buttons, show Abort, and pass the names of the ticked
 * scenarios to their own delegate. Abort calls AbortRequested. ResetView restores the start
 * buttons once an operation ends. Awake finds all children by fixed hierarchy paths, so Init and
 * ResetView rely on Awake having run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Tobii.Focus.Training {
    public class OperationsView : MonoBehaviour {
        [SerializeField] private GameObject scenarioTogglePrefab;

        private Transform _scenarioList;

        /// <summary>
        /// These are public fields assigned by the owner. NonSerialized keeps Unity from
        /// serializing them. The handlers invoke them without a null check, so they must be
        /// assigned before a button can be pressed.
        /// </summary>
        [NonSerialized] public Action<OperationRequestArgs> DryRunRequested;
        [NonSerialized] public Action<OperationRequestArgs> RecordOneRequested;
        [NonSerialized] public Action<OperationRequestArgs> RecordSeparatelyRequested;
        [NonSerialized] public Action AbortRequested;

        private Button _dryRunButton;
        private Button _abortButton;
        private Button _recordOneButton;
        private Button _recordSeparatelyButton;

        private readonly List<ScenarioToggleView> _scenarioToggles = new List<ScenarioToggleView>();

        public void ResetView() {
            _dryRunButton.gameObject.SetActive(true);
            _recordOneButton.gameObject.SetActive(true);
            _recordSeparatelyButton.gameObject.SetActive(true);
            _abortButton.gameObject.SetActive(false);
        }

        private void Awake() {
            // These paths must match the panel's hierarchy exactly, or Find returns null and the
            // GetComponent or AddListener calls on the next lines throw.
            _scenarioList = transform.Find("Content/Scenarios/Viewport/Content");

            _dryRunButton = transform.Find("Content/Dry Run").GetComponent<Button>();
            _dryRunButton.onClick.AddListener(OnDryRun);
            _recordOneButton = transform.Find("Content/Record One").GetComponent<Button>();
            _recordOneButton.onClick.AddListener(OnRecordOne);
            _recordSeparatelyButton = transform.Find("Content/Record Separately").GetComponent<Button>();
            _recordSeparatelyButton.onClick.AddListener(OnRecordSeparately);
            _abortButton = transform.Find("Content/Abort").GetComponent<Button>();
            _abortButton.onClick.AddListener(OnAbort);
        }

        public void Init(IEnumerable<string> scenarioNames) {
            foreach (var s in scenarioNames) {
                // Each row is created under the scroll view's content. The prefab must carry
                // ScenarioToggleView.
                var row = Instantiate(scenarioTogglePrefab, _scenarioList);
                var toggle = row.GetComponent<ScenarioToggleView>();
                toggle.Init(s);
                _scenarioToggles.Add(toggle);
            }
        }

        /// <summary>
        /// The start buttons are hidden and Abort is shown before the request is raised, so a
        /// second start cannot be pressed while this one runs.
        /// </summary>
        private void OnDryRun() {
            _dryRunButton.gameObject.SetActive(false);
            _recordOneButton.gameObject.SetActive(false);
            _recordSeparatelyButton.gameObject.SetActive(false);
            _abortButton.gameObject.SetActive(true);

            DryRunRequested(new OperationRequestArgs {Scenarios = GetEnabledScenarios()});
        }

        private void OnRecordOne() {
            _dryRunButton.gameObject.SetActive(false);
            _recordOneButton.gameObject.SetActive(false);
            _recordSeparatelyButton.gameObject.SetActive(false);
            _abortButton.gameObject.SetActive(true);

            RecordOneRequested(new OperationRequestArgs {Scenarios = GetEnabledScenarios()});
        }

        private void OnRecordSeparately() {
            _dryRunButton.gameObject.SetActive(false);
            _recordOneButton.gameObject.SetActive(false);
            _recordSeparatelyButton.gameObject.SetActive(false);
            _abortButton.gameObject.SetActive(true);

            RecordSeparatelyRequested(new OperationRequestArgs {Scenarios = GetEnabledScenarios()});
        }

        private void OnAbort() {
            AbortRequested();
        }

        /// <summary>
        /// This keeps the order in which Init received the names. The result may be empty if
        /// nothing is ticked.
        /// </summary>
        private string[] GetEnabledScenarios() => _scenarioToggles.Where(x => x.ScenarioEnabled)
            .Select(x => x.ScenarioName).ToArray();
    }

    /// <summary>
    /// This is the payload for each start request. Scenarios holds the enabled scenario names.
    /// </summary>
    public class OperationRequestArgs {
        public string[] Scenarios;
    }
}
