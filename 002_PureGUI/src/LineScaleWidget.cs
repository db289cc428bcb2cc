/*
 * Lays out a horizontal bar widget from a LineScaleInfoData. Refresh first switches between the
 * normal and the compact saving-space layout, then sizes the background to the width picked by
 * data.Width and moves both right-hand labels to that edge. It then fills the label texts, scales
 * the counter and increase bars against a fraction of that width, and shows the mapped icon.
 * Default height and label Y positions are read once, on the first Refresh, so that later calls
 * can return from saving-space mode to the authored layout.
 */
using UnityEngine;
using PureGUI;

public class LineScaleWidget : MonoBehaviour
{
    public PureLORLEBEXLabelWidget						RightUpperLabelTextSprite;
    public PureLORLEBEXLabelWidget						RightLowerCounterTextSprite;
	
	/// <summary>
	/// Null until the first Refresh, which records the height the widget was authored with; later
	/// calls restore it after saving-space mode has shrunk the widget.
	/// </summary>
	private float?									_defaultHeight = null;
    private float?                                  _rightUpperLabelTextSpriteDefaultY = null;
    private float?                                  _rightLowerCounterTextSpriteDefaultY = null;

	/// <summary>
	/// Height and label Y positions applied instead of the recorded defaults whenever
	/// data.SavingSpace is true.
	/// </summary>
	public float									SavingSpaceHeight;
    public float                                    SavingSpaceRightUpperLabelTextSpriteY = 0;
    public float                                    SavingSpaceRightLowerCounterTextSpriteY = 0;

    public PureSprite								ScaleIcon;
    public PureSprite								ScaleBackgroundSprite;
    public PureSprite								ScaleCounterSprite;
    public PureSprite								ScaleCounterIncreaseSprite;
    
	/// <summary>
	/// Share of the widget width that a full counter bar spans: with coefficient 0.8 and width 300
	/// a full bar is 240 wide.
	/// </summary>
	public float									ScaleCountersFromWidgetWidthCoefLong;
    public float									ScaleCountersFromWidgetWidthCoefShort;

    [HideInInspector]
    public bool                                     SavingSpace;
    [HideInInspector]
    public bool                                     busy;

	/// <summary>
	/// Set in Refresh just before SetupScalesCounters reads it, so it always matches the current
	/// data.Width.
	/// </summary>
	private float									_maxScaleCountersWidth;
	
	private PureWidget _widget;
	/// <summary>
	/// Finds the PureWidget on the same GameObject once and caches it.
	/// </summary>
	public PureWidget Widget
	{
		get
		{
			if(_widget == null)
			{
				_widget = gameObject.GetComponent<PureWidget>();
			}
			return _widget;
		}
	}

    public void Refresh(LineScaleInfoData data, bool info)
    {
        // Runs before anything else so the defaults are recorded before this call overwrites the
        // height and Y positions.
        ControlDefaultValuesAndSavingSpace(data);

        int widgetWidth = GlobalConstants.LineScaleWidgetConstants.WidthTypes[data.Width];

        _maxScaleCountersWidth = (data.Width == LineScaleWidgetWidth.Long ? ScaleCountersFromWidgetWidthCoefLong : ScaleCountersFromWidgetWidthCoefShort) * widgetWidth;

        ScaleBackgroundSprite.Transform.Width = widgetWidth;
        // Both labels are placed at the bar's right edge, so they follow the width chosen above.
        RightUpperLabelTextSprite.Transform.X = widgetWidth;
        RightLowerCounterTextSprite.Transform.X = widgetWidth;

        // Width and X changes only take effect once UpdateTransform is called.
        ScaleBackgroundSprite.Transform.UpdateTransform();
        RightUpperLabelTextSprite.Transform.UpdateTransform();
        RightLowerCounterTextSprite.Transform.UpdateTransform();

        RightUpperLabelTextSprite.TextWithColor = data.GetName();
        RightLowerCounterTextSprite.TextWithColor = data.CounterTextValue;

        SetupScalesCounters(data, info);

        SetupIcon(data);
    }

    private void ControlDefaultValuesAndSavingSpace(LineScaleInfoData data)
    {
		if(_defaultHeight == null)
		{
			_defaultHeight = Widget.Transform.Height;
		}

        if(_rightUpperLabelTextSpriteDefaultY == null)
        {
            _rightUpperLabelTextSpriteDefaultY = RightUpperLabelTextSprite.Transform.Y;
        }

        if(_rightLowerCounterTextSpriteDefaultY == null)
        {
            _rightLowerCounterTextSpriteDefaultY = RightLowerCounterTextSprite.Transform.Y;
        }

        // Defaults are non-null here because the checks above filled them on this or an earlier
        // call.
        Widget.Transform.Height = data.SavingSpace ? SavingSpaceHeight : (_defaultHeight.Value);
        RightUpperLabelTextSprite.Transform.Y = data.SavingSpace ? SavingSpaceRightUpperLabelTextSpriteY : (_rightUpperLabelTextSpriteDefaultY.Value);
        RightLowerCounterTextSprite.Transform.Y = data.SavingSpace ? SavingSpaceRightLowerCounterTextSpriteY : (_rightLowerCounterTextSpriteDefaultY.Value);
    }

    private void SetupScalesCounters(LineScaleInfoData data, bool info)
    {
        // The bar spans CounterValue / MaxCounterValue of the available width: value 30, max 120
        // and width 240 give 60. A zero maximum gives an empty bar instead of dividing by zero.
        ScaleCounterSprite.Transform.Width = data.MaxCounterValue == 0f ? 0f : data.CounterValue * _maxScaleCountersWidth / data.MaxCounterValue;
        // In info mode the increase bar is hidden, but its width and color are still set below.
        ScaleCounterIncreaseSprite.Active = !info;

        // The next value is scaled the same way, so both bars share one scale and can be compared
        // directly.
        ScaleCounterIncreaseSprite.Transform.Width = data.MaxCounterValue == 0f ? 0f : data.CounterNextValue * _maxScaleCountersWidth / data.MaxCounterValue;

        ScaleCounterSprite.Transform.UpdateTransform();
        ScaleCounterIncreaseSprite.Transform.UpdateTransform();

        ScaleCounterSprite.Color = UILineScaleWidget.GetMappedColor(data.CounterValueColor);
        ScaleCounterIncreaseSprite.Color = UILineScaleWidget.GetMappedColor(data.CounterIncreaseValueColor);
    }

    private void SetupIcon(LineScaleInfoData data)
    {
        // Hidden first, so an unmapped icon or a failed atlas lookup leaves no icon from an
        // earlier Refresh on screen.
        ScaleIcon.Active = false;

        if(!GlobalConstants.LineScaleWidgetConstants.IconsMapping.ContainsKey(data.Icon))
        {
            return;
        }

        exAtlas atlas;
        int spriteIndexInAtlas;

        // The mapped value is resolved to an atlas and an index; the icon is shown only if this
        // lookup succeeds.
        if(MonoSingleton<App>.get.AtlasesList.FindSpriteAtlasAndSpriteIndexInAtlas(
            GlobalConstants.LineScaleWidgetConstants.IconsMapping[data.Icon],
            out atlas,
            out spriteIndexInAtlas
            ))
        {
            ScaleIcon.NormalState.Sprite.SetSprite(atlas, spriteIndexInAtlas, false);

            ScaleIcon.Active = true;
        }
    }
}
