/*
 * Form with the battle button: it sets the localized label on enable, forwards clicks as
 * BattleCallback, grays the button on request, and shows a counter-attack badge when the count is
 * positive.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIFormBattleButton : UIForm
{
    public FX_Btn BattleButton;
    public FxText ButtonText;
    public GameObject CounterAttacksGroup;
    public FxText CounterAttacks;

    public UIAction BattleCallback = new UIAction();

    protected override void OnEnable()
    {
        base.OnEnable();
        ButtonText.text = GlobalConstants.GuiButtons.BattleText;
    }

    public void SetAttacksCounter(int number)
    {
        CounterAttacks.text = number.ToString();
        CounterAttacks.text = GlobalConstants.DialogStrings.SignExclamation;
    }

    public void ButtonClicked()
    {
        InvokeUIAction(BattleCallback, null, false);
    }

    public void EnableCounterAttacks(int newCount)
    {
        // The badge is shown only for a positive count, but the counter text is still written for
        // zero or negative counts.
        CounterAttacksGroup.gameObject.SetActive(newCount > 0);
        SetAttacksCounter(newCount);
    }

    public void DisableCounterAttacks()
    {
        CounterAttacksGroup.gameObject.SetActive(false);
    }

    public void ControlGrayState(bool gray)
    {
        // Only the button's look changes here; the click still raises BattleCallback.
        BattleButton.SetGrayScale(gray);
    }
}
