/*
 * Drives the action bar shown for a selected object: a row of buttons keyed by content string,
 * their localized labels, and the cost labels and resource icons under them. Assigning
 * AvailableActions runs Initialize. It shows only the matching buttons, spaces them evenly around
 * the centre, enlarges the outer hit areas and hands the list to Motion. Callers then fill the
 * buttons through SetResourcesForAction, the public Setup and Update methods, and EnableButton or
 * DisableButton. These grey out text whose cost exceeds the balances in UserInfo.
 * ApplyRotationScript and DiscardRotationScript switch between a follow-the-object layout and the
 * bottom-anchored position captured in Awake.
 */
using System.Collections.Generic;
using UnityEngine;
using PureGUI;

public class FormSelectedObject : PureForm 
{
  public const float ANIMATION_DELAY = 0.03f;
  
  /// <summary>
  /// Every candidate button. Each is matched by Content.ContentString against AvailableActions,
  /// ChangeButtonState and the click callback. Its original collider size is captured from this
  /// list on the first ControlButtonsCollidersSizes call.
  /// </summary>
  public List<PureButton> Buttons = new List<PureButton>();
  /// <summary>
  /// The buttons currently shown, in Buttons order. Initialize rebuilds this list and lays it out;
  /// it is also the widget list given to Motion.
  /// </summary>
  public List<PureButton> ActiveButtons = new List<PureButton>();
  /// <summary>
  /// Horizontal spacing between the centres of neighbouring active buttons, used by Initialize.
  /// </summary>
  public float ItemsDistance;
  public PureLORLEBEXLabelWidget SelectedObjectName;
  public PureWidget ItemsContainer;
  public PureSprite FinishNowIcon;
  public PureSprite FinishNowIconSpice;
  public PureLORLEBEXLabelWidget BoostAdditionalText;
  public PureLORLEBEXLabelWidget StatueBoostAdditionalText;
  public PureSprite UpgradeMineralIcon;
  public PureSprite UpgradeUraniumIcon;
  public PureSprite UpgradeGoldOreIcon;
  public PureSprite UpgradeNowMineralIcon;
  public PureSprite UpgradeNowUraniumIcon;
  public PureSprite UpgradeSecondMineralIcon;
  public PureSprite UpgradeSecondUraniumIcon;
  public PureSprite BoostIcon;
  public PureSprite StatueBoostIcon;
  public PureSprite CollectIconMineral;
  public PureSprite CollectIconUranium;
  public PureSprite CollectIconGoldOre;
  public PureSprite RequestIcon;
  public PureLORLEBEXLabelWidget UpgradeAdditionalText;
  public PureLORLEBEXLabelWidget UpgradeNowAdditionalText;
  public PureLORLEBEXLabelWidget UpgradeSecondAdditionalText;
  public PureLORLEBEXLabelWidget FinishNowAdditionalText;
  public PureLORLEBEXLabelWidget SellAdditionalText;
  public PureSprite SellMineralIcon;
  public PureSprite SellUraniumIcon;
  public PureLORLEBEXLabelWidget GatherAdditionalText;
  public PureSprite GatherIconMineral;
  public PureSprite GatherIconUranium;
  public PureLORLEBEXLabelWidget RepairAdditionalText;
  public PureSprite RepairMineralIcon;
  public PureSprite RepairUraniumIcon;
  public PureLORLEBEXLabelWidget RearmAdditionalText;
  public PureSprite RearmMineralIcon;
  public PureSprite RearmUraniumIcon;
  public PureLORLEBEXLabelWidget RearmAllAdditionalText;
  public PureSprite RearmAllMineralIcon;
  public PureSprite RearmAllUraniumIcon;
  public PureLORLEBEXLabelWidget RechargeAdditionalText;
  public PureLORLEBEXLabelWidget RechargeEnergyCounterText;
  public PureSprite RechargeEnergyIcon;
  public PureSprite RechargeUraniumIcon;
  public PureSprite RechargeIcon;
  public PureLORLEBEXLabelWidget RechargeAllAdditionalText;
  public PureLORLEBEXLabelWidget RechargeAllEnergyCounterText;
  public PureSprite RechargeAllEnergyIcon;
  public PureSprite RechargeAllUraniumIcon;
  public PureSprite RechargeAllIcon;
  public PureSprite UnitsProductionIcon;
  public PureLORLEBEXLabelWidget RequestNowAdditionalText;
  public PureLORLEBEXLabelWidget RequestTimeCounterText;
  public PureSprite RequestSpiceIcon;
  public PureLORLEBEXLabelWidget ReinforceAdditionalText;
  public PureSprite ReinforceMineralIcon;
  public PureSprite ReinforceUraniumIcon;
  public PureSprite SwitchOnIcon;
  public PureSprite SwitchOffIcon;
  public PureLORLEBEXLabelWidget ReloadAdditionalText;
  public PureSprite ReloadIcon;
  public PureSprite ReloadProgress;
  public PureWidget ReloadProgressGroup;
  /// <summary>
  /// Full width of the reload progress bar. SetupReloadButton reads it from the bar's transform on
  /// its first call, before any scaling, and later calls scale from it.
  /// </summary>
  public float? ReloadProgressMaxValue;

  public PureMotionBehaviour Motion;
  public PureWidget SelectedObjectAnimation;
  public AnimationCurve AnimationCurve;
  private List<string> availableActions;
  /// <summary>
  /// Font style for cost labels the player can afford. The Setup methods reset to this style first
  /// and switch to TextUnavailableStyle only when the cost is larger than the balance.
  /// </summary>
  public exSpriteFontStyle TextAvailableStyle;
  public exSpriteFontStyle TextUnavailableStyle;
  public Color ProgressColorGreen;
  public Color ProgressColorYellow;

  /// <summary>
  /// Setting this list rebuilds the visible buttons through Initialize. Setting null skips the
  /// rebuild and only restores every button's original collider size.
  /// </summary>
  public List<string> AvailableActions
  {
    get
    {
      return availableActions;
    }
    set
    {
      availableActions = value;
      Initialize();
    }
  }

