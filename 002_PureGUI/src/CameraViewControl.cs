/*
 * Tilts the camera rig up and down with a two-finger scroll gesture, shakes the main camera from
 * registered jolt sources, and manages shared settings of the scene cameras. Update detects when a
 * scroll starts, raycasts the screen centre onto the ground to get a pivot point, moves the target
 * angle and eases the current angle toward it. LateUpdate then aims the main camera at this
 * transform and rotates the transform around the pivot by the change in angle since the last
 * frame. After that it translates the main camera by the strongest active jolt, and OnPostRender
 * puts the camera's local position back. Frustum planes of the main camera are cached and
 * recomputed at most once per frame.
 */
using UnityEngine;
using System.Collections.Generic;

public class CameraViewControl : MonoBehaviour{
    
    /// <summary>
    /// Blend weight in the jolt falloff 1/(1 + d²(1−w) + d·w). With 0.5 and a distance of 2 this
    /// gives 1/(1+2+1) = 0.25.
    /// </summary>
    private float CUBIC_OR_LINEAR_INFLUENCE = 0.5f;

    #region Cache
    Transform _cachedTransform;
    #endregion
    private GameObject _cube;
    /// <summary>
    /// Объект камеры, наведение
    /// </summary>
    public Camera mainCamera;
    public Camera[] m_addititionalCameraArray;
    public Camera m_backgroundSceneCamera;
    /// <summary>
    /// Built in Start from the additional cameras plus the main camera, minus the background
    /// camera. Being a set, a main camera that also appears in the array is counted once.
    /// </summary>
    HashSet<Camera> m_frontSceneCameraSet;

    public AnimationCurve CameraJoltingXPosOffsetCurve;
    public AnimationCurve CameraJoltingYPosOffsetCurve;

    float m_joltingAmplitudeValue;
    float m_currentJoltingAmplitudeValue;

    /// <summary>
    /// Set by AddNewJolt and cleared once every jolt has expired or ClearAllJolts runs.
    /// </summary>
    bool m_isJoltingNow = false;
    /// <summary>
    /// Set when a shake offset is applied in LateUpdate, so OnPostRender knows to restore
    /// m_cameraLocalPosBeforeJolting.
    /// </summary>
    bool m_needReturnCameraPos = false;
    /// <summary>
    /// Shake phase in the range 0..1, sampled by both offset curves and wrapped when it passes 1.
    /// </summary>
    float m_currentJoltingTime = 0;

    Vector3 m_cameraLocalPosBeforeJolting;

    Quaternion _defaultRotation;
    public Quaternion DefaultRotation
    {
        get { return _defaultRotation; }
        private set { _defaultRotation = value; }
    }

    /// <summary>
    /// effectTime is the full duration and lastEffectTime is the remaining time, counted down each
    /// frame. amplitude is the peak strength, and pos is the world position that distance falloff
    /// is measured from.
    /// </summary>
    class JoltDesc
    {
        public float effectTime;
        public float lastEffectTime;
        public float amplitude;
        public Vector3 pos;
    }

    List<JoltDesc> m_JoltDescList;

    /// <summary>
    /// Лимиты обзора
    /// </summary>
    public MinMax CameraScrollLimits;

    /// <summary>
    /// Ограничения для камеры в миссии "Миссия с тутором"
    /// </summary>
    public MinMax TutorModeViewLimits = new MinMax(-50f, 50f);

    public MinMax AsteroidsModeViewLimits = new MinMax(-50f, 50f);
    /// <summary>
    /// Идет ли скроллинг камерой
    /// </summary>
    [HideInInspector]
    public bool scrolling = false;
    /// <summary>
    /// Возвращает True, если скроллинг только что был отпущен, в текущем кадре.
    /// Пример использования: когда все пальцы отпустили камеру, в следующей кадре scrolling становится false,
    /// и рейкаст попытается выполнить действие "выделения", а значит нужно проверить,
    /// не было ли это первое действие, связанное с отпусканием скроллинга
    /// </summary>
    [HideInInspector]
    public bool scrolling_happened = false;

    /// <summary>
    /// Уменьши чтобы скроллинг был медленнее
    /// </summary>
    public float CameraScrollSpeed = 10f;

    /// <summary>
    /// Увеличивай чтобы Лерп был быстрее
    /// </summary>
    public float CameraScrollLerpSpeed = 20f;

    /// <summary>
    /// Увеличивай, чтобы не было скроллинга при зуме
    /// </summary>
    public float ScrollMinForce = 5f;

    /// <summary>
    /// lookAngle is the current tilt and lookAngleTo is the target. Update eases the first toward
    /// the second, and LateUpdate turns changes in lookAngle into rotation.
    /// </summary>
    private float lookAngle = 0f;
    private float lookAngleTo = 0f;

