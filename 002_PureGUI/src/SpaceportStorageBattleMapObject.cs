/// <summary>
/// Handles a storage building on the battle map. After the base instantiation, it switches off the
/// air ship ropes through SpaceportStorageRopesSetter, if that component is present. Each hit plays
/// the class's steal sound before the base applies the damage. The collector fill is current_res *
/// 100 / limit from the opponent's data, truncated, so 250 of 1000 gives 25; a limit of 0 or less
/// gives 0.
/// </summary>
public class SpaceportStorageBattleMapObject : ResourceBattleMapObject, IResourceBubble
{
    void DisableAirShipRopes()
    {
        SetAirShipRope(false);
    }

    void SetAirShipRope(bool enable)
    {
        if (GameObject != null)
        {
            SpaceportStorageRopesSetter c = GameObject.GetComponent<SpaceportStorageRopesSetter>();
            if(c != null)
                c.SetAirShipRope(enable);
        }
    }

    protected override void AfterInstantiate()
    {
        base.AfterInstantiate();
        DisableAirShipRopes();
    }

    public override void ReceiveDamage(int damage, long time, bool splash,
        int attackerCode, bool attacker, bool perk, UnityEngine.Vector3 in_damageCenterPos)
    {
        MapObjPlay3DSound(ClassId.ToString(), "steal");
        base.ReceiveDamage(damage, time, splash, attackerCode, attacker, perk, in_damageCenterPos);
    }

    public override void UpdateCollectorPrefab()
    {
        int levelLimit = LibModel.get.GetFromOpponentWorldNoDry("map", ObjectId.ToString(), "limit");
        int filled = 0;
        if(levelLimit > 0)
            filled = LibModel.get.GetFromOpponentWorldNoDry("map", ObjectId.ToString(), "current_res") * 100 / levelLimit;
        SetFill(filled);
    }
}
