/*
 * Static helpers that drive a PureScrollList through fixed call sequences; each forces a
 * visible-element index offset of 1, refreshes elements and steps by -1, and the first resets the
 * scroll position before that.
 */
using UnityEngine;

namespace PureGUI
{
	public class PureScrollListHelper {

		public static void ScrollInstantlyToBeginAndLiftDownOneElement( PureScrollList in_scroll )
		{
			in_scroll.ResetScrollPosAndBaseItem();
			in_scroll.UpdateItemElements( true );
			in_scroll.ForceIndexOffsetForVisibleElements(1);
			in_scroll.UpdateItemElements( true );
			in_scroll.DoStep( -1 );
		}

		public static void ScrollLiftDownOneElement( PureScrollList in_scroll )
		{
			in_scroll.ForceIndexOffsetForVisibleElements(1);
			in_scroll.UpdateItemElements( true );
			in_scroll.DoStep( -1 );
		}
	}
}
