/*
 * Uses the asteroid GUI parameter request unchanged except for its action name,
 * "no_harvester_gui_params".
 */
using UnityEngine;

public class GetAsteroidNoSpaceportGUIParamsAction : GetAsteroidGUIParamsAction {
    public GetAsteroidNoSpaceportGUIParamsAction(int code, int state, int objId) :
        base(code, state, objId)
    {
    }

    public override string ActionName { get { return "no_harvester_gui_params"; } }
}
