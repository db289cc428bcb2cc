// Stands in for JsonFx (Pathfinding.Serialization.JsonFx): a type that writes its own JSON.
namespace Pathfinding.Serialization.JsonFx
{
	public interface IJsonSerializable
	{
		void ReadJson(JsonReader reader);

		void WriteJson(JsonWriter writer);
	}
}
