/*
 * Drives a player header that shows one of three widget groups (city, campaign battle, PvP battle)
 * with name, level, squad, badge, fame and an experience progress circle. Callers store raw values
 * with SetupFormValues, then call UpdateWidgets, which turns them into label text and bar
 * progress. Only the mode takes effect at once, because its setter switches the groups. Each
 * LateUpdate may re-fit the clipped player name label to the gap between two marker widgets. The
 * m_firstInit flag, set again by Reset and OnDisable, decides whether the bar jumps to its value
 * or animates to it.
 */
using System.Collections.Generic;

using UnityEngine;

using PureGUI;


public class FormPlayer : PureForm
{
    public PureWidget CityModeGroupWidget;
    public PureWidget CampaignModeGroupWidget;
    public PureWidget BattleModeGroupWidget;

    public PureLORLEBEXLabelWidget LevelCounter;
    public PureLORLEBEXLabelWidget LevelCounterBattleMode;
    public PureLORLEBEXLabelWidget PlayerName;
    public PureLORLEBEXLabelWidget PlayerNameBattleMode;
    public PureLORLEBEXLabelWidget SquadNameBattleMode;
    public BadgeWidget SquadBadgeBattleMode;

    public PureLORLEBEXLabelWidget CampaignName;
    public PureLORLEBEXLabelWidget FameCounter;

    public PureWidget RightBoundMarkerWidget;
    public PureWidget LeftBoundMarkerWidget;

    public PureWidget IconFameTriggerWidget;
    public PureWidget IconLvlTriggerWidget;
    public PureWidget IconWithCircleForBadgeGroupPvPBattle;
    public PureSprite IconNoCircleForBadgePvPBattle;
    public PureProgressWidgetCircle CircleProgressBar;

    public OnClickedForPopup OnIconLvlClicked;
    public OnClickedForPopup OnIconFameClicked;

    /// <summary>
    /// Raw values cached by SetupFormValues; nothing is shown from them until UpdateWidgets or a
    /// click handler reads them.
    /// </summary>
    private int m_nextLevelExp;
    private int m_prevLevelExp;
    private int m_currentExp;
    private int m_currentLvl;
    private int m_fame;
    private SyncData.Badge m_badge;
    private string m_name;

    public enum Mode
    {
        Normal,
        CampaignBattle,
        BattlePVP
    }
    private Mode _currentMode;

    /// <summary>
    /// The setter switches the three group widgets right away, so the visible group always follows
    /// the last mode assigned here.
    /// </summary>
    public Mode CurrentMode
    {
        get { return _currentMode; }
        private set {
            _currentMode = value;
            SetupCurrentMode(_currentMode);
        }
    }
    /// <summary>
    /// The displayed name, which may be the NoNameText fallback, as opposed to m_name, which holds
    /// the raw input; the setter writes the same text into all three name labels.
    /// </summary>
    public string Name
    {
        get { return _name; }
        private set {
            _name = value;
            PlayerName.Text = _name;
            PlayerNameBattleMode.Text = _name;
            CampaignName.Text = _name;
        }
    }
    public string SquadName
    {
        get { return _squadName; }
        private set {
            _squadName = value;
            SquadNameBattleMode.Text = _squadName;
        }
    }
    /// <summary>
    /// Holds the already formatted level text and mirrors it into the city and battle level labels.
    /// </summary>
    public string Level
    {
        get { return _level; }
        private set {
            _level = value;
            LevelCounter.Text = _level;
            LevelCounterBattleMode.Text = _level;
        }
    }

    public bool ToDigitNumber = true;

    private string m_squad_name = string.Empty;
    private string _name        = string.Empty;
    private string _squadName   = string.Empty;
    private string _level       = string.Empty;

    /// <summary>
    /// Last fraction given to the progress circle. A new fraction below it is treated as a wrap
    /// past a level boundary.
    /// </summary>
    private float m_lastValue = 1.0f;
    private bool m_firstInit = true;

    /// <summary>
    /// Seeds the size and marker cache, but _initedPlayerNameWidth stays false, so the first
    /// LateUpdate still fits the name label once.
    /// </summary>
    private void Awake()
    {
        IconLvlTriggerWidget.Clicked += IconLvlClicked;
        IconFameTriggerWidget.Clicked += IconFameSpriteClicked;

        _lastScreenWidth = Screen.width;
        _lastScreenHeight = Screen.height;
        _lastLeftMarkerPosition = LeftBoundMarkerWidget.transform.position.x;
    }

