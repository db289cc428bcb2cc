/*
 * Fills one row of a squad list from a SyncData.SquadInfo: badge, name, members against the
 * configured maximum, minimum fame, type, total fame and level. Refresh, called by the scroll base
 * class, keeps the data in Squad, so a parent receiving OnSquadMenu can read which squad the row
 * shows.
 */
using UnityEngine;

using SquadInfo = SyncData.SquadInfo;

// Script for controll FavoriteSquadItem prefab.
// Holds instances of UI components and defines some specific methods to controll widget's visibility and5 values.
public class UIFavoriteSquadWidget : UIScrollItem
{
    public SyncData.SquadInfo Squad;

    public UIBadgeWidget badge;

    public FxText squadNameText;

    public FxText memberText;
    public FxText memberCounterText;

    public FxText fameRequiredText;
    public FxText fameCounterText;

    public FxText typeText;
    public FxText typeSelectedText;

    public FxText fameText;

    public FxText levelText;

    //Rewrite for binding escpecific method - Refresh(IScrollItemData);
    protected override void Refresh(IScrollItemData data)
    {
        base.Refresh(data);

        // Data must be a SquadInfo; the lines below read it without a null check.
        Squad = data as SyncData.SquadInfo;

        badge.InitWithBadge(Squad.badge);

        squadNameText.text = Squad.name;

        memberText.text = GlobalConstants.FormSquadControlConstants.SquadInfoTitlesMembers;
        // Example: 12 members with a configured maximum of 30 shows 12/30, each side passed
        // through ToDigitNumber.
        memberCounterText.text = string.Format("{0}/{1}",
            TextHelper.ToDigitNumber(Squad.members_count),
            TextHelper.ToDigitNumber(ConfigConstants.squad_max_members));


        fameRequiredText.text = GlobalConstants.FormSquadControlConstants.SquadMinFameLable;
        fameCounterText.text = TextHelper.ToDigitNumber(Squad.min_fame);

        typeText.text = GlobalConstants.FormSquadControlConstants.SquadInfoTitlesType;

        // Squad.type is stored as a number and cast to SquadType for the localized name.
        SquadType type = (SquadType)Squad.type;
        typeSelectedText.text = L10N.GetLocalizedEnumTypeValueSquadType(type);

        fameText.text = TextHelper.ToDigitNumber(Squad.total_fame);

        levelText.text = TextHelper.ToDigitNumber(Squad.lvl);
    }

    public void OnMenuButton()
    {
        // Calls OnSquadMenu on this object and its ancestors, passing this widget.
        SendMessageUpwards("OnSquadMenu", this);
    }
}
