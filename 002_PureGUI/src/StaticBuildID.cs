/// <summary>
/// Building ids that the older battle result form tests; the yellow crystal nest is the laboratory,
/// 75100, that UIFormBattleResult tests for the same hint.
/// </summary>
public enum StaticBuildID
{
	YELLOW_CRYSTAL_NEST = 75100
}
