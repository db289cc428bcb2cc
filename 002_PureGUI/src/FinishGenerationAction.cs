/// <summary>
/// Sends "finish_generation" with no parameters beyond the base defaults.
/// </summary>
public class FinishGenerationAction: ActionBase
{
    public FinishGenerationAction() : base(40101, -1, 1, 0)
    {

    }

    public override string ActionName { get { return "finish_generation"; } }
}
