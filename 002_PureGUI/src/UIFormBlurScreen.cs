/*
 * Shows the blurred splash screen with the player's ship behind a hint text and a return-home
 * button. Enabling the form switches on splash mode and builds the ship. Disabling it switches
 * splash mode off and releases the ship.
 */
using UnityEngine;

public class UIFormBlurScreen : UIForm
{
	public GameObject returnHomeButton;
	public GameObject hint;
	public FxText returnHomeButtonText;
	public FxText hintText;

	private GameObject m_shipObj;
	private GameObject m_shipEnvObj;

	public UIAction HomeEvent = new UIAction();

	protected override void OnEnable()
	{
		base.OnEnable();
		
		SplashScreenUtilities.PrepareSplashScreen(true, true);
		// The override of -1 makes SetupShip use the player's upgrade value. The blur flag makes
		// it take the environment from the pool.
		SplashScreenUtilities.SetupShip(out m_shipObj, out m_shipEnvObj, true, true, -1, new Vector3(-0.5f, 1, 14), new Vector3(24, 140, 340));
		returnHomeButtonText.text = GlobalConstants.FormPlayingReplayConstants.ReturnHomeButtonText;
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		SplashScreenUtilities.PrepareSplashScreen(false, true);
		// The pool flag is true to match the blur setup in OnEnable, which took the environment
		// from the pool.
		SplashScreenUtilities.ReleaceShip(m_shipObj, m_shipEnvObj, true);
	}

	public void Hide3DModel()
	{
		Switch3DModel(false);
	}

	void Switch3DModel(bool on)
	{

	}

	public void HideButton()
	{
		returnHomeButton.SetActive(false);
	}

	public void ShowButton()
	{
		returnHomeButton.SetActive(true);
	}

	public void Disable3dRenderer()
	{

	}

	/// <summary>
	/// An empty or null text hides the hint, and any other text shows it.
	/// </summary>
	public void SetText(string text)
	{
		hintText.text = text;
		hint.SetActive(!string.IsNullOrEmpty(text));
	}

	public void HideText()
	{
		hint.SetActive(false);
	}

	public void ShowText()
	{
		hint.SetActive(true);
	}

	public void OnButtonClick()
	{
		InvokeUIAction(HomeEvent);
	}
}
