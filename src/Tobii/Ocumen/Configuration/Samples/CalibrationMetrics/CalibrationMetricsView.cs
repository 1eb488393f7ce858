/*
 * Reads the calibration metrics once at start and draws them for the right eye. For each
 * calibration point it builds three flat discs, sized to bias plus one, two and three precision
 * deviations, and a label with that point's numbers. Everything is parented under rootTransform,
 * which is cleared before drawing and is also the point the discs face.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Tobii.Ocumen.Configuration.Samples.CalibrationMetrics
{
    public class CalibrationMetricsView : MonoBehaviour
    {
        [SerializeField]
        private GameObject stimulusLabelPrefab;

        [SerializeField]
        private Material stdDev1Material;
        [SerializeField]
        private Material stdDev2Material;
        [SerializeField]
        private Material stdDev3Material;
        [SerializeField]
        private Transform rootTransform;

        private enum Eye
        {
            Left,
            Right
        }

        private void Start()
        {
            var calibrationMetrics = ConfigurationManager.GetCalibrationMetrics();
            // Only the right eye is drawn; the Eye.Left branch below is reached only by changing
            // this argument.
            ShowCalibrationMetrics(calibrationMetrics, Eye.Right);
        }

        private void ShowCalibrationMetrics(IEnumerable<CalibrationPointData> calibrationMetrics, Eye eye)
        {
            // Removes discs and labels from an earlier call so repeated calls don't stack visuals.
            foreach (Transform child in rootTransform)
            {
                Destroy(child.gameObject);
            }

            foreach (var metricsPerPoint in calibrationMetrics)
            {
                var eyeData = eye == Eye.Left ? metricsPerPoint.Left : metricsPerPoint.Right;
                var oneStdDevDiameter = GetCircleDiameter(metricsPerPoint, eyeData, 1);
                var twoStdDevDiameter = GetCircleDiameter(metricsPerPoint, eyeData, 2);
                var threeStdDevDiameter = GetCircleDiameter(metricsPerPoint, eyeData, 3);
                var direction = metricsPerPoint.Point.normalized;

                CreateSphereVisualization(metricsPerPoint.Point, Vector3.zero, oneStdDevDiameter, stdDev1Material);
                // Each wider disc sits 0.001 units further out along the point's direction, so the
                // discs don't share a depth and the narrower ones stay in front as seen from the
                // root.
                CreateSphereVisualization(metricsPerPoint.Point, direction * 0.001f, twoStdDevDiameter, stdDev2Material);
                CreateSphereVisualization(metricsPerPoint.Point, direction * 0.002f, threeStdDevDiameter, stdDev3Material);

                var label = Instantiate(stimulusLabelPrefab, rootTransform, false);
                label.GetComponent<StimulusLabelView>().Init(direction, eyeData.BiasRad * Mathf.Rad2Deg, eyeData.PrecisionRad * Mathf.Rad2Deg, eyeData.Valid, eyeData.Used);
            }
        }

        /// <summary>
        /// Turns an angle into a size at the point's distance: with precision 0.01 rad, bias 0.02
        /// rad and 2 deviations, tan(0.04) ≈ 0.040, so the diameter is 0.080 times the distance.
        /// </summary>
        private static float GetCircleDiameter(CalibrationPointData data, CalibrationPointDataPerEye eyeData, int standardDeviations)
        {
            var azimuthRadius = Mathf.Tan(standardDeviations * eyeData.PrecisionRad + eyeData.BiasRad);
            var diameter = 2 * azimuthRadius;
            var distance = data.Point.magnitude;
            return diameter * distance;
        }

        private void CreateSphereVisualization(Vector3 position, Vector3 offset, float diameter, Material material)
        {
            var sphere = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            sphere.transform.SetParent(rootTransform, false);
            sphere.transform.localPosition = position + offset;
            // The z scale of 0.001 squashes the sphere into a disc, and LookAt turns its face
            // toward the root.
            sphere.transform.localScale = new Vector3(diameter, diameter, 0.001f);
            sphere.transform.LookAt(rootTransform);
            sphere.GetComponent<MeshRenderer>().material = material;
        }
    }
}
