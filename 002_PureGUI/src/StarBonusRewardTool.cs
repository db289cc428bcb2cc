/*
 * Shows the reward selection form for star bonus quests and turns a chosen reward into a started
 * bonus quest. AddForm registers the form proxy, sets SetupFormSelectReward as the setup step and
 * passes FillBonusQuestRewards as the show callback. The two share _bonusRewards: the fill step
 * rebuilds it from the builder view, and the setup step hands it to the reward scroll. A reward
 * click asks the builder view to grant the reward, and only an empty reply starts the quest and
 * closes the tool.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public class StarBonusRewardTool : ToolBase
{
	/// <summary>
	/// Stays empty when the view is not a BuilderMapView or it reports no rewards.
	/// </summary>
	private List<SelectRewardItemData> _bonusRewards = new List<SelectRewardItemData>();

	public StarBonusRewardTool(MapView view) : base(view) {}

	public override void SetupTool()
	{
		base.SetupTool();
	}

	protected override void Initialize() {}

	protected override void UnsubscribeToEvents() {}

	public override void AddForm (string type)
	{
		if (type == typeof(UIFormSelectReward).Name)
		{
			UIFormProxy selectReward = UIFormManager.Instance.GetFormProxy(typeof(UIFormSelectReward));
			AddFormProxy(selectReward);
			SetupUIFormAndSetModal<UIFormSelectReward>(SetupFormSelectReward, null, true);
			selectReward.ShowOrHide(true, String.Empty, null, FillBonusQuestRewards);
		}
	}

	public override void AddAllForms()
	{
		AddForm(typeof(UIFormSelectReward).Name);
	}

	public override void RemoveAllForms()
	{
		CloseFormProxy<UIFormSelectReward>();
	}

	private void SetupFormSelectReward(UIFormProxy proxy, UIEventArgs param)
	{
		UIFormSelectReward form = proxy.GetFormInstance<UIFormSelectReward>();
		if (form == null)
			return;

		Subscribe(form.OnCloseEvent, CloseEventHandler, true);
		Subscribe(form.BackClickedEvent, BackClickedEventHandler, true);
		Subscribe(form.GetRewardItemClickedEvent, GetRewardItemClickedEventHandler, true);

		form.UpdateResourcesInfoPanel();
		form.UpdateRewardScroll(_bonusRewards);
	}

	private void GetRewardItemClickedEventHandler(UIEventArgs args)
	{
		SelectRewardItemData rewardItemData;
		if (!UIEventArgsWithObj.GetParamT<SelectRewardItemData>(args, out rewardItemData))
			return;

		BuilderMapView builderView = View as BuilderMapView;
		if (builderView != null)
		{
			// An empty or null reply means the reward was taken, so the quest starts and the tool
			// is destroyed. Any other text is shown as a message and the form stays open.
			string showMessage = builderView.GetStarBonusReward(rewardItemData.Cost.Type.ToString());
			if (String.IsNullOrEmpty(showMessage))
			{
				builderView.StartBonusQuest();
				Destroy();
			}
			else
			{
				ShowMessage(showMessage, MessageDetailsType.Normal);	
			}
		}
	}

	private void BackClickedEventHandler(UIEventArgs args)
	{
	}

	#region available bonus rewards

	public void FillBonusQuestRewards(UIForm f)
	{
		// Cleared first so that a repeated fill doesn't append duplicates.
		_bonusRewards.Clear();
		BuilderMapView builderView = View as BuilderMapView;
		if (builderView != null)
		{
			List<CostValueType> availableRewards = builderView.GetAvailableRewards ();
			if (availableRewards != null) {
				foreach (CostValueType r in availableRewards) {
					// ItemCode falls back to the dictionary default when the bonus type has no
					// mapping.
					_bonusRewards.Add
					(
						new SelectRewardItemData
						{
							Cost = r,
							ItemCode = DictionaryUtils.GetValueOrDefault (GlobalConstants.BonusTypeToItemCodeMapping, r.Type),
							ItemName = L10N.GetLocalizedEnumTypeValueResourceType (r.Type)
						}
					);
				}
			}
		}
	}
	#endregion

	private void CloseEventHandler(UIEventArgs args)
	{
		Destroy();
	}

}
