/// <summary>
/// Building class ids (LibProcessor.cc_level reads the command center's upgrade under 40100).
/// </summary>
public enum BuildingType
{
	TYPE_COMMAND_CENTER = 40100
}
