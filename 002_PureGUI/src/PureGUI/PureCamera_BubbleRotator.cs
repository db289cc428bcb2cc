/*
 * Positions registered speech-bubble GUI objects over world points seen by the game camera. Each
 * frame PureCamera locks the rotator, and the game camera code unlocks it. Once the required
 * unlocks have arrived, every bubble is projected to screen space, converted to GUI coordinates
 * with the shared screen size and AspectDPI, and optionally scaled by distance. Every tenth
 * update, bubbles in front of the camera are sorted and spread over a fixed Z range so their draw
 * order follows the sort.
 */
using UnityEngine;
using System.Collections.Generic;

namespace PureGUI
{
    public class PureCamera_BubbleRotator
    {
        /// <summary>
        /// Hash set: adding a bubble twice has no effect, and iteration order is not defined.
        /// </summary>
        private HashSet<BubblesRotation> m_bubbleRotationSet = new HashSet<BubblesRotation>();

        /// <summary>
        /// Auto-scaled bubbles shrink linearly from 1 to 0.35 across the camera height range.
        /// </summary>
        private const float MIN_SCALE = 0.35f;
        private const float MAX_SCALE = 1f;

        /// <summary>
        /// Sorted bubbles get Z values from 900 upward, spread evenly over 90 units.
        /// </summary>
        private const float START_DEPTH = 990f;
        private const float END_DEPTH = 900f;
        private const int SORT_EVERY_N_FRAME = 10;

        private bool m_isInited = false;
        private float m_heightInterval = 0f;
        /// <summary>
        /// Filled from the game camera's height positions on the first transform update.
        /// </summary>
        private float m_minHeight = float.MinValue;
        private float m_maxHeight = float.MinValue;
        private Camera m_currentGameCamera;

        /// <summary>
        /// Both flags are cleared by LockAllUpdate each frame; the unlock methods set them and
        /// retry the update.
        /// </summary>
        private bool m_GameCameraLateUpdateComplite = true;
        private bool m_CameraViewControlLateUpdateComplite = true;
        /// <summary>
        /// When false, only the game camera unlock is needed before bubbles are moved.
        /// </summary>
        private bool m_needCheckCameraViewControl = true;

        public PureCamera_BubbleRotator()
        {

        }

        public void UnlockGameCameraLateUpdate()
        {
            m_GameCameraLateUpdateComplite = true;
            TryUpdateBubbleTransform();
        }

        public void UnlockCameraViewControlLateUpdate()
        {
            m_CameraViewControlLateUpdateComplite = true;
            TryUpdateBubbleTransform();
        }

        public bool NeedCheckCameraViewControl
        {
            set { m_needCheckCameraViewControl = value; }
        }

        /// <summary>
        /// Called by PureCamera.Update every frame, so bubbles are placed only after this frame's
        /// game camera late update.
        /// </summary>
        public void LockAllUpdate()
        {
            m_GameCameraLateUpdateComplite = false;
            m_CameraViewControlLateUpdateComplite = false;
        }

        public void AddBubble(BubblesRotation in_bubbleRotation)
        {
            m_bubbleRotationSet.Add(in_bubbleRotation);
        }

        public void RemoveBubble(BubblesRotation in_bubbleRotation)
        {
            m_bubbleRotationSet.Remove(in_bubbleRotation);
        }

        public void Clear()
        {
            m_bubbleRotationSet.Clear();
        }

        /// <summary>
        /// Starts at the sort interval, so the first update sorts; after that a sort happens on
        /// every tenth update.
        /// </summary>
        private int currentFrame = SORT_EVERY_N_FRAME;

