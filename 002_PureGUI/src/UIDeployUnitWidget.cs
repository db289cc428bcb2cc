/*
 * Drives one slot of a unit-deploy bar. Refresh takes a DeployUnitsInfo and sets the icon or squad
 * badge, the counter, the stars or hero level, the hero HP bar and the hero control marker. It
 * then picks the state and the gray look, and starts or stops a perk cooldown overlay. The State
 * setter swaps the back sprite, blocks clicks when Locked and raises the static OnSelected event,
 * so subscribed widgets other than the sender drop back to Normal. Update then slides the
 * container between y 0 and SelectedStateY. The cached container transform must be set in OnEnable
 * or Refresh before Update, Clear or the positioning code reads it.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;

[Serializable]
public class UIDeployUnitWidget : UIScrollItem
{
	/// <summary>
	/// Height the container rises to when selected; used by both the instant snap and the per-frame
	/// slide.
	/// </summary>
	public const int SelectedStateY = 6;

	/// <summary>
	/// Shared by every instance; with each widget subscribed on Refresh, selecting one resets any
	/// other selected widget to Normal.
	/// </summary>
	public static Action<UIDeployUnitWidget> OnSelected; 
	public GameObject Container;
	public GameObject EnergyCounterGroup;
	public FxText EnergyCountText;
	public UnityEngine.UI.Image EnergyCountIcon;
	public Image BackNormal;

	public GameObject HeroControlGroup;
	public Image HeroDecorSprite;

	public string NormalStateBackId;	
	public string SelectedStateBackId;
	public string YellowBackId;

	public GameObject ScaleGroup;
	public Image Progress;
	public float ProgressMaxWidth;
	public FxText CountText;
	public FxText HeroLevelText;
	public GameObject IconContainer;
	public Image Icon;

	public GameObject HeroIconContainer;
	public Image HeroIcon;

	public FxText HeroControlText;

	public GameObject StarsGroup;
	public List<Image> Stars;

	public UIBadgeWidget BadgeWidget;


	public CounterSpriteAnimation TargetSpriteAnimation;

	public Image HeroAbilityBorder;
	public CounterSpriteAnimation HeroAbilityBorderAnimation;

	/// <summary>
	/// Set by ControlContainerCashedTransform; read every animated frame and by Clear, which
	/// therefore needs OnEnable or Refresh to have run first.
	/// </summary>
	RectTransform _cachedContainerTran;

	/// <summary>
	/// Refresh subscribes on every call, so this flag keeps the handler from being added to the
	/// static event more than once.
	/// </summary>
	bool _subscribedToWidgetSelectedEvent;

	/// <summary>
	/// Working back sprite ids; hero refreshes may replace them with YellowBackId, so they can
	/// differ from the inspector ids.
	/// </summary>
	string _selectedStateBackId;
	string _normalStateBackId;

	Vector2 _cachedPos = Vector2.zero;

	/// <summary>
	/// Raised by the State setter on a real change; Update keeps sliding until the target y is
	/// reached and then clears it.
	/// </summary>
	bool _needToAnimateWidget;


	/// <summary>
	/// Nullable so ControlResetState can clear it; null reads as Normal, and the next assignment of
	/// any value then counts as a change.
	/// </summary>
	[HideInInspector]
	[SerializeField]
	private DeployWidgetState? state;
	
	public DeployWidgetState State
	{
		get => state == null ? DeployWidgetState.Normal : state.Value;
		set
		{
			// Compared before storing; assigning the current value again triggers no sprite
			// change, slide or event.
			bool changed = state != value;
			state = value;

			if (!state.HasValue || !changed)
				return;

			// Example: Normal to Selected starts the slide up, shows the selected back and raises
			// OnSelected; Selected to Locked shows the normal back and stops click messages.
			_needToAnimateWidget = true;
			ControlSelectedBackSprite();
			
			allowSendClickedMessage = state.Value != DeployWidgetState.Locked;

			if (state.Value == DeployWidgetState.Selected && OnSelected != null)
				OnSelected(this);
		}
	}


	public bool IsBlue;

	[SerializeField]
	[HideInInspector]
	private int unitClass;
	public int UnitClass
	{
		get => unitClass;
		set => unitClass = value;
	}


	[SerializeField]
	[HideInInspector]
	private int unitCount;
	public int UnitCount
	{
		get => unitCount;
		set => unitCount = value;
	}


	/// <summary>
	/// Use-left count from the previous refresh of the same hero; a drop between refreshes starts
	/// the target animation.
	/// </summary>
	int? _lastUserLeftCount;

	/// <summary>
	/// Kept so the cooldown coroutine reads the latest data each frame.
	/// </summary>
	DeployUnitsInfo _duiData=null;

	static Vector2 Zero = Vector2.zero;
	static Vector2 SelectedStatePosition = new Vector2(0f,SelectedStateY);

	void ControlContainerCashedTransform()
	{
		if (_cachedContainerTran == null)
			_cachedContainerTran = Container.GetComponent<RectTransform>();
	}

	/// <summary>
	/// Inspector ids are used only while the working ids are empty, so ids chosen by a hero refresh
	/// survive a disable and enable.
	/// </summary>
	protected override void OnEnable()
	{
		base.OnEnable();

		if (string.IsNullOrEmpty(_selectedStateBackId))
			_selectedStateBackId = SelectedStateBackId;

		if (string.IsNullOrEmpty(_normalStateBackId))
			_normalStateBackId = NormalStateBackId;

		ControlContainerCashedTransform();
	}

	/// <summary>
	/// Leaves the static event and stops both animations and the cooldown job, so a disabled widget
	/// does no per-frame work and is not reset by other selections.
	/// </summary>
	protected override void OnDisable()
	{
		base.OnDisable();

		UnsubscribeFromWidgetSelectedEvent();
		TargetSpriteAnimation.StopAnimation();
		HeroAbilityBorderAnimation.StopAnimation();

		ReleasePerkCooldownJob();
	}

	public void SubscribeToWidgetSelectedEvent()
	{
		if (_subscribedToWidgetSelectedEvent)
			return;

		OnSelected += OnDeployUnitWidgetSelected;
		_subscribedToWidgetSelectedEvent = true;
	}
	
	public void UnsubscribeFromWidgetSelectedEvent()
	{
		OnSelected -= OnDeployUnitWidgetSelected;
		_subscribedToWidgetSelectedEvent = false;
	}

	public void ClearProgress()
	{
		ScaleGroup.SetActive(false);
		SetProgress(1f);
	}

	private void SetProgress(float value)
	{
		// Width is linear in value; 0.5 with ProgressMaxWidth 100 gives 50, with the height kept.
		Progress.rectTransform.sizeDelta = new Vector2(ProgressMaxWidth * value, Progress.rectTransform.sizeDelta.y);
	}
	
	void Update()
	{
		ControlMovementOnSelectionStateChanged();
	}

	void OnDeployUnitWidgetSelected(UIDeployUnitWidget item)
	{
		// The sender is skipped so the newly selected widget keeps its state.
		if (item == this)
			return;

		if (State == DeployWidgetState.Selected)
			State = DeployWidgetState.Normal;
	}

	public void SetStars(int number)
	{
		// All stars are hidden first so a smaller count leaves none stale; the count is capped at
		// the list size, and zero or less shows none.
		for (int i = 0; i < Stars.Count;i++)
			Stars[i].gameObject.SetActive(false);

		number = Mathf.Min(Stars.Count, number);

		for (int i = 0; i < number; i++)
			Stars[i].gameObject.SetActive(true);
	}

	protected override void Refresh(IScrollItemData data)
	{
		base.Refresh(data);

		ControlWidgetBordersStyle();

		// Working ids are set before anything below reads them through ControlSelectedBackSprite
		// or the State setter.
		_normalStateBackId = GetNormalStateBackId();
		_selectedStateBackId = GetSelectedStateBackId();

		ControlContainerCashedTransform();

		SubscribeToWidgetSelectedEvent();

		DeployUnitsInfo info = data as DeployUnitsInfo;
		_duiData = info;
		
		// These two run before UnitClass is updated, so they compare against the class shown last;
		// a recycled slot with a new unit starts from Normal.
		ControlStateReset(info);
		ControlHeroHpProgress(info);
		ControlTargetSpriteAnimation(info);

		UnitClass = info.ClassId;
		
		// Class id -1 marks an empty slot: icons, count and stars are hidden and the block below
		// is skipped.
		bool activeByClassID = info.ClassId != -1;

		CountText.gameObject.SetActive(activeByClassID);

		StarsGroup.SetActive(activeByClassID);
		Icon.gameObject.SetActive(activeByClassID);
		HeroIcon.gameObject.SetActive(activeByClassID);
		HeroLevelText.gameObject.SetActive(false);
		BadgeWidget.gameObject.SetActive(false);

		HeroIconContainer.SetActive(false);
		IconContainer.SetActive(false);

		if (activeByClassID)
		{
			// Icon priority: explicit resource path, then the squad badge for the one fixed class
			// id compared here, then the atlas sprite named by the class id in the hero or unit
			// container.
			if (!string.IsNullOrEmpty(info.DeployIcon))
			{
				Icon.sprite = Resources.Load<Sprite>(info.DeployIcon);
				IconContainer.SetActive(Icon.sprite != null);
			}
			else if (info.ClassId == 45200)
			{
				InitSquadBadge();
			}
			else
				SetupIcon(info.ClassId, info.Hero ? HeroIconContainer : IconContainer, info.Hero ? HeroIcon : Icon);

			EnergyCounterGroup.SetActive(info.Energy != null);

			if (info.Energy != null)
			{
				CountText.gameObject.SetActive(false);
				SetupEnergyCounter(info);
			}
			else if (info.Count > 0 && info.Count < int.MaxValue)
			{
				CountText.gameObject.SetActive(!info.Hero);
				CountText.text = info.Count.ToString();
			}
			else
				CountText.gameObject.SetActive(false);

			// Heroes show the level as text and no stars.
			SetStars(info.Hero ? 0 : info.Level);
			HeroLevelText.gameObject.SetActive(info.Hero);
			HeroLevelText.text = info.Level.ToString();
		}

		ControlSelectedBackSprite(info);

		// A unit with no energy cost counts as affordable.
		bool HasEnergyToCreate = (info.Energy == null || MonoSingleton<UserInfo>.get.energy >= info.Energy.Value);

		ControlState(info, activeByClassID, HasEnergyToCreate);

		// Example: a non-hero with Count 0 is grayed here and Locked by ControlState.
		bool grayScale = info.Disabled || !HasEnergyToCreate || info.Count == 0 || (info.Hero && State == DeployWidgetState.Locked);

		ControlGrayScale(grayScale);

		// Snaps to the resting y for the final state; a later Update finds the container already
		// at its target and clears the slide flag.
		ControlWidgetAnchoredPosition();

		// The overlay runs only for a perk with a cooldown time that is not grayed and not yet
		// available at server time; otherwise the fill is cleared.
		if (info.perkCooldownAt > 0L && !grayScale && !Perk.PerkIsAvailable(info.Code, MonoSingleton<SyncQueue>.get.serverTime))
			StartPerkCooldownJob();
		else
			ReleasePerkCooldownJob();
	}

	void SetupIcon(int unitClass, GameObject iconContainer, Image icon)
	{
		if (icon.SetImageFromAtlas(unitClass.ToString()))
			iconContainer.SetActive(true);
		else
			iconContainer.SetActive(false);
	}

	private void ControlStateReset(DeployUnitsInfo info)
	{
		if (UnitClass != info.ClassId)
		{
			State = DeployWidgetState.Normal;
			ReleasePerkCooldownJob();
		}
	}

	private void ControlTargetSpriteAnimation(DeployUnitsInfo info)
	{
		// Non-heroes and a changed class drop the remembered count, so no false drop is seen.
		if (!info.Hero || UnitClass != info.ClassId)
		{
			_lastUserLeftCount = null;
		}

		HeroControlGroup.SetActive(false);

		if (!info.Hero || ConfigConstants.hero_control == 0)
			return;
		else
		{
			// Keeps the marker up while its animation still plays and uses remain.
			bool animationRunning = info.UseControlCount > 0 && TargetSpriteAnimation.Running;

			// Example: last count 3, now 2, so the animation starts.
			bool animationStarted = _lastUserLeftCount != null && _lastUserLeftCount.Value > info.UseLeftCount;

			HeroControlGroup.SetActive((info.HeroHasAbilityToControlTarget() || animationStarted || animationRunning) && info.HeroCurrentState != DeployUnitsInfo.HeroState.Died);
			HeroControlText.text = info.UseLeftCount.ToString();

			if (info.HeroCurrentState != DeployUnitsInfo.HeroState.Died)
			{
				if (animationStarted)
				{
					TargetSpriteAnimation.StartAnimation((sender, res) => 
					{
						// Reads info when the animation ends, hiding the marker if no uses remain
						// by then.
						if (info.UseLeftCount == 0)
							HeroControlGroup.SetActive(false);
					});
				}
			}
		}

		// The early return above skips this, so counts are tracked only for heroes while hero
		// control is on.
		_lastUserLeftCount = info.UseLeftCount;
	}

	void ControlState(DeployUnitsInfo info, bool activeByClassID, bool HasEnergy)
	{
		// Non-heroes lock when the slot is filled but empty or unaffordable; heroes lock when dead
		// or unable to control a target or deploy a perk, and otherwise take info.State.
		if (!info.Hero)
		{
			if (activeByClassID && (info.Count == 0 || !HasEnergy))
			{
				ControlResetState(info);
				State = DeployWidgetState.Locked;
			}
			else 
				State = info.State;
		} 
		else
			State = info.HeroCurrentState != DeployUnitsInfo.HeroState.Died && info.HeroCanControlTargetOrHasPerkToDeploy() ? info.State : DeployWidgetState.Locked;
	}

	void ControlResetState(DeployUnitsInfo info)
	{
		// Clearing the field directly makes the following Locked assignment count as a change, so
		// its sprite, slide and click blocking run again.
		if (info.State != State)
		{
			state = null;
		}
	}

	void ControlHeroHpProgress(DeployUnitsInfo info)
	{
		// Shown only for an active hero with a positive HP share; float.Epsilon excludes exact
		// zero.
		bool enableGroup = info.Hero && info.HeroIsAtActiveState() && info.HeroLeftHpPart > float.Epsilon;

		ScaleGroup.SetActive(enableGroup);

		if (enableGroup)
			SetProgress(info.HeroLeftHpPart);
	}

	void InitSquadBadge()
	{
		SyncData.Badge squadBadge = null;

		if (ClassSingleton<LibModel>.get.OurSquadBasicInfo != null)
			squadBadge = ClassSingleton<LibModel>.get.OurSquadBasicInfo.badge;
		// Falls back to the default badge; if that is null too, the badge stays hidden as Refresh
		// left it.
		if (squadBadge == null)
			squadBadge = SyncData.Badge.GetDefaultBage();

		if (squadBadge == null)
			return;

		BadgeWidget.gameObject.SetActive(true);
		BadgeWidget.InitWithBadge(squadBadge);
		BadgeWidget.SetScale(ConfigConstants.badge_dbl_deploy_widget_scale, ConfigConstants.badge_single_deploy_widget_scale);
	}
	
	void SetupEnergyCounter(DeployUnitsInfo info)
	{
		EnergyCountText.text = TextHelper.ToDigitNumber(info.Energy.Value);
	}
	
	public void ControlGrayScale(bool gray)
	{
		Icon.SetGrayScale(gray);
		HeroIcon.SetGrayScale(gray);
		
		BackNormal.SetGrayScale(gray);
		EnergyCountIcon.SetGrayScale(gray);

		BadgeWidget.SetGrayscalesValueForStates(gray);

		for (int i = 0; i < Stars.Count; i++)
			Stars[i].SetGrayScale(gray);
	}

	public void ControlSelectedBackSprite(DeployUnitsInfo info)
	{
		HeroDecorSprite.gameObject.SetActive(false);
		HeroAbilityBorder.gameObject.SetActive(false);
		
		// Uses info.State for the sprite but the widget State for the ability border, and stores
		// the chosen ids so later setter calls reuse them.
		if (!info.Hero)
		{
			BackNormal.SetImageFromAtlas(info.State != DeployWidgetState.Selected
				? _normalStateBackId
				: _selectedStateBackId);
		}
		else
		{
			// A deployed hero that has and can deploy a perk gets the decor sprite and the yellow
			// back for both states.
			var activeHeroStance = info.HeroCurrentState == DeployUnitsInfo.HeroState.HeroDeployed && info.HeroHasAndCanPerkToDeploy();

			HeroDecorSprite.gameObject.SetActive(activeHeroStance);

			_normalStateBackId = activeHeroStance 
				? GetHeroDeployedAndCanDeployPerkBackID() 
				: GetNormalStateBackId();

			_selectedStateBackId = activeHeroStance 
				? GetHeroDeployedAndCanDeployPerkBackID(true) 
				: GetSelectedStateBackId(); 

			GetBack(info.State).SetImageFromAtlas(info.State != DeployWidgetState.Selected
				? _normalStateBackId
				: _selectedStateBackId);

			if (activeHeroStance && State == DeployWidgetState.Selected)
			{
				HeroAbilityBorder.gameObject.SetActive(true);
				if (!HeroAbilityBorderAnimation.Running)
					HeroAbilityBorderAnimation.StartAnimation();
			}
			else
			{
				HeroAbilityBorderAnimation.StopAnimation();
			}
		}
	}

	public void Clear()
	{
		// int.MinValue differs from any class id, so the next Refresh resets the state.
		UnitClass = int.MinValue;
		State = DeployWidgetState.Normal;
		_cachedContainerTran.anchoredPosition = Vector2.zero; 
		UnitCount = 0;
		CountText.text = string.Empty;
		HeroLevelText.text = string.Empty;
		EnergyCountText.text = string.Empty;
		SetStars(0);
	}


	Job _perkCooldownJob = null;
	public Image PerkCooldownBack;
	public float SelectedMotionSpeed;

	public Image PerkCooldownBackImage
	{
		get
		{
			return PerkCooldownBack;
		}
	}

	void ReleasePerkCooldownJob()
	{
		// Can run with no job; it then only clears the fill. The completion handler is detached
		// before the job is killed.
		PerkCooldownBackImage.fillAmount = 0f;
		if (_perkCooldownJob != null)
		{
			_perkCooldownJob.jobComplete -= PerkCooldownJobCompletedHabdler;
			JobHelper.kill_job(_perkCooldownJob);
			_perkCooldownJob = null;
		}
	}

	void StartPerkCooldownJob()
	{
		// A running job is kept; otherwise leftovers are released before a new one starts.
		if (JobHelper.is_running(_perkCooldownJob))
			return;

		ReleasePerkCooldownJob();

		ControlCooldownPerkImageActivity();

		_perkCooldownJob = Job.make(PerkCooldownCoroutine());
		_perkCooldownJob.jobComplete += PerkCooldownJobCompletedHabdler;
		_perkCooldownJob.start();
	}

	void PerkCooldownJobCompletedHabdler(bool val)
	{
		ReleasePerkCooldownJob();
	}

	IEnumerator PerkCooldownCoroutine()
	{
		// Runs each frame until the perk is available or data is gone; completion then releases
		// the job and zeroes the fill.
		while (_duiData!=null && !Perk.PerkIsAvailable(_duiData.Code, MonoSingleton<SyncQueue>.get.serverTime))
		{
			// A zero period ends the loop before the division below.
			if (_duiData.perkCooldownPeriod == 0)
				yield break;

			// Fill is the returned time over the period, clamped to 0..1; 30 over 60 gives 0.5.
			PerkCooldownBackImage.fillAmount = Mathf.Clamp01((float)Perk.PerkIsAvailableAtTime(_duiData.Code, MonoSingleton<SyncQueue>.get.serverTime) / (float)_duiData.perkCooldownPeriod);
			yield return null;
		}
	}

	#region GETTING & SETTING WIDGET PROPS

	string GetNormalStateBackId()
	{
		return NormalStateBackId;
	}

	string GetSelectedStateBackId()
	{
		return SelectedStateBackId;
	}

	string GetHeroDeployedAndCanDeployPerkBackID(bool selected = false)
	{
		return YellowBackId;
	}

	Image GetBack(DeployWidgetState state)
	{
		return BackNormal;
	}

	#endregion

	#region WIDGET ANIMATION

	void ControlSelectedBackSprite()
	{
		string stateSpriteId = string.Empty;

		// Locked and Normal share the normal back; only Selected uses the selected id.
		switch (state.Value)
		{
			case DeployWidgetState.Selected:
				stateSpriteId = _selectedStateBackId;
				break;

			case DeployWidgetState.Locked:
				stateSpriteId = _normalStateBackId;
				break;

			case DeployWidgetState.Normal:
			default:
				stateSpriteId = _normalStateBackId;
				break;
		}

		BackNormal.SetImageFromAtlas(stateSpriteId);
	}

	void ControlMovementOnSelectionStateChanged()
	{
		if (!_needToAnimateWidget)
			return;

		float preValue = _cachedContainerTran.anchoredPosition.y;
		float newValue = preValue;

		// Moves SelectedMotionSpeed units per second; at speed 30 and 0.1 s per frame, 0 reaches 6
		// in two frames, the second clamped to 6.
		if (State != DeployWidgetState.Selected)
		{
			if (newValue > 0f) 
				newValue -= Time.smoothDeltaTime * SelectedMotionSpeed;

			if (newValue <= 0f)
			{
				newValue = 0f;
				_needToAnimateWidget = false;
			}
		} 
		else if (State == DeployWidgetState.Selected)
		{
			if (newValue < SelectedStateY)
				newValue += Time.smoothDeltaTime * SelectedMotionSpeed;

			if (newValue >= SelectedStateY)
			{
				newValue = SelectedStateY;
				_needToAnimateWidget = false;
			}
		}

		// Writes only when y moved, leaving x at 0.
		if (preValue != newValue)
		{
			_cachedPos.x = 0;
			_cachedPos.y = newValue;
			_cachedContainerTran.anchoredPosition = _cachedPos;
		}
	}

	void ControlWidgetAnchoredPosition()
	{
		_cachedContainerTran.anchoredPosition = State != DeployWidgetState.Selected ? Zero : SelectedStatePosition;
	}

	public void ControlWidgetBordersStyle()
	{

	}

	void ControlCooldownPerkImageActivity()
	{

	}

	#endregion

}
