/*
 * Drives the replay playback HUD: attacker and defender names and squads, available and gained
 * loot counters, damage, stars, a timer and the units the attacker lost. Outside code fills the
 * hidden public fields and LostUnitsDataList, then calls UpdateWidgets to copy them into the
 * counters, while button handlers only forward to UIActions. OnEnable resets labels, counters and
 * the loot animation on every showing. In benchmark mode it also locks a fixed button layout,
 * which ShowButtons then leaves alone. ReturnHomeButtonAlwaysVisible overrides any request to hide
 * the return-home button, except requests that pass ignoreAlwaysVisible.
 */
using System.Collections.Generic;
using System;

using UnityEngine;
using UnityEngine.UI;
using UI = UnityEngine.UI;

public class UIFormPlayingReplay : UIForm
{
   /// <summary>
   /// The scale applied to both squad badges in SetPlayerNames.
   /// </summary>
   private const int badgeScale = 40;

   /// <summary>
   /// The Available and Gained values are set from outside and read only by UpdateWidgets, so
   /// changing them shows nothing until it runs.
   /// </summary>
   [HideInInspector]
   public int AvailableMinerals;

   [HideInInspector]
   public int AvailableUranium;

   [HideInInspector]
   public int AvailableGoldOre;
   
   [HideInInspector]
   public int AvailableFame = 0;
   
   [HideInInspector]
   public int GainedMinerals;

   [HideInInspector]
   public int GainedUranium;

   [HideInInspector]
   public int GainedGoldOre;

   [HideInInspector]
   public int GainedFame = 0;

   public FxText LoadingMessage;
   public FxText LiveMessage;
   
   public UI.FX_Btn SpeedChangeButton;
   public UI.FX_Btn PauseReplayButton;
   public UI.FX_Btn ReturnHomeButton;
   public UI.FX_Btn ShareReplayButton;

   /// <summary>
   /// The id of the logical group that ControlGoldOreGroup toggles by the gold ore feature flag.
   /// </summary>
   public string GoldOreGrouId;

   public UIForm.UIAction OnExitEvent = new UIForm.UIAction();
   public UIForm.UIAction OnSpeedEvent = new UIForm.UIAction();
   public UIForm.UIAction OnShareEvent = new UIForm.UIAction();
   public UIForm.UIAction OnPauseEvent = new UIForm.UIAction(); 
   public UIForm.UIAction RunInCheckerEvent = new UIForm.UIAction();
   public UIForm.UIAction SaveTimeEvent = new UIForm.UIAction();
   public UIForm.UIAction LoadTimeEvent = new UIForm.UIAction();
   

   public UISmoothTextCounter AvailableMineralsCounter;
   public UISmoothTextCounter AvailableUraniumCounter;
   public UISmoothTextCounter AvailableGoldOreCounter;
   public UISmoothTextCounter GainedMineralsCounter;
   public UISmoothTextCounter GainedUraniumCounter;
   public UISmoothTextCounter GainedGoldOreCounter;
   public UnityEngine.UI.Image MineralsGainedIcon;
   public UnityEngine.UI.Image UraniumGainedIcon;
   public UnityEngine.UI.Image GoldOreGainedIcon;

   
   public UISmoothTextCounter DamageText;
   public UIAttackTimer TimerForm;
   public CounterSpriteAnimation LootAnimation;

   public FXBtnStyle PauseButtonStyle;
   public FXBtnStyle UnpauseButtonStyle;
   
   public FxText DefenderLabelText;
   public FxText AttackerLabelText;
   public FxText AttackerNameText;
   public FxText DefenderNameText;
   
   public FxText AvailableLootText;
   public FxText LootGainedText;
   public FxText ReplayText;
   public FxText LostUnitsLabel;
   
   public GameObject ReplayTextGroup;
   
   private bool _paused = false;

   [HideInInspector]
    public int DamageDone;

   public UIMaskableGraphicAnimator StarsAnimator;

   [HideInInspector]
   public int Stars;
   
   /// <summary>
   /// Once the demo or benchmark setup sets this, ShowButtons does nothing and that layout is kept;
   /// nothing in this class clears it.
   /// </summary>
   [HideInInspector]
   public bool LockEnableSpeedUpButton = false;
   
