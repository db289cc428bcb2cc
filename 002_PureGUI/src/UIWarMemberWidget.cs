/*
 * Shows one squad war member row: name, role, fame, level, war position and an online indicator.
 * Refresh stores the SquadMember and selects the row when its uid matches the local user. Each
 * counter and the indicator keep their last value and skip the text or atlas update when it has
 * not changed.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIWarMemberWidget : UIScrollItem
{
	public Image Selection;

	public FxText PositionCounterText;

	public FxText LevelCounterText;

	public FxText FameCounterText;

	public FxText NameText;

	public FxText StatusText;

	public Image OnlineStatusIndicator;

	public string StatusIndicatorOnlineId;

	public string StatusIndicatorOfflineId;

	private bool _selected;

	private string _lastStatusIndicatorOnlineId;

	/// <summary>
	/// int.MinValue marks "nothing shown yet", so the first Refresh writes every counter unless a
	/// value really is int.MinValue.
	/// </summary>
	private int _previousFame = int.MinValue;

	private int _previousLevel = int.MinValue;

	private int _previousPosition = int.MinValue;

	public SyncData.SquadMember SquadMemberData;

	public bool Selected
	{
		get
		{
			return this._selected;
		}
		set
		{
			// The local user's row, found by name match, can't be deselected; a false value is
			// ignored for it.
			if (this.SquadMemberData != null && this.SquadMemberData.name == MonoSingleton<UserInfo>.get.userName && !value)
			{
				return;
			}
			this._selected = value;
			// The selection object is toggled only when its active state differs from the
			// requested value.
			if (this.Selection.gameObject.activeSelf != value)
			{
				this.Selection.gameObject.SetActive(value);
			}
		}
	}

	protected override void Refresh(IScrollItemData scrollItemData)
	{
		base.Refresh(scrollItemData);
		SyncData.SquadMember squadMember = scrollItemData as SyncData.SquadMember;
		this.SquadMemberData = squadMember;
		this.ControlBackgroundStyle();
		this.SetupOnlineStatusIndicatorForSquadMemberItem(squadMember);
		// Selection for the local user is decided by uid here, while the setter guard above
		// matches by name.
		this.Selected = (squadMember.uid == MonoSingleton<UserInfo>.get.uniqueIdentifier);
		this.NameText.text = this.SquadMemberData.name;
		this.StatusText.text = L10N.GetLocalizedEnumTypeValueSquadMemberRole((SquadMemberRole)squadMember.type);
		this.UpdateFameText(squadMember.fame);
		this.UpdateLevelText(squadMember.level);
		this.UpdatePositionText(squadMember.squad_war_member_index);
	}

	private void SetupOnlineStatusIndicatorForSquadMemberItem(SyncData.SquadMember data)
	{
		string text = (!data.online_status) ? this.StatusIndicatorOfflineId : this.StatusIndicatorOnlineId;
		// The atlas lookup is skipped when the indicator already shows the chosen sprite.
		if (text == this._lastStatusIndicatorOnlineId)
		{
			return;
		}
		FormUtility.SetImageFromAtlas(this.OnlineStatusIndicator, text, true, false);
		this._lastStatusIndicatorOnlineId = text;
	}

	private void UpdateFameText(int val)
	{
		if (this._previousFame == val)
		{
			return;
		}
		this.FameCounterText.text = TextHelper.ToDigitNumber(val);
		this._previousFame = val;
	}

	private void UpdateLevelText(int val)
	{
		if (this._previousLevel == val)
		{
			return;
		}
		this.LevelCounterText.text = TextHelper.ToDigitNumber(val);
		this._previousLevel = val;
	}

	private void UpdatePositionText(int val)
	{
		if (this._previousPosition == val)
		{
			return;
		}
		// A negative war index shows the not-available text instead of a number; for example, -1
		// displays that text.
		this.PositionCounterText.text = ((val >= 0) ? TextHelper.ToDigitNumber(val) : GlobalConstants.FormSquadControlConstants.NATextSquadItemWidget);
		this._previousPosition = val;
	}

	private void ControlBackgroundStyle()
	{
	}
}
