/*
 * Shows a player info panel with name, level, fame, squad and an experience ring, in one of three
 * layouts. A caller first passes every value to SetupFormValues, which switches the visible group
 * at once and sets the name's overflow rules. The caller then calls UpdateWidgets, which copies
 * the stored values into the text, badge and progress widgets. The first UpdateWidgets after
 * ResetForm or OnDisable sets the ring directly, and later calls animate it. Each LateUpdate
 * resizes the name label to span the two bound markers, but only when the screen size or the left
 * marker has moved; clicks on the level and fame icons raise UIActions carrying hint dialog data,
 * in Builder state only.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class UIFormPlayer : UIForm
{ 
   
   /// <summary>
   /// Only one of these three groups is active at a time, and SetupCurrentMode picks it from the
   /// mode.
   /// </summary>
   public GameObject CityModeGroupWidget;
   public GameObject CampaignModeGroupWidget;
   public GameObject BattleModeGroupWidget;

   public FxText LevelCounter;
   public FxText LevelCounterBattleMode;

   public FxText PlayerName;
   public FxText PlayerNameBattleMode;

   public GameObject SquadLevelCounterGroupBattleMode;
   public FxText SquadLevelCounterBattleMode;
   
   public FxText SquadNameBattleMode;
   public UIBadgeWidget SquadBadgeBattleMode;

   public FxText CampaignName;

   public FxText FameCounter;

   public FxText SquadWarBaseLabel;

   public GameObject RightBoundMarkerWidget;
   public GameObject LeftBoundMarkerWidget;

	public UIAction OnIconLvlClicked = new UIAction();
	public UIAction OnIconFameClicked = new UIAction();

   /// <summary>
   /// When true, level and fame go through the digit formatting helpers; when false, the level is
   /// shown with plain ToString.
   /// </summary>
   public bool ToDigitNumber = true;

   /// <summary>
   /// Setting this to false turns off the per-frame name width fitting done in LateUpdate.
   /// </summary>
   public bool DynamicControlPlayersNameWidth = true;

   public enum Mode
   {
      Normal = 0,
	  CampaignBattle = 1,
	  BattlePVP = 2,
	  // The deploy tool's names for a battle against the campaign or against a player.
	  PVE = CampaignBattle,
	  PVP = BattlePVP,
   }


   /// <summary>
   /// The ring fill is how far the current experience lies between the previous and next level
   /// thresholds.
   /// </summary>
   private int m_nextLevelExp = 0;
   private int m_prevLevelExp = 0;
   private int m_currentExp = 0;
   private int m_currentLvl = 0;
   private int m_fame = 0;
   private string m_squad_name = string.Empty;

   private SyncData.Badge m_badge = null;
   private int m_squad_level = 0;
   private string m_name = string.Empty;
   private bool _isSquadWarVisit = false;
   private Mode _currentMode = Mode.Normal;

   /// <summary>
   /// Stays false until the first width fit, so that fit runs even though Awake has already cached
   /// the screen size and marker position.
   /// </summary>
   private bool _initedPlayerNameWidth = false;
   private int _lastScreenWidth = 0; 
   private int _lastScreenHeight = 0; 
   private float _lastLeftMarkerPosition = 0.0f;

   /// <summary>
   /// True until the first UpdateWidgets sets the ring; ResetForm and OnDisable set it back, so the
   /// next showing snaps the ring instead of animating it.
   /// </summary>
   private bool m_firstInit = true;

   private void SetupCurrentMode( Mode mode )
   {
      // All three groups are hidden first, so only the group for the new mode ends up active.
      CityModeGroupWidget.SetActive( false );
      CampaignModeGroupWidget.SetActive( false );
      BattleModeGroupWidget.SetActive( false );
      
      switch ( mode )
      {
         case Mode.Normal:
            CityModeGroupWidget.SetActive( true );
            break;
         case Mode.CampaignBattle:
            CampaignModeGroupWidget.SetActive( true );
            break;
		case Mode.BattlePVP:
			BattleModeGroupWidget.SetActive( true );
			break;
      }
   }

   public Mode CurrentMode
   {
      get { return _currentMode; }
      private set
      {
         // Setting the mode applies group visibility again right away, even when the value has not
         // changed.
         _currentMode = value;
         SetupCurrentMode( _currentMode );
      }
   }

   public string Name
   {
      get { return _name; }
      private set
      {
         // The name goes into the city, battle and campaign labels together.
         _name = value;
         PlayerName.text = _name;
         PlayerNameBattleMode.text = _name;
         CampaignName.text = _name;
      }   
   }
   public string SquadName
   {
      get { return _squadName; }
      private set
      {
         _squadName = value;
         SquadNameBattleMode.text = _squadName;
      }
   }

   public string Level
   {
      get { return _level; }
      private set
      {
         _level = value;
         LevelCounter.text = _level;
         LevelCounterBattleMode.text = _level;
      }
   }
   private string _name = string.Empty;
   private string _squadName = string.Empty;
   private string _level = string.Empty;
   protected override void Awake()
   {
      base.Awake();
      _lastScreenWidth = Screen.width;
      _lastScreenHeight = Screen.height;

      // Cached as the baseline that DynamicControlPlayerNameWidgetWidth compares against.
      _lastLeftMarkerPosition = LeftBoundMarkerWidget.transform.position.x;
   }
    
   	protected override void OnEnable()
   	{
		  base.OnEnable();
		  SquadWarBaseLabel.text = GlobalConstants.FormPlayerConstants.SquadWarBase;
   	}
	
   private void LateUpdate()
   {
      DynamicControlPlayerNameWidgetWidth();
   }

   private void DynamicControlPlayerNameWidgetWidth()
   {
		  // Width fitting is skipped when it is turned off and in campaign battles; the cached
		  // values are then left unchanged.
		  if( !DynamicControlPlayersNameWidth || CurrentMode == UIFormPlayer.Mode.CampaignBattle) return;

		// After the first fit, the label is resized only when the screen width or height, or the
		// left marker's x, changes; the marker is compared with exact float equality.
		if (_initedPlayerNameWidth) 
      {
         if (_lastScreenWidth == Screen.width && _lastScreenHeight == Screen.height) 
         { 
            if( _lastLeftMarkerPosition == LeftBoundMarkerWidget.transform.position.x) 
            { 
               return; 
            } 
         }
      }

      _initedPlayerNameWidth = true;
      _lastScreenWidth = Screen.width;
      _lastScreenHeight = Screen.height;

      _lastLeftMarkerPosition = LeftBoundMarkerWidget.transform.position.x;

      SetupPlayerNameWidthAndPosition();
   }

   /// <summary>
   /// Width is the world-space x distance between the two bound markers, converted into the name's
   /// local units and written into sizeDelta. A left marker to the right of the
   /// right marker gives a negative width.
   /// </summary>
   private void SetupPlayerNameWidthAndPosition()
   {
      float width = RightBoundMarkerWidget.transform.position.x - LeftBoundMarkerWidget.transform.position.x;
      // The conversion goes through the label's transform, so its scale counts: a 200-unit world
      // gap under an unrotated lossy x scale of 0.5 becomes 400 local units.
      width = PlayerName.rectTransform.InverseTransformVector(new Vector3(width, 0f, 0f)).x;
		PlayerName.rectTransform.sizeDelta = new Vector2(width, PlayerName.rectTransform.sizeDelta.y);
   }
   
   public void ResetForm()
   {
      this.m_firstInit = true;
   }

   public void SetupFormValues( Mode in_mode, int in_nextLevelExp,int in_prevLevelExp ,int in_currentExp, int in_currentLvl, int in_fame, string in_userName,SyncData.Badge in_badge = null,string in_squad_name = "",int in_squad_level = 0, bool noClipForPlayerName = false, bool isSquadWarVisit = false)
   {
	    // The mode setter switches groups immediately; the other stored values only take effect on
	    // UpdateWidgets.
	    CurrentMode = in_mode;
	    m_nextLevelExp = in_nextLevelExp;
		m_prevLevelExp = in_prevLevelExp;
		m_currentExp = in_currentExp;
        m_currentLvl = in_currentLvl;
        m_fame = in_fame;
        m_name = in_userName;
		
        m_badge = in_badge;
        m_squad_level = in_squad_level;
		
        m_squad_name = in_squad_name;
        _isSquadWarVisit = isSquadWarVisit;

      
      // With no clipping, both names keep their font size and spill past their rect. Otherwise
      // they shrink to fit, and the battle-mode name still overflows horizontally.
      if( noClipForPlayerName )
      {
         PlayerName.resizeTextForBestFit = false;
         PlayerName.horizontalOverflow = HorizontalWrapMode.Overflow;
         PlayerName.verticalOverflow = VerticalWrapMode.Overflow;
         
         PlayerNameBattleMode.resizeTextForBestFit = false;
         PlayerNameBattleMode.horizontalOverflow = HorizontalWrapMode.Overflow;
         PlayerNameBattleMode.verticalOverflow = VerticalWrapMode.Overflow;
      }
      else
      {
          PlayerName.resizeTextForBestFit = true;
          PlayerName.horizontalOverflow = HorizontalWrapMode.Wrap;
          PlayerName.verticalOverflow = VerticalWrapMode.Truncate;
          
         PlayerNameBattleMode.resizeTextForBestFit = true;
         PlayerNameBattleMode.horizontalOverflow = HorizontalWrapMode.Overflow;
         PlayerNameBattleMode.verticalOverflow = VerticalWrapMode.Truncate;
      }
   }

   public void UpdateWidgets()
   {
        // A null or empty stored name is shown as the no-name text.
        Name = !string.IsNullOrEmpty(m_name) ? m_name : GlobalConstants.GuiButtons.NoNameText;
        Level = !ToDigitNumber ? m_currentLvl.ToString() : TextHelper.ToDigitNumber(m_currentLvl);
        ControlBadgeForPvPBattleMode(m_badge);
        UpdateMySquadLevel();

        // A null squad name becomes empty text.
        SquadName = !string.IsNullOrEmpty(m_squad_name) ? m_squad_name : string.Empty;
        
        // The squad war base label is visible only during a squad war visit.
        SquadWarBaseLabel.gameObject.SetActive(_isSquadWarVisit);
        
        if( CircleProgressBar != null )
		  {
			 float currLocalExp = m_currentExp;
			 // This is the fraction of the level gained. With a previous threshold of 100, a next
			 // threshold of 300 and 250 current, it gives 150 / 200 = 0.75.
			 float currentValue = (float)(currLocalExp - m_prevLevelExp) / (m_nextLevelExp - m_prevLevelExp);
         
            if(m_firstInit)
            {
                m_firstInit = false;
                CircleProgressBar.SetValue(currentValue);
            }
            else if( m_lastValue > currentValue )
            {
               // A value lower than last time is treated as passing a level: the ring drops to 0
               // and then animates up, as when 0.9 is followed by 0.2.
               CircleProgressBar.SetValue(0);
               CircleProgressBar.SetValueSmooth(currentValue);
            }
            else
            {
                CircleProgressBar.SetValueSmooth(currentValue);
            }
			
			 // Remembered so that the next update can choose between the drop-and-animate path and
			 // the plain animated path.
			 m_lastValue = currentValue;
		  }
		
        if (FameCounter != null)
        {
          // The fame counter is optional and is only written when assigned.
          FormUtility.ControlFormatedDigitsText(FameCounter, m_fame.ToString(), ToDigitNumber);
        }
    }

    private void ControlBadgeForPvPBattleMode(SyncData.Badge data)
    {
        // Both badge variants are hidden first, so exactly one ends up visible: the plain icon
        // when there is no badge, otherwise the badge group.
        IconWithCircleForBadgeGroupPvPBattle.SetActive(false);
        IconNoCircleForBadgePvPBattle.gameObject.SetActive(false);

        if (data == null)
        {
            IconNoCircleForBadgePvPBattle.gameObject.SetActive(true);
            return;
        }

        IconWithCircleForBadgeGroupPvPBattle.SetActive(true);
        SquadBadgeBattleMode.InitWithBadge(data);
        SquadBadgeBattleMode.SetScale(ConfigConstants.badge_battle_widget_scale);
    }

   public GameObject IconWithCircleForBadgeGroupPvPBattle;
   public Image IconNoCircleForBadgePvPBattle;
   public UIProgressWidgetCircle CircleProgressBar;

    private float m_lastValue = 1;
	
    public void UpdateMySquadLevel()
    {
        // If either squad level widget is unassigned, nothing changes.
        if (SquadLevelCounterGroupBattleMode == null || SquadLevelCounterBattleMode == null)
        {
            return;
        }
        // The level group shows only when the config flag is 1 and a badge is set; the level text
        // is written either way.
        SquadLevelCounterGroupBattleMode.SetActive(ConfigConstants.show_squads_level == 1 && this.m_badge != null);
        SquadLevelCounterBattleMode.text = m_squad_level.ToString();
    }

    public void UpdatePlayerName()
    {
        // Prefers the current user name and keeps the stored one when that is null or empty.
        // Unlike UpdateWidgets, an empty result is shown as it is, not replaced by the no-name
        // text.
        this.m_name = !string.IsNullOrEmpty(UserInfo.get.userName) ? UserInfo.get.userName : this.m_name;
        Name = m_name;
    }

	protected override void OnDisable()
	{
		base.OnDisable();
   	    this.m_firstInit = true;
	}

	public void IconLevelClicked(object customTitle)
	{
		// A level icon click raises the hint only in Builder state; elsewhere it does nothing.
		if( App.get.AppState == AppState.Builder)
		{
          // The hint is pluralised with the user's next level and the experience still needed. For
          // example, level 7 with 250 of 300 experience gives 8 and 50.
          var item = new Dictionary<string, object>
          {
              {"title", GetTitle(customTitle)},
              {"message_code", L10N.GetPluralized(GlobalConstants.GuiHintsButtons.HintLevel, new string[] { (UserInfo.get.level + 1).ToString(), (m_nextLevelExp - m_currentExp).ToString() })},
              {"buttonText", GlobalConstants.DialogStrings.Ok},
          };
			InvokeUIAction(OnIconLvlClicked,new UIEventArgsWithObj(this,item));
		}
	}

    private string GetTitle(object customTitle)
    {
        // A title that is null, not a string, or empty falls back to the level text formatted with
        // the user's level.
        if (customTitle == null || !(customTitle is string) || string.IsNullOrEmpty(customTitle.ToString()))
        {
            return string.Format( GlobalConstants.GuiButtons.LevelText, UserInfo.get.level );
        }
        
        return customTitle.ToString();
    }

	private void IconFameClicked(object obj)
	{
		// The fame icon follows the same Builder-only rule as the level icon; its hint takes no
		// arguments.
		if (App.get.AppState == AppState.Builder)
		{
          var item = new Dictionary<string, object>
              {
                  {  "title", GlobalConstants.GuiButtons.FameText},
                  {  "message_code", GlobalConstants.GuiHintsButtons.HintFame},
                  {  "buttonText", GlobalConstants.DialogStrings.Ok},
              };
          InvokeUIAction(OnIconFameClicked, new UIEventArgsWithObj(this, item));
		}
	}
}