   public bool Paused
   {
      get{ return _paused;}
      set
      {
		 // Setting the flag swaps the pause button style, and greys out and disables the speed
		 // button while paused.
		 _paused = value; 
		  SetupPauseButton(_paused);

        SetupSpeedButton(_paused);
      }
   }

   public GameObject AttackerSquad;
   public FxText AttackerSquadName;
   public UIBadgeWidget AttackerBadge;
   public GameObject AttackerSquadLevelCounterGroup;
   public FxText AttackerSquadLevelCounter;

   public GameObject DefenderSquad;
   public FxText DefenderSquadName;
   public UIBadgeWidget DefenderBadge;
   public GameObject DefenderSquadLevelCounterGroup;
   public FxText DefenderSquadLevelCounter;

   public GameObject CheckerDataGroup;

   [HideInInspector]
   public bool ReturnHomeButtonAlwaysVisible;
   
   /// <summary>
   /// Set when the loot animation starts. ResetAnimation clears it on enable and disable, so the
   /// animation plays at most once per showing.
   /// </summary>
   private bool _animationPlayed;

   protected override void OnEnable()
   {
      base.OnEnable();
      // Any loot animation left over from a previous showing is stopped and hidden.
      ResetAnimation();
      
      ReplayTextGroup.SetActive(true);
      // Checker controls appear only while the FPS counter is enabled.
      CheckerDataGroup.SetActive(FpsCounter.FPSEnabled);
      
      TimerForm.gameObject.SetActive(true);

      SetActiveReturnHomeButton(true);
	  
	  ReturnHomeButton.FxTextProp.text = GlobalConstants.FormPlayingReplayConstants.ReturnHomeButtonText;
      ShareReplayButton.FxTextProp.text = GlobalConstants.DialogStrings.ShareReplay;
        
      // Stars and damage start at zero for each showing; the counters pick these up on the next
      // UpdateWidgets.
      Stars = 0;
      DamageDone = 0;
      DamageText.Mask = "{0}% " + GlobalConstants.FormResourcesInBattleConstants.DamageText;
      
      AvailableLootText.text = GlobalConstants.FormPlayingReplayConstants.AvailableLootText;
      LootGainedText.text = GlobalConstants.FormPlayingReplayConstants.LootGainedText;
      ReplayText.text = GlobalConstants.FormPlayingReplayConstants.ReplayLabelText;
      DefenderLabelText.text = GlobalConstants.FormPlayingReplayConstants.DefenderLabelText;
      AttackerLabelText.text = GlobalConstants.FormPlayingReplayConstants.AttackerLabelText;
      LostUnitsLabel.text = GlobalConstants.FormPlayingReplayConstants.AttackerArmyText;
      
      LoadingMessage.text = GlobalConstants.DialogStrings.Synchronizing;
      LiveMessage.text = GlobalConstants.DialogStrings.Live;
      
      // Runs last so that the benchmark layout overrides the button states set above.
      SetupFormForBenchmark();
   }

   private void SetActiveReturnHomeButton(bool active, bool ignoreAlwaysVisible = false)
   {
      // The always-visible flag turns a hide into a show unless ignoreAlwaysVisible is passed.
      if (ReturnHomeButtonAlwaysVisible && !ignoreAlwaysVisible)
      {
         active = true;
      }

      ReturnHomeButton.gameObject.SetActive(active);
   }
   
   public void ShowOrHideSynchronizingText(bool show)
   {
      LoadingMessage.gameObject.SetActive(show);
   }

   public void ShowOrHideLiveText(bool show)
   {
      LiveMessage.gameObject.SetActive(show);
   }

   public void HideTimerAndButtons()
   {
      // Beyond what HideButtons does, this also hides the timer, the checker data and the replay
      // text group; return-home still stays if it is flagged always visible.
      TimerForm.gameObject.SetActive(false);
      this.SpeedChangeButton.gameObject.SetActive(false);
      this.ShareReplayButton.gameObject.SetActive(false);
      this.PauseReplayButton.gameObject.SetActive(false);
      CheckerDataGroup.gameObject.SetActive(false);
      ReplayTextGroup.gameObject.SetActive(false);
      SetActiveReturnHomeButton(false);
   }
   
   public void ShowTimerAndReturnHomeButton()
   {
      TimerForm.gameObject.SetActive( true );
      SetActiveReturnHomeButton(true);
   }

