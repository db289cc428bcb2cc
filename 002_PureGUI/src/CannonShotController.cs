/*
 * Drives one cannon's muzzle-flash lines, glow, shell-casing, smoke and tracer visuals. Setup must
 * run first: it parents this object under the given root, clones the centre muzzle line for each
 * extra centre position, mirrors the side muzzle into a pair, takes emit templates from the glow
 * and shell particle systems, and applies the frame-zero flash size. After that, StartShotCannonFX
 * and StartShotCannonTrail fire the one-off effects of a shot. SetCannonFXAnimation is called
 * every frame with normalized shot time and resizes every muzzle line from the prop holder's
 * curves and dimensions.
 */
using UnityEngine;

public class CannonShotController : MonoBehaviour
{
	private const string CANNON_TRAIL_FX = "Cannon_trail_";
	private const string CANNON_SHOOT_FIRE_FX = "Cannon_shoot_fire";
	
	/// <summary>
	/// Highest trail suffix. The index is incremented before use and wraps to 0 once it passes this
	/// value, so successive shots use 1, 2, 3, 0, 1 and so on.
	/// </summary>
	private const int    CANNON_TRAIL_MAX_INDEX = 3;
	
	public CannonViewControllerPropHolder PropHolder;
	
	public GameObject ShotMuzzleCenterObj;
	public GameObject ShotMuzzleSideObj;
	public ParticleSystem ShotGlowPS;
	public ParticleSystem ShellPS;
	public ParticleSystem SmokePS;
	
	/// <summary>
	/// One line renderer per centre muzzle position. Element 0 is the prefab's own object and the
	/// rest are clones made in Setup. Element 0's world position is also the origin for trail
	/// length.
	/// </summary>
	private LineRenderer[] m_shotMuzzleCenterLineRenderArray;
	/// <summary>
	/// Always exactly two entries: the original side muzzle and its mirrored clone.
	/// </summary>
	private LineRenderer[] m_shotMuzzleSideLineRenderArray;
	private Vector3[] m_shotGlowParticlePos;
	private Vector3[] m_shellParticlePos;
	
	private float m_shotMuzzleCenterSize;
	private float m_shotMuzzleSideSize;
	
	/// <summary>
	/// Emit templates captured in Setup. Only position, plus the rotation axis for shells, is
	/// overwritten before each emit.
	/// </summary>
	private ParticleSystem.EmitParams m_shotGlowParticleReference;
	private ParticleSystem.EmitParams m_shellParticleReference;
	
	/// <summary>
	/// Chooses the numbered trail prefab for the next shot and advances once per
	/// StartShotCannonTrail call.
	/// </summary>
	private int  m_currentTrailEffectIndex;
	
	private Transform m_selfTransform;
	
