/*
 * Shows one squad-war attack row: attacker and defender names, a win or loss label, damage
 * percent, stars, a replay button label and both squad badges. The label's colour depends on
 * whether the local squad attacked. The last stars and badges drawn are cached, so repeated
 * refreshes with the same values skip redrawing. The int.MinValue start values make the first star
 * update always draw.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UISquadWarEventsItemWidget : UIScrollItem
{
    public GameObject Container;
    public GameObject BackgroundsGroup;
    public Image SelectedBackground;
    public UIBadgeWidget SquadIconLeft;
    public UIBadgeWidget SquadIconRight;
    public UIMaskableGraphicAnimator StarsAnimator;
    public FxText StarsAnimatorLabelText;
    public FxText BattleResultLabel;
    public FxText PlayerNameLeft;
    public FxText SquadNameLeft;
    public FxText PlayerNameRight;
    public FxText SquadNameRight;
    public FX_Btn ReplayButton;
    public FxFontStyle SquadWarBattleResultGreen;
    public FxFontStyle SquadWarBattleResultOrange;
    private bool _selected;
    /// <summary>
    /// Sentinels that no real star count matches, so the first UpdateStars call never takes the
    /// skip path.
    /// </summary>
    private int _newStars = int.MinValue;
    private int _stars = int.MinValue;
    /// <summary>
    /// The badges last drawn, compared on the next refresh to skip reinitialising.
    /// </summary>
    private SyncData.Badge _previousLeftSquadBadge;
    private SyncData.Badge _previousRightSquadBadge;

    public bool Selected
    {
        set
        {
            this._selected = value;
            // _selected is always stored, but the GameObject is touched only when its active state
            // differs.
            if (this.SelectedBackground.gameObject.activeSelf == value)
                return;
            this.SelectedBackground.gameObject.SetActive(value);
        }
        get
        {
            return this._selected;
        }
    }

    protected override void Refresh(IScrollItemData idata)
    {
        base.Refresh(idata);
        SyncData.SquadWarAttack squadWarAttack = idata as SyncData.SquadWarAttack;
        if (squadWarAttack == null)
            return;
        // True only when the local squad info exists and its id equals the attacker's squad id.
        bool flag = ClassSingleton<LibModel>.Get().OurSquadBasicInfo != null && ClassSingleton<LibModel>.Get().OurSquadBasicInfo.id == squadWarAttack.attacker_squad_id;
        // Green when the result favours the local squad: as attacker, one or more stars;
        // otherwise, zero stars, for example a failed attack on us.
        bool hasToBeOurStyle = !flag ? squadWarAttack.stars == 0 : squadWarAttack.stars > 0;
        this.PlayerNameLeft.text = squadWarAttack.attacker_name;
        this.SquadNameLeft.text = squadWarAttack.attacker_squad_name;
        this.PlayerNameRight.text = squadWarAttack.defender_name;
        this.SquadNameRight.text = squadWarAttack.defender_squad_name;
        // The label states the attacker's result: any star at all counts as Win.
        this.BattleResultLabel.text = squadWarAttack.stars <= 0 ? GlobalConstants.DialogStrings.Lost : GlobalConstants.DialogStrings.Win;
        this.BattleResultLabel.FxFontStyle = !hasToBeOurStyle ? this.SquadWarBattleResultOrange : this.SquadWarBattleResultGreen;
        this.StarsAnimatorLabelText.text = string.Format("{0}%", (object) squadWarAttack.damage_percent);
        this.UpdateStars(squadWarAttack.stars, squadWarAttack.GetAttackNewStars());
        this.ReplayButton.FxTextProp.text = GlobalConstants.FormScanAndHistoryConstants.ReplayButtonText;
        this.UpdateLeftSquadBadge(squadWarAttack.attacker_squad_badge);
        this.UpdateRightSquadBadge(squadWarAttack.defender_squad_badge);
        this.ControlBackgroundStyle();
    }

    private void UpdateLeftSquadBadge(SyncData.Badge badge)
    {
        // Skips only when both badges are non-null and equal; a null badge always reinitialises
        // the icon.
        if (this._previousLeftSquadBadge != null && badge != null && this._previousLeftSquadBadge.Equals(badge))
            return;
        this.SquadIconLeft.InitWithBadge(badge);
        this.SquadIconLeft.SetScale(ConfigConstants.badge_scroll_scale);
        this._previousLeftSquadBadge = badge;
    }

    private void UpdateRightSquadBadge(SyncData.Badge badge)
    {
        if (this._previousRightSquadBadge != null && badge != null && this._previousRightSquadBadge.Equals(badge))
            return;
        this.SquadIconRight.InitWithBadge(badge);
        this.SquadIconRight.SetScale(ConfigConstants.badge_scroll_scale);
        this._previousRightSquadBadge = badge;
    }

    private void UpdateStars(int stars, int newStars)
    {
        // Redraws only when either count differs from the cached pair.
        if (stars == this._stars && newStars == this._newStars)
            return;
        this.StarsAnimator.ShowObjectsWithoutAnimations(stars, newStars, false);
        this._stars = stars;
        this._newStars = newStars;
    }

    private void ControlBackgroundStyle()
    {
    }
}
