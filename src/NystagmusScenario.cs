/*
 * Runs a gaze target for a fixed time while this holder follows the camera's pose every frame.
 * Awake hides the target and centres it sideways, and the first Tick shows it. Unless
 * StaticStimulus is set, Tick sweeps the target side to side in front of the head at the given
 * distance. Ground truth for the target's collider is recorded every frame until duration seconds
 * have passed since the start.
 */
using Tobii.XR;
using UnityEngine;

public class NystagmusScenario : ScenarioWithInstructionsBase
{
        /// <summary>
        /// When true, Tick never moves the target. The wheel rotator also reads this flag every
        /// frame.
        /// </summary>
        public bool StaticStimulus;
        
        [SerializeField] private Transform target;
        [SerializeField] private float distance = 2f;
        [SerializeField] private float duration = 5f;
        
        private Transform _head;
        private float _startTime;
        private ulong _targetColliderId;
        private float _elapsedTime;

        protected override void Awake()
        {
                base.Awake();
        
                _head = CameraHelper.GetCameraTransform();
                _targetColliderId = (ulong)target.GetComponent<Collider>().GetInstanceID();

                target.gameObject.SetActive(false);
                // Only the depth is kept, and sideways and vertical offsets are zeroed.
                target.localPosition = new Vector3(0f, 0f, target.localPosition.z);
        }

        protected override void OnScenarioStarting()
        {
                _startTime = Time.time;
        }

        protected override bool Tick()
        {
                // activate the nystagmus target
                if (!target.gameObject.activeInHierarchy) 
                        target.gameObject.SetActive(true);
                
                // we want to be able to move the holder-object around, but the target outside of it should be relative to the head
                transform.position = CameraHelper.GetCameraTransform().position;
                transform.rotation = CameraHelper.GetCameraTransform().rotation;

                _elapsedTime += Time.deltaTime;
                // The switch has only a false case, so a static stimulus skips positioning
                // entirely.
                switch (StaticStimulus)
                {
                        case false:
                        {
                                float secondsPerSweep = 4f;
                                // One 0-to-1 sweep of the ping-pong takes this long, so one full
                                // side-to-side swing takes 8 s.
                                var speed = 1f / secondsPerSweep;
                                
                                // Offset by elapsed time: 0 s → -1, 2 s → 0, 4 s → 1, 6 s → 0, 8 s
                                // → -1.
                                var offset = Mathf.Lerp(-1f, 1f, Mathf.PingPong(_elapsedTime * speed, 1f));
                                // Transforms a head-local point into world space, so the target
                                // stays at `distance` ahead and at the given offset sideways,
                                // relative to head position, rotation and scale.
                                target.position = _head.localToWorldMatrix.MultiplyPoint3x4(new Vector3(offset, 0, distance));
                                break;
                        }
                }
                AddGroundTruth(_targetColliderId, 3f);
                // With the default 5 s and elapsed time from 0, the sweep goes from left to right
                // and back to an offset of 0.5.
                return (Time.time - _startTime < duration);
        }
}