	/// <summary>
	/// in_muzzleCenterPos needs at least one element, because index 0 is read unconditionally.
	/// in_muzzleSidePos is a struct passed by value, so negating its x below leaves the caller's
	/// field untouched.
	/// </summary>
	public void Setup(Transform        in_rootTransform,
		              Vector3[]        in_shotGlowParticlePos, 
		              Vector3[]        in_shellParticlePos,
		              Vector3          in_smokePosition,
		              Vector3[]        in_muzzleCenterPos,
		              Vector3          in_muzzleSidePos,
					  float            in_shotMuzzleCenterSize,
		              float            in_shotMuzzleSideSize)
	{
		m_selfTransform = this.transform;
		// All local positions set below are relative to this root; CannonViewController passes its
		// gun transform.
		TransformHelper.LinkAndResetTransform(in_rootTransform, m_selfTransform);
		
		m_shotGlowParticlePos = in_shotGlowParticlePos;
		// The arrays are kept by reference, not copied, so later edits to the caller's arrays
		// affect the next shot.
		m_shellParticlePos = in_shellParticlePos;

        SmokePS.transform.localPosition = in_smokePosition;
		
		// The existing centre object takes the first position. Each further position gets a clone
		// parented here with identity rotation and unit scale.
		ShotMuzzleCenterObj.transform.localPosition = in_muzzleCenterPos[0];
		m_shotMuzzleCenterLineRenderArray = new LineRenderer[in_muzzleCenterPos.Length];
		m_shotMuzzleCenterLineRenderArray[0] = ShotMuzzleCenterObj.GetComponent<LineRenderer>();
		if (in_muzzleCenterPos.Length > 1)
		{
			for (int i = 1; i < in_muzzleCenterPos.Length; ++i)
			{
				GameObject newMuzzleObj = Instantiate(ShotMuzzleCenterObj);
				Transform newMuzzleTransform = newMuzzleObj.transform;
				newMuzzleTransform.parent = m_selfTransform;
				newMuzzleTransform.localPosition = in_muzzleCenterPos[i];
				newMuzzleTransform.localRotation = Quaternion.identity;
				newMuzzleTransform.localScale = Vector3.one;
				m_shotMuzzleCenterLineRenderArray[i] = newMuzzleObj.GetComponent<LineRenderer>();
			}
		}
		
		ShotMuzzleSideObj.transform.localPosition = in_muzzleSidePos;
		m_shotMuzzleSideLineRenderArray = new LineRenderer[2];
		m_shotMuzzleSideLineRenderArray[0] = ShotMuzzleSideObj.GetComponent<LineRenderer>();
		GameObject sideMuzzleObj = Instantiate(ShotMuzzleSideObj);
		Transform sideMuzzleTransform = sideMuzzleObj.transform;	
		sideMuzzleTransform.parent = m_selfTransform;
		// Mirror across local X, so a side position of (0.4, 0.1, 0.2) puts the clone at (-0.4,
		// 0.1, 0.2); the clone is also turned -90 degrees about Y.
		in_muzzleSidePos.x = -in_muzzleSidePos.x;
		sideMuzzleTransform.localPosition = in_muzzleSidePos;
		sideMuzzleTransform.localRotation = Quaternion.Euler(0.0f, -90.0f, 0.0f);
		sideMuzzleTransform.localScale = Vector3.one;
		m_shotMuzzleSideLineRenderArray[1] = sideMuzzleObj.GetComponent<LineRenderer>();
		
		m_shotGlowParticleReference = ParticleHelper.GetReferenceParticleFromSystem(ShotGlowPS);
		m_shellParticleReference = ParticleHelper.GetReferenceParticleFromSystem(ShellPS);
		
		m_shotMuzzleCenterSize = in_shotMuzzleCenterSize;
		m_shotMuzzleSideSize = in_shotMuzzleSideSize;
		
		// Apply the curves at time 0 so the muzzles start at the curve's initial size instead of
		// the raw prefab size.
		SetCannonFXAnimation(0.0f);
	}
	
	public void StartShotCannonFX()
	{
		// For each glow position, emit one glow particle and request a pooled fire effect. The
		// fire is placed relative to this transform and then unparented, so it stays in world
		// space while the cannon moves.
		for (int i = 0; i < m_shotGlowParticlePos.Length; ++i)
		{
			m_shotGlowParticleReference.position = m_shotGlowParticlePos[i];
			ShotGlowPS.Emit(m_shotGlowParticleReference, 1);
			
			GameObject fireObj = ObjectsPool.instance.request_effect_instantiation(CANNON_SHOOT_FIRE_FX,
				"1", 
				Vector3.zero, 
				Quaternion.identity, 
				GetInstanceID(),  
				m_selfTransform,
				string.Empty);
			
			if (fireObj != null)
			{
				Transform fireTransform = fireObj.transform;
				fireTransform.localPosition = m_shotGlowParticlePos[i];
				fireTransform.localRotation = Quaternion.identity;
				fireTransform.SetParent(null);
			}
		}
		
		for (int i = 0; i < m_shellParticlePos.Length; ++i)
		{
			m_shellParticleReference.position = m_shellParticlePos[i];
			// A random axis per casing makes each shell tumble differently.
			m_shellParticleReference.axisOfRotation = Random.onUnitSphere;
			ShellPS.Emit(m_shellParticleReference, 1);
		}
		
		SmokePS.Emit(5);
	}
	
