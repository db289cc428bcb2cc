/*
 * Animates a bullet flare while the component is enabled. Each frame, a coroutine job turns the
 * core group to face the main game camera. It scales the flare by one curve and fades its tint
 * alpha by another, both sampled at the time since the job started. Start values come once from
 * the flare's shared material and transform. The tint goes through a property block, so the shared
 * material is not changed. Disabling kills the job, and enabling starts a fresh one from time
 * zero.
 */
using UnityEngine;
using System.Collections;

public class SiegeCannonBulletAnimation : MonoBehaviour
{
    public Transform m_coreGroupTransform = null;
    public GameObject m_flareObj = null;

    public AnimationCurve FlareFadeCurve;
    public AnimationCurve FlareSizeCurve;
    private Job m_animationJob;
    private bool m_isInited = false;

    private Color m_flareColor;
    private Renderer m_renderer;
    private MaterialPropertyBlock m_MPB = null;

    private Transform m_flareTransform = null;
    private Vector3 m_startFlareScale;

    private void InitStartValues()
    {
        m_isInited = true;
        m_renderer = m_flareObj.GetComponent<Renderer>();
        // The original tint is kept so each frame multiplies its alpha anew instead of fading an
        // already faded value.
        m_flareColor = m_renderer.sharedMaterial.GetColor(ShaderPropertyIDHolder.TintColor);
        m_flareTransform = m_flareObj.transform;
        m_startFlareScale = m_flareTransform.localScale;

        m_MPB = new MaterialPropertyBlock();
    }

    void OnEnable()
    {
        // Without both curves no job starts and the flare keeps its current state.
        if(FlareFadeCurve != null
            && FlareSizeCurve != null)
        {
            if(!m_isInited)
                InitStartValues();

            m_animationJob = new Job(SiegeCunnonAnimationRoutine());
        }
    }

    void OnDisable()
    {
        if(m_animationJob != null
                && m_animationJob.running)
        {
            m_animationJob.kill();
        }
    }
    private IEnumerator SiegeCunnonAnimationRoutine()
    {
        float jobTime = 0f;
        float curvesXValue = 0f;

        float opacity = 0f;
        float scale = 0f;

        Color bufferColor;
        Vector3 newScale;

        while(true)
        {
            Camera camera = MonoSingleton<GameCamera>.get.viewControl.mainCamera;
            // Aims the core's forward axis toward the camera side and its up axis along the
            // camera's up, so it stays parallel to the screen.
            m_coreGroupTransform.LookAt(transform.position + camera.transform.rotation * Vector3.back, camera.transform.rotation * Vector3.up);

            // Both curves are sampled at the time since enable, so their key times define the
            // flare's timeline in seconds.
            jobTime += Time.smoothDeltaTime;

            curvesXValue = jobTime;

            scale = FlareSizeCurve.Evaluate(curvesXValue);
            newScale = m_startFlareScale * scale;
            m_flareTransform.localScale = newScale;

            opacity = FlareFadeCurve.Evaluate(curvesXValue);

            bufferColor = m_flareColor;
            // Only alpha is scaled: a base alpha of 0.8 and a curve value of 0.5 give 0.4.
            bufferColor.a *= opacity;
            
            m_MPB.SetColor(ShaderPropertyIDHolder.TintColor, bufferColor);
            m_renderer.SetPropertyBlock(m_MPB);

            yield return null;
        }
    }
}
