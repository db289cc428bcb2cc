/*
 * Drives a turret view's tower and glow animators and the two pooled ray effects it fires.
 * OnEnable snaps the tower to its closed pose, resets the glow and requests both rays from
 * ObjectsPool; OnDisable hands them back. SetState either plays the open or close clip from its
 * start, or jumps to its end and freezes it; in the second case Update finishes the freeze on a
 * later frame. The overridden effect hooks restart the shot ray on each damage effect and show or
 * hide the marker ray while a continuous attack runs.
 */
using UnityEngine;

public class DevastatorViewController : EffectsControllerBase
{
    private const string TOWER_OPEN_STATE_NAME = "devast_tower_open";
    private const string TOWER_CLOSE_STATE_NAME = "devast_tower_close";

    private const string RAY_PREFAB_NAME = "devastator_shot_from_tower";
    private const string MARKER_RAY_PREFAB_NAME = "devastator_white_ray";

    private const string GLOW_LOOP_STATE_NAME = "devast_charge_glow_start";
    private const string GLOW_HIDE_STATE_NAME = "devast_charge_glow_hide";

    public Animator TowerAnimator;
    /// <summary>
    /// Last requested tower state. The smooth path of SetState returns early when it already
    /// matches.
    /// </summary>
    private bool m_currentStateIsOpen = false;

    //Need to remove bug with first frame react
    private bool m_needWaitForNextUpdate = false;

    GameObject _shotRay;
    GameObject _markerRay;


    //glow
    public Animator GlowAnimator;
    private bool m_currentStateIsCharge;

    public void OnEnable()
    {
        //set builded
        SetState(false, false);

        //need to set new state for animation change
        bool last = m_currentStateIsCharge;
        // Trace: on first enable the flag is false, so it becomes true and
        // SetStateForCharge(false) sees a change and plays the hide state. If the flag was already
        // true, the call returns early and no glow state is played.
        m_currentStateIsCharge = true;
        this.SetStateForCharge(last);

        RequestRay();

    }

    public void OnDisable()
    {
        ClearRay();

        // Restores the glow object that OnGUISetupImpl deactivates.
        this.GlowAnimator.gameObject.SetActive(true);
    }


    public void Update()
    {
        // Set only by the instant path of SetState, which leaves the animator enabled at speed 0
        // on the clip's last frame. Here it is disabled and its speed is put back to 1.
        if (m_needWaitForNextUpdate)
        {
            this.TowerAnimator.enabled = false;
            this.TowerAnimator.speed = 1f;
            this.m_needWaitForNextUpdate = false;
        }
    }

    public void SetState(bool in_setupStateIsOpen, bool in_smooth)
    {
        string in_animState = in_setupStateIsOpen ? TOWER_OPEN_STATE_NAME : TOWER_CLOSE_STATE_NAME;

        if (in_smooth)
        {
            // An already reached state is skipped, so repeated calls do not restart the clip.
            if (m_currentStateIsOpen == in_setupStateIsOpen) return;

            m_currentStateIsOpen = in_setupStateIsOpen;

            this.TowerAnimator.enabled = true;
            // Normalized time 0 starts the clip from its beginning, and StopEventFromAnimation
            // disables the animator at its end.
            this.TowerAnimator.Play(in_animState, 0, 0f);
            this.TowerAnimator.speed = 1f;
            this.m_needWaitForNextUpdate = false;
        }
        else
        {
            this.TowerAnimator.enabled = true;
            // Normalized time 1 jumps to the last frame, and speed 0 holds it there until Update
            // disables the animator.
            this.TowerAnimator.Play(in_animState, 0, 1f);

            this.TowerAnimator.speed = 0f;

            this.m_needWaitForNextUpdate = true;

            m_currentStateIsOpen = in_setupStateIsOpen;
        }


    }

    //fired by animation event on the final anim
    public void StopEventFromAnimation()
    {
        this.TowerAnimator.enabled = false;
    }

    //pool handling
    private void RequestRay()
    {
        // Both rays spawn at the tower position and stay inactive. The pool may return null, so
        // every later use checks the field first.
        _shotRay = ObjectsPool.instance.request_obj_instance( RAY_PREFAB_NAME, "1", this.transform.position, Quaternion.identity, ObjectPrefabType.Effect );
        //set state    
        if (_shotRay != null)
        {
            _shotRay.SetActive(false);
        }

        _markerRay = ObjectsPool.instance.request_obj_instance(MARKER_RAY_PREFAB_NAME, "1", this.transform.position, Quaternion.identity, ObjectPrefabType.Effect);
        //set state    
        if (_markerRay != null)
        {
            _markerRay.SetActive( false );
        }
    }

    private void ClearRay()
    {
        if (_shotRay != null)
        {
            //hide
            ObjectsPool.instance.disable_obj(_shotRay, RAY_PREFAB_NAME, "1", ObjectPrefabType.Effect, false);
            // Nulling the field makes a repeated ClearRay or a later fire do nothing until
            // RequestRay runs again.
            _shotRay = null;
        }

        if (_markerRay != null)
        {
            //hide
            ObjectsPool.instance.disable_obj(_markerRay, MARKER_RAY_PREFAB_NAME, "1", ObjectPrefabType.Effect, false);
            _markerRay = null;
        }
    }

    private void PlayRayFire()
    {
        if (_shotRay != null)
        {
            // Deactivating and then reactivating re-runs the effect's enable logic, so each shot
            // replays even if the previous one is still visible.
            _shotRay.SetActive(false);
            _shotRay.SetActive(true);
        }

    }

    //effect shoot
    public override void OnInstantiateDamageEffectImpl()
    {
        PlayRayFire();
    }

    

    public override void StartAttackContinuousffectsImpl()
    {
        if (_markerRay != null)
        {
            // The marker ray stays visible for the whole continuous attack, until
            // StopAttackContinuousffectsImpl hides it.
            _markerRay.SetActive( true );
        }
    }

    public override void StopAttackContinuousffectsImpl()
    {
        if (_markerRay != null)
        {
            _markerRay.SetActive( false );
        }
    }

    
    //glow
    public void SetStateForCharge(bool in_setupStateIsCharge)
    {
        string in_animState = in_setupStateIsCharge ? GLOW_LOOP_STATE_NAME : GLOW_HIDE_STATE_NAME;

        // An unchanged state returns early, so the glow clip is not restarted from time 0.
        if (m_currentStateIsCharge == in_setupStateIsCharge) return;
        

        m_currentStateIsCharge = in_setupStateIsCharge;

        this.GlowAnimator.Play(in_animState, 0, 0f);
    }

    public override void OnGUISetupImpl(MapObject in_logicMapObject)
    {
        this.GlowAnimator.gameObject.SetActive(false);
    }
}
