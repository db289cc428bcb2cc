using UnityEngine;
using System.Collections.Generic;

public class GlobalMapEnvViewController : MonoBehaviour
{

    [System.Serializable]
    public class ParallaxLayer
    {
        /**
         * Трансформ слоя с объектами созвездий в скайбоксе
         **/
        public Transform LayerTransform;

        /**
         * Коэффициент скорости движения объектов созвездий 
         **/
        public float LayerTransformMoveSpeed;
    }

    public enum ENV_MODE
    {
        LOCAL_MAP = 0,
        GLOBAL_MAP = 1,
        BLUR_SCREEN = 2,
        PRELOADER_SCREEN = 3,
        HIJACK_MAP = 4,
        HIJACK_BUILDER_MAP = 5    
    }

    /**
     * Корневой объект со всеми объектами, задействованными в локальной карте: Земля, скайбокс, объекты, задействованные для локальной сцены
     **/
    public GameObject LandBaseRootObj;

    /**
     * Корневой объект со всеми объектами, задействованными в глобальной карте: Скайбокс, астероиды, объекты, задействованные для глобальной сцены
     **/
    public GameObject GlobalMapRootObj;
    /**
     * Контейнер окружения, содержит общие объекты для локальной и глобальной карты,
     * в размер которых попадают математические области для корректного отображения в видимой части экрана объектов фона, 
     * например, ScanRadar - для ареала астероидов
     **/
    public GameObject EnvCommomRoot;
    /**
     * Объекты окружения, участвующего на экране заставки
     **/
    public GameObject EnvBlurScreen;
    /**
     * Объекты окружения, участвующего на экране прелоадера
     **/
    public GameObject EnvPreloader;
    /**
     * Объекты окружения, участвующего на хайджаке миссионки
     **/
    public GameObject HijackMapRootObj;
    /**
     * Объекты окружения, участвующего на строительства объекта при взломе миссионки
     **/
    public GameObject HijackBuilderMapRootObj;
    /**
     * Объект камеры, применяемый на основном экране загрузки
     **/
    public Camera SplashScreenCamera;
    /**
     * Объект скайбокса
     **/
    public GameObject EnvSkyBox;
    /**
     * Позиция старта скайбокса (0,0,0 - наиболее часто встречающаяся)
     * используется для вычисления разницы позиций в дальнейшем
     **/
    public Vector3 WorldStartPos;
    public GameObject SquadWarGlowGroup;


    /**
     * Коллекция слоёв со слоями, объекты в которых (в скайбоксе) двигаются с некоторым коэффициентом
    **/
    public ParallaxLayer[] ParallaxLayers = null;

    ENV_MODE m_currentEnvMode = ENV_MODE.GLOBAL_MAP;
    /**
     * Корневой объект с объектами для Локальной и глобальной карт
     **/
    private GameObject m_globalMapObjectsRoot;
    /**
     * Был ли подписан на смену камеры, необходимо для проверочек перед отпиской
     **/
    bool _subscribedToGameCameraModeChanged;
    GameCamera.CameraMode m_currentGameCameraMode;
    /**
     * Был ли определён объект скайбокса (для проверочек)
     **/
    bool m_skyboxInit = false;    
    bool m_skyboxExist = false;
    int m_skyboxStartLayer = -1;
    /**
     * Заблокировать нулевой трансформ скайбокса (необходимо в режимах экранов, чтобы просто держать скайбокс в статическом положении)
     **/
    bool m_lockTransform = false;
    bool m_lockEnvModeSplashScreen = false;
    /**
     * Текущая позиция скайбокса
     **/
    Vector3 m_actualPosition = new Vector3();
    /**
     * Заранее заданная трансформ-ссылка скайбокса (чтобы не давить лишний раз кэш)
     **/
    Transform m_envSkyBoxTransform = null;
    
    public GameObject ScanRadarObj;

