/*
 * Stores training preferences in PlayerPrefs and raises Changed after every setter writes, so
 * listeners can refresh.
 */
using UnityEngine;

namespace Tobii.Focus.Training
{
    public static class UserSettings
    {
        public static event System.Action Changed;

        public static string LastScenario
        {
            // Returns an empty string when no scenario has been stored yet.
            get => PlayerPrefs.GetString(nameof(LastScenario), string.Empty);
            set
            {
                PlayerPrefs.SetString(nameof(LastScenario), value);
                Changed?.Invoke();
            }
        }

        public static bool RecordScenario
        {
            // Reads as true when the key was never set, because the fallback 1 equals 1.
            get => PlayerPrefs.GetInt("RecordScenario", 1) == 1;
            set
            {
                PlayerPrefs.SetInt("RecordScenario", value ? 1 : 0);
                Changed?.Invoke();
            }
        }

        /// <summary>
        /// Keys append "Enabled" to the name, so "Demo" uses "DemoEnabled"; an unset key reads 0,
        /// meaning disabled.
        /// </summary>
        public static bool GetScenarioEnabled(string scenarioName) => PlayerPrefs.GetInt(scenarioName + "Enabled") == 1;
        public static void SetScenarioEnabled(string scenarioName, bool value)
        {
            PlayerPrefs.SetInt(scenarioName + "Enabled", value ? 1 : 0);
            Changed?.Invoke();
        }
    }
}
