/// <summary>
/// Numeric states of a heroplace in the world model: 2 is the normal state of a map object, 4 the
/// broken one in which the hero is healed back, 1 the building one in which no hero stands yet.
/// </summary>
public enum HeroplaceState
{
	HERO_IN_WAITING = 1,
	AVAILABLE = 2,
	HERO_IN_RESURRECTION = 4
}
