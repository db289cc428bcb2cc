/*
 * Sets a widget's height and calls OnHeightChanged only when the new height differs from the old
 * one; without a widget it does nothing.
 */
using System;
using PureGUI;
using UnityEngine;

[Serializable]
public class ChatHeightControllableWidget : MonoBehaviour
{
	public Callback OnHeightChanged;
	public PureWidget Widget;
	
	#region PureGUI
	
	public void SetHeight(float height)
	{
		if (Widget == null)
			return;
		
		float currentHeight = Widget.Transform.Height;
		Widget.Transform.Height = height;
		Widget.Transform.UpdateTransform();
		
		if (currentHeight != height)
		{
			if (OnHeightChanged != null)
			{
				OnHeightChanged();
			}
		}
	}
	#endregion
}
