/// <summary>
/// Extension methods turn dictionaries, lists, queues and hashtables into one-line strings for
/// logging. The generic dictionary is serialized as JSON through JsonFx, while the other three are
/// built by hand, with each element padded by spaces inside braces. Null inputs to the hand-built
/// versions and serializer failures are reported twice through zalleZo.Error, once as a tag and
/// message and once as an exception, and yield an empty string.
/// </summary>
public static class LogUtils
{
    public static string ToPrettyString<TKey,TValue>(this System.Collections.Generic.IDictionary<TKey,TValue> dict)
    {
        // Any exception from Serialize is caught here, so the caller gets an empty string. The
        // null check below only runs after such a throw.
        try {
            return Pathfinding.Serialization.JsonFx.JsonWriter.Serialize(dict);
        } catch (System.Exception ex) {
            if (dict != null) {
                zalleZo.Error("LogUtils -> ToPrettyString", "Serialize error: " + dict.GetType());
                zalleZo.Error(new System.Exception("Serialize error: " + dict.GetType()));
            } else {
                zalleZo.Error("LogUtils -> ToPrettyString", "Serialize error: dict is null");
                zalleZo.Error(new System.Exception("Serialize error: dict is null. Exception: " + ex));
            }
            
        }
        
        // Reached only after the catch, since a successful Serialize returns early.
        return string.Empty;
    }

    public static string ToPrettyString<T>(this System.Collections.Generic.List<T> list)
    {
        if (list == null) {
            zalleZo.Error("LogUtils -> ToPrettyString<T>","Serialize error: list is null");
            zalleZo.Error(new System.Exception("Serialize error: list is null"));
            return string.Empty;
        }
        
        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        sb.Append("{");
        foreach(T cur in list)
        {
            // Each element is padded by one space on each side, so a list of 1 and 2 gives "{ 1  2
            // }" and an empty list gives "{}".
            sb.Append(string.Format(" {0} ", cur));
        }
        sb.Append("}");
        
        return sb.ToString();
    }

    public static string ToPrettyString<T>(this System.Collections.Generic.Queue<T> list)
    {
        if (list == null) {
            zalleZo.Error("LogUtils -> ToPrettyString<T>", "Serialize error: queue is null");
            zalleZo.Error(new System.Exception("Serialize error: queue is null"));
            return string.Empty;
        }
        
        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        sb.Append("{");
        foreach(T cur in list)
        {
            sb.Append(string.Format(" {0} ", cur));
        }
        sb.Append("}");
        
        return sb.ToString();
    }

    public static string ToPrettyString( this System.Collections.Hashtable table )
    {
        if (table == null) {
            zalleZo.Error("LogUtils -> ToPrettyString", "Serialize error: table is null");
            zalleZo.Error(new System.Exception("Serialize error: table is null"));
            return string.Empty;
        }
        
        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        sb.Append("{");
        // Pairs come out in the Hashtable's enumeration order, which need not match insertion
        // order.
        foreach(System.Collections.DictionaryEntry cur in table)
        {
            sb.Append(string.Format(" {0}={1} ", cur.Key, cur.Value));
        }
        sb.Append("}");
        
        return sb.ToString();
    }
}