  public PureLORLEBEXLabelWidget AcceptText;
  public PureLORLEBEXLabelWidget BurstText;
  public PureLORLEBEXLabelWidget CancelText;
  public PureLORLEBEXLabelWidget CollectText;
  public PureLORLEBEXLabelWidget FinishNowText;
  public PureLORLEBEXLabelWidget FinishProductionNowText;
  public PureLORLEBEXLabelWidget GatherText;
  public PureLORLEBEXLabelWidget InfoText;
  public PureLORLEBEXLabelWidget MoveText;
  public PureLORLEBEXLabelWidget OrderText;
  public PureLORLEBEXLabelWidget RefuseText;
  public PureLORLEBEXLabelWidget RepairText;
  public PureLORLEBEXLabelWidget RearmText;
  public PureLORLEBEXLabelWidget RearmAllText;
  public PureLORLEBEXLabelWidget RechargeText;
  public PureLORLEBEXLabelWidget RechargeAllText;
  public PureLORLEBEXLabelWidget ResearchText;
  public PureLORLEBEXLabelWidget RotateRowText;
  public PureLORLEBEXLabelWidget SelectRowText;
  public PureLORLEBEXLabelWidget SellText;
  public PureLORLEBEXLabelWidget UpgradeText;
  public PureLORLEBEXLabelWidget UpgradeNowText;
  public PureLORLEBEXLabelWidget RequestText;
  public PureLORLEBEXLabelWidget ReinforceText;
  public PureLORLEBEXLabelWidget SquadText;
  public PureLORLEBEXLabelWidget ReloadText;
  public PureLORLEBEXLabelWidget CreateText;
  public PureLORLEBEXLabelWidget ReclaimText;
  public PureLORLEBEXLabelWidget StatueBoostText;
  public PureLORLEBEXLabelWidget SwitchText;

  public PureLORLEBEXLabelWidget EditBaseText;
  public PureLORLEBEXLabelWidget DeleteText;

  /// <summary>
  /// Locale the labels were last written for. LocalizeButtons rewrites them only when Config
  /// reports a different one.
  /// </summary>
  private string _currentLocale;


  /// <summary>
  /// -1 and, below, Vector3.zero act as "not captured yet" markers, so Awake records the layout
  /// only once. DiscardRotationScript restores these values.
  /// </summary>
  private float _initialX = -1.0f;
  private float _initialY = -1.0f;
  private Vector3 _initialScale = Vector3.zero;
  /// <summary>
  /// int.MinValue marks "not captured yet" for the upgrade cost label and icon baselines read in
  /// SetupUpgradeButton.
  /// </summary>
  private float _initialUpgradeInfoTextY = int.MinValue;
  private float _initialUpgradeIconY = int.MinValue;
  private ResourceType _resource;

  /// <summary>
  /// Captures the form's resting position and scale before any rotation script moves it.
  /// DiscardRotationScript returns the form to these values.
  /// </summary>
  private void Awake()
  {    
    if (_initialX == -1.0f)
    {
      _initialX = Transform.X;
    }
    
    if (_initialY == -1.0f)
    {
      _initialY = Transform.Y;
    }
    
    if (_initialScale == Vector3.zero)
    {
      _initialScale = transform.localScale;
    }
    
  }

  /// <summary>
  /// Labels are refreshed every time the form is enabled, so a locale change made while it was
  /// hidden shows on the next display.
  /// </summary>
  protected override void OnEnable()
  {
    LocalizeButtons();
  }

  /// <summary>
  /// Writes the fixed label of each button from the localized constants. RequestText, CreateText
  /// and SwitchText are not set here; their text comes from UpdateRequestButton, UpdateCreateButton
  /// and UpdateSwitchButton. Both FinishNowText and FinishProductionNowText get the same finish-now
  /// string.
  /// </summary>
  private void LocalizeButtons()
  {
    
    if (_currentLocale == MonoSingleton<Config>.get.CurrentLocale)
    {
      return;
    }
    
    _currentLocale = MonoSingleton<Config>.get.CurrentLocale;
    
    AcceptText.Text = GlobalConstants.FormSelectedObjectConstants.ButtonTextAccept;
    BurstText.Text = GlobalConstants.FormSelectedObjectConstants.ButtonTextBurst;
    CancelText.Text = GlobalConstants.FormSelectedObjectConstants.ButtonTextCancel;
    CollectText.Text = GlobalConstants.FormSelectedObjectConstants.ButtonTextCollect;
    FinishNowText.Text = GlobalConstants.FormSelectedObjectConstants.ButtonTextFinishNow;
    FinishProductionNowText.Text = GlobalConstants.FormSelectedObjectConstants.ButtonTextFinishNow;
    GatherText.Text = GlobalConstants.FormSelectedObjectConstants.ButtonTextGather;
    InfoText.Text = GlobalConstants.FormSelectedObjectConstants.ButtonTextInfo;
    MoveText.Text = GlobalConstants.FormSelectedObjectConstants.ButtonTextMove;
    OrderText.Text = GlobalConstants.FormSelectedObjectConstants.ButtonTextOrder;
    RefuseText.Text = GlobalConstants.FormSelectedObjectConstants.ButtonTextRefuse;
    RepairText.Text = GlobalConstants.FormSelectedObjectConstants.ButtonTextRepair;
    RearmText.Text = GlobalConstants.FormSelectedObjectConstants.ButtonTextRearm;
    RearmAllText.Text = GlobalConstants.FormSelectedObjectConstants.ButtonTextRearmAll;
    RechargeText.Text = GlobalConstants.FormSelectedObjectConstants.ButtonTextRecharge;
    RechargeAllText.Text = GlobalConstants.FormSelectedObjectConstants.ButtonTextRechargeAll;
    ResearchText.Text = GlobalConstants.FormSelectedObjectConstants.ButtonTextResearch;
    RotateRowText.Text = GlobalConstants.FormSelectedObjectConstants.ButtonTextRotateRow;
    SelectRowText.Text = GlobalConstants.FormSelectedObjectConstants.ButtonTextSelectRow;
    SellText.Text = GlobalConstants.FormSelectedObjectConstants.ButtonTextSell;
    UpgradeText.Text = GlobalConstants.FormSelectedObjectConstants.ButtonTextUpgrade;
    UpgradeNowText.Text = GlobalConstants.FormSelectedObjectConstants.ButtonTextUpgradeNow;
    ReinforceText.Text = GlobalConstants.FormSelectedObjectConstants.ButtonTextReinforce;
    SquadText.Text = GlobalConstants.FormSelectedObjectConstants.ButtonTextSquad;
    ReloadText.Text = GlobalConstants.FormSelectedObjectConstants.ButtonTextReload;
    ReclaimText.Text = GlobalConstants.FormSelectedObjectConstants.ButtonTextReclaim;
    StatueBoostText.Text = GlobalConstants.FormSelectedObjectConstants.ButtonTextStatueBoost;
    EditBaseText.Text = GlobalConstants.FormSelectedObjectConstants.EditBase;
    DeleteText.Text = GlobalConstants.FormSelectedObjectConstants.Delete;
  }

