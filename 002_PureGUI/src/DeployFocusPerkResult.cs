/// <summary>
/// Outcome of placing a focus perk: success, a plain failure, or the reason.
/// </summary>
public enum DeployFocusPerkResult
{
	Success,
	Fail,
	NoObjectsAtPosition,
	CooldownIsActive
}
