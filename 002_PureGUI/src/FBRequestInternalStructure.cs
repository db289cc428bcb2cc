using Pathfinding.Serialization.JsonFx;
using UnityEngine;

/// <summary>
/// Plain field holder; unset strings stay null and type holds the enum's zero value.
/// </summary>
public class FBRequestInternalStructure
{
	public string         request_id;
	public EFBRequestsTypes type;
	public string         data_uid;
	public string         data_replayId;
	public string         from;
}
