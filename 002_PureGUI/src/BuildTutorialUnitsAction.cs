/// <summary>
/// Sends build_tutorial_units with one factory_id, using the same fixed base arguments as the
/// battle action.
/// </summary>
public class BuildTutorialUnitsAction : ActionBase
{
	public const string BUILD_TUTORIAL_UNITS_ACTION_NAME = "build_tutorial_units";

	public BuildTutorialUnitsAction(int factoryId)
		: base(40101, -1, 1, 0)
	{
		AddParameter("factory_id", factoryId);
	}

	public override string ActionName
	{
		get
		{
			return "build_tutorial_units";
		}
	}
}
