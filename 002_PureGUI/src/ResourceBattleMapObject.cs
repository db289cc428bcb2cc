/// <summary>
/// A battle map object of type Resource that holds a resource kind and its stored and maximum
/// amounts.
/// </summary>
public class ResourceBattleMapObject : BattleMapObject
{
    public int ResourceMaxStored { get; set; }
    public int ResourceStored { get; set; }
    public ResourceType Resource { get; set; }
    public override MapObjectType GetObjectType() { 
        return MapObjectType.Resource;
    }
}
