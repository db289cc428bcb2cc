/*
 * Shows one widget for each unit class that a player can donate in reply to a chat message, plus a
 * donated/limit counter. UpdateUnitsInfo replaces the unit list and calls Refresh. Refresh first
 * syncs the widgets, creating a widget from the prefab under UnitsGroup the first time a class id
 * appears and reusing it after that. It then stores the message and rewrites the counter.
 * RefreshOneUnit updates a single widget after a donation, and widget clicks are passed on as UI
 * actions that carry the unit's details.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using FX_Btn = UnityEngine.UI.FX_Btn;

public class UIFormDonateUnits : UIForm {

	public UIForm.UIAction OnCloseClickedEvent = new UIForm.UIAction(); 
	/// <summary>
	/// Raised with the clicked unit's details and the current Message, so listeners know which chat
	/// request the donation answers.
	/// </summary>
	public UIForm.UIAction OnDonateUnitClickedEvent = new UIForm.UIAction();
	/// <summary>
	/// Unlike the donate event, this one carries only the unit details.
	/// </summary>
	public UIForm.UIAction OnDonateUnitInfoClickedEvent = new UIForm.UIAction();

	public UIDonateUnitsItemWidget DonateUnitsPrefab;
	public FxText DonateUnitsLabelSprite;
	public FxText DonateUnitsCounterSprite;
	public GameObject UnitsGroup;
	
	[HideInInspector]
	public SyncData.ChatMessage Message;



	public List<UnitDetails> UnitsInfo
	{
		get { return _unitsInfo; }
		private set { _unitsInfo = value; }
	}
	private List<UnitDetails> _unitsInfo = new List<UnitDetails>();

	/// <summary>
	/// Holds at most one widget per ClassId, matched in SetupUnitsParameters and RefreshOneUnit.
	/// </summary>
	private List<UIDonateUnitsItemWidget> _allDonateUnits = new List<UIDonateUnitsItemWidget>();

	public string DonateUnitsCounterText
	{
		get
		{
			return DonateUnitsCounterSprite.text;
		}
		set
		{
			DonateUnitsCounterSprite.text = value;
		}
	}

	#region standart functions
	protected override void OnEnable()
	{
		base.OnEnable();
		DonateUnitsLabelSprite.text = GlobalConstants.FormDonateUnitsConstants.DonateUnitsLabelText;
	}
	#endregion

	#region handlers
	public void CloseClicked()
	{
		// close button
		InvokeUIAction(OnCloseClickedEvent);
	}
	#endregion

	#region refresh
	public void Refresh(int maxUnits, int unitsDonated, int spaceLeft, bool canDonate, Dictionary<string, int> unitsInside, SyncData.ChatMessage message)
	{
		SetupUnitsParameters(spaceLeft, canDonate, unitsInside);
		// Must be set before UpdateUnitsDonated, which reads Message to choose the squad-war
		// counter.
		Message = message;
		UpdateUnitsDonated(maxUnits, unitsDonated);
	}

	public void UpdateUnitsDonated(int maxUnits, int unitsDonated)
	{
		DonateUnitsLabelSprite.text = GlobalConstants.FormDonateUnitsConstants.DonateUnitsLabelText;
		
		if( Message.is_squad_war )
		{
			// The donated count is clamped to the limit: with limit 10, limit_donated 12 shows
			// "10/10" and -1 shows "0/10".
			DonateUnitsCounterText = string.Format("{0}/{1}", Mathf.Clamp(Message.limit_donated, 0, Message.limit), Message.limit );
		}
		else
		{
			DonateUnitsCounterText = string.Format("{0}/{1}", unitsDonated, maxUnits);
		}
	}
	
	public void UpdateUnitsInfo(UnitDetails[] unitsInfo, int maxUnits, int unitsDonated, int spaceLeft, bool canDonate, Dictionary<string, int> onlineUnitsInside, SyncData.ChatMessage message)
	{
		UnitsInfo.Clear();
		
		// A null array leaves UnitsInfo empty and skips Refresh, so existing widgets and the
		// counter keep their previous values.
		if( unitsInfo == null )
			return;

		UnitsInfo.AddRange(unitsInfo);
		Refresh(maxUnits, unitsDonated, spaceLeft, canDonate, onlineUnitsInside, message);
	}
	#endregion
	
	#region utility
	/// <summary>
	/// Configures the donate units structure for updating.
	/// </summary>
	/// <param name="spaceLeft">Space left for donated units.</param>
	private void SetupUnitsParameters(int spaceLeft, bool canDonate, Dictionary<string, int> onlineUnitsInside)
	{
		for( int unitCount = 0; unitCount < UnitsInfo.Count; unitCount++ )
		{
			UnitDetails unitDetail = UnitsInfo[unitCount];
			
			// try to find an existing instance to update current values
			UIDonateUnitsItemWidget duiw = _allDonateUnits.Find(el => el.ClassId == unitDetail.ClassId);
			if( duiw == null )
			{
				duiw = CreateDonateUnit();
				_allDonateUnits.Add(duiw);
				
				duiw.SetupIcon(unitDetail.ClassId);
				duiw.ClassId = unitDetail.ClassId;
			}
			
			duiw.SpaceLeft = spaceLeft;
			duiw.CanDonate = canDonate;

			// The counter is reset and then rebuilt by summing every online unit code whose config
			// maps to this class: codes with class_id 5 and counts 2 and 3 give 5.
			duiw.OnlineUnitsInside = 0;
			foreach( KeyValuePair<string, int> onlineUnit in onlineUnitsInside )
			{
				Dictionary<string, object> unit = LibProcessor.GetConfigAllUnitsByCode(onlineUnit.Key);
				// Codes with no config entry are skipped rather than counted.
				if( unit == null )
					continue;
				
				if( unitDetail.ClassId == (int)unit.GetValueOrDefault("class_id", 0) )
					duiw.OnlineUnitsInside += onlineUnit.Value;
			}
			duiw.RefreshBase(unitDetail);
		}
	}

	/// <summary>
	/// Updates one unit when it is game updated full unit string after donation.
	/// </summary>
	/// <param name="code">Unit code.</param>
	/// <param name="spaceLeft">Space left.</param>
	public void RefreshOneUnit(string code, int spaceLeft, bool canDonate)
	{
		// int.Parse throws if code is not an integer string, before any of the checks below run.
		int uCode = int.Parse( code );
		
		if( !ClassSingleton<LibProcessor>.isInstantinated )
			return;
		
		Dictionary<string, object> unit = LibProcessor.GetConfigUnitByCode(uCode);
		if( unit == null )
			return;
		
		int classId = (int)unit.GetValueOrDefault("class_id", 0);
		// Zero is the fallback when the config has no class_id, and it is treated as "no class".
		if( classId == 0 )
			return;
		
		UIDonateUnitsItemWidget iw = _allDonateUnits.Find(el => el.ClassId == classId);
		// If no widget exists for this class, the call does nothing.
		if( iw != null )
		{
			iw.SpaceLeft = spaceLeft;
			iw.CanDonate = canDonate;
			// The widget is redrawn from the details it already holds; only space and donate
			// permission change.
			iw.RefreshBase(iw.ScrollItemData);
		}
	}
	#endregion

	#region event handlers
	private void OnDonateUnitClicked(object sender)
	{
		// The sender is a control inside the widget, so the owning widget is found by walking up
		// its parents.
		UIDonateUnitsItemWidget duiw = FormUtility.FindParentObject<UIDonateUnitsItemWidget>(sender as UnityEngine.Behaviour);
		if( duiw == null )
			return;
		
		UnitDetails unitInfo = duiw.ScrollItemData as UnitDetails;
		if( unitInfo == null)
			return;

		InvokeUIAction(OnDonateUnitClickedEvent, new UIEventArgsWithObjects(this, unitInfo, Message));
	}
	
	private void ItemInfoClicked(object sender)
	{
		UIDonateUnitsItemWidget duiw = FormUtility.FindParentObject<UIDonateUnitsItemWidget>(sender as UnityEngine.Behaviour);
		if( duiw == null )
			return;
		
		UnitDetails unitInfo = duiw.ScrollItemData as UnitDetails;
		if( unitInfo == null)
			return;
		
		InvokeUIAction(OnDonateUnitInfoClickedEvent, new UIEventArgsWithObjects(this, unitInfo));
	}
	#endregion

	#region additions
	/// <summary>
	/// Creates the donate unit for scroll list.
	/// </summary>
	/// <returns>New UIDonateUnitsItemWidget instance.</returns>
	private UIDonateUnitsItemWidget CreateDonateUnit()
	{
		UIDonateUnitsItemWidget widget = (UIDonateUnitsItemWidget)Instantiate(DonateUnitsPrefab);
		// Passing false keeps the prefab's local position and scale instead of preserving its
		// world placement.
		widget.rectTransform.SetParent(UnitsGroup.transform, false);
		
		return widget;
	}
	#endregion
}
