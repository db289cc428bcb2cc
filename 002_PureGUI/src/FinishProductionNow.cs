/// <summary>
/// Sends "finish_production_now" for an object. SpiceNeeded, TotalTime and TotalTimeLimit read
/// "spice_needed", "total_time_real" and "time_to_limit" from the parameters, none of which the
/// constructor sets, and return 0 when a key is absent, unlike the fallback of 1 in
/// FinishNowAction.
/// </summary>
public class FinishProductionNow : ActionBase
{
    public FinishProductionNow(int code, int state, int objId) : base(code, state, objId, 0)
    { }

    public int SpiceNeeded
    {
        get
        {
            if (Parameters.ContainsKey("spice_needed"))
                return (int)Parameters["spice_needed"];
            return 0;
        }
    }

    public int TotalTime
    {
        get
        {
            if (Parameters.ContainsKey("total_time_real"))
                return (int)Parameters["total_time_real"];
            return 0;
        }
    }

    public int TotalTimeLimit
    {
        get
        {
            if (Parameters.ContainsKey("time_to_limit"))
                return (int)Parameters["time_to_limit"];
            return 0;
        }
    }

    public override string ActionName { get { return "finish_production_now"; } }
}
