/*
 * A manually sized switch widget whose content setup adds a normal and an active state on top of
 * the base widget content.
 */
using UnityEngine;

namespace PureGUI{
	[AddComponentMenu("PureGUI/Switch")]
	public class PureSwitchWidget : PureWidget
	{
		public static string WidgetName = "PureSwitchWidget";

		protected override void Reset()
		{
			base.Reset();
			this.Transform.SizeMode = TransformSizeMode.Manual;
			
			this.InitContent();
		}

		protected override void InitContentImpl () 
		{
			base.InitContentImpl ();

			SetupState(ref normalState, "_NormalState");
			SetupState(ref activeState, "_ActiveState");

		}

	}
}
