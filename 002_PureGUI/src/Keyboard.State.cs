global using State = Keyboard.State;
global using InputState = Keyboard.State;
global using FxTextInputState = Keyboard.State;

public partial class Keyboard
{
    // Other parts of the game name the same states InputState and FxTextInputState, with their own
    // words for idle and for reading input; the chat and inbox forms' None and NotActive are a field
    // reading input (a tap on it breaks the input, their Send completes it).
    public enum State
    {
        dontwork,
        work,
        nowork = dontwork,
        free = dontwork,
        Idle = dontwork,
        Deactivated = dontwork,
        READ_NOW = work,
        Active = work,
        Enabled = work,
        None = work,
        NotActive = work
    }
}
