using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace PureGUI
{
    /// <summary>
    /// The layer that shows a still picture of the screen under the forms opened over it. Each
    /// capture is counted; the layer shows while any is held and goes when the last one is cleared,
    /// after its close animation when asked for one.
    /// </summary>
    [RequireComponent(typeof(Camera)), AddComponentMenu("")]
    [Serializable]
    public class PureCamera_Snapshot : MonoSingleton<PureCamera_Snapshot>
    {
        public float AnimationTime = 0.25f;

        /// <summary>
        /// Clicks are dropped while a capture or clear animation runs.
        /// </summary>
        public static bool IsAnimating { get; private set; }

        public Action<bool> OnScreenshotCaptureOrClearCallback;
        public Action<bool> OnScreenshotStartOpenEndCloseAnimationCallback;

        private RenderTexture m_renderTexture;
        private bool m_animationAllowance = true;
        private readonly HashSet<PureForm> m_formsOverSnapshot = new HashSet<PureForm>();

        public int Counter { get; private set; }

        public bool AlowScreenshot
        {
            get { return m_animationAllowance; }
        }

        public void EnableAnimationAllowance()
        {
            m_animationAllowance = true;
        }

        public void DisableAnimationAllowance()
        {
            m_animationAllowance = false;
        }

        public bool ScreenshotIsActive()
        {
            return Counter > 0;
        }

        public RenderTexture GetRenderTexture()
        {
            return m_renderTexture;
        }

        public void PrepareScreenForDifferedScreen()
        {
            if (m_renderTexture == null)
            {
                m_renderTexture = new RenderTexture(Screen.width, Screen.height, 24);
            }
            if (!m_renderTexture.IsCreated())
            {
                m_renderTexture.Create();
            }
        }

        public void TryRestoreSnapshotTextureAfterLostDevice()
        {
            PrepareScreenForDifferedScreen();
        }

        public void CaptureScreen(bool in_animate)
        {
            Counter++;
            if (Counter > 1)
            {
                return;
            }
            PrepareScreenForDifferedScreen();
            GetComponent<Camera>().enabled = true;
            if (OnScreenshotCaptureOrClearCallback != null) OnScreenshotCaptureOrClearCallback(true);
            if (in_animate)
            {
                StartCoroutine(AnimationRoutine(true));
            }
        }

        public void ClearScreenShot(bool in_animate)
        {
            if (Counter == 0)
            {
                return;
            }
            Counter--;
            if (Counter > 0)
            {
                return;
            }
            if (OnScreenshotCaptureOrClearCallback != null) OnScreenshotCaptureOrClearCallback(false);
            if (in_animate && gameObject.activeInHierarchy)
            {
                StartCoroutine(AnimationRoutine(false));
            }
            else
            {
                HideSnapshot();
            }
        }

        private IEnumerator AnimationRoutine(bool in_isCapture)
        {
            IsAnimating = true;
            if (in_isCapture && OnScreenshotStartOpenEndCloseAnimationCallback != null)
            {
                OnScreenshotStartOpenEndCloseAnimationCallback(true);
            }
            yield return new WaitForSeconds(AnimationTime);
            IsAnimating = false;
            // A capture made while the close animation ran keeps the layer.
            if (!in_isCapture && Counter == 0)
            {
                HideSnapshot();
            }
        }

        private void HideSnapshot()
        {
            GetComponent<Camera>().enabled = false;
            if (m_renderTexture != null)
            {
                m_renderTexture.Release();
            }
            if (OnScreenshotStartOpenEndCloseAnimationCallback != null) OnScreenshotStartOpenEndCloseAnimationCallback(false);
        }

        /// <summary>
        /// Keeps the forms opened over the snapshot; a form is counted once however often it is
        /// told of.
        /// </summary>
        public void NotifySnapshotOnOpenedForm(PureForm in_form)
        {
            m_formsOverSnapshot.Add(in_form);
        }

        public void NotifySnapshotOnCloseForm(PureForm in_form)
        {
            m_formsOverSnapshot.Remove(in_form);
        }
    }
}
