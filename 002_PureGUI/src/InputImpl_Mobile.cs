/*
 * Runs one text-entry session on the platform keyboard from MobileKeyboard and reports its result
 * through events. InputStart resets the control flags and starts the InputControl coroutine. The
 * coroutine opens the keyboard and polls it once per frame, passing edits through
 * InputStringChanged. It ends on Done, Canceled, Stop, InputRestart or CheckStopInput. Stop,
 * InputRestart and SendEnterKeyUpMessage only set flags that the coroutine reads on its next
 * frame. InstantStop, a system key, or an application pause kill the coroutine outright, so no
 * completion event fires.
 */
using System.Collections;
using UnityEngine;

public class InputImpl_Mobile : MonoBehaviour, InputInterface
{
	private string _inputResult = string.Empty;

	private bool _breakInput;

	private bool _restart;

	private bool _completeInputSuchAsEnterKeyPressed;

	private bool _subscribedToWSAInputPane;

	[HideInInspector]
	public State _state = State.dontwork;

	private float restartDelay;

	private bool _hideKeyboardOnStop = true;

	public event OnInputStarted InputStarted;

	public event OnInputCompleted InputCompleted;

	public event OnInputCompletedByBreakOrWasCanceled InputCompletedByBreakOrWasCanceled;

	public event OnInputCompletedByEnterKey InputCompletedByEnterKey;

	public event OnInputStringChanged InputStringChanged;

	public event StopInput CheckStopInput;

	public event OnEnterKeyPressed EnterKeyPressed;

	public InputType GetInputType()
	{
		return InputType.Mobile;
	}

	public State GetState()
	{
		return this._state;
	}

	public void SetCurrentString(string str)
	{
		// A null string becomes empty. The keyboard text is only pushed when a keyboard exists and
		// is active; otherwise only the cached value changes.
		this._inputResult = ((str == null) ? string.Empty : str);
		if (MobileKeyboard.Exists && MobileKeyboard.Active)
		{
			MobileKeyboard.Text = this._inputResult;
		}
	}

	public void InputStart(string initialString, float delayInMillisec = 0f)
	{
		if (this.InputStarted != null)
		{
			this.InputStarted();
		}
		this._inputResult = initialString;
		this._breakInput = false;
		this._restart = false;
		this._completeInputSuchAsEnterKeyPressed = false;
		this._hideKeyboardOnStop = true;
		// InputStart does not cancel an earlier coroutine. If one is still running when this is
		// called, both poll the keyboard.
		base.StartCoroutine(this.InputControl(initialString, delayInMillisec));
	}

	public void InputRestart(string initialString, float delayInMillisec = 0f)
	{
		this._inputResult = initialString;
		// While a session is running, this only raises _restart. The loop then ends, and the
		// coroutine calls InputStart again with the current _inputResult and restartDelay.
		if (this._state == State.work)
		{
			this.restartDelay = delayInMillisec;
			this._breakInput = false;
			this._restart = true;
			this._completeInputSuchAsEnterKeyPressed = false;
			this._hideKeyboardOnStop = true;
		}
		else
		{
			this.InputStart(initialString, delayInMillisec);
		}
	}

	public void Stop(bool hideKeyboard = true)
	{
		this._breakInput = true;
		this._restart = false;
		this._completeInputSuchAsEnterKeyPressed = false;
		// The state drops at once, but the coroutine only sees _breakInput on its next frame. It
		// then hides the keyboard if hideKeyboard was true and raises
		// InputCompletedByBreakOrWasCanceled.
		this._state = State.dontwork;
		this._hideKeyboardOnStop = hideKeyboard;
	}

	public void InstantStop()
	{
		this.Stop(true);
		// Killing the coroutine means none of the completion events fire, unlike Stop alone.
		base.StopAllCoroutines();
		if (MobileKeyboard.Active)
		{
			MobileKeyboard.Active = false;
		}
	}

	private void Awake()
	{
		this._state = State.dontwork;
		this.SubscribeToWSAInputPane();
	}

	private void OnApplicationPause(bool pause)
	{
		zalleZo.Debug(this, string.Format("OnApplicationPause: {0}", pause));
		if (pause)
		{
			this.InstantStop();
		}
	}

	private void Update()
	{
		// Input.GetKey is true on every frame a key is held, so this teardown repeats while Home,
		// Escape or Menu stays down.
		if (this.SystemKeyPressed())
		{
			if (MobileKeyboard.Active)
			{
				MobileKeyboard.Active = false;
			}
			this.Stop(true);
			base.StopAllCoroutines();
		}
	}

