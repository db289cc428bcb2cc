/*
 * Animates a scan radar. Each frame it scales the plane, rings and axis bars to Radius and spins
 * the rotation elements. It also runs a wave that moves outward and then rests, writing the wave
 * and fade bands to the plane's material and to a copy of the asteroid wire material.
 * SwitchWireframeObjectsForScan gives that copy to asteroids in range and places a hole marker at
 * each one. InitMat must run before the copy is used, so both Start and the switch call it.
 */
using UnityEngine;
using System.Collections.Generic;

public class ScanRadarViewController : MonoBehaviour {

	public GameObject ScanRadarPlaneObj;
	public Material ScanAsteroidWireMaterial;

    public Vector2 ScanWireFadeWide;

	public Transform InearRingGroupTransform;
	public Transform OuterRingGroupTransform;
	public Renderer[] OuterRingRenderParts;
	public GameObject AsteroidHolePrefab;

	public ScanRadarRotationElement[] RotationElement;
	public Transform[] RadarAxis;

	private Material m_scanRadarMaterial;
	private Material m_scanAsteroidWireMaterial;

	[SerializeField]
	private float m_radius = 10f;
	public float Radius
	{
		get {
			return m_radius; 
		}
		set {
			m_radius = value;
		}
    }

	public float InearRadius = 2f;

	public float WaveSize = 1f;

	public float WavePulseComaTimeLenght = 1f;
	public float WavePulseSpeed = 0.1f;
    
	public float InearRingGroupAssetRadius = 2f;
	public float OuterRingGroupAssetRadius = 10f;
	public float OuterRingGroupWide = 3f;

	public float RadarAxisOffset = 2f;


	private float m_currentTime;
	private float m_currentWavePulseValue;

	private int m_scanRadarWaveTransformShaderPropID = -1;
	private int m_scanRadarFadePropShaderPropID = -1;

	private bool m_matIsInit = false;

	private PULSE_WAVE_STATE_ENUM m_currentPulseWaveState = PULSE_WAVE_STATE_ENUM.PULSE;

	private List<GameObject> m_asteroidHoleObjList = new List<GameObject>(8);

	private enum PULSE_WAVE_STATE_ENUM
	{
		NONE = 0,

		PULSE,
		COMA,
	}

	private float ASTEROID_RADIUS = 2f;

	private void InitMat()
	{
		if(m_matIsInit)
			return;
		m_matIsInit = true;
		// A per-instance copy, so the wave values set on it leave the shared asset unchanged.
		m_scanAsteroidWireMaterial = new Material(ScanAsteroidWireMaterial);
    }

	void Start()
	{
		InitMat();

    	// Renderer.material gives this renderer its own instance, leaving other users of the
    	// shared material untouched.
    	m_scanRadarMaterial = ScanRadarPlaneObj.GetComponent<Renderer>().material;
		m_scanRadarWaveTransformShaderPropID = Shader.PropertyToID("_WaveTransform");
		m_scanRadarFadePropShaderPropID = Shader.PropertyToID("_FadeProp");
	}

