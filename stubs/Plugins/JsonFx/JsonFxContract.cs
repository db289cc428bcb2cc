// Stands in for JsonFx (Pathfinding.Serialization.JsonFx): the JsonFx rules, as Newtonsoft.Json settings.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace Pathfinding.Serialization.JsonFx
{
	internal static class JsonFxContract
	{
		private static readonly IContractResolver resolver = new Resolver();

		/// <summary>Settings to read with (writerSettings null) or to write with.</summary>
		public static JsonSerializerSettings Settings(JsonWriterSettings writerSettings)
		{
			JsonSerializerSettings result = new JsonSerializerSettings {
				ContractResolver = resolver,
				DateParseHandling = DateParseHandling.None,
				FloatParseHandling = FloatParseHandling.Double,
				ObjectCreationHandling = ObjectCreationHandling.Replace,
				MetadataPropertyHandling = MetadataPropertyHandling.Ignore,
				Culture = CultureInfo.InvariantCulture,
				Converters = { new UntypedConverter(), new NumberConverter(), new StringEnumConverter(), new SelfWritingConverter(writerSettings) }
			};
			if (writerSettings != null && writerSettings.SkipNulls) {
				result.NullValueHandling = NullValueHandling.Ignore;
			}
			if (writerSettings != null && writerSettings.SkipAllFailedValues) {
				result.Error = (sender, args) => args.ErrorContext.Handled = true;
			}
			return result;
		}

		/// <summary>Public fields and read-write properties, under their JsonName; a null read into a value type leaves it as it is.</summary>
		private class Resolver : DefaultContractResolver
		{
			protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
			{
				JsonProperty property = base.CreateProperty(member, memberSerialization);
				JsonNameAttribute name = member.GetCustomAttribute<JsonNameAttribute>();
				if (name != null && !String.IsNullOrEmpty(name.Name)) {
					property.PropertyName = name.Name;
				}
				PropertyInfo info = member as PropertyInfo;
				if (info != null) {
					// Read-only properties are dropped here, even those of anonymous types, so an
					// anonymous object writes as {}; the JsonFx writer keeps an anonymous type's
					// properties.
					property.Ignored = property.Ignored || !info.CanWrite;
					property.Writable = info.CanWrite;
				}
				if (property.PropertyType.IsValueType && Nullable.GetUnderlyingType(property.PropertyType) == null) {
					property.NullValueHandling = NullValueHandling.Ignore;
				}
				return property;
			}
		}

		/// <summary>Reads a value of type object in JsonFx's shapes.</summary>
		private class UntypedConverter : JsonConverter
		{
			public override bool CanWrite { get { return false; } }

			public override bool CanConvert(Type objectType)
			{
				return objectType == typeof(object);
			}

			public override object ReadJson(Newtonsoft.Json.JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
			{
				return ToUntyped(JToken.Load(reader));
			}

			public override void WriteJson(Newtonsoft.Json.JsonWriter writer, object value, JsonSerializer serializer)
			{
				throw new NotSupportedException();
			}

			private static object ToUntyped(JToken token)
			{
				switch (token.Type) {
				case JTokenType.Object:
					Dictionary<string, object> dict = new Dictionary<string, object>();
					foreach (JProperty property in ((JObject)token).Properties()) {
						dict[property.Name] = ToUntyped(property.Value);
					}
					return dict;
				case JTokenType.Array:
					return ToArray((JArray)token);
				case JTokenType.Integer:
					object number = ((JValue)token).Value;
					if (!(number is long)) {
						return (double)token;
					}
					long l = (long)number;
					return (l >= Int32.MinValue && l <= Int32.MaxValue) ? (object)(int)l : l;
				case JTokenType.Float:
					return (double)token;
				case JTokenType.Null:
				case JTokenType.Undefined:
					return null;
				default:
					return ((JValue)token).Value;
				}
			}

			/// <summary>Items all of one type (or of types that one of them takes) give an array of that type, others object[].</summary>
			private static object ToArray(JArray array)
			{
				object[] items = new object[array.Count];
				Type itemType = null;
				bool itemTypeSet = false;
				for (int i = 0; i < items.Length; i++) {
					object item = items[i] = ToUntyped(array[i]);
					if (item == null) {
						if (itemType != null && itemType.IsValueType) {
							itemType = null;
						}
						itemTypeSet = true;
					} else if (itemType != null && !itemType.IsInstanceOfType(item)) {
						if (item.GetType().IsAssignableFrom(itemType)) {
							itemType = item.GetType();
						} else {
							itemType = null;
							itemTypeSet = true;
						}
					} else if (!itemTypeSet) {
						itemType = item.GetType();
						itemTypeSet = true;
					}
				}
				if (itemType == null || itemType == typeof(object)) {
					return items;
				}
				Array typed = Array.CreateInstance(itemType, items.Length);
				Array.Copy(items, typed, items.Length);
				return typed;
			}
		}

		/// <summary>Writes float and double as JsonFx does: shortest round-trip form ("1", not "1.0"), null when not finite.</summary>
		private class NumberConverter : JsonConverter
		{
			public override bool CanRead { get { return false; } }

			public override bool CanConvert(Type objectType)
			{
				return objectType == typeof(float) || objectType == typeof(double);
			}

			public override object ReadJson(Newtonsoft.Json.JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
			{
				throw new NotSupportedException();
			}

			public override void WriteJson(Newtonsoft.Json.JsonWriter writer, object value, JsonSerializer serializer)
			{
				double number = Convert.ToDouble(value, CultureInfo.InvariantCulture);
				if (Double.IsNaN(number) || Double.IsInfinity(number)) {
					writer.WriteNull();
				} else {
					writer.WriteRawValue(value is float ? ((float)value).ToString("R", CultureInfo.InvariantCulture) : number.ToString("R", CultureInfo.InvariantCulture));
				}
			}
		}

		/// <summary>Lets an IJsonSerializable write itself.</summary>
		private class SelfWritingConverter : JsonConverter
		{
			private readonly JsonWriterSettings settings;

			public SelfWritingConverter(JsonWriterSettings settings)
			{
				this.settings = settings;
			}

			public override bool CanRead { get { return false; } }

			public override bool CanConvert(Type objectType)
			{
				return typeof(IJsonSerializable).IsAssignableFrom(objectType);
			}

			public override object ReadJson(Newtonsoft.Json.JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
			{
				throw new NotSupportedException();
			}

			public override void WriteJson(Newtonsoft.Json.JsonWriter writer, object value, JsonSerializer serializer)
			{
				StringBuilder output = new StringBuilder();
				using (JsonWriter self = new JsonWriter(output, settings)) {
					((IJsonSerializable)value).WriteJson(self);
				}
				writer.WriteRawValue(output.ToString());
			}
		}
	}
}