	private void OnDestroy()
	{
		this.UnsubscribeFromWSAInputPane();
	}

	private IEnumerator InputControl(string text, float delayInSeconds = 0f)
	{
		// Waiting one frame lets a Stop issued in the same frame as InputStart end the session
		// before the state becomes work or the keyboard opens.
		yield return null;
		if (this._breakInput)
		{
			yield break;
		}
		this._state = State.work;
		if (delayInSeconds != 0f)
		{
			float time = Time.realtimeSinceStartup;
			// The delay is measured as real time since startup, so time scaling does not affect
			// it. A delay of zero skips the wait.
			while (Time.realtimeSinceStartup - time < delayInSeconds)
			{
				yield return null;
			}
		}
		this._inputResult = ((text == null) ? string.Empty : text);
		MobileKeyboard.Open(this._inputResult);
		yield return null;
		while (!this.ShouldStopJob())
		{
			yield return null;
			if (this._inputResult != MobileKeyboard.Text)
			{
				this._inputResult = MobileKeyboard.Text;
				if (this.InputStringChanged != null)
				{
					// The handler's return value replaces the typed text, and any difference is
					// written back. For example, a handler that returns the text in upper case
					// turns "ab" into "AB" on the keyboard.
					this._inputResult = this.InputStringChanged(this._inputResult);
				}
				if (this._inputResult != MobileKeyboard.Text)
				{
					MobileKeyboard.Text = this._inputResult;
				}
			}
			// Entered when the keyboard reports Done without cancel, or when SendEnterKeyUpMessage
			// set the flag. The handler learns which case it was from the second argument. Its
			// return value becomes the keyboard text.
			if ((MobileKeyboard.Done && !MobileKeyboard.Canceled) || this._completeInputSuchAsEnterKeyPressed)
			{
				if (MobileKeyboard.Done)
				{
					this._state = State.dontwork;
				}
				if (this.InputCompletedByEnterKey != null)
				{
					MobileKeyboard.Text = this.InputCompletedByEnterKey(MobileKeyboard.Text, this._completeInputSuchAsEnterKeyPressed);
				}
				this._completeInputSuchAsEnterKeyPressed = false;
			}
		}
		yield return null;
		this._state = State.dontwork;
		// A break or cancel hides the keyboard only when _hideKeyboardOnStop allows it. Then the
		// session ends without InputCompleted or a restart.
		if (this._breakInput || MobileKeyboard.Canceled)
		{
			if (MobileKeyboard.Active && this._hideKeyboardOnStop)
			{
				MobileKeyboard.Active = false;
			}
			if (this.InputCompletedByBreakOrWasCanceled != null)
			{
				this.InputCompletedByBreakOrWasCanceled(this._inputResult);
			}
			yield break;
		}
		if (MobileKeyboard.Active)
		{
			MobileKeyboard.Active = false;
		}
		// A pending restart takes priority over InputCompleted, so a restarted session reports
		// completion only when the new session ends.
		if (this._restart)
		{
			this.InputStart(this._inputResult, this.restartDelay);
		}
		else if (this.InputCompleted != null)
		{
			this.InputCompleted(this._inputResult);
		}
		yield break;
	}

	private bool ShouldStopJob()
	{
		// The loop keeps polling only while a keyboard exists and none of these stop conditions
		// hold. CheckStopInput lets a subscriber end the session from outside.
		return !MobileKeyboard.Exists || MobileKeyboard.Done || MobileKeyboard.Canceled || this._breakInput || this._restart || (this.CheckStopInput != null && this.CheckStopInput());
	}

	public void SendEnterKeyUpMessage()
	{
		this._completeInputSuchAsEnterKeyPressed = true;
	}

	private bool SystemKeyPressed()
	{
		return Input.GetKey(KeyCode.Home) || Input.GetKey(KeyCode.Escape) || Input.GetKey(KeyCode.Menu);
	}

	private void SubscribeToWSAInputPane()
	{
	}

	private void UnsubscribeFromWSAInputPane()
	{
	}

	private void WsaInputPaneShowHandler()
	{
	}

	private void WsaInputPaneHideHandler()
	{
		// Hiding the pane stops input only when nothing else has already ended the session. This
		// avoids a second stop after Done, cancel, Enter or Stop.
		if (!this._completeInputSuchAsEnterKeyPressed && !MobileKeyboard.Done && !MobileKeyboard.Canceled && !this._breakInput)
		{
			this.Stop(true);
		}
	}
}
