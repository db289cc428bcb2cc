/*
 * Holds the icon id and level of one hero entry in a scroll list.
 */
using UnityEngine;

public class TVHeroData : IScrollItemData
{
    public int icon_id;
    public int level;

    public string Name
    {
        get
        {
            return string.Empty;
        }
    }
}
