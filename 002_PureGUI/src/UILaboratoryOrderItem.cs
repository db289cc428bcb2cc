/*
 * Shows one laboratory order slot, which is in one of three states: Normal, Locked or MaxLevel.
 * Assigning CurrentState first resets every state-dependent part, then shows the parts of the new
 * state and sets whether the button can be pressed. Stars and the icon are set separately, and
 * clicks are forwarded to a parent by handler name.
 */
using UnityEngine;
using UnityEngine.UI;

public class UILaboratoryOrderItem : UIScrollItem
{
    public enum State
    {
        Normal,
        Locked,
        MaxLevel
    }

    private State _currentState;

    public Image[] Stars;
    public CanvasGroup GlobalCanvasGroup;
    public GameObject IconContainer;
    public Image Icon;
    public UIIconValueCostCounter CostCounter;
    public FX_Btn Button;
    public FxText LockedReasonText;
    public GameObject LockedGroup;
    /// <summary>
    /// Alpha of the whole slot while it is locked; every other state resets it to 1.
    /// </summary>
    public float LockedAlphaValue;
    public FxText MaxLevelText;
    [HideInInspector]
    public int Class;
    [HideInInspector]
    public int Code;

    public State CurrentState
    {
        get
        {
            return _currentState;
        }
        set
        {
            _currentState = value;
            SetupContent(_currentState);
        }
    }

    /// <summary>
    /// Everything is hidden and the button disabled first, so a switch from any state leaves
    /// nothing behind.
    /// </summary>
    private void SetupContent(State state)
    {
        LockedGroup.SetActive(false);
        MaxLevelText.gameObject.SetActive(false);
        CostCounter.gameObject.SetActive(false);
        GlobalCanvasGroup.alpha = 1f;
        var interactable = false;
        switch (state)
        {
            case State.Normal:
                CostCounter.gameObject.SetActive(true);
                interactable = true;
                break;
            case State.Locked:
                Lock();
                break;
            case State.MaxLevel:
                MaxLevelText.gameObject.SetActive(true);
                break;
        }
        Button.interactable = interactable;
    }

    public void ItemClicked()
    {
        // With no handler name set, clicks are ignored.
        if ( !string.IsNullOrEmpty( OnPointerClickHandlerName ) )
        {
            gameObject.SendMessageUpwards( OnPointerClickHandlerName, this );
        }
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        // Assigned again on every enable.
        MaxLevelText.text = GlobalConstants.FormLaboratoryResearchConstants.MaxLevelText;
    }

    public void SetLockedStatus(bool locked)
    {
        // Passing false reassigns the current state, which still reruns SetupContent; this call
        // never unlocks a locked item.
        CurrentState = ( locked ) ? State.Locked : CurrentState;
    }

    public void SetMaxLevelStatus()
    {
        CurrentState = State.MaxLevel;
    }

    public void SetStars(int number)
    {
        for (int i = 1; i < Stars.Length; i++)
        {
            Stars[i].gameObject.SetActive(false);
        }
        // Clamped so that a number larger than the array cannot index past its end.
        number = Mathf.Min(number, Stars.Length);
        for (int i = 1; i < number; i++)
        {
            Stars[i].gameObject.SetActive(true);
        }
    }

    public void SetupIcon(int unitClass)
    {
        // The atlas sprite is named by the class number; a missing sprite hides the whole icon
        // container.
        if (FormUtility.SetImageFromAtlas(Icon, unitClass.ToString()))
        {
            IconContainer.SetActive(true);
        }
        else
        {
            IconContainer.SetActive(false);
        }
    }

    private void Lock()
    {
        LockedGroup.SetActive(true); 
        GlobalCanvasGroup.alpha = LockedAlphaValue;
    }
}
