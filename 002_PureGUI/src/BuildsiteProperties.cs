/*
 * Inspector data for a build site: animation names for two deploy stages, beam movement and
 * waiting, plus two dust effect roots.
 */
using UnityEngine;

public class BuildsiteProperties : MonoBehaviour
{
	public Animation AnimationItem;
	public string FirstStageDeployAnimation;
	public string[] FirstStageWorkAnimations = null;
	public int FirstStageWorkAnimationCountToPlay = 2;

	public string SecondStageDeployAnimation;
	public string[] SecondStageWorkAnimations = null;

	public string MoveBeamsDownAnimation;
	public string MoveBeamsUpAnimation;
	public string SecondStageWaitAnimation;

	public GameObject DustEffectRootMid;
	public GameObject DustEffectRootBig;
}
