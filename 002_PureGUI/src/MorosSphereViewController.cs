/*
 * Points and stretches a bullet-direction transform at the attacker's target, fires an explosion
 * animator trigger on destroy, and pre-advances two particle systems on setup. The trigger's hash
 * is computed on the first enable and stored in static fields shared by all instances.
 * m_animationIsValid tracks the enabled state so that PlayExplosion does nothing while the
 * component is disabled.
 */
using UnityEngine;

public class MorosSphereViewController : EffectsControllerBase
{
    public Animator AttackFXAnimator;
    public Transform BulletDirectionTransform;
    public float ReferenceDistanceToTarget;
    public Transform TargetTransform;
    private const string PLAY_EXPLOSION_TRG_NAME = "StartExplosion";

    /// <summary>
    /// Static, so the hash is computed once for every instance.
    /// </summary>
    private static bool s_animationParamIsInit = false;
    private static int s_playExplosionTrgID;

    private bool m_animationIsValid;
    private Vector3 m_targetPosition;
    public ParticleSystem P1;
    public ParticleSystem P2;
    public float OffcetTime;

    private void OnEnable()
    {
        if (this.m_animationIsValid == false)
        {
            this.m_animationIsValid = true;

            if (s_animationParamIsInit == false)
            {
                s_animationParamIsInit = true;
                s_playExplosionTrgID = Animator.StringToHash(MorosSphereViewController.PLAY_EXPLOSION_TRG_NAME);
            }
        }
    }

    private void OnDisable()
    {
        this.m_animationIsValid = false;
    }

    private void PlayExplosion()
    {
        if (this.m_animationIsValid == false)
        {
            return;
        }

        // Clearing any pending trigger before setting it means the explosion fires once.
        this.AttackFXAnimator.ResetTrigger(s_playExplosionTrgID);
        this.AttackFXAnimator.SetTrigger(s_playExplosionTrgID);
    }

    public override void OnDestroyImpl()
    {
        this.PlayExplosion();
    }

    public override void OnTargetChangeImpl(AttackerBattleMapObject in_attacker)
    {
        if (in_attacker == null)
        {
            return;
        }
        if (in_attacker.Target == null || in_attacker.Target.GameObject == null)
        {
            return;
        }

        var startPos = this.BulletDirectionTransform.position;
        var targetPos = in_attacker.Target.GameObject.transform.position;
        float distance = (targetPos - startPos).magnitude;
        // Stretch factor relative to the authored length; with ReferenceDistanceToTarget 10 and a
        // distance of 25, the z scale becomes 2.5.
        float additionalStrechYScale = distance / this.ReferenceDistanceToTarget;
        // LookAt aims local z at the target, so the z stretch below runs along the line to it.
        this.BulletDirectionTransform.LookAt(targetPos);
        this.BulletDirectionTransform.localScale = new Vector3(1, 1, additionalStrechYScale);
    }

    public override void OnGUISetupImpl(MapObject in_logicMapObject)
    {
        // Restarts each system and advances it by OffcetTime, so it appears already partway
        // through.
        P1.Simulate(OffcetTime, false, true);
        P2.Simulate(OffcetTime, false, true);
    }
}
