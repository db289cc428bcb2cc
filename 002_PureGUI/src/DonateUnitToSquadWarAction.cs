/// <summary>
/// Sends "donate_unit_to_squad_war" with the same parameters as "donate_unit": unit code, recipient
/// uid, donor name, online token and smooth_units_distribution. Exp reads the first user stats
/// "exp" change of a dry run as new minus old value, or returns 0 when DryChanges is null or
/// nothing matches.
/// </summary>
public class DonateUnitToSquadWarAction : ActionBase
{
    public DonateUnitToSquadWarAction(int code, int state, int objId, int unit_code, string recipient_uid, string donor_name, string token) : base(code, state, objId, 0)
    {
        AddParameter("unit_code", unit_code);
        AddParameter("recipient_uid", recipient_uid);
        AddParameter("donor_name", donor_name);
        AddParameter("smooth_units_distribution", ConfigConstants.smooth_units_distribution);
        AddParameter("online_token", token);
    }

    public override string ActionName { get { return "donate_unit_to_squad_war"; } }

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
