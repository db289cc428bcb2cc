/*
 * Shows a debug scroll list with the build version in its title. The scroll object is active only
 * between the form's open and close callbacks. The back, root and close actions are passed on to
 * listeners as UIActions, and ShowButtons and HideButtons toggle the navigation buttons together.
 */
using System.Collections.Generic;

using UnityEngine;


public class UIFormDebugPanel : UIForm
{
	public UIScrollList scroll;
	public FxText title;

	public GameObject backButton;
	public GameObject rootButton;

	public UIAction CloseEvent = new UIAction();
	public UIAction BackEvent = new UIAction();
	public UIAction RootEvent = new UIAction();


	protected override void OnEnable()
	{
		base.OnEnable();
		title.text = string.Format("DEBUG (build {0})", BuildSettings.VERSION);
	}

	protected override void AfterFormOpened()
	{
		base.AfterFormOpened();
		// Activates the list only while the form is open; AfterFormClosed turns it off again.
		scroll.gameObject.SetActive(true);
	}

	protected override void AfterFormClosed()
	{
		base.AfterFormClosed();
		scroll.gameObject.SetActive(false);
	}

	public void RefreshScroll(List<IScrollItemData> data)
	{
		// Serializes the whole item list and logs it as a warning on every refresh.
		zalleZo.Warn("RefreshScroll", data.ToFxJson());
		scroll.Refresh(data);
	}

	public void OnBack()
	{
		InvokeUIAction(BackEvent, null, false);
	}

	public void OnRoot()
	{
		InvokeUIAction(RootEvent, null, false);
	}

	public void ShowButtons()
	{
		rootButton.SetActive(true);
		backButton.SetActive(true);
	}

	public void HideButtons()
	{
		rootButton.SetActive(false);
		backButton.SetActive(false);
	}

	private void CloseForm()
	{
		InvokeUIAction(CloseEvent, null, false);
	}

	public void OnClose()
	{
		CloseForm();
	}
}
