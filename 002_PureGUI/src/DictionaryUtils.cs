/*
 * Extension helpers for dictionaries: safe lookups with a fallback, JSON serialisation through
 * JsonFx, and a recursive merge. DeepMerge relies on ToDictionaryStringObject to bring nested
 * dictionaries of several value types to a common Dictionary<string, object> form before merging
 * them.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Pathfinding.Serialization.JsonFx;

public static class DictionaryUtils
{
	/// <summary>
	/// A null dictionary returns the default; a key that is present returns its stored value even
	/// when that value is null.
	/// </summary>
	public static TValue GetValueOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue defaultValue)
	{
		if (dictionary == null)
		{
			return defaultValue;
		}

		TValue value;

		return (dictionary.TryGetValue(key, out value)) ? value : defaultValue;
	}

	public static TValue GetValueOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key)
	{
		return GetValueOrDefault(dictionary, key, default(TValue));
	}

	public static string ToFxJson(this object obj)
	{
		return JsonWriter.Serialize(obj);
	}

	/// <summary>
	/// Keys already in self keep their value, except that two nested dictionaries are merged. For
	/// example, self {a:1, b:{x:1}} merged with {a:2, b:{y:2}, c:3} gives {a:1, b:{x:1, y:2}, c:3}.
	/// </summary>
	public static void DeepMerge(this Dictionary<string, object> self, Dictionary<string, object> source)
	{
		foreach (var kvp in source)
		{
			if (self.ContainsKey(kvp.Key))
			{
				//Merge deeply only values
				if (kvp.Value is IDictionary && self[kvp.Key] is IDictionary)
				{
					Dictionary<string, object> storedDict = (self[kvp.Key] as IDictionary).ToDictionaryStringObject();
					Dictionary<string, object> newDict = (kvp.Value as IDictionary).ToDictionaryStringObject();
					// If either nested value is of an unsupported dictionary type, the conversion
					// returns null and self's value is left as it is.
					if (storedDict != null && newDict != null)
					{
						storedDict.DeepMerge(newDict);
						// Written back because, for typed dictionaries, the merged result is a new
						// Dictionary<string, object> rather than the stored instance.
						self[kvp.Key] = storedDict;
					}

				}
			}
			else
			{
				self[kvp.Key] = kvp.Value;
			}
		}
	}

	public static Dictionary<string, object> ToDictionaryStringObject(this IDictionary self)
	{
		if (self == null) return null;

		// A Dictionary<string, object> is returned as the same instance, so changes to the result
		// change the input.
		var dictStrObject = self as Dictionary<string, object>;

		if (dictStrObject != null)
		{
			return dictStrObject;
		}

		var dictionaryStrStr = self as Dictionary<string, string>;

		if (dictionaryStrStr != null)
		{
			return dictionaryStrStr.ToDictionary(kvp => kvp.Key, kvp => (object)kvp.Value);
		}

		var dictionaryStrInt = self as Dictionary<string, int>;

		if (dictionaryStrInt != null)
		{
			return dictionaryStrInt.ToDictionary(kvp => kvp.Key, kvp => (object)kvp.Value);
		}

		var dictionaryStrEnumerable = self as Dictionary<string, IEnumerable>;

		if (dictionaryStrEnumerable != null)
		{
			return dictionaryStrEnumerable.ToDictionary(kvp => kvp.Key, kvp => (object)kvp.Value);
		}

		var dictionaryStrBool = self as Dictionary<string, bool>;

		if (dictionaryStrBool != null)
		{
			return dictionaryStrBool.ToDictionary(kvp => kvp.Key, kvp => (object)kvp.Value);
		}

		var dictionaryStrFloat = self as Dictionary<string, float>;

		if (dictionaryStrFloat != null)
		{
			return dictionaryStrFloat.ToDictionary(kvp => kvp.Key, kvp => (object)kvp.Value);
		}

		// Any other dictionary type, such as a Hashtable, gives null.
		return null;
	}
}
