/*
 * Shared lifecycle for hit reactions. SetDamage initializes the subclass on first use, passes it
 * the hit and rewinds the amplitude animation. Update then advances that animation and calls
 * UpdateImpl each frame until AnimationCompliteEvent marks it complete. Disabling or Clear tears
 * it all down, so the next hit initializes again.
 */
using UnityEngine;

public abstract class UniversalDamageViewControllerBase : MonoBehaviour
{
    protected bool m_isInit;
    protected AnimationControllerEasingIn m_damageAmplitudeAnimation;
    protected abstract void OnDisableImpl();
    protected abstract void UpdateImpl();
    protected abstract void SetDamageImpl(Vector3 in_damageDirection, float in_damagePower, float in_normalizedHpLeft);
    protected abstract void TryInitImpl();
    protected abstract void OnDamageAnimationCompliteImpl();
    protected bool m_damageAnimationComplite = true;

    private void TryInit()
    {
        if (m_isInit)
            return;
        // Set before TryInitImpl runs; TryInitImpl must assign m_damageAmplitudeAnimation, because
        // the next line subscribes to it.
        m_isInit = true;

        TryInitImpl();
        m_damageAmplitudeAnimation.AnimationCompliteEvent += OnDamageAnimationComplite;
    }

    public void Clear()
    {
        OnDisable();
    }

    private void OnDisable()
    {
        if (m_isInit)
        {
            m_isInit = false;
            // Runs completion first so the subclass restores its visual state while its fields
            // still exist; OnDisableImpl clears them afterwards.
            OnDamageAnimationComplite();
            m_damageAmplitudeAnimation.AnimationCompliteEvent -= OnDamageAnimationComplite;
            m_damageAmplitudeAnimation = null;
            OnDisableImpl();
        }
    }

    void Update()
    {
        if (m_isInit && !m_damageAnimationComplite)
        {
            m_damageAmplitudeAnimation.Update();
            // Checked again because advancing the animation may raise the completion event.
            if (!m_damageAnimationComplite)
            {
                UpdateImpl();
            }
        }
    }

    public void SetDamage(Vector3 in_damageDirection,float in_damagePower, float in_normalizedHpLeft)
    {
        TryInit();

        if (!m_isInit)
            return;

        SetDamageImpl(in_damageDirection, in_damagePower, in_normalizedHpLeft);

        m_damageAnimationComplite = false;
        // Rewinding to 0 restarts the reaction, even when a hit lands mid-animation.
        m_damageAmplitudeAnimation.CurrentTime = 0f;
    }

    private void OnDamageAnimationComplite()
    {
        m_damageAnimationComplite = true;
        OnDamageAnimationCompliteImpl();
    }
}
