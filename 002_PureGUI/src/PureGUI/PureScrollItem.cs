using System;

using UnityEngine;

namespace PureGUI
{
	/// <summary>
	/// Pure scroll item. It is a PureGUI.PureWidget 
	/// which is injected in content of PureScrollList.
	/// </summary>
	[Serializable, AddComponentMenu("PureGUI/Scroll/ScrollItem")]
	public class PureScrollItem : PureWidget
	{
		public PureWidget RootWidget;//самый верхний виджет, в котором расположен этот девайс (например при подключении к PureScrollList);
		private float m_positionOnsScroll = 0;
		
		public static string WidgetName = string.Empty;
		
		private int _index;
		
		public int Index {
			get { return _index; }
			// Only code in the PureGUI assembly can set the index, so rows cannot renumber
			// themselves.
			internal set { _index = value; }
		}
		
		public float PositionOnScroll
		{
			get { return m_positionOnsScroll; }
			set { m_positionOnsScroll = value; }
		}
		public PureScrollList ScrollListOwner
		{
			get;
			internal set;
		}
		public IScrollItemData ScrollItemData
		{
			get;
			set;
		}
		
		/// <summary>
		/// Base implementation does nothing; each row type overrides it to fill its widgets from
		/// the data object.
		/// </summary>
		public virtual void Refresh(IScrollItemData data)
		{
		}
	}
}
