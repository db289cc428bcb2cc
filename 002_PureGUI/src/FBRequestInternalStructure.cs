/*
 * Stores one app request's id, type, sender and its uid and replay-id data, all set through the
 * constructor; the fields stay public and writable afterward.
 */
using Pathfinding.Serialization.JsonFx;
using UnityEngine;

/// <summary>
/// Plain field holder for a Facebook app request.
/// </summary>
public class FBRequestInternalStructure
{
	public string         request_id;
	public EFBRequestsTypes type;
	public string         data_uid;
	public string         data_replayId;
	public string         from;

	/// <summary>
	/// Argument order differs from field order: type comes first, then request_id, then from.
	/// </summary>
	public FBRequestInternalStructure(EFBRequestsTypes type, string request_id, string from, string data_uid, string data_replayId)
	{
		this.type = type;
		this.request_id = request_id;
		this.from = from;
		this.data_uid = data_uid;
		this.data_replayId = data_replayId;
	}
}
