// Stands in for JsonFx (Pathfinding.Serialization.JsonFx): reads JSON into the game's types, through Newtonsoft.Json.
using System;
using Newtonsoft.Json;

namespace Pathfinding.Serialization.JsonFx
{
	public class JsonReader
	{
		private JsonReader()
		{
		}

		public static T Deserialize<T>(string value)
		{
			return (T)Deserialize(value, 0, typeof(T));
		}

		/// <summary>
		/// Reads the JSON text from start on into type; untyped values come as JsonFx gives them:
		/// objects as Dictionary&lt;string, object&gt;, arrays as an array of their items' common type
		/// (else object[]), whole numbers as int, else long, other numbers as double.
		/// </summary>
		public static object Deserialize(string value, int start, Type type)
		{
			return JsonConvert.DeserializeObject(value.Substring(start), type ?? typeof(object), JsonFxContract.Settings(null));
		}
	}
}
