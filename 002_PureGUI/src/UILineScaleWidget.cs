/*
 * Draws one labelled bar scale inside a vertical layout. The width comes from a table of width
 * types, and the spacing switches for a space-saving mode. The current-value and next-value bars
 * are sized as fractions of the maximum, coloured from a colour enum, and shown with an optional
 * icon. Refresh applies the width before sizing the bars, because the fills are scaled from the
 * size that width sets.
 */
using UnityEngine;
using UnityEngine.UI;

public class UILineScaleWidget : UIVerticalScrollLayoutGroup
{
	[HideInInspector]
	public bool SavingSpace;
	public FxText RightUpperLabelTextSprite;
	public FxText RightLowerCounterTextSprite;
	private float? _defaultSpacing;
	public float SavingSpaceSpacing;
	public Image ScaleIcon;
	public Image ScaleCounterSprite;
	public Image ScaleCounterIncreaseSprite;
	/// <summary>
	/// Pixels taken off the layout width to get the full bar length; a width of 200 gives bars 189
	/// long.
	/// </summary>
	public int BackToScalesOverWidth = 11;
	private LayoutElement _layout;

	[HideInInspector]
	public bool busy;
	
	public void Refresh( LineScaleInfoData data, bool info )
	{
		ControlDefaultValuesAndSavingSpace(data);
		ControlWidth(data);
		RightUpperLabelTextSprite.text = data.GetName();
		RightLowerCounterTextSprite.text = data.CounterTextValue;
		SetupScalesCounters( data, info );
		SetupIcon(data);
	}

	private void ControlWidth(LineScaleInfoData data)
	{
		var width = GlobalConstants.LineScaleWidgetConstants.WidthTypes[data.Width];
		if ( _layout == null )
		{
			// Looked up once and cached; without a LayoutElement, neither the layout nor the bars
			// are resized.
			_layout = gameObject.GetComponent<LayoutElement>();
		} 
		if (_layout == null)
		{			
			return;	
		}
		_layout.minWidth = width;
		_layout.preferredWidth = width;
		var targetSize = new Vector2(width - BackToScalesOverWidth, ScaleCounterSprite.rectTransform.sizeDelta.y);
		ScaleCounterSprite.rectTransform.sizeDelta = targetSize;
		ScaleCounterIncreaseSprite.rectTransform.sizeDelta = targetSize;
	}

	private void ControlDefaultValuesAndSavingSpace( LineScaleInfoData data )
	{
		if ( _defaultSpacing == null )
		{
			// Captures the inspector spacing once, so turning SavingSpace off later restores it.
			_defaultSpacing = Spacing;
		}
		Spacing = !data.SavingSpace ? _defaultSpacing.Value : SavingSpaceSpacing;
	}

	private void SetupScalesCounters(LineScaleInfoData data, bool info)
	{
		var size = ScaleCounterSprite.rectTransform.sizeDelta;
		// The fill is the full length times the value-to-max ratio clamped to 0..1, and is zero
		// when max is 0. A ratio of 0.5 on a 189 bar gives 94.5.
		ScaleCounterSprite.rectTransform.sizeDelta = new Vector2( data.MaxCounterValue != 0 ? (size.x * Mathf.Clamp01(data.CounterValue / data.MaxCounterValue)) : 0, size.y );
		// In info mode the increase bar is hidden but still sized.
		ScaleCounterIncreaseSprite.gameObject.SetActive( !info );
		size = ScaleCounterIncreaseSprite.rectTransform.sizeDelta;
		ScaleCounterIncreaseSprite.rectTransform.sizeDelta = new Vector2( data.MaxCounterValue != 0 ? ( size.x * Mathf.Clamp01( data.CounterNextValue / data.MaxCounterValue ) ) : 0, size.y );
		SetupScalesColors(data);
	}

	private void SetupIcon(LineScaleInfoData data)
	{
		ScaleIcon.gameObject.SetActive(false);
		// An icon missing from the mapping or from the atlas stays hidden.
		if (!GlobalConstants.LineScaleWidgetConstants.IconsMapping.ContainsKey(data.Icon))
		{
			return;
		}		
		if (FormUtility.SetImageFromAtlas(ScaleIcon, GlobalConstants.LineScaleWidgetConstants.IconsMapping[data.Icon], true))
		{
			ScaleIcon.gameObject.SetActive(true);
		}
	}

	private void SetupScalesColors(LineScaleInfoData data)
	{
		ScaleCounterSprite.color = GetMappedColor(data.CounterValueColor);
		ScaleCounterIncreaseSprite.color = GetMappedColor(data.CounterIncreaseValueColor);
	}

	
	/// <summary>
	/// Maps each scale colour to a global constant; any unlisted value falls back to the yellow
	/// increase colour.
	/// </summary>
	public static Color GetMappedColor(LineScaleInfoData.ScaleColor color)
	{
		switch (color)
		{
			case LineScaleInfoData.ScaleColor.Red:
			{
				return GlobalConstants.RedScaleColor;
			}
			case LineScaleInfoData.ScaleColor.RedIncrease:
			{
				return GlobalConstants.RedScaleIncreaseColor;
			}
			case LineScaleInfoData.ScaleColor.Green:
			{
				return GlobalConstants.GreenScaleColor;
			}
			case LineScaleInfoData.ScaleColor.GreenIncrease:
			{
				return GlobalConstants.GreenScaleIncreaseColor;
			}
			case LineScaleInfoData.ScaleColor.Blue:
			{
				return GlobalConstants.BlueScaleColor;
			}
			case LineScaleInfoData.ScaleColor.BlueIncrease:
			{
				return GlobalConstants.BlueScaleIncreaseColor;
			}
			case LineScaleInfoData.ScaleColor.Purple:
			{
				return GlobalConstants.PurpleScaleColor;
			}
			case LineScaleInfoData.ScaleColor.PurpleIncrease:
			{
				return GlobalConstants.PurpleScaleIncreaseColor;
			}
			case LineScaleInfoData.ScaleColor.Minerals:
			{
				return GlobalConstants.MineralsScaleColor;
			}
			case LineScaleInfoData.ScaleColor.MineralsIncrease:
			{
				return GlobalConstants.MineralsScaleIncreaseColor;
			}
			case LineScaleInfoData.ScaleColor.Yellow:
			{
				return GlobalConstants.YellowScaleColor;
			}
			case LineScaleInfoData.ScaleColor.YellowIncrease:
			{
				return GlobalConstants.YellowScaleIncreaseColor;
			}
			default:
				return GlobalConstants.YellowScaleIncreaseColor;
		}
	}
}
