/// <summary>
/// Enum whose default (zero) value is None; the other is HeroplaceHealingFinish.
/// </summary>
public enum FinishNowParam
{
	None,
	HeroplaceHealingFinish
}
