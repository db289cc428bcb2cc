/*
 * Plays a looping effect made of ground plates, a light ray, two spinning rings and an icon, all
 * driven by animation curves sampled at one shared time counter. OnEnable caches materials and
 * transforms through InitStartValues the first time, then starts a Job that runs AnimationRoutine
 * once per frame until OnDisable kills it. SetupBadgeWidget, when called, hangs a UI badge under
 * the icon group, takes MainColor's RGB from the badge icon and works out LoopCount from a
 * requested period. Each frame the counter advances and, while loops remain, is pulled back by one
 * loop span, so the stretch between LoopStartTime and LoopEndTime replays before the effect plays
 * out.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PerkTapUsageAnimation : MonoBehaviour
{
	/// <summary>
	/// How many times the time counter may be pulled back; SetupBadgeWidget overwrites it.
	/// </summary>
	public int LoopCount = 3;
	
	/// <summary>
	/// The curves are sampled at elapsed seconds divided by this value.
	/// </summary>
	public float EffectBaseTime;
	/// <summary>
	/// When the counter passes LoopEndTime it is reduced by LoopEndTime minus LoopStartTime, so it
	/// lands just past LoopStartTime.
	/// </summary>
	public float LoopStartTime;
	public float LoopEndTime;
	
	public Color MainColor;
	
	public GameObject[] PlaneObjects;
	public GameObject RayPointObj;
	public GameObject RayLightObj;
	public GameObject OuterRingObj;
	public GameObject InearRingObj;
	public GameObject IconObj;
	public GameObject IconGroupObj;
	
	public AnimationCurve LightPlaneScaleCurve;
	public AnimationCurve GroundPlanePosOffsetCurve;
	public AnimationCurve GroundPlaneFadeCurve;
	public AnimationCurve AirFadeCurve;
	public AnimationCurve IconFadeCurve;
	
	public float OuterRingRotationSpeed;
	public float InearRingRotationSpeed;
	
	/// <summary>
	/// Selects both the clock (unscaled or smoothed delta) and which camera the billboarding
	/// follows.
	/// </summary>
	public bool UnscaledDeltaTime = false;
	
	/// <summary>
	/// Set inside InitStartValues, so Start and OnEnable together run it only once.
	/// </summary>
	private bool m_isInited = false;
	private int m_currentloop = 0;
	private Job m_animationJob;
	
	private List<Material> m_plate_MaterialList;
	private Material m_ray_Material;
	private Material m_rotatedRing_Material;
	private Material m_icon_Material;
	/// <summary>
	/// The icon material's initial _TintColor; its alpha is the base that the icon fades scale.
	/// </summary>
	private Color m_startColor;
	private int m_colorShaderID;
	
	private List<Transform> m_plate_TransformList;
	private Transform m_iconGroupTransform;
	private Transform m_outerRingTransform;
	private Transform m_inearRingTransform;
	private Transform m_rayTransform;
	/// <summary>
	/// Initial local plate positions; each frame the plates are lerped from these toward the local
	/// origin.
	/// </summary>
	private List<Vector3> m_startPlateOffsetsList;
	
	private UnityEngine.UI.Image m_bageBackImage;
	private UnityEngine.UI.Image m_bageIconImage;
	private UIBadgeWidget m_bageRootWidget;
	/// <summary>
	/// The badge scale that IconFadeCurve multiplies each frame.
	/// </summary>
	private Vector3 m_bageRootWidgetStartScale;

	void Start( )
	{
		if( !m_isInited )
			InitStartValues( );
	}

	void OnEnable( )
	{
		if( !m_isInited )
			InitStartValues( );
		// A fresh routine every enable, so the local time counter restarts at zero.
		m_animationJob = new Job( AnimationRoutine( ) );
	}
	
	void OnDisable( )
	{
		if( m_animationJob != null && m_animationJob.running )
			m_animationJob.kill( );
		
		// Reset so the next enable replays every loop.
		m_currentloop = 0;
		
		// The badge was reparented under this effect, so it is destroyed with the effect's
		// disable.
		if( m_bageRootWidget != null )
			Destroy( m_bageRootWidget.gameObject );
	}
	
	/// <summary>
	/// Places the badge at the icon group's origin, turned 180 degrees about Y, and hides both of
	/// its images until the routine fades them in. Example of the loop count: period 5,
	/// EffectBaseTime 2, LoopStartTime 0.5, LoopEndTime 1.5 gives 3 extra seconds over a 1 second
	/// span, so LoopCount = 1 + ceil(3) = 4; a period not above EffectBaseTime leaves it at 1.
	/// </summary>
	public void SetupBadgeWidget( UIBadgeWidget in_BageRootWidget, float in_periodSec )
	{
		if( in_BageRootWidget != null && IconGroupObj != null )
		{
			in_BageRootWidget.rectTransform.anchoredPosition = new Vector2( 0, 0 );
			in_BageRootWidget.rectTransform.SetParent( IconGroupObj.transform );
			in_BageRootWidget.transform.localPosition = Vector3.zero;
			in_BageRootWidget.transform.localEulerAngles = new Vector3( 0, 180, 0 );
			
			// Flat and tiny on X and Y to fit the world-space effect; stored right after as the
			// base scale.
			in_BageRootWidget.transform.localScale = new Vector3( 0.01f, 0.01f, 0.25f );
			m_bageRootWidgetStartScale = in_BageRootWidget.transform.localScale;
			ObjectLayer.SetLayerForObject( in_BageRootWidget.transform.gameObject, IconGroupObj.layer, true );
			
			m_bageRootWidget = in_BageRootWidget;
			m_bageBackImage = in_BageRootWidget.BackSprite;
			m_bageIconImage = in_BageRootWidget.FrontSprite;
			
			Color tColor = m_bageBackImage.color;
			tColor.a = 0f;
			m_bageBackImage.color = tColor;
			
			// The effect takes the badge icon's hue but keeps its own configured alpha.
			float tAlpha = MainColor.a;
			MainColor = m_bageIconImage.color;
			MainColor.a = tAlpha;
			tColor = m_bageIconImage.color;
			tColor.a = 0f;
			m_bageIconImage.color = tColor;
			
			float tLoopTime = in_periodSec - EffectBaseTime;
			LoopCount = 1;
			if( tLoopTime > 0f )
			{
				float tLoopLength = LoopEndTime - LoopStartTime;
				float tRemain = tLoopTime / tLoopLength;
				LoopCount += (int)Mathf.Ceil( tRemain );
			}
		}
	}

	/// <summary>
	/// Runs forever; only the Job kill in OnDisable stops it.
	/// </summary>
	IEnumerator AnimationRoutine( )
	{
		float jobTime = 0f;
		while( true )
		{
			float deltaTime;
			float curvesXValue;
			Camera mainCamera;
			
			if( UnscaledDeltaTime )
			{
				deltaTime = Time.unscaledDeltaTime;
				mainCamera = RenderCamera.get.Camera;
			}
			else
			{
				deltaTime = Time.smoothDeltaTime;
				mainCamera = GameCamera.get.viewControl.mainCamera;
			}

			// Turns the icon group so its forward axis is the camera's back direction and its up
			// matches the camera's, keeping it facing the screen.
			m_iconGroupTransform.LookAt( m_iconGroupTransform.position + ( mainCamera.transform.rotation * Vector3.back ), mainCamera.transform.rotation * Vector3.up );
			
			jobTime += deltaTime;
			m_inearRingTransform.Rotate( Vector3.forward, deltaTime * InearRingRotationSpeed, Space.Self );
			m_outerRingTransform.Rotate( Vector3.forward, deltaTime * OuterRingRotationSpeed, Space.Self );
			
			// At most one rewind per frame. Example: start 0.5, end 1.5, counter 1.52 becomes 0.52
			// and the loop count rises by one.
			if( m_currentloop < LoopCount && jobTime > LoopEndTime )
			{
				jobTime -= LoopEndTime - LoopStartTime;
				m_currentloop++;
			}
			
			curvesXValue = jobTime / EffectBaseTime;
			
			Vector3 cameraPos = mainCamera.transform.position;
			// Flattening the target height makes the ray turn only around the vertical axis.
			cameraPos.y = m_rayTransform.position.y;
			m_rayTransform.LookAt( cameraPos, Vector3.up );

			float lightScale = LightPlaneScaleCurve.Evaluate( curvesXValue );
			// Only the local Y axis follows LightPlaneScaleCurve.
			m_rayTransform.localScale = new Vector3( 1.0f, lightScale, 1f );
			
			int planeCount = PlaneObjects.Length;
			float offsetPlane = GroundPlanePosOffsetCurve.Evaluate( curvesXValue );
			for( int i = 0; i < planeCount; i++ )
			{
				// Curve value 0 leaves a plate at its start offset, 1 puts it at the local origin.
				Vector3 newPos = Vector3.Lerp( m_startPlateOffsetsList[i], Vector3.zero, offsetPlane );
				m_plate_TransformList[i].localPosition = newPos;
			}
			
			float commonGroundFade = GroundPlaneFadeCurve.Evaluate( curvesXValue );
			Color bufferColor = MainColor;
			// Ground fade multiplies MainColor's alpha and is shared by the ray and every plate.
			bufferColor.a *= commonGroundFade;
			m_ray_Material.SetColor( m_colorShaderID, bufferColor );
			for( int i = 0; i < planeCount; i++ )
				m_plate_MaterialList[i].SetColor( m_colorShaderID, bufferColor );
			
			float commonAirFade = AirFadeCurve.Evaluate( curvesXValue );
			bufferColor = MainColor;
			bufferColor.a *= commonAirFade;
			m_rotatedRing_Material.SetColor( m_colorShaderID, bufferColor );
			// Icon alpha is its start alpha times the air fade times its own fade; skipped when no
			// IconObj was set.
			if( m_icon_Material != null )
			{
				float iconSelfFade = IconFadeCurve.Evaluate( curvesXValue );
				bufferColor = m_startColor;
				bufferColor.a *= commonAirFade * iconSelfFade;
				m_icon_Material.SetColor( m_colorShaderID, bufferColor );
			}

			// The badge images get the air fade as their alpha outright, not multiplied.
			if( m_bageRootWidget != null )
			{
				if( m_bageBackImage != null )
				{
					bufferColor = m_bageBackImage.color;
					bufferColor.a = commonAirFade;
					m_bageBackImage.color = bufferColor;
				}
				
				if( m_bageBackImage != null )
				{
					bufferColor = m_bageIconImage.color;
					bufferColor.a = commonAirFade;
					m_bageIconImage.color = bufferColor;
				}
				
				// The badge grows and shrinks with IconFadeCurve from its stored start scale.
				m_bageRootWidget.transform.localScale = m_bageRootWidgetStartScale * IconFadeCurve.Evaluate( curvesXValue );
			}
			
			yield return null;
		}
	}

	void SetAnimationTimeLag( int in_timeLagInMS )
	{
	}

	/// <summary>
	/// Renderer.material gives each renderer its own instance, which is cached so SetColor calls
	/// don't touch shared assets.
	/// </summary>
	void InitStartValues( )
	{
		m_isInited = true;
		
		int planesCount = PlaneObjects.Length;

		m_plate_MaterialList = new List<Material>( planesCount );
		m_plate_TransformList = new List<Transform>( planesCount );
		m_startPlateOffsetsList = new List<Vector3>( planesCount );
		for( int i = 0; i < PlaneObjects.Length; i++ )
		{
			m_plate_MaterialList.Add( PlaneObjects[i].GetComponent<MeshRenderer>( ).material );
			m_plate_TransformList.Add( PlaneObjects[i].transform );
			m_startPlateOffsetsList.Add( PlaneObjects[i].transform.localPosition );
		}
		
		m_ray_Material = RayLightObj.GetComponent<MeshRenderer>( ).material;
		// The ray point reuses the ray's instance, so one SetColor tints both.
		RayPointObj.GetComponent<MeshRenderer>( ).material = m_ray_Material;
		
		m_rotatedRing_Material = InearRingObj.GetComponent<MeshRenderer>( ).material;
		// The outer ring reuses the inner ring's instance, so both rings fade together.
		OuterRingObj.GetComponent<MeshRenderer>( ).material = m_rotatedRing_Material;
		
        m_colorShaderID = Shader.PropertyToID("_TintColor");

		// IconObj is optional; without it m_icon_Material stays null and the routine skips the
		// icon.
		if( IconObj != null )
		{
			m_icon_Material = IconObj.GetComponent<MeshRenderer>( ).material;
			m_startColor = m_icon_Material.GetColor( m_colorShaderID );
		}
			
		m_iconGroupTransform = IconGroupObj.transform;
		m_outerRingTransform = OuterRingObj.transform;
		m_inearRingTransform = InearRingObj.transform;
		m_rayTransform = RayLightObj.transform;
	}
}
