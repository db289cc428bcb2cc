#if !NETFX_CORE
using Pathfinding.Serialization.JsonFx;
#endif

public class ObjectCopy
{
	public static T DeepCloneJSON<T>(T obj)
	{
		string json = JsonWriter.Serialize(obj);

		return JsonReader.Deserialize<T>(json);
	}
}
