using UnityEngine;

public class CameraRotationControl : MonoBehaviour {

    /// <summary>
    /// Скорость вращения
    /// </summary>
    public float rotationSpeed = 0f;
    /// <summary>
    /// Скорость лерпа
    /// </summary>
    public float lerpSpeed = 0f;
    /// <summary>
    /// Идет ли в данный момен вращение камерой
    /// </summary>
    [HideInInspector]
    public bool rotating = false;

    /// <summary>
    /// Возвращает True, если вращение только что было отпущено, в текущем кадре.
    /// Пример использования: когда все пальцы отпустили камеру, в следующей кадре rotating становится false,
    /// и рейкаст попытается выполнить действие "выделения", а значит нужно проверить,
    /// не было ли это первое действие, связанное с отпусканием вращения камерой
    /// </summary>
    [HideInInspector]
    public bool rotating_happened = false;

    /// <summary>
    /// Минимальное растояние между пальцами, чтобы включилось вращение
    /// </summary>
    public float min2FingerDistance = 30f;

    /// <summary>
    /// Минимальное воздействие2 пальцами ,после которого камера вырвет.
    /// Чтобы было
    /// </summary>
    public float rotateMinForce = 1f;

    public bool updateLimits = true;

    /// <summary>
    /// Отвечает за лерп
    /// </summary>
    private float _rotationLerpY;

    public bool RotationEnabled = true;

    /// <summary>
    /// Родитель камеры, для того чтобы вращать мир
    /// </summary>
    private Transform pivot;

    /// <summary>
    /// Позиция камеры изначально (до установки родителем pivot)
    /// Для того чтобы исправить баг с лимитами
    /// </summary>
    private Vector3 cachedPosition;

    #region Cache
    private Transform _cachedTransform;
    #endregion

    private Quaternion _defaultRotation = Quaternion.identity;
    public Quaternion DefaultRotation {
        get {
            return _defaultRotation;
        }
    }

    private float _viewControlYOnRotationStart;
    private float _viewControlDefaultEulerYAngle;

    // Use this for initialization
	void Awake ()
	{
	    _cachedTransform = transform;
        _defaultRotation = _cachedTransform.rotation;
	}
	
