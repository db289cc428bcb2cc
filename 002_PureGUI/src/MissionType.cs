/// <summary>
/// Compared by name with a mission's "mission_type" value.
/// </summary>
public enum MissionType
{
	defence,
	clearance
}
