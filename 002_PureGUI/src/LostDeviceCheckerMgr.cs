/*
 * Detects a lost graphics device by keeping a tiny render texture and checking, once per step of a
 * background routine, whether it is still created. When the check fails, the next pass recreates
 * the texture, clears badge render textures and calls RestoreAfterLostDevice. A call to
 * MarkWhatCouldBeLostDevice instead makes the next pass clear badge textures and call
 * RestoreAfterMarkedCouldBeLostDevice. Start must run first, since marks are ignored until
 * Initialized is set, and ShutDown stops the routine and frees the texture.
 */
using System;
using UnityEngine;
using System.Collections;

public class LostDeviceCheckerMgr : SubsystemMgrBase<LostDeviceCheckerMgr>
{
    private const int DepthBuffer = 0;

    /// <summary>
    /// The checker texture is 32 by 32 pixels with no depth buffer.
    /// </summary>
    private const int RTT_SIZE = 32;

    private Job m_lostDeviceCheckerMgrRoutineJob;

    private RenderTexture m_checkerRenderTexture;

    public Action RestoreAfterLostDevice;
    public Action RestoreAfterMarkedCouldBeLostDevice;
    /// <summary>
    /// Another name for RestoreAfterMarkedCouldBeLostDevice; both read and write the same delegate.
    /// </summary>
    public Action CheckValidResourcesAfterPause { get { return RestoreAfterMarkedCouldBeLostDevice; } set { RestoreAfterMarkedCouldBeLostDevice = value; } }

    public void Start()
    {
        Initialized = true;
        CreateOrRestoreCheckerRTTexture(true);
        m_lostDeviceCheckerMgrRoutineJob = Job.make(LostDeviceCheckerMgrRoutine());
    }

    public void ShutDown()
    {
        Initialized = false;
        ReleaseLostDeviceCheckerMgrRoutineJob();
        ReleaseCheckerRenderTexture();
    }

    private void ReleaseLostDeviceCheckerMgrRoutineJob()
    {
        if (m_lostDeviceCheckerMgrRoutineJob != null)
        {
            m_lostDeviceCheckerMgrRoutineJob.kill();
            m_lostDeviceCheckerMgrRoutineJob = null;
        }
    }

    private void ReleaseCheckerRenderTexture()
    {
        if (m_checkerRenderTexture != null)
        {
            m_checkerRenderTexture.Release();
            UnityEngine.Object.Destroy(m_checkerRenderTexture);
            m_checkerRenderTexture = null;
        }
    }

    #region API Functions

    private bool _couldBeLostDevice = false;

    public void MarkWhatCouldBeLostDevice()
    {
        if (Initialized)
            _couldBeLostDevice = true;
    }

    #endregion

    private IEnumerator LostDeviceCheckerMgrRoutine()
    {
        bool lostDeviceCaptured = false;

        while (true)
        {
            if (_couldBeLostDevice || lostDeviceCaptured)
            {
                // Recreates the texture only when it was found lost, so the next check sees a
                // fresh one; a mark on its own leaves the texture as it is.
                CreateOrRestoreCheckerRTTexture(lostDeviceCaptured);

                BadgeWidgetHelper.ClearRTTTextures();

                if (lostDeviceCaptured && RestoreAfterLostDevice != null)
                {
                    zalleZo.Debug(this, "LostDeviceCheckerMgrRoutine -> called RestoreAfterLostDevice");
                    RestoreAfterLostDevice();

                }

                if (_couldBeLostDevice && RestoreAfterMarkedCouldBeLostDevice != null)
                {
                    zalleZo.Debug(this, "LostDeviceCheckerMgrRoutine -> called CheckValidResourcesAfterPause");
                    RestoreAfterMarkedCouldBeLostDevice();
                }

                // Cleared here, so each mark triggers exactly one pass of callbacks.
                _couldBeLostDevice = false;
            }

            yield return null;

            // The check runs after the yield, so it looks at the texture one step after it was
            // created or restored.
            lostDeviceCaptured = !RenderTextureIsCreated();

            if (lostDeviceCaptured)
            {
                zalleZo.Debug(this, "Lost Device Captured");
            }
        }
    }

    private bool RenderTextureIsCreated()
    {
        return m_checkerRenderTexture != null && m_checkerRenderTexture.IsCreated();
    }

    private void CreateOrRestoreCheckerRTTexture(bool recreateRenderTexture)
    {
        if (recreateRenderTexture)
        {
            ReleaseCheckerRenderTexture();

            m_checkerRenderTexture = new RenderTexture(RTT_SIZE, RTT_SIZE, DepthBuffer, RenderTextureFormat.Default);
            m_checkerRenderTexture.Create();


            if (m_checkerRenderTexture != null && m_checkerRenderTexture.IsCreated())
            {
                Debug.LogWarning("m_checkerRenderTexture  IS CREATED");
            }
            else
            {
                Debug.LogWarning("m_checkerRenderTexture  IS  NOT CREATED");
            }
        }
    }

}