        /// <summary>
        /// Does nothing until the game camera flag is set and, if required, the view control flag
        /// too. Whichever unlock arrives second performs the update, and unlocks repeated within a
        /// frame update again.
        /// </summary>
        public void TryUpdateBubbleTransform()
        {
            if (m_GameCameraLateUpdateComplite)
            {
                if (m_needCheckCameraViewControl && !m_CameraViewControlLateUpdateComplite)
                {
                    return;
                }

                if (!m_isInited)
                {
                    m_isInited = true;
                    // The game camera and the first and last height positions are read once and
                    // cached for the rotator's lifetime.
                    m_currentGameCamera = GameCamera.get.viewControl.mainCamera;
                    m_minHeight = GameCamera.get.heightControl.positions[0].y;
                    m_maxHeight = GameCamera.get.heightControl.positions[GameCamera.get.heightControl.positions.Length - 1].y;
                    m_heightInterval = m_maxHeight - m_minHeight;
                }

                Vector3 wrldpos = Vector3.zero;
                Vector3 posres = Vector3.zero;
                Vector3 tmpScale = Vector3.one;

                float halfWidth = PureCamera.Instance.ScreenWidth / 2;
                float halfHeigth = PureCamera.Instance.ScreenHeight / 2;
                float ADPI = PureCamera.Instance.AspectDPI;

                List<BubblesRotation> resortementList = new List<BubblesRotation>(m_bubbleRotationSet.Count);

                foreach (BubblesRotation item in m_bubbleRotationSet)
                {
                    if (item.ParentExist)
                    {
                        wrldpos = item.obj_transform.position;
                    }
                    else
                    {
                        wrldpos = item.no_obj_transform_position;
                    }

                    // The bubble offset is added in world space before projection; z is the
                    // distance in front of the game camera.
                    Vector3 offsetPos = m_currentGameCamera.WorldToScreenPoint(wrldpos + item.bubble_offset);

                    // Points behind or at the camera are pushed to Z -1000 and left out of the
                    // depth sort.
                    if (offsetPos.z <= 0)
                    {
                        item.Obj.Transform.Z = -1000;
                        item.Obj.Transform.UpdateTransform();
                        continue;
                    }

                    if (item.AutoScaling)
                    {
                        // Example: heights 10 to 50 and a distance of 30 give x = 0.5, so scale =
                        // 1 − 0.35 × 0.5 = 0.825, kept within 0.35–1.
                        float x = (offsetPos.z - m_minHeight) / m_heightInterval;
                        float s = 1 - MIN_SCALE * x;
                        s = Mathf.Clamp(s, MIN_SCALE, MAX_SCALE);

                        tmpScale.x = s;
                        tmpScale.y = s;
                        tmpScale.z = 1;

                        item.Obj.transform.localScale = tmpScale;
                    }

                    // Screen pixels become GUI units centred on the screen with Y flipped; on a
                    // 1280×720 screen the point (640, 360) maps to (0, 0).
                    posres.x = (offsetPos.x - halfWidth) * ADPI;
                    posres.y = (halfHeigth - offsetPos.y) * ADPI;

                    item.Obj.Transform.PositionXY = posres;

                    // On non-sort updates a bubble keeps its previous Z and only its XY changes.
                    if (currentFrame < SORT_EVERY_N_FRAME)
                    {
                        item.Obj.Transform.UpdateTransform();
                        continue;
                    }

                    item.DistanceToCamera = offsetPos.z;
                    resortementList.Add(item);
                }

                if (currentFrame >= SORT_EVERY_N_FRAME)
                {
                    currentFrame = 0;

                    // The order comes from BubblesRotation's own comparison, using the
                    // DistanceToCamera set just above.
                    resortementList.Sort();

                    float count = resortementList.Count;
                    // Example: three bubbles give a step of 30, so depths 900, 930 and 960 in
                    // sorted order.
                    float stepDepth = (START_DEPTH - END_DEPTH) / count;

                    float currentDepth = END_DEPTH;

                    for (int i = 0; i < count; i++)
                    {
                        PureTransform transform = resortementList[i].Obj.Transform;
                        transform.Z = currentDepth;
                        transform.UpdateTransform();

                        currentDepth += stepDepth;
                    }
                }

                currentFrame++;
            }
        }
    }
}
