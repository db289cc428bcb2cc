/// <summary>
/// A state that supplies the self_destroy entry sound postfix, ignores updates and messages, and
/// can only be interrupted by force.
/// </summary>
public class SelfDestroyState : GameObjectState
{
	public override string SoundPostfixOnEnter => "self_destroy";

	public SelfDestroyState(MapObject obj)
		: base(obj)
	{
	}

	public override void Update()
	{
	}

	public override void UpdateAction()
	{
	}

	public override void Message(Msg msg)
	{
	}

	public override bool CanForceInterrupt()
	{
		return true;
	}

	public override bool CanBeInterrupted()
	{
		return false;
	}
}