    /// <summary>
    /// Отклонение оси от вертикали (в градусах). Положительное - притягивается к игроку, отрицательное - отдаляется. Ноль тоже можно
    /// </summary>
    public float verticalDeviation = 15f;

    /// <summary>
    /// Угол отклонения оси от вертикали, установленный по умолчанию (например, 90-й уровень)
    /// </summary>
    public float DefaultScroll = 1f;
    /// <summary>
    /// Tilt already applied to the transform. LateUpdate rotates by the difference between this and
    /// lookAngle, then stores lookAngle here.
    /// </summary>
    private float _lastScroll = 1f;
    public float DefaultAngle
    {
        get
        {
            return _defaultAngle;
        }
    }
    private float _defaultAngle;
    
	void Awake () 
    {
      lookAngle = DefaultAngle;
      lookAngleTo = DefaultAngle;
      _cachedTransform = transform;
      DefaultRotation = transform.rotation;
	}

    public float LookAngleTo
    {
        get
        {
            return lookAngleTo;
        }
    }

    public float LookAngle
    {
        get
        {
            return lookAngle;
        }
    }

    private Vector3 cachedPosition = Vector3.zero;

    bool m_lockSetTransformOnLateUpdate;
    public bool LockSetTransformOnLateUpdate
    {
        get
        {
            return m_lockSetTransformOnLateUpdate;
        }
        set
        {
            m_lockSetTransformOnLateUpdate = value;
        }
    }

    /// <summary>
    /// Хэш со всеми камерами которые должны рендерить ближний план, кроме задника
    /// </summary>
    void Start()
    {
        // Camera references are final by Start, so the set is built here rather than in Awake.
        m_frontSceneCameraSet = new HashSet<Camera>(m_addititionalCameraArray);
        m_frontSceneCameraSet.Add(mainCamera);
        if (m_backgroundSceneCamera)
        {
            m_frontSceneCameraSet.Remove(m_backgroundSceneCamera);
        }
        m_JoltDescList = new List<JoltDesc>();
    }

    /// <summary>
    /// Lazily recalculated: Update marks the cache dirty every frame, so the first read after it
    /// recomputes and later reads in the same frame reuse the array. The flag starts true, so a
    /// read before the first Update also computes.
    /// </summary>
    public Plane[] СurrentMainCameraFrustumPlanes
    {
        get
        {
            if (m_needUpdateCurrentMainCameraFrustumPlanesIsDirty)
            {
                m_needUpdateCurrentMainCameraFrustumPlanesIsDirty = false;
                m_currentMainCameraFrustumPlanes = GeometryUtility.CalculateFrustumPlanes(mainCamera);
            }

            return m_currentMainCameraFrustumPlanes;
        }
    }

    bool m_needUpdateCurrentMainCameraFrustumPlanesIsDirty = true;
    Plane[] m_currentMainCameraFrustumPlanes;

    void Update() 
	{
        if (Application.isPlaying)
        {
            // Marked dirty before the lock check, so the cache still refreshes while touch input
            // is locked.
            m_needUpdateCurrentMainCameraFrustumPlanesIsDirty = true;

            if (MonoSingleton<TouchControl>.Instance.Locked)
                return;

            //обзор наверх/вниз
            /// -----------------------------------------------------

            if (MonoSingleton<TouchControl>.Instance.touchCount == 2)
            {
                // Scrolling starts only with exactly two touches, the right-button flag from
                // TouchControl, and a scroll strength above ScrollMinForce.
                if (scrolling == false && Mathf.Abs(MonoSingleton<TouchControl>.Instance.twoFingerScroll) > ScrollMinForce && MonoSingleton<TouchControl>.Instance.rightMouseButton)
                {
                    scrolling = true;
                    scrolling_happened = true;

                    // Camera drag is suspended while scrolling and turned back on when the touch
                    // count leaves 2.
                    MonoSingleton<GameCamera>.Instance.dragControl.CameraDrag = false;


                    Ray ray;
                    ray = mainCamera.ScreenPointToRay(new Vector3(Screen.width / 2, Screen.height / 2, 0));
                    //raycast
                    float dist;
                    MonoSingleton<GameCamera>.Instance.GroundPlane.Raycast(ray, out dist);
                    // Ground point under the screen centre. LateUpdate rotates the rig around it,
                    // so the view tilts about what is in the middle of the screen.
                    cachedPosition = ray.GetPoint(dist);

                }
            }
            if (scrolling && MonoSingleton<TouchControl>.Instance.touchCount != 2)
            {
                scrolling = false;
                MonoSingleton<GameCamera>.Instance.dragControl.CameraDrag = true;
               
            }

            /// last happen
            if (MonoSingleton<TouchControl>.Instance.touchCount == 0)
            {
                scrolling_happened = false;
            }

            /// Скроллинг
            if (scrolling == true)
            {
                // Example: a scroll of 2, realDeltaTime 0.02 and speed 10 lower the target by 0.4
                // degrees, which is then clamped to CameraScrollLimits.
                lookAngleTo -= MonoSingleton<TouchControl>.Instance.twoFingerScroll * MonoSingleton<GameCamera>.Instance.realDeltaTime * CameraScrollSpeed;
                lookAngleTo = Mathf.Clamp(lookAngleTo, CameraScrollLimits.min, CameraScrollLimits.max);
            }

            // Frame-rate dependent easing: 0.02 × 20 = 0.4 closes 40% of the remaining gap this
            // frame. A factor of 1 or more snaps straight to the target, because Mathf.Lerp clamps
            // t.
            lookAngle = Mathf.Lerp(lookAngle, lookAngleTo, MonoSingleton<GameCamera>.Instance.realDeltaTime * CameraScrollLerpSpeed);
		}
    }

