/*
 * Lists the player's recent attacks in a scroll with their summed fame. Setting LastAttacks
 * recomputes the total, styles it as a win when positive and as a loss otherwise, refreshes the
 * scroll, and raises a flag. The next LateUpdate clears that flag and locks scrolling when every
 * item fits.
 */
using UnityEngine;
using System.Collections.Generic;
using PureGUI;

public class FormLastAttacks : PureForm
{
	public Callback     OnCloseClickedCallback;
	
	SyncData.Attack[]   _lastAttacks;
	
	
	public PureLORLEBEXLabelWidget TitleSprite;
	public PureLORLEBEXLabelWidget TotalLabelSprite;
	public PureLORLEBEXLabelWidget MessageLabelSprite;
	public PureLORLEBEXLabelWidget TotalFame;
	public PureLORLEBEXLabelWidget ButtonTextSprite;

	public exSpriteFontStyle FameCounterWinStyle;
	public exSpriteFontStyle FameCounterLossStyle;

	public PureScrollList Scroll;
	
	public SyncData.Attack[] LastAttacks
	{
		get { return _lastAttacks; }
		set { 
			_lastAttacks = value;
			UpdateScroll();
		}
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		
		TitleSprite.Text = GlobalConstants.FormLastAttacksConstants.TitleText;
		TotalLabelSprite.Text = GlobalConstants.FormLastAttacksConstants.TotalLabelText;
		MessageLabelSprite.Text = GlobalConstants.FormLastAttacksConstants.YouHaveBeenAttackedText;
		ButtonTextSprite.Text = GlobalConstants.DialogStrings.Ok;
	}

	bool _checkNeedToLockScroll = false;

	void LateUpdate()
	{
		CheckScrollNeedToBeLocked();
	}

	void CheckScrollNeedToBeLocked()
	{
		if (!_checkNeedToLockScroll) return;
		_checkNeedToLockScroll = false;

		// Locks when the count is at most VisibleItems - 1. With 5 visible items, 4 attacks lock
		// the scroll and 5 leave it scrollable. A null array leaves it unlocked.
		Scroll.Locked = _lastAttacks != null && !(_lastAttacks.Length > Scroll.VisibleItems - 1);
	}
	
	void UpdateScroll()
	{
		// A null assignment leaves the total, the list and the lock state as they were.
		if( _lastAttacks != null)
		{
			int total = 0;
			foreach( SyncData.Attack attack in _lastAttacks) 
			{
				total += attack.fame;
			}
			
			// Only positive totals get a plus sign: 12 shows "+12", -3 shows "-3", and 0 shows "0"
			// in the loss style.
			TotalFame.Text = (total > 0) ? "+" + total.ToString() : total.ToString();

			if (total > 0)
			{
				TotalFame.FontStyle = FameCounterWinStyle;
			}
			else
			{
				TotalFame.FontStyle = FameCounterLossStyle;
			}

			var datas = new List<IScrollItemData>(_lastAttacks);

			Scroll.Refresh(datas);
			
			_checkNeedToLockScroll = true;
		}
	}
	
	/// <summary>
	/// Close message
	/// </summary>
	private void Close_PureMessage( object sender)
	{
		if(OnCloseClickedCallback != null)
			OnCloseClickedCallback();
	}
}
