/*
 * Shows a 3D model inside the GUI. Assigning ObjectToRender parents the model under a lazily
 * created pivot, moves the model's descendants to the Renderer3DLayer's layer, and calls
 * SetupNewObjectToRenderImpl to place the pivot using an optional PureRendererConfig. Each frame
 * UpdateImpl yaws the pivot, advancing m_yangle by the rotation speed unless the user is dragging.
 * ClickHandler's Actived event starts DragRoutine, which maps horizontal pointer motion to
 * m_yangle, and Clicked or Released stops it. OnDisable destroys the model or reveals its hidden
 * transforms, depending on AutoDestroyObject.
 */
using UnityEngine;
using System.Collections;

namespace PureGUI 
{	

[System.Serializable]
[AddComponentMenu("PureGUI/Renderer3DSetup")]
public class PureRenderer3DSetup : PureComponent
	{
	public PureWidget ClickHandler;
	public Rect	Area;
	public bool AutoDestroyObject = true;

	/// <summary>
	/// The view tilt, combined with the yaw every frame in UpdateImpl.
	/// </summary>
	Quaternion m_localAngleRotation = Quaternion.identity;
	protected float m_rotationSpeed;
	protected GameObject objectToRender;
	protected GameObject pivot;
	float m_yangle;
	bool m_isDragged;
	/// <summary>
	/// Tracks whether DragRoutine is running, so repeated Actived events do not start a second
	/// copy.
	/// </summary>
	bool m_dragCorotineIsStarted = false;

	public virtual GameObject ObjectToRender
		{
		set
		{
			if (value != null)
			{
				// Assigning the current object again does nothing, and null only logs a warning
				// and keeps the current model.
				if (value != objectToRender)
				{
					if (pivot == null)
					{
						pivot = new GameObject("PureRenderer3D.Pivot");
					}
					
					// AutoDestroy old objectToRender
					if (this.AutoDestroyObject && objectToRender != null)
						{
						Destroy (objectToRender);
						}
					
					objectToRender = value;
					objectToRender.transform.parent = pivot.transform;
					objectToRender.transform.localRotation = Quaternion.identity;
					
					// ChangeLayersRecursively changes descendants only, so the model's root keeps
					// its own layer.
					ChangeLayersRecursively(objectToRender, ((Component)PureCamera.Renderer3DLayer).gameObject.layer);
					PureRendererModelHideTransforms hideComp = objectToRender.GetComponent<PureRendererModelHideTransforms>();
					// Transforms hidden here are shown again in OnDisable when the model is not
					// auto-destroyed.
					if (hideComp != null) {
						hideComp.SetVisibility(false);
					}
					
					// Runs last so overrides see the model already parented, rotated and on the
					// right layer.
					SetupNewObjectToRenderImpl ();
				}
			}
			else Debug.LogWarning("GameObject ObjectToRender  is NULL");
		}
		get {
			return objectToRender;
			}
		}

	protected virtual void SetupNewObjectToRenderImpl()
		{
		pivot.transform.rotation = Quaternion.identity;
		pivot.transform.localRotation = Quaternion.Euler(-PureCamera.Renderer3DLayer.ObjectViewAngle, 0, 0);
		
		PureRendererConfig config = objectToRender.GetComponent<PureRendererConfig>();
		
		// Without a config the distance is the layer's DefaultDistance, the y offset is 0 and the
		// starting yaw is 180 degrees. NeedRotate180 true starts the yaw at 0 instead.
		float distance = (config != null)? config.Distance: PureCamera.Renderer3DLayer.DefaultDistance;
		float yOffset = (config != null)? config.OffsetY: 0;
		bool needRotate = (config != null)? config.NeedRotate180: false;
		
		// The z value is the absolute distance, not an offset from the layer's own z.
		pivot.transform.position = new Vector3(PureCamera.Renderer3DLayer.transform.position.x, PureCamera.Renderer3DLayer.transform.position.y, distance);
		m_yangle =  needRotate ? 0f : 180f;
		
		objectToRender.transform.localPosition = new Vector3(0f, yOffset, 0);
		m_localAngleRotation = Quaternion.Euler(-PureCamera.Renderer3DLayer.ObjectViewAngle, 0, 0);
		m_rotationSpeed = PureCamera.Renderer3DLayer.ObjectRotationSpeed;
		}

	protected void ChangeLayersRecursively(GameObject go, LayerMask layer)
		{
		// Enumerating a Transform yields its direct children, and the recursion reaches deeper
		// levels.
		foreach(Transform tr in go.transform)
				{
				tr.gameObject.layer = layer;
				ChangeLayersRecursively(tr.gameObject, layer);
				}
		}

