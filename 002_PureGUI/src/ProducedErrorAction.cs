/// <summary>
/// Sends the action named "__this_action_produce_error", with no parameters beyond the base
/// defaults.
/// </summary>
public class ProducedErrorAction : ActionBase
{
    public ProducedErrorAction() : base(40101, -1, 1, 0)
    {
    }

    public override string ActionName { get { return "__this_action_produce_error"; } }
}
