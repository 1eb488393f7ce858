/*
 * Drives one row of the scenario list. Init sets the label and loads the toggle state from
 * UserSettings, and each later toggle change is written back under the scenario name.
 */
using Tobii.Focus.Training;
using UnityEngine;
using UnityEngine.UI;

public class ScenarioToggleView : MonoBehaviour {
    private Text _text;
    private Toggle _toggle;

    public string ScenarioName { get; private set; }

    private void Awake() {
        _text = GetComponentInChildren<Text>();
        _toggle = GetComponentInChildren<Toggle>();

        // Init sets isOn after this listener is added, so loading a differing stored value
        // immediately writes that same value back.
        _toggle.onValueChanged.AddListener(OnToggled);
    }

    private void OnToggled(bool value) {
        UserSettings.SetScenarioEnabled(ScenarioName, value);
    }

    public void Init(string scenarioName) {
        ScenarioName = scenarioName;

        // The word "Scenario" is removed for display, so "SaccadeScenario" shows as "Saccade".
        _text.text = scenarioName.Replace("Scenario", "").Trim();

        _toggle.isOn = UserSettings.GetScenarioEnabled(scenarioName);
    }

    public bool ScenarioEnabled => _toggle.isOn;
}
