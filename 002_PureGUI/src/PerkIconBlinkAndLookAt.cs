/*
 * Makes a renderer pulse in size and opacity along two animation curves while keeping a group
 * transform turned toward the camera. OnEnable captures the renderer's starting scale and tint
 * once, then hands an endless per-frame routine to a Job, which OnDisable kills if it is still
 * running. Each re-enable builds a new routine, so curve time restarts from zero.
 */
using UnityEngine;
using System.Collections;

public class PerkIconBlinkAndLookAt : MonoBehaviour 
{
	public AnimationCurve FadeCurve;
	public AnimationCurve SizeCurve;
	public Transform m_groupTransform;
	public GameObject m_renderObj;
	private Job m_animationJob;
	private Color m_startColor;
	private Transform m_renderObjTransform;
	private Vector3 m_startRenderObjScale;
	private Renderer m_renderer;
	private MaterialPropertyBlock m_MPB;
	private bool m_isInited = false;

	public bool UnscaledDeltaTime = false;

	void InitStartValues()
	{
		m_isInited = true;
		m_renderer = m_renderObj.GetComponent<Renderer>();
		// The start tint is read from the shared material, and per-frame changes go through a
		// property block so the shared material itself stays untouched.
		m_startColor = m_renderer.sharedMaterial.GetColor(ShaderPropertyIDHolder.TintColor);
		m_renderObjTransform = m_renderObj.transform;
		m_startRenderObjScale = m_renderObjTransform.localScale;
		m_MPB = new MaterialPropertyBlock();
	}

	void OnEnable()
	{
		// If either curve is unassigned, nothing is initialised and no routine starts.
		if (FadeCurve == null || SizeCurve == null)
		{
			return;
		}
		if (!m_isInited)
		{
			InitStartValues();
		}
		m_animationJob = new Job(AnimationRoutine());
	}

	void OnDisable()
	{
		if (m_animationJob != null && m_animationJob.running)
			m_animationJob.kill();
	}
	
	private IEnumerator AnimationRoutine()
	{
		float jobTime = 0f;
		Vector3 newScale = Vector3.one;
		Camera camera;
		while (true)
		{
			// Unscaled mode faces the RenderCamera; otherwise the game's main view camera is used.
			if (UnscaledDeltaTime)
			{
				camera = MonoSingleton<RenderCamera>.get.Camera;
			}
			else
			{
				camera = MonoSingleton<GameCamera>.get.viewControl.mainCamera;
			}
			// Aiming at position plus the camera's back vector turns the group's forward opposite
			// to the camera's forward, with up matched to the camera's up, so the icon faces the
			// viewer.
			m_groupTransform.LookAt(m_groupTransform.position + camera.transform.rotation * Vector3.back, camera.transform.rotation * Vector3.up);
			if (UnscaledDeltaTime)
			{
				jobTime += Time.unscaledDeltaTime;
			}
			else
			{
				jobTime += Time.smoothDeltaTime;
			}
			// Curves are sampled at seconds since enable; for example, a SizeCurve value of 0.5
			// halves the captured start scale.
			float curvesXValue = jobTime;
			var scale = SizeCurve.Evaluate(curvesXValue);
			newScale = m_startRenderObjScale* scale;
			m_renderObjTransform.localScale = newScale;
			var opacity = FadeCurve.Evaluate(curvesXValue);
			var bufferColor = m_startColor;
			// Opacity multiplies only the alpha: a start alpha of 0.8 with an opacity of 0.5 gives
			// 0.4.
			bufferColor.a *= opacity;
			m_MPB.SetColor(ShaderPropertyIDHolder.TintColor, bufferColor);
			m_renderer.SetPropertyBlock(m_MPB);
			yield return null;
		}
	}
}
