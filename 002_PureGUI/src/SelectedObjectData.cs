/*
 * Plain data for one selected-object action button: which icon, texts, resource counters and
 * progress bar to show, and in which styles. UISelectedObjectWidget.Refresh reads it, and
 * GetTextStyleForUserResources helps choose a counter style from the user's current stock.
 */
using UnityEngine;

public class SelectedObjectData
{
	public enum TextStyle
	{
		available,
		unavailable
	}

	public enum ProgressColor
	{
		Yellow,
		Green
	}

	public string ClassId = string.Empty;

	public bool disabled;

	public string mainText = string.Empty;

	public string mainTextOverride = string.Empty;

	public string actionName;

	public string iconId = string.Empty;

	public string energy = string.Empty;

	public string additionalText1 = string.Empty;

	public string additionalText2 = string.Empty;

	public string additionalText3 = string.Empty;

	public string additionalText4 = string.Empty;

	public TextStyle mainTextStyle;

	public ResourceType resource1;

	public ResourceType resource2;

	public TextStyle additionalTextStyle1;

	public TextStyle additionalTextStyle2;

	public TextStyle additionalTextStyle3;

	public TextStyle additionalTextStyle4;

	/// <summary>
	/// A value of -1 means there is no progress bar. The widget hides its slider only when the
	/// value is exactly -1.
	/// </summary>
	public float progress = -1f;

	public float timeProgress = -1f;

	public string progressText = string.Empty;

	public ProgressColor progressColor = ProgressColor.Green;

	/// <summary>
	/// Returns unavailable only when cost exceeds the user's stock of that resource: a cost of 500
	/// with 300 minerals gives unavailable, and a cost of 300 gives available. Any other resource
	/// type is always available.
	/// </summary>
	public static TextStyle GetTextStyleForUserResources(ResourceType res, int cost)
	{
		if (res == ResourceType.uranium)
		{
			return (cost > MonoSingleton<UserInfo>.get.uranium) ? TextStyle.unavailable : TextStyle.available;
		}
		if (res == ResourceType.minerals)
		{
			return (cost > MonoSingleton<UserInfo>.get.minerals) ? TextStyle.unavailable : TextStyle.available;
		}
		if (res == ResourceType.gold_ore)
		{
			return (cost > MonoSingleton<UserInfo>.get.gold_ore) ? TextStyle.unavailable : TextStyle.available;
		}
		if (res == ResourceType.spice)
		{
			return (cost > MonoSingleton<UserInfo>.get.spice) ? TextStyle.unavailable : TextStyle.available;
		}
		return TextStyle.available;
	}
}
