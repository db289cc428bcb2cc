/*
 * Runs "on_finish" in state 3 on an object as a dry run to learn its effects, with the current
 * server time as "at". Execute first writes the given unit class into the object's "upgrade_class"
 * field while the model's DryMode is forced on, restores the previous mode, then runs the base
 * action dry without sending regardless of the caller's flags. Exp reads the exp change from the
 * resulting dry changes, or 0.
 */
using System.Collections.Generic;

public class ImmediateOnFinishUnitToGetInfoAction : ActionBase
{
    private int _unit_class;

    public ImmediateOnFinishUnitToGetInfoAction(int objCode, int unit_class, int obj_id) : base(objCode, 3 , obj_id, 0)
    {
        AddParameter("at", MonoSingleton<SyncQueue>.get.serverTimeSec);
        _unit_class = unit_class;
    }

    public override string Execute(bool dry = false, bool sendAndCommit = true, bool doNotLogGets = true, bool clearDryWorld = true)
    {
        bool prev_mode = ClassSingleton<LibModel>.get.DryMode;
        ClassSingleton<LibModel>.get.DryMode = true;
        ClassSingleton<LibModel>.get.Set("map", Parameters.GetValueOrDefault<string, object>("object_id", 0).ToString(), "upgrade_class", _unit_class);
        ClassSingleton<LibModel>.get.DryMode = prev_mode;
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
