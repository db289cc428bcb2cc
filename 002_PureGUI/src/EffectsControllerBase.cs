/*
 * Defines empty virtual hooks for attack, activation, targeting, animation, destruction, lift,
 * special-move and GUI-setup events. A view controller overrides only the hooks it reacts to, and
 * callers reach them through the null-checking extension methods in EffectsControllerBaseHelper.
 */
using UnityEngine;

public class EffectsControllerBase : MonoBehaviour {
	public virtual void StartAttackRepeatableEffectsImpl() { }

    public virtual void StopAttackRepeatableEffectsImpl() { }

    public virtual void StartAttackContinuousffectsImpl() { }

    public virtual void StopAttackContinuousffectsImpl() { }

    public virtual void OnInstantiateDamageEffectImpl () { }

    public virtual void OnTargetChangeImpl (AttackerBattleMapObject in_attacker) { }

    public virtual void OnChildEffectInitImpl () { }

    public virtual void OnAnimationChangeImpl(MapObject in_target, string animationName) { }

    /// <summary>
    /// The helper's OnDestroy calls both OnDestroyImpl overloads, so a subclass may override either
    /// one of them.
    /// </summary>
    public virtual void OnDestroyImpl() { }

    public virtual void OnDestroyImpl(MapObject in_FlyObject) { }

    public virtual void OnStartSpecialMoveEffectImpl (MapObject obj) { }

    public virtual void OnStopSpecialMoveEffectImpl (MapObject obj) { }

    public virtual void OnGUISetupImpl(MapObject in_logicMapObject) { }

    public virtual void OnLiftImpl(MapObject in_mapObject, bool in_isLiftUp) { }

    public virtual void OnEnterAttackStateImpl() { }

    public virtual void OnLeaveAttackStateImpl() { }

    public virtual void OnEnterActivationStateImpl() { }

    public virtual void OnLeaveActivationStateImpl() { }
}
