/// <summary>
/// A text input that raises events as input starts, its string changes, and input ends by Enter,
/// break or cancel; callers read its type and state, set its string, and restart or stop it.
/// </summary>
public interface InputInterface
{
	event OnInputStarted InputStarted;

	event OnInputCompleted InputCompleted;

	event OnInputCompletedByBreakOrWasCanceled InputCompletedByBreakOrWasCanceled;

	event OnInputCompletedByEnterKey InputCompletedByEnterKey;

	event OnInputStringChanged InputStringChanged;

	event StopInput CheckStopInput;

	event OnEnterKeyPressed EnterKeyPressed;

	InputType GetInputType();

	State GetState();

	void SetCurrentString(string str);

	void InputRestart(string initialString, float delayInMillisec = 0f);

	void Stop(bool hideKeyboard = true);

	void InstantStop();

	void SendEnterKeyUpMessage();
}
