/*
 * Shows one available-technology entry in a scroll list: icon, counter text or a "new" label, and,
 * for anything that isn't a building, a row of stars matching the item's level.
 */
using System;
using UnityEngine;
using PureGUI;

/// <summary>
/// Available technology widget.
/// </summary>

[Serializable, AddComponentMenu("PureGUI/Widgets/AvailableTechnologyWidget")]
public class AvailableTechnologyWidget: PureScrollItem 
{
	public PureWidget CounterGroup;
	public PureLORLEBEXLabelWidget Counter;
	public PureLORLEBEXLabelWidget TextNew;
	public PureSprite Icon;

	public PureWidget StarsGroup;
	public PureSprite Star1;
	public PureSprite Star2;
	public PureSprite Star3;
	public PureSprite Star4;
	public PureSprite Star5;
	public PureSprite Star6;

	private bool _starsArrayInited;
	private PureSprite[] _starsArray = new PureSprite[6];

	#region PureGUI

	protected override void OnEnable ()
	{
		base.OnEnable();

		TextNew.Text = GlobalConstants.DialogStrings.NewUnit;
	}

	/// <summary>
	/// Fills the star array on first call, then hides all six and lights the first itemData.level
	/// of them, so level 3 lights Star1 to Star3.
	/// </summary>
	void ResetStars(AvailableTechnologyItem itemData)
	{
		if (!_starsArrayInited)
		{
			_starsArray[0] = Star1;
			_starsArray[1] = Star2;
			_starsArray[2] = Star3;
			_starsArray[3] = Star4;
			_starsArray[4] = Star5;
			_starsArray[5] = Star6;

			_starsArrayInited = true;
		}

		for (int i = 0; i < _starsArray.Length; ++i)
		{
			_starsArray[i].Active = false;
		}

		for (int i = 0; i < itemData.level; ++i)
		{
			_starsArray[i].Active = true;
		}
	}

	public override void Refresh(IScrollItemData data)
	{
		AvailableTechnologyItem item = data as AvailableTechnologyItem;

		StarsGroup.Active = !item.isBuilding;
		if (!item.isBuilding)
		{
			ResetStars(item);
		}

		// new unit vs. level text
		if(item.isNew)
		{
			// New items hide the counter group and show the new label; other items do the reverse.
			CounterGroup.Active = false;
			TextNew.Active = true;
		}
		else
		{
			CounterGroup.Active = true;
			TextNew.Active = false;
		}
		
		TextNew.Text = GlobalConstants.DialogStrings.NewUnit;
		
		Counter.Text = item.text;
		FormUtility.SetIcon(ref Icon, item.class_id, "PureGUI_Clipping", true);
	}
	#endregion
}