    //----------------------------------------------------------------------------------------------------------
    // Comets
    public string[] CometPrefabNameArray = null;
    
    public float CometsMoveFieldRadius = 50000.0f;
    public float RandomOffsetRadius    = 500.0f;
    public Vector2 RandomSpeed = new Vector2(0.1f, 0.5f);
    
    public Vector2 GenerateNewCometTimeInterval = new Vector2(2.0f, 5.0f);
    public Transform CometRootTransform;
    private float m_nextCometTimeRemaining = 0;
    private int   m_nextCommetIndex = 0;
    
    private HashSet<CometMover> m_cometSet = new HashSet<CometMover>();

    public int MaxCometCount = 3;
    //----------------------------------------------------------------------------------------------------------

    static bool s_envIsActive = true;
    //----------------------------------------------------------------------------------------------------------
    public Transform GlobalMapObjectsRootTransform
    { get {return m_globalMapObjectsRoot.transform; } }
    //----------------------------------------------------------------------------------------------------------
    void Awake()
    {
        SubscribeToGameCameraModeChanged();
        m_globalMapObjectsRoot = new GameObject("GlobalMapObjectsRoot_(generated)");
        TransformHelper.ResetTransform(m_globalMapObjectsRoot.transform);

        SetActiveWithCheck(m_globalMapObjectsRoot, (m_currentEnvMode == ENV_MODE.GLOBAL_MAP));

        OnGameCameraModeChangedHandler(m_currentGameCameraMode);        
    }
    
    void OnDestroy()
    {                
        UnsubscribeToGameCameraModeChanged();
    }
    //----------------------------------------------------------------------------------------------------------
    public void SubscribeToGameCameraModeChanged()
    {
        if (_subscribedToGameCameraModeChanged)
            return;
        
#if !SERVER_DRIVEN_GAMEPLAY
		MonoSingleton<GameCamera>.instance.CameraModeChanged += OnGameCameraModeChangedHandler;
#endif
        _subscribedToGameCameraModeChanged = true;
    }

