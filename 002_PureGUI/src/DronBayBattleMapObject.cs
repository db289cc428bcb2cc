/// <summary>
/// Adds no members to BattleMapObject; all of its behaviour is inherited.
/// </summary>
public class DronBayBattleMapObject : BattleMapObject
{
}
