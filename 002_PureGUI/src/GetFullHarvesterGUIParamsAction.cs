/*
 * Uses the asteroid GUI parameter request unchanged except for its action name,
 * "full_harvester_gui_params".
 */
using UnityEngine;

public class GetFullHarvesterGUIParamsAction : GetAsteroidGUIParamsAction {
    public GetFullHarvesterGUIParamsAction(int code, int state, int objId) :
        base(code, state, objId)
    {
    }

    public override string ActionName { get { return "full_harvester_gui_params"; } }
}