    public void UnsubscribeToGameCameraModeChanged()
    {
        if (!MonoSingleton<GameCamera>.isInstantinated)
        {
            return;
        }

#if !SERVER_DRIVEN_GAMEPLAY
		MonoSingleton<GameCamera>.instance.CameraModeChanged -= OnGameCameraModeChangedHandler;
#endif
        _subscribedToGameCameraModeChanged = false;
    }
    //----------------------------------------------------------------------------------------------------------|
    public void OnGameCameraModeChangedHandler(GameCamera.CameraMode mode)
    {                                                                                                           
        m_currentGameCameraMode = mode;
        
        bool showScanRadar = false;
        bool enableGlobalMap = false;
        bool enableSquadWarGlow = false;
        bool enableHijackMap = false;
        bool enableHijackBuilderMap = false;
        
        switch (mode)
        {
            case GameCamera.CameraMode.Normal:
                {
                    SwitchEnvRootObjectsByMode(ENV_MODE.LOCAL_MAP);
                    break;
                }
            case GameCamera.CameraMode.Asteroids:
                {
                    SwitchEnvRootObjectsByMode(ENV_MODE.GLOBAL_MAP);
                    enableGlobalMap = true;
                    showScanRadar   = true;
                    break;
                }
            case GameCamera.CameraMode.SquadWar:
                {
                    SwitchEnvRootObjectsByMode(ENV_MODE.GLOBAL_MAP);
                    enableGlobalMap = true;
                    enableSquadWarGlow = true;
                    break;
                }
            case GameCamera.CameraMode.Hijack:
                {
                    SwitchEnvRootObjectsByMode(ENV_MODE.HIJACK_MAP);
                    enableHijackMap = true;
                    enableHijackBuilderMap = true;
                    break;
                }
            case GameCamera.CameraMode.HijackBuilder:
                {
                    SwitchEnvRootObjectsByMode(ENV_MODE.HIJACK_BUILDER_MAP);
                    enableHijackBuilderMap = true;
                    enableHijackMap = true;
                    break;
                }
        }
        
        if(showScanRadar == true)
        {
            SetVisibleRaduisImpl(true, ClassSingleton<LibModel>.get.GetOurAsteroidScanRadius());
        }
        else
        {
            SetVisibleRaduisImpl(false, 0.0f);
        }
        
        SetActiveWithCheck(m_globalMapObjectsRoot, enableGlobalMap); 
        SetActiveWithCheck(SquadWarGlowGroup, enableSquadWarGlow);
        SetActiveWithCheck(HijackMapRootObj, enableHijackMap);
        SetActiveWithCheck(HijackBuilderMapRootObj, enableHijackBuilderMap);
    }
    //----------------------------------------------------------------------------------------------------------|
    void Update()
    { 
        UpdateImpl();
    }
    //----------------------------------------------------------------------------------------------------------|
    private void TryInitSkybox()
    {
        if (m_skyboxInit)
            return; //я был инициализирован! пошел !
        m_skyboxInit = true;

        if (EnvSkyBox != null)
        {
            m_skyboxExist = true;
            m_skyboxStartLayer = EnvSkyBox.layer;
            m_envSkyBoxTransform = EnvSkyBox.transform;
        }
        else
        {
            zalleZo.Error(this, "!!! Cant FindObject Skybox for layer setup");
        }
    }
    //----------------------------------------------------------------------------------------------------------|
    public void UpdateParallaxPos(Vector3 in_position)
    {
        m_actualPosition = in_position;
        if (m_lockTransform)
            return; //мы заблокированы трансформом ! мы неподвижны в скайбоксе ! :'(

        TryInitSkybox();

        if (m_skyboxExist)
        {
            m_envSkyBoxTransform.localPosition = m_actualPosition;
            Vector3 diffBetweenCurrentPointAndStart = (m_actualPosition - WorldStartPos);

            for (int i = 0; i < ParallaxLayers.Length; i++)
            {
                var currentLayer = ParallaxLayers[i];
                currentLayer.LayerTransform.position = WorldStartPos + diffBetweenCurrentPointAndStart * currentLayer.LayerTransformMoveSpeed;
            }
        }
    }
    //----------------------------------------------------------------------------------------------------------|
    private void SwitchEnvRootObjectsByMode(ENV_MODE in_mode)
    {
        if (m_lockEnvModeSplashScreen == true)
            return;        
        
        m_currentEnvMode = in_mode;
        SwitchEnvRootObjectsByModeImpl(in_mode);
    }
    //----------------------------------------------------------------------------------------------------------|
    private void SetActiveWithCheck(GameObject go, bool active)
    {
        if(go == null)
            return;
        
        go.SetActive(active);        
    }
    //----------------------------------------------------------------------------------------------------------|
    public void SetEnvActive(bool is_active)
    {
        s_envIsActive = is_active;
        SwitchEnvRootObjectsByMode(m_currentEnvMode);
    }
    //----------------------------------------------------------------------------------------------------------|
    public void SetupSkyboxBlurScreenMode(bool in_splashScreenOn, bool in_isBlurScreen, int in_layer)
    {
        TryInitSkybox();

        if (in_splashScreenOn)
        {
            SwitchEnvRootObjectsByMode(in_isBlurScreen ? ENV_MODE.BLUR_SCREEN : ENV_MODE.PRELOADER_SCREEN);
            m_lockEnvModeSplashScreen = true;
        }
        else
        {
            m_lockEnvModeSplashScreen = false;
            
            if(m_currentGameCameraMode == GameCamera.CameraMode.Hijack || m_currentGameCameraMode == GameCamera.CameraMode.HijackBuilder)
            {
                SwitchEnvRootObjectsByMode(ENV_MODE.HIJACK_MAP);
            }
            else
            {
                SwitchEnvRootObjectsByMode((m_currentGameCameraMode == GameCamera.CameraMode.Normal) ? ENV_MODE.LOCAL_MAP : ENV_MODE.GLOBAL_MAP);
            }
        }

        if (m_skyboxExist)
        {
            if (in_splashScreenOn)
            {
                SetLayerToSkyBoxObject(in_layer);
                if (m_envSkyBoxTransform != null)
                    m_envSkyBoxTransform.localPosition = Vector3.zero;
                m_lockTransform = true;
            }
            else
            {
                SetLayerToSkyBoxObject(m_skyboxStartLayer);
                if (m_envSkyBoxTransform != null)
                    m_envSkyBoxTransform.localPosition = m_actualPosition;
                m_lockTransform = false;
            }
        }

        if(SplashScreenCamera != null)
           SplashScreenCamera.gameObject.SetActive(in_splashScreenOn);
    }
    //----------------------------------------------------------------------------------------------------------|
    private void SetLayerToSkyBoxObject(int in_layer)
    {
        if (EnvSkyBox != null)
        {
           EnvSkyBox.layer = in_layer;
        }
    }
    //----------------------------------------------------------------------------------------------------------|
    // пережитки от KGameMapSkyBox
    public void SetEnableCloudLogic(bool enable)
    {
    }
    //----------------------------------------------------------------------------------------------------------|
    public void DisableAllLadders()
    {
    }
    //________________________________________Impl______________________________________________________________|
    private void SwitchEnvRootObjectsByModeImpl(ENV_MODE in_mode)
    {
        bool enableLocalMap=false;
        bool enableGlobalMap = false;        
        bool enableBlurScreen = false;
        bool enablePreloader = false;
        bool enableCommonRoot = false;
        bool enableHijackMap = false;

        if(s_envIsActive == true)
        {                                                
            switch(in_mode)
            {
                case ENV_MODE.LOCAL_MAP:
                {
                    enableLocalMap = true;
                    enableCommonRoot = true;
                    break;
                }
                case ENV_MODE.GLOBAL_MAP:
                {
                    enableGlobalMap = true;
                    enableCommonRoot = true;
                    break;
                }
                case ENV_MODE.BLUR_SCREEN:
                {
                    enableBlurScreen = true;
                    break;
                }
                case ENV_MODE.PRELOADER_SCREEN:
                {
                    enablePreloader = true;
                    break;
                }
                case ENV_MODE.HIJACK_MAP:
                {
                    enableHijackMap = true;
                    enableCommonRoot = true;
                    break;
                }
            }
        }
        else
        {
            switch(in_mode)
            {
                case ENV_MODE.LOCAL_MAP:
                {
                    // кроме локал мапы, специно разрешаем вернуть все ее а не глобал мама
                    enableLocalMap = true;
                    break;
                }                
            }            
        }
        
        SetActiveWithCheck(LandBaseRootObj, enableLocalMap);
        SetActiveWithCheck(GlobalMapRootObj, enableGlobalMap);
        SetActiveWithCheck(EnvCommomRoot, enableCommonRoot);
        SetActiveWithCheck(EnvBlurScreen, enableBlurScreen);
        SetActiveWithCheck(EnvPreloader, enablePreloader);
        SetActiveWithCheck(HijackMapRootObj, enableHijackMap);
    }
    //----------------------------------------------------------------------------------------------------------|
    private void UpdateImpl()
    {
        if(CometPrefabNameArray.Length == 0)
            return;
        float dt = Time.deltaTime;
        
        m_cometSet.RemoveWhere( x => (!x.Update(dt)));
        if(m_nextCometTimeRemaining > 0.0f)
            m_nextCometTimeRemaining -= dt;
        
        if(m_cometSet.Count <= MaxCometCount && m_nextCometTimeRemaining <= 0.0f)
        {
            m_nextCometTimeRemaining = UnityEngine.Random.Range(GenerateNewCometTimeInterval.x, GenerateNewCometTimeInterval.y);
            
            Vector2 generatedDirectionForX = UnityEngine.Random.insideUnitCircle.normalized;
            Vector3 direction = new Vector3(generatedDirectionForX.x, 0.0f, generatedDirectionForX.y);
            Vector3 randomOffsetDir = Vector3.Cross(direction, Vector3.up);
            
            Vector2 generatedVector = randomOffsetDir * UnityEngine.Random.Range(0.0f, RandomOffsetRadius);
            Vector3 randomOffset = new Vector3(generatedVector.x, 0.0f, generatedVector.y);
            
            Vector3 startPos = -direction * CometsMoveFieldRadius + randomOffset;
            Vector3 endPos   = direction *  CometsMoveFieldRadius + randomOffset;
            
            string currentPrefabName = CometPrefabNameArray[m_nextCommetIndex];
            m_nextCommetIndex++;
            
            if(m_nextCommetIndex >= CometPrefabNameArray.Length)
                m_nextCommetIndex = 0;
            
            float currentSpeed = UnityEngine.Random.Range(RandomSpeed.x, RandomSpeed.y);
            
            CometMover newComet = new CometMover(currentPrefabName, startPos, endPos, direction, currentSpeed, CometRootTransform);
                                                    
            m_cometSet.Add(newComet);
        }
    }