   protected override void OnDisable()
   {
      // Status messages are hidden before the base disable, and the loot animation is reset after
      // it.
      this.LoadingMessage.gameObject.SetActive(false);
      this.LiveMessage.gameObject.SetActive(false);
      base.OnDisable();
      ResetAnimation();
   }
   
   private void ResetAnimation()
   {
      LootAnimation.StopAnimation();
      LootAnimation.gameObject.SetActive(false);
      _animationPlayed = false;
   }
   
   private void UpdateStars()
   {
      StarsAnimator.UpdateObjects(Stars);
   }

    public void HideButtons()
    {
        this.SpeedChangeButton.gameObject.SetActive(false);
        SetActiveReturnHomeButton(false);
        this.ShareReplayButton.gameObject.SetActive(false);
        this.PauseReplayButton.gameObject.SetActive(false);
    }

    public void ShowButtons()
    {
        // Locked demo and benchmark layouts are left untouched.
        if (this.LockEnableSpeedUpButton) return;
   
        this.SpeedChangeButton.gameObject.SetActive(true);
        SetActiveReturnHomeButton(true);
        this.ShareReplayButton.gameObject.SetActive(true);
        // The pause button is shown only when the config value is non-zero.
        this.PauseReplayButton.gameObject.SetActive(ConfigConstants.show_pause_button_in_replay == 0 ? false : true);
    }
  
   private void SetupFormForDemo()
   {
      SpeedChangeButton.gameObject.SetActive( true );
      PauseReplayButton.gameObject.SetActive( ConfigConstants.show_pause_button_in_replay == 0 ? false : true );
      // Return-home is hidden here even when it is flagged always visible.
      SetActiveReturnHomeButton(false, true);
      ShareReplayButton.gameObject.SetActive( false );
      LockEnableSpeedUpButton = true;
   }
   
   private void SetupFormForBenchmark()
   {
      // Outside benchmark mode this changes nothing.
      if (!Benchmark.RUNNING_IN_BENCHMARK_MODE) return;

      var isItStage = Feature.IsItStage();

      // Speed and pause buttons are shown only when Feature.IsItStage returns true.
      SpeedChangeButton.gameObject.SetActive(isItStage);
      PauseReplayButton.gameObject.SetActive(isItStage);

      // Return-home is forced visible and share is hidden, and the lock stops ShowButtons from
      // changing either.
      SetActiveReturnHomeButton(true, true);
      ShareReplayButton.gameObject.SetActive(false);
      LockEnableSpeedUpButton = true;
   }
   
   /// <summary>
   /// Switches all seven counters between animated and immediate updates at once.
   /// </summary>
   public void SetEnableSmoothForCounters(bool value)
   {
      DamageText.EnableSmooth = value;
      AvailableMineralsCounter.EnableSmooth = value;
      AvailableUraniumCounter.EnableSmooth = value;
      AvailableGoldOreCounter.EnableSmooth = value;
      GainedMineralsCounter.EnableSmooth = value;
      GainedUraniumCounter.EnableSmooth = value;
      GainedGoldOreCounter.EnableSmooth = value;
   }

   public void ShowTime( float timeLeft, bool battleStarted, bool retreat )
   {
      TimerForm.ShowTime( timeLeft, battleStarted, retreat );
   }
   
   public void UpdateWidgets()
   {
      ControlGoldOreGroup();
      UpdateStars();
      // The speed label reads, for example, x2 for a speed of 2.
      this.SpeedChangeButton.FxTextProp.text = String.Format("x{0}", App.get.Speed);

      if ( DamageText != null )
      {
         // The damage mask is applied again on every update as well as in OnEnable.
         DamageText.Mask = "{0}% " + GlobalConstants.FormResourcesInBattleConstants.DamageText;
         DamageText.CounterValue = DamageDone;
      }

      AvailableMineralsCounter.CounterValue = AvailableMinerals;
      AvailableUraniumCounter.CounterValue = AvailableUranium;
      AvailableGoldOreCounter.CounterValue = AvailableGoldOre;
      GainedMineralsCounter.CounterValue = GainedMinerals;
      GainedUraniumCounter.CounterValue = GainedUranium;
      GainedGoldOreCounter.CounterValue = GainedGoldOre;

      // Zero stars means no loot is won: the gained icons go grey and the loot animation is not
      // started.
      bool lootIsNotAvalible = Stars == 0;

      ControlLootAnimation(lootIsNotAvalible);

      MineralsGainedIcon.SetGrayScale(lootIsNotAvalible);
      UraniumGainedIcon.SetGrayScale(lootIsNotAvalible);
      GoldOreGainedIcon.SetGrayScale(lootIsNotAvalible);

      UpdateLostUnits();
   }

