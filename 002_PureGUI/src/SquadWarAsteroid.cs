/*
 * Represents one asteroid on the squad war map: a pooled 3D object with a pooled floating bubble,
 * built from a squad war member record that may be null. The constructor builds everything through
 * Instantiate. RefreshData swaps the member record, Select and Deselect drive the selection effect
 * and the bubble's action list, and Destroy returns both objects to the pool. Clicks on the bubble
 * and touches on the asteroid's collider are forwarded as callbacks that pass this asteroid, so
 * one handler can serve every asteroid. Whether the asteroid is the player's own, an enemy's or an
 * ally's decides which actions are offered.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SquadWarAsteroid
{
    /// <summary>
    /// Fields must be assigned before Instantiate, which reads the member record, code and
    /// position.
    /// </summary>
    public SquadWarAsteroid(SyncData.SquadWarMember asteroidMemberData, string asteroidCode, bool enemy, Vector3 position)
    {
        _asteroidMemberData = asteroidMemberData;
        _isEnemy = enemy;
        _asteroidCode = asteroidCode;
        _position = position;

        Instantiate();
    }

    private bool _isEnemy;

    public bool IsEnemy
    {
        get { return _isEnemy; }
    }

    private SyncData.SquadWarMember _asteroidMemberData;

    public SyncData.SquadWarMember AsteroidMemberData
    {
        get { return _asteroidMemberData; }
        set { _asteroidMemberData = value; }
    }

    /// <summary>
    /// True only when a member record exists and its uid equals the current user's
    /// uniqueIdentifier; it is checked before IsEnemy when actions are chosen.
    /// </summary>
    public bool IsOur
    {
        get
        {
            if (_asteroidMemberData == null)
            {
                return false;
            }

            return _asteroidMemberData.uid == UserInfo.get.uniqueIdentifier;
        }
    }

    private string _asteroidCode = string.Empty;
    public string AsteroidCode
    {
        get { return _asteroidCode; }
    }

    private Vector3 _position = Vector3.zero;
    public Vector3 Position
    {
        get { return _position; }
    }

    /// <summary>
    /// Only the bubble is updated here: the building model and damage effect are not rebuilt, and
    /// the action list changes only on the next RefreshAvailableActionsAndBubble.
    /// </summary>
    public void RefreshData(SyncData.SquadWarMember asteroidData)
    {
        _asteroidMemberData = asteroidData;
        UpdateBubble();
    }

    private GameObject _asteroidObj;
    public GameObject AsteroidObj
    {
        get { return _asteroidObj; }
    }

    private void Instantiate()
    {
        // Seeding the global UnityEngine.Random with the member uid's hash gives the same member
        // the same rotation each time the map is built; without a record the seed is itself random
        // in 0..99.
        int rndSeed = _asteroidMemberData != null ? _asteroidMemberData.uid.GetHashCode() : UnityEngine.Random.Range(0, 100);

        UnityEngine.Random.seed = rndSeed;

        Quaternion rotation = UnityEngine.Random.rotation;
        // Zeroing x and z keeps only the y and w parts, so the asteroid is turned about its
        // vertical axis only.
        rotation.x = 0f;
        rotation.z = 0f;

        // The asteroid comes from the object pool keyed by its code; Destroy gives it back with
        // the same code and an empty variant.
        _asteroidObj = ObjectsPool.instance.request_obj_instance(_asteroidCode, string.Empty, _position, rotation, ObjectPrefabType.Asteroid);

        // Order matters: the touch subscription, the bubble and the effects controller all read
        // _asteroidObj, and UpdateAsteroidObjects needs EffectsController already set.
        SubscribeToTouch();
        InstantiateBubble();

        InitEffectsController();
        UpdateAsteroidObjects(false);
    }

    public EffectsControllerBase EffectsController;
    protected void InitEffectsController()
    {
        if (_asteroidObj == null || EffectsController != null)
        {
            return;
        }

        EffectsController = _asteroidObj.GetComponent<EffectsControllerBase>();
    }

    /// <summary>
    /// Does nothing unless the effects controller is an AsteroidViewController. forceDelete goes to
    /// CheckBuildingItem; Destroy passes true.
    /// </summary>
    void UpdateAsteroidObjects(bool forceDelete = false)
    {
        AsteroidViewController asteroidView = EffectsController as AsteroidViewController;

        if (asteroidView != null)
        {
            asteroidView.SwitchWireframeObject(false);

            if (string.IsNullOrEmpty(_asteroidBuildingPrefabCode))
            {
                // The building code is worked out once and cached, so a later member record with
                // another command center does not change it.
                _asteroidBuildingPrefabCode = GetAsteroidBuildingCode();
            }

            asteroidView.CheckBuildingItem(forceDelete, AsteroidViewController.AsteroidObjectType_ENUM.PLAYER_BUILDING, _asteroidBuildingPrefabCode);

            if (_asteroidMemberData != null && _asteroidMemberData.defence_status > 0)
            {
                // Damage scales with defence_status: 1 gives 0.2 and 5 gives 1.0. A missing record
                // or a status of 0 or less removes the effect instead.
                float damage = _asteroidMemberData.defence_status/ 5f;
                asteroidView.SetDamageEffect(_asteroidBuildingPrefabCode, damage);
            }
            else
            {
                asteroidView.ReleaseDamageEffect();
            }
        }
    }

    private string _asteroidBuildingPrefabCode = string.Empty;
    private string GetAsteroidBuildingCode()
    {
        if(_asteroidMemberData == null)
        {
            return 40101.ToString();
        }

        return _asteroidMemberData.GetCommandCenterCode();
    }

    private GameObject _asteroidBubble;

    private void InstantiateBubble()
    {
        if (_asteroidBubble != null || _asteroidObj == null)
        {
            return;
        }

        // The bubble is requested with code 800101 and variant 1; DestroyBubble returns it with
        // the same pair.
        _asteroidBubble = ObjectsPool.instance.request_obj_instance("800101", "1", _asteroidObj.transform.position, Quaternion.identity, ObjectPrefabType.Bubble);
        if (_asteroidBubble == null)
        {
            return;
        }

        UIFormManager.Instance.AttachBubble(_asteroidBubble, "AsteroidBubblesSquadWar");
        SubscribeToBubbleEvents();

        // The bubble follows the asteroid's transform with no offset and scales automatically.
        SetBubbleRotationScript(_asteroidBubble, Vector3.zero, true, _asteroidObj.transform);

        // Filled in right away so the bubble shows the member data before any selection.
        UpdateBubble();
    }

    /// <summary>
    /// Guards against adding the six bubble handlers twice; unsubscribing clears it.
    /// </summary>
    private bool _subscribedToBubbleEvents;
    private void SubscribeToBubbleEvents()
    {
        SubscribeOrUnsubscribeToBubbleEvents();
    }

    private void UnsubscribeToBubbleEvents()
    {
        SubscribeOrUnsubscribeToBubbleEvents(false);
    }

    private void SubscribeOrUnsubscribeToBubbleEvents(bool subscribe = true)
    {
        AsteroidBubbleSquadWar script = GetAsteroidBubbleScript();
        if (script == null)
        {
            return;
        }

        if (subscribe)
        {
            if (!_subscribedToBubbleEvents)
            {
                script.AttackClicked += AttackHandler;
                script.VisitClicked += VisitHandler;
                script.EditBaseClicked += EditBaseHandler;
                script.DonateClicked += DonateHandler;
                script.ResultsClicked += ResultsHandler;
                script.RequestClicked += RequestHandler;
                _subscribedToBubbleEvents = true;
            }
        }
        else
        {
            // Removal runs even when the flag is false; removing a handler that was never added
            // leaves the event unchanged.
            script.AttackClicked -= AttackHandler;
            script.VisitClicked -= VisitHandler;
            script.EditBaseClicked -= EditBaseHandler;
            script.DonateClicked -= DonateHandler;
            script.ResultsClicked -= ResultsHandler;
            script.RequestClicked -= RequestHandler;
            _subscribedToBubbleEvents = false;
        }
    }

    /// <summary>
    /// Each bubble click is forwarded through one of these public callbacks with this asteroid as
    /// the argument; an unset callback drops the click.
    /// </summary>
    public CallbackSquadWarAsteroid DonateClicked;
    void DonateHandler()
    {
        if (DonateClicked != null)
        {
            DonateClicked(this);
        }
    }

    public CallbackSquadWarAsteroid EditBaseClicked;
    void EditBaseHandler()
    {
        if (EditBaseClicked != null)
        {
            EditBaseClicked(this);
        }
    }

    public CallbackSquadWarAsteroid VisitClicked;

    void VisitHandler()
    {
        if (VisitClicked != null)
        {
            VisitClicked(this);
        }
    }

    public CallbackSquadWarAsteroid AttackClicked;

    void AttackHandler()
    {
        if (AttackClicked != null)
        {
            AttackClicked(this);
        }
    }

    public CallbackSquadWarAsteroid RequestClicked;
    void RequestHandler()
    {
        if (RequestClicked != null)
        {
            RequestClicked(this);
        }
    }

    public CallbackSquadWarAsteroid ResultsClicked;
    void ResultsHandler()
    {
        if (ResultsClicked != null)
        {
            ResultsClicked(this);
        }
    }

    public CallbackSquadWarAsteroidUnit RemoveUnitClicked;
    /// <summary>
    /// Raised only for the player's own asteroid; for any other asteroid the request is dropped.
    /// </summary>
    void RemoveUnitHandler(int unitCode)
    {
        if (!IsOur)
        {
            return;
        }

        if (RemoveUnitClicked != null)
        {
            RemoveUnitClicked(this, unitCode);
        }
    }
   
    public void UpdateBubble()
    {
        AsteroidBubbleSquadWar script = GetAsteroidBubbleScript();
        // Skipped until the bubble exists and the squad basic info is loaded, since the war state
        // comes from it.
        if (script == null || LibModel.get.OurSquadBasicInfo == null)
        {
            return;
        }

        script.Setup(_asteroidMemberData, IsEnemy, LibModel.get.OurSquadBasicInfo.squad_war_state);
    }

    /// <summary>
    /// Expects the bubble to carry a BubblesRotation component; objTransform is the transform the
    /// bubble tracks.
    /// </summary>
    protected void SetBubbleRotationScript(GameObject bubble, Vector3 bubbleOffset, bool autoScaling = true, Transform objTransform = null)
    {
        BubblesRotation build = bubble.GetComponent<BubblesRotation>();
        build.obj_transform = objTransform;
        build.bubble_offset = bubbleOffset;
        build.AutoScaling = autoScaling;
    }

    private void DestroyBubble()
    {
        if (_asteroidBubble != null)
        {
            UnsubscribeToBubbleEvents();
            ObjectsPool.instance.disable_obj(_asteroidBubble, "800101", "1", ObjectPrefabType.Bubble);
            _asteroidBubble = null;
        }
    }

    public void Destroy()
    {
        // Teardown order: the building item is removed with forceDelete while the effects
        // controller is still attached. The selection is dropped while the bubble can still
        // receive Deselect. Touch is unsubscribed before the asteroid goes back to the pool, so a
        // reused object does not call this instance.
        UpdateAsteroidObjects(true);
        Deselect();
        DestroyBubble();
        UnsubscribeToTouch();

        if (_asteroidObj != null)
        {
            ObjectsPool.instance.disable_obj(_asteroidObj, _asteroidCode, string.Empty, ObjectPrefabType.Asteroid);
        }

        _selectAsteroid = null;
    }

    private bool _subscribedToTouch;
    private void SubscribeToTouch()
    {
        if (_subscribedToTouch)
        {
            return;
        }

        _subscribedToTouch = true;
        SubscribeOrUnsubsctibeToTouch();
    }

    private void UnsubscribeToTouch()
    {
        _subscribedToTouch = false;
        SubscribeOrUnsubsctibeToTouch(false);
    }

    /// <summary>
    /// Works only when the asteroid object has an ObjColliderScript; otherwise no touch is
    /// reported.
    /// </summary>
    private void SubscribeOrUnsubsctibeToTouch(bool subscribe = true)
    {
        if (_asteroidObj != null)
        {
            ObjColliderScript objColliderScript = _asteroidObj.gameObject.GetComponent<ObjColliderScript>();
            if( objColliderScript != null)
            {
                if (subscribe)
                {
                    objColliderScript.OnTouchCallback += OnTouched;
                }
                else
                {
                    objColliderScript.OnTouchCallback -= OnTouched;
                }
            }
        }
    }

    public CallbackSquadWarAsteroid AsteroidTouch;
    void OnTouched()
    {
        if (AsteroidTouch != null)
        {
            AsteroidTouch(this);
        }
    }

    private bool _selected;

    public bool Selected
    {
        get { return _selected; }
        set 
        {
            // Setting the same value does nothing, so the effect and the selection sound run only
            // on a real change.
            if (_selected == value)
            {
                return;
            }

            _selected = value;
            SelectedChanged();
        }
    }

    private SelectAsteroidHelper _selectAsteroid;

    private void SelectedChanged()
    {
        if (Selected)
        {
            TurnOnSelectEffect(IsEnemy);
        }
        else
        {
            TurnOffSelectEffect();
        }
    }

    private void TurnOnSelectEffect(bool isEnemy)
    {
        if(_selectAsteroid == null)
        {
            // Created on first use. TurnOffSelectEffect also creates one, so turning off before
            // any turn-on still has a helper to call.
            _selectAsteroid = new SelectAsteroidHelper();
        }

        _selectAsteroid.TurnOnSelectEffect(true, isEnemy, _position, "AsteroidsMapSquadWar");
        // The sound plays at the asteroid's transform, or with a null transform when the object
        // was not created.
        MapView.PlaySound3D(MapObject.GetDefaultSelectedSound(), _asteroidObj != null ? _asteroidObj.transform : null);
    }

    private void TurnOffSelectEffect()
    {
        if (_selectAsteroid == null)
        {
            _selectAsteroid = new SelectAsteroidHelper();
        }
        
        _selectAsteroid.TurnOffSelectEffect();
    }

    /// <summary>
    /// AvailableActions returns this same list, which is cleared and refilled on each refresh.
    /// </summary>
    private List<string> _availableActions = new List<string>();
    public List<string> AvailableActions { get { return _availableActions; } }
    public void Select()
    {
        // RefreshAvailableActionsAndBubble reads OurSquadInfo, so selection waits until it is
        // loaded; a second Select on a selected asteroid is ignored.
        if (LibModel.get.OurSquadInfo == null)
        {
            return;
        }

        if (Selected)
        {
            return;
        }

        Selected = true;
        RefreshAvailableActionsAndBubble();
    }

    /// <summary>
    /// Rebuilds the action codes from ownership and the war state in OurSquadInfo. Own asteroid:
    /// preparing gives sw_edit and sw_request, active or results gives sw_results, and sw_watch is
    /// added while it is under attack in an active war. Enemy: sw_visit always, then in an active
    /// war sw_results, sw_attack and sw_watch as checked below, and in results sw_results. Ally:
    /// sw_visit, then sw_donate while preparing or sw_results once active or in results, plus the
    /// same sw_watch rule as for an own asteroid.
    /// </summary>
    public void RefreshAvailableActionsAndBubble()
    {
        //get actions
        _availableActions.Clear();

        bool underAttack = _asteroidMemberData != null && _asteroidMemberData.UnderAttack();
        if (IsOur)
        {
            if (LibModel.get.OurSquadInfo.squad_war_state == SyncData.SquadWarState.preparing)
            {
                _availableActions.Add("sw_edit");
                _availableActions.Add("sw_request");
            }
            else if (SyncData.WarStateIsActiveOrResults(LibModel.get.OurSquadInfo.squad_war_state))
            {
                _availableActions.Add("sw_results");
            }

            if (underAttack && LibModel.get.OurSquadInfo.squad_war_state == SyncData.SquadWarState.active)
            {
                _availableActions.Add("sw_watch");
            }
        }
        else if (IsEnemy)
        {
            _availableActions.Add("sw_visit");

            if (LibModel.get.OurSquadInfo.squad_war_state == SyncData.SquadWarState.active)
            {
                _availableActions.Add("sw_results");

                SyncData.SquadWarMember ourSquadWarMemberData = LibModel.get.GetOurSquadWarMemberData();
                // Attack is offered only when our member record exists and allows attacking this
                // Uid, the asteroid is not already under attack, and our attacks_count is below
                // squad_war_max_attacks_count. For example, in an active war with no attack in
                // progress, a count one below the limit still allows sw_attack.
                if (ourSquadWarMemberData != null && ourSquadWarMemberData.CanAttack(this.Uid) && !underAttack && ourSquadWarMemberData.attacks_count < ConfigConstants.squad_war_max_attacks_count)
                {
                    _availableActions.Add("sw_attack");
                }

                if (underAttack)
                {
                    _availableActions.Add("sw_watch");
                }
            }
            else if (LibModel.get.OurSquadInfo.squad_war_state == SyncData.SquadWarState.results)
            {
                _availableActions.Add("sw_results");
            }
        }
        else
        {
            _availableActions.Add("sw_visit");
            if (LibModel.get.OurSquadInfo.squad_war_state == SyncData.SquadWarState.preparing)
            {
                _availableActions.Add("sw_donate");
            }
            else if (SyncData.WarStateIsActiveOrResults(LibModel.get.OurSquadInfo.squad_war_state))
            {
                _availableActions.Add("sw_results");
            }

            if (underAttack && LibModel.get.OurSquadInfo.squad_war_state == SyncData.SquadWarState.active)
            {
                _availableActions.Add("sw_watch");
            }
        }

        AsteroidBubbleSquadWar script = GetAsteroidBubbleScript();
        if (script == null)
        {
            return;
        }

        // The bubble gets the war state from OurSquadBasicInfo, while the actions above were
        // chosen from OurSquadInfo.
        script.Select(_asteroidMemberData, IsEnemy, _availableActions, LibModel.get.OurSquadBasicInfo.squad_war_state);
    }

    private AsteroidBubbleSquadWar GetAsteroidBubbleScript()
    {
        if(_asteroidBubble == null)
        {
            return null;
        }

        AsteroidBubbleSquadWar script = _asteroidBubble.GetComponent<AsteroidBubbleSquadWar>();
        return script;
    }

    public void Deselect()
    {
        if (!Selected)
        {
            return;
        }

        // Clearing Selected turns off the effect even when the bubble or basic info is missing; in
        // that case the bubble is left as it is.
        Selected = false;

        AsteroidBubbleSquadWar script = GetAsteroidBubbleScript();
        if(script == null || LibModel.get.OurSquadBasicInfo == null)
        {
            return;
        }

        script.Deselect(_asteroidMemberData, IsEnemy, LibModel.get.OurSquadBasicInfo.squad_war_state);
    }

    public string Uid
    {
        // Empty when there is no member record, as for an asteroid built without one.
        get { return _asteroidMemberData != null ? _asteroidMemberData.uid : string.Empty; }
    }
}
