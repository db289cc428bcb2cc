/// <summary>
/// Kinds of object prefab, from map objects and units to effects and decor; Unknown is the zero
/// default.
/// </summary>
public enum ObjectPrefabType
{
	Unknown,
	MapObject,
	Unit,
	Bullet,
	Bubble,
	Effect,
	BasicEffect,
	DamageEffect,
	DestroyEffect,
	SelfDestroyEffect,
	Destroyed,
	Asteroid,
	Obstacle,
	Decor,
	Backlayer
}
