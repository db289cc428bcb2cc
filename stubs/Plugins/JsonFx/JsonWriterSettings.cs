// Stands in for JsonFx (Pathfinding.Serialization.JsonFx): the options of a JsonWriter.
namespace Pathfinding.Serialization.JsonFx
{
	public class JsonWriterSettings
	{
		/// <summary>Members and items whose value is null are left out.</summary>
		public bool SkipNulls { get; set; }

		/// <summary>A member whose value fails to serialize is left out instead of failing the whole write.</summary>
		public bool SkipAllFailedValues { get; set; }
	}
}
