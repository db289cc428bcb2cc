using System;
using UnityEngine;

namespace PureGUI
{
	/// <summary>
	/// Position (Y grows downward), depth, size and screen anchor of a PureGUI widget. UpdateTransform
	/// writes them to the Unity transform and sizes the widget's trigger collider.
	/// </summary>
	[AddComponentMenu("PureGUI/Transform"), ExecuteInEditMode, Serializable]
	public class PureTransform : PureComponent
	{
		[SerializeField] private float x;
		[SerializeField] private float y;
		[SerializeField] private float depth;
		[SerializeField] private float width;
		[SerializeField] private float height;
		[SerializeField] private PureAnchorAlign align = PureAnchorAlign.Off;

		public TransformSizeMode SizeMode;
		public TransformExpandType ExpandType;
		public bool ResizeContent;

		public float X { get { return x; } set { x = value; } }
		public float Y { get { return y; } set { y = value; } }
		// Depth is the whole part of Z, the widget's place among its siblings.
		public int Depth { get { return (int)depth; } set { depth = value; } }
		public float Z { get { return depth; } set { depth = value; } }
		public float Width { get { return width; } set { width = value; } }
		public float Height { get { return height; } set { height = value; } }
		public PureAnchorAlign Align { get { return align; } set { align = value; } }

		public Vector2 Dimension
		{
			get { return new Vector2(width, height); }
			set { width = value.x; height = value.y; }
		}

		public Vector2 PositionXY
		{
			get { return new Vector2(x, y); }
			set { x = value.x; y = value.y; }
		}

		public Vector3 PositionXYZ
		{
			get { return new Vector3(x, y, depth); }
			set { x = value.x; y = value.y; depth = value.z; }
		}

		/// <summary>
		/// The parent widget's transform; null when the Unity parent carries none.
		/// </summary>
		public PureTransform Parent
		{
			get { return transform.parent == null ? null : transform.parent.GetComponent<PureTransform>(); }
			set { transform.parent = value == null ? null : value.transform; }
		}

		public void UpdateTransform()
		{
			// The anchor offset is from the screen centre, so only a root widget is anchored.
			Vector2 offset = Parent == null ? PureAnchor.RecalculateAlign(align) : Vector2.zero;
			transform.localPosition = new Vector3(x + offset.x, -(y + offset.y), depth);
			UpdateCollider();
		}

		public void UpdateTransformForce()
		{
			UpdateTransform();
		}

		/// <summary>
		/// The trigger covers the widget's size plus its overflow, shifted by its offset.
		/// </summary>
		public void UpdateCollider()
		{
			BoxCollider trigger = GetComponent<BoxCollider>();
			PureWidget widget = Widget;
			if (trigger == null || widget == null)
			{
				return;
			}
			trigger.size = new Vector3(width + widget.TriggerOverflowX, height + widget.TriggerOverflowY, 0f);
			trigger.center = new Vector3(widget.TriggerOffsetX, -widget.TriggerOffsetY, 0f);
		}
	}
}
