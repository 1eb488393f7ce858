/*
 * Swings the object along world x between -1.5 and 1.5 with the sine of game time.
 */
using UnityEngine;

public class PendularMove : MonoBehaviour
{
    private void Update()
    {
        var x = Mathf.Sin(Time.time);
        var p = transform.position;
        p.x = 1.5f * x;
        transform.position = p;
    }
}
