/*
 * Forwards Animator state enter and exit callbacks to the FX_Btn on the animated GameObject,
 * calling OnAnimationStateEnter or OnAnimationStateExit, and does nothing when that GameObject has
 * no FX_Btn.
 */
using UnityEngine;
using UnityEngine.UI;

public class AnimationChangeStateEventCallerForFX_Btn : StateMachineBehaviour
{
  override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
  {
    FX_Btn fxButton = animator.gameObject.GetComponent<FX_Btn>();
    if (fxButton != null)
    {
      fxButton.OnAnimationStateEnter();
    }
  }

  override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
  {
    FX_Btn fxButton = animator.gameObject.GetComponent<FX_Btn>();
    if (fxButton != null)
    {
      fxButton.OnAnimationStateExit();
    }
  }
}
