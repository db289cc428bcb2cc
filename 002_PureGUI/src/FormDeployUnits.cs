/*
 * Builds the deploy bar: a scroll list of unit entries, plus a row of perk widgets anchored to the
 * right edge, with frames and counters sized to the screen. SetupScroll lays out the perks first
 * and gives the scroll whatever width is left. UpdateWidgets refreshes the counters and perks,
 * sorts the unit data heroes first and pushes it into the scroll; it reads _units, which
 * RefreshUnitsDataList builds from Units. Selection arrives through the static
 * DeployUnitWidget.OnSelected event and is held in SelectedUnitClass and _selectedDeployUnitsInfo
 * until a deploy, a disable or a new selection changes it. A screen size change reruns both layout
 * and refresh.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

using PureGUI;

public class FormDeployUnits : PureForm
{
	public PureScrollList Scroll;
	
	public Callback HeroPerkToDeployClicked;

	[HideInInspector]
	public int SelectedUnitClass = -1;
	/// <summary>
	/// Both maps are keyed by class or perk id and hold a count; being sorted, they are iterated in
	/// ascending key order.
	/// </summary>
	public SortedDictionary<int, int> Units;
	public SortedDictionary<int, int> Perks;
	
	/// <summary>
	/// Pool of perk widgets reused across layouts; it only grows, and the widgets not needed for
	/// the current Perks are switched off and cleared.
	/// </summary>
	private List<DeployUnitWidget> PerksList = new List<DeployUnitWidget>();
	
	public DynamicClippingSetup ClippingSetup;
	
	public PureWidget OnlineUnitsGroup;
	public PureWidget PerksGroup;
	/// <summary>
	/// x is added to every perk's X as the offset from the group's right edge, and y is added to
	/// every perk's Y as the offset from its bottom edge.
	/// </summary>
	public Vector2 PerksGroupElementsRightXBottomYOffsets;
	public float MinOffsetBetweenDeployUnitsScrollAndPerks = 0.0f;
	
	public PureWidget PerkWidgetPrefab;
	public PureWidget EnergyCounterGroup;
	public PureLORLEBEXLabelWidget OnlineUnitsCounter;
	public PureLORLEBEXLabelWidget EnergyCounter;

	public PureSprite LeftFrame;
	public PureSprite RightFrame;
	public PureSprite OnlineUnitsCounterBack;
	public PureSprite EnergyCounterBack;

	/// <summary>
	/// Holds the back sprite's X in x and its width in y.
	/// </summary>
	private Vector2? _onlineUnitsCounterBackInitialTransformParams;
	private Vector2? _energyCounterBackInitialTransformParams;

	public int MinScrollVisibleItemsToCut;
	
	private float _progressMaxWidth;
	private float _scrollWidth;
	
	public float BackTextXAdditionAtEdges;
	
	private DeployUnitsInfo _selectedDeployUnitsInfo;
	/// <summary>
	/// Copied into every DeployUnitsInfo built, so perk widgets show cooldown only after a refresh.
	/// </summary>
	private bool _cooldownIsActive;

	private List<DeployUnitsInfo> _units = new List<DeployUnitsInfo>();
	
	protected override void OnEnable ()
	{
		base.OnEnable();
		
		ResetCooldownFlag();
		
		// Both subscriptions are removed in OnDisable; the OnSelected event is static, so leaving
		// it attached would keep calling a disabled form.
		PureCamera.Instance.OnScreenDimensionChangeCallback += OnScreenDimensionChangeHandler;
		DeployUnitWidget.OnSelected += OnDeployUnitWidgetSelected;
	}
	
	protected override void OnDisable ()
	{
		base.OnDisable();
		
		SelectedUnitClass = -1;
		_selectedDeployUnitsInfo = null;
		
		ResetCooldownFlag();
		
		PureCamera.Instance.OnScreenDimensionChangeCallback -= OnScreenDimensionChangeHandler;
		DeployUnitWidget.OnSelected -= OnDeployUnitWidgetSelected;
	}
	
	/// <summary>
	/// Turns every pooled widget off first, then reactivates one per perk in key order, creating a
	/// new widget only when the pool runs out, so the active widgets are always the first
	/// Perks.Count entries.
	/// </summary>
	private void InitializePerksItems()
	{
		SwitchOffPerksWidgets();

		DeployUnitWidget item;
		
		int index = 0;
		
		foreach (KeyValuePair<int, int> pair in Perks)
		{
			item = index < PerksList.Count ? PerksList[index] : CreateNewPerkWidget();
			item.Active = true;
			
			if (index >= PerksList.Count)
			{
				PerksList.Add(item);
			}
			
			RefreshPerkItemDeployInfoData(item, pair.Key, Perks[pair.Key]);
			
			++index;
		}
		
	}
	
	private DeployUnitWidget CreateNewPerkWidget()
	{
		var widget = Instantiate(PerkWidgetPrefab) as DeployUnitWidget;
		widget.Transform.Parent = PerksGroup.Transform;
		
		FormUtility.SetLayer(PerksGroup.gameObject.layer, widget.gameObject);
		
		return widget;
	}
	
	private void SwitchOffPerksWidgets()
	{
		for (int i = 0; i < PerksList.Count; i++)
		{
			var widget = PerksList[i];
			widget.Active = false;
			widget.Clear();
		}
	}
	
	private void RefreshPerkItemDeployInfoData(DeployUnitWidget item, int perkId, int count)
	{
		var info = GetRefreshedDeployUnitsInfoData(perkId, count);		
		item.Refresh(info);
	}
	
	/// <summary>
	/// Places the active perks from right to left and returns their total width. Example: three
	/// active perks of width 100 and an offset x of -10 give X values of -60, -160 and -260, and a
	/// total of 300 + 10 = 310.
	/// </summary>
	private float InitializePerksAndSetPositionsToActivePerksWidgetsAndGetPerksTotalWidth()
	{
		InitializePerksItems();
		
		var totalPerksWidth = 0.0f;
		var perkIndex = PerksList.Count - 1;
		
		for (int i = PerksList.Count - 1; i >= 0; i--)
		{
			var widget = PerksList[i];
			
			if (!widget.Active)
			{
				continue;
			}
			
			widget.Transform.X = -((PerksList.Count - 1 - perkIndex) * widget.Transform.Width) - (widget.Transform.Width / 2.0f) + PerksGroupElementsRightXBottomYOffsets.x;
			widget.Transform.Y = -(widget.Transform.Height / 2.0f) + PerksGroupElementsRightXBottomYOffsets.y;
			
			totalPerksWidth += widget.Transform.Width;
			
			--perkIndex;
		}
		
		// The edge offset counts only when at least one perk is shown; a zero result lets
		// SetupScroll skip the perk gap as well.
		totalPerksWidth += totalPerksWidth == 0 ? 0 : -PerksGroupElementsRightXBottomYOffsets.x;
		
		return totalPerksWidth;
	}

	private void OnScreenDimensionChangeHandler(object obj)
	{
		SetupScroll();
		UpdateWidgets();
	}
	
	public void UpdateOnlineUnitsLimit(int deployedUnits, int maxUnits)
	{
		OnlineUnitsCounter.Text = string.Format(
			"{0}/{1}", 
			deployedUnits, 
			maxUnits);

		SetupOnlineUnitsCounterBackWidthAndPosition(_onlineUnitsCounterBackInitialTransformParams, 
		                                            OnlineUnitsCounter, 
		                                            OnlineUnitsCounterBack);
		
	}

	/// <summary>
	/// Resizes the back sprite to the text width plus BackTextXAdditionAtEdges, and shifts it by
	/// half the change so the side facing the anchor stays put. When initialXAndWidth is null, the
	/// sprite's current X and width are used as the baseline. Example: baseline X 0 and width 40,
	/// text 50, addition 10: width 60, shift 10, so X is 10 under a BottomLeft parent and -10
	/// otherwise. Empty text width leaves the sprite unchanged.
	/// </summary>
	private void SetupOnlineUnitsCounterBackWidthAndPosition(Vector2? initialXAndWidth, PureLORLEBEXLabelWidget counter, PureSprite counterBack)
	{

		if (initialXAndWidth == null)
		{
			initialXAndWidth = new Vector2(counterBack.Transform.X, counterBack.Transform.Width);
		}

		var counterSpriteWidth = counter.GetTextWidth();	
		
		if (counterSpriteWidth == 0)
		{
			return;
		}
		
		counterBack.Transform.Width = counterSpriteWidth + BackTextXAdditionAtEdges;		

		var widthMiddle = (counterBack.Transform.Width - initialXAndWidth.Value.y) / 2.0f;
		
		counterBack.Transform.X = counter.Transform.Parent.Align == PureAnchorAlign.BottomLeft ? 
			initialXAndWidth.Value.x + widthMiddle : 
				initialXAndWidth.Value.x - widthMiddle;
		
		counterBack.Transform.UpdateTransform();
	}
	
	/// <summary>
	/// Sizes the scroll to the space left after the perks, the perk gap and both frames. Example:
	/// screen 1000, perks 310, gap 20, frames 30 each leaves 610. With an element size of 100 and 8
	/// units (800 wide), itemFit rounds 6.1 to 6; if MinScrollVisibleItemsToCut is at most 6, the
	/// width becomes 550 so half an item shows at the cut, otherwise 610. When every item fits, the
	/// width is the items' width plus 0.1, the frames hide and the scroll locks.
	/// </summary>
	public void SetupScroll()
	{	
		var perksTotalWidth = InitializePerksAndSetPositionsToActivePerksWidgetsAndGetPerksTotalWidth();
		
		var screenWidth = PureCamera.Instance.ScreenWidth * PureCamera.Instance.AspectDPI;
		var screenHeight = PureCamera.Instance.ScreenHeight * PureCamera.Instance.AspectDPI;
		
		var _maxScrollWidth = screenWidth - perksTotalWidth +
								(perksTotalWidth == 0 ? 0 : -MinOffsetBetweenDeployUnitsScrollAndPerks)
								- (LeftFrame.Transform.Width + RightFrame.Transform.Width);
		
		var maxItemsWidth = Units.Count * Scroll.ElementDefaultSize;
		
		int itemFit = (int)(_maxScrollWidth / Scroll.ElementDefaultSize + 0.5f);
		
		_scrollWidth = _maxScrollWidth < maxItemsWidth 
						? (itemFit >= MinScrollVisibleItemsToCut 
						   ? itemFit * Scroll.ElementDefaultSize - Scroll.ElementDefaultSize / 2.0f
						   : _maxScrollWidth)
						: maxItemsWidth + 0.1f;
		
		// Compared before the width is assigned, so a full scroll reset happens only when the
		// width really changes.
		var needScrollLayout = _scrollWidth != Scroll.Transform.Width;
		
		var lockScroll = _maxScrollWidth >= maxItemsWidth;
		
		RightFrame.Active = !lockScroll;
		LeftFrame.Active = !lockScroll;

		// With frames shown, the scroll starts at the left frame's right edge; without them, it
		// starts at the frame's centre.
		var leftFrameXInitial = lockScroll ? LeftFrame.Transform.X : LeftFrame.Transform.X + LeftFrame.Transform.Width / 2;

		Scroll.Transform.X = leftFrameXInitial + _scrollWidth / 2;
		
		Scroll.Transform.Width = _scrollWidth;
		
		if (!lockScroll)
		{
			RightFrame.Transform.X = LeftFrame.Transform.X + _scrollWidth + RightFrame.Transform.Width;
		}
		
		// Converts the scroll's left edge from centre-based coordinates to an offset from the
		// screen's left side, keeps the existing clipping height, and widens the area by one frame
		// width.
		ClippingSetup.ManualResetClippingSetup(new Rect(
			-screenWidth / 2 + leftFrameXInitial - LeftFrame.Transform.Width / 2,			
			screenHeight/2 - ClippingSetup.Area.height, 			
			_scrollWidth + RightFrame.Transform.Width, 
			ClippingSetup.Area.height));

		
		if (needScrollLayout)
		{
			Scroll.ResetScroll();
		}
		
		// The position and base item are reset on every layout, even when the width is unchanged.
		Scroll.ResetScrollPosAndBaseItem();
		
		Scroll.Transform.UpdateTransform();
		Scroll.Locked = lockScroll;		
	}
	
	/// <summary>
	/// Reached by a message from a child widget and resolved to its parent DeployUnitWidget; only a
	/// Normal widget becomes Selected, and any other state is left alone.
	/// </summary>
	private void ItemClicked_PureMessage(object sender)
	{
		var widget = FormUtility.FindParentWidgetItem<DeployUnitWidget>(sender as PureWidget);
		
		if (widget == null)
		{
			return;
		}
		
		if (widget.State == DeployWidgetState.Normal)
		{
			widget.State = DeployWidgetState.Selected;
		}
	}	
	
	/// <summary>
	/// Returns the previously selected data to Normal before recording the new class and data. A
	/// hero that is already deployed triggers HeroPerkToDeployClicked instead of a new deploy.
	/// </summary>
	private void OnDeployUnitWidgetSelected(DeployUnitWidget item)
	{
		if (_selectedDeployUnitsInfo != null)
		{
			_selectedDeployUnitsInfo.State = DeployWidgetState.Normal;
			_selectedDeployUnitsInfo = null;
		}
		
		SelectedUnitClass = item.UnitClass;
		
		_selectedDeployUnitsInfo = item.ScrollItemData as DeployUnitsInfo; 
		
		if (_selectedDeployUnitsInfo != null)
		{
			_selectedDeployUnitsInfo.State = DeployWidgetState.Selected;
			
			if (_selectedDeployUnitsInfo.Hero && 
				_selectedDeployUnitsInfo.HeroDeployed && 
				HeroPerkToDeployClicked != null)
			{
				HeroPerkToDeployClicked();
			}
		}
	}
	
	/// <summary>
	/// Called after a deployment. For a unit, it rebuilds the info from the current Units count and
	/// copies the fields into the existing data object, so the scroll keeps the same reference that
	/// RefreshDeployUnitWidgeIfVisible looks up. A hero with a count above zero is marked deployed
	/// and loses the selection. With perkToDeploy set, only the perk widgets are refreshed.
	/// </summary>
	public void DeployUnit(bool perkToDeploy = false)
	{
		RefreshEnergyAndOnlineUnitsCounters();
		
		if (!perkToDeploy)
		{
			if (_selectedDeployUnitsInfo == null)
			{
				return;
			}
			
			// The Units indexer requires SelectedUnitClass to be a key in Units.
			var newInfo = GetRefreshedDeployUnitsInfoData(SelectedUnitClass, Units[SelectedUnitClass]);
			
			if (newInfo.Hero && newInfo.Count > 0)
			{
				SelectedUnitClass = -1;
				newInfo.State = DeployWidgetState.Normal;
				newInfo.HeroDeployed = true;
			}
			
			_selectedDeployUnitsInfo.HeroDeployed = newInfo.HeroDeployed;
			_selectedDeployUnitsInfo.Count = newInfo.Count;
			_selectedDeployUnitsInfo.State = newInfo.State;
			
			RefreshDeployUnitWidgeIfVisible(_selectedDeployUnitsInfo);
			
			if (newInfo.HeroDeployed)
			{
				_selectedDeployUnitsInfo = null;
			}
		}
		else
		{
			RefreshPerksItemWidgets();
		}
	}
	
	/// <summary>
	/// Finds the scroll data by class id and resets its count from Units; a class that is absent
	/// from the scroll data is ignored.
	/// </summary>
	public void LockHeroPerkIfDied(int unitClass)
	{
		var deployInfo = Scroll.ItemsData.Find(el => (el as DeployUnitsInfo).ClassId == unitClass) as DeployUnitsInfo;
		
		if (deployInfo == null)
		{
			return;
		}
		
		deployInfo.Count = Units [unitClass];
		
		RefreshDeployUnitWidgeIfVisible(deployInfo);
	}
		
	/// <summary>
	/// Only a widget the scroll is currently using is redrawn; data for off-screen entries is still
	/// updated by the caller.
	/// </summary>
	private void RefreshDeployUnitWidgeIfVisible(DeployUnitsInfo info)
	{
		var scrollItem = Scroll.GetUsedElementItem(info);
		
		if (scrollItem != null)
		{
			scrollItem.Refresh(info);
		}
	}
	
	/// <summary>
	/// Runs only in battle; without perks the energy group is hidden and its text is not touched.
	/// </summary>
	private void RefreshEnergyAndOnlineUnitsCounters()
	{
		if (MonoSingleton<App>.get.AppState == AppState.Battle)
		{
			var hasPerks = Perks != null && Perks.Count > 0;
			
			EnergyCounterGroup.Active = hasPerks;
			
			if (!hasPerks)
			{
				return;
			}
			
			EnergyCounter.Text = string.Format(GlobalConstants.DialogStrings.EnergyCounter, MonoSingleton<UserInfo>.get.energy.ToString());
				
			SetupOnlineUnitsCounterBackWidthAndPosition(_energyCounterBackInitialTransformParams, 
			                                            EnergyCounter, 
			                                            EnergyCounterBack);
		}
	}
	
	public void RefreshUnitsDataList()
	{
		_units.Clear();

		foreach (var pair in Units)
		{
			_units.Add(GetRefreshedDeployUnitsInfoData(pair.Key, pair.Value));
		}
	}
	
	/// <summary>
	/// Builds a fresh DeployUnitsInfo. For every class id other than 45200, it takes the upgrade
	/// code from user data, falls back to classId + 1 when that is 0, and reads the level only
	/// after the tutorial. If the code is listed under perks in the config, the count and energy
	/// cost come from PerksDeployHelper rather than from unitsCount. For class 45200 the code stays
	/// 0, and "0" is what gets checked.
	/// </summary>
	private DeployUnitsInfo GetRefreshedDeployUnitsInfoData(int classId, int unitsCount)
	{
		int? perkCost = null;
		
		var isCurrentUnitLevel = 0;
		var levelUnitMaxCount = 0;
		var perkCount = unitsCount;
		
		var isHero = GlobalConstants.HeroesClassIds.IdsList.Contains(classId);
		
		if (classId != 45200)
		{
			levelUnitMaxCount = ClassSingleton<LibModel>.get.Get("user", "upgrades", classId.ToString());
			
			if (levelUnitMaxCount == 0)
			{
				levelUnitMaxCount = classId + 1;
			}
			
			if (ClassSingleton<LibModel>.get.TutorialCompleted())
			{
				isCurrentUnitLevel = (int)LibProcessor.GetConfigAllUnitsByCode(levelUnitMaxCount).GetValueOrDefault("level", 0);
			}
		}
		
		if (MonoSingleton<Config>.get.classToCode["perks"].Contains(levelUnitMaxCount.ToString()))
		{
			perkCount = PerksDeployHelper.get_available_for_deploy(classId);
			
			perkCost = PerksDeployHelper.get_energy_for_deploy_perk(classId);
		}
		
		var state = SelectedUnitClass == classId ? DeployWidgetState.Selected : DeployWidgetState.Normal;
		
		return new DeployUnitsInfo(classId, perkCount, isCurrentUnitLevel, state, perkCost, _cooldownIsActive, isHero, DeployUnitsInfo.HeroState.None);
	}	
	
	public override void UpdateWidgets()
	{		
		RefreshEnergyAndOnlineUnitsCounters();
		RefreshPerksItemWidgets();
		
		// Sorting happens before the copy below, so the scroll receives the units in heroes-first
		// order.
		SortUnitsHeroesFirst();
		
		Scroll.Refresh(
			new List<IScrollItemData>(_units.ToArray()));
	}
	
	private void SortUnitsHeroesFirst()
	{
		// true compares greater than false, so reversing the operands puts heroes first; within
		// each group, class ids are ascending.
		_units.Sort((l, r) => 
		            {
						if (r.Hero != l.Hero)
						{
							return r.Hero.CompareTo(l.Hero);
						}
			
						return l.ClassId.CompareTo(r.ClassId);
					});
	}
	
	/// <summary>
	/// Refreshes only the pooled widgets whose UnitClass is still a key in Perks; with no perks
	/// nothing is refreshed.
	/// </summary>
	private void RefreshPerksItemWidgets()
	{
		if (Perks == null || Perks.Count == 0)
		{
			return;
		}
		
		for (int i = 0; i < PerksList.Count; i++)
		{
			var widget = PerksList[i];
			
			if (!Perks.ContainsKey(widget.UnitClass))
			{
				continue;
			}
			
			RefreshPerkItemDeployInfoData(widget, widget.UnitClass, Perks[widget.UnitClass]);
		}
	}
	
	public void UpdatePerksCooldown(bool cooldownIsActive)
	{
		RefreshEnergyAndOnlineUnitsCounters();
		
		// The flag is set before the perk widgets are rebuilt, so their new data carries the new
		// cooldown state.
		_cooldownIsActive = cooldownIsActive;
		
		RefreshPerksItemWidgets();
	}
	
	public void ResetCooldownFlag()
	{
		_cooldownIsActive = false;
	}
}
