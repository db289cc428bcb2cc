/*
 * Plays a one-off expanding circle marker each time the object is enabled. The first qualifying
 * enable caches the materials, base colours and start rotations. A job then runs for
 * animationTimeLength seconds. During that time it scales the radius transform in X and Z, fades
 * the alpha of the centre point, plane and optional cross, and turns the centre and cross in
 * opposite directions. Disabling kills a running job.
 */
using UnityEngine;

public class CircleAnimation : MonoBehaviour 
{
    public Transform RadiusTransform;
	private float m_radiusTransformScaleMul = 1.0f;
	/// <summary>
	/// Write-only multiplier on the radius curve output; set it before enabling so the next run
	/// uses it.
	/// </summary>
	public float ScaleMulForRadiusTransform
	{
		set
		{
			m_radiusTransformScaleMul = value;
		}
	}
	
	public GameObject m_centerPointObj;
	public GameObject m_crossObj;
	public GameObject m_planeObj;
	public float animationTimeLength;
    public AnimationCurve RadiusCurve;
    public AnimationCurve OpacityCurve;
    public AnimationCurve PointRotationCurve;

	private Job _circeScalingJob;

	private Material m_centerPointMat;
	private Material m_crossMat;
	private Material m_planeMat;

	private Color m_centerPointColor;
	private Color m_crossColor;
	private Color m_planeColor;

	private int m_crossAndCenterShaderPropColorID;
	private int m_planeShaderPropColorID;

	private Transform m_centerPointTransform;
	private Quaternion m_startCenterPointRotation;

	private Transform m_crossTransform;
	private Quaternion m_crossRotation;

    /// <summary>
    /// Set once, so caching happens on the first qualifying enable and later enables reuse the
    /// values.
    /// </summary>
    private bool m_isInited;

	private void InitStartValues()
	{
		m_isInited = true;
		
		// Accessing .material creates a per-renderer material instance, so colour changes affect
		// only this object.
		m_centerPointMat = m_centerPointObj.GetComponent<MeshRenderer>().material;
		m_planeMat = m_planeObj.GetComponent<MeshRenderer>().material;
		
		m_crossAndCenterShaderPropColorID = Shader.PropertyToID("_TintColor");
		m_planeShaderPropColorID = Shader.PropertyToID("_Color");
		
		m_centerPointColor = m_centerPointMat.GetColor(m_crossAndCenterShaderPropColorID);
		m_planeColor = m_planeMat.GetColor(m_planeShaderPropColorID);
		
		m_centerPointTransform = m_centerPointObj.transform;
		m_startCenterPointRotation = m_centerPointTransform.rotation;

		if (m_crossObj)
		{
			m_crossMat = m_crossObj.GetComponent<MeshRenderer>().material;
			m_crossColor = m_crossMat.GetColor(m_crossAndCenterShaderPropColorID);

			m_crossTransform = m_crossObj.transform;
			m_crossRotation = m_crossTransform.rotation;
		}
    }

    private void OnEnable()
    {
	    // Resets scale first, so the previous run's final scale is not shown while the new job
	    // starts.
	    if (RadiusTransform != null)
	    {
		    RadiusTransform.localScale = Vector3.one;
	    }
	    
        // Without a curve, a radius transform or a positive length nothing animates, which also
        // keeps the division below away from zero.
        if (RadiusCurve != null && RadiusTransform != null && animationTimeLength > 0.0f)
        {
	        if (!m_isInited)
	        {
		        InitStartValues();
	        }
            _circeScalingJob = new Job(CircleScalingRoutine());
        }
    }

    private void OnDisable()
    {
        if (_circeScalingJob != null && _circeScalingJob.running)
            _circeScalingJob.kill();
    }

    private System.Collections.IEnumerator CircleScalingRoutine()
    {
        float jobTime = 0;
        Vector3 newScale = Vector3.one;
        // jobTime can pass animationTimeLength on the last step, so the curves may be sampled
        // slightly beyond 1.
        while (jobTime < animationTimeLength)
        {
            jobTime += Time.smoothDeltaTime;
			float curvesXValue = jobTime / animationTimeLength;
			
			float scale = m_radiusTransformScaleMul * RadiusCurve.Evaluate(curvesXValue);
            newScale.x = scale;
            newScale.z = scale;
            RadiusTransform.localScale = newScale;


            float opacity = OpacityCurve.Evaluate(curvesXValue);

			Color bufferColor = m_centerPointColor;
			// Opacity multiplies the cached base alpha; opacity 0.5 on a base alpha of 0.8 gives
			// 0.4.
			bufferColor.a *= opacity;
			m_centerPointMat.SetColor(m_crossAndCenterShaderPropColorID, bufferColor);

			bufferColor = m_planeColor;
			bufferColor.a *= opacity;
			m_planeMat.SetColor(m_planeShaderPropColorID, bufferColor);

			float rotation = PointRotationCurve.Evaluate(curvesXValue);
            // A curve value of 1 turns the centre 90 degrees about Y from its start rotation,
            // while the cross turns -45 degrees, half as far the other way.
            m_centerPointTransform.rotation = Quaternion.Euler(0.0f, rotation * 90.0f, 0.0f) * m_startCenterPointRotation;

			if (m_crossObj)
			{
				m_crossTransform.rotation = Quaternion.Euler(0.0f, -rotation * 45.0f, 0.0f) * m_crossRotation;

				bufferColor = m_crossColor;
				bufferColor.a *= opacity;
				m_crossMat.SetColor(m_crossAndCenterShaderPropColorID, bufferColor);
			}

            yield return null;
        }
    }
}
