/*
 * Moves the object through a list of waypoints one leg at a time with easing, pausing 1 s before
 * the first leg and after each one. Each leg's duration is set so that, seen from the main camera,
 * the angle swept matches the starting waypoint's AngularSpeedDeg. SetWayPoints must come before
 * Move. Running is true from Move until the last waypoint is reached, and Awake caches the
 * renderer that SetMaterial changes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MoveAlongPath : MonoBehaviour
{
        private int _currentWayPoint;
        /// <summary>
        /// Progress per second for the current leg, which is the reciprocal of its duration.
        /// </summary>
        private float _inverseDuration;
        private List<WayPoint> _path = new List<WayPoint>();
        private float _progress;

        private Transform _cam;
        private MeshRenderer _mesh;
        public bool Running { get; private set; }

        public void SetWayPoints(List<WayPoint> path)
        {
                // Needs at least one point here and at least two before Move, which reads the
                // first leg.
                _path = path;
                transform.position = path[0].Position;
        }
        
        public void Move()
        {
                // Calling Move again cancels any route in progress and restarts from the first
                // waypoint.
                StopAllCoroutines();
                
                _currentWayPoint = 0;
                _progress = 0f;
                _inverseDuration = GetInverseDurationBetweenCurrentAndNext();
                Running = true;
                transform.position = _path[0].Position;

                StartCoroutine(MoveRoutine());
        }
        
        public void SetMaterial(Material material)
        {
                _mesh.material = material;
        }
        
        private void Awake()
        {
                // Needs a camera tagged MainCamera to exist when this component awakes.
                _cam = Camera.main.transform;
                _mesh = GetComponent<MeshRenderer>();
        }
        
        private IEnumerator MoveRoutine()
        {
                // pause at the start position
                yield return new WaitForSeconds(1f);
                
                while (true)
                {
                        _progress += Time.deltaTime * _inverseDuration;
                        var smoothing = Easings.QuadraticEaseOut(_progress);
                        // Vector3.Lerp clamps its factor to [0, 1], so progress overshooting 1 on
                        // the last frame of a leg leaves the object at the leg's end point.
                        transform.position = Vector3.Lerp(_path[_currentWayPoint].Position, _path[_currentWayPoint + 1].Position, smoothing);
                        if (_progress > 1f)
                        {
                                _currentWayPoint++;
                                // With 9 waypoints there are 8 legs. After the leg 7→8, the index
                                // is 8 == Count-1, so Running drops at once, without the usual 1 s
                                // rest.
                                if (_currentWayPoint == _path.Count - 1)
                                {
                                        Running = false;
                                        yield break;
                                }
                                _progress = 0f;
                                // The camera position is read again at the start of each leg, so
                                // head movement changes later leg durations.
                                _inverseDuration = GetInverseDurationBetweenCurrentAndNext();
                                
                                // rest before continuing to the next target
                                yield return new WaitForSeconds(1f);
                        }
                        yield return null;
                }
        }

        private float GetInverseDurationBetweenCurrentAndNext()
        {
                var posOrigin = _cam.position;                
                var v1 = _path[_currentWayPoint].Position - posOrigin;
                var v2 = _path[_currentWayPoint + 1].Position - posOrigin;
                // For example, with the camera at the origin, (0,2,15) to (-7,2,15) spans about
                // 24.8°, so at 10°/s the leg lasts about 2.5 s. A zero speed gives an infinite
                // duration and an inverse of 0, which freezes progress.
                var duration = Vector3.Angle(v1, v2) / _path[_currentWayPoint].AngularSpeedDeg;
                return 1f / duration;
        }
}
