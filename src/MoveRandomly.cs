/*
 * Keeps the object wandering inside a sphere of radius 2 around where it was on enable, measured
 * in local space. The first target is sent at once. After that, each frame checks MoveObject and
 * sends a new random target whenever the previous move and its 0.2 s rest have ended.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Random = System.Random;

[RequireComponent(typeof(MoveObject))]
public class MoveRandomly : MonoBehaviour
{
        private const float Radius = 2f;
        private MoveObject _moveObject;
        private Vector3 _startPosition;
        /// <summary>
        /// System.Random is used only for durations, while offsets come from UnityEngine.Random.
        /// </summary>
        private Random _random;

        private void OnEnable()
        {
                _random = new Random();
                // Local position, the space MoveObject moves in, so the centre holds under any parent.
                _startPosition = transform.localPosition;
                _moveObject = GetComponent<MoveObject>();
                StartCoroutine(Move());
        }

        private IEnumerator Move()
        {
                // move once directly
                var randomOffset = UnityEngine.Random.insideUnitSphere;
                var randomPosition = _startPosition + randomOffset * Radius;
                // Min 4 and max 2 make Range count downward, so the first move lasts from 4 s down
                // to 2.02 s. Later moves get 2 s down to 1.208 s.
                _moveObject.MoveTo(randomPosition, Randomize.Range(_random, 4f, 2f), 0.2f);
                
                while (true)
                {
                        // Polled every frame, so a new target is issued on the first frame after
                        // the rest ends.
                        if (_moveObject.IsStationary)
                        {
                                randomOffset = UnityEngine.Random.insideUnitSphere;
                                randomPosition = _startPosition + randomOffset * Radius;
                                _moveObject.MoveTo(randomPosition, Randomize.Range(_random, 2f, 1.2f), 0.2f);
                        }
                        
                        yield return null;
                }
        }
}