    /// <summary>
    /// Выключает (true - включает) все камеры сцены кроме UI и меню
    /// </summary>
    /// <param name="in_is_turn_on">
    /// Нужно ли включить камеры?
    /// </param>
    public void SetEnableStateForSceneCameras(bool in_is_turn_on)
    {
        if (mainCamera == null)
        {            
            return;
        }

        // With no additional cameras the method returns before touching the main camera as well.
        if (m_addititionalCameraArray == null || m_addititionalCameraArray.Length == 0)
        {
            return;
        }

        mainCamera.enabled = in_is_turn_on;

        foreach(var camera in m_addititionalCameraArray)
        {
            if (camera == null)
            {
                continue;
            }
            camera.enabled = in_is_turn_on;
        }

    }

    void LateUpdate()
    {
        if (!m_lockSetTransformOnLateUpdate && 
            mainCamera != null)
        {
            // LookAt runs first so the main camera's forward points at the rig before the angle
            // and rotation axis are derived from it.
            mainCamera.transform.LookAt(_cachedTransform.position);

            // Angle between world up and the direction from the camera to the rig, plus the
            // current tilt. A camera looking straight down gives 180, so any lookAngle above −2
            // takes the first branch. That branch applies no rotation but still records lookAngle,
            // so the pending change is dropped rather than deferred.
            float angle = Vector3.Angle(Vector3.up, _cachedTransform.position - mainCamera.transform.position) + lookAngle;
            if (angle > 178)
            {
                _lastScroll = lookAngle;
            }
            else
            {
                // Horizontal axis perpendicular to the view direction, so rotating around it tilts
                // the rig toward or away from the ground point.
                Vector3 cross = Vector3.Cross(mainCamera.transform.forward, Vector3.up);
                cross.Normalize();
                // Example: a previous angle of 10 and a current one of 12 rotate the rig by −2
                // degrees around cachedPosition.
                _cachedTransform.RotateAround(cachedPosition, cross, _lastScroll - lookAngle);

                _lastScroll = lookAngle;
            }
            
            // Shake is evaluated only while a jolt is active and Feature.CameraHalt() returns
            // true.
            if (m_isJoltingNow && Feature.CameraHalt())
            {
                Vector3 camPos = mainCamera.transform.position;

                float biggestAmplitudeForThisFrame = 0;
                for (int i = 0; i < m_JoltDescList.Count; i++)
                {
                    JoltDesc joltDesc = m_JoltDescList[i];
                    float distance = Vector3.Distance(camPos, joltDesc.pos);

                    float distanceInfluence = 1 / (1 + distance * distance * (1 - CUBIC_OR_LINEAR_INFLUENCE) + distance * CUBIC_OR_LINEAR_INFLUENCE);

                    // Remaining-to-full time ratio, so each jolt's strength fades linearly from 1
                    // to 0 over its duration.
                    float timeDivisionByFullEffectTime = joltDesc.lastEffectTime / joltDesc.effectTime;

                    float thisJoltAmlitude = distanceInfluence * timeDivisionByFullEffectTime * joltDesc.amplitude;
                    //Нам нужна только самая большая амплитуда
                    if (thisJoltAmlitude > biggestAmplitudeForThisFrame)
                    {
                        biggestAmplitudeForThisFrame = thisJoltAmlitude;
                    }
                    joltDesc.lastEffectTime -= Time.deltaTime;

                    if (joltDesc.lastEffectTime < 0)
                    {
                        // Swap-remove: the last entry replaces the expired one, since order is
                        // irrelevant when only the maximum is used. i-- makes the moved entry get
                        // processed in this same pass.
                        int lastIndex = m_JoltDescList.Count - 1;
                        m_JoltDescList[i] = m_JoltDescList[lastIndex];
                        m_JoltDescList.RemoveAt(lastIndex);
                        i--;
                    }
                }

                if (biggestAmplitudeForThisFrame != 0)
                {
                    m_needReturnCameraPos = true;
                    // Position saved before the translation so OnPostRender can undo it, keeping
                    // the offset from accumulating across frames.
                    m_cameraLocalPosBeforeJolting = mainCamera.transform.localPosition;

                    m_currentJoltingTime += Time.deltaTime;

                    // Wraps the phase, for example 0.99 + 0.02 = 1.01 becomes 0.01.
                    if (m_currentJoltingTime > 1)
                    {
                        m_currentJoltingTime -= 1;
                    }


                    float amplitudeOffsetX = CameraJoltingXPosOffsetCurve.Evaluate(m_currentJoltingTime);
                    float amplitudeOffsetY = CameraJoltingYPosOffsetCurve.Evaluate(m_currentJoltingTime);
                    Vector3 offset = new Vector3(amplitudeOffsetX, amplitudeOffsetY);

                    // Curve values are scaled by the strongest amplitude and a fixed factor of 10,
                    // then applied in the camera's own space.
                    offset *= biggestAmplitudeForThisFrame * 10;

                    mainCamera.transform.Translate(offset, Space.Self);
                }

                // Jolting stops and the phase resets once the last jolt has expired.
                if (m_JoltDescList.Count == 0)
                {
                    m_isJoltingNow = false;
                    m_currentJoltingTime = 0;
                }
            }
        }

        // Reached every LateUpdate, even when the transform update is locked or no main camera is
        // assigned.
        MonoSingleton<GameCamera>.Instance.UnlockCameraViewControlLateUpdate();
    }

