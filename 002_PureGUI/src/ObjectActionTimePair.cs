/// <summary>
/// An entry of the AI queue: the object, when its next action is due, and the id that orders
/// entries due at the same time.
/// </summary>
public struct ObjectActionTimePair
{
	public MapObject Obj;
	public long At;
	public int Id;
	public bool DoNotCallInBattle;
}
