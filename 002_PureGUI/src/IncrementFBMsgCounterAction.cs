/// <summary>
/// Sends "increment_fb_msg_counter" with no parameters beyond the base defaults.
/// </summary>
public class IncrementFBMsgCounterAction : ActionBase
{
    public IncrementFBMsgCounterAction() : base(40101, -1, 1, 0)
    {
    }

    public override string ActionName { get { return "increment_fb_msg_counter"; } }
}
