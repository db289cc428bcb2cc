/*
 * Exposes each EffectsControllerBase hook as an extension method that first checks the controller
 * against null, so callers holding no controller can still send events without guards of their
 * own. The check uses Unity's overloaded equality, so a controller whose object has been destroyed
 * is skipped too. Each wrapper passes its arguments unchanged to the matching Impl method, except
 * OnDestroy, which fires two hooks.
 */
using UnityEngine;

public static class EffectsControllerBaseHelper {
    /// <summary>
    /// An extension call on a null reference does not throw, which is what lets callers write
    /// controller.StartAttackRepeatableEffects() on an empty field.
    /// </summary>
    public static void StartAttackRepeatableEffects(this EffectsControllerBase in_controller) {
        if (in_controller != null) {
            in_controller.StartAttackRepeatableEffectsImpl();
        }
    }

    public static void StopAttackRepeatableEffects(this EffectsControllerBase in_controller) {
        if (in_controller != null) {
            in_controller.StopAttackRepeatableEffectsImpl();
        }
    }

    /// <summary>
    /// Continuous and repeatable effects are separate hook pairs: FirebatViewController reacts to
    /// the continuous start, and DragonflyViewController to the repeatable start and stop.
    /// </summary>
    public static void StartAttackContinuousffects(this EffectsControllerBase in_controller) {
        if (in_controller != null) {
            in_controller.StartAttackContinuousffectsImpl();
        }
    }

    public static void StopAttackContinuousffects(this EffectsControllerBase in_controller) {
        if (in_controller != null) {
            in_controller.StopAttackContinuousffectsImpl();
        }
    }

    public static void OnInstantiateDamageEffect(this EffectsControllerBase in_controller) {
        if (in_controller != null) {
            in_controller.OnInstantiateDamageEffectImpl();
        }
    }

    /// <summary>
    /// The attacker is passed rather than its target, so implementations read Target from it and
    /// must handle a null Target themselves.
    /// </summary>
    public static void OnTargetChange(this EffectsControllerBase in_controller, AttackerBattleMapObject in_attacker) {
        if (in_controller != null) {
            in_controller.OnTargetChangeImpl(in_attacker);
        }
    }

    public static void OnAnimationChange(this EffectsControllerBase in_controller, MapObject in_target, string animationName) {
        if (in_controller != null) {
            in_controller.OnAnimationChangeImpl(in_target, animationName);
        }
    }

    /// <summary>
    /// The parameterless OnDestroyImpl runs first and then the overload that takes the flying
    /// object, so a subclass overriding both receives both calls in that order.
    /// </summary>
    public static void OnDestroy(this EffectsControllerBase in_controller, MapObject in_FlyObject) {
        if (in_controller != null) {
            in_controller.OnDestroyImpl();
            in_controller.OnDestroyImpl(in_FlyObject);
        }
    }

    public static void OnGUISetup(this EffectsControllerBase in_controller, MapObject in_logicMapObject) {
        if (in_controller != null) {
            in_controller.OnGUISetupImpl(in_logicMapObject);
        }
    }

    public static void OnStartSpecialMoveEffect(this EffectsControllerBase in_controller, MapObject in_logicMapObject) {
        if (in_controller != null) {
            in_controller.OnStartSpecialMoveEffectImpl(in_logicMapObject);
        }
    }

    public static void OnStopSpecialMoveEffect(this EffectsControllerBase in_controller, MapObject in_logicMapObject) {
        if (in_controller != null) {
            in_controller.OnStopSpecialMoveEffectImpl(in_logicMapObject);
        }
    }

    public static void OnLift(this EffectsControllerBase in_controller, MapObject in_mapObject, bool in_isLiftUp) {
        if (in_controller != null) {
            in_controller.OnLiftImpl(in_mapObject, in_isLiftUp);
        }
    }

    public static void OnEnterAttackStateEffects(this EffectsControllerBase in_controller) {
        if (in_controller != null) {
            in_controller.OnEnterAttackStateImpl();
        }
    }

    public static void OnLeaveAttackStateEffects(this EffectsControllerBase in_controller) {
        if (in_controller != null) {
            in_controller.OnLeaveAttackStateImpl();
        }
    }

    public static void OnEnterActivationStateEffects(this EffectsControllerBase in_controller) {
        if (in_controller != null) {
            in_controller.OnEnterActivationStateImpl();
        }
    }

    public static void OnLeaveActivationStateEffects(this EffectsControllerBase in_controller) {
        if (in_controller != null) {
            in_controller.OnLeaveActivationStateImpl();
        }
    }
}
