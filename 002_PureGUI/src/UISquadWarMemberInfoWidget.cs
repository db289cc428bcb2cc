/*
 * Fills one squad-war member row. The local user's row is selected and its menu button hidden.
 * Members no longer in the squad are grayed out. The row shows rank, level, name, an online
 * indicator and a role label for commanders, sergeants or those out of the squad. New stars from
 * both attacks are summed into one counter. While the local squad's war state counts as active or
 * results, two attack slots show either the opponent, damage and stars, or a numbered not-used
 * text. Opponent names are looked up in the local squad info by uid.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UISquadWarMemberInfoWidget : UIScrollItem
{
    public FxText PositionCounter;
    public FxText LevelCounter;
    public Image LevelCounterBack;
    public FxText NameCounter;
    public FxText SquadRoleCounter;
    public GameObject AttacksGroup;
    public FxText EnemyName1Attack;
    public FxText Damage1Attack;
    public FxText NotUsed1Attack;
    public UIMaskableGraphicAnimator Stars1Attack;
    public FxText EnemyName2Attack;
    public FxText Damage2Attack;
    public FxText NotUsed2Attack;
    public UIMaskableGraphicAnimator Stars2Attack;
    public GameObject NewStarsGroup;
    public FxText NewStarsCounter;
    public Image Selection;
    public Image OnlineStatusIndicator;
    public string StatusIndicatorOnlineId;
    public string StatusIndicatorOfflineId;
    public FX_Btn MenuButton;

    private bool _selected;
    public FxFontStyle CommanderFontStyle;
    public FxFontStyle SergeantFontStyle;
    /// <summary>
    /// Starts false, so a first refresh of an in-squad member does no gray-scale work.
    /// </summary>
    private bool _previousGrayValue;


    public bool Selected
    {
        set
        {
            this._selected = value;
            // SetActive runs on every set, even when the state is unchanged.
            this.Selection.gameObject.SetActive(this._selected);
        }
        get
        {
            return this._selected;
        }
    }

    protected override void Refresh(IScrollItemData scrollData)
    {
        base.Refresh(scrollData);
        SyncData.SquadWarMember squadWarMember = scrollData as SyncData.SquadWarMember;
        if (squadWarMember == null)
            return;
        // The row belongs to the local user when the uids match.
        this.Selected = squadWarMember.uid == MonoSingleton<UserInfo>.Get().uniqueIdentifier;
        this.MenuButton.gameObject.SetActive(!this.Selected);
        // Members who left the squad are shown gray.
        this.SetWidgetGrayScale(!squadWarMember.in_squad);
        this.PositionCounter.text = TextHelper.ToDigitNumber(squadWarMember.member_rank);
        this.LevelCounter.text = TextHelper.ToDigitNumber(squadWarMember.level);
        this.NameCounter.text = squadWarMember.name;
        // The member's IsEnemy result is passed to the accessor; a missing attack counts as zero
        // new stars.
        SyncData.SquadWarAttack squadWarAttack1 = squadWarMember.GetFirstAtack(squadWarMember.IsEnemy());
        int stars1 = squadWarAttack1 != null ? squadWarAttack1.GetAttackNewStars() : 0;
        SyncData.SquadWarAttack squadWarAttack2 = squadWarMember.GetSecondAtack(squadWarMember.IsEnemy());
        int stars2 = squadWarAttack2 != null ? squadWarAttack2.GetAttackNewStars() : 0;
        // Sums both attacks, for example 2 and 1 new stars show 3.
        this.NewStarsCounter.text = TextHelper.ToDigitNumber(stars1 + stars2);
        // A status with no value hides the indicator entirely.
        bool flag1 = squadWarMember.online_status.HasValue;
        this.OnlineStatusIndicator.gameObject.SetActive(flag1);
        // The online sprite is used only when a status exists and is true; otherwise the offline
        // sprite is set.
        FormUtility.SetImageFromAtlas(this.OnlineStatusIndicator, !flag1 || !(bool) squadWarMember.online_status ? this.StatusIndicatorOfflineId : this.StatusIndicatorOnlineId, true, false);
        SquadMemberRole role = (SquadMemberRole) squadWarMember.type;
        this.SquadRoleCounter.text = squadWarMember.in_squad ? L10N.GetLocalizedEnumTypeValueSquadMemberRole(role) : GlobalConstants.DialogStrings.NotInSquadText;
        // Plain members who are still in the squad get no role label.
        this.SquadRoleCounter.gameObject.SetActive(role == SquadMemberRole.commander || role == SquadMemberRole.sergeant || !squadWarMember.in_squad);
        // Without local squad info, state 0 is used in place of the war state.
        SyncData.SquadWarState warState = (SyncData.SquadWarState) (ClassSingleton<LibModel>.Get().OurSquadBasicInfo != null ? (int) ClassSingleton<LibModel>.Get().OurSquadBasicInfo.squad_war_state : 0);
        bool flag2 = SyncData.WarStateIsActiveOrResults(warState);
        this.AttacksGroup.SetActive(flag2);
        this.NewStarsGroup.SetActive(flag2);
        if (flag2)
        {
            // A slot counts as used when its opponent uid is non-empty; otherwise its not-used
            // text shows, numbered 1 or 2.
            bool state1 = !string.IsNullOrEmpty(squadWarMember.opponent_1_uid);
            bool state2 = !string.IsNullOrEmpty(squadWarMember.opponent_2_uid);
            this.Stars1Attack.gameObject.SetActive(state1);
            this.Stars2Attack.gameObject.SetActive(state2);
            this.NotUsed1Attack.text = string.Format(GlobalConstants.FormSquadsWarInfoConstants.AttackFormatNotUsed, (object) 1);
            this.NotUsed2Attack.text = string.Format(GlobalConstants.FormSquadsWarInfoConstants.AttackFormatNotUsed, (object) 2);
            this.NotUsed1Attack.gameObject.SetActive(!state1);
            this.NotUsed2Attack.gameObject.SetActive(!state2);
            if (!string.IsNullOrEmpty(squadWarMember.opponent_1_uid))
            {
                // The name stays blank when squad info is missing or no opponent has that uid.
                SyncData.SquadWarMember squadWarMember1 = ClassSingleton<LibModel>.Get().OurSquadInfo == null ? 
                    null : ClassSingleton<LibModel>.Get().OurSquadInfo.GetOpponentByUid(squadWarMember.opponent_1_uid);
                this.EnemyName1Attack.text = squadWarMember1 == null ? string.Empty : squadWarMember1.name;
                this.Damage1Attack.text = string.Format("{0}%", (object)squadWarMember.opponent_1_dmg_percent);
                // The new-star count comes from the first attack fetched above, not from the
                // slot's own fields.
                this.Stars1Attack.ShowObjectsWithoutAnimations(squadWarMember.opponent_1_stars, stars1, false);
            }
            if (!string.IsNullOrEmpty(squadWarMember.opponent_2_uid))
            {
                SyncData.SquadWarMember squadWarMember1 = ClassSingleton<LibModel>.Get().OurSquadInfo == null ? 
                    null : ClassSingleton<LibModel>.Get().OurSquadInfo.GetOpponentByUid(squadWarMember.opponent_2_uid);
                this.EnemyName2Attack.text = squadWarMember1 == null ? string.Empty : squadWarMember1.name;
                this.Damage2Attack.text = string.Format("{0}%", (object) squadWarMember.opponent_2_dmg_percent);
                this.Stars2Attack.ShowObjectsWithoutAnimations(squadWarMember.opponent_2_stars, stars2, false);
            }
        }
        this.ControlBackgroundStyle();
        this.ControlSquadRole(role);
    }

    private void ControlSquadRole(SquadMemberRole role)
    {
        switch (role)
        {
            case SquadMemberRole.commander:
                // Unity's object test: a null or destroyed style leaves the current font as it is.
                // Other roles leave the font unchanged.
                if ((bool) (UnityEngine.Object) this.CommanderFontStyle)
                {
                    this.SquadRoleCounter.FxFontStyle = this.CommanderFontStyle;
                    break;
                }
                break;
            case SquadMemberRole.sergeant:
                if ((bool) (UnityEngine.Object) this.SergeantFontStyle)
                {
                    this.SquadRoleCounter.FxFontStyle = this.SergeantFontStyle;
                    break;
                }
                break;
        }
    }

    private void SetWidgetGrayScale(bool gray)
    {
        // An unchanged value skips collecting the components.
        if (this._previousGrayValue == gray)
            return;
        this._previousGrayValue = gray;
        List<UIBehaviour> uiBehaviourList = new List<UIBehaviour>();
        uiBehaviourList.AddRange((IEnumerable<UIBehaviour>) this.GetComponents<UIBehaviour>());
        // Together the two lists cover this object and all of its descendants.
        uiBehaviourList.AddRange((IEnumerable<UIBehaviour>) this.GetComponentsInChildren<UIBehaviour>());
        foreach (UIBehaviour uiBehaviour in uiBehaviourList)
            uiBehaviour.SetGrayScale(gray);
    }

    private void ControlBackgroundStyle()
    {
    }
}
