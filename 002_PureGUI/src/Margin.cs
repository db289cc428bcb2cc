/*
 * Holds four edge margins for a UI element. Changing any of them while the component is active
 * asks the nearest UIScrollLayoutGroup on this object or a parent to recalculate. horizontal and
 * vertical give the sums left + right and top + bottom.
 */
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.EventSystems;

[ExecuteInEditMode]
public class Margin : UIBehaviour
{
	[HideInInspector]
	[SerializeField]
	private float _bottom;
	[SerializeField]
	[HideInInspector]
	private float _left;
	[SerializeField]
	[HideInInspector]
	private float _right;
	[SerializeField]
	[HideInInspector]
	private float _top;

	// Properties
	public float bottom
	{
		get
		{
			return this._bottom;
		}
		set
		{
			// Assigning an equal value is ignored, so no layout pass is requested.
			if (this._bottom != value)
			{
				this._bottom = value;
				this.SetDirty();
			}
		}
	}

	public float horizontal
	{
		get
		{
			return this._left + this._right;
		}
	}

	public float left
	{
		get
		{
			return this._left;
		}
		set
		{
			if (this._left != value)
			{
				this._left = value;
				this.SetDirty();
			}
		}
	}

	public float right
	{
		get
		{
			return this._right;
		}
		set
		{
			if (this._right != value)
			{
				this._right = value;
				this.SetDirty();
			}
		}
	}

	public float top
	{
		get
		{
			return this._top;
		}
		set
		{
			if (this._top != value)
			{
				this._top = value;
				this.SetDirty();
			}
		}
	}

	public float vertical
	{
		get
		{
			return this._top + this._bottom;
		}
	}

	// Methods
	protected void SetDirty()
	{
		// While inactive, new values are stored but no recalculation is requested.
		if (this.IsActive())
		{
			UIScrollLayoutGroup group = base.transform.GetComponentInParent<UIScrollLayoutGroup>();
			if (group != null)
			{
				group.Recalculate();
			}
		}
	}
}
