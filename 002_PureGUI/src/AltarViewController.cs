/*
 * Gives altar code entry points for stone, idle and effect animations, unit and material setup,
 * and a read-only State. Each method returns without acting, and the up-stones animation length is
 * reported as 0.
 */
using UnityEngine;

public class AltarViewController : MonoBehaviour
{
    private AltarState _state;

    public AltarState State
    {
        get { return _state; }
    }

    public void StartAnimation_UpStones()
    {
    }

    public float GetUpStonesAnimationLength()
    {
        return 0f;
    }

    public void StartAnimation_DownStones()
    {
    }

    public void StartAnimation_Idle()
    {
    }

    public void SetUnit(GameObject unitObject, string prefabCode, float progress)
    {
    }

    public void EnableAltarEffect()
    {
    }

    public void DisableAltarEffect()
    {
    }

    public void SetMaterial(float in_Value)
    {
    }

    public void DestroyAltarEffect()
    {
    }
}
