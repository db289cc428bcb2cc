/*
 * The battle-side command center reports itself as a Resource. It carries stored and maximum
 * mineral and uranium amounts as plain settable properties.
 */
using UnityEngine;
using static AI;

public class CommandCenterBattleMapObject : BattleMapObject
{
    public int MineralsMaxStored
    {
        get;
        set;
    }

    public int UraniumMaxStored
    {
        get;
        set;
    }

    public int MineralsStored
    {
        get;
        set;
    }

    public int UraniumStored
    {
        get;
        set;
    }

    public override MapObjectType GetObjectType()
    {
        return MapObjectType.Resource;
    }
}
