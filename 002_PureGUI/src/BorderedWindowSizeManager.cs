/*
 * Resizes a window built from corner sprites, side border sprites and a background cell by
 * stretching and moving each piece in place. The Width, Height, MinWidth and MinHeight setters all
 * funnel into RebuildWindow. RebuildWindow clamps the target to the minimums and measures the
 * current size from the sprites. It then applies half the difference to each side, and finally
 * calls RememberWindowWidgetsTransforms to snapshot every piece again and re-derive _width and
 * _height from the sprites. OnEnable takes the first snapshot, so the size fields start from the
 * layout in the scene.
 */
using UnityEngine;
using System.Collections.Generic;

public class BorderedWindowSizeManager : MonoBehaviour {

	public PureGUI.PureSprite WidnowBorderTopLeft;
	public PureGUI.PureSprite WidnowBorderTopRight;
	public PureGUI.PureSprite WidnowBorderBootomLeft;
	public PureGUI.PureSprite WidnowBorderBootomRight;
	public PureGUI.PureSprite WidnowBorderLeft;
	public PureGUI.PureSprite WidnowBorderRight;
	public PureGUI.PureSprite BackCell;
	public PureGUI.PureButton CloseButton;
	public PureGUI.PureWidget TitleGroup;
	public PureGUI.PureWidget BottomGroup;

	/// <summary>
	/// Cached size; after each rebuild it is re-derived from the sprite sizes, so it holds the
	/// clamped size rather than the raw value assigned.
	/// </summary>
	private float _width;
	private float _height;

	/// <summary>
	/// Public so the inspector can set them; assigning these fields directly skips the rebuild that
	/// the MinWidth and MinHeight setters trigger.
	/// </summary>
	public float _minWidth;
	public float _minHeight;

	private PureGUI.PureWidget _widget;


	public float Width
	{
		get{ return _width;} 
		set
		{
			// The comparison is against the last derived size. With MinWidth 100, assigning 50
			// stores 50, and the rebuild then re-derives 100. Assigning 50 again therefore
			// rebuilds again, with zero change.
			if(_width == value) {return;}
			_width = value;
			RebuildWindow(_width,Height);
		}
	}

	public float Height
	{
		get{ return _height;} 
		set
		{
			if(_height == value) {return;}
			_height = value;
			RebuildWindow(Width,_height);
		}
	}

	public float MinWidth
	{
		get{ return _minWidth;} 
		set
		{
			if(_minWidth == value){return;}
			_minWidth = value;
			RebuildWindow(Width,Height);
		}
	}

	public float MinHeight
	{
		get{ return _minHeight;} 
		set
		{
			if(_minHeight == value) {return;}
			_minHeight = value;
			RebuildWindow(Width,Height);
		}
	}

	public PureGUI.PureWidget Widget
	{
		get
		{
			if(_widget == null)
			{
				_widget = gameObject.GetComponent<PureGUI.PureWidget>();
			}
			return _widget;
		}
	}

	[System.Serializable]
	public class TransformSettings
	{
		[SerializeField]
		public float X;
		[SerializeField]
		public float Y;
		[SerializeField]
		public float Width;
		[SerializeField]
		public float Height;
	}
	[System.Serializable]
	public class TransformSettingsSetup
	{
		[SerializeField]
		public PureGUI.PureWidget Widget;
		[SerializeField]
		public TransformSettings Settings;
	}
	/// <summary>
	/// Not serialized, so the list is empty after every load, which is what lets OnEnable take a
	/// fresh snapshot.
	/// </summary>
	[System.NonSerialized]
	public List<TransformSettingsSetup> WindowsWidgetsTransforms = new List<TransformSettingsSetup>();


	void OnEnable()
	{
		// Only an empty list triggers the snapshot; later enables keep the list and the size from
		// the last rebuild.
		if(WindowsWidgetsTransforms.Count==0)
		{
			RememberWindowWidgetsTransforms();
		}
	}

	private void AddTransformToWindowsWidgetsTransformsList(PureGUI.PureWidget w)
	{
		// Any earlier entry for the same widget is dropped first, so the list holds one snapshot
		// per widget, ordered by the latest call.
		int findIndex = WindowsWidgetsTransforms.FindIndex(delegate (TransformSettingsSetup el) { return el.Widget == w; } );
		if(findIndex != -1){WindowsWidgetsTransforms.RemoveAt(findIndex);}
		WindowsWidgetsTransforms.Add(new TransformSettingsSetup(){Widget = w,Settings = new TransformSettings()
		{
			X = w.Transform.X,
			Y = w.Transform.Y,
			Width = w.Transform.Width,
			Height = w.Transform.Height,
		}});
	}