  /// <summary>
  /// X of the finish-now cost label when the extra icon is shown beside it; without the icon the
  /// label sits at 0.
  /// </summary>
  public float FinishNowAdditionalTextWithIconX = 0f;
  /// <summary>
  /// Routes to EnableButton or DisableButton, so the icon tinting and hiding for that content
  /// string happen as well.
  /// </summary>
  public void SetButtonState(bool enabled, string contentString)
  {
    if (enabled)
    {
      EnableButton(contentString);
    }
    else 
    {
      DisableButton(contentString);
    }
  }

  /// <summary>
  /// The icons are inverted relative to the flag. When on is true, the off icon is shown and
  /// receives imageId; when false, the on icon is shown and receives it.
  /// </summary>
  public void UpdateSwitchButton(string text, bool on, string imageId)
  {
    SwitchText.Text = text;
    SwitchOnIcon.Active = !on;
    SwitchOffIcon.Active = on;
    FormUtility.SetImageFromAtlas(on? SwitchOffIcon.NormalState.Sprite : SwitchOnIcon.NormalState.Sprite, imageId);
  }
  
  /// <summary>
  /// Shows or hides the spice cost label and its icon together. The cost value itself comes from
  /// SetupRequestButton.
  /// </summary>
  public void UpdateRequestButton(string text, bool showIcon)
  {
    RequestText.Text = text;
    RequestNowAdditionalText.Active = showIcon;
    RequestSpiceIcon.Active = showIcon;
  }

  public void UpdateCreateButton(string text)
  {
    CreateText.Text = text;
  }

  /// <summary>
  /// Disables every button with this content string, then dims its icons to 40% alpha. For
  /// recharge, recharge_all and reload it also hides the cost and counter widgets. EnableButton
  /// restores only the colours, so those widgets come back only when the matching Setup method runs
  /// again. Strings not listed here only change the buttons' Enabled flag.
  /// </summary>
  public void DisableButton(string contentString)
  {
    ChangeButtonState(contentString, false);

    if (contentString == "collect")
    {
      CollectIconMineral.Color = new Color(1.0f, 1.0f, 1.0f, 0.4f);
      CollectIconUranium.Color = new Color(1.0f, 1.0f, 1.0f, 0.4f);
      CollectIconGoldOre.Color = new Color(1.0f, 1.0f, 1.0f, 0.4f);
    }

    if (contentString == "request")
    {
      RequestIcon.Color = new Color(1.0f, 1.0f, 1.0f, 0.4f);
      RequestSpiceIcon.Color = new Color(1.0f, 1.0f, 1.0f, 0.4f);
    }

    if (contentString == "boost")
    {
      BoostIcon.Color = new Color(1.0f, 1.0f, 1.0f, 0.4f);
    }

    if (contentString == "statue_boost")
    {
      StatueBoostIcon.Color = new Color(1.0f, 1.0f, 1.0f, 0.4f);
    }

    if (contentString == "recharge")
    {
      RechargeUraniumIcon.Active = false;
      RechargeEnergyIcon.Active = false;
      RechargeEnergyCounterText.Active = false;

      RechargeIcon.Color = new Color(1.0f, 1.0f, 1.0f, 0.4f);
      RechargeAdditionalText.Active = false;
    }

    if (contentString == "recharge_all")
    {
      RechargeAllUraniumIcon.Active = false;
      RechargeAllEnergyIcon.Active = false;
      RechargeAllEnergyCounterText.Active = false;

      RechargeAllIcon.Color = new Color(1.0f, 1.0f, 1.0f, 0.4f);
      RechargeAllAdditionalText.Active = false;
    }
    
    if (contentString == "reload")
    {
      ReloadIcon.Color = new Color(1.0f, 1.0f, 1.0f, 0.4f);
      ReloadAdditionalText.Active = false;
    }
  }

  /// <summary>
  /// Mirror of DisableButton. It re-enables the buttons and resets the listed icons to opaque
  /// white, but it does not reactivate any widget that DisableButton hid.
  /// </summary>
  public void EnableButton(string contentString)
  {
    ChangeButtonState(contentString, true);
    
    if (contentString == "collect")
    {
      CollectIconMineral.Color = new Color(1.0f, 1.0f, 1.0f);
      CollectIconUranium.Color = new Color(1.0f, 1.0f, 1.0f);
      CollectIconGoldOre.Color = new Color(1.0f, 1.0f, 1.0f);
    }
    if (contentString == "request")
    {
      RequestIcon.Color = new Color(1.0f, 1.0f, 1.0f);
      RequestSpiceIcon.Color = new Color(1.0f, 1.0f, 1.0f);
    }

    if (contentString == "boost")
    {
      BoostIcon.Color = new Color(1.0f, 1.0f, 1.0f);
    }

    if (contentString == "statue_boost")
    {
      StatueBoostIcon.Color = new Color(1.0f, 1.0f, 1.0f);
    }

    if (contentString == "recharge")
    {
      RechargeIcon.Color = new Color(1.0f, 1.0f, 1.0f);
    }

    if (contentString == "recharge_all")
    {
      RechargeAllIcon.Color = new Color(1.0f, 1.0f, 1.0f);
    }
    
    if (contentString == "reload")
    {
      ReloadIcon.Color = new Color(1.0f, 1.0f, 1.0f);
    }
  }

  /// <summary>
  /// A null or empty name hides the label instead of showing a blank one.
  /// </summary>
  public void SetTextForSelectedObject(string text)
  {
    SelectedObjectName.Active = !string.IsNullOrEmpty(text);
    SelectedObjectName.Text = text;
  }

  /// <summary>
  /// Dispatches on the button's content string to the matching Setup method. An unknown string
  /// changes nothing except the recorded resource type. secondCost and secondResource are passed
  /// only to the upgrade button. Request, recharge and recharge_all take only the cost, because
  /// their currency is fixed (spice for request, uranium for the two recharge buttons).
  /// </summary>
  public void SetResourcesForAction(string buttonContentString, int cost, ResourceType resourceType, int secondCost = 0, ResourceType secondResource = ResourceType.none)
  {
    _resource = resourceType;

    if (buttonContentString == "upgrade")
    {
      SetupUpgradeButton(cost, resourceType, secondCost, secondResource);
    }
    else if (buttonContentString == "upgrade_now")
    {
      SetupUpgradeNowButton(cost, resourceType);
    }
    else if (buttonContentString == "collect")
    {
      SetupCollectButton(resourceType);
    }
    else if (buttonContentString == "sell")
    {
      SetupSellButton(cost, resourceType);
    }
    else if (buttonContentString == "repair")
    {
      SetupRepairButton(cost, resourceType);
    }
    else if (buttonContentString == "request")
    {
      SetupRequestButton(cost);
    }
    else if (buttonContentString == "rearm")
    {
      SetupRearmButton(cost, resourceType);
    }
    else if (buttonContentString == "recharge")
    {
      SetupRechargeButton(cost);
    }
    else if (buttonContentString== "recharge_all")
    {
      SetupRechargeAllButton(cost);
    }
    else if (buttonContentString== "reinforce")
    {
      SetupReinforceButton(cost, resourceType);
    }
    else if (buttonContentString== "rearm_all")
    {
      SetupRearmAllButton(cost, resourceType);
    }
    else if (buttonContentString == "gather")
    {
      SetupGatherButton(cost, resourceType);
    }
  }

