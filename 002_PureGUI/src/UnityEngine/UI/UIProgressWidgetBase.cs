/*
 * Base for progress widgets that draw no mesh and ignore raycasts; subclasses show CurrentValue by
 * overriding SetValueInstantly. SetValue jumps straight to a value and cancels any smooth move.
 * SetValueSmooth sets a constant rate, so Update reaches the target after TargetValueMoveTime
 * seconds of scaled time and then snaps exactly to it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UnityEngine.UI
{
    public class UIProgressWidgetBase : MaskableGraphic
    {
        [SerializeField] protected int m_segmentCount;
        [SerializeField] public float CurrentValue = 0.5f;
        [SerializeField] public float TargetValueMoveTime = 1f;
        public bool m_needUpdateValueVis;

        public int SegmentCount
        {
            get { return m_segmentCount; }
            set
            {
                // Changing the count re-applies the current value.
                if (m_segmentCount != value)
                {
                    m_segmentCount = value;
                    m_needUpdateValueVis = true;
                    SetValue(CurrentValue);
                }
            }
        }

        protected virtual void InitSelf()
        {
            SetValue(CurrentValue);
        }

        private bool m_isSmoothMoveNow = false;
        private float m_remainingTime = 0;
        private float m_moveDeltaSpeed = 1;
        protected float m_targetValue = 0;

        private void Update()
        {
            if (m_isSmoothMoveNow)
            {
                float deltaTime = Time.deltaTime;
                m_remainingTime -= deltaTime;

                float newValue = CurrentValue;

                if (m_remainingTime > 0)
                {
                    // Steps from CurrentValue, so this relies on the override writing newValue
                    // back to CurrentValue.
                    newValue += m_moveDeltaSpeed * deltaTime;
                }
                else
                {
                    newValue = m_targetValue;
                    m_isSmoothMoveNow = false;
                }

                SetValueInstantly(newValue);
            }
        }

        public virtual void SetValueSmooth(float in_newValue)
        {
            if (CurrentValue != in_newValue)
            {
                m_isSmoothMoveNow = true;
                m_targetValue = in_newValue;
                // Example: current 0.2, target 0.8 and time 1 give 0.6 per second, so after 0.25 s
                // the value is 0.35. A time of 0 gives an infinite rate, but the first Update
                // snaps to the target because the remaining time is not above 0.
                m_moveDeltaSpeed = (m_targetValue - CurrentValue) / TargetValueMoveTime;
                m_remainingTime = TargetValueMoveTime;
            }
        }

        public virtual void SetValue(float in_newValue)
        {
            m_isSmoothMoveNow = false;
            SetValueInstantly(in_newValue);
        }

        public virtual void SetValueInstantly(float in_newValue)
        {

        }

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
        }

        public override bool Raycast(Vector2 sp, Camera eventCamera)
        {
            return false;
        }
    }
}
