/*
 * Fills one unit row of a scroll list from a UnitDetails item. Refresh sets the new-unit label,
 * the info button, the stars, the lock state, the background and the icon. When the unit is
 * unavailable it also picks a lock message: perk units need an Aurora or factory level, lab units
 * a unit laboratory level, and other units a factory level.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UIUnitOrderItemWidgetNormal : UIScrollItem
{
	public Image[] Stars;

	public GameObject IconContainer;

	public Image Icon;

	public UIIconValueCostCounter Cost;

	public GameObject LockedGroup;

	public GameObject UnitsCountGroup;

	public GameObject LockedLimitGroup;

	public FxText LockedText;

	public FxText LockedLimitGroupText;

	public FxText NewItemText;

	public FxText UnitsInQueue;

	public FX_Btn OrderButton;

	public FX_Btn InfoButton;

	public void ControlInfoButtonActivity()
	{
		// The info button is shown only after the tutorial is completed; Refresh applies the same
		// rule.
		this.InfoButton.gameObject.SetActive(ClassSingleton<LibModel>.get.TutorialCompleted());
	}

	public void EnableStars(int starsToEnable)
	{
		// All stars are hidden first, then the first N are shown. N is clamped to the array
		// length: asking for 5 with 3 images shows 3, and zero or a negative count shows none.
		for (int i = 0; i < this.Stars.Length; i++)
		{
			this.Stars[i].gameObject.SetActive(false);
		}
		starsToEnable = Mathf.Min(starsToEnable, this.Stars.Length);
		for (int j = 0; j < starsToEnable; j++)
		{
			this.Stars[j].gameObject.SetActive(true);
		}
	}

	protected override void Refresh(IScrollItemData isData)
	{
		base.Refresh(isData);
		UnitDetails unitDetails = isData as UnitDetails;
		this.ControlBackgroundStyle();
		this.NewItemText.text = GlobalConstants.DialogStrings.NewUnit;
		this.NewItemText.gameObject.SetActive(unitDetails.IsNew);
		this.InfoButton.gameObject.SetActive(ClassSingleton<LibModel>.get.TutorialCompleted());
		// A new unit hides the lock and stars and enables the background, whatever its
		// availability.
		if (unitDetails.IsNew)
		{
			this.LockedGroup.gameObject.SetActive(false);
			this.SwitchBackground(true);
			this.LockedText.gameObject.SetActive(false);
			this.EnableStars(0);
		}
		else
		{
			// An available unit shows one star per level; an unavailable one shows no stars, a
			// lock overlay and a disabled background.
			this.EnableStars((!unitDetails.Available) ? 0 : unitDetails.Level);
			this.LockedGroup.gameObject.SetActive(!unitDetails.Available);
			this.LockedText.gameObject.SetActive(!unitDetails.Available);
			this.SwitchBackground(unitDetails.Available);
		}
		this.SetupIcon(unitDetails.ClassId);
		bool flag = false;
		if (unitDetails.Classes != null)
		{
			// A unit counts as a perk when its class list contains "perks"; a null list means not
			// a perk.
			flag = (Array.IndexOf<string>(unitDetails.Classes, "perks") != -1);
		}
		// The lock text is also set for new units, but they have it hidden.
		if (!unitDetails.Available)
		{
			if (flag)
			{
				this.LockedText.text = ((!unitDetails.AuroraPerk) ? string.Format(GlobalConstants.FormBuildingUpgradeConstants.PerkUpgradeToTitleText, unitDetails.RequiredFactoryLevel) : string.Format(GlobalConstants.FactoryStrings.AuroraRequiredLevel, unitDetails.RequiredAuroraLevel));
			}
			else
			{
				this.LockedText.text = ((!unitDetails.LabUnit) ? string.Format(GlobalConstants.FactoryStrings.FactoryRequired, unitDetails.RequiredFactoryLevel) : string.Format(GlobalConstants.FactoryStrings.UnitsLaboratoryRequired, unitDetails.RequiredUnitLabLevel));
			}
		}
	}

	public void SwitchBackground(bool active)
	{
		Image component = base.gameObject.GetComponent<Image>();
		// Does nothing if the row has no Image of its own.
		if (component == null)
		{
			return;
		}
		component.enabled = active;
	}

	private void SetupIcon(int unitClass)
	{
		// The unit class id as a string is the atlas sprite name. The icon container is hidden
		// when the sprite can't be set.
		if (FormUtility.SetImageFromAtlas(this.Icon, unitClass.ToString(), false, false))
		{
			this.IconContainer.SetActive(true);
		}
		else
		{
			this.IconContainer.SetActive(false);
		}
	}

	private void ControlBackgroundStyle()
	{
	}
}