	// Update is called once per frame
	void Update () 
    {
        // While touch input is locked or rotation is off, nothing runs, including the reset of
        // rotating_happened at zero touches.
        if (MonoSingleton<TouchControl>.Instance.Locked || RotationEnabled == false)
        {
            return;
        }
        Ray ray;
        float dist;
        Vector3 hit;
        var scrolling = MonoSingleton<GameCamera>.Instance.viewControl.scrolling;

        // Two touches are required every frame; rotation that is already active keeps going
        // without again meeting the force, scroll and right-button conditions.
        if ((MonoSingleton<TouchControl>.Instance.touchCount == 2) &&
             (rotating || 
             (
                (Mathf.Abs(MonoSingleton<TouchControl>.Instance.turnAngleDelta) >= rotateMinForce) &&
                 MonoSingleton<GameCamera>.isInstantinated &&
                 !scrolling && MonoSingleton<TouchControl>.Instance.rightMouseButton))
            )
        {
            /// включаем вращение 
            if (!rotating)
            {
                /// first
                if (Vector3.Distance(MonoSingleton<TouchControl>.Instance.firstTouch.Value.position, MonoSingleton<TouchControl>.Instance.secondTouch.Value.position) >= min2FingerDistance * GameCamera.GetDPIRatio())
                {
                    // Clears any leftover pivot before a new one is made, so a camera is never
                    // parented to two pivots in turn.
                    ResetToBeforeRotationState();

                    rotating = true;
                    rotating_happened = true;

                    MonoSingleton<GameCamera>.Instance.dragControl.CameraDrag = false;


                    Vector3 center;
                    //raycast, определение по 2м пальцам точки, относительно которой нужно вращать
                    if (MonoSingleton<TouchControl>.Instance.secondTouch.Value.position.x > MonoSingleton<TouchControl>.Instance.firstTouch.Value.position.x)
                    {
                        center = MonoSingleton<TouchControl>.Instance.firstTouch.Value.position + (MonoSingleton<TouchControl>.Instance.secondTouch.Value.position - MonoSingleton<TouchControl>.Instance.firstTouch.Value.position) / 2f;
                    }
                    else
                    {
                        center = MonoSingleton<TouchControl>.Instance.secondTouch.Value.position + (MonoSingleton<TouchControl>.Instance.firstTouch.Value.position - MonoSingleton<TouchControl>.Instance.secondTouch.Value.position) / 2f;
                    }
                    ray = MonoSingleton<GameCamera>.Instance.viewControl.mainCamera.ScreenPointToRay(center);
                    MonoSingleton<GameCamera>.Instance.GroundPlane.Raycast(ray, out dist);

                    // The view control's yaw is stored in the range -180 to 180, so 350 is kept as
                    // -10.
                    RememberViewControlParamsOnRotationStart();

                    /// созадем pivot
                    pivot = new GameObject(this.name + "_Pivot").transform;
                    pivot.position = ray.GetPoint(dist);

                    // The camera becomes a child of the pivot, so turning the pivot orbits the
                    // camera around the ground point under the finger midpoint.
                    _cachedTransform.parent = pivot;
                    // Local offset from the pivot, restored each frame before limits are applied
                    // so clamping does not accumulate into the orbit.
                    cachedPosition = _cachedTransform.localPosition;
                }
            }

            /// ВРАЩЕНИЕ
            if (rotating)
            {
                RotatePivot(MonoSingleton<TouchControl>.Instance.turnAngleDelta * rotationSpeed);

                if (updateLimits)
                {
                    // Pulling back to the stored offset, then clamping the world position, keeps
                    // the limits checked against the unclamped orbit point each frame.
                    _cachedTransform.localPosition = cachedPosition;
                    hit = _cachedTransform.position;
                    MonoSingleton<GameCamera>.Instance.limitControl.UpdateLimits(ref hit);
                    _cachedTransform.position = hit;
                }
            }
        }
        else
        {
            // Only losing the second finger ends rotation; two touches that fail the start
            // conditions leave the state untouched.
            if (MonoSingleton<TouchControl>.Instance.touchCount != 2)
            {
                rotating = false;
                ResetToBeforeRotationState();
                
            }
        }

        /// last happen
        if (MonoSingleton<TouchControl>.Instance.touchCount == 0)
        {
            // rotating_happened stays true until every finger is lifted, so a release after
            // rotating is not taken as a tap.
            rotating_happened = false;
        }
    }

    void RememberViewControlParamsOnRotationStart()
    {
        _viewControlYOnRotationStart = MonoSingleton<GameCamera>.Instance.viewControl.transform.eulerAngles.y;
        if (_viewControlYOnRotationStart > 180)
        {
            _viewControlYOnRotationStart -= 360;
        }
        _viewControlDefaultEulerYAngle = MonoSingleton<GameCamera>.Instance.viewControl.DefaultRotation.eulerAngles.y;
    }
    /// <summary>
    /// Returns TRUE if the pivot existed and the camera was detached from it
    /// </summary>
    /// <returns></returns>
    bool ResetToBeforeRotationState()
    {
        if (pivot == null)
            return false;

        Vector3 pos = transform.position;
        transform.parent = null;
        Destroy(pivot.gameObject);
        pivot = null;

        transform.position = pos;
       
        _rotationLerpY = 0;
        MonoSingleton<GameCamera>.Instance.dragControl.ResetDragTarget();
        MonoSingleton<GameCamera>.Instance.dragControl.CameraDrag = true;

        return true;

    }


    /// <summary>
    /// Вращает pivot на выделенный угол, с заданной скоростью.
    /// </summary>
    /// <param name="delta"></param>
    void RotatePivot(float delta)
    {
        // Eases the applied per-frame turn toward delta rather than the angle itself, so the pivot
        // keeps turning briefly after fingers stop moving.
        _rotationLerpY = Mathf.Lerp(_rotationLerpY, delta, lerpSpeed * MonoSingleton<GameCamera>.Instance.realDeltaTime);
        // Only the y euler angle changes; x and z take the quaternion's raw components, which are
        // near zero for a pivot turned only about y.
        pivot.transform.eulerAngles = new Vector3(pivot.transform.rotation.x, pivot.transform.eulerAngles.y + _rotationLerpY, pivot.transform.rotation.z);
    }


    public Quaternion Rotation
    {
        get
        {
            return _cachedTransform.rotation;
        }
        set
        {
            _cachedTransform.rotation = value;
        }
    }

    public void CameraToDefaultRotation()
    {
        Rotation = _defaultRotation;
    }
}
