global using State = Keyboard.State;
global using InputState = Keyboard.State;
global using FxTextInputState = Keyboard.State;

public partial class Keyboard
{
    // Other parts of the game name the same states InputState and FxTextInputState, with their own
    // words for idle and for reading input.
    public enum State
    {
        dontwork,
        work,
        nowork = dontwork,
        free = dontwork,
        None = dontwork,
        Idle = dontwork,
        Deactivated = dontwork,
        NotActive = dontwork,
        READ_NOW = work,
        Active = work,
        Enabled = work
    }
}
