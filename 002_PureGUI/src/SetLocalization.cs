using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Sets its object's text to the localized text of TextId each time the object is shown.
/// </summary>
public class SetLocalization : MonoBehaviour
{
	public Localize.id TextId;

	void OnEnable()
	{
		Text text = GetComponent<Text>();
		if (text != null)
		{
			text.text = LocalizeHelper.GetLocalizedText(TextId);
		}
	}
}
