/*
 * Loops a two-circle ground effect. Each frame advances a shared clock and sets each circle's X
 * and Z scale from its scale curve times a multiplier. It also sets each material's colour from
 * the base colour times its opacity curve, and wraps the clock to zero at the end. The loop length
 * is the latest final key across all four curves, read once in Awake. OnEnable resets scales and
 * the clock so each enable starts from the beginning.
 */
using UnityEngine;

public class GroundCirclesEffect : MonoBehaviour
{
	public GameObject InCircle;
	public GameObject OutCircle;
	private Transform _inCircleTransform;
	private Transform _outCircleTransform;
	public AnimationCurve InCircleScaleCurve;
	public AnimationCurve OutCircleScaleCurve;
	public AnimationCurve InCircleOpacityCurve;
	public AnimationCurve OutCircleOpacityCurve;
	public Color InCircleColor = Color.white;
	public Color OutCircleColor = Color.gray;
	private Material _inCircleMaterial;
	private Material _outCircleMaterial;
	private float _animationTime;
	private float _animCurrentTime;
	/// <summary>
	/// Cached ID of the _Color shader property, set in Init.
	/// </summary>
	private int _colorShaderPropID = -1;

	private Vector3 _initialInLocalScale = Vector3.zero;
	private Vector3 _initialOutLocalScale = Vector3.zero;
	private float _scaleMultiplier = 1f;

	private void Awake()
	{
		Init();
	}

	private void OnEnable()
	{
		_inCircleTransform.localScale = _initialInLocalScale;
		_outCircleTransform.localScale = _initialOutLocalScale;
		_animCurrentTime = 0f;
	}

	public void UpdateScaleCurveMultiplier(int size)
	{
		// Sizes above 4 scale the circles by 1.5; for example, size 5 with a curve value of 2
		// gives a scale of 3.
		if (size > 4)
		{
			_scaleMultiplier = 1.5f;			
		} 
		else 
		{
			_scaleMultiplier = 1f;
		}
	}

	private void Update()
	{		
		// Each Update adds the fixed timestep regardless of frame duration. Clamping lands exactly
		// on _animationTime, so the equality check below can wrap the clock.
		_animCurrentTime = Mathf.Clamp(_animCurrentTime + Time.fixedDeltaTime, 0f, _animationTime);
		
		SetupCircle(_animCurrentTime, InCircle, _inCircleTransform, 
		            InCircleScaleCurve, InCircleOpacityCurve, InCircleColor, _inCircleMaterial);
		
		SetupCircle(_animCurrentTime, OutCircle, _outCircleTransform, 
		            OutCircleScaleCurve, OutCircleOpacityCurve, OutCircleColor, _outCircleMaterial);
		
		if (_animCurrentTime == _animationTime)
		{
			_animCurrentTime = 0f;
		}
	}
	
	private void SetupCircle(float time, GameObject obj, Transform t,
	                         AnimationCurve scaleCurve, AnimationCurve opacityCurve,
	                         Color col, Material mat)
	{
		
		var scale = scaleCurve.Evaluate(time) * _scaleMultiplier;
		// A scale below float.Epsilon counts as hidden and skips the colour update, leaving the
		// previous colour on the material.
		var hideCircle = scale < float.Epsilon;
		// Y stays 1, so only the footprint on the ground grows.
		t.localScale = new Vector3(scale, 1f, scale);
		
		if (!hideCircle)
		{
			SetCircleOpacity(col, opacityCurve.Evaluate(time), mat);
		}
	}
	
	private void Init()
	{
		_inCircleTransform = InCircle.transform;
		_outCircleTransform = OutCircle.transform;
		
		// Reading .material gives each renderer its own material instance, so colour changes do
		// not touch other objects sharing the original.
		_inCircleMaterial = InCircle.gameObject.GetComponent<Renderer>().material;
		_outCircleMaterial = OutCircle.gameObject.GetComponent<Renderer>().material;

		_colorShaderPropID = Shader.PropertyToID("_Color");
		
		// Every curve needs at least one key, since the last key is read by index length-1.
		_animationTime = Mathf.Max(new float[] {InCircleScaleCurve[InCircleScaleCurve.length-1].time,
												OutCircleScaleCurve[OutCircleScaleCurve.length-1].time,
												InCircleOpacityCurve[InCircleOpacityCurve.length-1].time,
												OutCircleOpacityCurve[OutCircleOpacityCurve.length-1].time});

		_initialInLocalScale = _inCircleTransform.localScale;
		_initialOutLocalScale = _outCircleTransform.localScale;
	}
	
	private void SetCircleOpacity(Color col, float opacity, Material mat)
	{
		// Opacity multiplies all four channels including alpha; for example, white at 0.5 becomes
		// (0.5, 0.5, 0.5, 0.5).
		mat.SetColor(_colorShaderPropID, col * opacity);
	}
}