    void OnEnable()
    {
        // Tells GameCamera to check this component while it is enabled; OnDisable clears the same
        // flag.
        MonoSingleton<GameCamera>.Instance.NeedCheckCameraViewControl = true;
    }

    void OnDisable()
    {
        MonoSingleton<GameCamera>.Instance.NeedCheckCameraViewControl = false;
    }

    void OnPostRender()
        /*код нужен, чтобы колебания камеры не сбивали вращение в CameraRotationControl.cs.
         Колебания существуют у некоторых моделей.*/
    {
        if (m_needReturnCameraPos)
        {
            m_needReturnCameraPos = false;
            mainCamera.transform.localPosition = m_cameraLocalPosBeforeJolting;
        }
    }

    /// <summary>
    /// Sets only the target, without clamping; Update eases lookAngle toward it over the following
    /// frames.
    /// </summary>
    public void SetTargetAngle(float angle)
    {
        lookAngleTo = angle;        
    }

    public float Angle
    {
        get
        {
            return lookAngle;
        }
        // Clamps the value, then sets the target, current and last-applied angles to it. The tilt
        // jumps without easing, and the next LateUpdate applies no extra rotation because the
        // difference is zero.
        set
        {
            float angle = value;
            angle = Mathf.Clamp(angle, CameraScrollLimits.min, CameraScrollLimits.max);
            _lastScroll = angle;
            lookAngleTo = angle;
            lookAngle = angle;
        }
    }

    /// <summary>
    /// Instantiates the marker prefab on the first call only, then keeps it at the rig's position.
    /// </summary>
    void UpdateCubePosition()
    {
        if (_cube == null)
        {
            var cubePrefab = ResourcesManager.FindPrefabForObject("7777777", "1");
            _cube = Instantiate(cubePrefab, _cachedTransform.position, Quaternion.identity) as GameObject;
        }
        _cube.transform.position = _cachedTransform.position;
    }

    internal void CameraToDefaultAngle()
    {
        Angle = DefaultAngle;
    }

    /// <summary>
    /// Does nothing before Start has built the set of front cameras.
    /// </summary>
    public void SetFarClipForFrontSceneCameras(float in_farClipDistance)
    {
        if (m_frontSceneCameraSet == null)
        {
            return;
        }

        foreach(var camera in m_frontSceneCameraSet)
        {
            camera.farClipPlane = in_farClipDistance;
        }
    }

    public void AddNewJolt(float in_time, float in_amplitude, Vector3 in_pos)
    {
        // Jolts are ignored while Feature.CameraHalt() is false.
        if (!Feature.CameraHalt())
        {
            return;
        }
        
        JoltDesc joltDesc = new JoltDesc();
        joltDesc.amplitude = in_amplitude;
        // Full and remaining time start equal, so the jolt's first frame uses its whole amplitude.
        joltDesc.effectTime = joltDesc.lastEffectTime = in_time;
        joltDesc.pos = in_pos;
        m_JoltDescList.Add(joltDesc);

        m_isJoltingNow = true;
    }

    public void ClearAllJolts()
    {
        // An offset already applied this frame is still restored by OnPostRender, since
        // m_needReturnCameraPos is left as it is.
        m_isJoltingNow = false;
        m_currentJoltingTime = 0;
        m_JoltDescList.Clear();
    }
}
