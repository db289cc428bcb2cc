/*
 * Shows one deployable unit in a scroll list: icon, count, stars and a background that switches
 * with its deploy state, with the content container sliding up while selected. Refresh maps a
 * DeployUnitsInfo onto the widget. The State setter reacts to changes by swapping the background
 * sprite, toggling click messages and raising the static OnSelected event. Each subscribed widget
 * hears that event and drops its own selection, so one stays Selected at a time; Update eases the
 * container toward its target height every frame.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UICampaignDefenceWidget : UIScrollItem
{
    public GameObject Container;
    public Image BackNormal;
    public string NormalStateBackId;
    public string SelectedStateBackId;
    /// <summary>
    /// The getter reads an unset field as Normal. The setter treats the first assignment as a
    /// change, so the sprite and click flag get set once, and later assignments of the same value
    /// do nothing.
    /// </summary>
    public DeployWidgetState State
    {
        get
        {
            return state ?? DeployWidgetState.Normal;
        }
        set
        {
            var changed = state != value || state == null;

            state = value;

            if (state == null || changed == false)
            {
                return;
            }

            ControlSelectedBackSprite();

            // Click messages are allowed only in Normal; Selected and Locked widgets suppress
            // them.
            allowSendClickedMessage = state.Value == DeployWidgetState.Normal;

            if (state.Value == DeployWidgetState.Selected && OnSelected != null)
            {
                OnSelected(this);
            }
        }
    }

    public FxText CountText;
    public GameObject IconContainer;
    public Image Icon;
    public List<Image> Stars;


    /// <summary>
    /// Height the container rises to while selected; SelectedMotionSpeed is in units per second.
    /// </summary>
    public float _selectedStateY;
    public float SelectedMotionSpeed;
    /// <summary>
    /// Static, so every subscribed widget receives every selection.
    /// </summary>
    public static System.Action<UICampaignDefenceWidget> OnSelected;
    private bool _subscribedToWidgetSelectedEvent;
    [HideInInspector]
    public int UnitCode;
    private RectTransform _cachedContainerTran;

    [SerializeField]
    private DeployWidgetState? state;

    protected override void OnEnable()
    {
        base.OnEnable();
        ControlContainerCashedTransform();
    }

    private void ControlContainerCashedTransform()
    {
        if (_cachedContainerTran == null)
            _cachedContainerTran = Container.GetComponent<RectTransform>();
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        UnsubscribeFromWidgetSelectedEvent();
    }

    void Update()
    {
        ControlMovementOnSelectionStateChanged();
    }

    /// <summary>
    /// The flag stops Refresh, which calls this on each data change, from adding the handler twice;
    /// OnDisable removes it again.
    /// </summary>
    public void SubscribeToWidgetSelectedEvent()
    {
        if (_subscribedToWidgetSelectedEvent == true)
        {
            return;
        }

        OnSelected += OnDeployUnitWidgetSelected;
        _subscribedToWidgetSelectedEvent = true;
    }

    public void UnsubscribeFromWidgetSelectedEvent()
    {
        OnSelected -= OnDeployUnitWidgetSelected;
        _subscribedToWidgetSelectedEvent = false;
    }

    private void OnDeployUnitWidgetSelected(UICampaignDefenceWidget item)
    {
        if (item == this)
        {
            return;
        }

        if (State == DeployWidgetState.Selected)
        {
            State = DeployWidgetState.Normal;
        }
    }

    /// <summary>
    /// A widget reused for a different unit drops its old state, so a selection does not carry over
    /// to another unit.
    /// </summary>
    private void ControlStateReset(DeployUnitsInfo info)
    {
        if (UnitCode != info.Code)
        {
            State = DeployWidgetState.Normal;
        }
    }

    public void ControlGrayScale(bool gray)
    {
        Icon.SetGrayScale(gray);
        BackNormal.SetGrayScale(gray);
        CountText.SetGrayScale(gray);

        for (int i = 0; i < Stars.Count; i++)
        {
            Stars[i].SetGrayScale(gray);
        }
    }

    public void Clear()
    {
        ControlContainerCashedTransform();
        // int.MinValue makes the next Refresh see a code change for any other unit code and reset
        // the state.
        UnitCode = int.MinValue;
        State = DeployWidgetState.Normal;
        _cachedContainerTran.anchoredPosition = Vector2.zero;
        CountText.text = string.Empty;
        SetStars(0);
    }

    /// <summary>
    /// Hides every star first, then shows the first number of them; values above the list size are
    /// capped, and zero or negative shows none.
    /// </summary>
    public void SetStars(int number)
    {
        for (int i = 0; i < Stars.Count; i++)
        {
            Stars[i].gameObject.SetActive(false);
        }

        number = Mathf.Min(Stars.Count, number);

        for (int i = 0; i < number; i++)
        {
            Stars[i].gameObject.SetActive(true);
        }
    }

    private void SetupIcon(int unitClass)
    {
        if (FormUtility.SetImageFromAtlas(Icon, unitClass.ToString(), false, false) == true)
        {
            IconContainer.SetActive(true);
        }
        else
        {
            IconContainer.SetActive(false);
        }
    }

    protected override void Refresh(IScrollItemData data)
    {
        base.Refresh(data);

        ControlWidgetBordersStyle();
        ControlContainerCashedTransform();
        SubscribeToWidgetSelectedEvent();

        // Order matters: the state reset compares the old UnitCode before it is overwritten, and
        // ControlState runs after it, so a zero count ends Locked.
        var info = (DeployUnitsInfo)data;
        ControlStateReset(info);
        UnitCode = info.Code;
        SetupIcon(info.ClassId);
        CountText.gameObject.SetActive(true);
        CountText.text = info.Count.ToString();
        // Heroes show no stars; others show one per level.
        SetStars(info.Hero == true ? 0 : info.Level);
        ControlState(info);

        var grayScale = info.Disabled == true || info.Count == 0;

        ControlGrayScale(grayScale);
        // Snaps the container to the state's height, so a refreshed widget does not animate from
        // the previous data's position.
        ControlWidgetAnchoredPosition();
    }

    private void ControlState(DeployUnitsInfo info)
    {
        State = info.Count == 0 ? DeployWidgetState.Locked : info.State;
    }

    private void ControlSelectedBackSprite()
    {
        string fileId = string.Empty;

        switch (state.Value)
        {
            case DeployWidgetState.Selected:
                fileId = SelectedStateBackId;
                break;
            case DeployWidgetState.Normal:
            case DeployWidgetState.Locked:
            default:
                fileId = NormalStateBackId;
                break;
        }

        FormUtility.SetImageFromAtlas(BackNormal, fileId, false, false);
    }

    /// <summary>
    /// Moves the container at SelectedMotionSpeed units per second, clamped at 0 when not selected
    /// and at _selectedStateY when selected; at speed 200 and a 0.02 s frame it moves 4 units. The
    /// position is written only when it changed.
    /// </summary>
    private void ControlMovementOnSelectionStateChanged()
    {
        float initY = _cachedContainerTran.anchoredPosition.y;

        float posY = initY;

        if (State != DeployWidgetState.Selected && posY > 0f)
        {
            posY -= Time.smoothDeltaTime * SelectedMotionSpeed;
            if (posY < 0f)
            {
                posY = 0f;
            }
        }
        else if (State == DeployWidgetState.Selected && posY < _selectedStateY)
        {
            posY += Time.smoothDeltaTime * SelectedMotionSpeed;
            if (posY > _selectedStateY)
            {
                posY = _selectedStateY;
            }
        }
        if (initY != posY)
        {
            _cachedContainerTran.anchoredPosition = new Vector2(0f, posY);
        }
    }
    private void ControlWidgetAnchoredPosition()
    {
        _cachedContainerTran.anchoredPosition = new Vector2(0f, State != DeployWidgetState.Selected ? 0f : _selectedStateY);
    }

    public void ControlWidgetBordersStyle()
    {

    }
}
