/*
 * Hides the cannon until a unit comes within its trigger radius, then attacks units in range.
 * CheckDistanceAndSetTargetForTurret keeps the Targets list current. On the first unit in range it
 * switches to TriggeredState, and after that it sets a target while the cannon is searching.
 * SearchForTarget then prefers the first favourite unit. Visibility is cached in _enabled, where
 * null means not yet known, so the first Reveal or Hide always goes through.
 */
using System.Collections.Generic;
using System;

public class SentryCannon : AttackerBattleMapObject
{
    /// <summary>
    /// Null until the first Reveal or Hide; afterwards it holds the result of EnableObject or the
    /// negated result of DisableObject.
    /// </summary>
    bool? _enabled = null;
    /// <summary>
    /// Set once the idle animation has been picked, so an idle animation is chosen only one time
    /// per instance.
    /// </summary>
    bool _idlePlayed = false;
    
    public override void SearchForTarget()
    {
        ResetTargetAndCoord();
        if (Targets.Count > 0)
        {
            MapObjectType favTarget = GetFavouriteTarget();
            // Falls back to the first entry when no favourite unit is in the list.
            MapObject newTarget = Targets[0];
            for (int i = 0; i < Targets.Count; i ++)
                if (TargetIsUnitAndFavourite(Targets[i], favTarget))
                {
                    newTarget = Targets[i];
                    break;
                }
            SetTargetAndSplashCoord(newTarget);
        }
    }

    public override void Reveal()
    {
        if (!App.isInstantinated)
            return;
        if (!_enabled.HasValue || !_enabled.Value || App.get.AppState == AppState.Builder)
            _enabled = EnableObject();
    }

    public override void Hide()
    {
        if (!App.isInstantinated)
            return;
        if (!_enabled.HasValue || _enabled.Value || App.get.AppState == AppState.Builder)
            _enabled = !DisableObject();
    }

    public override void CheckDistanceAndSetTargetForTurret(Unit unit, long time)
    {
        
        UnityEngine.Vector2 dist = GetTrueDistance(unit);
        if (CheckDistanceToPosition(dist))
        {
            if(!Targets.Contains(unit))
                Targets.Add(unit);
            if (!Triggered)
            {
                // Math.Max keeps LastActionAt from moving back when an earlier time arrives.
                LastActionAt = Math.Max(time, LastActionAt);
                SetState(new TriggeredState(this));
            }
            else
            {
                if(ObjState is SearchingForTargetState)
                    SetTargetAndActivationState(unit, time);
            }
        }
        else
            Targets.Remove(unit);
    }

    public override bool CheckDistanceToPosition(UnityEngine.Vector2 pos)
    {
        UnityEngine.Vector3 coordinates = GetFixedPosition(Position, Width, Height);
        UnityEngine.Vector2 npcPos = new UnityEngine.Vector2(coordinates.x, coordinates.z);
        // Before triggering, the valid band is 0 to TriggerRadius; afterwards it is MinAttackRange
        // to AttackRange.
        int radius = !Triggered ? TriggerRadius : AttackRange;
        int minRadius = !Triggered ? 0 : MinAttackRange;
        // Rounds half away from zero. With AttackRange 5, a distance of 5.4 counts as 5 and is in
        // range, while 5.5 becomes 6 and is out of range.
        float distance = (int)Math.Round((UnityEngine.Vector2.Distance(pos, npcPos)), MidpointRounding.AwayFromZero);
        return distance <= radius && distance >= minRadius;
    }

    public override void EnableCurrentStateEffects()
    {
        base.EnableCurrentStateEffects();
        if (!App.isInstantinated)
            return;
        bool enableObj = App.get.AppState == AppState.Builder || GetObjStateBasedOnState() is
            BuildingProcessState || (App.get.BattleOrReplay() && !(ObjState is FreezeState || ObjState is WaitForNormalState || ObjState is TurretIdleState));
        // When enableObj is false, an object already cached as enabled is left visible; only an
        // unknown or disabled one gets Hide.
        if (enableObj)
            Reveal();
        else
            if (!_enabled.HasValue || !_enabled.Value)
                Hide();
    }

    public override string GetAnimationForCurrentState()
    {
        string animation = base.GetAnimationForCurrentState();
        bool battle = App.isInstantinated ? App.get.BattleOrReplay() : false;
        if (ObjState is TriggeredState)
            animation = SelectRandomAnimation(ActivationAnimationsList);
        else 
            if (!battle || GetObjStateBasedOnState() is BuildingProcessState)
            {
                if (!_idlePlayed)
                {
                    _idlePlayed = true;
                    animation = SelectRandomAnimation(IdleAnimationsList);
                }
            }
        // Returns an empty string when neither animation item is set.
        return AnimationItem != null || BasicAnimationItem != null ? animation : String.Empty;
    }

    public void SetTriggered(long time)
    {
        LastActionAt = time;
        SetState(new TriggeredState(this));
    }
}