   private void ControlGoldOreGroup()
   {
	   bool IsEnable = Feature.GoldOreGUI();
      // The gold ore group follows Feature.GoldOreGUI on every update.
      if (IsEnable)
      {
        EnableLogicalGroup(GoldOreGrouId);
      }
      else
      {
        DisableLogicalGroup(GoldOreGrouId);
      }
   }
   
   private void ControlLootAnimation(bool lootIsNotAvalible)
   {
      // The animation starts only on the first update with loot in this showing. Its callback
      // hides it when it ends, after checking that the object still exists.
      if ( !_animationPlayed && !lootIsNotAvalible )
      {
         LootAnimation.gameObject.SetActive( true );
         
         LootAnimation.StartAnimation( (sender, res) =>
            {
               if (LootAnimation != null && LootAnimation.gameObject != null)
               {
                  LootAnimation.gameObject.SetActive( false );
               }
            }
         );

         _animationPlayed = true;
      }

   }

   public void ReturnHome()
   {
      // Buttons and checker controls only raise their UIActions; the subscribers do the actual
      // work.
      InvokeUIAction(OnExitEvent);
   }
   
   public void Share()
   {
      InvokeUIAction(OnShareEvent);
   }

   public void SpeedChangeButtonClicked()
   {
      InvokeUIAction( OnSpeedEvent );

      // Widgets are refreshed right after raising the event, so the speed label reads
      // App.get.Speed again.
      UpdateWidgets();
   }

   public void Pause()
   {
	   InvokeUIAction( OnPauseEvent );
   }

   public void SetPlayerNames()
   {
      // Names, badges and squad levels come from the replay data in the shared LibModel.
      DefenderNameText.text = ClassSingleton<LibModel>.get.ReplayDefenderName;
      AttackerNameText.text = ClassSingleton<LibModel>.get.ReplayAttackerName;
      
      // A squad block is shown only when that side has a badge, and its level counter also needs
      // the config flag set to 1.
      if(ClassSingleton<LibModel>.get.ReplayAttackerSquadBadge != null)
      {
         AttackerSquad.gameObject.SetActive(true);
         AttackerSquadName.text = ClassSingleton<LibModel>.get.ReplayAttackerSquadName;
         AttackerBadge.InitWithBadge(ClassSingleton<LibModel>.get.ReplayAttackerSquadBadge);
         AttackerBadge.SetScale(badgeScale);
         AttackerSquadLevelCounterGroup.SetActive(ConfigConstants.show_squads_level == 1);
		 AttackerSquadLevelCounter.text = ClassSingleton<LibModel>.get.ReplayAttackerSquadLevel.ToString();
      }
      else
      {
         AttackerSquad.gameObject.SetActive(false);
      }
      
      if(ClassSingleton<LibModel>.get.ReplayDefenderSquadBadge != null)
      {
         DefenderSquad.gameObject.SetActive(true);
         DefenderSquadName.text = ClassSingleton<LibModel>.get.ReplayDefenderSquadName;
         DefenderBadge.InitWithBadge(ClassSingleton<LibModel>.get.ReplayDefenderSquadBadge);
         DefenderBadge.SetScale(badgeScale);
         DefenderSquadLevelCounterGroup.SetActive(ConfigConstants.show_squads_level == 1);
         DefenderSquadLevelCounter.text = ClassSingleton<LibModel>.get.ReplayDefenderSquadLevel.ToString();
      }
      else
      {
         DefenderSquad.gameObject.SetActive(false);
      }
   }

   void SetupPauseButton(bool pause)
   {
        // When unpaused the button uses the pause style; when paused it uses the unpause style.
        this.PauseReplayButton.Style = !pause ? this.PauseButtonStyle : this.UnpauseButtonStyle;
    }

    private void SetupSpeedButton(bool pause)
   {
        this.SpeedChangeButton.SetGrayScale(pause);
        this.SpeedChangeButton.interactable = !pause;
    }