	public void StartShotCannonTrail(Vector3 in_targetWorldPos)
	{
		// Length is measured from the first centre muzzle only, so with several barrels every
		// trail gets the same Z scale. Example: muzzle at (0,1,0) and target at (0,1,12) give
		// distance 12, so each trail is scaled to (1, 1, 12).
		float distance = Vector3.Distance(m_shotMuzzleCenterLineRenderArray[0].transform.position, in_targetWorldPos);

		++m_currentTrailEffectIndex;
		if (m_currentTrailEffectIndex > CANNON_TRAIL_MAX_INDEX)
		{
			m_currentTrailEffectIndex = 0;
		}
		
		string trailEffectName = CANNON_TRAIL_FX + m_currentTrailEffectIndex.ToString();

		string trailInstanceName;
		
		// With more than one barrel the suffix alternates L, R, L per muzzle; for trail index 2
		// this gives Cannon_trail_2L, then Cannon_trail_2R.
		bool multiCannon = m_shotMuzzleCenterLineRenderArray.Length > 1;
		bool leftMuzzleFirst = true;

		for (int i = 0; i < m_shotMuzzleCenterLineRenderArray.Length; ++i)
		{
			Transform muzzleTransform = m_shotMuzzleCenterLineRenderArray[i].transform;
			
			if (multiCannon)
			{
				trailInstanceName = trailEffectName + (leftMuzzleFirst == false ? "R" : "L");
				leftMuzzleFirst = !leftMuzzleFirst;
			}
			else
			{
				trailInstanceName = trailEffectName;
			}
			
			// Trails spawn with no parent at the muzzle's current world pose.
			GameObject trailEffect = ObjectsPool.instance.request_effect_instantiation(trailInstanceName,
				"1",
				muzzleTransform.position, 
				muzzleTransform.rotation, 
				0,
				null,
				string.Empty,
				1.5f);
			
		    if (trailEffect != null)
			{
				trailEffect.transform.localScale = new Vector3(1.0f, 1.0f, distance);
			} 
		}
	}
	
	/// <summary>
	/// in_value is normalized shot time and can slightly exceed 1 on the last frame. The curve
	/// value is multiplied by the per-cannon size and then by the prop holder dimension, whose x is
	/// line length along local Z and y is width. Example: curve 0.5, size 1 and dimension (4, 0.2)
	/// give length 2 and width 0.1.
	/// </summary>
	public void SetCannonFXAnimation(float in_value)
	{
		float shotMuzzleCenterScale = PropHolder.ShotMuzzleCenterScaleCurve.Evaluate(in_value);
		float shotMuzzleSideScale = PropHolder.ShotMuzzleSideScaleCurve.Evaluate(in_value);
		
		shotMuzzleCenterScale *= m_shotMuzzleCenterSize;
		shotMuzzleSideScale *= m_shotMuzzleSideSize;
		
		Vector2 shotMuzzleCenterDimension = PropHolder.ShotMuzzleCenterDimension * shotMuzzleCenterScale;
		Vector2 shotMuzzleSideDimension = PropHolder.ShotMuzzleSideDimension * shotMuzzleSideScale;
		
		for (int i = 0; i < m_shotMuzzleCenterLineRenderArray.Length; ++i)
		{
			LineRenderer currentMuzzle = m_shotMuzzleCenterLineRenderArray[i];
			
			currentMuzzle.SetWidth(shotMuzzleCenterDimension.y, shotMuzzleCenterDimension.y);
			// Only the end point moves; point 0 stays as set on the prefab.
			currentMuzzle.SetPosition(1, new Vector3(0.0f, 0.0f, shotMuzzleCenterDimension.x));
		}
		
		for (int i = 0; i < m_shotMuzzleSideLineRenderArray.Length; ++i)
		{
			LineRenderer currentMuzzle = m_shotMuzzleSideLineRenderArray[i];
			
			currentMuzzle.SetWidth(shotMuzzleSideDimension.y, shotMuzzleSideDimension.y);
			currentMuzzle.SetPosition(1, new Vector3(0.0f, 0.0f, shotMuzzleSideDimension.x));
		}
	}
}
