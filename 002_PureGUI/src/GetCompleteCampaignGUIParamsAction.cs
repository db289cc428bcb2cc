/*
 * Uses the asteroid GUI parameter request unchanged except for its action name,
 * "complete_previous_campaign_gui_params".
 */
using UnityEngine;

public class GetCompleteCampaignGUIParamsAction : GetAsteroidGUIParamsAction {
	public GetCompleteCampaignGUIParamsAction(int code, int state, int objId) :
		base(code, state, objId)
	{
	}
	
	public override string ActionName { get { return "complete_previous_campaign_gui_params"; } }
}
