/// <summary>
/// Pairs a resource type with a map object; both are set only at construction.
/// </summary>
public class ResourceObjectPair
{	
	public ResourceObjectPair(ResourceType resource, MapObject obj) {
		Resource = resource;
		Obj = obj;
	}
	public ResourceType Resource { get; private set; }
    public MapObject Obj { get; private set; }
}
