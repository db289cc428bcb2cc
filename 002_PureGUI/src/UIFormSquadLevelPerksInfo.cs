/*
 * Shows a read-only squad summary (name, level, members, fame, type, badge) above a scroll list of
 * squad level perks. UpdateForm fills the labels from one SyncData.SquadInfo and passes the perk
 * list to UpdateSquadLevelPerksScroll. That method shows the loading text until the list reports
 * it is populated. The back, close and info buttons only raise callbacks, and the info callback
 * carries the stored squad data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class UIFormSquadLevelPerksInfo : UIForm
{
	public GameObject SquadInfoPlate;
	public FxText FormTitleSprite;
	public FxText SquadNameSpriteCounter;
	public UIBadgeWidget Badge;
	public FxText SquadLevelSpriteLabel;
	public FxText MembersSpriteLabel;
	public FxText RequiredFameSpriteLabel;
	public FxText TypeSpriteLabel;
	public FxText SquadLevelCircleCounter;
	public FxText SquadLevelSpriteCounter;
	public FxText MembersSpriteCounter;
	public FxText RequiredFameSpriteCounter;
	public FxText FameSpriteCounter;
	public FxText TypeSpriteCounter;
	public FxText LoadingSprite;
	public UIScrollList SquadLevelPerksScrollList;
	private SyncData.SquadInfo _squadInfoData;
	[NonSerialized]
	public UIForm.UIAction OnBackCallback = new UIForm.UIAction();

	[NonSerialized]
	public UIForm.UIAction OnCloseCallback = new UIForm.UIAction();

	[NonSerialized]
	public UIForm.UIAction OnSquadInfoCallback = new UIForm.UIAction();

	private bool _subscribedToSquadLevelPerksScrollList;

	protected override void OnEnable()
	{
		base.OnEnable();
		// The flag in the subscribe helper keeps this call and the one in
		// UpdateSquadLevelPerksScroll from adding the handler twice.
		this.SubscribeToSquadLevelPerksScrollList();
		this.LocalizeLocalizableSpritesTexts();
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		this.UnsubscribeFromSquadMembersScrollList();
	}

	protected override void AfterFormOpened()
	{
		base.AfterFormOpened();
		this.SquadLevelPerksScrollList.gameObject.SetActive(true);
	}

	private void LocalizeLocalizableSpritesTexts()
	{
		this.SquadLevelSpriteLabel.text = GlobalConstants.FormSquadControlConstants.SquadLevelLable;
		this.MembersSpriteLabel.text = GlobalConstants.FormSquadControlConstants.SquadInfoTitlesMembers;
		this.RequiredFameSpriteLabel.text = GlobalConstants.FormSquadControlConstants.SquadMinFameLable;
		this.TypeSpriteLabel.text = GlobalConstants.FormSquadControlConstants.SquadInfoTitlesType;
		this.LoadingSprite.text = GlobalConstants.FormSquadControlConstants.LoadingSquadInfo;
	}

	public void UpdateForm(SyncData.SquadInfo data, List<SquadLevelPerkData> perksData = null)
	{
		// The data is stored before the null check, so a null call clears what InfoButtonClicked
		// later sends.
		this._squadInfoData = data;
		if (data == null)
		{
			return;
		}
		this.FormTitleSprite.text = data.name;
		this.SquadNameSpriteCounter.text = data.name;
		string text = data.lvl.ToString();
		this.SquadLevelCircleCounter.text = text;
		this.SquadLevelSpriteCounter.text = text;
		this.MembersSpriteCounter.text = string.Format("{0}/{1}", TextHelper.ToDigitNumber(data.members_count), TextHelper.ToDigitNumber(ConfigConstants.squad_max_members));
		this.FameSpriteCounter.text = TextHelper.ToDigitNumber(data.total_fame);
		this.RequiredFameSpriteCounter.text = TextHelper.ToDigitNumber(data.min_fame);
		this.TypeSpriteCounter.text = L10N.GetLocalizedEnumTypeValueSquadType((SquadType)data.type);
		this.Badge.InitWithBadge(data.badge);
		this.UpdateSquadLevelPerksScroll(perksData);
	}

	public void UpdateSquadLevelPerksScroll(List<SquadLevelPerkData> perksData)
	{
		// A null or empty perk list clears the scroll and hides the loading text at once, since no
		// populated event would follow.
		if (perksData == null || perksData.Count == 0)
		{
			this.SquadLevelPerksScrollList.Clear();
			this.LoadingSprite.gameObject.SetActive(false);
			return;
		}
		this.SubscribeToSquadLevelPerksScrollList();
		// The loading text stays visible until ScrollPopulatedHandler hides it.
		this.LoadingSprite.gameObject.SetActive(true);
		this.SquadLevelPerksScrollList.Refresh(perksData.Cast<IScrollItemData>().ToList<IScrollItemData>());
	}

	private void SubscribeToSquadLevelPerksScrollList()
	{
		if (this._subscribedToSquadLevelPerksScrollList)
		{
			return;
		}
		this.SquadLevelPerksScrollList.ScrollPopulated += this.ScrollPopulatedHandler;
		this._subscribedToSquadLevelPerksScrollList = true;
	}

	/// <summary>
	/// Detaches the perk scroll handler and resets the flag so OnEnable can attach it again.
	/// </summary>
	private void UnsubscribeFromSquadMembersScrollList()
	{
		this.SquadLevelPerksScrollList.ScrollPopulated -= this.ScrollPopulatedHandler;
		this._subscribedToSquadLevelPerksScrollList = false;
	}

	private void ScrollPopulatedHandler(object obj)
	{
		this.LoadingSprite.gameObject.SetActive(false);
	}

	public void BackButtonClicked()
	{
		this.InvokeUIAction(this.OnBackCallback, null, false);
	}

	public void CloseFormClicked()
	{
		this.InvokeUIAction(this.OnCloseCallback, null, false);
	}

	public void InfoButtonClicked()
	{
		this.InvokeUIAction(this.OnSquadInfoCallback, new UIEventArgsWithObj(this, this._squadInfoData), false);
	}
}
