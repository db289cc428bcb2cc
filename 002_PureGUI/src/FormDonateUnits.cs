/*
 * Shows a grid of donatable units for a chat message, with one reusable widget per class id.
 * UpdateUnitsInfo replaces the unit list and calls Refresh. Refresh hides every widget, creates or
 * updates one per unit, lays out the listed ones row by row and centres the group, then stores the
 * message and sets the counter text. Clicks from child buttons climb to their
 * DonateUnitsItemWidget and are passed out together with the stored message. RefreshOneUnit
 * updates one widget after a donation, and the donated counters are cleared on enable and disable.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using PureGUI;
using static SyncData;

[Serializable]
public class FormDonateUnits : PureForm
{
	public Callback OnCloseClickedCallback;
	
	public CallbackUnitDetailChatMessage OnDonateUnitClickedCallback;
	
	public DonateUnitsItemWidget DonateUnitsPrefab;
	public PureLORLEBEXLabelWidget DonateUnitsLabelSprite;
	public PureLORLEBEXLabelWidget DonateUnitsCounterSprite;
	
	public PureWidget UnitsGroup;
	
	public float UnitsHeight;
	public float UnitsWidth;
	public float UnitsOffsetX;
	public float UnitsRowsOffsetY;
	public int UnitsCountInTheRow;
	
	public float DonateUnitsLabelCounterGroupHeightPlusOffsetY;
	
	[HideInInspector]
	public ChatMessage Message;
	
	private List<UnitDetails> _unitsInfo = new List<UnitDetails>();
	
	public List<UnitDetails> UnitsInfo 
	{ 
		get
		{
			return _unitsInfo;
		}
		
		private set
		{
			_unitsInfo = value;
		}
	}
	
	public string DonateUnitsCounterText
	{
		get
		{
			return DonateUnitsCounterSprite.Text;
		}
		
		set
		{
			DonateUnitsCounterSprite.Text = value;
		}
	}
	
	/// <summary>
	/// Widgets are matched by ClassId and kept across refreshes; none are removed.
	/// </summary>
	private List<DonateUnitsItemWidget> _allDonateUnits = new List<DonateUnitsItemWidget>();
	
	protected override void OnEnable()
	{
		base.OnEnable();
		
		DonateUnitsLabelSprite.Text = GlobalConstants.FormDonateUnitsConstants.DonateUnitsLabelText;
		
		ClearDonatedUnitsCounters();
	}
	
	protected override void OnDisable()
	{
		base.OnDisable();
		
		ClearDonatedUnitsCounters();
	}
	
	private void ClearDonatedUnitsCounters()
	{
		if (_allDonateUnits == null)
		{
			return;
		}
		
		for (int i = 0; i < _allDonateUnits.Count; i++)
		{
			_allDonateUnits[i].ClearDonatedUnitsCounter();
		}
	}
	
	private void CloseClicked_PureMessage(object sender)
	{
		if (OnCloseClickedCallback != null)
		{
			OnCloseClickedCallback();
		}
	}
	
	/// <summary>
	/// Order matters: the units are refreshed first, then the grid is placed, because placement
	/// counts the widgets of the current unit list.
	/// </summary>
	public void Refresh(int maxUnits, int unitsDonated, int spaceLeft, bool canDonate, ChatMessage message)
	{
		DisableAllWidgets();
		
		SetupUnitsParameters(spaceLeft, canDonate);
		
		PlaceDonateUnits();
		
		Message = message;
		
		UpdateUnitsDonated(maxUnits, unitsDonated);
	}
	
	public void UpdateUnitsDonated(int maxUnits, int unitsDonated)
	{
		DonateUnitsCounterText = string.Format(
			"{0}/{1}", 
			unitsDonated, 
			maxUnits);
	}
	
	/// <summary>
	/// A null array empties the list and returns without calling Refresh.
	/// </summary>
	public void UpdateUnitsInfo(UnitDetails[] unitsInfo, int maxUnits, int unitsDonated, int spaceLeft, bool canDonate, ChatMessage message)
	{
		UnitsInfo.Clear();
		
		if (unitsInfo == null)
		{
			return;
		}
		
		UnitsInfo.AddRange(unitsInfo);
		
		Refresh(maxUnits, unitsDonated, spaceLeft, canDonate, message);
	}
	
	/// <summary>
	/// A widget and its icon are created only the first time a class id appears; the space and
	/// donate flags are set on every call, before the widget's Refresh.
	/// </summary>
	private void SetupUnitsParameters(int spaceLeft, bool canDonate)
	{		
		for (int i = 0; i < UnitsInfo.Count; i++)
		{
			var unitDetail = UnitsInfo[i];
			
			var el = _allDonateUnits.Find(item => item.ClassId == unitDetail.ClassId);
			
			if (el == null)
			{
				el = CreateDonateUnit();
				_allDonateUnits.Add(el);
				
				FormUtility.SetIcon(ref el.Icon, unitDetail.ClassId, LayerMask.LayerToName(UnitsGroup.gameObject.layer), true);
				
				el.ClassId = unitDetail.ClassId;
			}
			
			el.SpaceLeft = spaceLeft;
			el.CanDonate = canDonate;
			
			el.Refresh(unitDetail);
		}
	}
	
	/// <summary>
	/// Parses the code with int.Parse, which throws on non-numeric text, then maps it through the
	/// unit config to a class id. It returns quietly if the library is not ready, the config is
	/// missing or class_id is 0. The widget is redrawn with the data it already holds.
	/// </summary>
	public void RefreshOneUnit(string code, bool donated, int spaceLeft, bool canDonate)
	{
		var intCode = int.Parse(code);
		
		if (!LibProcessor.isInstantinated)
		{
			return;
		}
		
		var CONFIG = LibProcessor.GetConfigUnitByCode(intCode);
		
		if (CONFIG == null)
		{
			return;
		}
		
		var classId = (int)CONFIG.GetValueOrDefault("class_id", 0);
		
		if (classId == 0)
		{
			return;
		}
		
		var el = _allDonateUnits.Find(item => item.ClassId == classId);
		
		if (el != null)
		{
			if (donated)
			{
				el.IncrementDonatedUnitsCount();
			}
			
			el.SpaceLeft = spaceLeft;
			el.CanDonate = canDonate;
			
			el.Refresh(el.ScrollItemData);
		}
	}
	
	private void OnDonateUnitClicked_PureMessage(object sender)
	{
		var el = FindParentDonateUnitWidget(sender as PureWidget);
		
		if (el == null)
		{
			return;
		}
		
		el.ShowSendingMessage();
		
		var elData = el.ScrollItemData as UnitDetails;
		
		if (OnDonateUnitClickedCallback != null)
		{
			OnDonateUnitClickedCallback(el, elData, Message);
		}
	}
	
	/// <summary>
	/// Climbs the parents until a DonateUnitsItemWidget or the root is reached; the result is null
	/// if the root is not such a widget.
	/// </summary>
	private static DonateUnitsItemWidget FindParentDonateUnitWidget(PureWidget senderAsWidget)
	{
	       var senderAsWidgetTransform = senderAsWidget.Transform;
	
		    if (senderAsWidgetTransform == null)
		    {
		        return null;
		    }
		
		    while (senderAsWidgetTransform.Parent != null &&
					!(senderAsWidgetTransform.Widget is DonateUnitsItemWidget))
		    {
		        senderAsWidgetTransform = senderAsWidgetTransform.Parent;
		    }
		
		    return (senderAsWidgetTransform.Widget as DonateUnitsItemWidget);
	}
	
	private void DisableAllWidgets()
	{
		for (int i = 0; i < _allDonateUnits.Count; i++)
		{
			var widget = _allDonateUnits[i];
			
			widget.InfoButton.Active = false;
			widget.Active = false;
		}
	}
	
	/// <summary>
	/// Places the listed widgets in pool order, not UnitsInfo order, wrapping after
	/// UnitsCountInTheRow items; that count must not be zero, since it is used in a modulo.
	/// Example: 6 units, 4 per row, width 100, offset 10: X values 0, 110, 220, 330, then a second
	/// row. The width is 430 and the group X is -215 + 50 = -165, so the grid is centred.
	/// </summary>
	private void PlaceDonateUnits()
	{
		var xOffset = 0.0f;
		var yOffset = 0.0f;
		var placedCount = 0;
		
		for (int i = 0; i < _allDonateUnits.Count; i++)
		{
			var widget = _allDonateUnits[i];
			
			if (!UnitsInfo.Exists(u => u.ClassId == widget.ClassId))
			{
				continue;
			}
			
			if (placedCount > 0 && placedCount % UnitsCountInTheRow == 0)
			{
				xOffset = 0.0f;
				yOffset += UnitsHeight + UnitsRowsOffsetY;
			}
			
			widget.Active = true;
			
			widget.Transform.X = xOffset;
			widget.Transform.Y = yOffset;
			widget.Transform.UpdateTransform();
			
			xOffset += UnitsWidth + UnitsOffsetX;
			placedCount++;
		}
		
		// Integer division rounded up: 6 units at 4 per row give 2 rows.
		var rowsCount = placedCount % UnitsCountInTheRow > 0 ? 
							placedCount / UnitsCountInTheRow + 1 : 
							placedCount / UnitsCountInTheRow;
		
		// The label and counter group height is subtracted so the centring allows for it.
		var allUnitsHeight = (float)rowsCount * UnitsHeight - DonateUnitsLabelCounterGroupHeightPlusOffsetY +  
								((float)rowsCount - 1.0f) * UnitsRowsOffsetY;
		
		var allUnitsWidth = placedCount < UnitsCountInTheRow ? 
							placedCount * UnitsWidth + (float)UnitsOffsetX * (placedCount - 1) : 
								UnitsCountInTheRow * UnitsWidth + (float)UnitsOffsetX * (UnitsCountInTheRow - 1);
		
		UnitsGroup.Transform.X = -allUnitsWidth / 2 + UnitsWidth / 2;
		UnitsGroup.Transform.Y = -allUnitsHeight / 2 + UnitsHeight / 2;
		UnitsGroup.Transform.UpdateTransform();
	}
	
	private DonateUnitsItemWidget CreateDonateUnit()
	{
		var widget = Instantiate(DonateUnitsPrefab) as DonateUnitsItemWidget;
		
		widget.Transform.Parent = UnitsGroup.Transform;
		
		return widget;
	}
}