	/// <summary>
	/// The six border sprites and BackCell are dereferenced without null checks and must be
	/// assigned; only the close button, title group and bottom group are optional.
	/// </summary>
	public void RememberWindowWidgetsTransforms()
	{
		AddTransformToWindowsWidgetsTransformsList(WidnowBorderTopLeft);
		AddTransformToWindowsWidgetsTransformsList(WidnowBorderTopRight);
		AddTransformToWindowsWidgetsTransformsList(WidnowBorderBootomLeft);
		AddTransformToWindowsWidgetsTransformsList(WidnowBorderBootomRight);
		AddTransformToWindowsWidgetsTransformsList(WidnowBorderLeft);
		AddTransformToWindowsWidgetsTransformsList(WidnowBorderRight);
		AddTransformToWindowsWidgetsTransformsList(BackCell);
		if(CloseButton!=null)
		{
			AddTransformToWindowsWidgetsTransformsList(CloseButton);
		}
		if(TitleGroup!=null)
		{
			AddTransformToWindowsWidgetsTransformsList(TitleGroup);
		}
		if(BottomGroup!=null)
		{
			AddTransformToWindowsWidgetsTransformsList(BottomGroup);
		}
		// Width is the two top corners side by side; height is the left edge stacked between the
		// top-left and bottom-left corners. RebuildWindow measures with the same sums, so the two
		// must stay in step.
		_width = WidnowBorderTopLeft.Transform.Width + WidnowBorderTopRight.Transform.Width;
		_height = WidnowBorderLeft.Transform.Height + WidnowBorderTopLeft.Transform.Height + WidnowBorderBootomLeft.Transform.Height;	
	}

	private void RebuildWindow(float width,float height)
	{
		// Clamped from below only; there is no maximum.
		width = width < MinWidth ? MinWidth : width;
		height = height < MinHeight ? MinHeight : height;

		float defWindowWidth = WidnowBorderTopLeft.Transform.Width + WidnowBorderTopRight.Transform.Width;
		float defWindowHeight = WidnowBorderLeft.Transform.Height + WidnowBorderTopLeft.Transform.Height + WidnowBorderBootomLeft.Transform.Height;		

		// Half the change goes to each side. With two 100-wide top corners the current width is
		// 200, and a target of 300 gives 50. Each corner then widens by 50, the side edges shift
		// out by 50 and BackCell widens by 100. A smaller target gives a negative value and
		// shrinks the window the same way.
		float defHorizontalDifference = (width - defWindowWidth) / 2f;
		float defVerticalDifference = (height - defWindowHeight) / 2f;

		//TOP SPRITES
		WidnowBorderTopLeft.Transform.Width += defHorizontalDifference;
		// Top pieces move by minus the vertical half-difference and bottom pieces by plus it, so
		// they separate symmetrically while their heights stay fixed.
		WidnowBorderTopLeft.Transform.Y -= defVerticalDifference;
		WidnowBorderTopLeft.Transform.UpdateTransform();
		WidnowBorderTopRight.Transform.Width += defHorizontalDifference;
		WidnowBorderTopRight.Transform.Y -= defVerticalDifference;
		WidnowBorderTopRight.Transform.UpdateTransform();

		//BOTTOM SPRITES
		WidnowBorderBootomLeft.Transform.Width += defHorizontalDifference;
		WidnowBorderBootomLeft.Transform.Y += defVerticalDifference;
		WidnowBorderBootomLeft.Transform.UpdateTransform();

		WidnowBorderBootomRight.Transform.Width += defHorizontalDifference;
		WidnowBorderBootomRight.Transform.Y += defVerticalDifference;
		WidnowBorderBootomRight.Transform.UpdateTransform();

		//HORIZONTAl SPRITES
		WidnowBorderLeft.Transform.Height += defVerticalDifference * 2f;
		WidnowBorderLeft.Transform.X -= defHorizontalDifference;
		WidnowBorderLeft.Transform.UpdateTransform();

		WidnowBorderRight.Transform.Height += defVerticalDifference * 2f;
		WidnowBorderRight.Transform.X += defHorizontalDifference;
		WidnowBorderRight.Transform.UpdateTransform();

		//BackCell
		BackCell.Transform.Width += 2f * defHorizontalDifference;
		BackCell.Transform.Height += 2f * defVerticalDifference;
		BackCell.Transform.UpdateTransform();

		if(CloseButton != null)
		{
			// The close button follows the top-right corner: outward horizontally and with the top
			// row vertically.
			CloseButton.Transform.X += defHorizontalDifference;
			CloseButton.Transform.Y -= defVerticalDifference;
			CloseButton.Transform.UpdateTransform();
		}
		if(TitleGroup != null)
		{
			TitleGroup.Transform.Y -= defVerticalDifference;
			TitleGroup.Transform.UpdateTransform();
		}
		if(BottomGroup != null)
		{
			BottomGroup.Transform.Y += defVerticalDifference;
			BottomGroup.Transform.UpdateTransform();
		}
		
		// Snapshots again and re-derives the size, so the next rebuild measures from this layout
		// rather than the original one.
		RememberWindowWidgetsTransforms();
	}
}
