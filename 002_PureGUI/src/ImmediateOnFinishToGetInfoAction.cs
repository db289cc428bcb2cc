/*
 * Runs "on_finish" only as a dry run so that its effects can be read afterwards. The constructor
 * targets the given code when building, otherwise the code from the config's "UpgradeTo" entry,
 * and stamps the current server time as "at". Execute ignores the caller's dry and send flags, and
 * Exp reads the exp change from the resulting dry changes.
 */
using System.Collections.Generic;

public class ImmediateOnFinishToGetInfoAction : ActionBase
{
    public ImmediateOnFinishToGetInfoAction(int code, bool build, int state = 1, int obj_id = 0) : base(build ? code : GetUpgradeToCode(code), state, obj_id, 0)
    {
        AddParameter("at", MonoSingleton<SyncQueue>.get.serverTimeSec);
    }

    private static int GetUpgradeToCode(int code)
    {
        Dictionary<string, object> config = LibProcessor.GetConfigItemByCode(code);
        if (config != null)
        {
            // A missing "UpgradeTo" key or a value of 0 keeps the original code, and a code with
            // no config item is returned unchanged.
            int Rename = (int)config.GetValueOrDefault<string, object>("UpgradeTo", code);
            if (Rename == 0)
                Rename = code;
            return Rename;
        }
        return code;
    }

    public override string Execute(bool dry = false, bool sendAndCommit = true, bool doNotLogGets = true, bool clearDryWorld = true)
    {
        return base.Execute(true, false, true, clearDryWorld);        
    }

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

    public override string ActionName { get { return "on_finish"; } }
}
