/*
 * Writes a seconds count into a label with the total-time format, and hides the label when the
 * count is zero or negative.
 */
using UnityEngine;

public class TimerScript : MonoBehaviour
{
public PureGUI.PureLORLEBEXLabelWidget TimerSprite;

public void UpdateTimer(int seconds)
{
TimerSprite.Active = seconds > 0;
TimerSprite.Text = string.Format(GlobalConstants.BubblesStrings.TotalTimeFormat, FormUtility.FormatSeconds(seconds, false, true));
}
}