	void Update()
	{
		float dt = Time.smoothDeltaTime;
		ScanRadarPlaneObj.transform.localScale = new Vector3(Radius, Radius, Radius);

		// Ring assets are built at a fixed radius and are scaled by the ratio, e.g. Radius 20 over
		// an asset radius of 10 gives 2.
		float radarScaleOuterRing = Radius/OuterRingGroupAssetRadius;
		Vector3 axisScale = new Vector3(radarScaleOuterRing, radarScaleOuterRing, radarScaleOuterRing);
		OuterRingGroupTransform.localScale = axisScale;

		float radarScaleInnerRing = InearRadius/InearRingGroupAssetRadius;
		axisScale = new Vector3(radarScaleInnerRing, radarScaleInnerRing, radarScaleInnerRing);
		InearRingGroupTransform.localScale = axisScale;

		// Axis length spans from the inner radius to Radius plus the offset, divided by the inner
		// ring scale; e.g. (10 + 2 - 2) / 1 = 10.
		float radarAxisIndicatorWide = (Radius + RadarAxisOffset - InearRadius)/radarScaleInnerRing;
		for(int i=0;i<RadarAxis.Length;++i)
		{
			RadarAxis[i].localScale = new Vector3(radarAxisIndicatorWide, 1f, 1f);
		}

		for(int i=0;i<RotationElement.Length;++i)
		{
			RotationElement[i].Update(dt);
		}

		// PULSE moves the wave front at WavePulseSpeed until it passes Radius plus WaveSize, then
		// resets it to 0 and rests in COMA for WavePulseComaTimeLenght seconds.
		if(m_currentPulseWaveState != PULSE_WAVE_STATE_ENUM.NONE)
		{
			switch(m_currentPulseWaveState)
			{
				case PULSE_WAVE_STATE_ENUM.PULSE:
					m_currentWavePulseValue += dt*WavePulseSpeed;
					if(m_currentWavePulseValue >= (Radius + WaveSize))
					{
						m_currentWavePulseValue = 0f;
						m_currentPulseWaveState = PULSE_WAVE_STATE_ENUM.COMA;
					}
					break;
				case PULSE_WAVE_STATE_ENUM.COMA:
					m_currentTime += dt;
					if(m_currentTime >= WavePulseComaTimeLenght)
					{
						m_currentTime = 0f;
						m_currentPulseWaveState = PULSE_WAVE_STATE_ENUM.PULSE;
					}
					break;
			}
		}

		float usingWaveSize = WaveSize;
		// Near the start the band is cut to the distance travelled, so it never begins below zero;
		// e.g. front 0.4 with WaveSize 1 gives start 0 and width 0.4.
		if(m_currentWavePulseValue < WaveSize)
		{
            usingWaveSize = m_currentWavePulseValue;
        }

		float waveStartValue = m_currentWavePulseValue - usingWaveSize;
		Vector4 fadeProp = new Vector4(InearRadius, InearRadius + ScanWireFadeWide.x, Radius - ScanWireFadeWide.y, Radius);
		// When the two fade widths overlap, the outer fade start is raised to the inner fade end
		// so the bands never cross.
		if(fadeProp.y > fadeProp.z)
		{
			fadeProp.z = fadeProp.y;
        }
		Vector4 scalePlaneWaveTransform = new Vector4(waveStartValue, usingWaveSize, 0f, 0f);
		m_scanRadarMaterial.SetVector(m_scanRadarWaveTransformShaderPropID, scalePlaneWaveTransform);
		m_scanRadarMaterial.SetVector(m_scanRadarFadePropShaderPropID, fadeProp);

		m_scanAsteroidWireMaterial.SetVector(m_scanRadarWaveTransformShaderPropID, scalePlaneWaveTransform);
		m_scanAsteroidWireMaterial.SetVector(m_scanRadarFadePropShaderPropID, fadeProp);

		// The outer ring band is centred on Radius, e.g. width 3 at Radius 10 starts at 8.5.
		float outerRingOffset = OuterRingGroupWide * 0.5f;
		float outerRingStart = Radius - outerRingOffset;
		scalePlaneWaveTransform = new Vector4(outerRingStart, OuterRingGroupWide, 0f, 0f);
		for(int i=0;i<OuterRingRenderParts.Length;++i)
		{
			OuterRingRenderParts[i].material.SetVector(m_scanRadarWaveTransformShaderPropID, scalePlaneWaveTransform);
		}
	}

	public void SwitchWireframeObjectsForScan(bool in_active, float in_radarRadius)
	{
		// The range is widened by a fixed asteroid radius, so asteroids overlapping the edge count
		// as inside.
		in_radarRadius += ASTEROID_RADIUS;
		
		InitMat();
		if(!MonoSingleton<App>.isInstantinated || MonoSingleton<App>.@get.CityMapView == null)
		{
			return;
		}
		List<MapObject> asteroidList = MonoSingleton<App>.@get.CityMapView.Asteroids;

		// Markers from an earlier call are destroyed first, so each call rebuilds them from
		// scratch.
		for(int i=0;i<m_asteroidHoleObjList.Count;++i)
		{
			GameObject.Destroy(m_asteroidHoleObjList[i]);
		}
        m_asteroidHoleObjList.Clear();

		Transform currentTransform = transform;

		if(in_active)
		{
			for(int i=0;i<asteroidList.Count;++i)
			{
				Asteroid asteroidObject = asteroidList[i] as Asteroid;
				if(asteroidObject == null)
				{
					continue;
				}
				Vector3 position = asteroidObject.GetInstantiatePosition();
				// Distance is measured in the horizontal plane only.
				position.y = 0f;

				if(in_radarRadius >= position.magnitude)
				{
					asteroidObject.SwitchWireframeObject(true, m_scanAsteroidWireMaterial);

					GameObject holeObject = GameObject.Instantiate(AsteroidHolePrefab) as GameObject;
					Transform holeTransform = holeObject.transform;
					// Parented without keeping its world position, so the marker sits at the
					// asteroid's position relative to the radar.
					holeTransform.SetParent(currentTransform, false);
					holeTransform.localPosition = position;
				
					m_asteroidHoleObjList.Add(holeObject);
				}
				else
				{
					asteroidObject.SwitchWireframeObject(false, null);
				}
			}
		}
		else
		{
			for(int i=0;i<asteroidList.Count;++i)
			{
				Asteroid asteroidObject = asteroidList[i] as Asteroid;
				if(asteroidObject == null)
				{
					continue;
				}
				
				asteroidObject.SwitchWireframeObject(false, null);
			}
		}
	}
}
