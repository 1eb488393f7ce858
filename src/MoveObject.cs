/*
 * Moves this object's local position to a target over a given duration with ease-out, then
 * optionally rests. IsMoving stays true through both the move and the rest, so callers polling
 * IsStationary wait out the rest as well. A new MoveTo replaces any move in progress and starts
 * from wherever the object currently is.
 */
using System.Collections;
using UnityEngine;

public class MoveObject : MonoBehaviour
{
        public bool IsStatic { get; set; }
        private Coroutine _moving = null;
        public bool IsMoving => _moving != null;
        public bool IsStationary => _moving == null;

        private void OnDisable()
        {
                // Clearing the handle keeps IsMoving from staying true after the component is
                // disabled.
                _moving = null;
        }
        
        public void MoveTo(Vector3 finalPosition, float duration, float restTime)
        {
                if (IsMoving)
                {
                        // Only one move runs at a time. Because the new coroutine reads its start
                        // position synchronously, it continues from the interrupted mid-move
                        // point.
                        StopCoroutine(_moving);
                        _moving = null;
                }
                _moving = StartCoroutine(MoveTowards(finalPosition, duration, restTime));
        }

        private IEnumerator MoveTowards(Vector3 finalPosition, float duration, float restTime)
        {
                var startPosition = transform.localPosition;
                var direction = finalPosition - startPosition;
                var progress = 0f;
                
                while (progress < 1f)
                {
                        // For example, a duration of 0.5 at 60 fps adds about 0.033 per frame,
                        // which finishes in roughly 30 frames.
                        progress += Time.deltaTime * (1f / duration);
                        var smoothing = Easings.QuadraticEaseOut(progress);
                        transform.localPosition = startPosition + direction * smoothing;
                        yield return null;
                }
                // Snapping to the target removes any overshoot or shortfall left from the last
                // eased step.
                transform.localPosition = finalPosition;
                
                // A rest time at or near zero skips the wait entirely.
                if (restTime > Mathf.Epsilon)
                {
                        yield return new WaitForSeconds(restTime);
                }

                _moving = null;
        }

}
