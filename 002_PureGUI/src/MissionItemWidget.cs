/*
 * Scroll-list item for one campaign mission (QuestDetails). Refresh sets the name and button ids
 * and highlights the mission selected in the FormCampaign above it. It staggers items up or down
 * by the parity of the mission index and colors the button and connector line by quest status.
 * Items are reused, so each call resets the button state, font style, lines and stars before
 * applying the current quest.
 */
using PureGUI;
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("PureGUI/Widgets/MissionItemWidget")]
public class MissionItemWidget : PureScrollItem
{
	public PureWidget					CircleDragBorder;
	public PureButton					AttackButton;
	public PureLORLEBEXLabelWidget 			AttackButtonText;
	public PureButton					SelectMissionButton;

	public PureSprite					Star1;
	public PureSprite					Star2;
	public PureSprite					Star3;
	public PureSprite					Star4;
	public PureSprite					Star5;

	public PureSprite					TargetIcon;

	public PureSprite					LineUp;
	public PureSprite					LineDown;
	
	public PureLORLEBEXLabelWidget			MissionName;
	public exSpriteFontStyle			AvailableMissionTextStyle;
	public exSpriteFontStyle			UnavailableMissionTextStyle;
	
	/// <summary>
	/// Color of locked missions and of connectors leading to them; the other two colors mark the
	/// current and finished missions.
	/// </summary>
	private UnityEngine.Color			_notAvailableColor = new UnityEngine.Color(0.15f, 0.58f, 0.8f, 0.5f);
	private UnityEngine.Color			_availableColor = new UnityEngine.Color(0.35f, 0.78f, 1f);
	private UnityEngine.Color			_finishedColor = new UnityEngine.Color(0.41f, 0.71f, 0.19f);

	private List<PureSprite>			_stars = null;

	private FormCampaign				_formCampaign = null;

	/// <summary>
	/// Root Y is recorded once, so the ±25 offset below is applied from a fixed base and does not
	/// add up across Refresh calls.
	/// </summary>
	private float						m_RootStartPositionY;

	public static string				WidgetName = string.Empty;

    protected override void OnEnable()
    {
        base.OnEnable();

        AttackButtonText.Text = GlobalConstants.FormCampaignConstants.AttackButtonText;
    }

	public override void Refresh(IScrollItemData data)
	{
		if(_formCampaign == null)
		{
			// The form is looked up from the root of the transform hierarchy; without it, the
			// attack button and target icon keep their last state.
			_formCampaign = PureTransformHelper.GetRoot(this.Transform).GetComponent<FormCampaign>();
			m_RootStartPositionY = RootWidget.Transform.Y;
		}

		if(_stars == null)
		{
			_stars = new List<PureSprite>{Star1, Star2, Star3, Star4, Star5};
		}

		QuestDetails quest = data as QuestDetails;

		MissionName.Text = quest.Name;
		// Both buttons carry the quest id as their content string.
		AttackButton.Content.ContentString = quest.Id.ToString();
		SelectMissionButton.Content.ContentString = quest.Id.ToString();

		if(_formCampaign != null)
		{
			AttackButton.Active = quest.Id == _formCampaign.SelectedQuestId;
			TargetIcon.Active = quest.Id == _formCampaign.SelectedQuestId;
		}

		SelectMissionButton.SetWidgetLogicState(WIDGET_VISUAL_STATE_ENUM.Normal);
        SelectMissionButton.Enabled = true;

		MissionName.FontStyle = AvailableMissionTextStyle;

		CircleDragBorder.Active = false;

		PureSprite currentLine;

		// Odd indices move down 25 and show LineDown, even ones move up 25 and show LineUp:
		// MissionIdx 3 gives Y = start − 25.
		if(quest.MissionIdx % 2 != 0)
		{
			LineUp.Active = false;
			LineDown.Active = true;

			RootWidget.Transform.Y = m_RootStartPositionY - 25;

			currentLine = LineDown;
		}
		else
		{
			LineUp.Active = true;
			LineDown.Active = false;

			RootWidget.Transform.Y = m_RootStartPositionY + 25;

			currentLine = LineUp;
		}

		if(quest.Status == QuestStatus.Finished)
		{
			SelectMissionButton.NormalState.Color = _finishedColor;

			// The connector leaving the last finished mission uses the available color, because it
			// leads to the next playable one.
			if(quest.last_finished_item)
			{
				currentLine.Color = _availableColor;
			}
			else
			{
				currentLine.Color = _finishedColor;
			}
		}
		else if(quest.Status == QuestStatus.Started)
		{
			SelectMissionButton.NormalState.Color = _availableColor;

			currentLine.Color = _notAvailableColor;
		}
		else if(quest.Status == QuestStatus.NotStarted)
		{
			MissionName.FontStyle = UnavailableMissionTextStyle;
			SelectMissionButton.NormalState.Color = _notAvailableColor;

			currentLine.Color = _notAvailableColor;

			// Locked missions never show the attack button, even when selected.
			AttackButton.Active = false;
		}

		// The last mission has nothing to connect to, so both lines are hidden whatever was chosen
		// above.
		if(quest.last_item)
		{
			LineUp.Active = false;
			LineDown.Active = false;
		}

		if(_stars != null)
		{
			foreach(PureSprite star in _stars)
			{
				star.Active = false;
			}
			
			// Stars are turned on from the first, one per earned star.
			for(int i = 0; i < quest.Stars; ++i)
			{
				_stars[i].Active = true;
			}
		}
	}
}
