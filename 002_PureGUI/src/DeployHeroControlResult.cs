/// <summary>
/// Outcome of deploying a hero control, naming each reason it can fail.
/// </summary>
public enum DeployHeroControlResult
{
	Success,
	Fail,
	NoObjectsAtPosition,
	HeroIsBusy,
	NoMoreControls,
	HeroAlreadyAttackingThisTarget
}
