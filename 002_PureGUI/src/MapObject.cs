/*
 * Models one object placed on the map (building, obstacle, unit and similar) in builder, visit and
 * battle modes, wrapping a config dictionary and a pooled Unity GameObject. Values read from
 * Properties (class id, size, scale, hit points) are cached lazily, and assigning the GameObject
 * property resets every cached component lookup and redoes the touch, texture and camera-mode
 * subscriptions, so Properties should be filled before the model is instantiated. Behaviour runs
 * through a state object swapped by SetState and ticked by Update, while RenderModel moves and
 * animates the model every frame. Bubbles, buildsite animations, highlighting, drone bay buffs and
 * boosts are pooled visuals that Clear and ReleaseGameObject return before the model is swapped.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class MapObject
{
    /// <summary>
    /// Distance under which MoveY and MoveXZ treat the model as arrived and snap it onto the
    /// target; it is used for the horizontal axes as well as for height.
    /// </summary>
    private const float HEIGHT_EPSILON = 0.0001f;

    /// <summary>
    /// Seconds DisableTargetBubbleRoutine waits before returning the target bubble to the pool.
    /// </summary>
    protected const float TARGET_BUBBLE_TIME = 2f;
    /// <summary>
    /// GetBSLocalScale divides Width by this, so a 3-cell object gets a buildsite scale of 1 and a
    /// 6-cell object a scale of 2.
    /// </summary>
    private const float DEFAULT_BS_SCALE_FACTOR = 3f;
    /// <summary>
    /// Offset GetAISortId adds to ObjectId, so object 5 sorts as 1005.
    /// </summary>
    private const int BUILDINGS_ID_ADD = 1000;

    /// <summary>
    /// When true, InstantiateMapObject multiplies the local scale of a freshly created pooled
    /// object by Scale; objects reused from the pool are left alone so they are not scaled twice.
    /// </summary>
    public static bool EnableScaling = false;

    /// <summary>
    /// Raised by OnTouched with this object whenever the ObjColliderScript on the current
    /// GameObject reports a touch.
    /// </summary>
    public CallbackMapObject ObjTouched;
    /// <summary>
    /// Raised from GameObjectChanged after every assignment to the GameObject property, including
    /// assignments of null.
    /// </summary>
    public Callback GOChanged;

    /// <summary>
    /// Set only once a handler is really added, so the Subscribe methods can be called repeatedly
    /// without attaching the same handler twice.
    /// </summary>
    private bool _subscribedToBeforeMaterialTextureChanged = false;
    private bool _subscribedToTouchEvent = false;

    /// <summary>
    /// CollectChecked reports "already checked" except when RefreshCollectCounter is a multiple of
    /// this value.
    /// </summary>
    private const int COLLECTCHECK_INTERVAL = 6;

    public bool IgnoreAIInStateMachine = false;
    
    /// <summary>
    /// CreateBuilding and CreateUnit point this pair's Obj back at the new object.
    /// </summary>
    public ObjectActionTimePair ObjTimePair;

    public bool ActionPlanned;

    /// <summary>
    /// -1 means "not read yet"; ClassId fills it from Properties and ResetCachedProperties or
    /// ResetClassId clear it again.
    /// </summary>
    private int _classId = -1;

    /// <summary>
    /// Current behaviour state; SetState swaps it with Leave and Enter calls, while the SetXxxState
    /// helpers, Freeze and direct field writes bypass those calls.
    /// </summary>
    protected GameObjectState _objState;
    public Callback StateChanged;
    public Callback AtChanged;

    /// <summary>
    /// Absolute server time in seconds; GetDueTime and FillTimeLeftAndPercent subtract the current
    /// server time from it.
    /// </summary>
    private int _at;
    protected Int2 _position;
    /// <summary>
    /// Updated only by the Position setter; SetPosition leaves it unchanged.
    /// </summary>
    protected Int2 _previousPosition;

    /// <summary>
    /// World height GetUpgradeBubblePosition gives the upgrade arrow.
    /// </summary>
    protected const float UPGRADE_BUBBLE_HEIGHT = 0.75f;

    /// <summary>
    /// Pooled name and level bubble, taken under code "800003" and returned by
    /// ReturnNameLevelBubbleToPool.
    /// </summary>
    private GameObject _nameLevelBubble;
    private bool _showBubbleSelected = true;


    /// <summary>
    /// Handler attached to ObjColliderScript.OnTouchCallback by SubscribeToTouchEvent; it forwards
    /// the touch to ObjTouched with this object.
    /// </summary>
    private void OnTouched()
    {
        if (ObjTouched != null)
        {
            ObjTouched(this);
        }
    }


    /// <summary>
    /// Config item for this object; CreateBuilding, CreateUnit and CheckStateForSquadWarMap replace
    /// it, and cached values such as ClassId, Width, Height, Scale and HP are derived from it, so
    /// caches must be reset after a swap.
    /// </summary>
    public Dictionary<string, object> Properties = new Dictionary<string, object>();


    /// <summary>
    /// int.MinValue is the "recompute" marker for HP; any other value, including 0 or a negative,
    /// is returned as stored.
    /// </summary>
    private int _hp = int.MinValue;

    /// <summary>
    /// Passes the class id, the raw config and the world choice from IsOurWorldForProperty to
    /// Config, which returns the value with buffs applied or defaultValue when the key is missing.
    /// </summary>
    public int GetBuffedProperty(string key, int defaultValue = 0)
    {
        return Config.GetBuffedValueForItem(ClassId, key, Properties, IsOurWorldForProperty(), defaultValue);
    }

    /// <summary>
    /// Two-stage lookup: first the buffed value of key, then that number is run again through the
    /// buffs registered for buffedPropertyKey.
    /// </summary>
    public int GetBuffedValAsForProperty(string key, string buffedPropertyKey, int defaultValue = 0)
    {
        return Config.GetBuffedValueOfVal(GetBuffedProperty(key, defaultValue), ClassId, buffedPropertyKey, IsOurWorldForProperty()); 
    }

    /// <summary>
    /// Chooses whose buffs apply: our own world when App is not created yet, in Builder and
    /// BaseEditor, and by default; the other side's in Visit and in battle or replay.
    /// </summary>
    protected virtual bool IsOurWorldForProperty()
    {
        if(!App.isInstantinated) return true;

        if(App.get.AppState == AppState.Builder || App.get.AppState == AppState.BaseEditor) return true;
        if(App.get.AppState == AppState.Visit) return false;
        if(App.get.BattleOrReplay()) return false;

        return true;
    }


    /// <summary>
    /// Runs from the GameObject setter while the old object is still assigned, so highlight shaders
    /// are restored and the touch handler is removed from the old collider rather than the new one.
    /// </summary>
    protected virtual void BeforeGameObjectChanged()
    {
        ResetHighlight();

        UnsubscribeToTouchEvent();
    }

    /// <summary>
    /// Runs after the new object is stored; each subscription is removed before it is added again
    /// so a repeated assignment of the same object never leaves two handlers attached.
    /// </summary>
    protected virtual void GameObjectChanged()
    {
        UnsubscribeToTouchEvent();
        SubscribeToTouchEvent();

        if (GOChanged != null) { GOChanged(); }

        UnsubscribeFromBeforeMaterialTextureChanged();
        SubscribeToAssetDownloaderMaterialManager();

        UnsubscribeFromGameCameraModeChanged();
        SubscribeToGameCameraModeChanged();
    }

    private void SubscribeToAssetDownloaderMaterialManager()
    {
        SubscribeToBeforeMaterialTextureChanged();
    }

    /// <summary>
    /// Texture replacement is skipped on mobile platforms and when no GameObject exists; the flag
    /// stops a second += while already subscribed.
    /// </summary>
    private void SubscribeToBeforeMaterialTextureChanged()
    {
        if (PlatformHelper.IsMobilePlatform)
        {
            return;
        }

        if (GameObject == null)
        {
            return;
        }

        if (_subscribedToBeforeMaterialTextureChanged)
        {
            return;
        }

        AssetDownloaderMaterialManager.BeforeMaterialTextureChanged += BeforeMaterialTextureChangedHandler;
        _subscribedToBeforeMaterialTextureChanged = true;
    }

    /// <summary>
    /// Removing a handler that is not attached is a no-op for C# events, so this is called
    /// unconditionally from GameObjectChanged and Clear.
    /// </summary>
    private void UnsubscribeFromBeforeMaterialTextureChanged()
    {
        AssetDownloaderMaterialManager.BeforeMaterialTextureChanged -= BeforeMaterialTextureChangedHandler;
        _subscribedToBeforeMaterialTextureChanged = false;
    }

    /// <summary>
    /// Textures are swapped only while highlighting is active or fading, because only then does
    /// _materialsToHighlight hold the highlighted material copies.
    /// </summary>
    private void BeforeMaterialTextureChangedHandler(Texture2D text)
    {
        if (!Highlighted)
        {
            return;
        }

        ReplaceMaterialTexture(text);
    }

    /// <summary>
    /// Unity adds " (Instance)" to instanced material names, so it is stripped before comparing; a
    /// texture matches if either name contains the other, e.g. material "Hull (Instance)" becomes
    /// "Hull" and matches a texture named "Hull_hd". Exceptions are passed to zalleZo.Error instead
    /// of propagating.
    /// </summary>
    private void ReplaceMaterialTexture(Texture2D text)
    {
        try
        {
            foreach (Material mat in _materialsToHighlight)
            {
                string normalizedmatName = mat.name.Replace(" (Instance)", string.Empty);
                if (text.name.Contains(normalizedmatName) || normalizedmatName.Contains(text.name))
                {
                    mat.mainTexture = text;
                }
            }
        }
        catch (Exception e)
        {
            zalleZo.Error(this, e.ToString());
        }
    }

    /// <summary>
    /// Base version returns the damage unchanged; subclasses override it to apply aura modifiers.
    /// </summary>
    internal virtual int GetAuraEffect(MapObject obj, int damage)
    {
        return damage;
    }

    /// <summary>
    /// True only when a GameObject exists and carries an ObjColliderScript, the component the touch
    /// subscription depends on.
    /// </summary>
    public bool HasCollider()
    {
        return this.GameObject != null && this.GameObject.GetComponent<ObjColliderScript>() != null;
    }

    /// <summary>
    /// The flag is set only when a collider exists, so an object without one is retried on the next
    /// GameObject change.
    /// </summary>
    private void SubscribeToTouchEvent()
    {
        if (_subscribedToTouchEvent) { return; }

        if (GameObject != null)
        {
            ObjColliderScript col = GameObject.GetComponent<ObjColliderScript>();
            if (col != null)
            {
                col.OnTouchCallback += OnTouched;
                _subscribedToTouchEvent = true;
            }
        }

    }

    /// <summary>
    /// Clears the flag only when a collider is found; with no GameObject or no collider the flag
    /// keeps its previous value.
    /// </summary>
    private void UnsubscribeToTouchEvent()
    {
        if (GameObject != null)
        {
            ObjColliderScript col = GameObject.GetComponent<ObjColliderScript>();
            if (col != null)
            {
                col.OnTouchCallback -= OnTouched;
                _subscribedToTouchEvent = false;
            }
        }
    }

    /// <summary>
    /// Map id of a building; CreateUnit sets -1 for units.
    /// </summary>
    public int ObjectId { get; set; }
    public int Code { get; set; }

    /// <summary>
    /// Clears the class id, scale and hit point caches; Width, Height, IsFlying and
    /// DroneBayBuffRange keep their cached values.
    /// </summary>
    public virtual void ResetCachedProperties()
    {
        _classId = -1;
        _scale = 0f;

        _hp = int.MinValue;
    }

    /// <summary>
    /// Read once from "class_id" and cached; a missing key caches 0, which passes the &gt;= 0 test
    /// and is not looked up again until reset.
    /// </summary>
    public int ClassId
    {
        get
        {
            if (_classId >= 0) { return _classId; }

            _classId = (int)DictionaryUtils.GetValueOrDefault(Properties, "class_id", 0);

            return _classId;
        }
    }

    public void ResetClassId()
    {
        _classId = -1;
    }

    /// <summary>
    /// Raw numeric state from the server data, mapped to state objects by GetObjStateBasedOnState.
    /// </summary>
    public int State { get; set; }
    /// <summary>
    /// Layer the pooled object had right after instantiation; SetDefaultLayer restores it before
    /// the object goes back to the pool.
    /// </summary>
    public int DefaultLayer { get; private set; }

    public GameObjectState ObjState
    {
        get { return _objState; }
    }

    /// <summary>
    /// These setters assign a new state directly, so the old state's Leave, the new state's Enter
    /// and StateChanged are not run; SetState is the path that does all three.
    /// </summary>
    public void SetAttackState()
    {
        _objState = new AttackState(this);
    }

    public void SetMovingState()
    {
        _objState = new MovingState(this);
    }

    public void SetDeadState()
    {
        _objState = new DeadState(this);
    }

    public void SetWaitingState()
    {
        _objState = new WaitingState(this);
    }

    public virtual void OnStateChanged()
    {
        if (StateChanged != null)
        {
            StateChanged();
        }
    }

    protected virtual void OnAtChanged()
    {
        if (AtChanged != null)
        {
            AtChanged();
        }
    }

    /// <summary>
    /// Outside Builder mode only the field changes; in Builder an At of 0 stops the completion
    /// timer, any other value restarts it (StartTimer finishes at once if At is already in the
    /// past), and AtChanged is raised.
    /// </summary>
    public int At
    {
        get
        {
            return _at;
        }
        set
        {
            _at = value;

            if (App.get.AppState == AppState.Builder)
            {
                if (_at == 0)
                {
                    KillTimer();
                }
                else
                {
                    StartTimer();
                }

                OnAtChanged();
            }
        }
    }

    /// <summary>
    /// Setting Position records the previous cell and moves both destinations to the new footprint
    /// centre, so MoveXZ and MoveY glide the model there; SetPosition changes only the field.
    /// </summary>
    public Int2 Position
    {
        get
        {
            return _position;
        }
        set
        {
            _previousPosition = _position;
            _position = value;

            SyncModelPositionWithPosition();
        }
    }

    public void SetPosition(Int2 pos)
    {
        _position = pos;
    }

    public virtual MapObjectType GetObjectType()
    {
        return MapObjectType.Unknown;
    }

    /// <summary>
    /// Objects that battle logic skips: several map object types plus a fixed list of class ids.
    /// </summary>
    public bool IgnoredInBattle()
    {
        MapObjectType type = GetObjectType();

        return type == MapObjectType.Obstacle || 
            type == MapObjectType.Decor || 
            type == MapObjectType.Statue || 
            type == MapObjectType.MilitaryBase || 
            type == MapObjectType.Asteroid || 
            type == MapObjectType.FactoryResearch ||
            ClassId == 50100 ||
            ClassId == 50200 ||
            ClassId == 90300 ||
            ClassId == 90100 ||
            ClassId == 90200;
    }

    public bool ShowBubbleSelected { get { return _showBubbleSelected; } set { _showBubbleSelected = value; } }

    /// <summary>
    /// Dispatches to the show or hide hook by the current selection; the base hooks do nothing.
    /// </summary>
    public virtual void CheckSpecialSelectedEffect()
    {
        if (Selected)
        {
            ShowSpecialSelectedEffect();
        }
        else
        {
            HideSpecialSelectedEffect();
        }
    }

    protected virtual void HideSpecialSelectedEffect()
    {
    }

    protected virtual void ShowSpecialSelectedEffect()
    {
    }

    protected virtual void ClearSpecialSelectedEffect()
    {
    }

    protected virtual void OnSelectedChanged()
    {

    }

    /// <summary>
    /// Transforms listed as disabled on select are hidden while the object is selected or marked
    /// deleted and shown again otherwise.
    /// </summary>
    private void UpdateSelectedTransforms()
    {
        if (DisabledOnSelectTransforms != null)
        {
            for (int i = 0; i < DisabledOnSelectTransforms.Length; i++)
            {
                if (Selected || Deleted)
                    DisableTransform(DisabledOnSelectTransforms[i]);
                else
                    EnableTransform(DisabledOnSelectTransforms[i]);
            }
        }
    }

    /// <summary>
    /// Re-enables every selection-hidden transform regardless of state; Clear uses it so the object
    /// returns to the pool with them active.
    /// </summary>
    private void EnableSelectedTranforms()
    {
        if (DisabledOnSelectTransforms != null)
        {
            for (int i = 0; i < DisabledOnSelectTransforms.Length; i++)
            {
                EnableTransform(DisabledOnSelectTransforms[i]);
            }
        }
    }

    protected virtual void DefaultSelectedSound()
    {
        if(Selected) MapObjPlay3DSound(GetDefaultSelectedSound());
    }

    /// <summary>
    /// Builds the sound id "buildings.tap_universal".
    /// </summary>
    public static string GetDefaultSelectedSound()
    {
        return string.Format("{0}.{1}", "buildings", "tap_universal");
    }

    public void MapObjPlay3DSound(string in_soundName)
    {
        MapView.PlaySound3D(in_soundName, ObjectTransform);
    }
    public void MapObjPlay3DSound(string pref, string name)
    {
        MapView.PlaySound3D(pref, name, ObjectTransform);
    }

    /// <summary>
    /// Skipped in BaseEditor. The name bubble is shown only when the object is selected,
    /// ShowBubbleSelected is true and no progress bubble is up; otherwise it is returned. The hint
    /// bubble is refreshed on both paths, and an existing name bubble is reused instead of
    /// requested again.
    /// </summary>
    public virtual void UpdateNameLevelBubble()
    {
        if(App.isInstantinated && App.get.AppState == AppState.BaseEditor) return;

        if (Selected && ShowBubbleSelected && _progressBubble == null)
        {
            UpdateHintBubble();
            if (ObjectTransform == null) return;

            if (_nameLevelBubble == null)
            {
                // If the pool returns nothing, the method stops before attaching or filling the
                // bubble.
                _nameLevelBubble = ObjectsPool.instance.request_obj_instance("800003", "1", GameObject.transform.position, Quaternion.identity, ObjectPrefabType.Bubble);

                if (_nameLevelBubble == null)
                {
                    return;
                }
            }
            UIFormManager.Instance.AttachBubble(_nameLevelBubble, "MainBubbles");

            SetBubbleRotationScript(_nameLevelBubble, BubbleOffset);

            NameLevelBubble nameLevelBubbleScript = _nameLevelBubble.GetComponent<NameLevelBubble>();
            UpdateNameLevel(nameLevelBubbleScript);
        }
        else
        {
            ReturnNameLevelBubbleToPool();
            UpdateHintBubble();
        }
    }

    /// <summary>
    /// While an upgrade is building, the level comes from the UpgradeFrom config, so the bubble
    /// shows the level being upgraded from. The level is hidden when it is 0 or less, for obstacle,
    /// decor and statue types and for class 60200; when localisation yields an empty name the raw
    /// "Name" property is used.
    /// </summary>
    protected virtual void UpdateNameLevel(NameLevelBubble nameLevelBubbleScript)
    {
        if (nameLevelBubbleScript == null) { return; }

        int configCode = (ObjState is BuildingProcessState && UpgradeOrUpgShipClass()) ? (int)DictionaryUtils.GetValueOrDefault(Properties, "UpgradeFrom", 0) : Code;
        var itemConfig = LibProcessor.GetConfigItemByCode(configCode);
        var objType = GetObjectType();

        int level = (int)DictionaryUtils.GetValueOrDefault(itemConfig, "level", 0);
        bool showLevel = level > 0 && objType != MapObjectType.Obstacle && objType != MapObjectType.Decor && objType != MapObjectType.Statue && ClassId != 60200;
        string name = L10N.GetLocalizedL10NInfoClassIdOrCode(ClassId.ToString(), Code.ToString(), "shop_item_");

        nameLevelBubbleScript.UpdateNameLevel( string.IsNullOrEmpty(name) ?  DictionaryUtils.GetValueOrDefault(Properties, "Name", string.Empty).ToString() : name, level, showLevel);
    }

    /// <summary>
    /// Reads Classes, so Properties must contain "classes".
    /// </summary>
    public bool UpgradeOrUpgShipClass()
    {
        return Array.IndexOf(Classes, "upgrade") != -1 || Array.IndexOf(Classes, "upg_ship") != -1;
    }

    public bool IsDestroyed { get; protected set; }
    public bool IsHidden { get; protected set; }

    /// <summary>
    /// Destroyed or hidden objects cannot be picked as targets; subclasses may add rules.
    /// </summary>
    public virtual bool CanBeTarget()
    {
        return !IsDestroyed && !IsHidden;
    }

    public virtual bool NotDeployIgnoreAndDefender()
    {
        return true;
    }

    /// <summary>
    /// Lazily reads the buffed "Hitpoints". When the test flag is on, attacking units that are not
    /// defenders get 10000 extra. The setter stores any value directly, which SetHPBuff uses to
    /// apply the drone bay bonus; ResetHitpoints brings back the config value.
    /// </summary>
    public int HP
    {
        get
        {
            if (_hp != int.MinValue)
            {
                return _hp;
            }

            _hp = GetBuffedProperty("Hitpoints");
            if (BattleMapView.ExtraHitpointsTEST)
            {
                Unit unit = this as Unit;
                if (unit != null && !unit.DefenderHero && !unit.DefenderUnit && !unit.DefenderSquadUnit)
                {
                    _hp += 10000;
                }
            }

            return _hp;
        }
        set
        {
            _hp = value;
        }
    }

    public void ResetHitpoints()
    {
        _hp = int.MinValue;
    }

    private bool _isFlying;
    private bool _isFlyingInited;

    /// <summary>
    /// Read once from "IsFlying" (default false) and never reset by ResetCachedProperties.
    /// </summary>
    public bool IsFlying
    {
        get
        {
            if (_isFlyingInited) { return _isFlying; }
            _isFlyingInited = true;

            _isFlying = (bool)DictionaryUtils.GetValueOrDefault(Properties, "IsFlying", false);

            return _isFlying;
        }
    }

    /// <summary>
    /// Recomputed on every call from the buffed config, so it ignores values written through the HP
    /// setter.
    /// </summary>
    public int HPMax
    {
        get
        {
            int hpmax = GetBuffedProperty("Hitpoints");

            return hpmax;
        }
    }

    private int _width = 0;

    /// <summary>
    /// Cached only once a positive value has been read; "Width" defaults to 1 cell.
    /// </summary>
    public int Width
    {
        get
        {
            if (_width > 0)
            {
                return _width;
            }

            _width = (int)DictionaryUtils.GetValueOrDefault(Properties, "Width", 1);

            return _width;
        }
    }

    private int _height = 0;

    /// <summary>
    /// Same caching rule as Width, read from "Height".
    /// </summary>
    public int Height
    {
        get
        {
            if (_height > 0)
            {
                return _height;
            }

            _height = (int)DictionaryUtils.GetValueOrDefault(Properties, "Height", 1);

            return _height;
        }
    }

    private float _scale = 0f;

    /// <summary>
    /// The "scale" entry is turned into a string and parsed; it is cached only when positive, and
    /// ResetCachedProperties clears it.
    /// </summary>
    public float Scale
    {
        get
        {
            if (_scale > 0f)
                return _scale;

            _scale = float.Parse(DictionaryUtils.GetValueOrDefault(Properties, "scale", "1").ToString());

            return _scale;
        }
    }

    public CallbackMapObject UnitDeployedNotIgnore;
    public CallbackMapObjectLong Destroyed;
    public CallbackObjectIntLong Attacked;

    protected virtual void OnUnitDeployedNotIgnore()
    {
        if (UnitDeployedNotIgnore != null)
        {
            UnitDeployedNotIgnore(this);
        }
    }

    /// <summary>
    /// Order matters: the effects controller reacts first, subclass cleanup runs next, and the
    /// Destroyed listeners see the object last.
    /// </summary>
    protected virtual void OnDestroyed(long time)
    {
        EffectsControllerBaseHelper.OnDestroy(EffectsController, this);
        CleanOnDestroyed();

        if (Destroyed != null)
        {
            Destroyed(this, time);
        }
    }

    /// <summary>
    /// Damage visuals are refreshed from the current HP before the Attacked listeners run.
    /// </summary>
    protected void OnAttacked(int dmg, long time)
    {
        ApplyDamageEffects();

        if (Attacked != null)
        {
            Attacked(this, dmg, time);
        }
    }

    private bool _damageEffectInit = false;
    private bool _damageEffectExist = false;
    private GameObject _damageEffect;
    private DamageProperties _dmgProp;

    /// <summary>
    /// The first call requests a damage prefab keyed by ClassId; when it is missing or has no
    /// effects, any instance is returned and no further request happens until ClearDamage resets
    /// the init flag. Later calls pass the lost fraction of HP, e.g. HPMax 1000 and HP 250 give
    /// 0.75.
    /// </summary>
    private void ApplyDamageEffects()
    {
        if (!_damageEffectInit)
        {
            _damageEffectInit = true;
            _damageEffectExist = false;

            _damageEffect = ObjectsPool.instance.request_obj_instance(ClassId.ToString(), "1", GetFixedPosition(Position, Width, Height), Quaternion.identity, ObjectPrefabType.DamageEffect);
            if (_damageEffect != null)
            {
                _dmgProp = _damageEffect.GetComponent<DamageProperties>();
                if (_dmgProp != null && _dmgProp.DamageEffects.Length > 0)
                {
                    _damageEffectExist = true;
                }

                if (!_damageEffectExist)
                {
                    ObjectsPool.instance.disable_obj(_damageEffect, ClassId.ToString(), "1", ObjectPrefabType.DamageEffect, false);
                }
            }
        }

        if (_damageEffectExist)
        {
            _dmgProp.TurnOnEffectsByValue( ((float)(HPMax - HP)) / ((float)HPMax));
        }
    }
    

    /// <summary>
    /// Returns the damage prefab and switches its effects off, then clears the init flag so the
    /// next hit requests the prefab again.
    /// </summary>
    public void ClearDamage()
    {
        if (_damageEffectExist)
        {
            if (_damageEffect != null)
            {
                ObjectsPool.instance.disable_obj(_damageEffect, ClassId.ToString(), "1", ObjectPrefabType.DamageEffect, false);
                _damageEffect = null;
            }

            if (_dmgProp != null)
            {
                _dmgProp.TurnOffAllEffectTransforms();
                _dmgProp = null;
            }
        }

        _damageEffectInit = false;
    }

    protected virtual void CleanOnDestroyed() { }

    internal virtual void CacheForBattle()
    {
    }

    /// <summary>
    /// Indexes Properties directly, so a missing "classes" key throws KeyNotFoundException and a
    /// value that is not a string[] throws on the cast.
    /// </summary>
    public string[] Classes
    {
        get
        {
            return (string[])Properties["classes"];
        }
    }

    /// <summary>
    /// Ascending order by DeployTime; both arguments are cast to Unit.
    /// </summary>
    protected static int CompareUnitsByDeployTime(MapObject first, MapObject second)
    {
        return (first as Unit).DeployTime.CompareTo((second as Unit).DeployTime);
    }

    /// <summary>
    /// In builder, visit and base editor modes the optional "builder_suffix" is appended, so code
    /// 123 with suffix "x" gives prefab code "123x"; other modes use the bare code.
    /// </summary>
    public virtual string FindPrefabCode(bool buildingProcessPrefab = false)
    {
        if (App.get.BuilderOrVisit() || App.get.AppState == AppState.BaseEditor)
        {
            return Code.ToString() + DictionaryUtils.GetValueOrDefault(Properties, "builder_suffix", string.Empty);
        }

        return Code.ToString();
    }

    /// <summary>
    /// Runs at the end of every instantiation path, including the early return when the prefab is
    /// unchanged, so cached null flags and the effects controller always match the current object.
    /// </summary>
    protected virtual void AfterInstantiate()
    {
        InitGameObjectsFlags();
        InitEffectsController();
    }
    
    private bool _instantiating = false;
    public bool Instantiating
    {
        get
        {
            return _instantiating;
        }
    }
    
    /// <summary>
    /// Pool key of the current model; ReleaseGameObject needs it to return the object to the right
    /// pool, and InstantiateMapObject compares it to skip reloading the same prefab.
    /// </summary>
    protected string _instanceCode = string.Empty;
    
    /// <summary>
    /// When the prefab code is unchanged, only the backlayer and post-instantiate setup are redone.
    /// Otherwise the old world position and turret rotations are captured, the object is cleared
    /// and released, and a new pooled model is requested with rotation chosen by type. The model is
    /// then snapped into place when its position cannot be edited, type-specific parts are enabled,
    /// the turret aim is restored, scale and layer are recorded and AfterInstantiate runs.
    /// </summary>
    public virtual void InstantiateMapObject(bool buildingProcessPrefab = false, bool preview = false)
    {
        string code = FindPrefabCode(buildingProcessPrefab);

        if (code == _instanceCode)
        {
            ReleaseBacklayer();
            InitBacklayerOnInstantiate(buildingProcessPrefab);

            AfterInstantiate();
            return;
        }

        _instantiating = true;

        // Reusing the old model's world position lets a lifted or moving object keep its place
        // after the prefab swap.
        Vector3? snapshotPosition = null;
        if (GameObject != null)
        {
            snapshotPosition = GameObject.transform.position;
        }

        Quaternion modelRotation = Quaternion.identity;
        Quaternion modelVerticalRotation = Quaternion.identity;
        bool modelRotationTransformNotNull = false;
        // Turret rotations are read before Clear and ReleaseGameObject because these transforms
        // belong to the model being returned.
        Transform rotationTransform = RotationTransformBasic ?? RotationTransform;
        if (rotationTransform != null)
        {
            modelRotation = rotationTransform.rotation;
            modelRotationTransformNotNull = true;
            if (VerticalRotationTransform != null)
            {
                modelVerticalRotation = VerticalRotationTransform.localRotation;
            }
            else if (VerticalRotationTransformBasic != null)
            {
                modelVerticalRotation = VerticalRotationTransformBasic.localRotation;
            }
        }

        Clear();

        //This function should be after "Clear()" function, but before "ReleaseGameObject()".
        //Otherwise some effect may not disabled completely in "ReleaseGameObject" function. E.g. "OpponentTowerMinimap".
        InitBacklayerOnInstantiate(buildingProcessPrefab);        

        // Returns the old model under the previous _instanceCode, so the new code may only be
        // stored after this call.
        ReleaseGameObject();

        _instanceCode = code;

        Quaternion rotation = Quaternion.identity;
        MapObjectType mapObjectType = GetObjectType();
        if (mapObjectType == MapObjectType.Obstacle)
        {
            // Seeding System.Random with ObjectId gives the same obstacle the same yaw every time
            // it is instantiated.
            System.Random rnd = new System.Random(ObjectId);
            rotation = Quaternion.AngleAxis(rnd.Next(0, 360), Vector3.up);
        }
        else if(Array.IndexOf(Classes, "rotatable") != -1 || Array.IndexOf(Classes, "rotatable_4") != -1)
        {
            // Rotatable objects take their yaw from the stored map direction and keep the other
            // axes.
            Vector3 angles = rotation.eulerAngles;
            rotation = Quaternion.Euler(angles.x, GetDirectionAngle(), rotation.eulerAngles.z);
        }

        Vector3 position = !snapshotPosition.HasValue ? GetInstantiatePosition() : snapshotPosition.Value;

        // Goes through the GameObject setter, so subscriptions and cached component lookups switch
        // to the new model.
        GameObject = ObjectsPool.instance.request_obj_instance(_instanceCode, GetAssetVersion(), position, rotation, GetPrefabType());

        // Objects whose position cannot be edited are forced back onto their footprint centre,
        // with destinations synced and both axes moved at once instead of gliding.
        Vector3 correctPosition = GetInstantiatePosition();
        if (!PositionCanBeEdited() && position != correctPosition && GameObject != null)
        {
            position = correctPosition;
            GameObject.transform.position = position;

            SyncModelPositionWithPosition();
            MoveGameObjectToXZImmediate();
            MoveGameObjectToYImmediate();
        }

        // Hook for subclasses to apply their own rotation after placement.
        SetRotation();

        // Bombs get every renderer turned back on, since DisableObject may have switched them off.
        if (mapObjectType == MapObjectType.Bomb)
        {
            EnableObject();
        }

        // Walls start as a tower only, with all segment transforms disabled.
        if (mapObjectType == MapObjectType.Wall)
        {
            EnableTransform(TowerTransform);
            DisableTransform(WallZTransform);
            DisableTransform(WallXTransform);
            DisableTransform(LongWallXTransform);
            DisableTransform(LongWallZTransform);
        }

        // Shows again any parts a BuildsiteHideTransform hid during a previous build.
        UnhideBuilsiteTransform();

        if (ObjectTransform != null)
        {
            // Clears leftover lift height or offset from the pooled ObjectTransform.
            ObjectTransform.localPosition = Vector3.zero;
        }

        // Military turrets are aimed back at the captured rotation, or at a random point within 10
        // of the footprint when none could be captured.
        if (GetObjectType() == MapObjectType.Military)
        {
            if (!modelRotationTransformNotNull)
            {
                (this as AttackerBattleMapObject).RotateTurretTo(Int2.GetRandomPosOnRange(Position, Mathf.Max(Width, Height), 10).ToVector3_XZ());
            }
            else
            {
                (this as AttackerBattleMapObject).RotateTurretTo(modelRotation, modelVerticalRotation);
            }
        }

        EnableTransform(ObjectTransform);

        // The captured or corrected position becomes the height target, so MoveY has nothing
        // pending when it already matches.
        DestinationY = position;

        // AddedDuringLastRequest limits scaling to objects the pool has just created.
        if (EnableScaling && ObjectsPool.instance.AddedDuringLastRequest)
        {
            GameObject.transform.localScale *= Scale;
        }

        if (GameObject != null)
        {
            DefaultLayer = GameObject.layer;
        }

        // Cleared before the boost renderer reset and AfterInstantiate, so code called from them
        // sees instantiation as finished.
        _instantiating = false;

        BoostGameObjectRenderMgr.instance.Reset(this);

        if (Selected)
        {
            OnSelectedChanged();
        }

        AfterInstantiate();
    }

    public virtual void SetRotation()
    {
    }

    /// <summary>
    /// Reads "direction" for this ObjectId from the model of our world or the visited one.
    /// </summary>
    protected int GetDirectionAngle()
    {
        return LibModel.get.GetOurOrVisitValue("map", ObjectId.ToString(), "direction");
    }

    /// <summary>
    /// Keeps the current pitch and roll and replaces only the yaw with the stored direction.
    /// </summary>
    public virtual void UpdateRotation()
    {
        if (GameObject == null)
        {
            return;
        }

        Quaternion rotation = GameObject.transform.rotation;
        Vector3 angles = rotation.eulerAngles;
        rotation = Quaternion.Euler(angles.x, GetDirectionAngle(), rotation.eulerAngles.z);
        GameObject.transform.rotation = rotation;
    }

    /// <summary>
    /// Default spawn point is the footprint centre computed by GetFixedPosition.
    /// </summary>
    public virtual Vector3 GetInstantiatePosition()
    {
        return GetFixedPosition(Position, Width, Height);
    }

    /// <summary>
    /// Drops the effects controller; an immediate release also stops the resource-lost counting
    /// job. The model gets its default layer back, the active LOD is deactivated, basic effects are
    /// told they return to the pool, the object goes back under its instance code and LOD events
    /// are unhooked. The field is cleared directly, so the GameObject setter hooks do not run here.
    /// </summary>
    public virtual void ReleaseGameObject(bool immediate = true)
    {
        EffectsController = null;

        if (immediate)
        {
            JobHelper.kill_job(_resLostCountJob);
        }

        if (GameObject != null)
        {
            SetDefaultLayer();

            if (LODScript != null && LODScript.ActiveLOD != null)
            {
                LODScript.ActiveLOD.SetActive(false);
            }

            DisableBasicEffects();            

            string assetVersion = GetAssetVersion();
            ObjectPrefabType prefType = GetPrefabType();
            ObjectsPool.instance.disable_obj(GameObject, _instanceCode, assetVersion, prefType, false);

            UpdateSubscriptionToLODEvents(true);

            _gameObject = null;
        }
    }

    /// <summary>
    /// The key is read as spelled, "asset_verion", defaulting to "1"; the same value is used to
    /// request and to return the model.
    /// </summary>
    string GetAssetVersion()
    {
        return DictionaryUtils.GetValueOrDefault(Properties, "asset_verion", "1").ToString();
    }

    /// <summary>
    /// Includes inactive children, so effects on hidden parts are reset too.
    /// </summary>
    private void DisableBasicEffects()
    {
        BasicEffectSetter[] basicEffects = GameObject.GetComponentsInChildren<BasicEffectSetter>(true);
        if (basicEffects != null)
        {
            for (int i = 0; i < basicEffects.Length; i++)
            {
                basicEffects[i].OnReturnToPool();
            }
        }
    }
   
    public virtual ObjectPrefabType GetPrefabType()
    {
        return ObjectPrefabType.MapObject;
    }

    /// <summary>
    /// Requests a unit model at the given cell without releasing any earlier one; this object must
    /// be a Unit. Pool-created models are scaled only while the FPS counter is off, and a shadow is
    /// requested once a model exists.
    /// </summary>
    public virtual void InstantiateUnit(Int2 position, bool instantiateInPosition = true)
    {
        Unit unit = (this as Unit);
        unit.UpdatePositionOffset(true);

        _instanceCode = FindPrefabCode(false);

        GameObject = ObjectsPool.instance.request_obj_instance(_instanceCode, GetAssetVersion(), position.ToVector3_XZ(), Quaternion.identity, GetPrefabType());

        EnableTransform(ObjectTransform);

        if(!FpsCounter.FPSEnabled && ObjectsPool.instance.AddedDuringLastRequest)
        {
            GameObject.transform.localScale *= Scale;
        }

        if (GameObject != null)
        {
            AfterInstantiate();
            ObjectsPool.instance.request_shadow_instance(unit, _instanceCode);

            DefaultLayer = GameObject.layer;
        }
    }

    /// <summary>
    /// Swaps to a new prefab while keeping the world position and rotation, the ObjectTransform
    /// offset and both turret rotations. It returns early when the code is unchanged or there is no
    /// ObjectTransform; each captured rotation is applied to both the LOD-level and the basic
    /// transform that exist on the new model.
    /// </summary>
    public virtual void InstantiateUnitInSamePositionAndRotation()
    {
        string code = FindPrefabCode(false);
        if (code == _instanceCode)
        {
            return;
        }

        if (ObjectTransform == null)
        {
            return;
        }

        Vector3 objectPosition = GameObject.transform.position;
        Quaternion objectRotation = GameObject.transform.rotation;
        bool objectTransformEnable = true;

        Vector3 localPosition = Vector3.zero;
        localPosition = ObjectTransform.localPosition;

        Quaternion basicTransformRotation = Quaternion.identity;
        Transform basicTransform = RotationTransformBasic ?? RotationTransform;
        bool hasBasicRotationTransform = false;
        if (basicTransform != null)
        {
            hasBasicRotationTransform = true;
            basicTransformRotation = basicTransform.rotation;
        }

        Quaternion verticalTransformRotation = Quaternion.identity;
        Transform verticalRotationTransform = VerticalRotationTransform ?? VerticalRotationTransformBasic;
        bool hasVerticalRotationTransform = false;
        if (verticalRotationTransform != null)
        {
            hasVerticalRotationTransform = true;
            verticalTransformRotation = verticalRotationTransform.rotation;
        }

        ReleaseGameObject();

        _instanceCode = code;
    
        GameObject = ObjectsPool.instance.request_obj_instance(_instanceCode, GetAssetVersion(), objectPosition, objectRotation, GetPrefabType());

        EnableTransform(ObjectTransform);

        if (objectTransformEnable && ObjectTransform != null)
        {
            ObjectTransform.localPosition = localPosition;
        }

        if (hasBasicRotationTransform)
        {
            if (RotationTransform != null)
            {
                RotationTransform.rotation = basicTransformRotation;
            }

            if (RotationTransformBasic != null)
            {
                RotationTransformBasic.rotation = basicTransformRotation;
            }
        }

        if (hasVerticalRotationTransform)
        {
            if (VerticalRotationTransform != null)
            {
                VerticalRotationTransform.localRotation = verticalTransformRotation;
            }

            if (VerticalRotationTransformBasic != null)
            {
                VerticalRotationTransformBasic.localRotation = verticalTransformRotation;
            }
        }

        if (GameObject != null)
        {
            AfterInstantiate();

            Unit unit = (this as Unit);
            ObjectsPool.instance.request_shadow_instance(unit, _instanceCode);

            DefaultLayer = GameObject.layer;
        }
    }

    private GameObject _gameObject;

    /// <summary>
    /// Order matters: hooks on the old model run first and its LOD event is unhooked while
    /// LODScript still points at it; after the swap the lookup caches are reset, the new LOD is
    /// hooked, fill visuals are refreshed and the after-change hooks run.
    /// </summary>
    public GameObject GameObject
    {
        get
        {
            return _gameObject;
        }
        set
        {
            BeforeGameObjectChanged();
            UpdateSubscriptionToLODEvents(true);
            _gameObject = value;
            ResetGameObjectItems();
            UpdateSubscriptionToLODEvents(false);

            UpdateStoragePrefab();

            GameObjectChanged();
        }
    }

    public int GetLevel()
    {
        return (int)DictionaryUtils.GetValueOrDefault(Properties, "level", 0);
    }

    /// <summary>
    /// Returns the level of the config found by the "UpgradeTo" chain helper, or the current level
    /// when the helper finds nothing.
    /// </summary>
    public int GetMaxLevel()
    {
        int mxLevel = GetLevel();

        var TNext = ConfigSearchHelper.GetBuildingConfigChain("UpgradeTo", Properties);
        if (TNext != null) mxLevel = (int)DictionaryUtils.GetValueOrDefault(TNext, "level", 0);

        return mxLevel;
    }

    /// <summary>
    /// Registering uses RegisterBacklayerSegment and unregistering uses UnregisterWallSegment; both
    /// require CanContainBacklayer.
    /// </summary>
    protected virtual void HideBacklayer()
    {
        if (CanContainBacklayer())
            BackPlateRenderMgr.instance.UnregisterWallSegment(this);
    }

    protected virtual void ShowBacklayer()
    {
        if (CanContainBacklayer())
            BackPlateRenderMgr.instance.RegisterBacklayerSegment(this);
    }

    /// <summary>
    /// Selected objects keep their backlayer hidden, so registration is skipped while selected.
    /// </summary>
    protected virtual void InitBacklayer()
    {
        if (CanContainBacklayer())
        {
            if (!Selected)
            {
                BackPlateRenderMgr.instance.RegisterBacklayerSegment(this);
            }
        }
    }

    private void ReleaseBacklayer()
    {
        if (CanContainBacklayer())
            BackPlateRenderMgr.instance.UnregisterWallSegment(this);
    }

    /// <summary>
    /// Once SetPreview runs, CanContainBacklayer returns false; nothing in this class clears the
    /// flag.
    /// </summary>
    protected bool _preview = false;
    public void SetPreview()
    {
        ReleaseBacklayer();
        _preview = true;
    }

    /// <summary>
    /// A set of types and class ids may have a backlayer; the second list removes some class ids
    /// even when their type would allow one.
    /// </summary>
    protected virtual bool CanContainBacklayer()
    {
        if (_preview || App.TEST_CHECK_MODE) return false;

        MapObjectType type = GetObjectType();
        bool ret = (type == MapObjectType.Wall ||
            type == MapObjectType.Military ||
            type == MapObjectType.Resource ||
            type == MapObjectType.Squad ||
            type == MapObjectType.Decor ||
            type == MapObjectType.Statue ||
            type == MapObjectType.OtherBuilding ||
            type == MapObjectType.CommandCenter ||
            ClassId == 50100 ||
            ClassId == 50200 || ClassId == 30500 ||
            ClassId == 30600 ||
            ClassId == 46200 ||
            ClassId == 46300 ||
            ClassId == 46400);

        if (ClassId == 90100 ||
            ClassId == 90200 ||
            ClassId == 10600 ||
            ClassId == 51100)
        {
            ret = false;
        }

        return ret;
    }

    /// <summary>
    /// Includes inactive children; returns false when there is no model.
    /// </summary>
    public bool EnableObject()
    {
        if (GameObject == null) { return false; }

        Renderer[] renderers = GameObject.GetComponentsInChildren<Renderer>(true);
        foreach(var rnd in renderers)
        {
            rnd.enabled = true;
        }
        
        return true;
    }

    public bool DisableObject()
    {
        if (GameObject == null) { return false; }

        Renderer[] renderers = GameObject.GetComponentsInChildren<Renderer>(true);
        foreach (var rnd in renderers)
        {
            rnd.enabled = false;
        }

        return true;
    }

    public virtual void Reveal()
    {
    }

    public virtual void Hide()
    {
    }

    /// <summary>
    /// Drops every cached component lookup so the next access reads from the current model, then
    /// reactivates the current LOD and rebuilds the movement algorithm from the new model's
    /// algorithm name.
    /// </summary>
    public virtual void ResetGameObjectItems()
    {
        Animation prevAnimItem = AnimationItem;
        Animation prevBasicAnimItem = BasicAnimationItem;
        Transform prevRotTransform = null;
        if (GOPropertiesCommon != null && GOPropertiesCommon.RotationTransform)
        {
            prevRotTransform = GOPropertiesCommon.RotationTransform;
        }
        else if (GOProperties != null)
        {
            prevRotTransform = GOProperties.RotationTransform;
        }

        _basicAnimationItemInited = false;
        _lodScriptInited = false;
        _goPropertiesInited = false;
        _goPropertiesCommonInited = false;
        _wallPropertiesInited = false;
        _mainAnimationItemInited = false;
        _fillStagesScriptInited = false;
        ResetLODItems();

        SetActiveLOD(prevAnimItem, prevBasicAnimItem, prevRotTransform);

        Function = MovementAlgorithmsCreator.Create(ModelMovementAlgortihmName);
    }

    /// <summary>
    /// Exits quietly when the model has no LODScript.
    /// </summary>
    public void UpdateSubscriptionToLODEvents(bool unsubscribe)
    {
        if (LODScript == null) { return; }

        if (unsubscribe)
        {
            LODScript.LODChanged -= LODChangedHandler;
        }
        else
        {
            LODScript.LODChanged += LODChangedHandler;
        }
    }

    /// <summary>
    /// Resets only lookups that live on the active LOD; root-level lookups such as
    /// GOPropertiesCommon stay valid across LOD switches.
    /// </summary>
    public virtual void ResetLODItems()
    {
        _goPropertiesInited = false;
        _mainAnimationItemInited = false;
        _fillStagesScriptInited = false;
    }

    /// <summary>
    /// When the LOD changes, LOD-level components are looked up again, the new LOD is activated,
    /// the previous one hidden, and the fill stages, which live on the LOD, are redrawn.
    /// </summary>
    private void LODChangedHandler()
    {
        Animation prevAnimItem = AnimationItem;
        Animation prevBasicAnimItem = BasicAnimationItem;
        Transform prevRotTransform = null;
        if (GOProperties != null)
        {
            prevRotTransform = GOProperties.RotationTransform;
        }

        ResetLODItems();

        SetActiveLOD(prevAnimItem, prevBasicAnimItem, prevRotTransform);

        UpdateStoragePrefab();
    }
    
    private LODScript _lodScript;
    private bool _lodScriptInited = false;
    /// <summary>
    /// Cached on first access; if the model is missing then, null stays cached until
    /// ResetGameObjectItems clears the flag.
    /// </summary>
    public LODScript LODScript
    {
        get
        {
            if (!_lodScriptInited)
            {
                if (GameObject != null)
                    _lodScript = GameObject.GetComponent<LODScript>();
                _lodScriptInited = true;
            }

            return _lodScript;
        }
    }
   
    /// <summary>
    /// Activates the current LOD and deactivates the previous one when they differ.
    /// </summary>
    private void SetActiveLOD(Animation previousAnimation, Animation previousBasicAnimation, Transform previousRotationTransform)
    {
        if (LODScript != null && LODScript.ActiveLOD != null)
        {
            LODScript.ActiveLOD.SetActive(true);
            if (LODScript.PreviousLOD != null && LODScript.ActiveLOD != LODScript.PreviousLOD)
            {
                LODScript.PreviousLOD.SetActive(false);
            }
        }
    }
    
    private ObjectPropertiesCommon _goPropertiesCommon;
    private bool _goPropertiesCommonInited = false;
    /// <summary>
    /// Root-level settings component, cached until the next model change; most getters below read
    /// from it and fall back to defaults when it is missing.
    /// </summary>
    public ObjectPropertiesCommon GOPropertiesCommon
    {
        get
        {
            if (!_goPropertiesCommonInited)
            {
                _goPropertiesCommon = null;
                if (GameObject != null)
                {
                    _goPropertiesCommon = GameObject.GetComponent<ObjectPropertiesCommon>();
                }
                _goPropertiesCommonInited = true;
            }

            return _goPropertiesCommon;
        }
    }
    
    public Transform[] LaserEveryAttackTransforms
    {
        get
        {
            if (GOPropertiesCommon != null)
            {
                return GOPropertiesCommon.LasersEveryAttack;
            }

            return null;
        }
    }
    
    public Transform[] LaserContinuousAttackTransforms
    {
        get
        {
            if (GOPropertiesCommon != null)
            {
                return GOPropertiesCommon.LasersContinuousAttack;
            }

            return null;
        }
    }

    public bool LasersRotateToTarget
    {
        get
        {
            return GOPropertiesCommon != null ? GOPropertiesCommon.LasersRotateToTarget : false;
        }
    }
    
    /// <summary>
    /// Falls back to the virtual DefaultBuildsiteOffset, which is zero in this class.
    /// </summary>
    public Vector3 BuildsiteOffset
    {
        get
        {
            if (GOPropertiesCommon != null)
            {
                return GOPropertiesCommon.BuildsiteOffset;
            }

            return DefaultBuildsiteOffset;
        }
    }
    
    /// <summary>
    /// The child moved by MoveY and MoveModel; its world height is the lift height and its local
    /// position carries the vertical offset.
    /// </summary>
    public Transform ObjectTransform
    {
        get
        {
            if (GOPropertiesCommon != null)
            {
                return GOPropertiesCommon.ObjectTransform;
            }

            return null;
        }
    }
    
    private WallProperties _wallProperties;
    private bool _wallPropertiesInited = false;
    /// <summary>
    /// Wall segment component, looked up once per model like the other cached lookups.
    /// </summary>
    public WallProperties WallPropertiesScript
    {
        get
        {
            if (!_wallPropertiesInited)
            {
                _wallProperties = null;

                if (GameObject != null)
                {
                    _wallProperties = GameObject.GetComponent<WallProperties>();
                }
                _wallPropertiesInited = true;
            }

            return _wallProperties;
        }
    }
    
    public Transform TowerTransform
    {
        get
        {
            if (WallPropertiesScript != null)
                return WallPropertiesScript.Tower;
            return null;
        }
    }
    
    public Transform WallXTransform
    {
        get
        {
            if (WallPropertiesScript != null)
                return WallPropertiesScript.WallX;
            return null;
        }
    }
    
    public Transform WallZTransform
    {
        get
        {
            if (WallPropertiesScript != null)
                return WallPropertiesScript.WallZ;
            return null;
        }
    }

    public Transform LongWallXTransform
    {
        get
        {
            if (WallPropertiesScript != null)
                return WallPropertiesScript.LongWallX;
            return null;
        }
    }
    public Transform LongWallZTransform
    {
        get
        {
            if (WallPropertiesScript != null)
                return WallPropertiesScript.LongWallZ;
            return null;
        }
    }
    
    public Transform DamagePoint
    {
        get
        {
            if (GOPropertiesCommon != null)
            {
                return GOPropertiesCommon.DamagePoint;
            }

            return null;
        }
    }
    
    public virtual Vector3 BubbleOffset
    {
        get
        {
            if (GOPropertiesCommon != null)
            {
                return GOPropertiesCommon.BubbleOffset;
            }

            return Vector3.zero;
        }
    }
    
    /// <summary>
    /// Not cached: GetComponent runs on every access.
    /// </summary>
    public SelectionWidthHeight SelectionWidthHeight
    {
        get
        {
            if (GameObject != null)
            {
                return GameObject.GetComponent<SelectionWidthHeight>();
            }
            return null;
        }
    }

    public bool SkinAnimationLods
    {
        get
        {
            return GOPropertiesCommon != null ? GOPropertiesCommon.SkinAnimationLods : false;
        }
    }

    public bool RotateToTargetDamagePoint
    {
        get
        {
            return GOPropertiesCommon != null ? GOPropertiesCommon.RotateToTargetDamagePoint : false;
        }
    }

    public float TurretRotationAroundUpAngle
    {
        get
        {
            if (GOPropertiesCommon != null)
            {
                return GOPropertiesCommon.TurretRotationAroundUpAngle;
            }
            return 0f;
        }
    }

    public float TurretAngleSpeed
    {
        get
        {
            if (GOPropertiesCommon != null)
            {
                return GOPropertiesCommon.TurretAngleSpeed;
            }

            return 0f;
        }
    }

    /// <summary>
    /// "Basic" transforms come from the root component and so survive LOD changes, unlike
    /// RotationTransform and VerticalRotationTransform, which come from the active LOD.
    /// </summary>
    public Transform RotationTransformBasic
    {
        get
        {
            if (GOPropertiesCommon != null)
            {
                return GOPropertiesCommon.RotationTransform;
            }

            return null;
        }
    }

    public Transform VerticalRotationTransformBasic
    {
        get
        {
            if (GOPropertiesCommon != null)
            {
                return GOPropertiesCommon.VerticalBasicRotationTransform;
            }

            return null;
        }
    }

    public Transform BasicTransform
    {
        get
        {
            if (GOPropertiesCommon != null)
            {
                return GOPropertiesCommon.BasicTransform;
            }

            return null;
        }
    }
    
    protected Animation _basicAnimationItem;
    private bool _basicAnimationItemInited = false;
    /// <summary>
    /// Taken from BasicTransform and cached until the next model change.
    /// </summary>
    public Animation BasicAnimationItem
    {
        get
        {
            if (!_basicAnimationItemInited)
            {
                _basicAnimationItem = null;

                if (BasicTransform != null)
                {
                    _basicAnimationItem = BasicTransform.GetComponent<Animation>();
                }
               
                _basicAnimationItemInited = true;
            }
            return _basicAnimationItem;
        }
    }
 
    public Transform[] WorkingTransforms
    {
        get
        {
            if (GOPropertiesCommon != null)
            {
                return GOPropertiesCommon.WorkingTransforms;
            }

            return null;
        }
    }
    
    public Transform[] DisabledOnFreezeTransforms
    {
        get
        {
            if (GOPropertiesCommon != null)
            {
                return GOPropertiesCommon.DisabledOnFreezeTransforms;
            }

            return null;
        }
    }
    
    public Transform[] DisabledOnSelectTransforms
    {
        get
        {
            if (GOPropertiesCommon != null)
            {
                return GOPropertiesCommon.DisabledOnSelectTransforms;
            }

            return null;
        }
    }
   
    public string ModelMovementAlgortihmName
    {
        get
        {
            if (GOPropertiesCommon != null)
            {
                return GOPropertiesCommon.ModelMovementAlgorithmName;
            }

            return string.Empty;
        }
    }
    
    public string[] AttackAnimationsList
    {
        get
        {
            if (GOPropertiesCommon != null)
            {
                return GOPropertiesCommon.AttackAnimationsList;
            }
            
            return null;
        }
    }
    
    public string[] FlyingTargetAttackAnimationsList
    {
        get
        {
            if (GOPropertiesCommon != null)
            {
                return GOPropertiesCommon.FlyingTargetAttackAnimationsList;
            }

            return null;
        }
    }
    
    public string[] IdleAnimationsList
    {
        get
        {
            if (GOPropertiesCommon != null)
            {
                return GOPropertiesCommon.IdleAnimationsList;
            }
            
            return null;
        }
    }
    
    public string[] MovementAnimationsList
    {
        get
        {
            if (GOPropertiesCommon != null)
            {
                return GOPropertiesCommon.MovementAnimationsList;
            }
            
            return null;
        }
    }
    
    public string[] DieAnimationsList
    {
        get
        {
            if (GOPropertiesCommon != null)
            {
                return GOPropertiesCommon.DieAnimationsList;
            }
            
            return null;
        }
    }
    
    public string[] EpicDieAnimationsList
    {
        get
        {
            if (GOPropertiesCommon != null)
            {
                return GOPropertiesCommon.EpicDieAnimationsList;
            }
            
            return null;
        }
    }
    
    public string[] SelfDestroyAnimationsList
    {
        get
        {
            if (GOPropertiesCommon != null)
            {
                return GOPropertiesCommon.SelfDestroyAnimationsList;
            }

            return null;
        }
    }
    
    public string[] ActivationAnimationsList
    {
        get
        {
            if (GOPropertiesCommon != null)
            {
                return GOPropertiesCommon.ActivationAnimationsList;
            }
            
            return null;
        }
    }
    
    public string[] WorkingAnimationsList
    {
        get
        {
            if (GOPropertiesCommon != null)
            {
                return GOPropertiesCommon.WorkingAnimationsList;
            }
            
            return null;
        }
    }
    
    /// <summary>
    /// Movement animation cycles per cell; defaults to 1 without the component.
    /// </summary>
    public float AnimationsPerCell
    {
        get
        {
            if (GOPropertiesCommon != null)
            {
                return GOPropertiesCommon.AnimationsPerCell;
            }
            
            return 1f;
        }
    }
    
    private ObjectProperties _goProperties;
    private bool _goPropertiesInited = false;

    /// <summary>
    /// Read from the active LOD, so ResetLODItems clears it whenever the LOD switches.
    /// </summary>
    public ObjectProperties GOProperties
    {
        get
        {
            if (!_goPropertiesInited)
            {
                _goProperties = null;                

                if (LODScript != null && LODScript.ActiveLOD != null)
                {
                    _goProperties = LODScript.ActiveLOD.GetComponent<ObjectProperties>();
                }

                _goPropertiesInited = true;
            }

            return _goProperties;
        }
    }

    internal virtual bool CanBeAddedToConumeResourceObj()
    {
        return true;
    }

    public Transform MainTransform
    {
        get
        {
            if (GOProperties != null)
            {
                return GOProperties.MainTransform;
            }

            return null;
        }
    }
    
    public Transform RotationTransform
    {
        get
        {
            if (GOProperties != null)
            {
                return GOProperties.RotationTransform;
            }

            return null;
        }
    }
    
    public Transform VerticalRotationTransform
    {
        get
        {
            if (GOProperties != null)
            {
                return GOProperties.VerticalRotationTransform;
            }

            return null;
        }
    }

    protected Animation _animationItem;
    private bool _mainAnimationItemInited = false;
    /// <summary>
    /// Animation on the active LOD's MainTransform, cached until the LOD or the model changes.
    /// </summary>
    public Animation AnimationItem
    {
        get
        {
            if (!_mainAnimationItemInited)
            {
                _animationItem = null;

                if (MainTransform != null)
                {
                    _animationItem = MainTransform.GetComponent<Animation>();
                }

                _mainAnimationItemInited = true;
            }

            return _animationItem;
        }
    }

    private FillStages _fillStagesScript;
    private bool _fillStagesScriptInited = false;

    /// <summary>
    /// Fill stage settings from the active LOD; null when there is no LODScript or no active LOD.
    /// </summary>
    public FillStages FillStagesScript
    {
        get
        {
            if (!_fillStagesScriptInited)
            {
                _fillStagesScript = null;

                if (LODScript != null && LODScript.ActiveLOD != null)
                {
                    _fillStagesScript = LODScript.ActiveLOD.GetComponent<FillStages>();
                }

                _fillStagesScriptInited = true;
            }

            return _fillStagesScript;
        }
    }
    
    public Transform[] FillingStages
    {
        get
        {
            if (FillStagesScript != null)
            {
                return FillStagesScript.FillingStages;
            }

            return null;
        }
    }
    
    public bool UseHeights
    {
        get
        {
            return FillStagesScript != null ? FillStagesScript.UseHeights : false;
        }
    }
    
    public float MinHeight
    {
        get
        {
            if (FillStagesScript != null)
            {
                return FillStagesScript.MinHeight;
            }

            return 0f;
        }
    }
    
    public float MaxHeight
    {
        get
        {
            if (FillStagesScript != null)
            {
                return FillStagesScript.MaxHeight;
            }

            return 0f;
        }
    }

    public virtual bool IsAnimationPlaying()
    {
        return false;
    }

    public virtual void ClearDestroy()
    {
    }


    /// <summary>
    /// Set by InitEffectsController only while null; ReleaseGameObject and Clear drop it so the
    /// next model supplies its own.
    /// </summary>
    public EffectsControllerBase EffectsController;

    /// <summary>
    /// Name picked by the last PlayAnimationForCurrentState; RewindAnimationOnKey rewinds this
    /// clip.
    /// </summary>
    public string AnimationName = string.Empty;
    /// <summary>
    /// Last action whose animation was applied; the animation is not restarted while NextAction is
    /// still this same action unless it asks for animation checks.
    /// </summary>
    private AIAction _animationAction;

    protected virtual void InitEffectsController()
    {
        if (GameObject == null || EffectsController != null) { return; }

        EffectsController = GameObject.GetComponent<EffectsControllerBase>();
    }

    public void ApplyAllRepeatableEffects()
    {
        ApplyRepeatableEffects();
    }

    /// <summary>
    /// Order: state effects, repeatable effects, then the animation for the current state.
    /// </summary>
    public virtual void StartAnimationAndStateBasedEffects()
    {
        EnableCurrentStateEffects();
        ApplyRepeatableEffects();
        PlayAnimationForCurrentState();
    }

    /// <summary>
    /// While effects and animation logic are ignored this does nothing, unless the object is
    /// frozen.
    /// </summary>
    public virtual void StopAnimationAndStateBasedEffects()
    {
        if(!_wasFreezed && _ignoreEffectsAndAnimationLogic)
        {
            return;
        }

        StopAnimation();
        DisableRepeatableEffects();
        DisableCurrentStateEffects();
    }

    protected virtual void StopAnimation()
    {
        if (AnimationItem != null)
        {
            AnimationItem.Stop();
        }

        if (BasicAnimationItem != null)
        {
            BasicAnimationItem.Stop();
        }
    }

    public void RewindAnimationOnKey(bool in_rewindOnEnd)
    {
        RewindAnimationOnKeyByName(in_rewindOnEnd, AnimationName);
    }

    /// <summary>
    /// Poses both animation items at the end of the named clip, using the clip found on each item
    /// separately.
    /// </summary>
    public void RewindAnimationOnKeyByName(bool in_rewindOnEnd, string animationName)
    {
        if (AnimationItem != null)
        {
            ResetAnimationClipByName(AnimationItem,                                      
                                      AnimationItem.GetClip(animationName), in_rewindOnEnd);
        }
        if (BasicAnimationItem != null)
        {
            ResetAnimationClipByName(BasicAnimationItem, BasicAnimationItem.GetClip(animationName), in_rewindOnEnd);
        }
    }

    /// <summary>
    /// Samples the clip at its full length on the animation's GameObject, leaving the model in the
    /// clip's final pose; a null clip does nothing.
    /// </summary>
    public static void ResetAnimationClipByName(Animation in_animation, AnimationClip in_clip, bool in_rewindOnEnd)
    {
        if (in_clip != null && in_animation.gameObject != null)
        {
            in_clip.SampleAnimation(in_animation.gameObject, in_clip.length);
        }
    }

    public virtual void ApplyRepeatableEffects()
    {
    }

    public virtual void DisableRepeatableEffects()
    {
    }

    public virtual void DisableCurrentStateEffects()
    {
    }

    public virtual void EnableCurrentStateEffects()
    {
    }

    public virtual string GetAnimationForCurrentState()
    {
        return string.Empty;
    }

    protected void DisableAllComponents()
    {
        DisableTransform(ObjectTransform);
    }

    public void DisableTransform(Transform transform)
    {
        if (transform != null)
        {
            transform.gameObject.SetActive(false);
        }
    }

    public void EnableTransform(Transform transform)
    {
        if (transform != null)
        {
            transform.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Advances the index cyclically and writes it back: with three names, index 2 gives name 0 and
    /// index -1 gives name 0. A null or empty list returns an empty string and leaves the index
    /// unchanged.
    /// </summary>
    public static string SelectNextAnimation(string[] animationList, ref int inout_animationIndex)
    {
        if(animationList == null)
            return string.Empty;
        int count = animationList.Length;
        if (count <= 0) return string.Empty;

        int index = inout_animationIndex;
        index++;
        if (index >= count)
        {
            index = 0;
        }
        inout_animationIndex = index;

        return animationList[index];
    }

    /// <summary>
    /// UnityEngine.Random.Range with int arguments excludes the upper bound, so every entry can be
    /// picked; null or empty gives an empty string.
    /// </summary>
    public static string SelectRandomAnimation(string[] animationList)
    {
        if (animationList == null) return string.Empty;
        int count = animationList.Length;
        string animationName = string.Empty;

        if (count > 0)
        {
            int index = UnityEngine.Random.Range(0, count);
            animationName = animationList[index];
        }

        return animationName;
    }

    internal virtual string[] GetBuilderStoppedStateForcedAnimation()
    {
        return IdleAnimationsList;
    }

    public virtual void BulletAttack(long time) { }

    public virtual void BulletNoMoves(long time) { }

    public void ForcedAnimationAction(long time) { }

    public bool ForceAnimation { get; set; }

    public string ForcedAnimationName { get; set; }

    /// <summary>
    /// Clears any earlier forced animation first, so every failure path leaves none set. A random
    /// clip is picked and looked up on AnimationItem, or on BasicAnimationItem when that is
    /// missing. The return value is the clip length in milliseconds, e.g. 1.25 s gives 1250, or 0
    /// when nothing was forced.
    /// </summary>
    public int SetForcedAnimation(string[] animationsNames)
    {
        ForceAnimation = false;
        ForcedAnimationName = String.Empty;

        string animationName = SelectRandomAnimation(animationsNames);
        if (string.IsNullOrEmpty(animationName))
        {
            return 0;
        }

        Animation animationItem = AnimationItem ?? BasicAnimationItem;
        if (animationItem == null)
        {
            return 0;
        }

        AnimationState animationState = animationItem[animationName];
        if (animationState == null)
        {
            return 0;
        }

        ForceAnimation = true;
        ForcedAnimationName = animationName;

        return Mathf.FloorToInt(animationState.length * 1000); // seconds to ms;
    }

    /// <summary>
    /// A forced animation overrides the state's choice once and is then consumed. The clip speed is
    /// chosen so the clip fits the action period, adjusted for movement, given random jitter in
    /// some cases, and applied before the clip is played on both animation items. A clip already
    /// playing is restarted only when it does not loop.
    /// </summary>
    public void PlayAnimationForCurrentState()
    {
        AnimationName = GetAnimationForCurrentState();

        if (ForceAnimation && !String.IsNullOrEmpty(ForcedAnimationName))
        {
            AnimationName = ForcedAnimationName;
            ForceAnimation = false;
        }

        if ((AnimationItem != null) || (BasicAnimationItem != null))
        {
            if (SpecialAnimationCase())
            {
                //do not override some section animation
                return;
            }

            float speed = 1f;

            if (_animationAction == null)
            {
                // Placeholder created on first use, so a null NextAction still differs from it and
                // the first animation is applied; after that, with NextAction still null, nothing
                // is reapplied.
                _animationAction = new AIAction(0L, Vector3.zero, null, 0L, true, false, false, Vector3.zero);
            }

            if (!string.IsNullOrEmpty(AnimationName))
            {
                if ((NextAction != _animationAction) || (NextAction != null && NextAction.CheckAnimations))
                {
                    _animationAction = NextAction;

                    float time = 1f;
                    AnimationState state = null;
                    if (AnimationItem != null)
                    {
                        state = AnimationItem[AnimationName];
                    }

                    if (BasicAnimationItem != null && state == null)
                    {
                        state = BasicAnimationItem[AnimationName];
                    }

                    // Target frame time to compensate for a possibility of not playing last frame
                    float targetFrameTime = 0f;
                    // Only attack, healing and defend states add the extra frame time.
                    if (IsGeneralAttackState())
                    {
                        targetFrameTime = GlobalConstants.TargetFrameTime();
                    }

                    if (state != null)
                    {
                        bool useStateLength = true;
                        // The clip is stretched to the action's period unless the action keeps the
                        // last speed or this is an attack state with a looping clip, e.g. a 0.5 s
                        // clip with a 1000 ms period gives time 1 and speed 0.5.
                        if (NextAction != null && !NextAction.KeepLastAnimationSpeed)
                        {
                            if (!IsGeneralAttackState() || state.wrapMode != WrapMode.Loop)
                            {
                                time = NextAction.Period / 1000f;
                                useStateLength = false;
                            }
                        }

                        if (useStateLength)
                        {
                            // Without a period the time equals the clip length, so the speed works
                            // out to 1.
                            time = state.length + targetFrameTime;
                        }

                        // A near-zero time, such as a 0 ms period, falls back to speed 1 instead
                        // of dividing by zero.
                        speed = (time < float.Epsilon) ? 1 : (state.length + targetFrameTime) / time;

                        Unit unit = this as Unit;
                        MapObjectType type = GetObjectType();
                        if (type == MapObjectType.Unit || type == MapObjectType.Drone)
                        {
                            if (IsGeneralMovingState() && Array.IndexOf(MovementAnimationsList, state.name) > -1)
                            {
                                if (unit != null && unit.IsFlying)
                                {
                                    // Flying units play their movement clip at one fifth of the
                                    // computed speed.
                                    speed /= 5;
                                }
                                else 
                                {
                                    // Ground units scale with the square of the logical distance
                                    // in cells, e.g. 250 gives 2.5 cells and factor 6.25 times
                                    // AnimationsPerCell, then with the physical-to-logical ratio.
                                    float distINCells = unit.GetLogicalDistance() / 100f;
                                    speed *= AnimationsPerCell * distINCells * distINCells;
                                    speed *= GetPhysicalLogicalDistanceRatio();
                                }
                            }
                        }

                        // && binds tighter than ||, so the ±20% jitter applies to non-units in
                        // builder or visit mode and to dead objects in any mode.
                        if (GetObjectType() != MapObjectType.Unit && App.isInstantinated && App.get.BuilderOrVisit() || ObjState is DeadState)
                        {
                            speed += UnityEngine.Random.Range(-0.2f, 0.2f) * speed;
                        }

                        // Negative results are clamped to zero, which freezes the clip.
                        if (speed > 0)
                        {
                            state.speed = speed;
                        }
                        else
                        {
                            state.speed = 0;
                        }
                    }
                   
                    bool animationset = false;
                    if (AnimationItem != null && AnimationItem[AnimationName] != null)
                    {
                        // A non-looping clip that is still playing is stopped first so Play starts
                        // it from the beginning.
                        if (AnimationItem.IsPlaying(AnimationName) && AnimationItem[AnimationName].wrapMode != WrapMode.Loop)
                        {
                            AnimationItem.Stop();
                        }

                        AnimationItem.Play(AnimationName);
                        animationset = true;
                    }
                    if (BasicAnimationItem != null && BasicAnimationItem[AnimationName] != null)
                    {
                        if (BasicAnimationItem.IsPlaying(AnimationName) && BasicAnimationItem[AnimationName].wrapMode != WrapMode.Loop)
                        {
                            BasicAnimationItem.Stop();
                        }

                        // The basic item's state is not always the one whose speed was set above,
                        // so its speed is set here explicitly.
                        BasicAnimationItem[AnimationName].speed = speed;
                        BasicAnimationItem.Play(AnimationName);
                        animationset = true;
                    }
                    

                    if (animationset)
                    {
                        // Effects hear about the new clip only when at least one animation item
                        // actually started it.
                        EffectsControllerBaseHelper.OnAnimationChange(EffectsController, this, AnimationName);
                    }
                }
            }
        }
    }

    protected bool IsGeneralAttackState()
    {
        return (ObjState is AttackState) || (ObjState is HealingState) || (ObjState is DefendState);
    }

    /// <summary>
    /// A disrupted state counts as moving only when it allows movement.
    /// </summary>
    protected bool IsGeneralMovingState()
    {
        DisruptedState disState = ObjState as DisruptedState;

        return (ObjState is MovingState) || (ObjState is RoamingState) || (ObjState is HurryUpState) || (disState != null && disState.CanMove());
    }
    private bool _ignoreEffectsAndAnimationLogic;
    public bool IgnoreEffectsAndAnimationLogic
    {
        get
        {
            return _ignoreEffectsAndAnimationLogic;
        }
    }

    /// <summary>
    /// The change hook runs only when the value actually changes; clearing the flag immediately
    /// replays the state animation.
    /// </summary>
    public void SetIgnoreEffectsAndAnimation(bool val)
    {
        bool oldIetal = _ignoreEffectsAndAnimationLogic;
        _ignoreEffectsAndAnimationLogic = val;
        if (oldIetal != val)
        {
            IgnoreEffectsChanged();
        }

        if (!_ignoreEffectsAndAnimationLogic)
        {
            PlayAnimationForCurrentState();
        }
    }

    protected virtual void IgnoreEffectsChanged()
    {
    }

    /// <summary>
    /// Subclasses can add cases; in this class only ignored animation logic blocks the state
    /// animation.
    /// </summary>
    protected virtual bool SpecialAnimationCase()
    {
        if (_ignoreEffectsAndAnimationLogic)
        {
            return true;
        }

        return false;
    }
    
    /// <summary>
    /// Restarts the state animation when either item has stopped, except in dead and self-destroy
    /// states, so their final clips are not replaced.
    /// </summary>
    protected virtual void CheckAnimation()
    {
        if (!(ObjState is DeadState) && !(ObjState is SelfDestroyState))
        {
            if ((AnimationItem != null && !AnimationItem.isPlaying) || (BasicAnimationItem != null && !BasicAnimationItem.isPlaying))
            {
                PlayAnimationForCurrentState();
            }
        }
    }

    /// <summary>
    /// Ratio of the model's actual distance to the action destination (times 100) to the unit's
    /// logical distance, e.g. 1.5 units against 200 gives 0.75. It returns 1 when there is no
    /// action, the object is not a Unit, the next point is not set or there is no ObjectTransform.
    /// </summary>
    public float GetPhysicalLogicalDistanceRatio()
    {
        if (NextAction == null)
        {
            return 1f;
        }

        Unit u = this as Unit;
        if (u == null || !u.NextPoint.Inited)
        {
            return 1f;
        }

        if (ObjectTransform == null)
        {
            return 1f;
        }

        Vector3 physicalDiff = ObjectTransform.position - NextAction.Destination;
        return physicalDiff.magnitude * 100f / u.GetLogicalDistance();
    }
    public virtual void CheckAndAndApplyBuffsAndDebuffs(long time)
    {
    }

    protected GameObjectState _previousState;

    /// <summary>
    /// Blocked when the current state cannot be interrupted and the new one cannot force an
    /// interruption; a null new state is always accepted. StateChanged is suppressed when
    /// doNotRaiseEvent is set and on the step from WaitForNormalState to NormalState or
    /// TurretIdleState. The movement and bullet start points are reset to the current position
    /// before the event, and a unit going from moving to activation is told it has moved.
    /// </summary>
    public void SetState(GameObjectState newState, bool doNotRaiseEvent = false)
    {
        if (_objState != null && !_objState.CanBeInterrupted() && newState != null && !newState.CanForceInterrupt())
        {
            zalleZo.Debug(this, string.Format("Can't move from {0} to {1}", _objState, newState));
            return;
        }

        _previousState = _objState;
        bool notifyStateChanged = _objState is WaitForNormalState && (newState is NormalState || newState is TurretIdleState) ? true : doNotRaiseEvent;

        if (_objState != null)
        {
            _objState.Leave();
        }

        _objState = newState;
       
        if (_objState != null)
        {
            _objState.Enter();
        }

        if (Function != null)
        {
            Int2 pos = Position;
            if (pos.Inited)
            {
                Function.StartPoint = GetStartPoint();
            }
        }

        if (BulletFunctions != null)
        {
            Int2 pos = Position;
            if (pos.Inited)
            {
                for (int i = 0; i < BulletFunctions.Length; i++)
                {
                    BulletFunctions[i].StartPoint = Position.ToVector3_XZ();
                }
            }
        }

        if (!notifyStateChanged)
        {
            OnStateChanged();
        }

        if (this is Unit && _previousState is MovingState && newState is ActivationState)
        {
            (this as Unit).OnUnitMoved();
        }
    }

    protected virtual Vector3 GetStartPoint()
    {
        return this.GetFixedPosition();
    }

    /// <summary>
    /// Another object updated at the same tick as this one; Update runs it once and clears it.
    /// </summary>
    public MapObject ObjectForSingleAction;

    /// <summary>
    /// The paired object runs first when its action is due at this tick. With checkAt set, the own
    /// state is updated only when there is no next action or that action is due exactly at at.
    /// </summary>
    public void Update(long at, bool checkAt = true)
    {
        if (ObjectForSingleAction != null && ObjectForSingleAction.NextAction != null && ObjectForSingleAction.NextAction.At == at)
        {
            ObjectForSingleAction.Update(at, checkAt);
            ObjectForSingleAction = null;
        }

        if (checkAt && NextAction != null && NextAction.At != at)
        {
            return;
        }

        if (_objState != null)
        {
            _objState.Update();
        }
    }

    /// <summary>
    /// Set whenever DestinationXZ changes, so MoveXZ moves the repair or damage plate wave centre
    /// along with drone bays (IsDroneBay) and IsCrius objects.
    /// </summary>
    private bool m_needUpdateRepairCircleEffectOnMove;
    private bool _needUpdateCircleEffectCrius;

    private Vector3 _destinationXZ = Vector3.zero;
    protected bool _destinationXZUpdated = false;

    /// <summary>
    /// Assigning marks the horizontal move as pending; MoveXZ clears the mark once the model
    /// arrives.
    /// </summary>
    public Vector3 DestinationXZ
    {
        get
        {
            return _destinationXZ;
        }
        set
        {
            _destinationXZUpdated = true;
            _destinationXZ = value;

            m_needUpdateRepairCircleEffectOnMove = IsDroneBay();
            _needUpdateCircleEffectCrius = IsCrius();
        }
    }

    public CallbackMapObject DestinationYChanged;

    private void OnDestinationYChanged()
    {
        if (DestinationYChanged != null)
        {
            DestinationYChanged(this);
        }
    }

    private Vector3 _destinationY = Vector3.zero;
    protected bool _destinationYUpdated = false;

    /// <summary>
    /// Assigning marks the vertical move as pending for MoveY and notifies DestinationYChanged
    /// listeners.
    /// </summary>
    public Vector3 DestinationY
    {
        get
        {
            return _destinationY;
        }
        set
        {
            _destinationYUpdated = true;
            _destinationY = value;

            OnDestinationYChanged();
        }
    }
  
    private FreezeState _freezeState = null;
    private bool _wasFreezed;
    /// <summary>
    /// Stops current animation and effects, then puts a cached FreezeState into the field directly
    /// (no Leave, Enter or event) just long enough to play the freeze animation and effects and
    /// hide the freeze-sensitive parts, and restores the real state so ObjState still reports it.
    /// Repeated calls do nothing until Unfreeze.
    /// </summary>
    public void Freeze()
    {
        if (!_wasFreezed)
        {
            StopAnimationAndStateBasedEffects();

            if (_freezeState == null)
            {
                _freezeState = new FreezeState(this);
            }

            GameObjectState prevState = ObjState;
            _objState = _freezeState;

            PlayAnimationForCurrentState();
            ApplyAllRepeatableEffects();
            DisableFreezeTransforms();

            _objState = prevState;
 
            _wasFreezed = true;
        }
    }

    /// <summary>
    /// Restarts state-based animation and effects only when Freeze actually ran.
    /// </summary>
    public void Unfreeze()
    {
        if (_wasFreezed)
        {
            StartAnimationAndStateBasedEffects();

            _wasFreezed = false;
        }
    }

    public bool CheckAnimationAllowed = true;
    
    /// <summary>
    /// Per-frame update: skipped while animation logic is ignored. In ReadyToRetreatState each call
    /// has a one-in-ten chance of spawning the retreat effect, which happens at most once. Then the
    /// model is moved, the animation checked, and builder-scene gliding runs.
    /// </summary>
    public void RenderModel()
    {
        if(_ignoreEffectsAndAnimationLogic)
        {
            return;
        }

        if(ObjState is ReadyToRetreatState && !_retreatEffectInstantiated && UnityEngine.Random.Range(0, 10) == 0)
        {
            _retreatEffectInstantiated = true;
            InstatiateRetreatEffect();
        }    

        MoveModel();

        if (NextAction == null || NextAction.CheckAnimations)
        {
            if (CheckAnimationAllowed)
            {
                CheckAnimation();
            }
        }

        MapObjectType type = GetObjectType();
        // && binds tighter than ||, so walls always glide, while other non-unit objects glide only
        // in builder or visit mode and outside classes 90100 and 90200.
        if (ClassId != 90100 && ClassId != 90200 && App.get.BuilderOrVisit() && (type != MapObjectType.Unit) || type == MapObjectType.Wall)
        {
            MoveModelBuilderScene();
        }
    }

    private bool _retreatEffectInstantiated = false;

    protected virtual void InstatiateRetreatEffect()
    {
    }

    protected void EnableWorkingTransforms()
    {
        if (WorkingTransforms != null)
        {
            for (int i = 0; i < WorkingTransforms.Length; i++)
            {
                EnableTransform(WorkingTransforms[i]);
            }
        }
    }

    protected void DisableWorkingTransforms()
    {
        if (WorkingTransforms != null)
        {
            for (int i = 0; i < WorkingTransforms.Length; i++)
            {
                DisableTransform(WorkingTransforms[i]);
            }
        }
    }

    /// <summary>
    /// Parts hidden on freeze come back only outside the building, cancel and wait-for-normal
    /// states.
    /// </summary>
    protected void EnableFreezeTransformsIfNeeded()
    {
        if (!(ObjState is BuildingProcessState) && 
            !(ObjState is BuildingCancelState) && 
            !(ObjState is WaitForNormalState))
        {
            EnableFreezeTransforms();
        }
    }

    /// <summary>
    /// Hides freeze-sensitive parts in building, cancel, freeze and wait-for-normal states.
    /// </summary>
    protected void DisableFreezeTransformsIfNeeded()
    {
        if (ObjState is BuildingProcessState ||
            ObjState is BuildingCancelState ||
            ObjState is FreezeState ||
            ObjState is WaitForNormalState)
        {
            DisableFreezeTransforms();
        }
    }

    protected void DisableFreezeTransforms()
    {
        if (DisabledOnFreezeTransforms != null)
        {
            for (int i = 0; i < DisabledOnFreezeTransforms.Length; i++)
            {
                DisableTransform(DisabledOnFreezeTransforms[i]);
            }
        }
    }

    protected void EnableFreezeTransforms()
    {
        if (DisabledOnFreezeTransforms != null)
        {
            for (int i = 0; i < DisabledOnFreezeTransforms.Length; i++)
            {
                EnableTransform(DisabledOnFreezeTransforms[i]);
            }
        }
    }

    public void LiftUpWithSound()
    {
        MapObjPlay3DSound("buildings", "take");
        LiftUp();
    }

    /// <summary>
    /// Raises the model to height 2 over its current x and z; MoveY does the gliding.
    /// </summary>
    public void LiftUp()
    {
        if (ObjectTransform == null) { return; }

        DestinationY = new Vector3(ObjectTransform.position.x, 2f, ObjectTransform.position.z);

        OnLiftUp();
    }

    /// <summary>
    /// Height LiftUpHigh sends an object to when it is marked deleted.
    /// </summary>
    private float BIG_HEIGHT = 100f;

    public void LiftUpHigh()
    {
        if (ObjectTransform == null) { return; }

        DestinationY = new Vector3(ObjectTransform.position.x, BIG_HEIGHT, ObjectTransform.position.z);

        OnLiftUp();
    }

    /// <summary>
    /// The buildsite is parented to the ObjectTransform so it rises with the model.
    /// </summary>
    protected virtual void OnLiftUp()
    {
        EffectsControllerBaseHelper.OnLift(EffectsController, this, true);
      
        LinkBuilsiteTransformToObject();
    }

    public void LiftDownWithSound()
    {
        MapObjPlay3DSound("buildings", "placed");
        LiftDown();
    }

    /// <summary>
    /// Lowers the model to height 0; OnMoveYCompleted detaches the buildsite once ground level is
    /// reached.
    /// </summary>
    public void LiftDown()
    {
        if (ObjectTransform == null) { return; }

        DestinationY = new Vector3(ObjectTransform.position.x, 0f, ObjectTransform.position.z);

        OnLiftDown();
    }

    protected virtual void OnLiftDown()
    {
        EffectsControllerBaseHelper.OnLift(EffectsController, this, false);
    }

    public void SetDestinationXZ(Vector3 destination)
    {
        if (GameObject == null)
        {
            return;
        }

        DestinationXZ = destination;
    }

    /// <summary>
    /// Invoked by OnMoveYCompleted after each finished vertical move, always with false.
    /// </summary>
    public CallbackMapObjectBool MoveYCompletedCallback;

    private void MoveModelBuilderScene()
    {
        MoveXZ();
        MoveY();
    }

    /// <summary>
    /// Only when the move ended at spawn height is the buildsite unlinked and the hidden parts
    /// shown again.
    /// </summary>
    private void OnMoveYCompleted()
    {
        if (DestinationY.y == GetInstantiatePosition().y)
        {
            UnlinkBuilsiteTransformToObject();
            UnhideBuilsiteTransform();
        }

        if (MoveYCompletedCallback != null)
        {
            MoveYCompletedCallback(this, false);
        }
    }

    /// <summary>
    /// Eases the ObjectTransform height towards DestinationY by smoothDeltaTime / speed of the
    /// remaining distance each frame, e.g. 0.02 s with speed 0.2 covers 10%. Vector3.Lerp clamps t
    /// to 1, so a long frame arrives at once. Within HEIGHT_EPSILON, or with no ObjectTransform,
    /// the height snaps, the pending flag clears and completion is reported.
    /// </summary>
    protected virtual void MoveY()
    {
        if (!_destinationYUpdated)
        {
            return;
        }

        float diff = 0f;

        if (ObjectTransform == null || Mathf.Abs(ObjectTransform.transform.position.y - DestinationY.y) < HEIGHT_EPSILON)
        {
            if (ObjectTransform != null)
            {
                Vector3 pos = ObjectTransform.transform.position;                
                pos.y = DestinationY.y;
                ObjectTransform.transform.position = pos;
            }
            
            _destinationYUpdated = false;
            OnMoveYCompleted();
            return;
        }
        else
        {
            diff = ObjectTransform.transform.position.y - DestinationY.y;

            Vector3 newPos = new Vector3(ObjectTransform.position.x, DestinationY.y, ObjectTransform.position.z);
            float speed = GetMovingSpeed(diff < 0f);

            ObjectTransform.position = Vector3.Lerp(ObjectTransform.position, newPos, (Time.smoothDeltaTime) / speed);
        }     
    }
  
    /// <summary>
    /// Time constant for MoveY; the up argument lets subclasses use different values for rising and
    /// sinking.
    /// </summary>
    protected virtual float GetMovingSpeed(bool up)
    {
        return 0.2f;
    }

    /// <summary>
    /// Same easing as MoveY for x and z of the root object with a fixed 0.2 time constant; the
    /// root's height is preserved. Plate wave centres follow the model while their flags are set.
    /// </summary>
    protected virtual void MoveXZ()
    {
        if (!_destinationXZUpdated)
        {
            return;
        }

        if (GameObject == null || (Mathf.Abs(GameObject.transform.position.x - DestinationXZ.x) < HEIGHT_EPSILON &&
            Mathf.Abs(GameObject.transform.position.z - DestinationXZ.z) < HEIGHT_EPSILON))
        {
            _destinationXZUpdated = false;
            return;
        }
        else
        {
            Vector3 xzVector = new Vector3(DestinationXZ.x, GameObject.transform.position.y, DestinationXZ.z);

            GameObject.transform.position = Vector3.Lerp(GameObject.transform.position, xzVector, Time.smoothDeltaTime / 0.2f);

            if (m_needUpdateRepairCircleEffectOnMove)
            {
                SelectRepairPlateRenderMgr.instance.UpdateWaveCenterPos(GameObject.transform.position, false);
            }

            if (_needUpdateCircleEffectCrius)
            {
                IncreaseDamagePlateRenderMgr.instance.UpdateWaveCenterPos(GameObject.transform.position, false);
            }
        }
    }

    /// <summary>
    /// Jumps x and z to DestinationXZ without touching the pending flag or the height.
    /// </summary>
    public void MoveGameObjectToXZImmediate()
    {
        if (GameObject == null)
        {
            return;
        }

        Vector3 pos = GameObject.transform.position;
        pos.x = DestinationXZ.x;
        pos.z = DestinationXZ.z;
        GameObject.transform.position = pos;
    }

    /// <summary>
    /// Jumps the ObjectTransform height to DestinationY.
    /// </summary>
    public void MoveGameObjectToYImmediate()
    {
        if (ObjectTransform == null)
        {
            return;
        }

        Vector3 pos = ObjectTransform.transform.position;
        pos.y = DestinationY.y;
        ObjectTransform.transform.position = pos;
    }
    
    /// <summary>
    /// Caches null checks that MoveModel reads every frame; they are refreshed only here, from
    /// AfterInstantiate, and read as false before the first call.
    /// </summary>
    protected void InitGameObjectsFlags()
    {
        _objectTransformNotNull = ObjectTransform != null;
        _gameObjectNotNull = GameObject != null;
        _rotationTransformNotNull = RotationTransform != null;
        _rotationTransformBasicNotNull = RotationTransformBasic != null;
    }

    /// <summary>
    /// Overrides for MoveModel's due time and destination; nothing in this class clears them once
    /// set.
    /// </summary>
    protected long? _nextAtForced = null;
    protected Vector3? _nextDestinationForced = null;

    public void SetNextAtForced(long at)
    {
        _nextAtForced = at;
    }
    
    public void SetNextDestinationForced(Vector3 nextDestination)
    {
        _nextDestinationForced = nextDestination;
    }

    /// <summary>
    /// Reused every frame to avoid allocations; _yVector keeps zero x and z, so the ObjectTransform
    /// local offset holds only height.
    /// </summary>
    protected Vector3 _xzVector = Vector3.zero;
    protected Vector3 _yVector = Vector3.zero;

    private bool? _objectTransformNotNull = null;
    protected bool ObjectTransformNotNull
    {
        get
        {
            return _objectTransformNotNull ?? false;
        }
    }
    private bool? _gameObjectNotNull = null;
    protected bool GameObjectNotNull
    {
        get
        {
            return _gameObjectNotNull ?? false;
        }
    }
    private bool? _rotationTransformNotNull = null;
    protected bool RotationTransformNotNull
    {
        get
        {
            return _rotationTransformNotNull ?? false;
        }
    }
    private bool? _rotationTransformBasicNotNull = null;
    protected bool RotationTransformBasicNotNull
    {
        get
        {
            return _rotationTransformBasicNotNull ?? false;
        }
    }
    /// <summary>
    /// Asks the movement algorithm for a pose at the action's due time; the due time becomes now
    /// plus unit_dmg_return_time when not moving and that constant is positive, and forced values
    /// override both. Horizontal coordinates go to the root and height to the ObjectTransform local
    /// position. Ground units keep only yaw, and the vertical turret aims at RotateTo unless
    /// moving.
    /// </summary>
    public virtual void MoveModel()
    {
        if (NextAction != null)
        {
            if (Function != null && !IsDestroyed && ObjectTransformNotNull)
            {
                bool RTBNotNull = RotationTransformBasicNotNull;

                Vector3 nextRotation = NextAction.RotateTo;
                if (IsFlying)
                {
                    // Flying units aim at their own current height so the target does not pull
                    // them up or down.
                    nextRotation.y = ObjectTransform.localPosition.y;
                }

                long nextMoveActionTime = NextAction.At;

                if (!ShouldUpdatePosition() && ConfigConstants.unit_dmg_return_time > 0)
                {
                    nextMoveActionTime = GameObjectState.Now() + ConfigConstants.unit_dmg_return_time;
                }

                if (_nextAtForced != null)
                {
                    nextMoveActionTime = _nextAtForced.Value;
                }

                Vector3 nextDest = NextAction.Destination;
                if (_nextDestinationForced != null)
                {
                    nextDest = _nextDestinationForced.Value;
                }

                VectorQuaternionPair res = Function.Calculate(nextMoveActionTime, nextDest,
                    GameObject.transform.position + ObjectTransform.localPosition,
                    RotationTransformBasic != null ? RotationTransformBasic.rotation : Quaternion.identity,
                    NextAction.UseRotateTo, nextRotation);

                // Try to avoid allocations
                _xzVector.x = res.Vector.x;
                _xzVector.z = res.Vector.z;

                _xzVector.y = GameObject.transform.position.y;

                GameObject.transform.position = _xzVector;

                _yVector.y = res.Vector.y;

                ObjectTransform.localPosition = _yVector;

                Unit unit = this as Unit;
                if (unit != null && !unit.IsFlying)
                {
                    res.Quaternion.x = 0f;
                    res.Quaternion.z = 0f;
                }

                if (RTBNotNull)
                {
                    RotationTransformBasic.rotation = res.Quaternion;
                }

                if (RotationTransformNotNull)
                {
                    RotationTransform.rotation = res.Quaternion;
                }

                Transform verticalRotTransform = VerticalRotationTransformBasic ?? VerticalRotationTransform;

                if (verticalRotTransform != null)
                {
                    Vector3 rotateTarget = !IsGeneralMovingState() ? NextAction.RotateTo : Vector3.zero;
                    Vector3 direction = rotateTarget - verticalRotTransform.position;

                    Quaternion toTarget = GetRotationForVerticalTransforms(direction);
                    if (VerticalRotationTransform != null)
                    {
                        VerticalRotationTransform.localRotation = toTarget;
                    }

                    if (VerticalRotationTransformBasic != null)
                    {
                        VerticalRotationTransformBasic.localRotation = toTarget;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Subclasses decide when MoveModel should treat the object as repositioning; by default, in
    /// any moving state.
    /// </summary>
    protected virtual bool ShouldUpdatePosition()
    {
        return IsGeneralMovingState();
    }

    /// <summary>
    /// Builds a look rotation and zeroes its y and z components.
    /// </summary>
    protected virtual Quaternion GetRotationForVerticalTransforms(Vector3 direction)
    {
        Quaternion toTarget = Quaternion.LookRotation(direction);
        toTarget.y = 0f;
        toTarget.z = 0f;
        return toTarget;
    }

    /// <summary>
    /// Stage index shown when not using heights, or the raw percent when UsePercentOnly is set.
    /// </summary>
    private int _fill = 0;
    /// <summary>
    /// Last fill clamped to 0..100 by SetFill.
    /// </summary>
    private int _fillPercent = 0;
    public bool _readyToCollect = false;
    /// <summary>
    /// Pool code of the current collect bubble, needed to return it.
    /// </summary>
    private string _prefabCode = string.Empty;
    protected GameObject _resourceToCollect = null;

    /// <summary>
    /// The private setter redraws the fill only when the value changes.
    /// </summary>
    public int Fill
    {
        get
        {
            return _fill;
        }
        private set
        {
            if (_fill != value)
            {
                _fill = value;
                UpdateStoragePrefab();
            }
        }
    }

    private void DisableAllStages()
    {
        if (FillingStages == null)
        {
            return;
        }

        for (int i = 0; i < FillingStages.Length; i++)
        {
            FillingStages[i].gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// The three special shader modes take the percent directly. With UseHeights the first stage
    /// moves between MinHeight and MaxHeight, e.g. 0.2 to 1.0 at 50% gives 0.6. Otherwise all
    /// stages are hidden and only the one at index Fill is shown when that index exists.
    /// </summary>
    public void UpdateStoragePrefab()
    {
        if (FillStagesScript != null)
        {
            if(FillStagesScript.IsShaderUranReactorFillLevel)
            {
                FillStagesScript.UranReactorFillLevel(_fillPercent);
                return;
            }
            else if(FillStagesScript.IsShaderUranCollectorFillLevel)
            {
                FillStagesScript.UranCollectorFillLevel(_fillPercent);
                return;
            }
            else if(FillStagesScript.IsShaderManaStorageFillLevel)
            {
                FillStagesScript.ManaStorageFillLevel(_fillPercent);
                return;
            }
        }

        if (FillingStages == null)
        {
            return;
        }

        if (UseHeights)
        {
            float ammount = MaxHeight - MinHeight;
            Vector3 pos = FillingStages[0].localPosition;
            pos.y = ammount * ((float)_fillPercent / 100) + MinHeight;
            FillingStages[0].localPosition = pos;

        }
        else
        {
            DisableAllStages();

            if (FillingStages.Length > 0 && FillingStages.Length > Fill)
            {
                FillingStages[Fill].gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Needs FillingStages and therefore FillStagesScript. The percent maps to a stage by rounding
    /// away from zero over count minus one steps, e.g. five stages at 60% gives 2.4, so stage 2,
    /// and at 62.5% gives 2.5, so stage 3. A single stage always gives 0.
    /// </summary>
    public void SetFill(int percent)
    {
        if (FillingStages == null)
        {
            return;
        }

        _fillPercent = Mathf.Clamp(percent, 0, 100);

        if (FillStagesScript.UsePercentOnly)
        {
            Fill = _fillPercent;
            return;
        }

        int stages = FillingStages.Length - 1;
        if (stages > 0)
        {
            Fill = (int)Math.Round((decimal)(((float)_fillPercent * (float)stages) / 100.0f), MidpointRounding.AwayFromZero);
        }
        else
        {
            Fill = 0;
        }
    }

    protected virtual bool CanHaveCollectAction()
    {
        return false;
    }

    /// <summary>
    /// Dry-runs a collect without limits and shows the amount as a share of the buffed ResourceMax,
    /// e.g. 350 of 1000 gives 35%; an error result or a non-positive maximum gives 0.
    /// </summary>
    public virtual void UpdateCollectorPrefab()
    {
        CollectAction action = new CollectAction(Code, this.State, ObjectId);
        string res = action.ExecuteNoLimit();

        int fillPercent = 0;
        int resourceMax = GetBuffedProperty("ResourceMax", 1);

        if (string.IsNullOrEmpty(res) && resourceMax > 0)
        {
            fillPercent = action.OutValue * 100 / resourceMax;
        }

        SetFill(fillPercent);
    }

    /// <summary>
    /// Only in a normal state for objects allowed to collect. When the limited check fails,
    /// _unableToCollect is set and the unlimited result is compared instead; either way the amount
    /// must reach GetMinCollectResourceToShowBubble.
    /// </summary>
    public virtual bool IsReadyToCollect()
    {
        if (!ObjStateIsNormal() || !CanHaveCollectAction())
        {
            return false;
        }

        bool collectable = false;

        CollectAction action = new CollectAction(Code, this.State, ObjectId);
        string res = action.ExecuteCheckLimit();

        if (action.CollectValue != null)
        {
            _unableToCollect = !string.IsNullOrEmpty(res);

            int min = GetMinCollectResourceToShowBubble();

            if (_unableToCollect)
            {
                res = action.ExecuteNoLimit();
                collectable = string.IsNullOrEmpty(res) && action.OutValue >= min;
            }
            else
            {
                collectable = action.CollectValue.Value >= min;
            }
        }

        return collectable;
    }

    /// <summary>
    /// One minute of production at the current level, at least 1, using integer division: 600 per
    /// hour at level 3 gives 30.
    /// </summary>
    protected virtual int GetMinCollectResourceToShowBubble()
    {
        return Math.Max(GetBuffedProperty("ResourcePerHour") * (int)DictionaryUtils.GetValueOrDefault(Properties, "level", 0) / 60, 1);
    }

    /// <summary>
    /// Every assignment calls ShowCollectBubble, even when the value is unchanged.
    /// </summary>
    public bool ReadyToCollect
    {
        get { return _readyToCollect; }
        set
        {
            _readyToCollect = value;
            ShowCollectBubble();
        }
    }

    private bool _unableToCollect = false;
    private bool _lastUnableToCollect = false;

    /// <summary>
    /// In Builder mode and a normal state, a ready object gets a bubble, which is replaced when
    /// none is shown or the "unable to collect" variant changed. A not-ready object with a bubble
    /// starts the disappear animation and, when none runs, the collected-amount bubble. Properties
    /// must hold a "Resource" name that Enum.Parse accepts; other resource types keep the previous
    /// prefab code.
    /// </summary>
    private void ShowCollectBubble()
    {
        bool isInactive = _resourceToCollect == null;

        if (ReadyToCollect && App.isInstantinated && App.get.AppState == AppState.Builder)
        {
            if (ObjStateIsNormal())
            {
                // When _lastUnableToCollect != _unableToCollect we need to instantiate another bubble because they differ here
                if (isInactive || _unableToCollect != _lastUnableToCollect)
                {
                    // Bubble sits 2.5 units above the object's cell plus the subclass offset.
                    Vector3 pos = Position.ToVector3_XZ() + new Vector3(0, 2.5f, 0) + GetResourceBubbleOffset();

                    if (!isInactive)
                    {
                        ObjectsPool.instance.disable_obj(_resourceToCollect, _prefabCode, "1", ObjectPrefabType.Bubble, false);
                    }

                    ResourceType prodGet = (ResourceType)Enum.Parse(typeof(ResourceType), Properties["Resource"].ToString());
                    if (prodGet == ResourceType.minerals)
                    {
                        if (_unableToCollect)
                        {
                            _prefabCode = "999997";
                        }
                        else
                        {
                            _prefabCode = "999994";
                        }
                    }
                    else if (prodGet == ResourceType.uranium)
                    {
                        if (_unableToCollect)
                        {
                            _prefabCode = "999998";
                        }
                        else
                        {
                            _prefabCode = "999995";
                        }
                    }
                    else if (prodGet == ResourceType.gold_ore)
                    {
                        if (_unableToCollect)
                        {
                            _prefabCode = "999985";
                        }
                        else
                        {
                            _prefabCode = "999984";
                        }
                    }
                    _resourceToCollect = ObjectsPool.instance.request_obj_instance(_prefabCode, "1", pos, Quaternion.identity, ObjectPrefabType.Bubble);

                    if (_resourceToCollect != null)
                    {
                        ResourceBubble bubble = _resourceToCollect.GetComponent<ResourceBubble>();

                        if (bubble != null)
                        {
                            bubble.OnResourceTouchCallback += BubbleHitHandler;
                        }
                    }

                    _lastUnableToCollect = _unableToCollect;
                }
            }
        }
        else
        {
            if (!isInactive)
            {
                if (_bubblesDisapperanceJob == null || !_bubblesDisapperanceJob.running)
                {
                    _bubblesDisapperanceJob = new Job(BubbleDisappearRoutine());
                    if (_bubbleCountDisappearJob == null || !_bubbleCountDisappearJob.running)
                    {
                        StartBubbleCount();
                    }
                }
            }
        }
    }

    protected virtual Vector3 GetResourceBubbleOffset()
    {
        return Vector3.zero;
    }

    /// <summary>
    /// Shows the collected text only when ResourceCollected is set. The bubble rises along
    /// ScaleDisappearCurve and is scaled by twice the height over the curve's final value, so
    /// halfway up a curve ending at 1 means scale 1. Opacity follows AlphaDisappearCurve until the
    /// last key time has passed, then the bubble is returned.
    /// </summary>
    public IEnumerator BubbleCountDisappearRoutine()
    {
        if (!string.IsNullOrEmpty(ResourceCollected))
        {
            bool jobResourceCountCompleted = false;
            float resCountAnimationTime = 0f;
            float resCountMaxHeight = 1f;
            BubblesRotation bubblesRotation = null;

            _resCountBubble = ObjectsPool.instance.request_obj_instance(ResourceBubbleCode, "1", Position.ToVector3_XZ(), Quaternion.identity, ObjectPrefabType.Bubble);

            if (_resCountBubble == null)
            {
                yield break;
            }

            UIFormManager.Instance.AttachBubble(_resCountBubble, "MainBubbles");

            ResourceHintBubble hintBubble = _resCountBubble.GetComponent<ResourceHintBubble>();
            bubblesRotation = _resCountBubble.GetComponent<BubblesRotation>();

            if (hintBubble == null || bubblesRotation == null)
            {
                yield break;
            }

            if (GetObjectType() == MapObjectType.Statue && Crystal != null)
            {
                hintBubble.UpdateHint(ResourceCollected, Crystal.Value);
            }
            else
            {
                hintBubble.UpdateHint(ResourceCollected, GetObjectType() == MapObjectType.Obstacle ? ResourceType.gold_ore : ResourceType.none);
            }

            bubblesRotation.no_obj_transform_position = GetFixedPosition(Position, Width, Height);
            bubblesRotation.bubble_offset = BubbleOffset;
            bubblesRotation.AutoScaling = false;

            Keyframe endCurve = hintBubble.ScaleDisappearCurve[hintBubble.ScaleDisappearCurve.length - 1];
            resCountAnimationTime = endCurve.time;

            resCountMaxHeight = hintBubble.ScaleDisappearCurve[hintBubble.ScaleDisappearCurve.length - 1].value;

            float scale = 1f;
            float jobBubbleTime = 0f;
            Vector3 bblScale = Vector3.zero;

            while (!jobResourceCountCompleted)
            {
                jobResourceCountCompleted = jobBubbleTime >= resCountAnimationTime;
                jobBubbleTime += Time.smoothDeltaTime;

                if (!jobResourceCountCompleted)
                {
                    float height = hintBubble.ScaleDisappearCurve.Evaluate(jobBubbleTime);
                    bubblesRotation.bubble_offset.y = height;

                    scale = (height * 2) / resCountMaxHeight;

                    bblScale.x = hintBubble.DefaultScale.x * scale;
                    bblScale.y = hintBubble.DefaultScale.y * scale;
                    bblScale.z = hintBubble.DefaultScale.z * scale;

                    bubblesRotation.transform.localScale = bblScale;

                    hintBubble.SetOpacity(hintBubble.AlphaDisappearCurve.Evaluate(jobBubbleTime));
                }
                yield return null;
            }
        }

        if (_resCountBubble != null)
        {
            ObjectsPool.instance.disable_obj(_resCountBubble, ResourceBubbleCode, "1", ObjectPrefabType.Bubble, false);
        }
        _resCountBubble = null;
    }

    /// <summary>
    /// Only one count animation runs at a time; any previous one is stopped first.
    /// </summary>
    public void StartBubbleCount()
    {
        JobHelper.kill_job(_bubbleCountDisappearJob);
        _bubbleCountDisappearJob = new Job(BubbleCountDisappearRoutine());
    }

    /// <summary>
    /// Slots 0, 1 and 2 carry minerals, uranium and gold ore. The single ResourceLost value sums
    /// all types and keeps the type of the last non-zero slot, while ResLostForCC keeps them apart.
    /// Counting resets only when no count job is running, so hits within its one-second window add
    /// up, e.g. 100 then 50 minerals show as 150.
    /// </summary>
    public void UpdateResLost(int[] resCollected)
    {
        if (resCollected[0] != 0)
        {
            StartResourcesLostCount();
            ResourceLost.Value += resCollected[0];
            ResourceLost.Type = ResourceType.minerals;

            ResLostForCC[0].Type = ResourceType.minerals;
            ResLostForCC[0].Value += resCollected[0];
        }

        if (resCollected[1] != 0)
        {
            StartResourcesLostCount();
            ResourceLost.Value += resCollected[1];
            ResourceLost.Type = ResourceType.uranium;

            ResLostForCC[1].Type = ResourceType.uranium;
            ResLostForCC[1].Value += resCollected[1];
        }

        if (resCollected[2] != 0)
        {
            StartResourcesLostCount();
            ResourceLost.Value += resCollected[2];
            ResourceLost.Type = ResourceType.gold_ore;

            ResLostForCC[2].Type = ResourceType.gold_ore;
            ResLostForCC[2].Value += resCollected[2];
        }
    }

    /// <summary>
    /// Resetting only when no job runs keeps totals growing while the window is open.
    /// </summary>
    private void StartResourcesLostCount()
    {
        if (_resLostCountJob == null || !_resLostCountJob.running)
        {
            ResetResourceCollectedData();
            _resLostCountJob = new Job(ResLostCountRoutine());
        }
    }

    private void ResetResourceCollectedData()
    {
        ResourceCollected = string.Empty;
        ResourceLost.Value = 0;

        ResLostForCC[0].Value = 0;
        ResLostForCC[1].Value = 0;
        ResLostForCC[2].Value = 0;
    }

    /// <summary>
    /// Detaches the touch handler, then either floats the bubble up along BubbleDisappearCurve
    /// before returning it, or spawns the collect effect, returns the bubble at once and waits for
    /// the effect's length.
    /// </summary>
    private IEnumerator BubbleDisappearRoutine()
    {
        if (_resourceToCollect == null)
        {
            yield break;
        }

        ResourceBubble bubble = _resourceToCollect.GetComponent<ResourceBubble>();
        bubble.OnResourceTouchCallback -= BubbleHitHandler;

        Transform gameObjTransform = _resourceToCollect.gameObject.transform;

        if (string.IsNullOrEmpty(bubble.CollectFXName))
        {
	        bool jobBubbleCompleted = false;
	        float jobBubbleTime = 0f;
	        float animationTime = bubble.BubbleDisappearCurve[bubble.BubbleDisappearCurve.length - 1].time;

	        float initialHeight = gameObjTransform.position.y;
	        Vector3 newPosition = new Vector3(gameObjTransform.position.x, initialHeight, gameObjTransform.position.z);

	        while (!jobBubbleCompleted)
	        {
	            jobBubbleCompleted = jobBubbleTime >= animationTime;
	            jobBubbleTime += Time.smoothDeltaTime;
	            if (!jobBubbleCompleted)
	            {
	                float height = bubble.BubbleDisappearCurve.Evaluate(jobBubbleTime);
	                newPosition.y = (initialHeight + height);
	                gameObjTransform.position = newPosition;
	            }
	            yield return null;
	        }

	        ObjectsPool.instance.disable_obj(_resourceToCollect, _prefabCode, "1", ObjectPrefabType.Bubble, false);
	        _resourceToCollect = null;
        }
        else
        {
            ObjectsPool.instance.request_effect_instantiation(bubble.CollectFXName, "1", gameObjTransform.position, gameObjTransform.rotation, 0, null, string.Empty, bubble.CollectFXTimelenght);
            ObjectsPool.instance.disable_obj(_resourceToCollect, _prefabCode, "1", ObjectPrefabType.Bubble, false);
            _resourceToCollect = null;
            yield return new WaitForSeconds(bubble.CollectFXTimelenght);
        }
    }

    private void BubbleHitHandler()
    {
        if (OnBubbleHitCallback != null)
        {
            OnBubbleHitCallback(this);
        }
    }

    public delegate void MapObjectDelegate(MapObject mapObject);
  
    public MapObjectDelegate OnBubbleHitCallback = null;
    
    /// <summary>
    /// Detaches the touch handler before returning the bubble and stops any disappear animation
    /// that still refers to it.
    /// </summary>
    public void ReturnCollectBubbleToPool()
    {
        if (_resourceToCollect == null)
        {
            return;
        }

        ResourceBubble resourceToCollect = _resourceToCollect.GetComponent<ResourceBubble>();

        if (resourceToCollect != null)
        {
            resourceToCollect.OnResourceTouchCallback -= BubbleHitHandler;
        }
        
        ObjectsPool.instance.disable_obj(_resourceToCollect, _prefabCode, "1", ObjectPrefabType.Bubble, false);
        _resourceToCollect = null;

        JobHelper.kill_job(_bubblesDisapperanceJob);
    }

    private void ReturnCollectBubbleCountToPool()
    {
        if (_resCountBubble != null)
        {
            ObjectsPool.instance.disable_obj(_resCountBubble, "800005", "1", ObjectPrefabType.Bubble, false);
        }
        _resCountBubble = null;

        JobHelper.kill_job(_resLostCountJob);
        JobHelper.kill_job(_bubbleCountDisappearJob);
    }
    
    protected GameObject _hintBubble = null;

    public GameObject _asteroidBubble = null;
    public GameObject _progressBubble = null;

    /// <summary>
    /// The bubble anchors at the footprint centre; it follows the transform given by a
    /// BubbleOffsetTransform on the model, else ObjectTransform, else the objTransform argument.
    /// </summary>
    public void SetBubbleRotationScript(GameObject bubble, Vector3 bubbleOffset, bool autoScaling = true, Transform objTransform = null)
    {
        BubblesRotation scr = bubble.GetComponent<BubblesRotation>();
        scr.no_obj_transform_position = GetFixedPosition(Position, Width, Height);
        scr.bubble_offset = bubbleOffset;

        Transform transform = ObjectTransform;
        if (GameObject != null)
        {
            BubbleOffsetTransform bubbleTransform = GameObject.GetComponent<BubbleOffsetTransform>();
            if (bubbleTransform != null)
            {
                transform = bubbleTransform.BubbleTransform;
            }
        }

        scr.obj_transform = transform ?? objTransform;
        scr.AutoScaling = autoScaling;
    }
    
    public virtual void UpdateHintBubble()
    { }

    /// <summary>
    /// Requests the hint bubble at the model's position when none exists, so GameObject must be
    /// set; returns false when the pool gives nothing.
    /// </summary>
    protected bool RequestAndSetupHintBubble()
    {
        if (_hintBubble == null)
        {
            _hintBubble = ObjectsPool.instance.request_obj_instance("800002", "1", GameObject.transform.position, Quaternion.identity, ObjectPrefabType.Bubble);
        }

        if (_hintBubble == null)
        {
            return false;
        }

        UIFormManager.Instance.AttachBubble(_hintBubble, "MainBubbles");
        SetBubbleRotationScript(_hintBubble, BubbleOffset);

        return true;
    }

    public virtual void UpdateAsteroidBubble()
    {
    }
    
    /// <summary>
    /// Reset to -1 whenever the progress bubble is returned or cannot be requested.
    /// </summary>
    protected int _lastIconClassForProgress = -1;

    /// <summary>
    /// Statues and walls never show progress, and neither does a build marked stopped in the map
    /// model. The bubble appears in Builder mode for working, building, broken heroplace or pending
    /// squad request states and is returned when no time is left or the percent falls outside 0..1.
    /// Squad request expiry is raised on every call for squad bases.
    /// </summary>
    public virtual void UpdateProgressBubble()
    {
        if (this is Statue || IsWall())
        {
            return;
        }

        bool isBuildStopped = LibModel.get.Get("map", ObjectId.ToString(), "stopped") == 1;

        SquadBuilderMapObject squadBase = this as SquadBuilderMapObject;
        bool hasSquadRequest = squadBase != null && squadBase.HasActiveRequestAndNormalStateAndSameSquad() && !squadBase.Full();
        if (squadBase != null)
        {
            squadBase.RaiseRequestExpired();
        }

        bool heroplaceNeedToShowBubble = IsHeroplace() && (ObjState is BrokenState);

        if (!isBuildStopped && (heroplaceNeedToShowBubble ||
                                ObjState is WorkingProcessState ||
                                ObjState is BuildingProcessState || hasSquadRequest))
        {
            if (App.get.AppState == AppState.Builder)
            {
                int timeLeft;
                float percent;

                // Time left is zero when At has passed, which hides the bubble immediately.
                FillTimeLeftAndPercent(out timeLeft, out percent);
                if (timeLeft <= 0)
                {
                    if (_progressBubble != null)
                        ReturnProgressBubbleToPool();
                    return;
                }

                Transform objTransform = null;
                if (ObjectTransform != null)
                {
                    objTransform = ObjectTransform;
                }
                else if (m_buildsiteObj != null)
                {
                    objTransform = m_buildsiteObj.transform;
                }

                if (_progressBubble == null)
                {
                    Vector3 pos = objTransform != null ? objTransform.position : GetFixedPosition(Position, Width, Height);
                    _progressBubble = ObjectsPool.instance.request_obj_instance("800001", "1", pos, Quaternion.identity, ObjectPrefabType.Bubble);
                    if (_progressBubble == null)
                    {
                        _lastIconClassForProgress = -1;
                        return;
                    }

                    UIFormManager.Instance.AttachBubble(_progressBubble, "MainBubbles");
                    ProgressBubble progressBubbleScript = _progressBubble.GetComponent<ProgressBubble>();
                    progressBubbleScript.SwitchOffAllIcons();
                }

                SetupIconForProgress();
                SetBubbleRotationScript(_progressBubble, BubbleOffset, true, objTransform);
                ProgressBubble scriptProgressBubble = _progressBubble.GetComponent<ProgressBubble>();
                if (percent < 0 || percent > 1)
                {
                    ReturnProgressBubbleToPool();
                }
                else
                {
                    scriptProgressBubble.UpdateProgress(percent, timeLeft,
                        hasSquadRequest && LibModel.get.OurSquadBasicInfo != null ?
                        LibModel.get.OurSquadBasicInfo.badge : null, GetProgressText());
                }
            }
            else
            {
                if (_progressBubble != null)
                {
                    ReturnProgressBubbleToPool();
                }
            }
        }
        else
        {
            if (_progressBubble != null)
            {
                ReturnProgressBubbleToPool();
            }
        }
    }

    protected virtual string GetProgressText()
    {
        return string.Empty;
    }

    protected virtual void SetupIconForProgress()
    {
    }

    /// <summary>
    /// Time left is At minus server time, floored at 0, and the percent is the finished share of
    /// the relevant duration. For a broken heroplace, 3600 s healing halved by boost amp 2 and cut
    /// 10% by the squad bonus is 1620 s; with 810 s left that gives 0.5, never below 0.01.
    /// Factories and laboratories look up the next unit or upgrade class, defaulting to current
    /// plus one.
    /// </summary>
    protected void FillTimeLeftAndPercent(out int timeLeft, out float percent)
    {
        percent = 0;

        timeLeft = At - SyncQueue.get.serverTimeSec;
        bool heroplace = IsHeroplace();

        if (timeLeft < 0)
        {
            timeLeft = 0;
        }

        if (heroplace)
        {
            if (ObjState is BrokenState)
            {
                var me = this as HeroplaceBuilderMapObject;

                if (me == null || me.LinkedHero == null)
                {
                    return;
                }

                float heal_time = (int)DictionaryUtils.GetValueOrDefault(me.LinkedHero.Properties, "FullRegenTime", 0);

                if (BoostTill > 0)
                {
                    heal_time /= (int)DictionaryUtils.GetValueOrDefault(Properties, "boost_amp", 1);
                }

                int sqabd_level_code = LibModel.get.GetSquadLevelCodeInModel();
                if (sqabd_level_code > 0)
                {
                    var levelConfig = LibProcessor.GetConfigSquadLevelByCode(sqabd_level_code);
                    if (levelConfig != null)
                    {
                        int bonus = (int)DictionaryUtils.GetValueOrDefault(levelConfig, "heroes_heal_time_decrease", 0);
                        if (bonus > 0)
                        {
                            heal_time = Math.Max(0f, heal_time - (heal_time * bonus / 100f));
                        }
                    }
                }

                if (heal_time > 0)
                {
                    percent = Math.Max(0.01f, 1 - ((float)timeLeft / (float)heal_time));
                }
            }
            else if (ObjState is WorkingProcessState)
            {
                var me = this as HeroplaceBuilderMapObject;
                if (me == null || me.LinkedHero == null)
                {
                    return;
                }


                float upgTime = (int)DictionaryUtils.GetValueOrDefault(me.LinkedHero.Properties, "UpgradeTime", 0);
                if (upgTime > 0)
                {
                    percent = 1 - (timeLeft / upgTime);
                }
            }
        }
        else if (GetObjectType() == MapObjectType.Obstacle && ObjState is WorkingProcessState)
        {
            float buildTime = (int)DictionaryUtils.GetValueOrDefault(Properties, "gather_time", 0);
            if (buildTime > 0)
            {
                percent = 1 - ((float)timeLeft / (float)buildTime);
            }
        }
        else if (ObjStateIsNormal())
        {
            // The squad base shows its last request's remaining time instead of At.
            if (ClassId == 45200)
            {
                SquadBuilderMapObject sq = this as SquadBuilderMapObject;

                int time = sq.GetLastRequestTime();
                if (sq != null && time > 0)
                {
                    timeLeft = time;
                    percent = 1f - sq.RequestTimePercent;
                }
            }
        }
        else
        {
            if (ObjState is WorkingProcessState)
            {
                if (Array.IndexOf(Classes, "factory") != -1 || Array.IndexOf(Classes, "new_factory") != -1)
                {
                    int currUnitClass = LibModel.get.Get("map", ObjectId.ToString(), "out");
                    int nextUnitClass = LibModel.get.Get("user", "upgrades", currUnitClass.ToString());

                    if (nextUnitClass == 0)
                    {
                        nextUnitClass = currUnitClass + 1;
                    }

                    var itemConfig = LibProcessor.GetConfigUnitByCode(nextUnitClass);

                    if (itemConfig != null)
                    {
                        float buildTime = (int)DictionaryUtils.GetValueOrDefault(itemConfig, "BuildTime", 0);

                        if (BoostTill > 0)
                        {
                            buildTime /= (int)DictionaryUtils.GetValueOrDefault(Properties, "boost_amp", 1);
                        }

                        if (buildTime > 0)
                        {
                            percent = 1f - Mathf.Clamp01(timeLeft / buildTime);
                        }
                    }
                }
                else if (Array.IndexOf(Classes, "ship") != -1)
                {
                    float rechargeTime = (int)DictionaryUtils.GetValueOrDefault(Properties, "recharge_time", 0);

                    if (BoostTill > 0)
                    {
                        rechargeTime = Mathf.Round(rechargeTime / (int)DictionaryUtils.GetValueOrDefault(Properties, "boost_amp", 1));
                    }

                    if (rechargeTime > 0)
                    {
                        percent = 1f - (float)timeLeft / rechargeTime;
                    }
                }
                else if (Array.IndexOf(Classes, "laboratory") != -1)
                {
                    int currentUpgradeClass = LibModel.get.Get("map", ObjectId.ToString(), "upgrade_class");
                    int nextUpgradeClass = LibModel.get.Get("user", "upgrades", currentUpgradeClass.ToString());
                    if (nextUpgradeClass == 0)
                    {
                        nextUpgradeClass = currentUpgradeClass + 1;
                    }
                    var itemConfig = LibProcessor.GetConfigUnitByCode(nextUpgradeClass);

                    if (itemConfig != null)
                    {
                        float upgTime = (int)DictionaryUtils.GetValueOrDefault(itemConfig, "UpgradeTime", 0);
                        if (upgTime > 0)
                        {
                            percent = 1f - (float)timeLeft / upgTime;
                        }
                    }
                }
                else if (Array.IndexOf(Classes, "tech_lab") != -1 && this is TechLabBuilderMapObject)
                {
                    StatueItemData statue = (this as TechLabBuilderMapObject).GetCurrentStatue();
                    float buildTime = statue.BuildTime;
                    if (buildTime > 0)
                    {
                        percent = 1f - (float)timeLeft / buildTime;
                    }
                }
            }
            else if (ObjState is BuildingProcessState)
            {
                int buildTime = (int)Properties["BuildTime"];
                if (buildTime > 0)
                {
                    percent = 1 - (float)timeLeft / (float)buildTime;
                }
            }
        }
    }

    private GameObject _upgradeBubble = null;
    private UpgradeArrowView m_upgradeArrowView = null;

    /// <summary>
    /// Cell under the footprint centre, converted from the fixed position.
    /// </summary>
    public virtual Int2 GetEntrancePoint()
    {
        Vector3 fixedPosition = GetFixedPosition(Position, Width, Height);
        return Int2.CreateFromFloat(fixedPosition.x, fixedPosition.z, true);
    }

    /// <summary>
    /// Picks the config class by app mode ("builder_class_name" or "battle_class_name"); asteroids
    /// exist only in Builder, and other modes log, restart the app and return null. Properties, id
    /// and code are set before At, because the At setter may start the completion timer, which
    /// needs them. The cell comes from x and from z, else y; the Position setter then syncs the
    /// model destinations.
    /// </summary>
    public static MapObject CreateBuilding(Dictionary<string, object> objData, int objId)
    {
        MapObject obj = null;

        int objectCode = int.Parse(DictionaryUtils.GetValueOrDefault(objData, "code", 0).ToString());
        var itemConfig = LibProcessor.GetConfigItemByCode(objectCode);

        if (itemConfig == null)
        {
            return null;
        }

        if (App.get.BuilderOrVisit())
        {
            string cs = DictionaryUtils.GetValueOrDefault(itemConfig, "builder_class_name", string.Empty).ToString();
            obj = MapObjectsCreator.Create(cs);

            if (obj == null)
            {
                return null;
            }

            if (App.get.AppState != AppState.Builder && obj is Asteroid)
            {
                return null;
            }

            if (objData.ContainsKey("state"))
            {
                obj.State = (int)objData["state"];
            }
        }
        else if (App.get.BattleOrReplay() || App.get.HijackBattleOrReplay())
        {
            string cs = DictionaryUtils.GetValueOrDefault(itemConfig, "battle_class_name", string.Empty).ToString();
            obj = MapObjectsCreator.Create(cs);

            if (obj == null)
            {
                return null;
            }

            // Debug option for staging: mines come back armed and limited-shot towers refilled to
            // their maximum.
            if (DebugTool.RecoverOpponentMines && Feature.IsItStage())
            {
                if (obj is BombBattleMapObject)
                {
                    objData["state"] = 2;
                }

                if (obj is TowerWithLimitedShots)
                {
                    objData["attacks_left"] = DictionaryUtils.GetValueOrDefault(itemConfig, "max_attacks", 0);
                }
            }

            if (objData.ContainsKey("state"))
            {
                obj.State = (int)objData["state"];
            }
        }
        else
        {
            zalleZo.Error("MapObject.CreateBuilding", "Application is in wrong state. Obj data " + DictionaryUtils.ToFxJson(objData));
            App.get.RestartApp(true);
            return null;
        }

        obj.Properties = itemConfig;
        obj.ObjectId = objId;
        obj.Code = objectCode;
        obj.ObjTimePair.Obj = obj;

        if (objData.ContainsKey("at"))
        {
            obj.At = (int)objData["at"];
        }
        else
        {
            obj.At = 0;
        }

        Int2 position = new Int2(0, 0, true);
        if (objData.ContainsKey("x"))
        {
            position.x = (int)objData["x"];
        }
        else
        {
            position.x = 0;
        }

        if (objData.ContainsKey("z"))
        {
            position.y = (int)objData["z"];
        }
        else if (objData.ContainsKey("y"))
        {
            position.y = (int)objData["y"];
        }
        else
        {
            position.y = 0;
        }

        obj.Position = position;

        return obj;
    }

    /// <summary>
    /// ObjectId is -1 for units; fixedClassName, when given, replaces the configured class name. In
    /// battle the unit starts in WaitingState through SetState, so that state's Enter runs.
    /// </summary>
    public static MapObject CreateUnit(int unitCode, string fixedClassName = "")
    {
        string classKeyName = string.Empty;
        if (App.get.BuilderOrVisit())
        {
            classKeyName = "builder_class_name";
        }
        else if (App.get.BattleOrReplay() || App.get.HijackBattleOrReplay())
        {
            classKeyName = "battle_class_name";
        }
        else
        {
            zalleZo.Error("MapObject.CreateUnit", "Application is in wrong state");
            App.get.RestartApp(true);
            return null;
        }

        string cs = string.Empty;


        var itemConfig = LibProcessor.GetConfigAllUnitsByCode(unitCode);

        cs = itemConfig[classKeyName].ToString();

        if (!string.IsNullOrEmpty(fixedClassName))
        {
            cs = fixedClassName;
        }

        MapObject obj = MapObjectsCreator.Create(cs);

        if (obj == null)
        {
            return null;
        }

        obj.ObjectId = -1;
        obj.Code = unitCode;
        obj.ObjTimePair.Obj = obj;
        obj.Properties = itemConfig;

        if (App.get.BattleOrReplay())
        {
            obj.SetState(new WaitingState(obj));
        }

        return obj;
    }

    /// <summary>
    /// Uses the real-state mapping in every mode, unlike ObjStateIsNormal, which reads the live
    /// state object.
    /// </summary>
    public bool RealStateIsNormal()
    {
        var s = GetObjStateBasedOnState(true);
        return s is NormalState || s is WaitForNormalState;
    }

    public bool ObjStateIsNormal()
    {
        return ObjState is NormalState || ObjState is WaitForNormalState;
    }

    public void ResetActionAndLastTime()
    {
        NextAction = null;
        LastActionAt = 0L;
    }

    /// <summary>
    /// With real state or in builder or visit mode: 0 cancel, 1 building, 3 working, 4 broken, 5
    /// full, 8 and 9 asteroid states, anything else wait-for-normal. In battle without real state,
    /// 2 gives wait-for-normal and every other value gives freeze.
    /// </summary>
    public virtual GameObjectState GetObjStateBasedOnState(bool realState = false)
    {
        GameObjectState newState = new WaitForNormalState(this);

        if (App.isInstantinated && (App.get.BuilderOrVisit() || realState))
        {
            if (State == 0) newState = new BuildingCancelState(this);
            else if (State == 1) newState = new BuildingProcessState(this);
            else if (State == 3) newState = new WorkingProcessState(this);
            else if (State == 4) newState = new BrokenState(this);
            else if (State == 5) newState = new FullState(this);
            else if (State == 8) newState = new CapturedResourceAsteroidState(this);
            else if (State == 9) newState = new PiratesAsteroidState(this);
        }
        else if (State != 2)
        {
            newState = new FreezeState(this);
        }

        return newState;
    }

    /// <summary>
    /// Applies the mapped state with StateChanged raised and then refreshes all bubbles.
    /// </summary>
    public virtual void SetObjStateBasedOnState()
    {
        SetState(GetObjStateBasedOnState(), false);
        UpdateBubbles();
    }

    public void UpdateBubbles()
    {
        UpdateProgressBubble();
        UpdateHintBubble();
        UpdateNameLevelBubble();
    }

    /// <summary>
    /// True for a factory whose linked research center is building by its real state.
    /// </summary>
    public bool ThisIsFactoryUpgrading()
    {
        return this is FactoryBuilderMapObject &&
               (this as FactoryBuilderMapObject).ResearchCenter != null &&
               (this as FactoryBuilderMapObject).ResearchCenter.GetObjStateBasedOnState(true) is BuildingProcessState;
    }

#region Buildsite animation
    private bool m_buildsiteIsDeployingNow = false;
    /// <summary>
    /// The setter raises BuildsiteStateChanged only when the value changes.
    /// </summary>
    public bool BuildsiteIsDeployngNow
    {
        get { return m_buildsiteIsDeployingNow; }
        set
        {
            if (m_buildsiteIsDeployingNow != value)
            {
                m_buildsiteIsDeployingNow = value;
                OnBuildsiteStateChanged();
            }
        }
    }

    private void OnBuildsiteStateChanged()
    {
        if (BuildsiteStateChanged != null)
            BuildsiteStateChanged();
    }

    public Callback BuildsiteStateChanged;

    /// <summary>
    /// Needing a buildsite means a fresh one plus the deploy animation job; if the pool has no
    /// buildsite the model is instantiated directly, and without a buildsite need the model is
    /// instantiated at once.
    /// </summary>
    public void StartBuildingFromDeployingState(bool in_isUpgradeBuilding)
    {
        if (NeedBuildsite())
        {
            RemoveBuildsite();
            SetupBuildsite();
            if (m_buildsiteObj != null)
            {
                BuildsiteIsDeployngNow = true;
                OnBuildsiteStateChanged();
                m_buildSiteDeployingJob = new Job(BuildsiteDeployngAnimationRoutine(in_isUpgradeBuilding));
            }
            else
            {
                InstantiateMapObject();
            }
        }
        else
        {
            RemoveBuildsite();
            InstantiateMapObject();
        }
    }

    /// <summary>
    /// Without a buildsite need any leftover one is removed; otherwise a buildsite is ensured and
    /// the looping work animation started.
    /// </summary>
    public void StartBuildindFromWorkState()
    {
        if (!NeedBuildsite())
        {
            RemoveBuildsite();
        }
        else
        {
            BuildsiteIsDeployngNow = false;
            if (m_buildsiteObj == null)
            {
                SetupBuildsite();
            }
            if (m_buildsiteObj != null)
            {
                m_buildSiteWorkingJob = new Job(BuildsiteWorkAnimationRoutine());
            }
        }
    }

    /// <summary>
    /// Placed at the footprint centre plus BuildsiteOffset and scaled by width.
    /// </summary>
    private void SetupBuildsite()
    {
        Vector3 buildsiteObjPos = GetFixedPosition(Position, Width, Height) + BuildsiteOffset;
        m_buildsiteObj = ObjectsPool.instance.request_obj_instance("buildsite", "1", buildsiteObjPos, Quaternion.identity, ObjectPrefabType.MapObject);
        if (m_buildsiteObj != null)
        {
            m_buildsiteObj.transform.localScale = GetBSLocalScale();

            m_buildsiteScript = m_buildsiteObj.GetComponent<BuildsiteProperties>();
        }
    }

    public virtual bool SpecialIsBuildingOrUpgrade()
    {
        return false;
    }

    /// <summary>
    /// Builds a list of buildsite clips and plays them in order, waiting for each to stop. An
    /// upgrade plays two deploy clips, then (except heroplaces) two wait clips, lowering the model
    /// at index 2 and instantiating at 3. A first build plays deploy, N random work clips and the
    /// second deploy, instantiating at N+1, so N = 2 gives index 3. Then the work loop starts.
    /// </summary>
    private IEnumerator BuildsiteDeployngAnimationRoutine(bool in_isUpgradeBuilding)
    {
        //Index of stage, where logical objct (that own collider and other logic) appear 
        int stageIndexForLiftUndeground = -1;
        // -1 never matches a list index, so heroplaces skip lowering and instantiation here.
        int stageIndexForInstantiateForBuilding = -1;

        var stageList = new List<string>(8);
        if (in_isUpgradeBuilding)
        {
            //Upgrading
            stageList.Add(m_buildsiteScript.FirstStageDeployAnimation);
            stageList.Add(m_buildsiteScript.SecondStageDeployAnimation);

            if (GetObjectType() != MapObjectType.Heroplace)
            {
                stageIndexForLiftUndeground = 2;
                stageList.Add(m_buildsiteScript.SecondStageWaitAnimation);

                stageIndexForInstantiateForBuilding = 3;
                stageList.Add(m_buildsiteScript.SecondStageWaitAnimation);
            }
        }
        else
        {
            //First building
            stageList.Add(m_buildsiteScript.FirstStageDeployAnimation);
            for (int i = 0; i < m_buildsiteScript.FirstStageWorkAnimationCountToPlay; i++)
            {
                stageList.Add(SelectRandomAnimation(m_buildsiteScript.FirstStageWorkAnimations));
            }

            if (GetObjectType() != MapObjectType.Heroplace)
            {
                stageIndexForInstantiateForBuilding = m_buildsiteScript.FirstStageWorkAnimationCountToPlay + 1;
                stageList.Add(m_buildsiteScript.SecondStageDeployAnimation);                
            }
        }

        for (int i = 0; i < stageList.Count; i++)
        {
            if (i == stageIndexForLiftUndeground)
            {
                LiftUndeground();

                ShowDustEffect();
            }

            if (i == stageIndexForInstantiateForBuilding)
            {
                // InstantiateMapObject calls Clear, which calls RemoveBuildsite; the flag keeps
                // the buildsite and this running job alive during that call.
                m_ignoreRemoveBuilsite = true;
                InstantiateForBuilding();
                m_ignoreRemoveBuilsite = false;

                ShowDustEffect();
            }

            var animationName = stageList[i];
            if (!string.IsNullOrEmpty(animationName) && m_buildsiteScript.AnimationItem != null)
            {
                m_buildsiteScript.AnimationItem.Play(animationName);
                while (m_buildsiteScript.AnimationItem != null && m_buildsiteScript.AnimationItem.IsPlaying(animationName))
                {
                    yield return null;
                }
            }
        }

        HideDustEffect();

        StartBuildindFromWorkState();
    }

    /// <summary>
    /// Plays random work clips while the real state is building, a factory upgrade runs, a subclass
    /// reports building, or (fixed at start) a battle build continues undestroyed; the state is
    /// re-read after each clip. It ends with the beams-down clip and removes the buildsite.
    /// </summary>
    private IEnumerator BuildsiteWorkAnimationRoutine()
    {
        if (m_buildsiteObj != null && m_buildsiteScript != null)
        {
            var itemAnimation = m_buildsiteScript.AnimationItem;
            var moveBeamsDownAnimationName = m_buildsiteScript.MoveBeamsDownAnimation;

            var animationList = new string[m_buildsiteScript.SecondStageWorkAnimations.Length];
            m_buildsiteScript.SecondStageWorkAnimations.CopyTo(animationList, 0);

            var currentState = GetObjStateBasedOnState(true);

            bool buildingInBattle = App.get.BattleOrReplay() && GetObjStateBasedOnState(true) is BuildingProcessState;

            while ((currentState is BuildingProcessState) || ThisIsFactoryUpgrading() || SpecialIsBuildingOrUpgrade() || (buildingInBattle && !IsDestroyed))
            {
                var animationName = SelectRandomAnimation(animationList);

                if (!string.IsNullOrEmpty(animationName))
                {
                    if (itemAnimation != null)
                    {
                        itemAnimation.Play(animationName);
                    }
                    while (itemAnimation != null && itemAnimation.IsPlaying(animationName))
                    {
                        yield return null;
                    }
                }

                currentState = GetObjStateBasedOnState(true);
            }

            if (!string.IsNullOrEmpty(moveBeamsDownAnimationName))
            {
                if (itemAnimation != null)
                {
                    itemAnimation.Play(moveBeamsDownAnimationName);
                }
                while (itemAnimation != null && itemAnimation.IsPlaying(moveBeamsDownAnimationName))
                {
                    yield return null;
                }
            }
        }
        else
        {
            zalleZo.Error(this, "BuildsiteWorkAnimationRoutine fail");
        }

        RemoveBuildsite();
    }

    private void HideBuilsiteTransform()
    {
        if (GameObject != null)
        {
            BuildsiteHideTransform hider = GameObject.GetComponent<BuildsiteHideTransform>();
            if (hider != null)
            {
                hider.Hide();
            }
        }
    }

    private void UnhideBuilsiteTransform()
    {
        if (GameObject != null)
        {
            BuildsiteHideTransform hider = GameObject.GetComponent<BuildsiteHideTransform>();
            if (hider != null)
            {
                hider.UnHide();
            }
        }
    }

    /// <summary>
    /// Parenting makes the buildsite follow the model while it is lifted.
    /// </summary>
    private void LinkBuilsiteTransformToObject()
    {
        if (m_buildsiteObj != null && ObjectTransform != null)
        {
            m_buildsiteObj.transform.parent = ObjectTransform;
        }
    }

    /// <summary>
    /// In squad war mode the state and code are synced from the squad war map first. When a
    /// buildsite exists or building should start, it is removed, a model is created if missing,
    /// placed at once on the ground and the work loop restarted.
    /// </summary>
    internal void SetBuildsiteForEditorMode(bool forSquadWar)
    {
        if (forSquadWar)
        {
            CheckStateForSquadWarMap();
        }

        if (m_buildsiteObj != null || (forSquadWar && ShouldStartBuilding(false, null)))
        {
            RemoveBuildsite();
            if (GameObject == null)
            {
                InstantiateForBuilding();
            }
            MoveGameObjectToXZImmediate();
            DestinationY = Vector3.zero;
            MoveGameObjectToYImmediate();
            StartBuildindFromWorkState();
        }
    }

    /// <summary>
    /// Rejects objects that are not building by any of the listed checks, several class ids and
    /// anything not needing a builder apart from obstacles. Candidates surviving those checks are
    /// pushed onto objectsList even when the later bomb and class id checks reject them. In the
    /// final expression &amp;&amp; binds tighter than ||, so class 45200 is excluded only from the
    /// battle branch.
    /// </summary>
    public bool ShouldStartBuilding(bool battleOrReplay, Stack<MapObject> objectsList)
    {
        MapObjectType objType = GetObjectType();
        if (this is Asteroid ||
            (!(ObjState is BuildingProcessState) &&
             !SpecialIsBuildingOrUpgrade() &&
             (objType != MapObjectType.Obstacle || !(ObjState is WorkingProcessState)) &&
             (!battleOrReplay || !(GetObjStateBasedOnState(true) is BuildingProcessState))))
        {
            return false;
        }

        if (ClassId == 91200)
        {
            return false;
        }

        bool isBuilding = (int)DictionaryUtils.GetValueOrDefault(Properties, "need_builder", 0) != 0;

        if (!isBuilding && objType != MapObjectType.Obstacle)
        {
            return false;
        }

        if (ClassId == 50100 ||
            ClassId == 90200)
        {
            return false;
        }

        if (objectsList != null)
        {
            objectsList.Push(this);
        }

        if (!isBuilding ||
            objType == MapObjectType.Bomb ||
            ClassId == 60100 ||
            ClassId == 90100)
        {
            return false;
        }

        return (ObjState is BuildingProcessState ||
               SpecialIsBuildingOrUpgrade() ||
               (battleOrReplay && GetObjStateBasedOnState(true) is BuildingProcessState) &&
               ClassId != 45200) &&
               ClassId != 51100;
    }

    /// <summary>
    /// Reads this object's entry under "map_sw" in our world; a non-zero state replaces the current
    /// one, and a different code swaps the config and rebuilds the model in place.
    /// </summary>
    private void CheckStateForSquadWarMap()
    {
        Dictionary<string, object> map_sw_dict = DictionaryUtils.GetValueOrDefault(LibModel.get.our_world, "map_sw", null) as Dictionary<string, object>;
        if (map_sw_dict == null)
        {
            return;
        }

        Dictionary<string, object> objectsDict = DictionaryUtils.GetValueOrDefault(map_sw_dict, ObjectId.ToString(), null) as Dictionary<string, object>;
        if (objectsDict == null)
        {
            return;
        }

        int newState = (int)DictionaryUtils.GetValueOrDefault(objectsDict, "state", 0);
        if (newState != 0) // here we have new correct state in object
        {
            State = newState;
            SetObjStateBasedOnState();
        }

        int newCode = (int)DictionaryUtils.GetValueOrDefault(objectsDict, "code", 0);
        if (newCode != Code)
        {
            Code = newCode;

            Properties = LibProcessor.GetConfigItemByCode(newCode);

            RemoveBuildsite();
            ReleaseGameObject(true);
            InstantiateForBuilding();

            MoveGameObjectToXZImmediate();
            MoveGameObjectToYImmediate();
        }
    }

    private void UnlinkBuilsiteTransformToObject()
    {
        if (m_buildsiteObj != null)
        {
            m_buildsiteObj.transform.parent = null;
        }
    }

    /// <summary>
    /// A buildsite scaled above 1.25 on any axis gets the big dust effect, e.g. width 4 gives 1.33,
    /// while width 3 gives 1.0 and the mid effect.
    /// </summary>
    private void ShowDustEffect()
    {
        if (m_buildsiteObj != null && m_buildsiteScript != null)
        {
            HideDustEffect();

            float scaleRatioForBigEffect = 1.25f;
            Vector3 scale = GetBSLocalScale();
            bool bigType = scale.x > scaleRatioForBigEffect || scale.y > scaleRatioForBigEffect || scale.z > scaleRatioForBigEffect;

            if (bigType)
            {
                m_buildsiteScript.DustEffectRootBig.SetActive(true);
            }
            else
            {
                m_buildsiteScript.DustEffectRootMid.SetActive(true);
            }
        }
    }

    private void HideDustEffect()
    {
        if (m_buildsiteObj != null && m_buildsiteScript != null && m_buildsiteScript.DustEffectRootBig != null && m_buildsiteScript.DustEffectRootMid != null)
        {
            m_buildsiteScript.DustEffectRootBig.SetActive(false);
            m_buildsiteScript.DustEffectRootMid.SetActive(false);
        }
    }

    /// <summary>
    /// The new model starts below ground at minus the bubble offset height and DestinationY at 0
    /// makes MoveY raise it; parts marked for hiding during construction are hidden.
    /// </summary>
    private void InstantiateForBuilding()
    {
        InstantiateMapObject(ObjState is BuildingProcessState || ThisIsFactoryUpgrading());
        if (ObjectTransform != null)
        {
            Vector3 newPos = ObjectTransform.position;
            newPos = new Vector3(newPos.x, -BubbleOffset.y, ObjectTransform.position.z);

            ObjectTransform.position = newPos;
            newPos.y = 0f;
            DestinationY = newPos;

            HideBuilsiteTransform();
        }
    }

    /// <summary>
    /// Sets only the target, so MoveY sinks the model below ground and parts marked for hiding are
    /// hidden.
    /// </summary>
    private void LiftUndeground()
    {
        if (ObjectTransform != null)
        {
            Vector3 newPos = ObjectTransform.position;
            newPos = new Vector3(newPos.x, -BubbleOffset.y, ObjectTransform.position.z);

            DestinationY = newPos;

            HideBuilsiteTransform();
        }
    }

    /// <summary>
    /// Uniform scale of Width over DEFAULT_BS_SCALE_FACTOR.
    /// </summary>
    protected virtual Vector3 GetBSLocalScale()
    {
        Vector3 newScale = Vector3.one * (Width / DEFAULT_BS_SCALE_FACTOR);
        return newScale;
    }

    /// <summary>
    /// Does nothing while the deploy routine is instantiating. Otherwise both buildsite jobs are
    /// stopped and the buildsite is unparented, reset to unit scale and returned to the pool, with
    /// dust hidden and references cleared.
    /// </summary>
    private void RemoveBuildsite()
    {
        if(m_ignoreRemoveBuilsite)
        {
            return ;
        }

        JobHelper.kill_job(m_buildSiteDeployingJob);
        JobHelper.kill_job(m_buildSiteWorkingJob);
        BuildsiteIsDeployngNow = false;
        if (m_buildsiteObj != null)
        {
            m_buildsiteObj.transform.parent = null;
            m_buildsiteObj.transform.localScale = Vector3.one;
            ObjectsPool.instance.disable_obj(m_buildsiteObj, "buildsite", "1", ObjectPrefabType.MapObject, true);
        }
        HideDustEffect();

        m_buildsiteObj = null;
        m_buildsiteScript = null;
    }

    /// <summary>
    /// A buildsite is needed while building by real state, while a factory upgrade runs or a
    /// subclass reports building, except for spaceport storages, heroplaces, bombs, military bases,
    /// factory research objects and three class ids.
    /// </summary>
    public bool NeedBuildsite()
    {
        MapObjectType type = GetObjectType();
        return (GetObjStateBasedOnState(true) is BuildingProcessState || ThisIsFactoryUpgrading() || SpecialIsBuildingOrUpgrade()) &&
               !IsSpaceportStorage() &&
               !IsHeroplace() &&
               type != MapObjectType.Bomb &&
               type != MapObjectType.MilitaryBase &&
               type != MapObjectType.FactoryResearch &&
               ClassId != 51100 &&
               ClassId != 90100 &&
               ClassId != 90200;
    }

    Job m_buildSiteDeployingJob = null;
    Job m_buildSiteWorkingJob = null;

    GameObject m_buildsiteObj = null;
    BuildsiteProperties m_buildsiteScript = null;
    bool m_ignoreRemoveBuilsite = false;
#endregion

    /// <summary>
    /// Military objects settle into TurretIdleState, everything else into NormalState, and the
    /// bubbles are refreshed.
    /// </summary>
    public virtual void ReadyForNormalState(long time)
    {
        if (GetObjectType() == MapObjectType.Military)
        {
            SetState(new TurretIdleState(this));
        }
        else
        {
            SetState(new NormalState(this));
        }

        UpdateBubbles();
    }

    #region AI

    public ModelMovementAlgorithm Function { get; set; }

    public ModelMovementAlgorithm[] BulletFunctions { get; set; }

    /// <summary>
    /// The queue is kept sorted by At in descending order, so the earliest action sits at the end.
    /// </summary>
    public void EnqueueExternalAIAction(AIAction action)
    {
        QueuedExternalAIActions.Add(action);
        QueuedExternalAIActions.Sort((l, r) => r.At.CompareTo(l.At));
    }

    public void ClearQueueExternalActions()
    {
        QueuedExternalAIActions.Clear();
    }

    public bool HasQueuedExternalActions()
    {
        return QueuedExternalAIActions.Count > 0;
    }

    /// <summary>
    /// Removes every action due at or before LastActionAt and returns the last removed, which by
    /// the descending sort is the earliest; the others are dropped, e.g. At 300, 200 and 100 with
    /// LastActionAt 250 removes 200 and 100 and returns 100.
    /// </summary>
    AIAction DequeueExternalAIAction()
    {
        if (!HasQueuedExternalActions())
        {
            return null;
        }

        List<AIAction> actionsToRemove = new List<AIAction>();
        for (int i = 0; i < QueuedExternalAIActions.Count; ++i)
        {
            AIAction action = QueuedExternalAIActions[i];
            if (LastActionAt >= action.At)
            {
                actionsToRemove.Add(action);
            }
        }

        for (int i = 0; i < actionsToRemove.Count; ++i)
        {
            QueuedExternalAIActions.Remove(actionsToRemove[i]);
        }

        if (actionsToRemove.Count == 0)
        {
            return null;
        }

        return actionsToRemove[actionsToRemove.Count - 1];
    }

    /// <summary>
    /// LastDequeuedAction holds the action only while it runs, so code called from it can see which
    /// one is executing.
    /// </summary>
    public void CheckAndExecuteQueuedExternalAction()
    {
        AIAction action = DequeueExternalAIAction();
        if (action == null)
        {
            return;
        }

        LastDequeuedAction = action;

        action.Action(LastActionAt);

        LastDequeuedAction = null;
    }

    public AIAction NextAction;
    public long LastActionAt;
    public List<AIAction> QueuedExternalAIActions = new List<AIAction>();
    public AIAction LastDequeuedAction;

    private bool _finishLastAction = false;

    public bool FinishLastAction
    {
        get
        {
            return _finishLastAction;
        }
        set
        {
            _finishLastAction = value;
        }
    }

    public AIAction LastAction;

    #endregion

    #region Getters

    public Vector3 GetFixedPosition()
    {
        return GetFixedPosition(Position, Width, Height);
    }

    /// <summary>
    /// Even sizes shift the centre half a cell towards negative x or z, e.g. width 2 at x 10 gives
    /// 9.5 and width 3 stays at 10.
    /// </summary>
    public static Vector3 GetFixedPosition(Int2 position, int width, int height)
    {
        Vector3 pos = position.ToVector3_XZ();
        return new Vector3(width % 2 != 0 ? pos.x : pos.x - .5f, pos.y, height % 2 != 0 ? pos.z : pos.z - .5f);
    }

    public bool CoordIsInsideObject(Int2 coord, bool strict)
    {
        if (!coord.Inited)
        {
            return false;
        }

        return CoordIsInsideObject(Position, coord, Width, Height, strict);
    }

    /// <summary>
    /// Inclusive test against GetRect's corners, so non-strict mode also accepts the ring one cell
    /// around the footprint.
    /// </summary>
    public static bool CoordIsInsideObject(Int2 objectPosition, Int2 coord, int width, int height, bool strict = false)
    {
        Int2 left, right;
        GetRect(objectPosition, out left, out right, width, height, strict);

        return coord.x >= left.x && coord.x <= right.x && coord.y >= left.y && coord.y <= right.y;
    }

    public List<Int2> GetObjectCoords()
    {
        return GetObjectCoords(Width, Height, Position);
    }

    public virtual List<Vector3> GetHeightSpecialCoords()
    {
        return null;
    }

    public virtual List<Int2> GetWalkableCoords()
    {
        return null;
    }

    /// <summary>
    /// Even sizes extend one more cell towards negative, e.g. width 3 covers offsets -1..1 and
    /// width 2 covers -1..0.
    /// </summary>
    public static List<Int2> GetObjectCoords(int width, int height, Int2 position)
    {
        List<Int2> coords = new List<Int2>();

        int halfWidth = width / 2;
        int halfHeight = height / 2;
        int modWidth = width % 2;
        int modHeight = height % 2;

        for (int x = -halfWidth; x < halfWidth + modWidth; x++)
        {
            for (int y = -halfHeight; y < halfHeight + modHeight; y++)
            {
                coords.Add(new Int2(position.x + x, position.y + y, true));
            }
        }

        return coords;
    }

    /// <summary>
    /// The offset is doubled and trimmed evenly off each side, e.g. width 5 with offset 1 keeps
    /// offsets -1..1. An empty list comes back when twice the offset reaches both width and height.
    /// </summary>
    public List<Int2> GetObjectCoordsWithEdgeOffset(int in_edgeOffset)
    {
        List<Int2> coords = new List<Int2>();
        in_edgeOffset *= 2;
        if (in_edgeOffset < Width || in_edgeOffset < Height)
        {
            int halfWidth = (Width - in_edgeOffset) / 2;
            int halfHeight = (Height - in_edgeOffset) / 2;
            int modWidth = Width % 2;
            int modHeight = Height % 2;

            for (int x = -halfWidth; x < halfWidth + modWidth; x++)
            {
                for (int y = -halfHeight; y < halfHeight + modHeight; y++)
                {
                    coords.Add(new Int2(Position.x + x, Position.y + y, true));
                }
            }
        }
        return coords;
    }

    public void GetRect(Int2 pos, out Int2 leftCorner, out Int2 rightCorner, bool strict = true)
    {
        GetRect(pos, out leftCorner, out rightCorner, Width, Height, strict);
    }

    /// <summary>
    /// Strict corners are the inclusive footprint and non-strict ones grow by one cell each way,
    /// e.g. width 3 at x 10 gives 9..11 or 8..12, and width 2 gives 9..10.
    /// </summary>
    public static void GetRect(Int2 pos, out Int2 leftCorner, out Int2 rightCorner, int width, int height, bool strict = true)
    {
        int hw = width / 2;
        int hh = height / 2;

        int modWidth = width % 2;
        int modHeight = height % 2;

        leftCorner = pos;
        leftCorner.x -= (hw + (strict ? 0 : 1));
        leftCorner.y -= (hh + (strict ? 0 : 1));

        rightCorner = pos;
        rightCorner.x += (hw + modWidth - 1 + (strict ? 0 : 1));
        rightCorner.y += (hh + modHeight - 1 + (strict ? 0 : 1));
    }

    #endregion

    #region TimerMethods

    private Job _timerJob;

    public void KillTimer()
    {
        JobHelper.kill_job(_timerJob);
    }

    /// <summary>
    /// Polls every frame until At is reached, then finishes the action.
    /// </summary>
    private IEnumerator TimerRoutine()
    {
        while (GetDueTime() > 0)
        {
            yield return null;
        }

        ExecuteOnFinish();
    }

    /// <summary>
    /// Stops any earlier timer; an already due At finishes at once instead of starting a job.
    /// </summary>
    public void StartTimer()
    {
        KillTimer();

        if (GetDueTime() <= 0)
        {
            ExecuteOnFinish();
        }
        else
        {
            _timerJob = new Job(TimerRoutine());
        }
    }

    /// <summary>
    /// Seconds until At by server time; zero or negative means due.
    /// </summary>
    public int GetDueTime()
    {
        return At - SyncQueue.get.serverTimeSec;
    }

    /// <summary>
    /// Executes the finish action as a dry run first and commits only when it returns no error;
    /// process additionally sends the queued requests.
    /// </summary>
    public virtual void ExecuteOnFinish(bool process = true)
    {
        OnFinishAction action = new OnFinishAction(Code, State, ObjectId, SyncQueue.get.serverTimeSec);
        string res = action.Execute(true);

        if (string.IsNullOrEmpty(res))
        {
            action.Execute(false);

            if (process)
            {
                LibProcessor.get.ProcessRequests(false);
            }
        }
    }

    #endregion

    public void SetLayer(string layerName)
    {
        if (GameObject != null)
        {
            ObjectLayer.SetLayerForObject(GameObject, LayerMask.NameToLayer(layerName));
        }
    }

    public void SetLayer(int layer)
    {
        if (GameObject != null)
        {
            ObjectLayer.SetLayerForObject(GameObject, layer);
        }
    }

    /// <summary>
    /// Applies DefaultLayer only when the layer differs, so an object that never left it is
    /// untouched.
    /// </summary>
    public void SetDefaultLayer()
    {
        if (GameObject != null && GameObject.layer != DefaultLayer)
        {
            SetLayer(DefaultLayer);
        }
    }

    /// <summary>
    /// Returns every pooled helper tied to the model: view and effects controller, highlight,
    /// resource counters, touch handler, special selection effect, hidden selection parts, bubbles,
    /// buildsite, damage prefab, backlayer and global subscriptions.
    /// </summary>
    public virtual void Clear()
    {
        _previousState = null;

        ResetViewController();
        EffectsController = null;

        ResetHighlight();
        ResetResourceCollectedData();

        UnsubscribeToTouchEvent();
        ClearSpecialSelectedEffect();

        EnableSelectedTranforms();

        ReturnAllBubbles();

        RemoveBuildsite();
        ClearDamage();

        ReleaseBacklayer();

        UnsubscribeFromBeforeMaterialTextureChanged();
        UnsubscribeFromGameCameraModeChanged();
    }

    protected virtual void ResetViewController()
    {
    }

    /// <summary>
    /// Returns every bubble kind and stops the two bubble animation jobs, which would otherwise
    /// keep touching returned objects.
    /// </summary>
    public void ReturnAllBubbles()
    {
        ReturnProgressBubbleToPool();
        ReturnHintBubbleToPool();
        ReturnNameLevelBubbleToPool();
        ReturnCollectBubbleToPool();
        ReturnCollectBubbleCountToPool();
        ReturnUpgradeBubbleToPool();
        ReturnAsteroidBubbleToPool();
        ReturnTargetBubbleToPool();

        JobHelper.kill_job(_bubblesDisapperanceJob);
        JobHelper.kill_job(_bubbleCountDisappearJob);
    }

    /// <summary>
    /// Requires a finished tutorial and excludes obstacles, decor and several classes. Objects
    /// under construction qualify only when the construction is an upgrade, with class 90100
    /// checked against "upg_ship" instead of "upgrade".
    /// </summary>
    public bool InfoActionAvailable()
    {
        if (!LibModel.get.TutorialCompleted())
        {
            return false;
        }

        MapObjectType type = GetObjectType();

        return type != MapObjectType.Obstacle &&
               type != MapObjectType.Decor &&
               ClassId != 51100 &&
               ClassId != 50100 &&
               !(App.get.AppState == AppState.Visit && ClassId == 90200) &&
               Array.IndexOf(Classes, "broken_mil_base") == -1 &&
               ((ClassId != 90100 &&
                 (Array.IndexOf(Classes, "upgrade") != -1 || !(ObjState is BuildingProcessState))) ||
                (ClassId == 90100 &&
                 (Array.IndexOf(Classes, "upg_ship") != -1 || !(ObjState is BuildingProcessState))));
    }

    /// <summary>
    /// Collects "info", squad, factory and command center actions, then per class name the config
    /// actions for the current state merged with the "-1" any-state list without overwriting. An
    /// action is added once and only when it is not auto or server, its name passes the check and
    /// the object id is allowed.
    /// </summary>
    public virtual List<string> GetAvailableActions()
    {
        List<string> actions = new List<string>();
        if (InfoActionAvailable())
        {
            actions.Add("info");
        }

        AddSquadActions(actions);
        AddFactoryActions(actions);
        AddMilitaryBaseActions(actions);
        AddCommandCenterActions(actions);

        for (int i = 0; i < Classes.Length; i++)
        {
            string className = Classes[i];

            var config = Config.get.Value<Dictionary<string, object>>("actions", className);

            if (config == null)
            {
                continue;
            }

            Dictionary<string, object> actionsList = null;

            if (config.ContainsKey(State.ToString()))
            {
                actionsList = config[State.ToString()] as Dictionary<string, object>;
            }
            if (config.ContainsKey("-1"))
            {
                if (actionsList != null)
                {
                    var actionWithAnyState = config["-1"] as Dictionary<string, object>;
                    foreach (var kvp in actionWithAnyState)
                    {
                        if (!actionsList.ContainsKey(kvp.Key))
                        {
                            actionsList.Add(kvp.Key, kvp.Value);
                        }
                    }
                }
                else
                {
                    actionsList = config["-1"] as Dictionary<string, object>;
                }
            }

            if (actionsList != null)
            {
                foreach (string key in actionsList.Keys)
                {
                    ActionType actionType = LibProcessor.get.GetActionType(key);
                    if (!actions.Contains(key) &&
                        actionType != ActionType.auto && 
                        actionType != ActionType.server &&
                        LibProcessor.get.CheckActionName(key) &&
                        LibProcessor.get.CheckAllowedId(ObjectId))
                    {
                        actions.Add(key);
                    }
                }
            }
        }

        return actions;
    }

 
    /// <summary>
    /// Offers "edit_base" only in Builder mode after the tutorial, when the command center level
    /// found through our world's upgrades reaches min_cc_lvl_base_edit.
    /// </summary>
    private void AddCommandCenterActions(List<string> actions)
    {
        MapObjectType mapObjectType = GetObjectType();
        if (mapObjectType != MapObjectType.CommandCenter ||
            !App.isInstantinated || !LibModel.isInstantinated || App.get.AppState != AppState.Builder || !LibModel.get.TutorialCompleted())
        {
            return;
        }

        int code = LibModel.get.GetFromOurWorldNoDry("user", "upgrades", 40100.ToString());

        var itemConfig = LibProcessor.GetConfigItemByCode(code);
        if (itemConfig == null)
        {
            return;
        }
        int level = (int)DictionaryUtils.GetValueOrDefault(itemConfig, "level", 0);

        if (level >= ConfigConstants.min_cc_lvl_base_edit)
        {
            actions.Add("edit_base");
        }
    }

    private void AddMilitaryBaseActions(List<string> actions)
    {
    }

    /// <summary>
    /// Skipped in preview mode; factories add "reinforce" when reinforcements exist and take over
    /// their research center's actions.
    /// </summary>
    private void AddFactoryActions(List<string> actions)
    {
        if (LibModel.PreviewMode)
        {
            return;
        }

        var factory = this as FactoryBuilderMapObject;
        if (factory != null)
        {
            if (factory.GetReinforce().Count > 0)
            {
                actions.Add("reinforce");
            }

            var researchCenterActions = factory.ResearchCenter.GetAvailableActions();
            for (int i = 0; i < researchCenterActions.Count; i++)
            {
                if (actions.Contains(researchCenterActions[i]))
                {
                    continue;
                }
                actions.Add(researchCenterActions[i]);
            }
        }
    }

    /// <summary>
    /// The squad base gets "request" in Builder mode once a level one squad building exists, and
    /// "squad" only in a normal state.
    /// </summary>
    private void AddSquadActions(List<string> actions)
    {
        bool squadLevelOneBuilt = SquadBuilderMapObject.AtLeastSquadLevelOneBuilt();

        if (squadLevelOneBuilt && LibModel.get.TutorialCompleted() && ClassId == 45200)
        {
            if (App.get.AppState == AppState.Builder)
            {
                if (ObjStateIsNormal())
                {
                    actions.Add("squad");
                }
                actions.Add("request");
            }
        }
    }

#region Alpha

    private static bool _alphaShaderIsInit = false;
    private static int _alphaShaderPropID = -1;
    private static Shader _alphaShader;

    /// <summary>
    /// Runs once per process; later calls reuse the shader and property id found the first time.
    /// </summary>
    private static void TryInitAlphaShader()
    {
        if (_alphaShaderIsInit) { return; }
        _alphaShaderIsInit = true;

        _alphaShader = Shader.Find("Mobile/Transparent/Unlit (Custom Alpha)");
        _alphaShaderPropID = Shader.PropertyToID("_Alpha");
    }

    private bool _materalInited = false;
    private Material _initialMaterial = null;
    private Material _alphaMaterial = null;

    /// <summary>
    /// Does nothing without a LODScript. The first call copies the first renderer's material,
    /// switches it to the alpha shader and stores alpha in it; later calls switch every LOD
    /// renderer between that copy and the original, so alpha takes effect only on the first call.
    /// </summary>
    public void SetAlpha(float alpha, bool setToDefault = false)
    {
        if (LODScript != null)
        {
            TryInitAlphaShader();

            List<Renderer> rendOfAllLods = LODScript.GetRenderObjectsFromAllLods();
            if (!_materalInited)
            {
                _materalInited = true;

                if(rendOfAllLods != null && rendOfAllLods.Count > 0)
                {
                    _initialMaterial = rendOfAllLods[0].material;
                    _alphaMaterial = new Material(_initialMaterial);
                    _alphaMaterial.shader = _alphaShader;
                    _alphaMaterial.SetFloat(_alphaShaderPropID, alpha);
                }
            }
            
            Material material = setToDefault ? _initialMaterial : _alphaMaterial;

            if (material != null)
            {
                foreach(Renderer rend in rendOfAllLods)
                {
                    rend.material = material;
                }
            }
        }
    }
#endregion

    public bool m_underDroneBayBuff = false;
    protected int _auraDmgIncrease = 0;

    public int HPBuffValue;
    public int DroneBayBuffPercent;

    /// <summary>
    /// Registers with the repair plate renderer on becoming true and unregisters on becoming false;
    /// equal values do nothing.
    /// </summary>
    public bool UnderDroneBayBuff
    {
        get
        {
            return m_underDroneBayBuff;
        }
        set
        {
            if (m_underDroneBayBuff != value)
            {
                m_underDroneBayBuff = value;

                if (m_underDroneBayBuff)
                {
                    SelectRepairPlateRenderMgr.instance.RegisterMapObject(this);
                }
                else
                {
                    SelectRepairPlateRenderMgr.instance.UnegisterMapObject(this);
                }
            }
        }
    }

    /// <summary>
    /// Clears the flag directly, without touching the plate renderer registration.
    /// </summary>
    public void ResetUnderDroneBayBuffFlag()
    {
        m_underDroneBayBuff = false;
    }

    public bool IsAuraDmgApplied
    {
        get { return _auraDmgIncrease != 0; }
    }

    /// <summary>
    /// Repeated equal values do nothing; otherwise subclasses hear of the change, and a non-zero
    /// increase registers with the damage plate renderer while zero unregisters.
    /// </summary>
    internal void AuraDmgIncreaseApplied(int auraDmgIncrease)
    {
        if (_auraDmgIncrease == auraDmgIncrease)
            return;
        _auraDmgIncrease = auraDmgIncrease;
        AuraDmgChanged();

        if (IsAuraDmgApplied)
        {
            IncreaseDamagePlateRenderMgr.instance.RegisterMapObject(this);
        }
        else
        {
            IncreaseDamagePlateRenderMgr.instance.UnegisterMapObject(this);
        }
    }


    protected virtual void AuraDmgChanged()
    {

    }

    internal virtual int GetAuraDmgIncreaseVal()
    {
        return 0;
    }


    private int _droneBayBuffRange = -1;

    /// <summary>
    /// Buffed "BuffRange" read once and cached.
    /// </summary>
    public int DroneBayBuffRange
    {
        get
        {
            if (_droneBayBuffRange >= 0)
            {
                return _droneBayBuffRange;
            }

            _droneBayBuffRange = GetBuffedProperty("BuffRange");

            return _droneBayBuffRange;
        }
    }

    /// <summary>
    /// Only drone bays not marked deleted spread the buff. Every object found on a cell in range,
    /// except decor, statues, military bases, bombs, obstacles and the bay itself, gets the flag,
    /// the percent and a new HP; objects covering several cells are processed once per cell.
    /// </summary>
    public void RefreshBuff(MapObject[,] mapObjectsByPosition, int lowBorder, int highBorder, int mapOffset)
    {
        if ((!(this is DronBayBuilderMapObject) && !(this is DronBayBattleMapObject)) ||
            Deleted)
        {
            return;
        }

        int buffPercent = GetBuffedProperty("HPBuff");

        List<Int2> drB = GetCircleCoords(lowBorder, highBorder, mapOffset);
        for (int i = 0; i < drB.Count; i++)
        {
            MapObject passedItem = mapObjectsByPosition[drB[i].x, drB[i].y];

            if (passedItem == null)
            {
                continue;
            }

            MapObjectType type = passedItem.GetObjectType();
            if (type == MapObjectType.Decor
                || type == MapObjectType.Statue || type == MapObjectType.MilitaryBase
                || type == MapObjectType.Bomb || type == MapObjectType.Obstacle || passedItem == this)
            {
                continue;
            }

            passedItem.UnderDroneBayBuff = true;
            passedItem.DroneBayBuffPercent = buffPercent;
            passedItem.SetHPBuff();
        }
    }

    /// <summary>
    /// Scans a square of side 2R+1 around the bay, skipping indices outside the borders, and keeps
    /// cells whose squared distance is below 2R², e.g. R 3 keeps (3,2) at 13 but not (3,3) at 18;
    /// mapOffset is subtracted from the kept indices.
    /// </summary>
    private List<Int2> GetCircleCoords(int lowBorder, int highBorder, int mapOffset)
    {
        List<Int2> coords = new List<Int2>();
        int rectSide = DroneBayBuffRange * 2;
        int rectSize = rectSide + 1;
        Int2 leftCorner;
        Int2 rightCorner;
        float xOffset = Position.x + 0.5f;
        float yOffset = Position.y + 0.5f;
        float distance = DroneBayBuffRange * rectSide;

        GetRect(Position, out leftCorner, out rightCorner, rectSize, rectSize, true);

        for (int i = leftCorner.x; i <= rightCorner.x; i++)
        {
            if (i < lowBorder || i >= highBorder)
            {
                continue;
            }

            for (int u = leftCorner.y; u <= rightCorner.y; u++)
            {
                if (u < lowBorder || u >= highBorder)
                {
                    continue;
                }

                float dx = Mathf.Abs(((float)i + .5f) - xOffset);
                float dy = Mathf.Abs(((float)u + .5f) - yOffset);
                float dist = dx * dx + dy * dy;

                if (dist < distance)
                {
                    coords.Add(new Int2(i - mapOffset, u - mapOffset, true));
                }
            }
        }

        return coords;
    }

    public void UpdateHPBuff()
    {
        if (!UnderDroneBayBuff)
        {
            return;
        }
        SetHPBuff();
    }

    /// <summary>
    /// The base is HPMax, or the UpgradeFrom config's hitpoints during an upgrade build; with
    /// integer math 1000 and 20% give HP 1200 and HPBuffValue 200.
    /// </summary>
    private void SetHPBuff()
    {
        int newHPMax = HPMax;
        int upgradeFrom = (int)DictionaryUtils.GetValueOrDefault(Properties, "UpgradeFrom", -1);

        if (ObjState is BuildingProcessState && upgradeFrom != -1)
        {
            Dictionary<string, object> res = LibProcessor.GetConfigItemByCode(upgradeFrom);

            if (res != null)
            {
                newHPMax = Config.GetBuffedValueForItem(ClassId, "Hitpoints", res, IsOurWorldForProperty());
            }
        }

        HP = newHPMax + ((newHPMax * DroneBayBuffPercent) / 100);
        HPBuffValue = HP - newHPMax;
    }

    public virtual string GetBoostPrefabName()
    {
        return string.Empty;
    }

    /// <summary>
    /// Seconds left until the building's boost expires, relative to server time
    /// </summary>
    public virtual int BoostTill
    {
        // Reads "boost_till" from our world, the visited one or the opponent's in battle; zero or
        // negative means no active boost.
        get
        {
            int boostTill = 0;
            Dictionary<string, object> world = LibModel.get.world;
            if (App.get.AppState == AppState.Visit)
            {
                world = LibModel.get.visit_world;
            }

            if (App.get.BattleOrReplay())
            {
                world = LibModel.get.opponent;
            }

            LibModel.get.ExecuteOnWorld(world, delegate
            {
                boostTill = LibModel.get.Get("map", this.ObjectId.ToString(), "boost_till");
            });

            return boostTill - SyncQueue.get.serverTimeSec;
        }
    }

    private bool _isMoving = false;

    public bool IsMoving
    {
        get
        {
            return _isMoving;
        }
    }

    public void SetIsMoving(bool isMoving)
    {
        _isMoving = isMoving;
    }

    /// <summary>
    /// Ignored while moving, without ObjectTransform, while building and when a non-factory still
    /// has a buildsite; an active boost replaces highlighting.
    /// </summary>
    public void CheckBoost(bool fade = false)
    {
        if (_isMoving)
        {
            return;
        }

        if (ObjectTransform == null || (GetObjStateBasedOnState(true) is BuildingProcessState) || (!(this is FactoryBuilderMapObject) && m_buildsiteObj != null))
        {
            return;
        }

        if (BoostTill > 0)
        {
            ResetHighlight();

            RegisterBoost(fade);
        }
        else
        {
            UnregisterBoost(fade);
        }

    }

    public void UnregisterBoost(bool fade = false)
    {
        BoostGameObjectRenderMgr.instance.UnregisterMapObject(this, fade);
    }

    public void RegisterBoost(bool fade)
    {
        BoostGameObjectRenderMgr.instance.RegisterMapObject(this, fade);
    }

    public void UnregisterFreeze(bool fade)
    {
        FreezeGameObjectRenderMgr.instance.UnregisterMapObject(this, fade);
    }

    public virtual void RegisterFreeze(bool fade)
    {
        FreezeGameObjectRenderMgr.instance.RegisterMapObject(this, fade);
    }

    public virtual void ResetCollectChecked()
    {
        _collectChecked = false;
    }

    /// <summary>
    /// The first call returns false, later ones true except when RefreshCollectCounter is a
    /// multiple of 6, e.g. 12.
    /// </summary>
    public bool CollectChecked()
    {
        bool ret = _collectChecked && ((RefreshCollectCounter % COLLECTCHECK_INTERVAL) != 0);
        _collectChecked = true;
        return ret;
    }

    public int RefreshCollectCounter = 0;
    private bool _collectChecked = false;

    internal void SetDestroyed()
    {
        IsDestroyed = true;
    }

    /// <summary>
    /// True for everything outside the listed types, classes and units.
    /// </summary>
    public bool HasUpgradeArrow()
    {
        MapObjectType mapObjectType = GetObjectType();
        bool hasArrow = mapObjectType == MapObjectType.Bomb ||
                        mapObjectType == MapObjectType.Wall ||
                        mapObjectType == MapObjectType.Decor ||
                        mapObjectType == MapObjectType.Statue ||
                        mapObjectType == MapObjectType.Obstacle ||
                        ClassId == 90100 ||
                        ClassId == 90200 ||
                        ClassId == 50100 ||
                        mapObjectType == MapObjectType.Asteroid ||
                        this is Unit;

        return !hasArrow;
    }

    /// <summary>
    /// A dry-run UpgradeAction decides: no error shows the arrow, an error hides it. Research
    /// center arrows go to their factory when the city map finds one.
    /// </summary>
    public void SetUpgradeBubble()
    {
        if (!this.HasUpgradeArrow()) { return; }

        UpgradeAction action = new UpgradeAction(Code, State, ObjectId);
        string resError = action.Execute();

        MapObject factory = null;
        if (this is FactoryResearchCenter && App.isInstantinated && App.get.CityMapView != null)
        {
            factory = App.get.CityMapView.FindFactoryForResearchCenterId(ObjectId);
        }

        if (string.IsNullOrEmpty(resError))
        {
            if (factory != null)
            {
                factory.RequestUpgradeBubble();
            }
            else
            {
                this.RequestUpgradeBubble();
            }
        }
        else
        {
            if (factory != null)
            {
                factory.ReturnUpgradeBubbleToPool();
            }
            else
            {
                ReturnUpgradeBubbleToPool();
            }
        }
    }

    /// <summary>
    /// A new arrow starts fully transparent and fades in; an existing one is kept.
    /// </summary>
    public void RequestUpgradeBubble()
    {
        if (this.GameObject != null && _upgradeBubble == null)
        {
            _upgradeBubble = ObjectsPool.instance.request_obj_instance("800006", "1", GetUpgradeBubblePosition(), Quaternion.identity, ObjectPrefabType.Bubble);

            if (_upgradeBubble == null)
            {
                return;
            }

            _upgradeBubble.SetActive(true);

            m_upgradeArrowView = _upgradeBubble.GetComponent<UpgradeArrowView>();
            if (m_upgradeArrowView == null)
            {
                return;
            }

            m_upgradeArrowView.SetFullTransparency();
            m_upgradeArrowView.FadeIn();
        }
    }

    /// <summary>
    /// Corner cell at the high-x, high-z end of the footprint: width 3 at x 10 gives 11 and width 2
    /// gives 10.
    /// </summary>
    protected virtual Vector3 GetUpgradeBubblePosition()
    {
        Vector3 pos = GetFixedPosition(Position, Width, Height);
        pos.x += Width / 2f - .5f;
        pos.y = UPGRADE_BUBBLE_HEIGHT;
        pos.z += Height / 2f - .5f;

        return pos;
    }

    private void HideUpgradeBubble()
    {
        if (_upgradeBubble == null)
        {
            return;
        }

        m_upgradeArrowView.FadeOut();
    }

    /// <summary>
    /// Not shown in BaseEditor; repositions the arrow before fading it in.
    /// </summary>
    private void ShowUpgradeBubble()
    {
        if (App.isInstantinated && App.get.AppState == AppState.BaseEditor)
        {
            return;
        }

        if (_upgradeBubble == null)
        {
            return;
        }

        _upgradeBubble.transform.position = GetUpgradeBubblePosition();
        m_upgradeArrowView.FadeIn();
    }

    private bool IsConsumingResourceWhileWorking()
    {
        return ClassId == 90100 ||
               ClassId == 50100 ||
               ClassId == 70100 ||
               IsHeroplace();
    }

    /// <summary>
    /// Only storages, spaceport storages and mines report their "Resource"; anything else or an
    /// unparsable value gives none.
    /// </summary>
    public ResourceType GetStoringResource()
    {
        if ((this is StorageBuilderMapObject ||
            this is SpaceportStorageBuilderMapObject ||
            this is MineBuilderMapObject))
        {
            ResourceType type;
            if (EnumUtils.TryParse<ResourceType>(DictionaryUtils.GetValueOrDefault(Properties, "Resource", string.Empty), out type))
            {
                return type;
            }
        }

        return ResourceType.none;
    }

    /// <summary>
    /// Building objects report "BuildResource" except class 91200; working objects of the consuming
    /// classes use recharge resource, subclass value or gold ore for heroplaces.
    /// </summary>
    public ResourceType GetConsumingResource()
    {
        ResourceType type;

        if (ObjState is BuildingProcessState && ClassId != 91200)
        {
            if (EnumUtils.TryParse<ResourceType>(DictionaryUtils.GetValueOrDefault(Properties, "BuildResource", string.Empty), out type))
            {
                return type;
            }
        }
        else if (ObjState is WorkingProcessState && IsConsumingResourceWhileWorking())
        {
            if (ClassId == 90100 && EnumUtils.TryParse<ResourceType>(DictionaryUtils.GetValueOrDefault(Properties, "recharge_res", string.Empty), out type))
            {
                return type;
            }
            else if (ClassId == 50100)
            {
                return GetConsumingResourceInWorkingState();
            }
            else if (ClassId == 70100)
            {
                return GetConsumingResourceInWorkingState();
            }
            else if (IsHeroplace())
            {
                return ResourceType.gold_ore;
            }
        }

        return ResourceType.none;
    }
    
    protected virtual ResourceType GetConsumingResourceInWorkingState()
    {
        return ResourceType.none;
    }

    /// <summary>
    /// Reads the unit class from this map entry's outParamName in our or the visited world, follows
    /// user upgrades to a code, and returns that unit's "Resource", falling back to uranium.
    /// </summary>
    protected ResourceType GetConsumingResourceByUnitByParamName(string outParamName)
    {
        Dictionary<string, object> world = LibModel.get.our_world;
        if (App.get.AppState == AppState.Visit)
        {
            world = LibModel.get.visit_world;
        }

        int buildingClass = 0;
        int code = 0;
        LibModel.get.ExecuteOnWorld(world, delegate
        {
            buildingClass = LibModel.get.Get("map", this.ObjectId.ToString(), outParamName);
            code = LibModel.get.Get("user", "upgrades", buildingClass.ToString());
        });

        var itemConfig = LibProcessor.GetConfigAllUnitsByCode(code);
        if (itemConfig == null)
        {
            return ResourceType.uranium;
        }

        ResourceType type = ResourceType.uranium;
        if (EnumUtils.TryParse<ResourceType>(DictionaryUtils.GetValueOrDefault(itemConfig, "Resource", ResourceType.uranium), out type))
        {
            return type;
        }

        return ResourceType.uranium;
    }

    public virtual bool ShowRadius()
    {
        MapObjectType type = GetObjectType();
        return type == MapObjectType.Military || type == MapObjectType.Bomb || IsDroneBay() || ClassId == 45200;
    }

    public bool IsDroneBay()
    {
        return ClassId == 80100;
    }

    public bool IsCrius()
    {
        return ClassId == 46400;
    }

    public bool IsDecor()
    {
        return GetObjectType() == MapObjectType.Decor;
    }

    public bool IsStatue()
    {
        return Array.IndexOf(Classes, "statue") != -1;
    }

    /// <summary>
    /// Decor and statues share one tag per kind; other objects are tagged by code.
    /// </summary>
    public string GetEditTag()
    {
        if (IsDecor())
        {
            return ShopCategory.Decorations.ToString();
        }
        if (IsStatue())
        {
            return "statue".ToString();
        }

        return Code.ToString();
    }

    public bool PositionCanBeEdited()
    {
        return PositionCanBeEditedInternal(ClassId);
    }

    private static bool PositionCanBeEditedInternal(int classId)
    {
        return classId != 60100 && classId != 51100 && classId != 50100 &&
               classId != 50200 &&
               classId != 90300 &&
               classId != 90100 &&
               classId != 90200 &&
               classId != 91100 &&
               classId != 91200;
    }


    /// <summary>
    /// True for two obstacle class ids.
    /// </summary>
    internal static bool IsObstacle(int classId)
    {
        return classId == 91100 ||
               classId == 91200;
    }

    /// <summary>
    /// Unknown codes and asteroids cannot be moved; otherwise the class id rule applies.
    /// </summary>
    public static bool PositionCanBeEditedByCode(int code)
    {
        var itemConfig = LibProcessor.GetConfigItemByCode(code);

        if (itemConfig == null)
            return false;

        int classID = (int)DictionaryUtils.GetValueOrDefault(itemConfig, "class_id", 0);

        return !IsAsteroid(itemConfig) && PositionCanBeEditedInternal(classID);
    }

    internal static bool IsAsteroid(Dictionary<string, object> itemConfig)
    {
        bool result = false;
        string[] classes = DictionaryUtils.GetValueOrDefault(itemConfig, "classes", null) as string[];
        if (classes != null)
        {
            result = Array.IndexOf(classes, "asteroid") != -1;
        }

        return result;
    }

    /// <summary>
    /// Compares the current cell with the model's x and y for this id in the given section.
    /// </summary>
    public bool PositionHasChanged(string mapSection)
    {
        string id = ObjectId.ToString();
        int modelX = LibModel.get.Get(mapSection, id, "x");
        int modelY = LibModel.get.Get(mapSection, id, "y");

        return Position.x != modelX || Position.y != modelY;
    }

    /// <summary>
    /// Integer arithmetic before conversion: range 200 gives 10 and 210 also gives 10.
    /// </summary>
    public virtual float GetMaxDiameter()
    {
        return GetBuffedProperty("AttackRange") * 2 / 40;
    }

    public virtual float GetMinDiameter()
    {
        return GetBuffedProperty("MinAttackRange") * 2 / 40;
    }

    public bool IsHeroplace()
    {
        return GetObjectType() == MapObjectType.Heroplace;
    }

    private bool IsSpaceportStorage()
    {
        return ClassId == 31200 || ClassId == 31300 ||
               ClassId == 31400;
    }

    public bool IsWall()
    {
        return GetObjectType() == MapObjectType.Wall;
    }

    public virtual bool ReleaseEvenBeforeFinishLastAction()
    {
        return false;
    }

    public virtual void SetStoppedState()
    {
        SetState(new BuilderSceneStoppedState(this));
    }

    public virtual int GetHeroLevel()
    {
        return 0;
    }

    /// <summary>
    /// Needs prepared highlight resources. Materials are restored and collected again from the
    /// model by shader name, switched to the highlight shader, and a fade-in job starts unless one
    /// is already running, which then picks up the new direction.
    /// </summary>
    public void StartHighlight()
    {
        if (!ObjectHiglightOnSelect.HighlightResourcesPrepared)
            return;

        RestoreInitialShaders();

        if (_materialsToHighlight.Count == 0)
            ObjectHiglightOnSelect.FindObjectsForHighlight(_materialsToHighlight, GameObject.transform, "FXGL/Unlit/UnlitMain(s+4)");

        if (_materialsToHighlight.Count == 0)
            return;

        ObjectHiglightOnSelect.SetupHighlightShader(_materialsToHighlight);

        _switchOn = true;
        
        if (_higlightJob == null || !_higlightJob.running)
        {
            _higlightJob = Job.make(Higlight());
        }
    }

    /// <summary>
    /// Flips the direction to fade-out; a running job reverses on its next frame.
    /// </summary>
    public void RemoveHighlight()
    {
        if (!ObjectHiglightOnSelect.HighlightResourcesPrepared)
            return;

        _switchOn = false;

        if (_higlightJob == null || !_higlightJob.running)
            _higlightJob = Job.make(Higlight());
    }

    private List<Material> _materialsToHighlight = new List<Material>();
    private Job _higlightJob = null;
    private float m_currentHighlightValue = 0f;
    private bool _switchOn = false;

    /// <summary>
    /// True while switched on or while the fade job still runs, which
    /// BeforeMaterialTextureChangedHandler relies on.
    /// </summary>
    public bool Highlighted
    {
        get
        {
            return _switchOn || JobHelper.is_running(_higlightJob);
        }
    }

    /// <summary>
    /// Fades the highlight value in at 12 per second (about 0.08 s to full) or out at 2 per second
    /// (0.5 s), mapping it to a shader value between 1.0 and 1.6. After a fade-out the original
    /// shaders are restored.
    /// </summary>
    IEnumerator Higlight()
    {
        if(_materialsToHighlight.Count == 0)
        {
            RestoreInitialShaders();
            yield break;
        }

        while (_switchOn ? m_currentHighlightValue < 1f : m_currentHighlightValue > 0f)
        {
            float dt = Time.deltaTime;
            if (!_switchOn)
            {
                m_currentHighlightValue += -dt * 2f;
            }
            else
            {
                m_currentHighlightValue += dt * 12f;
            }

            m_currentHighlightValue = Mathf.Clamp01(m_currentHighlightValue);

            const float maxHighlightMaterialValue = 0.6f;
            float currentHiglightMaterialValue = 1.0f + m_currentHighlightValue * maxHighlightMaterialValue;
            ObjectHiglightOnSelect.SetupHighlightColorForShader(_materialsToHighlight, currentHiglightMaterialValue);

            yield return null;
        }

        if (!_switchOn)
        {
            RestoreInitialShaders();
        }
    }

    void RestoreInitialShaders()
    {
        ObjectHiglightOnSelect.RestoreInitialShaders(_materialsToHighlight);

        _materialsToHighlight.Clear();
    }

    /// <summary>
    /// Stops any fade and restores shaders immediately, with no fade-out.
    /// </summary>
    private void ResetHighlight()
    {
        JobHelper.kill_job(_higlightJob);
        RestoreInitialShaders();
    }

    public virtual bool IgnoreHighlight()
    {
        return BoostTill > 0;
    }

    public virtual bool ActiveInBattle()
    {
        return false;
    }

    /// <summary>
    /// Concatenates group, shop sort id and code as text, so group 2, sort 5 and code 123 give
    /// "25123"; comparison is by string.
    /// </summary>
    internal string GetSortAttribute()
    {
        int group;

        MapObjectType type = GetObjectType();

        if (type == MapObjectType.CommandCenter)
        {
            group = 0;
        }
        else if (type == MapObjectType.Statue)
        {
            group = 7;
        }
        else if (type == MapObjectType.Heroplace || ClassId == 45200 || ClassId == 70100 || ClassId == 75100)
        {
            group = 3;
        }
        else if (this is DronBayBuilderMapObject)
        {
            group = 1;
        }
        else if (type == MapObjectType.Resource)
        {
            group = 2;
        }
        else if (type == MapObjectType.Military || type == MapObjectType.Wall)
        {
            group = 4;
        }
        else if (type == MapObjectType.Bomb)
        {
            group = 5;
        }
        else if (type == MapObjectType.Decor)
        {
            group = 6;
        }
        else
        {
            group = 8;
        }

        int symbosSortId = (int)DictionaryUtils.GetValueOrDefault(Properties, "shop_sort_id", 0);

        return string.Format("{0}{1}{2}", group.ToString(), symbosSortId.ToString(), Code.ToString());
    }

    public virtual int GetAISortId()
    {
        return ObjectId + BUILDINGS_ID_ADD;
    }

    /// <summary>
    /// Height 3 moves y by +1, height 2 by 0, and height 1 by 0 and then +1.
    /// </summary>
    public virtual Int2 UpdateRallyPosition(Int2 rallyPosition, bool setWithinWalkableBorders)
    {
        rallyPosition.y = rallyPosition.y + Height/2 + Height % 2 - 1; //fix rally position with -1 of the unit from the center 
        if (Height == 1)
        {
            rallyPosition.y = rallyPosition.y + 1;
        }

        return rallyPosition;
    }

    public virtual Int2 UpdateRallyPositionForDrone(Int2 rallyPosition)
    {
        return rallyPosition;
    }
    
    internal virtual void EnterSwitchState()
    {
    }

    internal virtual void LeaveSwitchState()
    {
    }
    public virtual Vector3 DefaultBuildsiteOffset
    {
        get { return Vector3.zero; }
    }

    public virtual string GetStringLevel()
    {
        var itemConfig = Properties;
        if (ObjState is BuildingProcessState && UpgradeOrUpgShipClass())
        {
            itemConfig = LibProcessor.GetConfigItemByCode((int)DictionaryUtils.GetValueOrDefault(Properties, "UpgradeFrom", 0));
        }
        int level = (int)DictionaryUtils.GetValueOrDefault(itemConfig, "level", 0);
        string levelHint = ClassId == 60200 || level <= 0 ? string.Empty : string.Format(" " + GlobalConstants.ShopStrings.LevelFormat, level.ToString());
        return levelHint;
    }
    public virtual bool ShouldSkipDeployingBuildsite()
    {
        return false;
    }

    internal virtual string GetCodeForRendererInfo()
    {
        return Code.ToString();
    }

    internal virtual void SetDefenders(System.Collections.Generic.SortedDictionary<int, System.Collections.Generic.List<MapObject>> _defenders)
    {
    }

    internal virtual bool IgnoreResChangedSound()
    {
        return false;
    }

    internal virtual bool IgnoreBrokenStateSoundOnEnter()
    {
        return false;
    }

    internal virtual bool IgnoreBrokenStateSoundOnLeave()
    {
        return false;
    }

#region GameCameraMode

    private bool _subscribeToGameCameraModeChanged = false;

    /// <summary>
    /// Needs a camera and a model and subscribes once; units, walls and military bases never follow
    /// camera modes.
    /// </summary>
    public void SubscribeToGameCameraModeChanged()
    {
        if (!GameCamera.isInstantinated)
        {
            return;
        }

        if (_subscribeToGameCameraModeChanged)
        {
            return;
        }

        if (GameObject == null)
        {
            return;
        }

        MapObjectType type = GetObjectType();
        if (type == MapObjectType.Unit || type == MapObjectType.Wall || type == MapObjectType.MilitaryBase)
        {
            return;
        }

        GameCamera.instance.CameraModeChanged += OnGameCameraModeChangedHandler;
        _subscribeToGameCameraModeChanged = true;
    }

    public void UnsubscribeFromGameCameraModeChanged()
    {
        if (!GameCamera.isInstantinated)
        {
            return;
        }

        GameCamera.instance.CameraModeChanged -= OnGameCameraModeChangedHandler;
        _subscribeToGameCameraModeChanged = false;
    }

    public void OnGameCameraModeChangedHandler(GameCamera.CameraMode mode)
    {
        ControlActivityByGameCameraMode(GameObject, mode);
    }

    /// <summary>
    /// Squad war and hijack modes hide the model, asteroid mode shows only objects tagged
    /// "CampaignAsteroid", and normal mode shows everything else.
    /// </summary>
    private void ControlActivityByGameCameraMode(GameObject go, GameCamera.CameraMode mode)
    {
        if (go == null) { return; }

        string goTag = go.tag;

        switch (mode)
        {
            case GameCamera.CameraMode.SquadWar:
                go.SetActive(false);
                break;
            case GameCamera.CameraMode.Hijack:
            case GameCamera.CameraMode.HijackBuilder:
                go.SetActive(false);
                break;
            case GameCamera.CameraMode.Asteroids:
                go.SetActive(goTag == "CampaignAsteroid");
                break;
            case GameCamera.CameraMode.Normal:
            default:
                go.SetActive(goTag != "CampaignAsteroid");
                break;
        }
    }
#endregion

    #region Get for UI

    internal virtual string GetRadiusPrefabCode()
    {
        return "999999";
    }

    internal virtual bool CanHaveSelection()
    {
        return true;
    }

    internal virtual int GetForwardAngle()
    {
        return 0;
    }

    internal virtual void OnSwitchAttackType()
    {
    }

    #endregion

    #region Resource Loster Bubble

    /// <summary>
    /// Sum of lost resources across types, used by SetCollected for most objects.
    /// </summary>
    public CostValueType ResourceLost = new CostValueType(0, ResourceType.none);
    public string ResourceBubbleCode = "800005";

    public string ResourceCollected = String.Empty;

    public CrystalType? Crystal;

    private Job _bubblesDisapperanceJob = null;
    private Job _bubbleCountDisappearJob = null;

    private GameObject _resCountBubble = null;

    /// <summary>
    /// Per-type totals in slots 0, 1 and 2 for command centers, which list every type.
    /// </summary>
    CostValueType[] ResLostForCC = new CostValueType[] {new CostValueType(0, ResourceType.none),
                                                        new CostValueType(0, ResourceType.none),
                                                        new CostValueType(0, ResourceType.gold_ore)};

    private Job _resLostCountJob;

    #region ResourceLost
    /// <summary>
    /// Waits one real-time second, or until destruction, to gather hits, then replaces any running
    /// count bubble. Command centers show each non-zero type on its own line; other objects show
    /// the single total, and the count bubble starts.
    /// </summary>
    private IEnumerator ResLostCountRoutine()
    {
        float startedAt = Time.realtimeSinceStartup;
        while (Time.realtimeSinceStartup - startedAt < 1f && !IsDestroyed)
        {
            yield return null;
        }

        if (IsDestroyed) yield return null;

        if (_bubbleCountDisappearJob != null && _bubbleCountDisappearJob.running)
        {
            JobHelper.kill_job(_bubbleCountDisappearJob);
            if (_resCountBubble != null)
            {
                ObjectsPool.instance.disable_obj(_resCountBubble,
                    "800005", "1", ObjectPrefabType.Bubble, false);
            }

            _resCountBubble = null;
        }

        if (!(this is CommandCenterBattleMapObject) && !(this is PirateCommandCenter))
        {
            SetCollected(ResourceLost);
        }
        else
        {
            ResourceCollected = string.Empty;
            if (ResLostForCC[0].Value > 0)
            {
                ResourceCollected = "#M+" + ResLostForCC[0].Value + "##";
            }
            if (ResLostForCC[1].Value > 0)
            {
                ResourceCollected += "\n#G+" + ResLostForCC[1].Value + "##";
            }
            if (ResLostForCC[2].Value > 0)
            {
                ResourceCollected += "\n#Y+" + ResLostForCC[2].Value + "##";
            }
        }


        _bubbleCountDisappearJob = new Job(BubbleCountDisappearRoutine());
    }

    /// <summary>
    /// A zero or negative value leaves the text empty; otherwise the value is wrapped in the markup
    /// for its type, e.g. 150 minerals.
    /// </summary>
    public void SetCollected(CostValueType res)
    {
        ResourceCollected = string.Empty;
        if (res.Value <= 0)
        {
            return;
        }

        if (res.Type == ResourceType.minerals)
        {
            ResourceCollected = "#M+" + res.Value + "##";
        }
        else if (res.Type == ResourceType.uranium)
        {
            ResourceCollected = "#G+" + res.Value + "##";
        }
        else if (res.Type == ResourceType.gold_ore)
        {
            ResourceCollected = "#Y+" + res.Value + "##";
        }
    }

    #endregion

    #endregion
   
    #region target bubble
    public int TargetBubbleAttackerId
    {
        get { return _targetBubbleAttackerId; }
    }

    /// <summary>
    /// Battle only; the bubble shows for TARGET_BUBBLE_TIME from the first hit, since a running
    /// timer is not restarted by later hits, and the attacker id is updated each time.
    /// </summary>
    public void UpdateTargetBubble(int attackerId)
    {
        if(App.get.BuilderOrVisit())
            return;
        
        if (ObjectTransform == null)
        {
            return;
        }

        if (_targetBubble == null)
        {
            _targetBubble = ObjectsPool.instance.request_obj_instance("800004", "1", GameObject.transform.position, Quaternion.identity, ObjectPrefabType.Bubble);
        }

        if (_targetBubble == null)
        {
            return;
        }

        _targetBubbleAttackerId = attackerId;

        if (_disableTargetBubbleJob == null || !_disableTargetBubbleJob.running)
        {
            _disableTargetBubbleJob = new Job(DisableTargetBubbleRoutine());
        }
    }

    private IEnumerator DisableTargetBubbleRoutine()
    {
        if (_targetBubble == null)
        {
            yield break;
        }

        float time = TARGET_BUBBLE_TIME;

        while (time > 0f)
        {
            time -= Time.smoothDeltaTime;
            yield return null;
        }

        ReturnTargetBubbleToPool();
    }

    /// <summary>
    /// Stops the timer first so it cannot return the bubble a second time.
    /// </summary>
    public void ReturnTargetBubbleToPool()
    {
        StopDisableTargetBubbleJob();

        if (_targetBubble != null)
        {
            ObjectsPool.instance.disable_obj(_targetBubble, "800004", "1", ObjectPrefabType.Bubble, false);
        }
        _targetBubble = null;
    }

    private void StopDisableTargetBubbleJob()
    {
        JobHelper.kill_job(_disableTargetBubbleJob);
    }

    private Job _disableTargetBubbleJob = null;
    private GameObject _targetBubble = null;
    private int _targetBubbleAttackerId = 0;
    #endregion target bubble

    #region BubbleHelpers

    protected void ReturnNameLevelBubbleToPool()
    {
        if (_nameLevelBubble != null)
        {
            ObjectsPool.instance.disable_obj(_nameLevelBubble, "800003", "1", ObjectPrefabType.Bubble, false);
            _nameLevelBubble = null;
        }
    }

    protected void ReturnHintBubbleToPool()
    {
        if (_hintBubble != null)
        {
            ObjectsPool.instance.disable_obj(_hintBubble, "800002", "1", ObjectPrefabType.Bubble, false);
            _hintBubble = null;
        }
    }

    public void ReturnUpgradeBubbleToPool()
    {
        if (_upgradeBubble != null)
        {
            ObjectsPool.instance.disable_obj(_upgradeBubble, "800006", "1", ObjectPrefabType.Bubble, false);
            _upgradeBubble = null;
        }
    }

    protected virtual void ReturnAsteroidBubbleToPool()
    {
        if (_asteroidBubble != null)
        {
            ObjectsPool.instance.disable_obj(_asteroidBubble, "800100", "1", ObjectPrefabType.Bubble, false);
            _asteroidBubble = null;
        }
    }

    protected virtual void ReturnProgressBubbleToPool()
    {
        _lastIconClassForProgress = -1;
        if (_progressBubble != null)
        {
            ObjectsPool.instance.disable_obj(_progressBubble, "800001", "1", ObjectPrefabType.Bubble, false);
            _progressBubble = null;
        }
    }

    #endregion

    internal virtual bool SkipInBattle()
    {
        return false;
    }

    protected virtual void InitBacklayerOnInstantiate(bool buildingProcessPrefab)
    {
        if (!buildingProcessPrefab)
        {
            InitBacklayer();
        }
    }

    private bool _deleted;

    /// <summary>
    /// Deleting lifts the model high, drops the drone bay buff and hides the backlayer; undeleting
    /// lowers it and re-registers the backlayer. Selection-hidden parts follow either way.
    /// </summary>
    public bool Deleted
    {
        get
        {
            return _deleted;
        }
        set
        {
            _deleted = value;

            if (_deleted)
            {
                UnderDroneBayBuff = false;
                LiftUpHigh();
                HideBacklayer();
            }
            else
            {
                LiftDown();
                HideBacklayer();
                ShowBacklayer();
            }

            UpdateSelectedTransforms();
        }
    }

    private bool _selected;

    /// <summary>
    /// The name bubble updates first; the backlayer and upgrade arrow hide on selection and return
    /// on deselection, followed by effects, hooks, sound and selection-hidden parts.
    /// </summary>
    public bool Selected
    {
        get
        {
            return _selected;
        }
        set
        {
            _selected = value;

            UpdateNameLevelBubble();

            if (_selected)
            {
                HideBacklayer();
                HideUpgradeBubble();
            }
            else
            {
                ShowBacklayer();
                ShowUpgradeBubble();
            }

            CheckSpecialSelectedEffect();
            OnSelectedChanged();
            SelectedSound();
            UpdateSelectedTransforms();
        }
    }

    /// <summary>
    /// Both destinations go to the spawn position, so MoveXZ and MoveY glide the model there.
    /// </summary>
    public virtual void SyncModelPositionWithPosition()
    {
        Vector3 pos = GetInstantiatePosition();
        DestinationXZ = pos;
        DestinationY = pos;
    }

    public void UpdateBackLayer(bool hide)
    {
    }

    /// <summary>
    /// Only when selected; several class ids have their own tap sound and the rest use the default.
    /// </summary>
    protected void SelectedSound()
    {
        if (!Selected)
        {
            return;
        }

        switch (ClassId)
        {
            case 40100:
                MapObjPlay3DSound("buildings", "tap_command_center");
                break;
            case 45200:
                MapObjPlay3DSound("buildings", "tap_squad_base");
                break;
            case 50100:
                MapObjPlay3DSound("buildings", "tap_factory");
                break;
            case 50200:
            case 90300:
                MapObjPlay3DSound("buildings", "tap_data_center");
                break;
            case 75100:
                MapObjPlay3DSound("buildings", "tap_laboratory");
                break;
            case 70100:
                MapObjPlay3DSound("buildings", "tap_laboratory_research");
                break;
            case 80100:
                MapObjPlay3DSound("buildings", "tap_drone_bay");
                break;
            case 90100:
                MapObjPlay3DSound("buildings", "tap_ship");
                break;
            case 46200:
                MapObjPlay3DSound("buildings", "tap_atlas_heroplace");
                break;
            case 46300:
                MapObjPlay3DSound("buildings", "tap_kratos_heroplace");
                break;
            case 46400:
                MapObjPlay3DSound("buildings", "tap_crius_heroplace");
                break;
            case 30400:
                MapObjPlay3DSound("buildings", "tap_minerals_storage");
                break;
            case 30600:
                MapObjPlay3DSound("buildings", "tap_gold_ore_storage");
                break;
            default:
                DefaultSelectedSound();
                break;
        }
    }
}
