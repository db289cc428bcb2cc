// Stands in for JsonFx (Pathfinding.Serialization.JsonFx): writes objects as JSON, through Newtonsoft.Json.
using System;
using System.Globalization;
using System.IO;
using System.Text;
using Newtonsoft.Json;

namespace Pathfinding.Serialization.JsonFx
{
	public class JsonWriter : IDisposable
	{
		private readonly TextWriter output;
		private readonly JsonWriterSettings settings;

		public JsonWriter(StringBuilder output, JsonWriterSettings settings)
		{
			this.output = new StringWriter(output, CultureInfo.InvariantCulture);
			this.settings = settings ?? new JsonWriterSettings();
		}

		public static string Serialize(object value)
		{
			StringBuilder output = new StringBuilder();
			using (JsonWriter writer = new JsonWriter(output, new JsonWriterSettings())) {
				writer.Write(value);
			}
			return output.ToString();
		}

		public void Write(object value)
		{
			JsonSerializer.Create(JsonFxContract.Settings(settings)).Serialize(output, value);
		}

		public void Dispose()
		{
			output.Dispose();
		}
	}
}
