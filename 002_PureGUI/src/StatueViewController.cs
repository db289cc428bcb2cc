/*
 * Spins RotateRoot around its local up axis at a speed that eases in and out when the working flag
 * changes. Setting IsWorking restarts a ramp in Update that moves a 0–1 multiplier toward 1 or 0
 * at WorkingRotationChangeSpeed per second, and the ramp stops once the multiplier is clamped at
 * that end. Each frame the angle grows by RotateSpeedMultiplier times that multiplier per second.
 */
using UnityEngine;

public class StatueViewController : MonoBehaviour
{
    public enum STATUE_SIZE_ENUM
    {
        Small = 0,
        Middle = 1,
        Big = 2,
    }

    public TechLabViewPropHolder TechLabViewPropHolder;
    public StatueType StatueType = StatueType.Vulkan;
    public STATUE_SIZE_ENUM StarueSize;

    public Transform EffectRoot;
    public Transform RotateRoot;

    public GameObject RotatePart;

    private CrystalType m_crystalType;

    private float m_currentRotateAngle;
    private bool m_isWorkingNow;
    private float m_currentSpeedMulByWorking;
    private bool m_targetReached = true;

    private void Update()
    {
        float deltaTime = Time.deltaTime;

        if(!m_targetReached)
        {
            float sign= !m_isWorkingNow ? -TechLabViewPropHolder.WorkingRotationChangeSpeed : TechLabViewPropHolder.WorkingRotationChangeSpeed;
            float speedPart = deltaTime * sign;
            m_currentSpeedMulByWorking += speedPart;
            // The clamp makes the exact 0 and 1 checks below reachable. At the default 0.25 per
            // second, a full ramp takes 4 seconds.
            m_currentSpeedMulByWorking = Mathf.Clamp01(m_currentSpeedMulByWorking);

            if(m_isWorkingNow == false)
            {
                if(m_currentSpeedMulByWorking == 0f)
                {
                    m_targetReached = true;
                }
            }
            else
            {
                if(m_currentSpeedMulByWorking == 1f)
                {
                    m_targetReached = true;
                }
            }
        }
        float sppedMultiplier = TechLabViewPropHolder.RotateSpeedMultiplier * m_currentSpeedMulByWorking;
        m_currentRotateAngle += deltaTime * sppedMultiplier;
        // One subtraction wraps the angle as long as a frame's step stays under 360 degrees.
        if(m_currentRotateAngle >= 360f)
        {
            m_currentRotateAngle-= 360f;
        }

        RotateRoot.localRotation = Quaternion.AngleAxis(m_currentRotateAngle, Vector3.up);
    }

    /// <summary>
    /// This property is write-only. Each set restarts the ramp, even with an unchanged value, and
    /// the ramp then just re-confirms the end it is already at.
    /// </summary>
    public bool IsWorking
    {
        set
        {
            m_isWorkingNow = value;
            m_targetReached = false;
        }
    }
}
