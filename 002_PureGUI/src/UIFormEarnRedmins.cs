/*
 * Lists quest details in a scroll list and turns its button clicks into UI actions. Refresh sets
 * header texts on the first two quests, shows a loading label and hands the quests to the scroll
 * list. The label is hidden again when the list raises ScrollPopulated, which the form listens to
 * only while enabled.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine.UI;

public class UIFormEarnRedmins : UIForm {

	public UIForm.UIAction GetRewardEvent = new UIForm.UIAction();
	public UIForm.UIAction OptionalStepEvent = new UIForm.UIAction();

	public UIForm.UIAction CloseEvent = new UIForm.UIAction();

	public FxText TitleSprite;
	public FxText AllQuestsScrollLoadingTextSprite;
	public UIScrollList AllQuestsScrollList;

	/// <summary>
	/// Stops repeated OnEnable calls from adding the same handler twice.
	/// </summary>
	private bool _subscribedToAllQuestsScrollPopulated = false;

	#region standart functions
	protected override void OnEnable()
	{
		base.OnEnable();
		TitleSprite.text = GlobalConstants.FormEarnRedminsConstants.Title;
		AllQuestsScrollLoadingTextSprite.text = GlobalConstants.FormTaskManagerConstants.LoadingText;
		SubscribeToAllQuestsScrollPopulated();
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		UnsubscribeFromAllQuestsScrollPopulated();
	}

	public override void FormClosed()
	{
		base.FormClosed();
		// On close, the scroll list drops widgets that are not currently visible.
		AllQuestsScrollList.RemoveInvisibleWidgets();
	}
	#endregion

	private List<IScrollItemData> scrollData = new List<IScrollItemData>();

	#region interface
	public void Refresh(List<QuestDetails> quests)
	{
		// A null list leaves the scroll contents and headers unchanged.
		if( quests == null )
			return;

		ControlHeaderTexts(quests);

		// Shown here and hidden by AllQuestsScrollInitialized once the list reports it has been
		// populated.
		AllQuestsScrollLoadingTextSprite.gameObject.SetActive(true);
		scrollData = quests.Cast<IScrollItemData>().ToList();
		
		AllQuestsScrollList.Refresh(scrollData);
	}

	private static void ControlHeaderTexts(List<QuestDetails> quests)
	{
		if (quests.Count > 0) {
			ResetHeaderCustomTexts(quests);

			var quest = quests [0];

			// The video flag of the first quest decides both headers: for [video, normal, normal]
			// the first gets the special offer text, the second gets the achievement text, and the
			// third stays empty.
			bool isVideo = quest.IsVideoAds;
			quest.HeaderCustomText = !isVideo ? string.Empty : GlobalConstants.FormEarnRedminsConstants.SpecialOfferText;

			if (quests.Count > 1) {
				quest = quests[1];
				quest.HeaderCustomText = !isVideo ? string.Empty : GlobalConstants.FormEarnRedminsConstants.GetRedminAchText;
			}
		}
	}

	private static void ResetHeaderCustomTexts(List<QuestDetails> quests)
	{
		if (quests == null || quests.Count == 0) {
			return;		
		}
		foreach (var quest in quests)
			quest.HeaderCustomText = string.Empty;
	}

	public void ScrollAllQuestsTo(int index)
	{
		AllQuestsScrollList.ScrollTo(index);
	}
	#endregion

	#region standart functions
	protected override void AfterFormOpened()
	{
		base.AfterFormOpened();
		AllQuestsScrollList.gameObject.SetActive(true);
	}
	#endregion

	#region close
	public void Close()
	{
		InvokeUIAction(CloseEvent);
	}
	#endregion

	#region event handlers
	private void OptionalStepClicked(object sender)
	{
		FX_Btn btn = sender as FX_Btn;
		if( btn == null)
			return;

		int stepIndex;
		// The button's ContentString holds the step index as text; a non-numeric value raises no
		// event.
		if( int.TryParse(btn.ContentString, out stepIndex) )
			InvokeUIAction(OptionalStepEvent, new UIEventArgsWithObj(this, stepIndex));
	}

	private void GetRewardClicked(object sender)
	{
		FX_Btn btn = sender as FX_Btn;
		if( btn == null)
			return;
		
		int questId;
		// The quest id is read from the button text in the same way; a value that fails to parse
		// is ignored.
		if( int.TryParse(btn.ContentString, out questId) )
			InvokeUIAction(GetRewardEvent, new UIEventArgsWithObj(this, questId));
	}
	#endregion

	#region Achievements
	private void ShowAchievements_PureMessage(object sender)
	{
		MonoSingleton<SocialAPI>.get.showAchievementGUI();
	}

	#endregion

	#region ScrollList events
	private void SubscribeToAllQuestsScrollPopulated()
	{
		if (_subscribedToAllQuestsScrollPopulated)
			return;

		AllQuestsScrollList.ScrollPopulated += AllQuestsScrollInitialized;
		_subscribedToAllQuestsScrollPopulated = true;
	}

	private void UnsubscribeFromAllQuestsScrollPopulated()
	{
		AllQuestsScrollList.ScrollPopulated -= AllQuestsScrollInitialized;
		_subscribedToAllQuestsScrollPopulated = false;
	}

	private void AllQuestsScrollInitialized (UIScrollList scroll)
	{
		AllQuestsScrollLoadingTextSprite.gameObject.SetActive(false);
	}
	#endregion
}
