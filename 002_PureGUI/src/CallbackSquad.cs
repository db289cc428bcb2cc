/// <summary>
/// Handler that receives one SyncData.SquadInfo and returns nothing.
/// </summary>
public delegate void CallbackSquad(SyncData.SquadInfo squad);
