/*
 * Holds one scroll-list entry: display fields plus a list of the MapObjects it covers, seeded with
 * the single object given to the constructor. Seen through IScrollItemData, its Name is null,
 * unlike the public Name field. A static icon pool is shared by all instances, and ClearIconsPool
 * destroys every queued GameObject before emptying the pool.
 */
using System.Collections.Generic;
using UnityEngine;

public class EditObjectData : IScrollItemData
{
    public List<MapObject> Objects = new List<MapObject>();

    public int Level;
    public string IconPath;
    public int Code;
    public int ClassId;
    public string Name;
    public string Tag;
    public EditWidgetState State;
    public string SortAttribute;

    public EditObjectData(MapObject obj, int code, int classId, string iconPath, int level, string name, string tag, EditWidgetState state, string sortAttribute)
    {
        Objects.Add(obj);
        Code = code;
        ClassId = classId;
        IconPath = iconPath;
        Level = level;
        Name = name;
        Tag = tag;
        State = state;
        SortAttribute = sortAttribute;
    }

    string IScrollItemData.Name { get { return null; } }
    public static void ClearIconsPool()
    {
        foreach (var pair in IconsPool)
            while (pair.Value.Count > 0)
                Object.Destroy(pair.Value.Dequeue());

        IconsPool.Clear();
    }

    public static Dictionary<string, Queue<GameObject>> IconsPool = new Dictionary<string, Queue<GameObject>>();
}
