/*
 * Shows a hero's level through a format string and sets its icon from the atlas by icon id.
 */
using UnityEngine;
using UnityEngine.UI;

public class UITVHeroItem : UIScrollItem {
    public FxText level;
    public Image icon;

    protected override void Refresh(IScrollItemData data)
    {
        TVHeroData herodata = data as TVHeroData;

        level.text = string.Format(GlobalConstants.FormBaseEditorConstants.LevShot, herodata.level);
        FormUtility.SetImageFromAtlas(icon, herodata.icon_id.ToString());
    }
}
