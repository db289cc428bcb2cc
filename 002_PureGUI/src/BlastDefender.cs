/*
 * A targeted unit whose damage step always fires a blast shot.
 */
using static AI;
using UnityEngine;
using UnityEngine.UI;

public class BlastDefender : UnitTargeted
{
    protected override void DealDamage(long time, MapObjectType favouriteTarget)
    {
        BlastShot(time, true);
    }
}
