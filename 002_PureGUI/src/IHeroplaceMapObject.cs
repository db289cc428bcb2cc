/// <summary>
/// A hero altar, in the builder or in battle, whose effect HeroplaceHelperMapObject sets.
/// </summary>
public interface IHeroplaceMapObject
{
	HeroplaceEffectViewController GetViewController();
	bool IsDefendState();
}
