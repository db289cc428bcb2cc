/*
 * Runs a friendly splash perk that, on each splash, gives every non-perk unit in the splash cells
 * the chosen focus object as a control target until a deadline fixed at deploy time. Each unit
 * that accepts the target gets an AI action queued that selects it. When the target is missing or
 * can no longer be targeted, the attack counter jumps to its limit. The deploy log entry records
 * the target's ObjectId.
 */
using UnityEngine;
/// <summary>
/// Перк фокусировки - перенацеливает всех юнитов в радиусе действия на выбранную цель
/// до окончания действия перка
/// </summary>
public class FocusPerk : FriendlySplashPerk
{
    private MapObject _focusTarget;
    protected long _focusTargetTill;

    internal void SetTarget(MapObject focusTarget)
    {
        _focusTarget = focusTarget;
    }

    public override void Deploy(long time)
    {
        // Example: time 1000, AttacksBeforeDie 4 and AttackSpeed 500 keep the focus until 3000.
        _focusTargetTill = time + AttacksBeforeDie*AttackSpeed;
        base.Deploy(time);
    }

    protected override void DealSplashDamage(long time, MapObjectType favouriteTarget)
    {
        if (_focusTarget == null || !_focusTarget.CanBeTarget())
        {
            // Sets the counter to AttacksBeforeDie and skips this splash.
            AttacksCounter = AttacksBeforeDie;
            return;
        }

        // Выполняем атаку
        foreach (Int2 targetOffset in _targetsCoords.Keys)
        {
            // Only offsets present in both the target map and the splash map are processed.
            if (_splashCoords.ContainsKey(targetOffset))
            {
                for (int tIdx = 0; tIdx < _targetsCoords[targetOffset].Count; tIdx++)
                {
                    Unit unit = _targetsCoords[targetOffset][tIdx] as Unit;
                    if (unit == null || unit.GetObjectType() == MapObjectType.Perk) continue;

                    // The selection action is queued only when the unit accepts the control
                    // target.
                    if (unit.SaveControlTarget(_focusTarget, _focusTargetTill))
                    {
                        unit.EnqueueExternalAIAction(new AIAction(time, Vector3.zero, new CallbackL(unit.SelectControlledTarget)));
                    }
                }
            }
        }
    }

    protected override void AddDeployEntryToLog(long time)
    {
        // Logs 0 when no target is set.
        int targetIndex = _focusTarget != null ? _focusTarget.ObjectId : 0;

        UnitLogAction unitLogAction = UnitLogAction.D;
        bool isTargeted = !NotDeployIgnoreAndDefender();
        BattleLogBuilder.Instance().AddEntryUnit(Code, UnitIndex, time, unitLogAction, false, isTargeted, Position,
            false, null, 0, 0, targetIndex, false);
    }


    protected override void AfterInstantiate()
    {
        base.AfterInstantiate();
        if (GameObject == null)
        {
            return;
        }

        ObjectSelectionViewController osvc = GameObject.GetComponent<ObjectSelectionViewController>();
        if (osvc != null)
        {
            // Этот перк не чинит
            osvc.IsRepair = false;
            // Marks the selection ring as not a repair ring and sizes the outer ring to the splash
            // diameter, twice SplashRadius.
            osvc.SetScale(SplashRadius * 2, ObjectSelectionViewController.RING_TYPE_ENUM.OUTER);
        }
    }
}
