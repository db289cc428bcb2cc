/*
 * A command center that accepts squad defenders only when "squad" is among its Classes, and whose
 * deploy point is shifted on y from its Position.
 */
using System.Collections.Generic;

public class PirateCommandCenter : SquadBattleMapObject
{
    public override MapObjectType GetObjectType() {
        return MapObjectType.CommandCenter;
    }

    internal override void SetDefenders(SortedDictionary<int, List<MapObject>> defenders) {
        if (System.Array.IndexOf(Classes, "squad") == -1)
            return;

        base.SetDefenders(defenders);
    }
    
    protected override void UpdateDeployPosition() {
        _deployPosition = new Int2(Position);
        // Shifts y by ceil(Height/2) - 1: Height 3 gives 1, Height 4 gives 1 and Height 5 gives 2.
        _deployPosition.y -= Height / 2 + Height % 2 - 1;
    }
}
