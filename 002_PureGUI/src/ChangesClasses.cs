/*
 * Records a changed integer field, identified by class, object and name, together with its new and
 * previous value; Changes is a plain list of such records. Equality and hashing use only the three
 * identifying strings, so two records for the same field with different values compare equal.
 */
using System.Collections.Generic;

public class ChangeValue
{
    public ChangeValue(string objClass, string obj, string name, int val, int old_value)
    {
        Class = objClass;
        Object = obj;
        Name = name;
        Value = val;
        OldValue = old_value;
    }

    public string Class { get; private set; }
    public string Object { get; private set; }
    public string Name { get; private set; }

    public int Value { get; set; }
    public int OldValue { get; set; }

    /// <summary>
    /// Value and OldValue are left out, so Contains or IndexOf on a Changes list finds the existing
    /// entry for a field whatever values it holds.
    /// </summary>
    public override bool Equals(object obj)
    {
        ChangeValue other = obj as ChangeValue;

        if (other == null)
        {
            return false;
        }

        return Class == other.Class && Object == other.Object && Name == other.Name;
    }

    public override int GetHashCode()
    {
        return Class.GetHashCode() ^ Object.GetHashCode() ^ Name.GetHashCode();
    }

    public bool Equals(ChangeValue other)
    {
        if (other == null)
        {
            return false;
        }

        return Class == other.Class && Object == other.Object && Name == other.Name;
    }

    public override string ToString()
    {
        return string.Format("[ChangeValue: Class={0}, Object={1}, Name={2}, Value={3}, OldValue={4}]", Class, Object, Name, Value, OldValue);
    }
}

public class Changes : List<ChangeValue>
{
}
