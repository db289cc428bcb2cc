/// <summary>
/// Four named values, numbered zero to three in declared order.
/// </summary>
public enum YesParam
{
	SkipTutorial,
	OpenShopArmy,
	Reconnect,
	ExitCampaignDefence
}
