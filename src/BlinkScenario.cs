/*
 * Drives a target along a fixed route and periodically flashes it, recording a ground-truth weight
 * for the target's collider on every frame the route runs: 1 while steady and 0 while flashing.
 * Awake hands the waypoints to the Target child's MoveAlongPath, OnScenarioStarting starts the
 * motion and the blink clock together, and Tick returns false once MoveAlongPath stops running.
 * Flash windows follow a fixed schedule of one onset every blinkInterval seconds, lasting up to
 * blinkDuration seconds each.
 */
using System.Collections.Generic;
using Tobii.XR;
using UnityEngine;

public class BlinkScenario : ScenarioWithInstructionsBase
{
        [SerializeField] private float blinkInterval = 6f;
        [SerializeField] private float blinkDuration = 2f;

        [SerializeField] private Material defaultMaterial;
        [SerializeField] private Material targetMaterial;
        [SerializeField] private Material blinkMaterial;

        private MoveAlongPath _target;
        /// <summary>
        /// MoveAlongPath stores this same list rather than a copy, and it times each leg with the
        /// AngularSpeedDeg of the leg's starting point, so the last entry's speed is never read.
        /// </summary>
        private readonly List<WayPoint> _wayPoints;
        private float _lastBlinkTime;
        private ulong _targetColliderId;

        public BlinkScenario()
        {
                _wayPoints = new List<WayPoint>
                {
                        new WayPoint { Position = new Vector3(0f, 2f, 15f), AngularSpeedDeg = 10f},
                                
                        new WayPoint { Position = new Vector3(-7f, 2f, 15f), AngularSpeedDeg = 20f},
                        new WayPoint { Position = new Vector3(-7f, 4f, 15f), AngularSpeedDeg = 80f},
                        
                        new WayPoint { Position = new Vector3(7f, 4f, 15f), AngularSpeedDeg = 15f},                                                               
                        new WayPoint { Position = new Vector3(0f, 2f, 10f), AngularSpeedDeg = 10f},
                                                
                        new WayPoint { Position = new Vector3(-7f, 2f, 10f), AngularSpeedDeg = 20f},
                        new WayPoint { Position = new Vector3(-7f, 4f, 10f), AngularSpeedDeg = 80f},
                        
                        new WayPoint { Position = new Vector3(7f, 4f, 10f), AngularSpeedDeg = 15f},
                        new WayPoint { Position = new Vector3(0f, 2f, 10f), AngularSpeedDeg = 150f},
                };
        }
        
        protected override void Awake()
        {
                base.Awake();
                // Needs a direct child named Target that has MoveAlongPath, a MeshRenderer for
                // SetMaterial, and a Collider; if Find returns null, the chained calls throw.
                _target = transform.Find("Target").GetComponent<MoveAlongPath>();
                _target.SetWayPoints(_wayPoints);
                _targetColliderId = (ulong) _target.GetComponent<Collider>().GetInstanceID();
        }

        protected override void OnScenarioStarting()
        {
                _target.SetMaterial(targetMaterial);
                _target.Move();
                // The clock starts together with the motion, while MoveAlongPath first holds the
                // target still for 1 s, so the first flash comes blinkInterval seconds after the
                // start regardless of that pause.
                _lastBlinkTime = Time.time;
        }

        protected override bool Tick()
        {
                // When MoveAlongPath reaches its last waypoint, the scenario ends and that frame
                // records no ground truth.
                if (!_target.Running)
                {
                        return false;
                }
                var value = 1f;
                // Check if the target should be blinking at the current time.
                var data = TobiiXR.GetEyeTrackingData(TobiiXR_TrackingSpace.World);
                var t = (Time.time - _lastBlinkTime);
                // Since && binds tighter than ||, the timer resets after the full window or, once
                // inside the window, when both eyes report blinking. With defaults 6 and 2, t in
                // (6, 8] flashes and t just over 8 resets.
                if (t > blinkInterval + blinkDuration || t > blinkInterval && data.IsLeftEyeBlinking && data.IsRightEyeBlinking)
                {
                        // Reset the blink timer if this was the last blink or if the user is already blinking.
                        _lastBlinkTime += blinkInterval;
                        _target.SetMaterial(targetMaterial);                                
                }
                else if (t > blinkInterval)
                {
                        // Make the target blink once per 10th second during the blink duration.
                        value = 0f;
                        // Tenths of a second since the last reset pick the material, so t=6.35
                        // gives 63 (odd) and the target material, while t=6.45 gives 64 and the
                        // blink material.
                        var index = (int) (t * 10);          
                        _target.SetMaterial(index % 2 == 1 ? targetMaterial : blinkMaterial);
                }
                // Recorded on every running frame, including a reset frame, which keeps the value
                // 1.
                AddGroundTruth(_targetColliderId, value);
                return true;
        }
}
