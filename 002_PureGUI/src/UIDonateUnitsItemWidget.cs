/*
 * Shows one unit type in a donation list. Refresh reads UnitDetails and locks the item when none
 * are left, its housing space exceeds SpaceLeft or CanDonate is off. It also shows the count left,
 * stars and an inside counter. The owner sets the hidden fields before refreshing; Locked dims the
 * item and disables its button.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIDonateUnitsItemWidget : UIScrollItem
{
	public Image[] Stars;
	public GameObject IconContainer;
	public Image Icon;
	public FxText UnitsLeftSprite;

	public CanvasGroup GlobalCanvasGroup;
	public float LockedAlphaValue;
	public FX_Btn OrderButton;
	public GameObject OrderButtonBorder;
	public HorizontalLayoutGroup UnitsInsideLayout;
	public FxText UnitsInsideCounter;

	[HideInInspector]
	public int ClassId;
	[HideInInspector]
	public int SpaceLeft;
	[HideInInspector]
	public bool CanDonate;
	[HideInInspector]
	public int OnlineUnitsInside;	

	private bool _locked;
	
	public bool Locked
	{
		get
		{
			return _locked;
		}
		set
		{
			_locked = value;
			Lock(_locked);
		}
	}

	public void ItemClicked()
	{
		// Without a handler name the click is dropped; otherwise it goes up the hierarchy with
		// this item.
		if (string.IsNullOrEmpty(OnPointerClickHandlerName))
		{
			return;
		}

		gameObject.SendMessageUpwards(OnPointerClickHandlerName, this);
	}

	public void EnableStars(int starsToEnable)
	{
		for (int i = 0; i < Stars.Length; i++)
		{
			Stars[i].gameObject.SetActive(false);
		}
		
		if (starsToEnable <= 0)
		
			return;

		starsToEnable = Mathf.Min(starsToEnable, Stars.Length);
		for (int i = 0; i < starsToEnable; i++)
		{
			Stars[i].gameObject.SetActive(true);
		}
	}

	protected override void Refresh(IScrollItemData data)
	{
		base.Refresh (data);

		ScrollItemData = data;
		
		UnitDetails info = data as UnitDetails;
		if (info == null)
		{
			return;
		}
		
		int currentNumber = info.CurrentCountWithDonateQueue();
		
		// Example: HousingSpace 5 with SpaceLeft 4 locks the item even when units remain.
		Locked = currentNumber <= 0 || info.HousingSpace > SpaceLeft || !CanDonate;
		
		UnitsLeftSprite.text = string.Format("{0} " + GlobalConstants.FormDonateUnitsConstants.LeftText, currentNumber);
		
		EnableStars(info.Level);

		// The counter row shows only when OnlineUnitsInside is above zero.
		UnitsInsideLayout.gameObject.SetActive(OnlineUnitsInside > 0);
		UnitsInsideCounter.text = OnlineUnitsInside.ToString();
	}

	public void ShowSendingMessage()
	{
		UnitsLeftSprite.text = GlobalConstants.FormDonateUnitsConstants.SendingText;
	}
	
	public void SetupIcon(int unitClass)
	{
		if (Icon.SetImageFromAtlas(unitClass.ToString()))
		{
			IconContainer.SetActive(true);
		}
		else
		{
			IconContainer.SetActive(false);
		}
	}

	private void Lock(bool locked)
	{
		// LockedAlphaValue dims a locked item; unlocked items are fully opaque.
		GlobalCanvasGroup.alpha = !locked ? 1f : LockedAlphaValue;
		OrderButton.interactable = !locked;
	}	
}
