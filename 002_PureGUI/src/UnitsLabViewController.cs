/*
 * Spins one of two cap lights around local Y: a slow idle one or a fast working one. SetWorkState
 * shows one cap, hides the other, picks its speed and points the rotation at it. Update does
 * nothing until the first SetWorkState call. The angle is kept when switching, so the new cap
 * carries on from the same angle.
 */
using UnityEngine;

public class UnitsLabViewController : MonoBehaviour
{
    /// <summary>
    /// Degrees per second.
    /// </summary>
    private const float IDLE_ROTATION_SPEED = 50f;
    private const float WORK_ROTATION_SPEED = 1200f;

    public GameObject IdleCapLightObj;
    public GameObject WorkCapLightObj;

    private Transform m_currentRotationTransform;
    private float m_correntRotationSpeed;
    private float m_correntRotationValue;
    private bool m_transformInit;

    private void Update()
    {
        if (this.m_transformInit == false)
        {
            return;
        }

        float dTime = Time.deltaTime;
        this.m_correntRotationValue += this.m_correntRotationSpeed * dTime;
        // Wraps the accumulated angle to keep it small; at 1200°/s, one frame can carry it past
        // 360 and it wraps to the remainder.
        if (this.m_correntRotationValue > 360f)
        {
            this.m_correntRotationValue %= 360f;
        }
        this.m_currentRotationTransform.localRotation = Quaternion.AngleAxis(this.m_correntRotationValue, Vector3.up);
    }

    public void SetWorkState(bool in_isWork)
    {
        // With either cap missing the call returns early, and Update stays idle if it was never
        // set up.
        if (this.IdleCapLightObj == null || this.WorkCapLightObj == null)
        {
            return;
        }

        this.IdleCapLightObj.SetActive(!in_isWork);
        this.WorkCapLightObj.SetActive(in_isWork);

        this.m_correntRotationSpeed = !in_isWork ? UnitsLabViewController.IDLE_ROTATION_SPEED : UnitsLabViewController.WORK_ROTATION_SPEED;
        this.m_currentRotationTransform = !in_isWork ? this.IdleCapLightObj.transform : this.WorkCapLightObj.transform;

        this.m_transformInit = true;
    }
}
