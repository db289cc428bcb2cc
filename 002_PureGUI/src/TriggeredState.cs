/// <summary>
/// Sets Triggered on a SentryCannon when entered and supplies the triggered sound postfix. Each
/// action update schedules the attacker's Trigger at LastActionAt plus TriggerTime, at its map
/// position. A non-attacker switches to FreezeState instead. Leaving runs the base leave first and
/// then rewinds the animation.
/// </summary>
public class TriggeredState : GameObjectState
{
	public override string SoundPostfixOnEnter => "triggered";

	public TriggeredState(MapObject obj)
		: base(obj)
	{
	}

	public override void Enter()
	{
		SentryCannon sentryCannon = _obj as SentryCannon;
		if (sentryCannon != null)
		{
			sentryCannon.Triggered = true;
		}
		base.Enter();
	}

	public override void Leave()
	{
		base.Leave();
		_obj.RewindAnimationOnKey(true);
	}

	public override void UpdateAction()
	{
		AttackerBattleMapObject attackerBattleMapObject = _obj as AttackerBattleMapObject;
		if (attackerBattleMapObject != null)
		{
			_obj.NextAction = new AIAction(attackerBattleMapObject.LastActionAt + attackerBattleMapObject.TriggerTime, attackerBattleMapObject.Position.ToVector3_XZ(), attackerBattleMapObject.Trigger, attackerBattleMapObject.TriggerTime);
			return;
		}
		_obj.SetState(new FreezeState(_obj));
	}
}
