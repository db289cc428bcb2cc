/*
 * Toggles the record, stop and play buttons of a recording screen and forwards each button's
 * handler to its own UIAction.
 */
using UnityEngine.UI;

public class UIFormRecordScreen : UIForm
{
	public Button recordButton;

	public Button stopRecordButton;

	public Button playButton;

	public UIAction recordEvent = new UIAction();

	public UIAction stopRecordEvent = new UIAction();

	public UIAction playEvent = new UIAction();

	public UIFormRecordScreen()
		: base()
	{
	}

	public void SetupButtons(bool record = true)
	{
		recordButton.gameObject.SetActive(record);
		// Record and stop are set as opposites, so exactly one of them is visible.
		stopRecordButton.gameObject.SetActive(!record);
	}

	public void ShowPlayButton(bool show)
	{
		// Passing false shows record and stop together; only SetupButtons makes them exclusive
		// again.
		recordButton.gameObject.SetActive(!show);
		stopRecordButton.gameObject.SetActive(!show);
		playButton.gameObject.SetActive(show);
	}

	public void HideButtons()
	{
		recordButton.gameObject.SetActive(false);
		stopRecordButton.gameObject.SetActive(false);
		playButton.gameObject.SetActive(false);
	}

	public void EnableRecordButton(bool enable = true)
	{
		recordButton.interactable = enable;
		// The record button is grayed whenever it is not interactable.
		recordButton.SetGrayScale(!enable);
	}

	public void OnRecord()
	{
		InvokeUIAction(recordEvent);
	}

	public void OnStopRecord()
	{
		InvokeUIAction(stopRecordEvent);
	}

	public void OnPlay()
	{
		InvokeUIAction(playEvent);
	}
}
