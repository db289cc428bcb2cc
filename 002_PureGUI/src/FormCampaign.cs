/*
 * Shows the campaign quests in a scroll list, fills a detail widget for the chosen mission, and
 * moves a space-map sprite as the list scrolls. RefreshCampaign keeps only campaign-type quests,
 * orders them by Id, flags the last quest and the one before a Started quest, and passes them to
 * the scroll list. SelectMission fills the detail widget and then calls RefreshCampaign.
 * Scroll-item buttons carry the quest id as their content string, which is parsed and sent to
 * SelectMission or AttackCallback. The first refresh after each enable scrolls the list to the
 * current quest.
 */
using UnityEngine;
using PureGUI;
using System.Linq;
using System.Collections.Generic;

public class FormCampaign : PureForm
{
	public Callback OnCloseClickedCallback;
	public CallbackI AttackCallback;

	public PureScrollList CampaignScrollList;
    public PureLORLEBEXLabelWidget TitleTextSprite;
	public PureWidget CampaignGroup;
	public PureResourceSprite SpaceMapItem;
	public PureWidget SpaceMapGroup;
	public TaskItemWidget SelectedMission;
    public PureLORLEBEXLabelWidget SelectedMissionCampaignNameSprite;
	public PureClippingSetup ClippingSetup;

	public PureWidget TotalLoot;
    public PureLORLEBEXLabelWidget TotalLootText;
    public PureLORLEBEXLabelWidget TotalMineralsCounter;
    public PureLORLEBEXLabelWidget TotalUraniumsCounter;
    public PureLORLEBEXLabelWidget TotalCrystalsCounter;
    public PureLORLEBEXLabelWidget AvailableLootText;
    public PureLORLEBEXLabelWidget CampaignLabelText;

    private string _campaignName = string.Empty;
	/// <summary>
	/// Setting the name also writes it to the selected-mission name label, so that label must be
	/// assigned before the first set.
	/// </summary>
	public string CampaignName
    {
        get
        {
            return _campaignName;
        }

        set
        {     
            _campaignName = value;
            SelectedMissionCampaignNameSprite.Text = _campaignName;
        }
    }

	/// <summary>
	/// False until RefreshCampaign has done its first scroll; OnDisable resets it, so every
	/// reopening scrolls again.
	/// </summary>
	private bool _firstOpen;

    /// <summary>
    /// Campaign-type quests keyed by Id, rebuilt on each RefreshCampaign; a duplicate Id makes
    /// Dictionary.Add throw.
    /// </summary>
    private Dictionary<int,QuestDetails> _sortedMissions = new Dictionary<int,QuestDetails>();
	/// <summary>
	/// Stays -1 until SelectMission finds a matching quest.
	/// </summary>
	[HideInInspector]
	public int SelectedQuestId = -1;

	/** Список всех доступных заданий */
	public List<QuestDetails> Campaign; 

	#region Pure API

	protected override void OnEnable()
	{
		base.OnEnable();

		LocalizeLocalizableSpritesTexts();

		// OnDisable removes this handler, so the map follows the list only while the form is
		// enabled.
		CampaignScrollList.OnOffsetChanged += UpdateSpaceMapOffset;
	}

	protected override void OnDisable()
	{
		base.OnDisable();

		_firstOpen = false;
		CampaignScrollList.OnOffsetChanged -= UpdateSpaceMapOffset;
	}

    private void LocalizeLocalizableSpritesTexts()
    {
		CampaignName = GlobalConstants.QuestsTitles.CampaignName;
		TitleTextSprite.Text = GlobalConstants.FormCampaignConstants.TitleText;
        CampaignLabelText.Text = GlobalConstants.FormCampaignConstants.CampaignText;
        AvailableLootText.Text = GlobalConstants.FormCampaignConstants.AvailableLootText;
        TotalLootText.Text = GlobalConstants.FormCampaignConstants.TotalAvailableLootText;

        // The texts are set first so that GetTextWidth measures the localized label; the campaign
        // name then starts right after that label, plus the mission widget's label gap.
        SelectedMissionCampaignNameSprite.Transform.X = CampaignLabelText.Transform.X +
                                                        CampaignLabelText.GetTextWidth() + 
                                                        SelectedMission.LabelTextOffset;
        SelectedMissionCampaignNameSprite.Transform.UpdateTransform();
    }

	private void Close_PureMessage()
	{
		if (OnCloseClickedCallback != null)
			OnCloseClickedCallback();
	}
	
	private void Attack_PureMessage(System.Object sender)
	{
		// The button's content string holds the quest id; a non-numeric string makes int.Parse
		// throw.
		PureButton button = sender as PureButton;
		if (AttackCallback != null)
			AttackCallback(int.Parse(button.Content.ContentString));
	}

