/*
 * Pairs a SyncData.SystemRequest with its ActionType, both fixed once constructed. Sent starts
 * false and is set by whoever sends the request.
 */
using System;

public class Request
{
  public Request ()
  {
  }

  public Request (SyncData.SystemRequest data, ActionType type)
  {
    Data = data;
    Type = type;
    Sent = false;
  }

  public SyncData.SystemRequest Data { get; private set; }

  public ActionType Type { get; private set; }

  public bool Sent { get; set; }

  public override string ToString ()
  {
    return string.Format ("[Request: Data={0}, Type={1}, Sent={2}]", Data, Type, Sent);
  }
}