  /// <summary>
  /// Null or empty arguments fall back to the "bbl_ruby" icon and the localized finish-now text.
  /// The cost is compared with spice using &lt;=, so a cost equal to the balance counts as
  /// affordable. With the extra icon shown, the label is right-aligned at
  /// FinishNowAdditionalTextWithIconX so the icon fits beside it; otherwise it is centred at X 0.
  /// </summary>
  public void SetupFinishNowButton(int cost, string iconName = null, string text = null, bool showAdditionalIcon = false)
  {
    if(string.IsNullOrEmpty(iconName))
    {
      iconName = "bbl_ruby";
    }

    if(string.IsNullOrEmpty(text))
    {
      text = GlobalConstants.FormSelectedObjectConstants.ButtonTextFinishNow;
    }

    SetIconFromAtlas(FinishNowIcon.NormalState.Sprite, iconName, "bbl_ruby");
    FinishNowText.Text = text;
    FinishNowAdditionalText.FontStyle = cost <= MonoSingleton<UserInfo>.get.spice ? TextAvailableStyle : TextUnavailableStyle;
    FinishNowAdditionalText.Text = PureTextHelper.ToDigitNumber(cost);
    FinishNowIconSpice.Active = showAdditionalIcon;

    FinishNowAdditionalText.SetTextAlignment(showAdditionalIcon? TextAnchor.MiddleRight : TextAnchor.MiddleCenter);
    FinishNowAdditionalText.Transform.X = showAdditionalIcon ? FinishNowAdditionalTextWithIconX : 0;
    FinishNowAdditionalText.Transform.UpdateTransform();
  }

  /// <summary>
  /// Tries the requested atlas image first. The default image is used only when
  /// FormUtility.SetImageFromAtlas reports failure for the first one.
  /// </summary>
  private void SetIconFromAtlas(exSprite target, string iconName, string defaultIconName)
  {
    if (!FormUtility.SetImageFromAtlas(target, iconName))
    {
      FormUtility.SetImageFromAtlas(target, defaultIconName);
    }
  }

	/// <summary>
	/// Shows the cost and the icon for minerals or uranium and greys the cost when it exceeds that
	/// balance. A cost equal to the balance stays available. For any other resource type the icons
	/// keep their previous state and the style stays available. The rearm_all, reinforce and rearm
	/// setups below follow the same pattern.
	/// </summary>
	private void SetupGatherButton(int cost, ResourceType resourceType)
  {
    GatherAdditionalText.FontStyle = TextAvailableStyle;
    GatherAdditionalText.Active = true;
    GatherAdditionalText.Text = PureTextHelper.ToDigitNumber(cost);

    if(resourceType == ResourceType.minerals)
    {
      if(cost > MonoSingleton<UserInfo>.get.minerals)
      {
        GatherAdditionalText.FontStyle = TextUnavailableStyle;
      }

      GatherIconMineral.Active = true;
      GatherIconUranium.Active = false;
    }
    else if(resourceType == ResourceType.uranium)
    {
      if(cost > MonoSingleton<UserInfo>.get.uranium)
      {
        GatherAdditionalText.FontStyle = TextUnavailableStyle;
      }

      GatherIconMineral.Active = false;
      GatherIconUranium.Active = true;
    }
	}

  private void SetupRearmAllButton(int cost, ResourceType resourceType)
  {
    RearmAllAdditionalText.FontStyle = TextAvailableStyle;
    RearmAllAdditionalText.Active = true;
    RearmAllAdditionalText.Text = PureTextHelper.ToDigitNumber(cost);

    if(resourceType == ResourceType.minerals)
    {
      if(cost > MonoSingleton<UserInfo>.get.minerals)
      {
        RearmAllAdditionalText.FontStyle = TextUnavailableStyle;
      }

      RearmAllMineralIcon.Active = true;
      RearmAllUraniumIcon.Active = false;
    }
    else if(resourceType == ResourceType.uranium)
    {
      if(cost > MonoSingleton<UserInfo>.get.uranium)
      {
        RearmAllAdditionalText.FontStyle = TextUnavailableStyle;
      }
      RearmAllMineralIcon.Active = false;
      RearmAllUraniumIcon.Active = true;
    }
  }

  private void SetupReinforceButton(int cost, ResourceType resourceType)
  {
    ReinforceAdditionalText.FontStyle = TextAvailableStyle;
    ReinforceAdditionalText.Active = true;
    ReinforceAdditionalText.Text = PureTextHelper.ToDigitNumber(cost);
    
    if(resourceType == ResourceType.minerals)
    {
      if(cost > MonoSingleton<UserInfo>.get.minerals)
      {
        ReinforceAdditionalText.FontStyle = TextUnavailableStyle;
      }
      
      ReinforceMineralIcon.Active = true;
      ReinforceUraniumIcon.Active = false;
    }
    else if(resourceType == ResourceType.uranium)
    {
      if(cost > MonoSingleton<UserInfo>.get.uranium)
      {
        ReinforceAdditionalText.FontStyle = TextUnavailableStyle;
      }
      ReinforceMineralIcon.Active = false;
      ReinforceUraniumIcon.Active = true;
    }
  }

  /// <summary>
  /// The currency is always uranium, so the uranium icon is forced on and only the uranium balance
  /// is checked. This also re-shows the widgets that DisableButton("recharge_all") hid, except the
  /// energy icon and counter.
  /// </summary>
  private void SetupRechargeAllButton(int cost)
  {
    RechargeAllAdditionalText.FontStyle = TextAvailableStyle;
    RechargeAllAdditionalText.Active = true;
    RechargeAllUraniumIcon.Active = true;
    RechargeAllAdditionalText.Text = PureTextHelper.ToDigitNumber(cost);
    RechargeAllAdditionalText.FontStyle = TextAvailableStyle;
    
    if(cost > MonoSingleton<UserInfo>.get.uranium)
    {
      RechargeAllAdditionalText.FontStyle = TextUnavailableStyle;
    }
  }


