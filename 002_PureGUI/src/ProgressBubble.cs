/*
 * Drives a progress bubble: a bar whose width is a fraction of its first-seen width, a time label,
 * and an icon slot that shows either a badge or an atlas icon. UpdateProgress is the regular entry
 * point; it records the bar width once, shows or hides the badge, resizes the bar and writes
 * either the formatted time left or the given text. SetupIcon shows an atlas icon and hides the
 * badge, while a present badge hides the icon and the bottom timer.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ProgressBubble : MonoBehaviour 
{	
	public Image ProgressSprite;

	public FxText ProgressTime; 
	public FxText ProgressTimeBottom; 

	public GameObject IconGroup;
	public Image Icon;

	public UIBadgeWidget Badge;

	private SyncData.Badge _lastBadge;
	/// <summary>
	/// float.MinValue marks that the bar width hasn't been read yet.
	/// </summary>
	private float progress_sprite_initial_width = float.MinValue;

	public void UpdateProgress(float part, int time_left, SyncData.Badge badge, string progressText = "")
	{
		RememberProgressInitialWidth();

		InitBadge(badge);

		ProgressSprite.gameObject.SetActive(true);
		// Example: first-seen width 200 and part 0.25 give a bar 50 wide.
		ProgressSprite.rectTransform.sizeDelta = new Vector2(progress_sprite_initial_width * part, ProgressSprite.rectTransform.sizeDelta.y);
	    
		if (string.IsNullOrEmpty(progressText))
		    ProgressTime.text = GetFormattedTime(time_left);
	    else
			ProgressTime.text = progressText;

	}

	private void InitBadge(SyncData.Badge badge)
	{
		bool active = badge != null;
		Badge.gameObject.SetActive(active);

		if(active){
			SwitchOffIcon();

			// The badge is rebuilt only when it differs from the last one shown, so regular
			// progress updates don't reinitialise it.
			if(_lastBadge == null || !_lastBadge.Equals(badge))
			{
				_lastBadge = badge;
				Badge.InitWithBadge(badge);
				Badge.SetScale(ConfigConstants.badge_progress_scale);
			}
		}

		// The group stays visible while a badge is shown or the atlas icon is still active.
		IconGroup.SetActive(active || Icon.gameObject.activeSelf);
	}

	public void SetupIcon(int unitClass)
	{
		SetupIcon(unitClass.ToString());
	}

	public void SetupIcon(string iconId)
	{
		Badge.gameObject.SetActive(false);

		// The icon and its group are shown only when the atlas lookup reports success.
		bool active = FormUtility.SetImageFromAtlas(Icon, iconId);
		Icon.gameObject.SetActive(active);
		IconGroup.SetActive(active);
	}

	public void SwitchOffIcon()
	{
		Icon.gameObject.SetActive(false);
		ProgressTimeBottom.gameObject.SetActive(false);
	}

	public void SwitchOffAllIcons()
	{
		IconGroup.SetActive(false);
		SwitchOffIcon();
		Badge.gameObject.SetActive(false);
	}

	public void UpdateTimer(int seconds)
	{
		// Zero or negative seconds hide the bottom timer, though its text is still written.
		ProgressTimeBottom.gameObject.SetActive(seconds > 0);
		ProgressTimeBottom.text = string.Format(GlobalConstants.BubblesStrings.TotalTimeFormat, FormUtility.FormatSeconds(seconds));
	}

	private void RememberProgressInitialWidth()
	{
		if (progress_sprite_initial_width == float.MinValue)
		{
			progress_sprite_initial_width = ProgressSprite.rectTransform.sizeDelta.x;
		}
	}

	private string GetFormattedTime(int time_left)
	{
		return FormUtility.FormatSecondsTwoMaxNoZeros(time_left);
	}
}
