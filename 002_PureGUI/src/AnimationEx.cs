using UnityEngine;

/// <summary>
/// Lets the legacy Animation on its object play while the game is paused: with the time scale at
/// zero the playing states advance by the unscaled frame time.
/// </summary>
[RequireComponent(typeof(Animation))]
public class AnimationEx : MonoBehaviour
{
    private Animation _animation;

    void Awake()
    {
        _animation = GetComponent<Animation>();
    }

    void Update()
    {
        if (_animation == null || Time.timeScale > 0f)
        {
            return;
        }
        foreach (AnimationState state in _animation)
        {
            if (state.enabled)
            {
                state.time += Time.unscaledDeltaTime * state.speed;
            }
        }
        _animation.Sample();
    }
}
