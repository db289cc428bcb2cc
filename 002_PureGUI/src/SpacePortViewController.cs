/*
 * Shows one of four light objects by color. The setter hides all four and activates the matching
 * one, and any value other than green, yellow or red shows gray. Setting the current color again
 * does nothing. On enable, gray is applied only if no color has been set yet.
 */
using UnityEngine;

public class SpacePortViewController : MonoBehaviour
{
    public GameObject LightGray;
    public GameObject LightGreen;
    public GameObject LightYellow;
    public GameObject LightRed;

	private bool m_isColorInited = false;
	/// <summary>
	/// Starts at None, so the first assignment, even gray, differs and toggles the lights.
	/// </summary>
	private ColorsValues m_colorValue = ColorsValues.None;
	
	private void OnEnable()
	{
		if(!m_isColorInited)
			LightColor = ColorsValues.Gray;
	}

    public ColorsValues LightColor
    {
        set
        {
			m_isColorInited = true;
            if(m_colorValue != value)
            {
                m_colorValue = value;
                LightGray.SetActive(false);
                LightGreen.SetActive(false);
                LightYellow.SetActive(false);
                LightRed.SetActive(false);

                switch(m_colorValue)
                {
                    case ColorsValues.Green:    LightGreen.SetActive(true); break;
                    case ColorsValues.Yellow:   LightYellow.SetActive(true); break;
                    case ColorsValues.Red:      LightRed.SetActive(true); break;
                    default:                    LightGray.SetActive(true); break;
                }
            }
        }
    }
}