    private void LateUpdate()
    {
        DynamicControlPlayerNameWidgetWidth();
    }

    private void SetupCurrentMode(Mode mode)
    {
        switch (mode)
        {
            case Mode.Normal:
                CityModeGroupWidget.Active = true;
                CampaignModeGroupWidget.Active = false;
                BattleModeGroupWidget.Active = false;
                break;
            case Mode.CampaignBattle:
                CityModeGroupWidget.Active = false;
                CampaignModeGroupWidget.Active = true;
                BattleModeGroupWidget.Active = false;
                break;
            case Mode.BattlePVP:
                CityModeGroupWidget.Active = false;
                CampaignModeGroupWidget.Active = false;
                BattleModeGroupWidget.Active = true;
                break;
        }
    }

    /// <summary>
    /// Fitting is skipped in campaign mode and for unclipped names. Otherwise it runs on the first
    /// call, or when the screen width, screen height or left marker x changed since the last fit. A
    /// move of the right marker alone does not trigger a refit.
    /// </summary>
    private void DynamicControlPlayerNameWidgetWidth()
    {
        if (CurrentMode == Mode.CampaignBattle)
        {
            return;
        }

        if (PlayerName.GetClipType() == TEXT_CLIP_BY_LIMIT_ENUM.NONE)
        {
            return;
        }

        if (_initedPlayerNameWidth && _lastScreenWidth == Screen.width && _lastScreenHeight == Screen.height)
        {
            if (_lastLeftMarkerPosition == LeftBoundMarkerWidget.transform.position.x)
            {
                return;
            }
        }
        _initedPlayerNameWidth = true;
        _lastScreenWidth = Screen.width;
        _lastScreenHeight = Screen.height;
        _lastLeftMarkerPosition = LeftBoundMarkerWidget.transform.position.x;

        SetupPlayerNameWidthAndPosition();
    }

    private bool _initedPlayerNameWidth;
    private int _lastScreenWidth;
    private int _lastScreenHeight;
    private float _lastLeftMarkerPosition;

    /// <summary>
    /// Sets the name label width to the x distance between the markers and shifts X by half the
    /// growth. With markers at 100 and 400 and a label 200 wide, the width becomes 300 and X grows
    /// by 50.
    /// </summary>
    private void SetupPlayerNameWidthAndPosition()
    {
        float oldWidth = RightBoundMarkerWidget.transform.position.x - LeftBoundMarkerWidget.transform.position.x;
        float offsetX = (oldWidth - PlayerName.Transform.Width) / 2;

        PlayerName.Transform.Width = oldWidth;
        PlayerName.Transform.X += offsetX;
        PlayerName.Transform.UpdateTransform();
    }

    public void Reset()
    {
        m_firstInit = true;
    }

    /// <summary>
    /// Stores values without touching the labels, so UpdateWidgets must follow. The chosen clip
    /// type goes to both name labels; NONE also turns off the width fitting in LateUpdate.
    /// </summary>
    public void SetupFormValues(Mode in_mode,
                                int in_nextLevelExp,
                                int in_prevLevelExp,
                                int in_currentExp,
                                int in_currentLvl,
                                int in_fame,
                                string in_userName,
                                SyncData.Badge in_badge,
                                string in_squad_name,
                                bool noClipForPlayerName)
    {
        CurrentMode = in_mode;
        m_nextLevelExp = in_nextLevelExp;
        m_prevLevelExp = in_prevLevelExp;
        m_currentExp = in_currentExp;
        m_currentLvl = in_currentLvl;
        m_fame = in_fame;
        m_name = in_userName;
        m_badge = in_badge;
        m_squad_name = in_squad_name;

        TEXT_CLIP_BY_LIMIT_ENUM playerNameClip = noClipForPlayerName ? TEXT_CLIP_BY_LIMIT_ENUM.NONE : TEXT_CLIP_BY_LIMIT_ENUM.PLAYER_NAME;
        PlayerName.SetClipType(playerNameClip);
        PlayerNameBattleMode.SetClipType(playerNameClip);
    }

