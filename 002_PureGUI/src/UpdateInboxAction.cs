/// <summary>
/// Action named update_inbox, built with fixed base codes and no extra parameters.
/// </summary>
public class UpdateInboxAction : ActionBase
{

    public UpdateInboxAction()
        : base(40101, -1, 1)
    {
    }

    public override string ActionName
    {
        get { return "update_inbox"; }
    }



}
