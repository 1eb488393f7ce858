/*
 * Positions and fills one stimulus label: it sits beside the stimulus, just outside the
 * three-deviation ring on the outward side, and shows bias and precision in degrees with validity
 * flags.
 */
using TMPro;
using UnityEngine;

namespace Tobii.Ocumen.Configuration.Samples.CalibrationMetrics
{
    public class StimulusLabelView : MonoBehaviour
    {
        private const float XOffsetRotation = 0.3f;
        private const int LabelZDistance = 2;
        private const string NotValidText = "\nNOT VALID";
        private const string NotUsedText = "\nNOT USED";

        private TMP_Text _text;

        private void Awake()
        {
            _text = GetComponent<TMP_Text>();
        }

        public void Init(Vector3 stimulusDirection, float biasDeg, float precisionDeg, bool valid, bool used)
        {
            var biasAndStddev = 3 * precisionDeg + biasDeg;
            var stimulusOnRight = stimulusDirection.x > 0;

            ((RectTransform)transform).pivot = new Vector2(stimulusOnRight ? 0 : 1, 1);
            // Example: bias 1° and precision 0.5° give 2.5°, so a right-side label is turned 3.5°
            // further right than the stimulus.
            var offsetAngle = stimulusOnRight ? biasAndStddev + 1 : -biasAndStddev - 1;

            var offsetVector = Quaternion.Euler(XOffsetRotation, offsetAngle, 0) * stimulusDirection;
            // Dividing by z projects the turned direction onto the plane z = 2.
            transform.localPosition = LabelZDistance * offsetVector / offsetVector.z;

            _text.alignment = stimulusOnRight ? TextAlignmentOptions.BottomLeft : TextAlignmentOptions.BottomRight;
            _text.text = $"Bias: {biasDeg:F2}°\nPrecision: {precisionDeg:F2}°";

            if (!valid)
            {
                _text.text += NotValidText;
            }

            if (!used)
            {
                _text.text += NotUsedText;
            }
        }
    }
}
