/*
 * Manages one pooled selection effect for an asteroid. TurnOnSelectEffect spawns the effect on
 * first use, snapping its height to the map's selection plane when the scene render manager is up,
 * and then updates its type. A switch between enemy and non-enemy first fades the effect out, and
 * the new type is applied when the fade-out event arrives. TurnOffSelectEffect starts a fade-out,
 * and when it completes the object goes back to the pool and the handler is unsubscribed.
 */
using UnityEngine;

public class SelectAsteroidHelper
{
    private const string SELECT_EFFECT_NAME = "gm_asteroidSelect";

    GameObject _selectEffect;
    SelectAsteroidViewController _selectEffectController;
    
    /// <summary>
    /// Holds the last enemy and size state, which are also the values reapplied after a fade-out
    /// that was only a state change.
    /// </summary>
    bool _oldIsEnemy;
    bool _oldIsBigAsteroid;
    /// <summary>
    /// True while a fade-out for an enemy switch is running. It tells the fade-out handler to show
    /// the effect again instead of releasing it.
    /// </summary>
    bool _needChangeStateOnly;

    public void TurnOnSelectEffect(bool isBigAsteroid, bool isEnemy, Vector3 position, string layer)
    {
        if (_selectEffect == null)
        {
            if (SubsystemMgrBase<SceneRenderMgr>.Initialized)
            {
                GlobalMapEnvViewController mapController = SceneRenderMgr.instance.GetGlobalMapEnvViewController();
                if (mapController != null)
                {
                    // Only y is replaced; x and z come from the caller.
                    position.y = (float)(mapController.GetSelectXZPlaneYPositionImpl());
                }
            }

            _selectEffect = ObjectsPool.instance.request_obj_instance(SELECT_EFFECT_NAME, "1", position, Quaternion.identity, ObjectPrefabType.Effect);
            // If the pool returns nothing, no state is kept and the next call tries again.
            if (_selectEffect == null)
            {
                return;
            }
            FormUtility.SetLayer(LayerMask.NameToLayer(layer), _selectEffect);
            _selectEffectController = _selectEffect.GetComponent<SelectAsteroidViewController>();
            _selectEffectController.ResetOnStart();
            // CleanupSelectEffect removes this subscription again before the instance goes back to
            // the pool.
            _selectEffectController.AnimationFadeoutCompliteEvent += OnSelectEffectAnimationFadeoutComplite;

            _oldIsEnemy = isEnemy;
            _oldIsBigAsteroid = isBigAsteroid;
        }

        if (_selectEffectController != null)
        {
            // Only a change of the enemy flag takes the fade-out path; a size change alone is
            // applied at once. Right after spawning, the old values equal the new ones, so the
            // effect is shown directly.
            if (_oldIsEnemy != isEnemy)
            {
                _oldIsBigAsteroid = isBigAsteroid;
                _oldIsEnemy = isEnemy;
                _needChangeStateOnly = true;
                _selectEffectController.SetStates(false);
            }
            else
            {
                _selectEffectController.SetStates(true);
                _selectEffectController.SetType(isBigAsteroid, isEnemy);
            }
        }
    }

    public void TurnOffSelectEffect()
    {
        if (_selectEffectController != null)
        {
            // This does not release the effect right away; release happens in the fade-out
            // handler.
            _selectEffectController.SetStates(false);
        }
    }
    
    void OnSelectEffectAnimationFadeoutComplite()
    {
        if (_needChangeStateOnly)
        {
            _needChangeStateOnly = false;
            _selectEffectController.SetStates(true);
            _selectEffectController.SetType(_oldIsBigAsteroid, _oldIsEnemy);
        }
        else
        {
            // A plain fade-out returns the effect to the pool.
            CleanupSelectEffect();
        }
    }

    void CleanupSelectEffect()
    {
        if (_selectEffect != null)
        {
            ObjectsPool.instance.disable_obj(_selectEffect, SELECT_EFFECT_NAME, "1", ObjectPrefabType.Effect, false);
        }
        // This runs only from the controller's own event, so the controller is set here.
        _selectEffectController.AnimationFadeoutCompliteEvent -= OnSelectEffectAnimationFadeoutComplite;
        _selectEffect = null;
        _selectEffectController = null;
        // With the references cleared, the next TurnOnSelectEffect requests a fresh instance from
        // the pool.
        _needChangeStateOnly = false;
    }
}
