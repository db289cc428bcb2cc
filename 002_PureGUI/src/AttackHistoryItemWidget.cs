/*
 * Shows one attack or defense record in a history list: opponent and squad, lost resources, fame
 * won or lost, stars, time since the battle, replay and revenge buttons, and a paged strip of
 * deployed units. Refresh creates the unit slots once, fills the fixed fields, builds and caches
 * the record's deployed-unit list on first display, works out the page count and calls
 * RefreshLostItems. ScrollLeft and ScrollRight only change the page and redraw the strip.
 * _currentPage is kept across refreshes of the same record id and goes back to 1 when the id
 * changes.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using PureGUI;

[Serializable, AddComponentMenu("PureGUI/Widgets/AttackHistoryItemWidget")]
public class AttackHistoryItemWidget: PureScrollItem
{
	public int PlayerNameNoSquadX;		// no squad player name cordinate X
	public int PlayerNameNoSquadY;		// no squad player name cordinate Y

	public int PlayerNameSquadX;		// have squad player name cordinate X
	public int PlayerNameSquadY;		// have squad player name cordinate Y

	public BadgeWidget Badge;				// squad flate
	public PureLORLEBEXLabelWidget SquadNameSprite;	// squad name
	
	public IconValueCostCounter CrystalCounter;
	
	public PureWidget GoldOreGroup;
	public PureWidget MineralsGroup;
	public PureWidget UraniumGroup;
	public PureWidget CrystalGroup;
	
	public PureLORLEBEXLabelWidget AttackerNameSprite; // player name
	
	public SmoothTextCounter LostMineralsSprite;		// lost minerals
	public SmoothTextCounter LostUraniumSprite;		// lost uranium
	public SmoothTextCounter LostGoldOreSprite;		// lost gold ore
	
	public PureLORLEBEXLabelWidget WinFameSprite;			// win fame
	public PureLORLEBEXLabelWidget LossFameSprite;		// loss fame
	public PureLORLEBEXLabelWidget AttackerFameSprite;	// fame level
	
	public PureButton ReplayButton;				// replay button
	public PureLORLEBEXLabelWidget ReplayButtonText;	// replay button text
	public PureButton RevengeButton;				// revenge button
	public PureLORLEBEXLabelWidget RevengeButtonText;	// revenge button text
	
	public PureLORLEBEXLabelWidget TimeSprite;			// attack time
	public PureSprite MenuSprite;
	
	public PureButton ScrollRightButton;			// right scroll button
	public PureButton ScrollLeftButton;			// left scroll button

	public PureSprite Star1;
	public PureSprite Star2;
	public PureSprite Star3;
	public PureSprite Star4;
	public PureSprite Star5;
	/// <summary>
	/// Filled in InitDelpoyedUnits and null until then, which the star loop in Refresh checks.
	/// </summary>
	private List<PureSprite>_stars;

	/// <summary>
	/// X positions of the minerals, uranium and crystal groups when gold ore is hidden; the Vector4
	/// below holds minerals, uranium, gold ore and crystal when it is shown.
	/// </summary>
	public Vector3 ThreeResourcesGroupsX;
	public Vector4 FourResourcesGroupsX;
	public bool AttackerFameToDigitNumber = true;	// need to convert player fame to format like 1 000 000
	
	public LostUnitWidget LostUnitItemPrefab;
	public PureWidget LostUnitsPanel;
	/// <summary>
	/// Fixed pool of unit slots under LostUnitsPanel; its Count is the page size.
	/// </summary>
	private List<LostUnitWidget> _deployedUnitsList = new List<LostUnitWidget>();	
	private int _totalPages;
	private int _currentPage = 1;
	private int _id;
	private bool _inited;
	/// <summary>
	/// -1 means not yet captured; the first InitDelpoyedUnits call stores the starting X of the
	/// panel and the right button, and later shifts are made relative to them.
	/// </summary>
	private float _initialLostUnitsXCoord = -1;
	private float _initialRightScrollXCoord = -1;
	/// <summary>
	/// Distance both the panel and the right scroll button move right while any page after the
	/// first is shown.
	/// </summary>
	private int _lostUnitsScrollOffset = 19;
	
	public static string WidgetName = string.Empty;
	
	public enum Type {
		ATTACK = 0,
		DEFEND = 1
	}
	
	#region PureGUI
	
	/// <summary>
	/// Runs once per widget, guarded by _inited. Creates as many slots as whole prefab widths fit
	/// in the panel and centres them on the panel origin: a 400-wide panel and an 80-wide prefab
	/// give 5 slots, start -(200 - 40) = -160, at X -160, -80, 0, 80, 160.
	/// </summary>
	private void InitDelpoyedUnits()
	{
		if (!_inited)
		{
			if (_initialLostUnitsXCoord == -1)
				_initialLostUnitsXCoord = LostUnitsPanel.Transform.X;
			
			if (_initialRightScrollXCoord == -1)
				_initialRightScrollXCoord = ScrollRightButton.Transform.X;
			
			// init LostUnitsPanel items
			int units_count = (int)LostUnitsPanel.Transform.Width / (int)LostUnitItemPrefab.Transform.Width;
			int start_position = - (int)(LostUnitsPanel.Transform.Width / 2 - LostUnitItemPrefab.Transform.Width / 2);
			for (int i = 0; i < units_count; ++i)
			{
				LostUnitWidget unit = (LostUnitWidget)Instantiate(LostUnitItemPrefab);
				unit.Transform.X = start_position + i * unit.Transform.Width;
				ObjectLayer.SetLayerMask(unit.gameObject, LayerMask.NameToLayer("PureGUI_Clipping"), true);
					
				unit.Transform.Parent = LostUnitsPanel.Transform;
				_deployedUnitsList.Add(unit);
			}

			_stars = new List<PureSprite>() {
				Star1, Star2, Star3, Star4, Star5
			};

			_inited = true;
		}
	}

	protected override void OnEnable ()
	{
		base.OnEnable();

		ReplayButtonText.Text = GlobalConstants.FormScanAndHistoryConstants.ReplayButtonText;
		RevengeButtonText.Text = GlobalConstants.FormScanAndHistoryConstants.RevengeButtonText;
	}

	
	/// <summary>
	/// Shows or hides the gold ore group by feature flag and moves the other groups to the matching
	/// three- or four-slot layout; each X is written and its transform updated only when it differs
	/// from the target.
	/// </summary>
	private void ControlResourcesGroupsXByGoldOreVisibility()
	{
		bool goldOreGUIEnable = Feature.GoldOreGUI();
		GoldOreGroup.Active = goldOreGUIEnable;

		if (goldOreGUIEnable)
		{
			if (MineralsGroup.Transform.X != FourResourcesGroupsX[0])
			{
				MineralsGroup.Transform.X = FourResourcesGroupsX[0];
				MineralsGroup.Transform.UpdateTransform();
			}
			
			if (UraniumGroup.Transform.X != FourResourcesGroupsX[1])
			{
				UraniumGroup.Transform.X = FourResourcesGroupsX[1];
				UraniumGroup.Transform.UpdateTransform();
			}
			
			if (GoldOreGroup.Transform.X != FourResourcesGroupsX[2])
			{
				GoldOreGroup.Transform.X = FourResourcesGroupsX[2];
				GoldOreGroup.Transform.UpdateTransform();
			}

			if (CrystalGroup.Transform.X != FourResourcesGroupsX[3])
			{
				CrystalGroup.Transform.X = FourResourcesGroupsX[3];
				CrystalGroup.Transform.UpdateTransform();
			}
		}
		else
		{
			if (MineralsGroup.Transform.X != ThreeResourcesGroupsX[0])
			{
				MineralsGroup.Transform.X = ThreeResourcesGroupsX[0];
				MineralsGroup.Transform.UpdateTransform();
			}
			
			if (UraniumGroup.Transform.X != ThreeResourcesGroupsX[1])
			{
				UraniumGroup.Transform.X = ThreeResourcesGroupsX[1];
				UraniumGroup.Transform.UpdateTransform();
			}

			if (CrystalGroup.Transform.X != ThreeResourcesGroupsX[2])
			{
				CrystalGroup.Transform.X = ThreeResourcesGroupsX[2];
				CrystalGroup.Transform.UpdateTransform();
			}
		}
	}
	
	/// <summary>
	/// Pages run from 1 to _totalPages; presses past either end do nothing.
	/// </summary>
	public void ScrollRight()
	{
		if (_currentPage >= _totalPages)
			return;
		
		_currentPage++;
		RefreshLostItems();
	}
	
	public void ScrollLeft()
	{
		if (_currentPage <= 1)
			return;
		
		_currentPage--;
		RefreshLostItems();
	}
	
	public override void Refresh(IScrollItemData data)
	{
		InitDelpoyedUnits();
		
		var history = data as SyncData.Attack;
		// A new record id starts the unit strip at page 1; refreshing the same record keeps the
		// page the player scrolled to.
		if (_id != history.id)
		{
			_id = history.id;
			_currentPage = 1;
		}
		
		var type = history.attacks_by_us ? Type.ATTACK : Type.DEFEND;
		
		// With a nonzero squad_id the name moves to the squad coordinates, and the badge and squad
		// name are shown only in that case.
		Vector2 playerNamePosition = new Vector2(PlayerNameNoSquadX, PlayerNameNoSquadY);
		if (history.squad_id != 0)
		{
			playerNamePosition.x = PlayerNameSquadX;
			playerNamePosition.y = PlayerNameSquadY;
		}
		
		AttackerNameSprite.Transform.PositionXY = playerNamePosition;
		AttackerNameSprite.Transform.UpdateTransform();
		
		// squad flate
		Badge.Active = (history.squad_id != 0);
		Badge.InitWithBadge(history.squad_badge);
		Badge.SetScale(ConfigConstants.badge_scroll_scale);
		
		// squad name
		SquadNameSprite.Active = (history.squad_id != 0);
		SquadNameSprite.Text = history.squad_name;
		
		ControlResourcesGroupsXByGoldOreVisibility();

		// Values are taken from the other side's point of view: after our attack it shows the
		// defender's name and fame level and the attacker_ resource fields; after a defense, the
		// attacker's name and the plain resource fields.
		AttackerNameSprite.Text = history.attacks_by_us ? history.defender_name : history.attacker_name;
		
		LostMineralsSprite.CounterValue = history.attacks_by_us ? history.attacker_minerals : history.minerals;
		LostUraniumSprite.CounterValue = history.attacks_by_us ? history.attacker_uranium : history.uranium;
		LostGoldOreSprite.CounterValue = history.attacks_by_us ? history.attacker_gold_ore : history.gold_ore;
		SetupCrystalsCounter(history);

		// A defense counts as lost when the attacker earned any stars; an attack counts as lost
		// when it earned none.
		bool isLostBattle = type == Type.DEFEND ? history.stars > 0 : history.stars == 0;
		
		// player fame value
		int lostOrWonFame = history.attacks_by_us ? history.fame_for_attacker : history.fame;
		// The text gets "-" or "+" plus Mathf.Abs of the value, and no sign when it is 0: a fame
		// value of -15 is passed as "-" and 15.
		if (isLostBattle)
		{
			LossFameSprite.Active = true;
			WinFameSprite.Active = false;
			LossFameSprite.Text = string.Format(GlobalConstants.FormScanAndHistoryConstants.YouLostText, 
			                                    (lostOrWonFame == 0) ? string.Empty : "-", Mathf.Abs(lostOrWonFame));
		}
		else 
		{
			WinFameSprite.Active = true;
			LossFameSprite.Active = false;
			WinFameSprite.Text = string.Format(GlobalConstants.FormScanAndHistoryConstants.YouWonText, 
			                                   (lostOrWonFame == 0) ? string.Empty : "+", Mathf.Abs(lostOrWonFame));
		}
		
		// player fame level
		FormUtility.ControlFormatedDigitsText(AttackerFameSprite, (history.attacks_by_us ? history.defender_fame.ToString () : history.attacker_fame.ToString()),
		                                      AttackerFameToDigitNumber);
		
		// buttons
		ReplayButton.Active = history.replay_available;
		ReplayButtonText.Active = history.replay_available;
		// Revenge is offered only on defenses, and then only if the record allows it.
		RevengeButton.Active = history.attacks_by_us ? false : history.can_revenge;
		RevengeButtonText.Active = RevengeButton.Active;
		
		// time string
		int timeDelta = MonoSingleton<SyncQueue>.get.serverTimeSec - history.battle_started_at;
		TimeSprite.Text = FormUtility.FormatSeconds(timeDelta, true, true);
		
		// results
		if(_stars != null)
		{
			foreach(PureSprite s in _stars)
			{
				s.Active = false;
			}
			
			// Turns on the first history.stars sprites in order, after all were hidden above.
			for(int i = 0; i < history.stars; ++i)
			{
				_stars[i].Active = true;
			}
		}

		// deployed units
		if (history.deployed_units == null)
		{
			history.deployed_units = new List<IScrollItemData>();
			if (history.attack_info != null && history.attack_info.Count > 0)
			{
				int heroCounter = 0;
				foreach (KeyValuePair<string, int> attackData in history.attack_info)
				{
					int unitCode = int.Parse(attackData.Key);
					Dictionary<string, object> unitInfo = LibProcessor.GetConfigAllUnitsByCode (unitCode);
					
					if (unitInfo == null)
						continue;
					
					if (LibProcessor.IsHeroPerkByCode(unitCode.ToString()))
						continue;
					
					int unitLevel = (int)DictionaryUtils.GetValueOrDefault<string, object>(unitInfo, "level", 0);
					int unitClassID = (int)DictionaryUtils.GetValueOrDefault<string, object>(unitInfo, "class_id", 0);
					// -1 marks a record with no destroyed counts at all; with counts present, a
					// unit missing from them gets 0.
					int unitDestroyed = (history.attack_info_destroyed != null) ? DictionaryUtils.GetValueOrDefault(history.attack_info_destroyed, attackData.Key, 0) : -1;
					bool isHero = LibProcessor.IsHeroByCode(attackData.Key);
					
					if (!isHero)
					{
						history.deployed_units.Add(new DeployedUnits(unitClassID, history.attack_info[attackData.Key], unitDestroyed, unitLevel, "PureGUI_Clipping", true, false, isHero));
					}
					else
					{
						history.deployed_units.Insert(heroCounter, new DeployedUnits(unitClassID, history.attack_info[attackData.Key], unitDestroyed, unitLevel, "PureGUI_Clipping", true, false, isHero));
						++heroCounter;
					}
				}
			}
		}
		
		// Pages needed with the slot count as page size: 12 units in 5 slots gives ceil(2.4) = 3;
		// an empty list gives 0.
		_totalPages = history.deployed_units.Count > 0 ? Mathf.CeilToInt((float)history.deployed_units.Count / (float)_deployedUnitsList.Count) : 0;
		RefreshLostItems();
	}
	
	private void SetupCrystalsCounter(SyncData.Attack attack)
	{
		CrystalCounter.Active = false;
		// An empty crystal string means none; any other value must name a CrystalType member, as
		// Enum.Parse throws otherwise.
		CrystalType crystalType = !string.IsNullOrEmpty(attack.crystal) ? (CrystalType)Enum.Parse(typeof(CrystalType),attack.crystal) : CrystalType.none;
		if(crystalType != CrystalType.none)
		{
			CrystalCost additionalCrystalCost = new CrystalCost(cost: 1, type: crystalType);
			CrystalCounter.Setup(TextAnchor.MiddleLeft, additionalCrystalCost, 1, null, false);
			CrystalCounter.Active = true;
		}
	}

	private void ResetLostUnitsPanelX()
	{
		LostUnitsPanel.Transform.X = _initialLostUnitsXCoord;
		LostUnitsPanel.Transform.UpdateTransform();
		
		ScrollRightButton.Transform.X = _initialRightScrollXCoord;
		ScrollRightButton.Transform.UpdateTransform();
	}

	private void AddLostUnitsPanelScrollOffset()
	{
		LostUnitsPanel.Transform.X = _initialLostUnitsXCoord + _lostUnitsScrollOffset;
		LostUnitsPanel.Transform.UpdateTransform();	
		
		ScrollRightButton.Transform.X = _initialRightScrollXCoord + _lostUnitsScrollOffset;
		ScrollRightButton.Transform.UpdateTransform();
	}
	
	/// <summary>
	/// With the scroll feature off both buttons stay hidden. Otherwise right shows only when a
	/// later page exists and left only after page 1, where the panel and right button also shift by
	/// the scroll offset; page 1 puts them back at their captured starting X.
	/// </summary>
	private void RefreshLostItems()
	{
		if (!Feature.LostUnitsScroll())
		{
			ScrollRightButton.Active = false;
			ScrollLeftButton.Active = false;
		}
		else
		{
			ScrollRightButton.Active = true;
			ScrollLeftButton.Active = true;
			
			if (_totalPages > 1 && _currentPage < _totalPages)
			{
				ScrollRightButton.Active = true;
			}
			else
			{
				ScrollRightButton.Active = false;
			}
			
			if (_currentPage > 1)
			{
				ScrollLeftButton.Active = true;
				AddLostUnitsPanelScrollOffset();
			}
			else
			{
				ScrollLeftButton.Active = false;
				ResetLostUnitsPanelX();
			}
		}

		// All slots are hidden first so a short last page leaves no units from the previous page.
		foreach(LostUnitWidget w in _deployedUnitsList)
			w.Active = false;
		
		// Reads the list through ScrollItemData, so that property must hold the same record
		// Refresh filled in.
		SyncData.Attack attack_data = ScrollItemData as SyncData.Attack;
		if (attack_data != null)
		{
			if (attack_data.deployed_units != null)
			{
				for (int i = 0; i < attack_data.deployed_units.Count; ++i)
				{
					var item = attack_data.deployed_units[i];
					// Index window for the page: on page 2 with 5 slots cur_offset is 5, and items
					// 5 to 9 go into slots 0 to 4.
					int cur_offset = (_currentPage - 1) * _deployedUnitsList.Count;
					if (i < cur_offset || i > cur_offset + _deployedUnitsList.Count - 1)
						continue;
					_deployedUnitsList[i - cur_offset].Refresh(item);
					_deployedUnitsList[i - cur_offset].Active = true;
				}
			}
		}
	}
	#endregion
}
