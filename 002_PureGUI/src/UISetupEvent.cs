/*
 * Bundles a setup callback, its arguments and a skip-a-frame flag for whoever runs it; Call hands
 * the form proxy and stored arguments to the callback and does nothing when it is null.
 */
using System;
using UnityEngine;

public class UISetupEvent
{
	private Action<UIFormProxy, UIEventArgs> _setupCallback;
	private bool _skipFrameOnExecution;
	private UIEventArgs _callbackParams;

	public UISetupEvent(Action<UIFormProxy, UIEventArgs> setupCallback, UIEventArgs callbackParams, bool skipFrameOnExecution)
	{
		_setupCallback = setupCallback;
		_skipFrameOnExecution = skipFrameOnExecution;
		_callbackParams = callbackParams;
	}

	public bool SkipFrameOnExecution
	{
		get { return _skipFrameOnExecution; }
	}

	public void Call(UIFormProxy formProxy)
	{
		if (_setupCallback != null)
		{
			_setupCallback(formProxy, _callbackParams);
		}
	}
}
