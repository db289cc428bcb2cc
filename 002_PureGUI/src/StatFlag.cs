/*
 * Defines a fixed set of statistics flags that serialize to JSON as their short names. Each
 * constructor registers its flag in a static name dictionary, and the string cast looks names up
 * there. Casting "ga" yields GA, while an unknown name throws InvalidCastException.
 */
using System;
using System.Collections.Generic;
using Pathfinding.Serialization.JsonFx;

public sealed class StatFlag : IJsonSerializable
{
	private readonly string name;
	private readonly int value;
	/// <summary>
	/// Declared before the flags so it already exists when their constructors register in it,
	/// because static initializers run in textual order.
	/// </summary>
	private static readonly Dictionary<string, StatFlag> instance = new Dictionary<string, StatFlag>();
	public static readonly StatFlag COLLECT = new StatFlag(1, "c");
	public static readonly StatFlag IMMEDIATELY = new StatFlag(2, "im");
	public static readonly StatFlag APPSFLYER = new StatFlag(3, "af");
    public static readonly StatFlag FLURRY = new StatFlag(4, "fl");
	public static readonly StatFlag GA = new StatFlag(6, "ga");
    public static readonly StatFlag FB = new StatFlag(7, "fb");

	private StatFlag (int value, string name)
	{
		this.name = name;
		this.value = value;
		instance[name] = this;
	}

	public override string ToString()
	{
		return name;
	}

	public void ReadJson(JsonReader reader) { }

	public void WriteJson(JsonWriter writer) { writer.Write (ToString ()); }

	public static explicit operator StatFlag(string str)
	{
		StatFlag result;
		if (instance.TryGetValue(str, out result))
		{
			return result;
		}
		throw new InvalidCastException();
	}
}