    private void SetVisibleRaduisImpl(bool in_visible, float in_radius)
    {
        if (ScanRadarObj != null)
        {
            ScanRadarObj.SetActive(in_visible);
            ScanRadarViewController script = ScanRadarObj.GetComponent<ScanRadarViewController>();
            if (script != null)
            {
                script.Radius = in_radius;
                script.SwitchWireframeObjectsForScan(in_visible, (in_visible ? in_radius : 0.0f));
            }
        }
    }

    public float GetSelectXZPlaneYPositionImpl()
    {
        if (ScanRadarObj != null)
            return ScanRadarObj.transform.position.y;

        return 0.0f;
    }
    //________________________________________impl_for_inner_classes___________________________________________|
    private class CometMover
    {
        public bool IsFly = false;
        
        private GameObject  m_cometObj = null;
        private Transform   m_cometRootTransform = null;
        
        private float       m_currentPathValue;
        private float       m_localSpeed;
        
        private Vector3 m_startPos;
        private Vector3 m_endPos;
        
        private string m_cometPrefabName;
        public CometMover(string in_prefabName, Vector3 in_startPos, Vector3 in_endPos, Vector3 in_direction, float in_speed, Transform in_parent)
        {
            m_cometPrefabName = in_prefabName;
            m_cometObj = ObjectsPool.instance.request_obj_instance(in_prefabName, "1", Vector3.zero, Quaternion.identity, ObjectPrefabType.Asteroid);

			if (m_cometObj != null)
			{
	            m_cometRootTransform = m_cometObj.transform;
	            
	            m_cometRootTransform.parent = in_parent;
	            m_cometRootTransform.localRotation = Quaternion.FromToRotation(Vector3.left, in_direction);
	            m_cometRootTransform.localPosition = in_startPos;
			}

            m_startPos = in_startPos;
            m_endPos = in_endPos;
            m_localSpeed = in_speed;
        }
        
        public bool Update(float in_dt)
        {
            m_currentPathValue += in_dt* m_localSpeed;
            if(m_currentPathValue <= 1.0f)
            {
                if (m_cometRootTransform != null)
                {
                    m_cometRootTransform.localPosition = Vector3.Lerp(m_startPos, m_endPos, m_currentPathValue);
                }
            }
            else
            {
                if(m_cometObj != null)
                    ObjectsPool.instance.disable_obj(m_cometObj, m_cometPrefabName, "1", ObjectPrefabType.Asteroid, false);                    
                
                m_cometObj = null;
                m_cometRootTransform = null;
                
                return false;
            }
            
            return true;
        }
    }
}
