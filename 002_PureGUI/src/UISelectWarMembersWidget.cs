/*
 * Shows one squad member in a war member selection list: position, level, fame, name, role, online
 * indicator and war participation controls. Refresh binds a SyncData.SquadMember and updates each
 * element, and the numeric and indicator helpers skip repeated values. War state is read from
 * StartSquadWarTool.SelectedForSquadWarUids. That set decides the icon, the row alpha and the
 * switch button's text and style. The Selected property marks the local user's row, which cannot
 * be deselected.
 */
using UnityEngine;
using UnityEngine.UI;

public class UISelectWarMembersWidget : UIScrollItem
{
    public Image Selection;
    public FxText PositionCounterText;
    public FxText LevelCounterText;
    public FxText FameCounterText;
    public FxText NameText;
    public FxText StatusText;
    public Image WarStatusIcon;
    public Image OnlineStatusIndicator;
    public FX_Btn WarStateSwitchButton;
    public FXBtnStyle WarStateOnButtonStyle;
    public FXBtnStyle WarStateOffButtonStyle;
    public string StatusIndicatorOnlineId;
    public string StatusIndicatorOfflineId;
    public string DontWantToParticipateWarIconId;
    public string ParticipateWarIconId;

    public CanvasGroup AlphaGroup;
    /// <summary>
    /// This is the alpha used for members not selected for the war. Selected members are drawn at
    /// 1.
    /// </summary>
    public float NotParticipateWarAlphaValue = 0.5f;

    private bool _selected;

    /// <summary>
    /// Starting these caches at int.MinValue lets the first update of each counter get past its
    /// equality check and write the text.
    /// </summary>
    private int _previousFame = int.MinValue;
    private int _previousLevel = int.MinValue;
    private int _previousPosition = int.MinValue;
    public SyncData.SquadMember SquadMemberData;
    private string _lastStatusIndicatorOnlineId;

    public bool Selected
    {
        get
        {
            return _selected;
        }
        set
        {
            // Deselecting is ignored when the bound member has the local user's name, so that row
            // stays selected once it is marked.
            if (SquadMemberData != null && SquadMemberData.name == MonoSingleton<UserInfo>.get.userName && !value)
            {
                return;
            }
            _selected = value;
            if (Selection.gameObject.activeSelf != value)
            {
                Selection.gameObject.SetActive(value);
            }
        }
    }

    protected override void Refresh(IScrollItemData scrollItemData)
    {
        base.Refresh(scrollItemData);
        var item = scrollItemData as SyncData.SquadMember;
        SquadMemberData = item;

        ControlBackgroundStyle();
        SetupOnlineStatusIndicatorForSquadMemberItem(item);
        // Only the row whose uid matches the local user's identifier is marked as selected on
        // refresh.
        Selected = item.uid == MonoSingleton<UserInfo>.get.uniqueIdentifier;
        NameText.text = SquadMemberData.name;
        StatusText.text = L10N.GetLocalizedEnumTypeValueSquadMemberRole((SquadMemberRole)item.type);
        UpdateFameText(item.fame);
        UpdateLevelText(item.level);
        UpdatePositionText(item.rank);
        ControlWarState(item);
    }

    private void ControlWarState(SyncData.SquadMember data)
    {
        bool selectedForWar = StartSquadWarTool.SelectedForSquadWarUids.Contains(data.uid);
        // The status icon shows for members who opted out of wars, and for members selected for
        // this war when ShowSquadWarMemberIcon is set.
        bool warStatusIconAvailable = (data.participate_in_wars == false) || (selectedForWar && data.ShowSquadWarMemberIcon);
        WarStatusIcon.gameObject.SetActive(warStatusIconAvailable);
        if (warStatusIconAvailable)
        {
            // Because the condition requires selectedForWar, it picks the participate icon exactly
            // when the member is selected, and the opt-out icon otherwise.
            WarStatusIcon.SetImageFromAtlas((data.participate_in_wars || selectedForWar) && selectedForWar ?
                ParticipateWarIconId : DontWantToParticipateWarIconId);
            UIExtentions.SetGrayScale(WarStatusIcon, data.in_other_war);
        }
        // Selection, not the member's opt-in flag, decides the alpha: unselected rows use
        // NotParticipateWarAlphaValue.
        AlphaGroup.alpha = selectedForWar ? 1 : NotParticipateWarAlphaValue;

        SetupWarStateButton(data, selectedForWar);
    }

    private void SetupWarStateButton(SyncData.SquadMember data, bool selectedForWar)
    {
        if (data == null)
        {
            return;
        }

        // The button text and style mirror selection. The button is grayed when the member is
        // already in another war.
        WarStateSwitchButton.FxTextProp.text = selectedForWar ?
            GlobalConstants.FormSelectWarMembersConstants.InWar : GlobalConstants.FormSelectWarMembersConstants.OutOfWar;
        WarStateSwitchButton.Style = selectedForWar ? WarStateOnButtonStyle : WarStateOffButtonStyle;
        UIExtentions.SetGrayScale(WarStateSwitchButton, data.in_other_war);
    }

    private void SetupOnlineStatusIndicatorForSquadMemberItem(SyncData.SquadMember data)
    {
        // The atlas is reloaded only when the online or offline id differs from the last one
        // applied.
        string currentImageId = data.online_status ? StatusIndicatorOnlineId : StatusIndicatorOfflineId;
        if (currentImageId == _lastStatusIndicatorOnlineId)
        {
            return;
        }
        OnlineStatusIndicator.SetImageFromAtlas(currentImageId, true);
        _lastStatusIndicatorOnlineId = currentImageId;
    }
    private void UpdateFameText(int val)
    {
        if (_previousFame == val)
        {
            return;
        }
        FameCounterText.text = TextHelper.ToDigitNumber(val);
        _previousFame = val;
    }
    private void UpdateLevelText(int val)
    {
        if (_previousLevel == val)
        {
            return;
        }
        LevelCounterText.text = TextHelper.ToDigitNumber(val);
        _previousLevel = val;
    }

    private void UpdatePositionText(int val)
    {
        if (_previousPosition == val)
        {
            return;
        }
        // A negative rank shows the not-available text instead of a number.
        PositionCounterText.text = val >= 0 ? TextHelper.ToDigitNumber(val)
            : GlobalConstants.FormSquadControlConstants.NATextSquadItemWidget;
        _previousPosition = val;
    }

    private void ControlBackgroundStyle()
    {
    }
}
