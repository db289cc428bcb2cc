/// <summary>
/// The spaceport's class id, the key of its upgrade in the user's upgrades.
/// </summary>
public enum SpaceportEnum
{
	UpgradeId = 60100
}