  /// <summary>
  /// Same as SetupRechargeAllButton for the single recharge button. Calling it after
  /// DisableButton("recharge") brings the cost label and uranium icon back.
  /// </summary>
  private void SetupRechargeButton(int cost)
  {
    RechargeAdditionalText.Active = true;
    RechargeUraniumIcon.Active = true;
    RechargeAdditionalText.Text = PureTextHelper.ToDigitNumber(cost);
    RechargeAdditionalText.FontStyle = TextAvailableStyle;

    if(cost > MonoSingleton<UserInfo>.get.uranium)
    {
      RechargeAdditionalText.FontStyle = TextUnavailableStyle;
    }
  }

  private void SetupRearmButton(int cost, ResourceType resourceType)
  {
    RearmAdditionalText.FontStyle = TextAvailableStyle;
    RearmAdditionalText.Active = true;
    RearmAdditionalText.Text = PureTextHelper.ToDigitNumber(cost);

    if(resourceType == ResourceType.minerals)
    {
      if(cost > MonoSingleton<UserInfo>.get.minerals)
      {
        RearmAdditionalText.FontStyle = TextUnavailableStyle;
      }

      RearmMineralIcon.Active = true;
      RearmUraniumIcon.Active = false;
    }
    else if(resourceType == ResourceType.uranium)
    {
      if(cost > MonoSingleton<UserInfo>.get.uranium)
      {
        RearmAdditionalText.FontStyle = TextUnavailableStyle;
      }
      RearmMineralIcon.Active = false;
      RearmUraniumIcon.Active = true;
    }
  }
  
	/// <summary>
	/// Checks the cost against spice but does not change visibility; UpdateRequestButton decides
	/// whether the label is shown.
	/// </summary>
	private void SetupRequestButton(int cost)
  {
		RequestNowAdditionalText.Text = PureTextHelper.ToDigitNumber(cost);
    RequestNowAdditionalText.FontStyle = TextAvailableStyle;

    if(cost > MonoSingleton<UserInfo>.get.spice)
    {
      RequestNowAdditionalText.FontStyle = TextUnavailableStyle;
    }
	}
	
	/// <summary>
	/// The label switches to the fully-loaded text when fullyLoaded is set. The cost stays visible
	/// while reloading is possible or a cost remains. The progress group is hidden once fully
	/// loaded, and the bar itself is hidden at loadingLevel 0. Example: with a captured max width
	/// of 100 and loadingLevel 0.25, the bar width becomes 25. Gold ore gets the yellow colour and
	/// every other type green. The icon comes from ResourceTypeIconsMapping, falling back to the
	/// uranium entry when rType has none.
	/// </summary>
	public void SetupReloadButton(int cost, ResourceType rType, float loadingLevel, bool fullyLoaded)
	{
    ReloadText.Text = !fullyLoaded? GlobalConstants.FormSelectedObjectConstants.ButtonTextReload : GlobalConstants.FormSelectedObjectConstants.ButtonTextFullyLoaded;
    ReloadAdditionalText.Active = cost > 0 || !fullyLoaded;
    ReloadAdditionalText.FontStyle = TextAvailableStyle;
    ReloadAdditionalText.Text = PureTextHelper.ToDigitNumber(cost);
    if(cost > GetResourceCount(rType))
    {
      ReloadAdditionalText.FontStyle = TextUnavailableStyle;
    }

	  // Captured only once, so later calls scale from the original full width rather than from a
	  // width already reduced by an earlier call.
	  ReloadProgressMaxValue ??= ReloadProgress.Transform.Width;
	  
    ReloadProgressGroup.Active = !fullyLoaded;
    ReloadProgress.Active = loadingLevel > 0;
    ReloadProgress.Color = rType == ResourceType.gold_ore ? ProgressColorYellow : ProgressColorGreen;
    ReloadProgress.Transform.Width = ReloadProgressMaxValue.Value * loadingLevel;
    ReloadProgress.Transform.UpdateTransform();
    FormUtility.SetImageFromAtlas(ReloadIcon.NormalState.Sprite, GlobalConstants.ResourceTypeIconsMapping.ContainsKey(rType)? GlobalConstants.ResourceTypeIconsMapping[rType] :GlobalConstants.ResourceTypeIconsMapping[ResourceType.uranium]);
	}

	/// <summary>
	/// Maps a resource type to the player's current balance. Any type not listed returns 0, so any
	/// positive cost in that type is shown as unaffordable.
	/// </summary>
	private int GetResourceCount(ResourceType rt)
	{
    switch (rt)
    {
	    case ResourceType.uranium:
		    return MonoSingleton<UserInfo>.get.uranium;
	    case ResourceType.minerals:
		    return MonoSingleton<UserInfo>.get.minerals;
	    case ResourceType.spice:
		    return MonoSingleton<UserInfo>.get.spice;
	    case ResourceType.energy:
		    return MonoSingleton<UserInfo>.get.energy;
	    case ResourceType.gold_ore:
		    return MonoSingleton<UserInfo>.get.gold_ore;
    }

	  return 0;
	}

	/// <summary>
	/// A zero cost hides both the cost label and the resource icon, leaving the button without a
	/// price. Otherwise it works like the gather setup; the upgrade-now setup below does the same.
	/// </summary>
	private void SetupRepairButton(int cost, ResourceType resourceType)
  {
    RepairAdditionalText.FontStyle = TextAvailableStyle;
    RepairAdditionalText.Active = cost > 0;
    RepairAdditionalText.Text = PureTextHelper.ToDigitNumber(cost);

    if(resourceType == ResourceType.minerals)
    {
      if(cost > MonoSingleton<UserInfo>.get.minerals)
      {
        RepairAdditionalText.FontStyle = TextUnavailableStyle;
      }

      RepairMineralIcon.Active = cost > 0;
      RepairUraniumIcon.Active = false;
    }
    else if(resourceType == ResourceType.uranium)
    {
      if(cost > MonoSingleton<UserInfo>.get.uranium)
      {
        RepairAdditionalText.FontStyle = TextUnavailableStyle;
      }
      
      RepairMineralIcon.Active = false;
      RepairUraniumIcon.Active = cost > 0;
    }	
  }

  /// <summary>
  /// There is no balance comparison here, so the label always keeps TextAvailableStyle. Only the
  /// icon follows the resource type, and any type other than minerals or uranium leaves both icons
  /// as they were.
  /// </summary>
  private void SetupSellButton(int cost, ResourceType resourceType)
  {
    SellAdditionalText.FontStyle = TextAvailableStyle;
    SellAdditionalText.Active = true;
    SellAdditionalText.Text = PureTextHelper.ToDigitNumber(cost);
    
    if(resourceType == ResourceType.minerals)
    {
      SellMineralIcon.Active = true;
      SellUraniumIcon.Active = false;
    }
    else if(resourceType == ResourceType.uranium)
    {
      SellMineralIcon.Active = false;
      SellUraniumIcon.Active = true;
    }	
  }

