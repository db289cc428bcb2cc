// Stands in for SmartFoxServer's client Sfs2X: named values, carried on the wire as a JSON object.
using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json.Linq;

namespace Sfs2X.Entities.Data
{
	/// <summary>A getter of a missing key gives the type's default value.</summary>
	public class SFSObject : ISFSObject
	{
		private readonly Dictionary<string, object> data = new Dictionary<string, object>();

		public bool ContainsKey(string key)
		{
			return data.ContainsKey(key);
		}

		public void PutUtfString(string key, string value)
		{
			data[key] = value;
		}

		public void PutInt(string key, int value)
		{
			data[key] = value;
		}

		public void PutLong(string key, long value)
		{
			data[key] = value;
		}

		public void PutSFSArray(string key, SFSArray value)
		{
			data[key] = value;
		}

		public string GetUtfString(string key)
		{
			return (string)Get(key);
		}

		public bool GetBool(string key)
		{
			// The stored value is converted rather than cast, so a whole number read from JSON as
			// a long still comes back as an int or bool here; Sfs2X keeps each value's type.
			return Convert.ToBoolean(Get(key), CultureInfo.InvariantCulture);
		}

		public int GetInt(string key)
		{
			return Convert.ToInt32(Get(key), CultureInfo.InvariantCulture);
		}

		public long GetLong(string key)
		{
			return Convert.ToInt64(Get(key), CultureInfo.InvariantCulture);
		}

		public SFSObject GetSFSObject(string key)
		{
			return (SFSObject)Get(key);
		}

		public SFSArray GetSFSArray(string key)
		{
			return (SFSArray)Get(key);
		}

		private object Get(string key)
		{
			object value;
			return data.TryGetValue(key, out value) ? value : null;
		}

		internal JObject ToJson()
		{
			JObject json = new JObject();
			foreach (KeyValuePair<string, object> pair in data) {
				json[pair.Key] = ToJson(pair.Value);
			}
			return json;
		}

		internal static JToken ToJson(object value)
		{
			if (value is SFSObject) {
				return ((SFSObject)value).ToJson();
			}
			if (value is SFSArray) {
				return ((SFSArray)value).ToJson();
			}
			return new JValue(value);
		}

		internal static SFSObject FromJson(JObject json)
		{
			SFSObject result = new SFSObject();
			foreach (JProperty property in json.Properties()) {
				result.data[property.Name] = FromJson(property.Value);
			}
			return result;
		}

		/// <summary>A JSON object gives an SFSObject, an array an SFSArray, a number long or double.</summary>
		internal static object FromJson(JToken json)
		{
			if (json is JObject) {
				return FromJson((JObject)json);
			}
			if (json is JArray) {
				return SFSArray.FromJson((JArray)json);
			}
			return ((JValue)json).Value;
		}
	}
}