    private void SelectMissionClicked_PureMessage(System.Object sender){
        // Mission selection is ignored until the tutorial is completed.
        if (!ClassSingleton<LibModel>.get.TutorialCompleted()) {
            return;
        }

        PureButton button = sender as PureButton;
        SelectMission(int.Parse(button.Content.ContentString));
    }

	public void RefreshCampaign()
	{
		if (Campaign == null)
			return;

		// Rebuilt from scratch, so quests that left Campaign or are no longer campaign-type drop
		// out.
		_sortedMissions.Clear();

		for (int i = 0; i < Campaign.Count; i++)
		{
			QuestDetails detail = Campaign[i];
			if (detail.Type == QuestType.campaign)
			{
				_sortedMissions.Add(detail.Id,detail);
            }
		}

        IEnumerable<KeyValuePair<int, QuestDetails>> orderedMissions = _sortedMissions.OrderBy(el => el.Key);

        List<IScrollItemData> list = new List<IScrollItemData>();
        QuestDetails latestQuest = null;
        int i2 = 0;

        int idOfLatestFinishedItem = 0;
        foreach (KeyValuePair<int, QuestDetails> pair in orderedMissions)
        {

            // When a Started quest follows another quest, the previous quest is flagged as the
            // last finished one and the Started quest's index is kept; with several Started quests
            // the last one wins. Example: with ids 1..10 and id 8 Started, id 7 is flagged and
            // index 7 is kept.
            if (pair.Value.Status == QuestStatus.Started && latestQuest != null)
            {
                latestQuest.last_finished_item = true;
                idOfLatestFinishedItem = i2;
            }

            i2++;
            list.Add(pair.Value);
            latestQuest = pair.Value;
        }

        // If no Started quest was found after the first position, the last index (Count - 1) is
        // used instead.
        if (idOfLatestFinishedItem == 0 && latestQuest != null)
            idOfLatestFinishedItem =  Mathf.Clamp(i2 - 1, 0, _sortedMissions.Count - 1);


        // Index of the middle visible row: 5 visible rows give 2, 4 give 1.
        int midItemIdx = CampaignScrollList.VisibleItems % 2 != 0 ? 
                            CampaignScrollList.VisibleItems / 2 :
                            CampaignScrollList.VisibleItems / 2 - 1;

        // Turns the target index into a scroll start that puts the target in the middle row. Index
        // 7 with 5 visible rows scrolls to 5, so rows 5..9 show; targets at or before the middle
        // row scroll to 0.
        if (idOfLatestFinishedItem > midItemIdx) {
            idOfLatestFinishedItem = Mathf.Clamp(idOfLatestFinishedItem - midItemIdx, 0, int.MaxValue);
        }else{
            idOfLatestFinishedItem = 0;
        }

        if (latestQuest != null) {
            // The quest with the highest Id is flagged as the last item.
            latestQuest.last_item = true;
        }

        CampaignScrollList.Refresh(list);
       
		//first open
		if (!_firstOpen)
		{
			// Only the first refresh since enabling scrolls the list; later refreshes, such as
			// from SelectMission, keep the user's position.
			CampaignScrollList.ScrollTo(idOfLatestFinishedItem, false); 
			_firstOpen = true;
		}

	}

	/**
	 * обновление позиции карты кампании
	 */
	private void UpdateSpaceMapOffset(System.Object obj)
	{
		// The offset arrives as an object and is read through ToString; values that don't parse
		// are ignored. Overscroll is divided by the list width and subtracted from the position.
		float factor = 0.05f; 
		float temp;
		if (!float.TryParse(obj.ToString(),out temp))
			return;
		float size = SpaceMapItem.Transform.Width;
		float position =  temp;
		if (CampaignScrollList.OverScroll != 0)
			position -= CampaignScrollList.OverScroll / CampaignScrollList.Transform.Width;

		// The map shifts by its excess width over the list, times position, times 0.05. A 3000
		// map, a 1000 list and position 4 give X = -400.
		float increment = -(size - CampaignScrollList.Transform.Width) * position * factor;

		SpaceMapItem.Transform.X = increment;
	}

	public void SelectMission(int id)
	{
		if (Campaign == null)
			return;

		if (SelectedMission == null)
			return;

		// Only a campaign-type quest with this id is accepted; an unknown id leaves the selection
		// and the list unchanged.
		QuestDetails mission = null;

		foreach (QuestDetails detail in Campaign)
		{
			if (detail.Type == QuestType.campaign && detail.Id == id)
			{
				mission = detail;
				break;
			}
		}

		if (mission == null)
			return;

		SelectedMission.Refresh(mission);
		SelectedQuestId = mission.Id;
		RefreshCampaign();
	}

	#endregion
}
