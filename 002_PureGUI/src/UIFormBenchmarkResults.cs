/*
 * Shows benchmark results in a scroll list and reports the close click through OnCloseEvent.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UIFormBenchmarkResults : UIForm
{
	public UIScrollList Scroll;

	public UIAction OnCloseEvent = new UIAction();

	protected override void AfterFormOpened()
	{
		base.AfterFormOpened();
		Scroll.gameObject.SetActive( true );
	}

	/// <summary>
	/// A null list empties the scroll. Otherwise the items are cast into a new IScrollItemData
	/// list, so the caller's list is not handed to the scroll.
	/// </summary>
	public void Refresh( List<BenchmarkScrollData> data )
	{
		if( data == null )
		{
			Scroll.Clear();
			return;
		}
		Scroll.Refresh( new List<IScrollItemData>(data.Cast<IScrollItemData>()) );
	}
	public void FormClosedClicked()
	{
		InvokeUIAction( OnCloseEvent );
	}
}
