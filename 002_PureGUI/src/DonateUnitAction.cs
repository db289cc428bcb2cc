/// <summary>
/// Sends "donate_unit" with the unit code, recipient uid, donor name, online token and the
/// configured smooth_units_distribution value. Exp gives the experience change of a dry run as new
/// minus old value of the first user stats "exp" change, e.g. 120 to 135 gives 15, or 0 when
/// DryChanges is null or has no such change.
/// </summary>
public class DonateUnitAction : ActionBase
{
    public DonateUnitAction (int code, int state, int objId, int unit_code, string recipient_uid, string donor_name, string token) : base(code, state, objId, 0)
    {
        AddParameter("unit_code", unit_code);
        AddParameter("recipient_uid", recipient_uid);
        AddParameter("donor_name", donor_name);
        AddParameter("smooth_units_distribution", ConfigConstants.smooth_units_distribution);
        AddParameter("online_token", token);        
    }

    public override string ActionName { get { return "donate_unit"; } }

    public int Exp
    {
        get
        {
            if (DryChanges != null)
            {
                foreach (ChangeValue change in DryChanges)
                {
                    if (change.Class == "user" && change.Object == "stats" && change.Name == "exp")
                        return (change.Value - change.OldValue);
                }
            }
            return 0;
        }
    }
}
