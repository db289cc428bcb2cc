/*
 * Sends "gpgs_quest_reward_request" with the command data, quest title and quest description
 * passed through as given.
 */
using UnityEngine;

public class GPGSQuestRewardRequest :  ActionBase {

	public GPGSQuestRewardRequest(string command_data, string quest_title, string quest_desc) : base(40101, -1, 1, 0) {
		AddParameter("command_data", 	command_data);
		AddParameter("quest_title", 	quest_title);
		AddParameter("quest_desc", 		quest_desc);
	}

	public override string ActionName { get { return "gpgs_quest_reward_request"; } }
}