  /// <summary>
  /// Only switches which of the three collect icons is visible. An unlisted resource type leaves
  /// them unchanged, and the cost is not shown.
  /// </summary>
  private void SetupCollectButton(ResourceType resourceType)
  {
    if(resourceType == ResourceType.minerals)
    {
      CollectIconMineral.Active = true;
      CollectIconUranium.Active = false;
      CollectIconGoldOre.Active = false;
    }
    else if(resourceType == ResourceType.uranium)
    {
      CollectIconMineral.Active = false;
      CollectIconUranium.Active = true;
      CollectIconGoldOre.Active = false;
    }
    else if(resourceType == ResourceType.gold_ore)
    {
      CollectIconMineral.Active = false;
      CollectIconUranium.Active = false;
      CollectIconGoldOre.Active = true;     
    }
  }

  private void SetupUpgradeNowButton(int cost, ResourceType resourceType)
  {
    UpgradeNowAdditionalText.FontStyle = TextAvailableStyle;
    UpgradeNowAdditionalText.Active = cost > 0;
    UpgradeNowAdditionalText.Text = PureTextHelper.ToDigitNumber(cost);
    
    if(resourceType == ResourceType.minerals)
    {
      if(cost > MonoSingleton<UserInfo>.get.minerals)
      {
        UpgradeNowAdditionalText.FontStyle = TextUnavailableStyle;
      }

      UpgradeNowMineralIcon.Active = cost > 0;
      UpgradeNowUraniumIcon.Active = false;
    }
    else if(resourceType == ResourceType.uranium)
    {
      if(cost > MonoSingleton<UserInfo>.get.uranium)
      {
        UpgradeNowAdditionalText.FontStyle = TextUnavailableStyle;
      }
      
      UpgradeNowMineralIcon.Active = false;
      UpgradeNowUraniumIcon.Active = cost > 0;  
    }
  }  

  /// <summary>
  /// Lays out one or two cost lines. Baselines are captured on the first call so that repeated
  /// calls do not accumulate offsets. With a valid second cost, the first line moves up by half its
  /// height and the second line moves down by half its own. For example, with a baseline Y of 10
  /// and a label height of 20, the first label goes to 20 and the second to 0. Otherwise the first
  /// line goes back to the baseline. The primary cost supports minerals, uranium and gold ore.
  /// </summary>
  private void SetupUpgradeButton(int cost, ResourceType resourceType, int secondCost, ResourceType secondResource)
  {
    // The icon baseline is read from UpgradeMineralIcon only and applied to all three primary
    // icons and both second icons.
    if (_initialUpgradeInfoTextY == int.MinValue)
    {
      _initialUpgradeInfoTextY = UpgradeAdditionalText.Transform.Y;
    }
    
    if (_initialUpgradeIconY == int.MinValue)
    {
      _initialUpgradeIconY = UpgradeMineralIcon.Transform.Y;
    }
    
    UpgradeAdditionalText.FontStyle = TextAvailableStyle;
    UpgradeSecondAdditionalText.FontStyle = TextAvailableStyle;

    UpgradeSecondAdditionalText.Active = secondCost > 0 && secondResource != ResourceType.none;
    UpgradeSecondAdditionalText.Text = PureTextHelper.ToDigitNumber(secondCost);
    UpgradeAdditionalText.Active = true;
    UpgradeAdditionalText.Text = PureTextHelper.ToDigitNumber(cost);
    
    if(resourceType == ResourceType.minerals)
    {
      if(cost > MonoSingleton<UserInfo>.get.minerals)
      {
        UpgradeAdditionalText.FontStyle = TextUnavailableStyle;
      }
      
      UpgradeMineralIcon.Active = true;
      UpgradeUraniumIcon.Active = false;
      UpgradeGoldOreIcon.Active = false;
    }
    else if(resourceType == ResourceType.uranium)
    {
      if (cost > MonoSingleton<UserInfo>.get.uranium)
      {
        UpgradeAdditionalText.FontStyle = TextUnavailableStyle;
      }
      
      UpgradeMineralIcon.Active = false;
      UpgradeUraniumIcon.Active = true;
      UpgradeGoldOreIcon.Active = false;
    }
    else if(resourceType == ResourceType.gold_ore)
    {
      if(cost > MonoSingleton<UserInfo>.get.gold_ore)
      {
        UpgradeAdditionalText.FontStyle = TextUnavailableStyle;
      }
      
      UpgradeMineralIcon.Active = false;
      UpgradeUraniumIcon.Active = false;
      UpgradeGoldOreIcon.Active = true;      
    }
    
    // Both second icons are cleared first. Only minerals or uranium turn one back on, so another
    // second resource shows its number with no icon.
    UpgradeSecondMineralIcon.Active = false;
    UpgradeSecondUraniumIcon.Active = false;
    
    if(secondResource == ResourceType.minerals && secondCost > 0)
    {
      if (secondCost > MonoSingleton<UserInfo>.get.minerals)
      {
        UpgradeSecondAdditionalText.FontStyle = TextUnavailableStyle;
      }
      
      UpgradeSecondMineralIcon.Active = true;
      UpgradeSecondUraniumIcon.Active = false;
    }
    else if(secondResource == ResourceType.uranium && secondCost > 0)
    {
      if (secondCost > MonoSingleton<UserInfo>.get.uranium)
      {
        UpgradeSecondAdditionalText.FontStyle = TextUnavailableStyle;
      }
      
      UpgradeSecondMineralIcon.Active = false;
      UpgradeSecondUraniumIcon.Active = true;
    }
    
    if (secondCost > 0 && secondResource != ResourceType.none)
    {
      UpgradeAdditionalText.Transform.Y = _initialUpgradeInfoTextY + UpgradeAdditionalText.Transform.Height / 2;
      UpgradeAdditionalText.Transform.UpdateTransform();
      
      UpgradeMineralIcon.Transform.Y = _initialUpgradeIconY + UpgradeMineralIcon.Transform.Height / 2;
      UpgradeMineralIcon.Transform.UpdateTransform();
      UpgradeUraniumIcon.Transform.Y = _initialUpgradeIconY + UpgradeUraniumIcon.Transform.Height / 2;
      UpgradeUraniumIcon.Transform.UpdateTransform();
      UpgradeGoldOreIcon.Transform.Y = _initialUpgradeIconY + UpgradeGoldOreIcon.Transform.Height / 2;
      UpgradeGoldOreIcon.Transform.UpdateTransform();
      
      UpgradeSecondAdditionalText.Transform.Y = _initialUpgradeInfoTextY - UpgradeSecondAdditionalText.Transform.Height / 2;
      UpgradeSecondAdditionalText.Transform.UpdateTransform();
      
      UpgradeSecondMineralIcon.Transform.Y = _initialUpgradeIconY - UpgradeSecondMineralIcon.Transform.Height / 2;
      UpgradeSecondMineralIcon.Transform.UpdateTransform();
      UpgradeSecondUraniumIcon.Transform.Y = _initialUpgradeIconY - UpgradeSecondUraniumIcon.Transform.Height / 2;
      UpgradeSecondUraniumIcon.Transform.UpdateTransform();
    }
    else
    {
      UpgradeAdditionalText.Transform.Y = _initialUpgradeInfoTextY;
      UpgradeAdditionalText.Transform.UpdateTransform();
      
      UpgradeMineralIcon.Transform.Y = _initialUpgradeIconY;
      UpgradeMineralIcon.Transform.UpdateTransform();
      UpgradeUraniumIcon.Transform.Y = _initialUpgradeIconY;
      UpgradeUraniumIcon.Transform.UpdateTransform();
      UpgradeGoldOreIcon.Transform.Y = _initialUpgradeIconY;
      UpgradeGoldOreIcon.Transform.UpdateTransform();
    }
  }

