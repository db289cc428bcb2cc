/*
 * Attaches a pooled effect to this object. On the first enable after creation or after
 * OnReturnToPool, it requests the effect by code at its own pose and parents it here. It can copy
 * its layer to the effect's children. It hands the target transforms to the effect's
 * BasicEffectGetterBase and adds an unscaled-time particle controller if asked. It then notifies
 * EffectController. OnReturnToPool gives the effect back to the pool and re-arms this setup.
 */
using UnityEngine;

[ExecuteInEditMode]
public class BasicEffectSetter : MonoBehaviour
{
    public string EffectCode;
    public Transform[] EffectTransform;
    public Transform ParticleRoot;
    public EffectsControllerBase EffectController;
    public bool UnscaledDeltaTime = false;
    public bool ParentLayer = false;

    void OnEnable()
    {
        // Re-enabling does not request a second effect until OnReturnToPool clears the flag.
        if(_inited == false)
        {
            _effect = ObjectsPool.instance.request_basic_effect_instance(EffectCode, transform.position, transform.rotation);
            if (_effect != null)
            {
                _effect.transform.parent = this.transform;

                if (ParentLayer)
                {
                    foreach (Transform t in _effect.transform.Childrens())
                    {
                        t.gameObject.layer = transform.gameObject.layer;
                    }
                }
                
                // The getter is configured only when target transforms are set, because its
                // initialisation indexes into them.
                if (EffectTransform.Length > 0)
                {
                    var effectInstance = _effect.GetComponent<BasicEffectGetterBase>();
                    if(effectInstance != null)
                    {
                        effectInstance.SetTransformInstance(ParticleRoot, EffectTransform);
                    }
                }

                // The controller is added only if the effect does not already carry one, which
                // avoids duplicates on reused pool instances.
                if(UnscaledDeltaTime == true && _effect.GetComponent<UnscaledTimeParticleController>() == null)
                {
                    _effect.AddComponent<UnscaledTimeParticleController>();
                }
            }

            // The controller is notified even if the pool returned no effect.
            if(EffectController != null)
            {
                EffectController.OnChildEffectInitImpl();
            }
            _inited = true;
        }
    }

    public void OnReturnToPool()
    {
        if (_effect != null)
        {
            ObjectsPool.instance.disable_basic_effect(_effect, EffectCode);
        }
        // Clearing the flag makes the next OnEnable request a fresh effect.
        ResetInited();
    }

    private void ResetInited()
    {
        _inited = false;
    }

    private GameObject _effect;
    private bool _inited;
}
