/*
 * Starts a Move animation on a child orb and records ground-truth weight 1 for the orb's collider
 * while that animation runs. Tick waits until the base layer reaches the TargetPath state, then
 * records on every frame until the layer shows Idle, which ends the scenario. OnScenarioStarting
 * fires the trigger and clears the started flag.
 */
using UnityEngine;

public class ComplexMeshesScenario : ScenarioWithInstructionsBase
{
        private static readonly int MoveHash = Animator.StringToHash("Move");

        private Animator _animator;
        private ulong _orbColliderId;
        private bool _animationStarted;

        protected override void Awake()
        {
                base.Awake();
        
                // Needs a direct child named Glowing Orb that has an Animator and a Collider on
                // itself or a descendant.
                var orbTransform = transform.Find("Glowing Orb");
                _animator = orbTransform.GetComponent<Animator>();
                _orbColliderId = (ulong) orbTransform.GetComponentInChildren<Collider>().GetInstanceID();
        }

        protected override void OnScenarioStarting()
        {
                _animator.SetTrigger(MoveHash);
                // Without clearing the flag, a repeat run would treat the Idle state it shows
                // before the trigger takes effect as the end and stop at once.
                _animationStarted = false;
        }

        protected override bool Tick()
        {
                // Check if end of scene has been reached.
                var info = _animator.GetCurrentAnimatorStateInfo(0);
                if (_animationStarted)
                {
                        // After the start, any state other than Idle, such as a later state, keeps
                        // the scenario running and recording.
                        if (info.IsName("Idle"))
                        {
                                return false;
                        }
                }
                else
                {
                        if (info.IsName("TargetPath"))
                        {
                                _animationStarted = true;
                        }
                        else
                        {
                                // Frames before TargetPath keep the scenario alive but record no
                                // ground truth.
                                return true;
                        }
                }
                AddGroundTruth(_orbColliderId, 1f);
                return true;
        }
}
