/// <summary>
/// Class ids of the config that MapView tests objects against. The squad base is 45200; the gates,
/// academy and cave entrance ids are named in no other file and stand here as placeholders that
/// match no class.
/// </summary>
public enum ConfigClassId
{
	Squad = 45200,
	GateFrontId = -1,
	GateBackId = -2,
	MilitaryAcademyId = -3,
	MilitaryAcademyBuilderId = -4,
	CaveEntranceId = -5
}
