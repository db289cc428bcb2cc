using UnityEngine;

/// <summary>
/// The next action of a map object: Action runs at At, the object heads for Destination, and
/// the animation is stretched to Period unless KeepLastAnimationSpeed is set.
/// </summary>
public class AIAction
{
	public long At;
	public Vector3 Destination;
	public CallbackL Action;
	public long Period;
	public bool KeepLastAnimationSpeed;
	public bool CheckAnimations;
	public bool UseRotateTo;
	public Vector3 RotateTo;

	public AIAction(long at, Vector3 destination, CallbackL action, long period = 0, bool keepLastAnimationSpeed = false, bool checkAnimations = false, bool useRotateTo = false, Vector3 rotateTo = default(Vector3))
	{
		At = at;
		Destination = destination;
		Action = action;
		Period = period;
		KeepLastAnimationSpeed = keepLastAnimationSpeed;
		CheckAnimations = checkAnimations;
		UseRotateTo = useRotateTo;
		RotateTo = rotateTo;
	}
}