	/// <summary>
	/// With no argument (the int.MinValue default), the counter is shown with empty text; otherwise
	/// the seconds are formatted by FormUtility.
	/// </summary>
	public void ShowRequestReinforcementTimer(int value = int.MinValue)
  {
		RequestTimeCounterText.Active = true;
		RequestTimeCounterText.Text = value != int.MinValue ? FormUtility.FormatSecondsTwoMaxNoZeros(value, false, true) : string.Empty;
	}

	/// <summary>
	/// Gap in X between the counter text at 0 and the left edge of its energy icon.
	/// </summary>
	public float BottomCounterIconFromTextXOffset = 2f;
	/// <summary>
	/// Shows the energy gain as "+N" and hides the energy icon. The icon's position is still
	/// updated, so it is ready if it is shown later.
	/// </summary>
	public void SetupRechargeEnergyButton(int value)
  {
		RechargeEnergyCounterText.Active = true;
		RechargeEnergyIcon.Active = false;
		RechargeEnergyCounterText.Text = $"+{PureTextHelper.ToDigitNumber(value)}";
		SetupEnergyCounterAndIconPositions();
	}

	/// <summary>
	/// Pins the counter at X 0 and places the icon's centre past the gap by half the icon width.
	/// For example, with a gap of 2 and an icon width of 16, the icon goes to X 10. The position
	/// does not depend on how long the counter text is.
	/// </summary>
	private void SetupEnergyCounterAndIconPositions()
	{
		LORLEBEX_Text text = RechargeEnergyCounterText.GetLORLEBEXText();
		RechargeEnergyCounterText.Transform.X = 0;
		RechargeEnergyIcon.Transform.X = BottomCounterIconFromTextXOffset + RechargeEnergyIcon.Transform.Width / 2f;
		RechargeEnergyCounterText.Transform.UpdateTransform();
		RechargeEnergyIcon.Transform.UpdateTransform();
	}

	/// <summary>
	/// Recharge-all version of SetupRechargeEnergyButton, with the same "+N" text, hidden icon and
	/// positioning.
	/// </summary>
	public void SetupRechargeAllEnergyButton(int value)
	{
		RechargeAllEnergyCounterText.Active = true;
		RechargeAllEnergyIcon.Active = false;
		RechargeAllEnergyCounterText.Text = $"+{PureTextHelper.ToDigitNumber(value)}";
		SetupEnergyCounterAndIconPositionsRechargeAll();
	}

	/// <summary>
	/// Same placement as SetupEnergyCounterAndIconPositions, applied to the recharge-all counter
	/// and icon.
	/// </summary>
	private void SetupEnergyCounterAndIconPositionsRechargeAll()
	{
		LORLEBEX_Text text = RechargeAllEnergyCounterText.GetLORLEBEXText();
		float textWidth = text.GetTextDimension(false).x;
		RechargeAllEnergyCounterText.Transform.X = 0;
		RechargeAllEnergyIcon.Transform.X = BottomCounterIconFromTextXOffset + RechargeAllEnergyIcon.Transform.Width / 2f;
		RechargeAllEnergyCounterText.Transform.UpdateTransform();
		RechargeAllEnergyIcon.Transform.UpdateTransform();
	}

  /// <summary>
  /// Hides the counter and clears its text, so a later ShowRequestReinforcementTimer without an
  /// argument starts blank.
  /// </summary>
  public void HideRequestReinforcementTimer()
  {
    RequestTimeCounterText.Active = false;
    RequestTimeCounterText.Text = string.Empty;
  }

  /// <summary>
  /// While a boost is running, the label shows the remaining-time text and the button is disabled,
  /// which dims its icon. Otherwise the normal label returns and the button is enabled. The period
  /// label is updated in both cases.
  /// </summary>
  public void UpdateBoostButton(bool boosted, int boostPeriod)
  {
    BoostAdditionalText.Text = FormUtility.FormatSecondsTwoMaxNoZeros(boostPeriod, false, true);

    if(boosted)
    {
      BurstText.Text = GlobalConstants.FormSelectedObjectConstants.ButtonTextBoostLeft;
      DisableButton( "boost");
    }
    else
    {
      BurstText.Text = GlobalConstants.FormSelectedObjectConstants.ButtonTextBurst;
      EnableButton("boost");
    }
  }

  /// <summary>
  /// Unlike UpdateBoostButton, the label choice and the enabled state are independent here: the
  /// caller decides whether a running boost keeps the button clickable.
  /// </summary>
  public void UpdateStatueBoostButton(bool boosted, int boostPeriod, bool enable)
  {
    StatueBoostAdditionalText.Text = FormUtility.FormatSecondsTwoMaxNoZeros(boostPeriod, false, true);

    if(boosted)
    {
      StatueBoostText.Text = GlobalConstants.FormSelectedObjectConstants.ButtonTextBoostLeft;
    }
    else
    {
      StatueBoostText.Text = GlobalConstants.FormSelectedObjectConstants.ButtonTextStatueBoost;
    }

    if(enable)
    {
      EnableButton("statue_boost");
    }
    else
      {
      DisableButton( "statue_boost");
    }
  }

