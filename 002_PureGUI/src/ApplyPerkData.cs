/*
 * Holds a perk, the time its effect expires, and the callback that applies it to a map object.
 */
using System;


public class ApplyPerkData
{
    public Perk PerkInstance;
    public long ExpiredAt;
    public Action<MapObject> PerkMethod;

    public ApplyPerkData(Perk perk, long expiredAt, System.Action<MapObject> perkMethod) {
        PerkInstance = perk;
        ExpiredAt = expiredAt;
        PerkMethod = perkMethod;
    }
}
