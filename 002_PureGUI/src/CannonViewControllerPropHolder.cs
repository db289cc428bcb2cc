/*
 * Shared cannon tuning: recoil curves, the delay before firing, the shot length in seconds, and
 * the muzzle line sizes (x length, y width) with their scale curves.
 */
using UnityEngine;

public class CannonViewControllerPropHolder : MonoBehaviour
{
	public AnimationCurve TurretMoveCurve;
	public AnimationCurve GunMoveCurve;
	public AnimationCurve ShellMoveCurve;
	public float          ShotDelay;
	
	public float          ShotAnimationTimeLenght = 0.8f;
	public Vector2        ShotMuzzleCenterDimension;
	public Vector2        ShotMuzzleSideDimension;
	public AnimationCurve ShotMuzzleCenterScaleCurve;
	public AnimationCurve ShotMuzzleSideScaleCurve;
}
