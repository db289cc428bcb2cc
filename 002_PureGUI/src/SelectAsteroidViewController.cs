/*
 * Animates a set of elements under a spinning root: each element rises and fades after its own
 * start delay, driven by one shared clock. Awake sets the total duration to the longest delay plus
 * the lift time and starts the clock at that end. Forward play counts the clock down to zero,
 * bringing elements back to rest and fully opaque. Backward play counts up to the total, lifting
 * and fading them, and raises AnimationFadeoutCompliteEvent at the end. The clock only moves while
 * an animation is pending, but the root rotates every frame.
 */
using UnityEngine;
using System;

public class SelectAsteroidViewController : MonoBehaviour
{
    [Serializable]
    public class SelectAsteroidElement
    {
        public GameObject                   Element;

        public float                        StartLiftDelay = 1.0f;

        private Transform                   m_transform;

        private Material                    m_material;

        public void OnAwake()
        {
            m_material = (Element.GetComponent<Renderer>() as Renderer).material;
            m_transform = Element.transform;
        }

        /// <summary>
        /// Subtracts the element's delay, clamps at zero, divides by lift time with a cap at 1, and
        /// squares the result for an ease-in; for example, time 1.5, delay 1 and lift 1 give 0.5,
        /// then 0.25, so the element sits at a quarter of the offset and a quarter of the way to
        /// transparent.
        /// </summary>
        public void OnUpdate(float in_currentTime, float in_liftTime, float in_liftUpOffcet, Color in_baseColor)
        {
            float t = in_currentTime - StartLiftDelay;
            if(t < 0.0f)
            {
                t = 0.0f;
            }

            float zeroOneTime = 1.0f;
            // Because t is never negative, a lift time of 0 fails this test and leaves the value
            // at 1 instead of dividing by zero.
            if(t <in_liftTime)
            {
                zeroOneTime = t/in_liftTime;
            }
            zeroOneTime = zeroOneTime*zeroOneTime;

            // lift offset
            m_transform.localPosition = new Vector3(0, in_liftUpOffcet*zeroOneTime, 0);

            //color
            Color targetColor = in_baseColor;
            targetColor.a = 0.0f;
            // Only alpha changes, from the base color's alpha down to zero.
            m_material.color = Color.Lerp(in_baseColor, targetColor, zeroOneTime);
        }
    }

    public Transform            ElementRootTransform;

    public SelectAsteroidElement[]       ElementsArray;

    public Color                         StandartColor;
    public Color                         EnemyColor;

    public float                RootRotationSpeed = 1.0f;

    public float                LiftTimelenght = 1.0f;
    public float                LiftUpOffset = 2.0f;

    private float               m_totalTime;
    private float               m_currentTime;
    private bool                m_isForward = true;

    private bool                m_isEnemy;
    private bool                m_animationIsComplite = true;

    private float               m_currentRotationAngle;

    public event Action         AnimationFadeoutCompliteEvent;

    void Awake()
    {
        for(int i=0; i<ElementsArray.Length; ++i)
        {
            SelectAsteroidElement element = ElementsArray[i] as SelectAsteroidElement;
            element.OnAwake();

            // The total uses the longest delay; for example, delays of 0.5, 1.0 and 1.5 with a
            // lift time of 1 give 2.5.
            m_totalTime = Mathf.Max(m_totalTime, element.StartLiftDelay);
        }

        // add lift time
        m_totalTime += LiftTimelenght;

        // time state
        m_currentTime = m_totalTime;
    }

    void Update()
    {
        float dt = Time.deltaTime;
        // for fadeout
        if(false == m_animationIsComplite)
        {
            if(m_isForward)
            {
                m_currentTime -= dt;
                // Forward play clamps at zero and stops without raising any event.
                if(m_currentTime <= 0)
                {
                    m_animationIsComplite = true;
                    m_currentTime = 0.0f;
                }

            }
            else
            {
                m_currentTime += dt;
                // Backward play ends at the total, where every element is fully lifted and
                // transparent.
                if(m_currentTime >= m_totalTime)
                {
                    m_animationIsComplite = true;
                    m_currentTime = m_totalTime;

                    if(null != AnimationFadeoutCompliteEvent)
                    {
                        AnimationFadeoutCompliteEvent();
                    }
                }
            }

            // The color is picked every frame, so a SetType change applies immediately.
            Color baseElementColor = m_isEnemy? EnemyColor: StandartColor;

            for(int i=0; i<ElementsArray.Length; ++i)
            {
                SelectAsteroidElement currentElement = ElementsArray[i] as SelectAsteroidElement;
                currentElement.OnUpdate(m_currentTime, LiftTimelenght, LiftUpOffset, baseElementColor);
            }
        }

        // for rotation
        m_currentRotationAngle += RootRotationSpeed*dt;
        if(m_currentRotationAngle > 360)
        {
            m_currentRotationAngle %= 360;
        }

        ElementRootTransform.localRotation = Quaternion.AngleAxis(m_currentRotationAngle, Vector3.up);

    }

    public void ResetOnStart()
    {
        m_currentTime = m_totalTime;
        m_isForward = true;
        m_animationIsComplite = false;
        // Calling Update at once places the elements this frame, though it also advances the clock
        // and rotation by this frame's deltaTime.
        Update();
    }

    public void SetStates(bool in_isForward)
    {
        // The clock is not reset, so reversing mid-run continues from the current point.
        m_animationIsComplite = false;
        m_isForward = in_isForward;
    }

    public void SetType(bool in_isBigAsteroid, bool in_isEnemy)
    {
        // Restarts the pending animation from the current time so the new color gets applied.
        m_animationIsComplite = false;
        m_isEnemy = in_isEnemy;
    }
}