    public override void UpdateWidgets()
    {
        // An empty or null name is shown as NoNameText.
        Name = string.IsNullOrEmpty(m_name) ? GlobalConstants.GuiButtons.NoNameText : m_name;
        Level = ToDigitNumber ? PureTextHelper.ToDigitNumber(m_currentLvl) : m_currentLvl.ToString();
        ControlBadgeForPvPBattleMode(m_badge);
        // Null becomes an empty string, so the squad label is blank rather than null.
        SquadName = string.IsNullOrEmpty(m_squad_name) ? string.Empty : m_squad_name;

        if (CircleProgressBar != null)
        {
            float currentLevelExp = m_currentExp;
            
            // Progress inside the current level, computed in float because the numerator is a
            // float. With prev 100, next 300 and current 250, this gives 150 / 200 = 0.75. Equal
            // thresholds yield infinity or NaN instead of throwing.
            float percent = (currentLevelExp - m_prevLevelExp) / (m_nextLevelExp - m_prevLevelExp);
            // The first update after init, Reset or disable jumps straight to the value without
            // animating.
            if (m_firstInit)
            {
                m_firstInit = false;
                CircleProgressBar.SetValue(percent);
            }
            else if (m_lastValue > percent)
            {
                CircleProgressBar.SetValue(0);
                CircleProgressBar.SetValueSmooth(percent);
            }
            else
            {
                CircleProgressBar.SetValueSmooth(percent);
            }

            m_lastValue = percent;
        }

        if (FameCounter != null)
        {
            FormUtility.ControlFormatedDigitsText(FameCounter, m_fame.ToString(), ToDigitNumber);
        }

    }

    /// <summary>
    /// Exactly one of the two PvP badge visuals ends up active: the plain icon for a null badge, or
    /// the circled group scaled and filled from the badge.
    /// </summary>
    private void ControlBadgeForPvPBattleMode(SyncData.Badge data)
    {
        IconWithCircleForBadgeGroupPvPBattle.Active = false;
        IconNoCircleForBadgePvPBattle.Active = false;

        if (data == null)
        {
            IconNoCircleForBadgePvPBattle.Active = true;
        }
        else
        {
            IconWithCircleForBadgeGroupPvPBattle.Active = true;
            SquadBadgeBattleMode.InitWithBadge(data);
            SquadBadgeBattleMode.SetScale(ConfigConstants.badge_battle_widget_scale);
        }
    }

    /// <summary>
    /// Takes the name from UserInfo but keeps the old m_name when UserInfo's name is empty. Unlike
    /// UpdateWidgets, this path applies no NoNameText fallback.
    /// </summary>
    public void UpdatePlayerName()
    {
        m_name = string.IsNullOrEmpty(UserInfo.get.userName) ? m_name : UserInfo.get.userName;
        Name = m_name;
    }

    /// <summary>
    /// Forces the next progress update to jump instead of animating from a stale value.
    /// </summary>
    protected override void OnDisable()
    {
        base.OnDisable();
        m_firstInit = true;
    }

    /// <summary>
    /// Acts only when a listener exists and the app is in Builder state. The title uses UserInfo's
    /// level, not m_currentLvl. The pluralized message gets the next level number and the remaining
    /// experience, e.g. next 300 minus current 250 gives 50.
    /// </summary>
    public void IconLvlClicked(object obj)
    {
        if (OnIconLvlClicked != null && App.get.AppState == AppState.Builder)
        {
            var data = new Dictionary<string, object>();
            data.Add("title", string.Format(GlobalConstants.GuiButtons.LevelText, UserInfo.get.level));
            data.Add("message_code", L10N.GetPluralized(
                                                        GlobalConstants.GuiHintsButtons.HintLevel,
                                                        new string[] { (UserInfo.get.level + 1).ToString(), (m_nextLevelExp - m_currentExp).ToString() }
                                                        )
                                                   );
            data.Add("buttonText", GlobalConstants.DialogStrings.Ok);
            OnIconLvlClicked(data);
        }
    }

    /// <summary>
    /// Builds the same three-key dictionary as the level popup, but with a fixed title and hint and
    /// no arguments.
    /// </summary>
    private void IconFameSpriteClicked(object obj)
    {
        if (OnIconFameClicked != null && App.get.AppState == AppState.Builder)
        {
            var data = new Dictionary<string, object>();
            data.Add("title", GlobalConstants.GuiButtons.FameText);
            data.Add("message_code", GlobalConstants.GuiHintsButtons.HintFame);
            data.Add("buttonText", GlobalConstants.DialogStrings.Ok);
            OnIconFameClicked(data);
        }
    }
}
