/*
 * Event data carrying the form that raised a UI event, set once at construction.
 */
using System.Runtime.CompilerServices;

public class UIEventArgs
{
	private UIForm _senderForm;

	public UIEventArgs(UIForm sender)
	{
		this._senderForm = sender;
	}

	public UIForm SenderForm
	{
		get
		{
			return this._senderForm;
		}
	}
}
