/// <summary>
/// Sends "finish_now" for an object. SpiceNeeded and TotalTime read "spice_needed" and "total_time"
/// from the parameters, which the constructor never sets, and each falls back to 1 when its key is
/// absent.
/// </summary>
public class FinishNowAction : ActionBase
{
    public FinishNowAction(int code, int state, int objId) : base(code, state, objId, 0)
    { }

    public int SpiceNeeded
    {
        get
        {
            if (Parameters.ContainsKey("spice_needed"))
                return (int)Parameters["spice_needed"];
            return 1;
        }
    }

    public int TotalTime
    {
        get
        {
            if (Parameters.ContainsKey("total_time"))
                return (int)Parameters["total_time"];
            return 1;
        }
    }

    public override string ActionName { get { return "finish_now"; } }
}
