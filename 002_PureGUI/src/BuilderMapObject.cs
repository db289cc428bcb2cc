/*
 * A base-building object whose animation and effects follow WorkingProcessState. It plays working
 * animations and transforms while working, and idle animations in NormalState.
 */
using UnityEngine;
using static AI;

public class BuilderMapObject : MapObject
{
    public override string GetAnimationForCurrentState()
    {
        string res = string.Empty;
        if (ObjState is WorkingProcessState)
        {
            res = SelectRandomAnimation(WorkingAnimationsList);
        }
        else if (ObjState is NormalState)
        {
            res = SelectRandomAnimation(IdleAnimationsList);
        }
        // The random pick is dropped and an empty name is returned when neither animation item is
        // set.
        return AnimationItem != null || BasicAnimationItem != null ? res : string.Empty ;
    }

    #region Effects
    public override void EnableCurrentStateEffects()
    {
        // Freeze transforms are switched on first and stay on only while working. In any other
        // state they are switched off again.
        EnableFreezeTransformsIfNeeded();

        if (ObjState is WorkingProcessState)
        {
            EnableWorkingTransforms();
        }
        else
        {
            DisableFreezeTransformsIfNeeded();
        }
    }

    public override void DisableCurrentStateEffects()
    {
        if (ObjState is WorkingProcessState)
        {
            DisableWorkingTransforms();
        }
    }
    #endregion

    public override MapObjectType GetObjectType()
    {
        return MapObjectType.OtherBuilding;
    }
}
