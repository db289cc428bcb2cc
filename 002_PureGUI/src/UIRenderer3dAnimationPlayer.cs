using UnityEngine;

/// <summary>
/// Plays the legacy animation AnimName on the model shown by a UIRenderer3D; with
/// ShouldRandomizeAnim it starts from a random point, so models shown together do not move in step.
/// </summary>
public class UIRenderer3dAnimationPlayer : MonoBehaviour
{
    public string AnimName;
    public bool ShouldRandomizeAnim;

    public void PlayAnim(bool in_loop)
    {
        foreach (Animation modelAnimation in GetComponentsInChildren<Animation>(true))
        {
            AnimationState state = modelAnimation[AnimName];
            if (state == null)
            {
                continue;
            }
            state.wrapMode = in_loop ? WrapMode.Loop : WrapMode.Once;
            modelAnimation.Play(AnimName);
            if (ShouldRandomizeAnim)
            {
                state.normalizedTime = Random.value;
            }
        }
    }
}
