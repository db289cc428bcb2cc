// Stands in for SmartFoxServer's client Sfs2X: a list of values, carried on the wire as a JSON array.
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Sfs2X.Entities.Data
{
	/// <summary>Enumerates its values.</summary>
	public class SFSArray : IEnumerable
	{
		private readonly List<object> data = new List<object>();

		public void AddUtfString(string value)
		{
			data.Add(value);
		}

		public int Size()
		{
			return data.Count;
		}

		public SFSObject GetSFSObject(int index)
		{
			return (SFSObject)data[index];
		}

		public IEnumerator GetEnumerator()
		{
			return data.GetEnumerator();
		}

		internal JArray ToJson()
		{
			JArray json = new JArray();
			foreach (object value in data) {
				json.Add(SFSObject.ToJson(value));
			}
			return json;
		}

		internal static SFSArray FromJson(JArray json)
		{
			SFSArray result = new SFSArray();
			foreach (JToken value in json) {
				result.data.Add(SFSObject.FromJson(value));
			}
			return result;
		}
	}
}
