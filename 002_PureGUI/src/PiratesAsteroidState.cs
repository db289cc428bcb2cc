/// <summary>
/// A state with STATE_ID 9 whose action update does nothing; Update is inherited.
/// </summary>
public class PiratesAsteroidState : GameObjectState
{
	public const int STATE_ID = 9;

	public PiratesAsteroidState(MapObject obj)
		: base(obj)
	{
	}

	public override void UpdateAction()
	{
	}
}