    internal void SetLoadBtnText( string text )
    {
        // Any SetLocalization component on the label is removed before the text is set;
        // Object.Destroy takes effect at the end of the frame, not immediately.
        var comp = LoadButtonText.gameObject.GetComponent<SetLocalization>();
        if (comp!=null) {
            GameObject.Destroy(comp);
        }

        LoadButtonText.text = text;
    }
    
    public void RunInChecker()
    {
      InvokeUIAction(RunInCheckerEvent);
    }
   
    public void SaveTime()
    {
        InvokeUIAction(SaveTimeEvent);
    }
   
    public void LoadTime()
    {
        InvokeUIAction(LoadTimeEvent);
    }
   
    public void UpdateLostUnits()
    {
        // Only the first call builds the list. The flag is set before the empty check, so a first
        // call with no data still blocks later ones.
        if (lostWidgetsInited)
            return;
        
        lostWidgetsInited = true;

        LostUnitsLabel.gameObject.SetActive(false);

        if (LostUnitsDataList == null || LostUnitsDataList.Count == 0)
            return;

        // Grows the pool to the list size, then hides every pooled widget and clears its grey
        // state.
        ControlLostUnitsWidgetsPool();

        foreach (UILostUnitWidget invinciblewidget in lostUnitsPool)
        {
            invinciblewidget.GrayScale = false;
            invinciblewidget.gameObject.SetActive(false);
        }

        // The list is sorted in place by the element type's default order, so pool widget i shows
        // the i-th sorted entry; any extra pooled widgets stay hidden.
        LostUnitsDataList.Sort();
        for (int i = 0; i < LostUnitsDataList.Count; i++)
        {
            var data = LostUnitsDataList[i];
            lostUnitsPool[i].RefreshBase(data);
            lostUnitsPool[i].EnableBack(); 
            lostUnitsPool[i].gameObject.SetActive(true);
        }

        LostUnitsLabel.gameObject.SetActive(true);
    }

    private List<UILostUnitWidget> lostUnitsPool = new List<UILostUnitWidget>();
    private bool lostWidgetsInited = false;
    
    public FxText LoadButtonText;

    [HideInInspector]
    public List<DeployedUnits> LostUnitsDataList;

    public UnityEngine.GameObject LostUnitItemPrefab;

    private void ControlLostUnitsWidgetsPool()
    {
        
        // This is the number of new widgets needed: 5 entries and 3 pooled widgets make 2 more. A
        // zero or negative count adds none, and the pool never shrinks.
        int idleWidgetCount = LostUnitsDataList.Count - this.lostUnitsPool.Count;
        
   
        for (int i = 0; i < idleWidgetCount; i++)
        {
            var go = Instantiate(LostUnitItemPrefab, Vector3.zero, Quaternion.identity) as GameObject;
            go.SetActive(false);
            var widget = go.GetComponent<UILostUnitWidget>();
            // Passing false for worldPositionStays keeps the prefab's local layout under the grid.
            widget.rectTransform.SetParent(this.LostUnitsGrid.transform, false);
            this.lostUnitsPool.Add(widget);
        }
    }

    internal void RefreshOneLostItemWidget(DeployedUnits attackInfoItem)
    {
        // Each widget's ScrollItemData is compared with the given entry using ==, and nothing
        // changes when none matches.
        var foundWidget = this.lostUnitsPool.Find(w => w.ScrollItemData == attackInfoItem);

        if (foundWidget == null)
            return;
      
        foundWidget.RefreshBase(attackInfoItem);
        
        // A perk class goes grey when its count equals the widget's lost count, and any other unit
        // goes grey when its count reaches 0. Grey is never cleared here, only in UpdateLostUnits.
        bool isPerk = GlobalConstants.PerksClassIds.IdsList.Contains(attackInfoItem.UnitClass);
        if (isPerk)
        {
            if(attackInfoItem.UnitsCount == foundWidget.UnitsLost)
                foundWidget.GrayScale = true;
        }
        else if (attackInfoItem.UnitsCount == 0)
            foundWidget.GrayScale = true;
    }

    public UnityEngine.UI.GridLayoutGroup LostUnitsGrid;

    internal void HideLostUnits()
    {
        // Hides both the label and the grid; UpdateLostUnits shows the label again but never the
        // grid.
        this.LostUnitsLabel.gameObject.SetActive(false);
        this.LostUnitsGrid.gameObject.SetActive(false);
    }

}
