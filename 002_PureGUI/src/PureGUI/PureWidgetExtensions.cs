namespace PureGUI
{
	public static class PureWidgetExtensions
	{
		/// <summary>
		/// The nearest widget of type T from this one up through its parents (itself included), or
		/// null.
		/// </summary>
		public static T FindParentWidgetItem<T>(this PureWidget widget) where T : PureWidget
		{
			PureTransform current = widget == null ? null : widget.Transform;
			while (current != null)
			{
				T found = current.Widget as T;
				if (found != null)
				{
					return found;
				}
				current = current.Parent;
			}
			return null;
		}
	}
}
