/*
 * Describes one statistics event: grouping strings, an integer value, extra data, delivery flags,
 * a creation timestamp and optional parameters. The single-flag constructor wraps the flag in a
 * list and forwards to the main constructor. The main constructor falls back to the COLLECT flag
 * when no flags are given and stamps the current UNIX time. EqualEvent compares every field except
 * value, ts and parameters, and treats the flags as unordered.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class Stat
{
    public string section;
    public string type;
    public string subtype;
    public string name;
    public int value;
    public string data;
    public StatFlag[] flags;
    public int ts;
    public Dictionary<string, object> parameters;

    /// <summary>
    /// A null flag is passed on as a null list, which the main constructor replaces with the
    /// COLLECT default.
    /// </summary>
    public Stat(string section, string type, string subtype, string name, int value, string data, StatFlag flag)
        : this(section, type, subtype, name, value, data, flag != null ? new List<StatFlag>() { flag } : null)
    {
    }

    public Stat(string section, string type, string subtype, string name, int value, string data = "", List<StatFlag> flags = null)
    {
        this.section = section;
        this.type = type;
        this.subtype = subtype;
        this.name = name;
        this.value = value;
        this.data = data;
        // Only null falls back to COLLECT; an empty list stays an empty array.
        this.flags = (flags ?? new List<StatFlag>() { StatFlag.COLLECT }).ToArray();
        this.ts = DateTimeUtils.GetCurrentUNIXTimestamp();
    }

    /// <summary>
    /// Сравнивает section, type, subtype, name, data и flags
    /// </summary>
    public bool EqualEvent(Stat other)
    {
        return section == other.section
            && type == other.type
            && subtype == other.subtype
            && name == other.name
            && data == other.data
            && flags.OrderBy(f => f.ToString()).SequenceEqual(other.flags.OrderBy(f => f.ToString()));
    }

    public override string ToString()
    {
        return string.Format("[Stat: section={0}, type={1}, subtype={2}, name={3}, value={4}, data={5}, flags={6}]", section, type, subtype, name, value, data, flags);
    }
}
