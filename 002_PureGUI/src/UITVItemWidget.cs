/*
 * Fills one row of a battle-replay list from a SyncData.TVAttack. Refresh casts the data, writes
 * names, counters, badges, wall stats and hero icons, then draws the current page of deployed
 * units. The unit list is built once from attack_info and cached on the data object, and
 * current_page is stored there too. So the arrow handlers only change that page number and call
 * RefreshLostItems again. Clicks go up the hierarchy with SendMessageUpwards, carrying either the
 * attack data or the widget itself.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UITVItemWidget : UIScrollItem 
{
    public FxText timeText;
    public FxText shareButtonText;
    public FxText replayButtonText;
    public FxText sharedText;
    public FxText sharedCounter;
    public FxText viewsText;
    public FxText viewsCounter;
    public UIBadgeWidget attackerBadge;
    public UIBadgeWidget defenderBadge;
    public FxText attackerName;
    public FxText defenderName;
    public FxText attackerWithBadgeName;
    public FxText defenderWithBadgeName;
    public FxText attackerSquadName;
    public FxText defenderSquadName;
    public FxText attackerSquadLevelCounter;
    public FxText defendersquadLevelCounter;
    public FxText viewedText;
    public FxText newText;
    public FxText topRankAttakerText;
    public FxText topRankDefenderText;
    public FxText topRankAttackerCounter;
    public FxText topRankDefenderCounter;
    public FxText attackerFameText;
    public FxText defenderFameText;
    public GameObject leftScrollButton;
    public GameObject rightScrollButton;
    /// <summary>
    /// Hero slots, filled index by index in Refresh; the data's hero array must not be longer than
    /// this list.
    /// </summary>
    public List<UITVHeroItem> heroes;
    public FxText ccCounter;
    public FxText wallsPct;
    public GameObject attackerBadgeGroup;
    public GameObject defenderBadgeGroup;
    public UILostUnitWidget lostUnitWidget;
    public HorizontalLayoutGroup lostUnitsLayout;
    /// <summary>
    /// Slots for one page of deployed units; their Count is the page size used by the paging math
    /// in RefreshLostItems.
    /// </summary>
    public List<UILostUnitWidget> units;
    /// <summary>
    /// Identifiers handed to EnableLogicalGroup and DisableLogicalGroup to show or hide each side's
    /// rank block.
    /// </summary>
    public string AttackerTopRankGroupId;
    public string DefenderTopRankGroupId;

    /// <summary>
    /// Data from the latest Refresh; the button handlers read and change it, so they assume Refresh
    /// has already run.
    /// </summary>
    private SyncData.TVAttack _attack;

    protected override void OnEnable()
    {
        base.OnEnable();

        // Static labels are set on each enable, while per-item values are written in Refresh.
        newText.text = GlobalConstants.FormTVConstants.NewText;
        viewedText.text = GlobalConstants.FormTVConstants.ViewedText;
        sharedText.text = GlobalConstants.FormTVConstants.SharedText;
        viewsText.text = GlobalConstants.FormTVConstants.ViewsText;
        topRankAttakerText.text = GlobalConstants.FormTVConstants.RankedText;
        topRankDefenderText.text = GlobalConstants.FormTVConstants.RankedText;
    }

    protected override void Refresh(IScrollItemData data)
    {   
        base.Refresh(data);

        // Refresh expects a TVAttack; any other data yields null here.
        _attack = data as SyncData.TVAttack;

        // Age of the battle in seconds, server clock minus start time: a start at 1800 read at
        // 5400 gives 3600.
        int howOld = MonoSingleton<SyncQueue>.get.serverTimeSec - _attack.battle_started_at;


        timeText.text = FormUtility.FormatSeconds(howOld, true, shortTimeNames: true);

        attackerName.text = _attack.attacker_name;
        attackerWithBadgeName.text = _attack.attacker_name;
        defenderName.text = _attack.defender_name;
        defenderWithBadgeName.text = _attack.defender_name;
        attackerSquadName.text = _attack.attacker_squad_name;
        defenderSquadName.text = _attack.defender_squad_name;
        attackerSquadLevelCounter.text = _attack.attacker_squad_lvl.ToString();
        defendersquadLevelCounter.text = _attack.defender_squad_lvl.ToString();
        sharedCounter.text = _attack.sharing_count.ToString();

        // A squad id of 0 means no squad, so only the plain name label shows; otherwise the badge
        // group shows in its place.
        attackerName.gameObject.SetActive(_attack.attacker_squad_id == 0);
        defenderName.gameObject.SetActive(_attack.defender_squad_id == 0);

        attackerBadgeGroup.SetActive(_attack.attacker_squad_id != 0);
        defenderBadgeGroup.SetActive(_attack.defender_squad_id != 0);

        newText.gameObject.SetActive(_attack.new_attack);
        // The viewed tag appears only when the item is not also new, so at most one of the two
        // tags shows.
        viewedText.gameObject.SetActive(_attack.viewed && !_attack.new_attack);
        viewsCounter.text = _attack.view_count.ToString();

        shareButtonText.text = GlobalConstants.FormTVConstants.ShareText;
        replayButtonText.text = GlobalConstants.FormTVConstants.WatchText;

        topRankAttackerCounter.text = _attack.top_rank_attacker.ToString();
        topRankDefenderCounter.text = _attack.top_rank_defender.ToString();
        attackerFameText.text = string.Format("{0}", _attack.attacker_fame);
        defenderFameText.text = string.Format("{0}", _attack.defender_fame);
        ccCounter.text = string.Format(GlobalConstants.FormBaseEditorConstants.LevShot, _attack.defender_cc_level);
        // Integer division floors before FloorToInt: 7 of 9 walls gives 700 / 9 = 77. With no
        // walls the percent is 0 instead of dividing by zero.
        var wallsPercent = _attack.walls_total_cnt != 0 ? Mathf.FloorToInt(100 * _attack.walls_main_lvl_cnt / _attack.walls_total_cnt) : 0;
        
        var wallSleveConf = LibProcessor.GetConfigItemByCode(_attack.walls_main_lvl); // getting obstacle config for wall by code        
        // Level falls back to 1 both when no config matches the code and when the config has no
        // level entry.
        var wallLevel = wallSleveConf != null ? (int) wallSleveConf.GetValueOrDefault("level", 1) : 1;

        wallsPct.text = string.Format(GlobalConstants.FormBaseEditorConstants.LevShot, wallLevel) + string.Format(" ({0}%)", wallsPercent); 

        if ( _attack.attacker_squad_id != 0 )
        {
            attackerBadge.InitWithBadge(_attack.attacker_squad_badge);
            attackerBadge.SetScale(ConfigConstants.badge_scroll_scale);
        }

        if (_attack.defender_squad_id != 0)
        {
            defenderBadge.InitWithBadge(_attack.defender_squad_badge);
            defenderBadge.SetScale(ConfigConstants.badge_scroll_scale);
        }

        // Built only while the cached list is null, so later refreshes of the same data reuse it.
        if (_attack.deployed_units==null)
        {
            _attack.deployed_units = new List<IScrollItemData>();

            if (_attack.attack_info != null && _attack.attack_info.Count > 0)
            {
                foreach (var info in _attack.attack_info)
                {
                    // Keys must parse as int or int.Parse throws. The destroyed count is -1 when
                    // there is no destroyed table at all, and 0 when this key has no entry in it.
                    var item = DeployedUnits.GetItem(int.Parse(info.Key), info.Value, _attack.attack_info_destroyed == null ? 
                                                                                      -1 : 
                                                                                      _attack.attack_info_destroyed.GetValueOrDefault(info.Key, 0));
                    // Entries GetItem can't resolve are dropped, so this list can be shorter than
                    // attack_info.
                    if (item == null)
                        continue;

                    _attack.deployed_units.Add(item);
                }
            }
        }


        // Hide every slot first so slots past the hero count stay hidden.
        foreach (var item in heroes)
            item.gameObject.SetActive(false);

        for (int i = 0; i < _attack.heroes.Length; i++)
        {
            Dictionary<string, object> herodata = LibProcessor.GetConfigAllUnitsByCode(_attack.heroes[i]);
            if (herodata == null)
                return;
            
            int classId = (int)herodata.GetValueOrDefault("class_id", 0);
            // The class id picks the icon through the heroplace mapping; ids absent from the
            // mapping are used unchanged.
            int heroplaceId = GlobalConstants.HeroesToHeroplace.Mapping.GetValueOrDefault(classId, classId);
            int heroLevel = (int)herodata.GetValueOrDefault("level", 1);
            
            var hero = heroes[i];

            hero.gameObject.SetActive(true);
            hero.RefreshBase(new TVHeroData{icon_id = heroplaceId, level = heroLevel});
        }

        ControlTopRankGroupsActivity();
        RefreshLostItems();
    }

    /// <summary>
    /// A rank of 0 counts as unranked and hides that side's rank group; any other value shows it.
    /// </summary>
    private void ControlTopRankGroupsActivity()
    {
        if (_attack.top_rank_attacker == 0)
        {
            DisableLogicalGroup(AttackerTopRankGroupId);
        }
        else
        {
            EnableLogicalGroup(AttackerTopRankGroupId);
        }

        if (_attack.top_rank_defender == 0)
        {
            DisableLogicalGroup(DefenderTopRankGroupId);
        }
        else
        {
            EnableLogicalGroup(DefenderTopRankGroupId);
        }
    }

    private void RefreshLostItems()
    {
        // Pages are rounded up: 10 units over 4 slots gives ceil(2.5) = 3. The right arrow shows
        // only below the last page, and the left one from page 2 on.
        int totalPages = _attack.deployed_units.Count <= 0 ? 0 : Mathf.CeilToInt(_attack.deployed_units.Count / (float)units.Count);
        rightScrollButton.SetActive(totalPages > 1 && _attack.current_page < totalPages);
        leftScrollButton.SetActive(_attack.current_page > 1);

        int infoCount = _attack.attack_info != null ? _attack.attack_info.Count : 0;
        // Page size is the slot count, capped by the number of attack_info entries rather than by
        // the deployed list.
        var currentPageCount = units.Count >= infoCount ? infoCount : units.Count;

        // Units are read through the base ScrollItemData, while the page number comes from
        // _attack.
        var attack = ScrollItemData as SyncData.TVAttack;
        if (attack != null && attack.deployed_units != null)
        {
            // Sorted in place on each redraw, which needs comparable items; List.Sort throws
            // InvalidOperationException otherwise.
            attack.deployed_units.Sort();
            // With 10 units and page size 4, page 3 gets min(4, 10 − 8) = 2 units of its own. The
            // other 2 slots are filled by starting max(0, 8 − 2) = 6 and showing items 6–9, so the
            // last page is topped up with page 2's final items instead of leaving slots empty.
            int previousPageCount = Mathf.Min(currentPageCount, attack.deployed_units.Count - (_attack.current_page - 1) * currentPageCount);
            int numberOfUsedPreviousPageIndexes = currentPageCount - previousPageCount;

            int startIdxValue = Mathf.Max(0, ((_attack.current_page - 1) * currentPageCount) - numberOfUsedPreviousPageIndexes);

            int endValue = startIdxValue + Mathf.Min(attack.deployed_units.Count, currentPageCount) - 1;
            int k = 0;
            for (int i = startIdxValue; i <= endValue; i++)
            {
                var item = attack.deployed_units[i];

                units[k].RefreshBase(item);
                units[k++].gameObject.SetActive(true);
            }

            // Slots not filled on this page are hidden.
            for (int i = k; i < units.Count; i++)
            {
                units[i].gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Passes the attack data to whichever object up the hierarchy handles OnReplay.
    /// </summary>
    public void OnReplayClicked()
    {
        SendMessageUpwards("OnReplay", _attack);
    }

    public void OnShareClicked()
    {
        SendMessageUpwards("OnShare", _attack);
    }

    public void OnAttackerMenu()
    {
        // The menu handlers receive the widget itself, not the attack data.
        SendMessageUpwards("OnAttackerMenuHandler", this);
    }

    public void OnDefenderMenu()
    {
        SendMessageUpwards("OnDefenderMenuHandler", this);
    }

    public void LeftButtonClicked()
    {
        // Bounds come only from arrow visibility: RefreshLostItems hides the left arrow on page 1
        // and the right arrow on the last page.
        _attack.current_page -= 1;
        RefreshLostItems();
    }

    public void RightButtonClicked()
    {
        _attack.current_page += 1;
        RefreshLostItems();
    }
}