  /// <summary>
  /// Affects every button sharing the content string, not just the first. Enabled is written only
  /// when it actually differs from the target value.
  /// </summary>
  private void ChangeButtonState(string contentString, bool enabled)
  {
    foreach(PureButton button in Buttons)
    {
      if(button.Content.ContentString == contentString && button.Enabled != enabled)
      {
          button.Enabled = enabled;
      }
    }
  }
  
  /// <summary>
  /// With no action list, buttons keep their current visibility and only their colliders are
  /// restored to their original sizes. Otherwise all buttons are hidden, and the ones whose content
  /// string is in the list are shown and collected in Buttons order. Duplicate entries in the list
  /// do not add a button twice.
  /// </summary>
  public void Initialize()
  {
    if(availableActions == null)
    {
      ControlButtonsCollidersSizes(Buttons, false);

      return;
    }

    foreach(PureButton button in Buttons)
    {
      button.Active = false;
    }
    
    ActiveButtons.Clear();
    
    foreach(PureButton button in Buttons)
    {
      if(AvailableActions.Contains(button.Content.ContentString))
      {
        button.Active = true;
        ActiveButtons.Add(button);
      }
    }
    
    // Centres the row on X 0. For example, 3 buttons with ItemsDistance 100 sit at -100, 0 and
    // 100; a single button sits at 0, and an empty row places nothing.
    float pos = - ((float)(ActiveButtons.Count - 1) * ItemsDistance) / 2;
    foreach(PureButton button in ActiveButtons)
    {
      button.Transform.X = pos;
      button.Transform.UpdateTransform();
      pos += ItemsDistance;
    }
    
    ControlButtonsCollidersSizes(ActiveButtons, true);

    // The form widget is inactive while Motion receives the new list of active buttons, and it is
    // reactivated only after that assignment.
    Widget.Active = false;
    Motion.MotionWidgets = ActiveButtons.ToArray();
    Widget.Active = true;
  }

  /// <summary>
  /// Receives the clicked button's content string, the same key used in AvailableActions and
  /// SetResourcesForAction. Nothing is sent when it is null.
  /// </summary>
  public CallbackObject OnButtonClickedCallback;

  private void ItemClicked_PureMessage(object sender)
  {
    PureButton button = sender as PureButton;

    if (OnButtonClickedCallback != null)
    {
      OnButtonClickedCallback.Invoke(button.Content.ContentString);
    }
  }

  /// <summary>
  /// Despite its name, this holds each button's original collider data: width, height, trigger
  /// offset X and trigger offset Y, in that Vector4 order. It is filled once, from Buttons, the
  /// first time it is needed.
  /// </summary>
  private Dictionary<PureButton, Vector4> increasedCollidersSizesButtons = new Dictionary<PureButton, Vector4>();

  private void RememberInitialButtonsCollidersSizes()
  {
    // Filled only while empty, so enlarged sizes are never captured as originals on later calls.
    if (increasedCollidersSizesButtons.Count != 0) return;

    increasedCollidersSizesButtons.Clear();

    foreach(PureButton button in Buttons)
    {
      var buttonColliderInfoVector = new Vector4(button.Transform.Width, button.Transform.Height, button.TriggerOffsetX, button.TriggerOffsetY);
      increasedCollidersSizesButtons.Add(button, buttonColliderInfoVector);
    }
  }

  /// <summary>
  /// Every listed button must have been in Buttons when the originals were captured; otherwise the
  /// dictionary lookup throws. Each call first resets a button to its original size, so
  /// enlargements never stack. When enlarging, every button gains 30 in height with its Y offset
  /// lowered by 15. The outer buttons also gain width: a single button gets +60 and stays centred.
  /// With several buttons, the first gets +30 shifted 15 to the left and the last +30 shifted 15 to
  /// the right, so the extra area is on the row's outer edges. Middle buttons gain only height.
  /// </summary>
  private void ControlButtonsCollidersSizes(List<PureButton> buttons,
    bool increaseLeftRightButtonsCollidersSizes)
  {
    if (buttons == null) return;

    var increaseSize = 30f;
    var halfShift = increaseSize / 2;

    RememberInitialButtonsCollidersSizes();

    for (int i = 0; i < buttons.Count; i++)
    {
      var curButton = buttons[i];

      var buttonColliderInfoVector = increasedCollidersSizesButtons[curButton];

      curButton.Transform.Width = buttonColliderInfoVector[0];
      curButton.Transform.Height = buttonColliderInfoVector[1];
      curButton.TriggerOffsetX = buttonColliderInfoVector[2];
      curButton.TriggerOffsetY = buttonColliderInfoVector[3];

      if (increaseLeftRightButtonsCollidersSizes)
      {
        if (i == 0)
        {
          //first button
          if (buttons.Count == 1)
          {
            curButton.Transform.Width += (increaseSize + increaseSize);
          }
          else
          {
            curButton.Transform.Width += increaseSize;
            curButton.TriggerOffsetX -= halfShift;
          }
        }
        else if (i == buttons.Count - 1)
        {
          //last button
          curButton.Transform.Width += increaseSize;
          curButton.TriggerOffsetX += halfShift;
        }

        curButton.Transform.Height += increaseSize;
        curButton.TriggerOffsetY -= halfShift;
      }
    }
  }

  /// <summary>
  /// Hands the followed object's transform and width to the BubblesRotationForm on this object and
  /// enables it. Anchoring is switched off even when no such component exists, so the anchor cannot
  /// override the position.
  /// </summary>
  internal void ApplyRotationScript(Transform objTransform, int width)
  {
    var script = GetComponent<BubblesRotationForm>();
    if (script != null)
    {
      script.obj_transform = objTransform;
      script.enabled = true;
      script.width = width;
    }
    Transform.Align = PureAnchorAlign.Off;
  }

  /// <summary>
  /// Moves only the button container, not the form itself, so DiscardRotationScript does not reset
  /// this offset.
  /// </summary>
  internal void SetupFormYPosition(float y)
  {
    ItemsContainer.Transform.Y = y;
    ItemsContainer.Transform.UpdateTransform();
  }

  /// <summary>
  /// Undoes ApplyRotationScript: it restores the scale and position captured in Awake, disables the
  /// rotation component when present and re-anchors the form to the bottom.
  /// </summary>
  internal void DiscardRotationScript()
  {
    transform.localScale = _initialScale;
    Transform.X = _initialX;
    Transform.Y = _initialY;
    Transform.UpdateTransform();

    var script = GetComponent<BubblesRotationForm>() as BubblesRotationForm;
    if (script != null)
    {
      script.enabled = false;
    }
    Transform.Align = PureAnchorAlign.Bottom;
  }
}
