// Stands in for JsonFx (Pathfinding.Serialization.JsonFx): the name a field or property takes in JSON.
using System;

namespace Pathfinding.Serialization.JsonFx
{
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
	public class JsonNameAttribute : Attribute
	{
		public string Name { get; private set; }

		public JsonNameAttribute(string name)
		{
			Name = name;
		}
	}
}
