/*
 * Bobs each configured satellite up and down along its local Y axis on a sine wave around the
 * position it had at Awake. Awake gives every entry a random starting phase and records its start
 * position, and Update then advances every entry by the frame's delta time. The start position
 * must therefore be captured before any motion, or the wave would drift from a moved origin.
 */
using System;
using UnityEngine;

public class AsteroidMotion : MonoBehaviour
{
    [Serializable]
    public class AsteroidSatelliteDesc
    {   
        public float MoveTimelenght = 1.0f;
        public Transform SatelliteTransform;
        public float MoveAmplitude;

        const float GRAD_MUL = 2.0f * (float)Math.PI;

        private float m_currentTime;
        private Vector3 m_startPosition;

        public void OnAwake()
        {
            // The random phase keeps satellites out of step; it is drawn from the configured
            // period before a non-positive period is replaced by 1.
            m_currentTime = UnityEngine.Random.Range(0.0f, MoveTimelenght);
            m_startPosition = SatelliteTransform.localPosition;

            if(MoveTimelenght <= 0)
            {
                MoveTimelenght = 1.0f;
            }
            
        }

        public void OnUpdate(float in_dt)
        {
            m_currentTime += in_dt;
            if(m_currentTime >= MoveTimelenght)
            {
                // Wrapping with the remainder keeps the time inside one period even after a long
                // frame, e.g. period 1 and time 2.3 becomes 0.3.
                m_currentTime %= MoveTimelenght;
            }

            // k is the fraction of the period elapsed, from 0 up to but not including 1; e.g.
            // period 2 and time 0.5 give k 0.25, so sin(π/2) = 1 lifts the satellite a full
            // MoveAmplitude above its start.
            float k = m_currentTime / MoveTimelenght;

            Vector3 newPos = m_startPosition;
            newPos.y += MoveAmplitude * (float)Math.Sin(k * GRAD_MUL);

            SatelliteTransform.localPosition = newPos;
        }
    }

    public AsteroidSatelliteDesc[] SatelliteDescArray;

    //--------------------------------------
    // 	PRIVATE METHODS :
    //--------------------------------------
    void Awake()
    {
        for(int i = 0; i < SatelliteDescArray.Length; ++i)
        {
            SatelliteDescArray[i].OnAwake();
        }
    }

    private void Update()
    {
        float dt = Time.deltaTime;

        for (int i = 0; i < SatelliteDescArray.Length; ++i)
        {
            SatelliteDescArray[i].OnUpdate(dt);
        }
    }
}
