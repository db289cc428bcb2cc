using UnityEngine;

/// <summary>
/// Custom GA helper. Switches the GA custom area to "gui" while the scene camera is inactive and restores it afterwards.
/// </summary>
public class GAHelper : MonoBehaviour
{
	private const string GuiAreaValue = "gui";

	private string _previuosGACustomAreaValue = string.Empty;

	/// <summary>
	/// The handler is never unsubscribed, so the event keeps a reference to this component after it
	/// is destroyed.
	/// </summary>
	void Awake()
	{
		UIScreenshoter.OnSceneCameraRotated += OnSceneCameraActiveChangedHandler;
	}

	private void OnSceneCameraActiveChangedHandler(bool cameraIsActive)
	{
		if (cameraIsActive)
		{
			if (!string.IsNullOrEmpty(_previuosGACustomAreaValue))
			{
				GA.SettingsGA.SetCustomArea(_previuosGACustomAreaValue);
			}
		}
		else
		{
			// Stores the current area before overriding it, so the value set while the camera was
			// active comes back when it turns on again.
			_previuosGACustomAreaValue = GA.SettingsGA.CustomArea;
			GA.SettingsGA.SetCustomArea(GuiAreaValue);
		}
	}
}
