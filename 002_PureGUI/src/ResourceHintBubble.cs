/*
 * Shows a hint with text and an optional resource or crystal icon through a counter widget, and
 * sets the whole hint's opacity through a canvas group. The NOT_RESOURCE_TYPE or none value gives
 * text only.
 */
using UnityEngine;

public class ResourceHintBubble : MonoBehaviour
{
	public UIIconValueCostCounter Counter;
	
	public AnimationCurve ScaleDisappearCurve;
	public AnimationCurve AlphaDisappearCurve;
	
	public Vector3 DefaultScale = new Vector3( 0.02f, 0.02f, 0.02f );

    public CanvasGroup CanvasGroup;

	public void UpdateHint(string text, ResourceType iconType)
	{
		if (iconType != ResourceType.NOT_RESOURCE_TYPE)
			Counter.SetupTextAndIcon(text, iconType);
		else
			Counter.SetupText(text);
	}

	public void UpdateHint(string text, CrystalType iconType)
	{
        if (iconType != CrystalType.none)
		    Counter.SetupTextAndIcon(text, iconType);
		else
			Counter.SetupText(text);
	}

    public void SetOpacity( float value )
    {
        CanvasGroup.alpha = value;
    }
}
