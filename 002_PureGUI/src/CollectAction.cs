/*
 * Builds a "collect" request for an object and reads its outcome from the changes of a dry run.
 * ExecuteCheckLimit and ExecuteNoLimit set "check_limit" to 1 or 0 and run Execute dry without
 * sending, after which CollectValue and OutValue scan DryChanges, falling back to the item config
 * or the live model when nothing matches. CantCollectAll is true only when the "upgrade_storages"
 * parameter equals 1.
 */
using System.Collections.Generic;
public class CollectAction : ActionBase
{
    public const string SPACEPORT_STORAGE_ID_PARAM_NAME = "spaceport_id";
    public CollectAction(int code, int state, int objId) : base(code, state, objId, 0)
    {
        AddParameter("support_new_collect", 1);
    }

    public CostValueType CollectValue
    {
        get
        {
            CostValueType retValue = null;
            if (DryChanges != null)
            {
                foreach (ChangeValue change in DryChanges)
                {
                    // Every matching resource change overwrites retValue, so the last one wins;
                    // the amount is the change's value minus the model's current value, e.g. 1500
                    // in the change and 1200 now gives 300.
                    if (change.Class == "user" && change.Object == "resources")
                    {
                        retValue = new CostValueType(change.Value - ClassSingleton<LibModel>.get.Get(change.Class, change.Object, change.Name),
                                                                  (ResourceType)System.Enum.Parse(typeof(ResourceType), change.Name));
                    }
                }
            }
            // With no matching change, returns zero of the resource named under "Resource" in the
            // item config, or null when that key is absent.
            if (retValue == null)
            {
                Dictionary<string, object> objBaseConfig = LibProcessor.GetConfigItemByCode(Code);
                if (objBaseConfig.ContainsKey("Resource"))
                    retValue = new CostValueType(0, (ResourceType)System.Enum.Parse(typeof(ResourceType), objBaseConfig["Resource"].ToString()));
            }
            return retValue;
        }
    }

    public int OutValue
    {
        get
        {
            if (DryChanges != null)
            {
                foreach (ChangeValue change in DryChanges)
                {
                    if (change.Class == "map" && change.Name == "out")
                        return change.Value;
                }
            }
            // Without a dry "out" change, reads "out" from the live model for the object id stored
            // in the parameters.
            return ClassSingleton<LibModel>.get.Get("map", Parameters["object_id"].ToString(), "out");
        }
    }

    public bool CantCollectAll
    {
        get
        {
            return (int)Parameters.GetValueOrDefault<string, object>("upgrade_storages", 0) == 1;
        }
    }

    public string ExecuteCheckLimit()
    {
        AddParameter("check_limit", 1);
        string result = Execute(true, false, true, true);
        return result;
    }

    public string ExecuteNoLimit()
    {
        AddParameter("check_limit", 0);
        string result = Execute(true, false, true, true);
        return result;
    }

    public override string ActionName { get { return "collect"; } }
}