	void OnEnable()
		{
		Debug.Log("Enable PureRendered3D, GO: " + this.gameObject.name);
		if (PureCamera.IsRenderer3DLayerInstantiated) 
			{
			PureCamera.Renderer3DLayer.EnableClipping (this);
			}

		if (this.ClickHandler != null)
			{
			this.ClickHandler.Actived += this.OnStartDrag;
			this.ClickHandler.Clicked += this.OnStopDrag;
			this.ClickHandler.Released += this.OnStopDrag;
			}
		}

	void OnDisable()
		{
		Debug.Log("Disable PureRendered3D, GO: " + this.gameObject.name);
		if (PureCamera.IsRenderer3DLayerInstantiated) 
			{
			PureCamera.Renderer3DLayer.DisableClipping (this);
			}

		if (this.objectToRender != null)
			{
			Debug.Log ("OnDisable() Object to render name: " + this.objectToRender.name);
			if (this.AutoDestroyObject)
				{
				// While a screenshot restore is in progress the model is kept, still parented to
				// the pivot.
				if (!PureCamera.Instance.m_isRestoreScreenshotNow)
					{
					if (this.objectToRender != null)
						{
						// Unparenting takes effect at once, while Destroy is deferred to the end
						// of the frame.
						this.objectToRender.transform.parent = null;
						Destroy (this.objectToRender);
						this.objectToRender = null;
						}
					}
				else Debug.LogWarning("SKIP Destroy 3DSetup objects becouse is restore screenchoot NOW");
				}
			// Hide/Show support in transforms with component HideTransforms
			else
				{
				PureRendererModelHideTransforms hideComp = this.objectToRender.GetComponent<PureRendererModelHideTransforms>();
				if (hideComp != null) {
					hideComp.SetVisibility(true);
				}
				}
			}
		else Debug.LogWarning("OnDisable() Object to render IS NULL: ");

		if (this.ClickHandler != null)
			{
			this.ClickHandler.Actived -= this.OnStartDrag;
			this.ClickHandler.Clicked -= this.OnStopDrag;
			this.ClickHandler.Released -= this.OnStopDrag;
			}
		}

	void OnStartDrag(object sender)
		{
		this.m_isDragged = true;
		if (!this.m_dragCorotineIsStarted)
			{
			this.m_dragCorotineIsStarted = true;
			StartCoroutine("DragRoutine");
			}
		}

	void OnStopDrag(object sender)
		{
		this.m_isDragged = false;
		if (this.m_dragCorotineIsStarted)
			{
			this.m_dragCorotineIsStarted = false;
			StopCoroutine("DragRoutine");
			}
		}

	IEnumerator DragRoutine()
		{
		TouchControl touchControl = MonoSingleton<TouchControl>.get;
		
		// On a mobile camera a drag needs exactly one touch; otherwise it ends immediately, and it
		// also ends later if the touch count changes.
		if (PureCamera.IsMobileCamera && touchControl.touchCount != 1)
			{
			this.m_isDragged = false;
			yield break;
			}
		
		// Only x is tracked, and the angle is the start angle plus the start x minus the current
		// x. Example: a start angle of 180 with the pointer moved 30 pixels right gives 150.
		float prevPoint = (PureCamera.IsMobileCamera) ? touchControl.firstTouch.Value.position.x : Input.mousePosition.x;
		float fuckingAngle = this.m_yangle;
		
		while (this.m_isDragged)
			{
			this.m_yangle = fuckingAngle + prevPoint - ((PureCamera.IsMobileCamera) ? touchControl.firstTouch.Value.position.x : Input.mousePosition.x);
			if (PureCamera.IsMobileCamera && touchControl.touchCount != 1)
				{
				this.m_isDragged = false;
				}
			yield return null;
			}
		}

	void Update()
		{
		UpdateImpl();
		}

	protected virtual void UpdateImpl()
		{
		if (!this.m_isDragged)
			{
			// Example: a speed of 20 with a DeltaTime of 0.05 adds 1 degree this frame.
			m_yangle += m_rotationSpeed*PureTimer.DeltaTime;
			}

		Quaternion rotation = Quaternion.Euler(0, m_yangle, 0);
		// Quaternion product order applies the yaw first and then the tilt, so the model spins
		// about its own vertical axis inside the tilted frame.
		Quaternion finalRotation = m_localAngleRotation*rotation;
		if (pivot != null)
			pivot.transform.localRotation = finalRotation;
		}

	void OnDrawGizmos()
		{
		Gizmos.color = Color.red;
		// The area is drawn from the object's position, with yMin and height extending downward.
		Gizmos.DrawWireCube(new Vector3(transform.position.x + Area.width/2 + Area.xMin, transform.position.y - (Area.height/2 + Area.yMin), transform.position.z), new Vector3(Area.width, Area.height, 0f));
		}

	public Transform GetPivotTransform()
		{
		// Returns null until a model has first been assigned.
		if (this.pivot == null)
			{
			return null;
			}
		return this.pivot.transform;
		}
	}
}
