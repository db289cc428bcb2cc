/*
 * Destroys its game object once more than TimeToLive seconds have passed since its first Update.
 */
using UnityEngine;

public class AutoDestroy : MonoBehaviour
{
    public const float TimeToLive = 1f;

    private float _start;

    void Update()
    {
        // Zero means not started yet, so the first Update records the start time.
        if (_start == 0)
        {
            _start = Time.time;
        }

        if (Time.time - _start > TimeToLive)
        {
            Destroy(gameObject);
        }
    }
}
