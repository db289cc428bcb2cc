/*
 * This form drives a squad button and a squad-war button, each with a pulse animation and a
 * message badge. The Update counter methods show or hide the badges and start or stop the matching
 * pulse. Pulses start only once the tutorial is complete. A click stops that button's pulse before
 * raising its callback, and disabling the form stops both pulses.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIFormSquadButton : UIForm
{
	
	public CounterSpriteAnimation SquadPulse;
    public FX_Btn SquadButton;
    public FxText SquadButtonText;
    public GameObject SquadMessagesCounterGroup;
    public FxText SquadCounterMessages;

    public CounterSpriteAnimation SquadWarPulse;
    public FX_Btn SquadWarButton;
    public FxText SquadWarButtonText;
    public GameObject SquadWarMessagesCounterGroup;
    public FxText SquadWarCounterMessages;

    public UIAction SquadCallback = new UIAction();
    public UIAction SquadWarCallback = new UIAction();

	protected override void OnEnable()
	{
		base.OnEnable();
        SquadButtonText.text = GlobalConstants.GuiButtons.SquadText;
        SquadWarButtonText.text = GlobalConstants.GuiButtons.SquadWarText;
	}

    protected override void OnDisable()
    {
		base.OnDisable();
		StopSquadPulse();
		StopSquadWarPulse();
    }

	/// <summary>
	/// Starts the pulse only after the tutorial is completed.
	/// </summary>
	public void StartSquadPulse()
	{
		if(ClassSingleton<LibModel>.get.TutorialCompleted())
		{
			SquadPulse.StartAnimation();
		}
	}

	public void StopSquadPulse()
	{
	    SquadPulse.StopAnimation();
	}

    public void SquadButtonClicked()
    {
		// Only the pulse stops here; the badge stays visible until the counter is updated.
		StopSquadPulse();
        InvokeUIAction(SquadCallback);
    }

	void DisableSquadMessagesCounter ()
	{
		StopSquadPulse();
		SquadMessagesCounterGroup.SetActive(false);
	}

	public void SetSquadButtonColor(bool gray)
	{
		SquadButton.SetGrayScale(gray);
	}

	public void HideSquadWarButton()
	{
		SquadWarButton.gameObject.SetActive(false);
	}

    public void ShowSquadWarButton()
    {
		SquadWarButton.gameObject.SetActive(true);
    }

    public void SquadWarButtonClicked()
    {
		StopSquadWarPulse();
        InvokeUIAction(SquadWarCallback);
    }

    public void StartSquadWarPulse()
    {
		if(ClassSingleton<LibModel>.get.TutorialCompleted())
		{
			SquadWarPulse.StartAnimation();
		}
    }

    public void StopSquadWarPulse()
    {
        SquadWarPulse.StopAnimation();
    }

	public void UpdateSquadMessagesCounter(int counter)
	{
		// A zero or negative count hides the badge and stops the pulse; a positive count always
		// shows the exclamation sign, never the number.
		if(counter <= 0)
		{
			DisableSquadMessagesCounter();
			return;
		}

		StartSquadPulse();
		SquadMessagesCounterGroup.SetActive(true);
		SquadCounterMessages.text = GlobalConstants.DialogStrings.SignExclamation;		
	}

	public void UpdateSquadWarMessagesCounter(int counter, bool exclamation)
	{
		// The badge is hidden only when there are no messages and no exclamation flag; for
		// example, 5 shows "5", while 20 or a true flag shows the exclamation sign, even with a
		// count of 0.
		if(counter <= 0 && !exclamation)
		{
			DisableSquadWarMessagesCounter();
			return;
		}

		StartSquadWarPulse();
		SquadWarMessagesCounterGroup.SetActive(true);
		SquadWarCounterMessages.text = counter > 19 || exclamation ? GlobalConstants.DialogStrings.SignExclamation : counter.ToString();
	}

	void DisableSquadWarMessagesCounter ()
	{
		StopSquadWarPulse();
		SquadWarMessagesCounterGroup.SetActive(false);
	}
	
	public void SetSquadWarButtonColor(bool gray)
	{
    	SquadWarButton.SetGrayScale(gray);
    }
}
