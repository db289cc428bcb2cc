/*
 * Sends "collect_graves" with a copy of the given map made of a new dictionary and new lists, so
 * later additions or removals in the caller's dictionary or lists leave the request unchanged.
 */
using System.Collections.Generic;

public class CollectGravesAction : ActionBase
{
    public CollectGravesAction(Dictionary<string, List<Int2>> graves) : base(40101, -1, 1, 0)
    {
        Dictionary<string, List<Int2>> temp = new Dictionary<string, List<Int2>>();
        foreach (var item in graves)
        {
            temp.Add(item.Key, new List<Int2>());
            foreach (var grave in item.Value)
            {
                temp[item.Key].Add(grave);
            }
        }
        AddParameter("graves", temp);
    }

    public override string ActionName { get { return "collect_graves"; } }
}
