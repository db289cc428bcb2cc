/// <summary>
/// Kind of a map cell or object. Closed is the zero value: the pathfinders treat a zero cell as
/// one a wave may reach but not pass through.
/// </summary>
public enum MapObjectType
{
	Closed,
	Walkable,
	Unknown,
	Any,
	Wall,
	Bomb,
	Obstacle,
	Statue,
	Decor,
	Military,
	MilitaryBase,
	Resource,
	CommandCenter,
	FactoryResearch,
	Heroplace,
	SpacePort,
	OtherBuilding,
	Perk,
	Unit,
	Squad,
	Drone,
	Asteroid
}
