/*
 * Drives a harvester model's visual flight between its spaceport and an asteroid field as a queue
 * of timed phase states (on base, climbing, idle hover, flying, descending). Public commands such
 * as Harvest, ChangeSpaceportDestination and SetIdleState clear the queue, enqueue a new route
 * with arrival times measured in server milliseconds from the SyncQueue singleton, and pull the
 * first state. Each Update frame adds procedural engine wobble, body sway and flame scaling for
 * the current phase, then either moves the transform toward the state's destination or, once its
 * arrival time is cleared, dequeues the next state and raises stateChanged. A fake shadow quad
 * follows the height when real unit shadows are not in use.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class HarvesterViewController : MonoBehaviour
{
	/// <summary>
	/// One timed step of a route: At is the server time in milliseconds by which the move to
	/// Destination should finish, and 0 means the step is done and the next one can be dequeued.
	/// UseRotateForward makes the model face world forward instead of turning toward Destination.
	/// </summary>
	public struct StateData
	{
		public HARVESTER_ANIMATION_PHASE_ENUM Phase;

		public Vector3 Destination;

		public HARVEST_STATE_ENUM Harvest;

		public long At;

		public bool UseRotateForward;

		public bool GlobalMap;

		public StateData(HARVESTER_ANIMATION_PHASE_ENUM phase, Vector3 destination, HARVEST_STATE_ENUM harvest, long at, bool useRotationForward)
		{
			Phase = phase;
			Destination = destination;
			Harvest = harvest;
			At = at;
			UseRotateForward = useRotationForward;
			GlobalMap = false;
		}

		/// <summary>
		/// Resting state on the base; GlobalMap is set through an initializer because the
		/// constructor always sets it to false.
		/// </summary>
		internal static StateData GetDefaultState(bool globalMap = false)
		{
			return new StateData(HARVESTER_ANIMATION_PHASE_ENUM.BASE, Vector3.zero, HARVEST_STATE_ENUM.BASE, 0L, useRotationForward: true)
			{
				GlobalMap = globalMap
			};
		}
	}

	public enum HARVESTER_ANIMATION_PHASE_ENUM
	{
		BASE,
		IDLE,
		UP,
		DOWN,
		FLY
	}

	public enum HARVESTER_ANIMATION_STATE_ENUM
	{
		STOP,
		PLAY
	}

	public enum HARVEST_STATE_ENUM
	{
		BASE,
		FLYING_OVER_RESOURCES,
		RETURNS_TO_BASE
	}

	/// <summary>
	/// The literals 4000, 0.56 and 0.01 used further down carry the same values as TIME_MS_UP_DOWN,
	/// OffsetHeightLanding and PROGRESS_IS_ZERO.
	/// </summary>
	public const float TimeSecPhaseIdleToFlight = 4f;

	public const float OffsetHeightLanding = 0.56f;

	public const long TIME_MS_UP_DOWN = 4000L;

	public const float DEFAULT_SPEED = 1f;

	private const float PROGRESS_IS_ZERO = 0.01f;

	/// <summary>
	/// Invoked as (previous state, new state) from UpdateHarvesterAnimation after a dequeue or a
	/// phase change.
	/// </summary>
	public Action<StateData, StateData> stateChanged;

	[Header("Rotation Engines")]
	public Transform DummyRoot;

	public GameObject NozzleSkinObject;

	public Transform[] NozzleEffectArray = new Transform[2];

	public float NozzleEffectScaleFromFlight = 1f;

	public float NozzleEffectMin = 0.2f;

	public float NozzleEffectMax = 0.3f;

	public Transform[] EngineEffectArray = new Transform[4];

	public float EngineEffectMin = 0.25f;

	public float EngineEffectCoef = 0.05f;

	public Transform[] DummyEngineArray = new Transform[4];

	/// <summary>
	/// Per-engine wobble angles in degrees, already multiplied by the stabilization weight;
	/// refreshed by UpdateStabilization and read by the engine, flame and sway code.
	/// </summary>
	private float m_OffsetRandomAngleEngineX1;

	private float m_OffsetRandomAngleEngineZ1;

	private float m_OffsetRandomAngleEngineX2;

	private float m_OffsetRandomAngleEngineZ2;

	private float m_OffsetRandomAngleEngineX3;

	private float m_OffsetRandomAngleEngineZ3;

	private float m_OffsetRandomAngleEngineX4;

	private float m_OffsetRandomAngleEngineZ4;

	public float AngleEngineInFlight = 65f;

	public float EngineMinAngleOffset = 5f;

	public float EngineMaxAngleOffset = 10f;

	public float TimeSecEngineRandRotateMin = 3f;

	public float TimeSecEngineRandRotateMax = 4f;

	public float CoeficientRandomRotateHarvester = 0.5f;

	public float CoeficientRandomPositionHarvester = 0.05f;

	/// <summary>
	/// Sway of the whole model applied to DummyRoot, derived each frame from the averages of the
	/// four engines' wobble.
	/// </summary>
	private float m_OffsetRandomAngleHarvesterX;

	private float m_OffsetRandomAngleHarvesterY;

	private float m_OffsetRandomAngleHarvesterZ;

	private float m_OffsetRandomPositionHarvesterX;

	private float m_OffsetRandomPositionHarvesterY;

	private float m_OffsetRandomPositionHarvesterZ;

	public float OffsetFlyUp = 5.2f;

	/// <summary>
	/// Horizontal reach of the asteroid destination: the asteroid direction is scaled by this
	/// value.
	/// </summary>
	private float OuterRadius = 100f;

	private bool m_isInit;

	/// <summary>
	/// While STOP, Update skips all animation and movement, so queued states do not advance.
	/// </summary>
	private HARVESTER_ANIMATION_STATE_ENUM m_сurrentAnimState = HARVESTER_ANIMATION_STATE_ENUM.PLAY;

	private StateData _currentState;

	private Vector3 _spaceportPosition;

	private Vector3 _offsetHeight;

	private Vector3 _offsetLandingHeight;

	/// <summary>
	/// Set once an empty queue has been seen, so ProcessCurrentState is not re-run on every later
	/// frame; EnqueueState and ResetQueueAndState clear it again.
	/// </summary>
	private bool _queueProcessed;

	private AnimationControllerValue m_DampingRotationEngineX1 = new AnimationControllerValue();

	private AnimationControllerValue m_DampingRotationEngineZ1 = new AnimationControllerValue();

	private AnimationControllerValue m_DampingRotationEngineX2 = new AnimationControllerValue();

	private AnimationControllerValue m_DampingRotationEngineZ2 = new AnimationControllerValue();

	private AnimationControllerValue m_DampingRotationEngineX3 = new AnimationControllerValue();

	private AnimationControllerValue m_DampingRotationEngineZ3 = new AnimationControllerValue();

	private AnimationControllerValue m_DampingRotationEngineX4 = new AnimationControllerValue();

	private AnimationControllerValue m_DampingRotationEngineZ4 = new AnimationControllerValue();

	private LinearRotationMovementAlgorithm _movementAlgorithm = new LinearRotationMovementAlgorithm();

	private Queue<StateData> _queue = new Queue<StateData>();

	/// <summary>
	/// Shared 0..1 value that drives the engines' forward tilt and the nozzle flame size.
	/// </summary>
	private AC_NormalizedValue _directionEngines = new AC_NormalizedValue(4f, true);

	[Header("Shadow")]
	public Transform ShadowQuadTransform;

	public Renderer GeometryRender;

	public bool NeedShadow;

	/// <summary>
	/// True only when the fake shadow quad is shown; the ObjectTransformPos setter then moves it
	/// with each position change.
	/// </summary>
	private bool m_needUpdateShadowPlane;

	/// <summary>
	/// Exposes the live queue, not a copy.
	/// </summary>
	public Queue<StateData> Queue => _queue;

	public StateData CurrentState => _currentState;

	private void OnStateChanged(StateData fromState)
	{
		if (stateChanged != null)
		{
			stateChanged(fromState, _currentState);
		}
	}

	private void Awake()
	{
		Init();
	}

	private void Update()
	{
		UpdateHarvesterAnimation();
	}

	/// <summary>
	/// Shadow setup always runs, but the rest needs DummyRoot, one or two non-null nozzle effects
	/// and exactly four engine dummies with matching engine effects; if any check fails it returns
	/// early, m_isInit stays false, and Update and ProcessCurrentState do nothing.
	/// </summary>
	private void Init()
	{
		SetupObjectForShadowRendering();
		if (!(DummyRoot == null))
		{
			int num = NozzleEffectArray.Length;
			if (num >= 1 && num <= 2)
			{
				for (int i = 0; i < num; i++)
				{
					if (NozzleEffectArray[i] == null)
					{
						return;
					}
				}
				int num2 = DummyEngineArray.Length;
				if (num2 == 4)
				{
					for (int j = 0; j < num2; j++)
					{
						if (DummyEngineArray[j] == null || EngineEffectArray[j] == null)
						{
							return;
						}
					}
					// Each engine gets its first random wobble target before the init flag lets
					// Update read the damping values.
					InitDampingEngineRandomRotate1();
					InitDampingEngineRandomRotate2();
					InitDampingEngineRandomRotate3();
					InitDampingEngineRandomRotate4();
					m_isInit = true;
					SetParametersLinearRotationMovementAlgorithm(true, 2000f, 0.5f);
					_offsetHeight = new Vector3(0f, OffsetFlyUp, 0f);
					_offsetLandingHeight = new Vector3(0f, 0.56f, 0f);
					// Starts in the BASE phase at the current position; ProcessCurrentState then
					// drops the model to landing height with engines off.
					_currentState = new StateData(HARVESTER_ANIMATION_PHASE_ENUM.BASE, base.transform.position, HARVEST_STATE_ENUM.BASE, 0L, useRotationForward: true);
					ProcessCurrentState();
				}
			}
		}
	}

	public void SetStop()
	{
		m_сurrentAnimState = HARVESTER_ANIMATION_STATE_ENUM.STOP;
	}

	public void SetPlay()
	{
		m_сurrentAnimState = HARVESTER_ANIMATION_STATE_ENUM.PLAY;
	}

	/// <summary>
	/// Starts a new wobble cycle for engine 1: a random duration of 3 to 4 seconds shared by both
	/// axes, starting from the current value so the motion stays continuous, toward a random angle
	/// of 5 to 10 degrees whose sign comes from the parity of a random integer in 0..99.
	/// </summary>
	private void InitDampingEngineRandomRotate1()
	{
		float num = UnityEngine.Random.Range(TimeSecEngineRandRotateMin, TimeSecEngineRandRotateMax);
		m_DampingRotationEngineX1.TimeSec = num;
		m_DampingRotationEngineX1.StartValue = m_DampingRotationEngineX1.CurrentValue;
		m_DampingRotationEngineX1.FinishValue = UnityEngine.Random.Range(EngineMinAngleOffset, EngineMaxAngleOffset) * ((UnityEngine.Random.Range(0, 100) % 2 != 0) ? (-1f) : 1f);
		m_DampingRotationEngineX1.Init();
		m_DampingRotationEngineZ1.TimeSec = num;
		m_DampingRotationEngineZ1.StartValue = m_DampingRotationEngineZ1.CurrentValue;
		m_DampingRotationEngineZ1.FinishValue = UnityEngine.Random.Range(EngineMinAngleOffset, EngineMaxAngleOffset) * ((UnityEngine.Random.Range(0, 100) % 2 != 0) ? (-1f) : 1f);
		m_DampingRotationEngineZ1.Init();
	}

	private void InitDampingEngineRandomRotate2()
	{
		float num = UnityEngine.Random.Range(TimeSecEngineRandRotateMin, TimeSecEngineRandRotateMax);
		m_DampingRotationEngineX2.TimeSec = num;
		m_DampingRotationEngineX2.StartValue = m_DampingRotationEngineX2.CurrentValue;
		m_DampingRotationEngineX2.FinishValue = UnityEngine.Random.Range(EngineMinAngleOffset, EngineMaxAngleOffset) * ((UnityEngine.Random.Range(0, 100) % 2 != 0) ? (-1f) : 1f);
		m_DampingRotationEngineX2.Init();
		m_DampingRotationEngineZ2.TimeSec = num;
		m_DampingRotationEngineZ2.StartValue = m_DampingRotationEngineZ2.CurrentValue;
		m_DampingRotationEngineZ2.FinishValue = UnityEngine.Random.Range(EngineMinAngleOffset, EngineMaxAngleOffset) * ((UnityEngine.Random.Range(0, 100) % 2 != 0) ? (-1f) : 1f);
		m_DampingRotationEngineZ2.Init();
	}

	private void InitDampingEngineRandomRotate3()
	{
		float num = UnityEngine.Random.Range(TimeSecEngineRandRotateMin, TimeSecEngineRandRotateMax);
		m_DampingRotationEngineX3.TimeSec = num;
		m_DampingRotationEngineX3.StartValue = m_DampingRotationEngineX3.CurrentValue;
		m_DampingRotationEngineX3.FinishValue = UnityEngine.Random.Range(EngineMinAngleOffset, EngineMaxAngleOffset) * ((UnityEngine.Random.Range(0, 100) % 2 != 0) ? (-1f) : 1f);
		m_DampingRotationEngineX3.Init();
		m_DampingRotationEngineZ3.TimeSec = num;
		m_DampingRotationEngineZ3.StartValue = m_DampingRotationEngineZ3.CurrentValue;
		m_DampingRotationEngineZ3.FinishValue = UnityEngine.Random.Range(EngineMinAngleOffset, EngineMaxAngleOffset) * ((UnityEngine.Random.Range(0, 100) % 2 != 0) ? (-1f) : 1f);
		m_DampingRotationEngineZ3.Init();
	}

	private void InitDampingEngineRandomRotate4()
	{
		float num = UnityEngine.Random.Range(TimeSecEngineRandRotateMin, TimeSecEngineRandRotateMax);
		m_DampingRotationEngineX4.TimeSec = num;
		m_DampingRotationEngineX4.StartValue = m_DampingRotationEngineX4.CurrentValue;
		m_DampingRotationEngineX4.FinishValue = UnityEngine.Random.Range(EngineMinAngleOffset, EngineMaxAngleOffset) * ((UnityEngine.Random.Range(0, 100) % 2 != 0) ? (-1f) : 1f);
		m_DampingRotationEngineX4.Init();
		m_DampingRotationEngineZ4.TimeSec = num;
		m_DampingRotationEngineZ4.StartValue = m_DampingRotationEngineZ4.CurrentValue;
		m_DampingRotationEngineZ4.FinishValue = UnityEngine.Random.Range(EngineMinAngleOffset, EngineMaxAngleOffset) * ((UnityEngine.Random.Range(0, 100) % 2 != 0) ? (-1f) : 1f);
		m_DampingRotationEngineZ4.Init();
	}

	/// <summary>
	/// Advances all eight wobble values and scales them by in_weight, 0 on the ground up to 1 at
	/// flight height. For example, engine X offsets of 8, -6, 10 and -4 average to 2, giving a body
	/// position offset of 1 * 0.05 * 2 = 0.1 and, after the rotate coefficient, a tilt of 2 * 0.5 =
	/// 1 degree. Y sway is the mean of the X and Z averages.
	/// </summary>
	private void UpdateStabilization(float in_weight)
	{
		bool flag = m_DampingRotationEngineX1.UpdateFunction_Sin_180();
		m_DampingRotationEngineZ1.UpdateFunction_Sin_180();
		bool flag2 = m_DampingRotationEngineX2.UpdateFunction_Sin_180();
		m_DampingRotationEngineZ2.UpdateFunction_Sin_180();
		bool flag3 = m_DampingRotationEngineX3.UpdateFunction_Sin_180();
		m_DampingRotationEngineZ3.UpdateFunction_Sin_180();
		bool flag4 = m_DampingRotationEngineX4.UpdateFunction_Sin_180();
		m_DampingRotationEngineZ4.UpdateFunction_Sin_180();
		m_OffsetRandomAngleEngineX1 = in_weight * m_DampingRotationEngineX1.CurrentValueLerpFromSin;
		m_OffsetRandomAngleEngineZ1 = in_weight * m_DampingRotationEngineZ1.CurrentValueLerpFromSin;
		m_OffsetRandomAngleEngineX2 = in_weight * m_DampingRotationEngineX2.CurrentValueLerpFromSin;
		m_OffsetRandomAngleEngineZ2 = in_weight * m_DampingRotationEngineZ2.CurrentValueLerpFromSin;
		m_OffsetRandomAngleEngineX3 = in_weight * m_DampingRotationEngineX3.CurrentValueLerpFromSin;
		m_OffsetRandomAngleEngineZ3 = in_weight * m_DampingRotationEngineZ3.CurrentValueLerpFromSin;
		m_OffsetRandomAngleEngineX4 = in_weight * m_DampingRotationEngineX4.CurrentValueLerpFromSin;
		m_OffsetRandomAngleEngineZ4 = in_weight * m_DampingRotationEngineZ4.CurrentValueLerpFromSin;
		m_OffsetRandomAngleHarvesterX = (m_OffsetRandomAngleEngineX1 + m_OffsetRandomAngleEngineX2 + m_OffsetRandomAngleEngineX3 + m_OffsetRandomAngleEngineX4) * 0.25f;
		m_OffsetRandomAngleHarvesterZ = (m_OffsetRandomAngleEngineZ1 + m_OffsetRandomAngleEngineZ2 + m_OffsetRandomAngleEngineZ3 + m_OffsetRandomAngleEngineZ4) * 0.25f;
		m_OffsetRandomAngleHarvesterY = (m_OffsetRandomAngleHarvesterX + m_OffsetRandomAngleHarvesterZ) * 0.5f;
		// Position offsets are taken before the angles are scaled by the rotate coefficient below,
		// so they scale from the unscaled averages.
		m_OffsetRandomPositionHarvesterX = in_weight * CoeficientRandomPositionHarvester * m_OffsetRandomAngleHarvesterX;
		m_OffsetRandomPositionHarvesterY = in_weight * CoeficientRandomPositionHarvester * m_OffsetRandomAngleHarvesterY;
		m_OffsetRandomPositionHarvesterZ = in_weight * CoeficientRandomPositionHarvester * m_OffsetRandomAngleHarvesterZ;
		m_OffsetRandomAngleHarvesterX *= in_weight * CoeficientRandomRotateHarvester;
		m_OffsetRandomAngleHarvesterZ *= in_weight * CoeficientRandomRotateHarvester;
		m_OffsetRandomAngleHarvesterY *= in_weight * CoeficientRandomRotateHarvester;
		// Only the X value's completion flag is checked; X and Z of an engine share one duration,
		// so both get new targets together.
		if (flag)
		{
			InitDampingEngineRandomRotate1();
		}
		if (flag2)
		{
			InitDampingEngineRandomRotate2();
		}
		if (flag3)
		{
			InitDampingEngineRandomRotate3();
		}
		if (flag4)
		{
			InitDampingEngineRandomRotate4();
		}
	}

	/// <summary>
	/// Each engine flame gets a uniform scale of EngineEffectMin plus random flicker plus the
	/// larger signed wobble angle's magnitude times EngineEffectCoef, e.g. 0.25 + 0.25 + 8 * 0.05 =
	/// 0.9. Nozzle flames grow with the passed weight plus their own flicker.
	/// </summary>
	private void UpdateEngineEffect(float in_weightScaleNozzleEffect)
	{
		Vector3 one = Vector3.one;
		one.y = EngineEffectMin + UnityEngine.Random.Range(NozzleEffectMin, NozzleEffectMax) + Mathf.Abs(Mathf.Max(m_OffsetRandomAngleEngineX1, m_OffsetRandomAngleEngineZ1)) * EngineEffectCoef;
		one.x = (one.z = one.y);
		EngineEffectArray[0].localScale = one;
		one.y = EngineEffectMin + UnityEngine.Random.Range(NozzleEffectMin, NozzleEffectMax) + Mathf.Abs(Mathf.Max(m_OffsetRandomAngleEngineX2, m_OffsetRandomAngleEngineZ2)) * EngineEffectCoef;
		one.x = (one.z = one.y);
		EngineEffectArray[1].localScale = one;
		one.y = EngineEffectMin + UnityEngine.Random.Range(NozzleEffectMin, NozzleEffectMax) + Mathf.Abs(Mathf.Max(m_OffsetRandomAngleEngineX3, m_OffsetRandomAngleEngineZ3)) * EngineEffectCoef;
		one.x = (one.z = one.y);
		EngineEffectArray[2].localScale = one;
		one.y = EngineEffectMin + UnityEngine.Random.Range(NozzleEffectMin, NozzleEffectMax) + Mathf.Abs(Mathf.Max(m_OffsetRandomAngleEngineX4, m_OffsetRandomAngleEngineZ4)) * EngineEffectCoef;
		one.x = (one.z = one.y);
		EngineEffectArray[3].localScale = one;
		foreach (Transform transform in NozzleEffectArray)
		{
			if (!(transform == null))
			{
				float num = NozzleEffectScaleFromFlight * in_weightScaleNozzleEffect + UnityEngine.Random.Range(NozzleEffectMin, NozzleEffectMax) + Mathf.Epsilon;
				one.x = num;
				one.y = num;
				one.z = num;
				transform.localScale = one;
			}
		}
	}

	public void EngineEffect_Off()
	{
		if (NozzleSkinObject != null)
		{
			NozzleSkinObject.SetActive(value: false);
		}
	}

	public void EngineEffect_On()
	{
		if (NozzleSkinObject != null)
		{
			NozzleSkinObject.SetActive(value: true);
		}
	}

	/// <summary>
	/// Always switches the movement algorithm to server time; Init calls it with roll on, 2000 and
	/// 0.5.
	/// </summary>
	public void SetParametersLinearRotationMovementAlgorithm(bool in_UseRollRotation, float in_Rotation180Time, float in_RollAmplitudeCoeff)
	{
		_movementAlgorithm.UseServerTime = true;
		_movementAlgorithm.UseRollRotation = in_UseRollRotation;
		_movementAlgorithm.Rotation180Time = in_Rotation180Time;
		_movementAlgorithm.RollAmplitudeCoeff = in_RollAmplitudeCoeff;
	}

	/// <summary>
	/// Called on entering a moving phase so the algorithm interpolates from where the model is now.
	/// </summary>
	private void SetupMovementAlgorithm()
	{
		_movementAlgorithm.Reset();
		_movementAlgorithm.StartPoint = base.transform.position;
	}

	/// <summary>
	/// Faces world forward when UseRotateForward is set, otherwise looks toward the destination.
	/// Once server time passes At, or at once in BASE and IDLE, At is cleared so the next frame
	/// dequeues the following state.
	/// </summary>
	private void UpdateWithMovementAlgorithm()
	{
		Vector3 lookAt = ((!_currentState.UseRotateForward) ? _currentState.Destination : (base.transform.position + Vector3.forward));
		VectorQuaternionPair vectorQuaternionPair = _movementAlgorithm.Calculate(_currentState.At, _currentState.Destination, base.transform.position, base.transform.rotation, true, lookAt);
		ApplyPositionAndRotation(vectorQuaternionPair);
		if (MonoSingleton<SyncQueue>.get.serverTime > _currentState.At || _currentState.Phase == HARVESTER_ANIMATION_PHASE_ENUM.BASE || _currentState.Phase == HARVESTER_ANIMATION_PHASE_ENUM.IDLE)
		{
			_currentState.At = 0L;
		}
	}

	private void ApplyPositionAndRotation(VectorQuaternionPair res)
	{
		res.Quaternion.x = base.transform.rotation.x;
		res.Quaternion.z = base.transform.rotation.z;
		base.transform.rotation = res.Quaternion;
		ObjectTransformPos = res.Vector;
	}

	/// <summary>
	/// Replaces the current state and copies the given queue into a new one, so later changes to
	/// the caller's queue do not reach this controller. It does not run ProcessCurrentState.
	/// </summary>
	public void UpdateQueueAndState(StateData state, Queue<StateData> queue)
	{
		_currentState = state;
		_queue.Clear();
		_queue = new Queue<StateData>(queue);
	}

	private void EnqueueState(HARVESTER_ANIMATION_PHASE_ENUM phase, Vector3 destination, HARVEST_STATE_ENUM harvest, long at, bool useRotationForward)
	{
		_queueProcessed = false;
		_queue.Enqueue(new StateData(phase, destination, harvest, at, useRotationForward));
	}

	/// <summary>
	/// Pulls the next state, or with an empty queue falls back to BASE at the current position
	/// unless already idle or on base. ProcessCurrentState runs only while _queueProcessed is
	/// false, so an empty queue sets up the fallback once and later empty calls leave the model
	/// alone. Returns whether a queued state was taken.
	/// </summary>
	private bool DequeueState()
	{
		bool flag = _queue.Count > 0;
		if (!flag)
		{
			if (_currentState.Phase != HARVESTER_ANIMATION_PHASE_ENUM.IDLE && _currentState.Phase != HARVESTER_ANIMATION_PHASE_ENUM.BASE)
			{
				_currentState = new StateData(HARVESTER_ANIMATION_PHASE_ENUM.BASE, base.transform.position, HARVEST_STATE_ENUM.BASE, 0L, useRotationForward: true);
			}
		}
		else
		{
			_currentState = _queue.Dequeue();
		}
		if (!_queueProcessed)
		{
			ProcessCurrentState();
		}
		if (!flag)
		{
			_queueProcessed = true;
		}
		return flag;
	}

	/// <summary>
	/// Stores the new landing point and, unless an asteroid run is under way, reroutes to it.
	/// </summary>
	public void ChangeSpaceportDestination(Vector3 newSpaceportPosition)
	{
		UpdateSpaceportDestination(newSpaceportPosition);
		UpdateRouteToSpaceport();
	}

	public void UpdateSpaceportDestination(Vector3 newSpaceportPosition)
	{
		_spaceportPosition = newSpaceportPosition;
		// The landing target sits OffsetHeightLanding above the given spaceport position.
		_spaceportPosition.y += 0.56f;
	}

	/// <summary>
	/// Builds a route to the spaceport based on the current harvest state and phase. The previous
	/// arrival time is saved before the reset clears it. Flight time is 1000 ms per unit of
	/// horizontal distance at flight height, e.g. 12.5 units gives 12500 ms; climbs and full
	/// descents add 4000 ms.
	/// </summary>
	private void UpdateRouteToSpaceport()
	{
		if (_currentState.Harvest == HARVEST_STATE_ENUM.FLYING_OVER_RESOURCES)
		{
			return;
		}
		long at = _currentState.At;
		ResetQueueAndState();
		long serverTime = MonoSingleton<SyncQueue>.get.serverTime;
		Vector3 positionUp = GetPositionUp();
		Vector3 positionDown = GetPositionDown();
		Vector3 spaceportPositionWithHeightOffset = GetSpaceportPositionWithHeightOffset();
		long num = (long)(Vector3.Distance(positionUp, spaceportPositionWithHeightOffset) * 1f * 1000f);
		if (_currentState.Harvest == HARVEST_STATE_ENUM.BASE)
		{
			switch (_currentState.Phase)
			{
			case HARVESTER_ANIMATION_PHASE_ENUM.BASE:
				serverTime += 4000;
				EnqueueState(HARVESTER_ANIMATION_PHASE_ENUM.UP, positionUp, HARVEST_STATE_ENUM.BASE, serverTime, useRotationForward: true);
				serverTime += num;
				EnqueueState(HARVESTER_ANIMATION_PHASE_ENUM.FLY, spaceportPositionWithHeightOffset, HARVEST_STATE_ENUM.BASE, serverTime, useRotationForward: false);
				serverTime += 4000;
				EnqueueState(HARVESTER_ANIMATION_PHASE_ENUM.DOWN, _spaceportPosition, HARVEST_STATE_ENUM.BASE, serverTime, useRotationForward: true);
				break;
			case HARVESTER_ANIMATION_PHASE_ENUM.UP:
			case HARVESTER_ANIMATION_PHASE_ENUM.DOWN:
				// Already above or below the spaceport column (exact x and z match), so only a
				// descent is needed, timed by the remaining height.
				if (_currentState.Destination.x == spaceportPositionWithHeightOffset.x && _currentState.Destination.z == spaceportPositionWithHeightOffset.z)
				{
					serverTime += GetTimeToUpOrDown(up: false);
					EnqueueState(HARVESTER_ANIMATION_PHASE_ENUM.DOWN, positionDown, HARVEST_STATE_ENUM.BASE, serverTime, useRotationForward: true);
				}
				else
				{
					serverTime += GetTimeToUpOrDown(up: true);
					EnqueueState(HARVESTER_ANIMATION_PHASE_ENUM.UP, positionUp, HARVEST_STATE_ENUM.BASE, serverTime, useRotationForward: true);
					serverTime += num;
					EnqueueState(HARVESTER_ANIMATION_PHASE_ENUM.FLY, spaceportPositionWithHeightOffset, HARVEST_STATE_ENUM.BASE, serverTime, useRotationForward: false);
					serverTime += 4000;
					EnqueueState(HARVESTER_ANIMATION_PHASE_ENUM.DOWN, _spaceportPosition, HARVEST_STATE_ENUM.BASE, serverTime, useRotationForward: true);
				}
				break;
			case HARVESTER_ANIMATION_PHASE_ENUM.IDLE:
			case HARVESTER_ANIMATION_PHASE_ENUM.FLY:
				serverTime += num;
				EnqueueState(HARVESTER_ANIMATION_PHASE_ENUM.FLY, spaceportPositionWithHeightOffset, HARVEST_STATE_ENUM.BASE, serverTime, useRotationForward: false);
				serverTime += 4000;
				EnqueueState(HARVESTER_ANIMATION_PHASE_ENUM.DOWN, _spaceportPosition, HARVEST_STATE_ENUM.BASE, serverTime, useRotationForward: true);
				break;
			}
		}
		if (_currentState.Harvest == HARVEST_STATE_ENUM.RETURNS_TO_BASE)
		{
			switch (_currentState.Phase)
			{
			case HARVESTER_ANIMATION_PHASE_ENUM.FLY:
			{
				// Keeps the original arrival time and adds 1000 ms for each unit the new spaceport
				// is farther than the old target. For example, 10 units left to the old target and
				// 13 to the new one delay arrival by 3000 ms; a closer spaceport does not move the
				// time earlier.
				Vector3 vector = _currentState.Destination - base.transform.position;
				Vector3 vector2 = spaceportPositionWithHeightOffset - base.transform.position;
				float num2 = vector2.magnitude - vector.magnitude;
				serverTime = at;
				if (num2 > 0f)
				{
					serverTime += (long)(num2 * 1f * 1000f);
				}
				EnqueueState(HARVESTER_ANIMATION_PHASE_ENUM.FLY, spaceportPositionWithHeightOffset, HARVEST_STATE_ENUM.RETURNS_TO_BASE, serverTime, useRotationForward: false);
				serverTime += 4000;
				EnqueueState(HARVESTER_ANIMATION_PHASE_ENUM.DOWN, _spaceportPosition, HARVEST_STATE_ENUM.BASE, serverTime, useRotationForward: true);
				break;
			}
			case HARVESTER_ANIMATION_PHASE_ENUM.IDLE:
				serverTime += num;
				EnqueueState(HARVESTER_ANIMATION_PHASE_ENUM.FLY, spaceportPositionWithHeightOffset, HARVEST_STATE_ENUM.BASE, serverTime, useRotationForward: false);
				serverTime += 4000;
				EnqueueState(HARVESTER_ANIMATION_PHASE_ENUM.DOWN, _spaceportPosition, HARVEST_STATE_ENUM.BASE, serverTime, useRotationForward: true);
				break;
			case HARVESTER_ANIMATION_PHASE_ENUM.DOWN:
				// Uses the down time based on the current height as the climb duration, then flies
				// to the spaceport and lands.
				serverTime += GetTimeToUpOrDown(up: false);
				EnqueueState(HARVESTER_ANIMATION_PHASE_ENUM.UP, positionUp, HARVEST_STATE_ENUM.BASE, serverTime, useRotationForward: true);
				serverTime += num;
				EnqueueState(HARVESTER_ANIMATION_PHASE_ENUM.FLY, spaceportPositionWithHeightOffset, HARVEST_STATE_ENUM.BASE, serverTime, useRotationForward: false);
				serverTime += 4000;
				EnqueueState(HARVESTER_ANIMATION_PHASE_ENUM.DOWN, _spaceportPosition, HARVEST_STATE_ENUM.BASE, serverTime, useRotationForward: true);
				break;
			}
		}
		// Starts the first queued step right away instead of waiting for the next frame.
		DequeueState();
	}

	/// <summary>
	/// Ground hover point: absolute height 0.56, not relative to the spaceport.
	/// </summary>
	private Vector3 GetPositionDown()
	{
		Vector3 position = base.transform.position;
		position.y = 0.56f;
		return position;
	}

	private Vector3 GetPositionUp()
	{
		Vector3 position = base.transform.position;
		position.y = _offsetHeight.y;
		return position;
	}

	/// <summary>
	/// Plans a harvest run that ends at server time at, given progress from 0 to 1 of the whole
	/// round trip. With progress below 0.5 the remaining time is split between the outbound and
	/// return legs by (0.5 - p) / (1 - p). For example, p = 0.25 with 6000 ms left gives 1/3, so
	/// 2000 ms out and 4000 ms back; at p = 0 the split is half and half. Does nothing while
	/// already returning, and returns after the reset when at is not in the future.
	/// </summary>
	public void Harvest(long at, Vector3 asteroidDirection, float progress = 0f)
	{
		if (_currentState.Harvest == HARVEST_STATE_ENUM.RETURNS_TO_BASE)
		{
			return;
		}
		ResetQueueAndState();
		bool flag = progress < 0.5f;
		long serverTime = MonoSingleton<SyncQueue>.get.serverTime;
		long num = at - serverTime;
		if (num <= 0)
		{
			return;
		}
		long num2 = 0L;
		long num3 = 0L;
		float num4 = (0.5f - progress) / (1f - progress);
		if (flag)
		{
			num2 = (long)(num4 * (float)num);
			num3 = num - num2;
		}
		else
		{
			num3 = num;
		}
		// Runs only from the base or while already flying over resources. In any other case the
		// queue is left empty and DequeueState falls back to BASE.
		if (_currentState.Harvest == HARVEST_STATE_ENUM.BASE || (_currentState.Harvest == HARVEST_STATE_ENUM.FLYING_OVER_RESOURCES && _currentState.Phase == HARVESTER_ANIMATION_PHASE_ENUM.FLY))
		{
			Vector3 vector = GetAsteroidDestination(asteroidDirection);
			Vector3 spaceportPositionWithHeightOffset = GetSpaceportPositionWithHeightOffset();
			// Progress at or below 0.01 counts as a fresh start: the model climbs first if it is
			// on or near the ground and is not snapped along the path.
			bool num5 = progress <= 0.01f;
			if (num5)
			{
				switch (_currentState.Phase)
				{
				case HARVESTER_ANIMATION_PHASE_ENUM.BASE:
				case HARVESTER_ANIMATION_PHASE_ENUM.UP:
				case HARVESTER_ANIMATION_PHASE_ENUM.DOWN:
					serverTime += GetTimeToUpOrDown(up: true);
					// This climb's destination is the spaceport at flight height, not the point
					// above the model's own position.
					EnqueueState(HARVESTER_ANIMATION_PHASE_ENUM.UP, spaceportPositionWithHeightOffset, HARVEST_STATE_ENUM.FLYING_OVER_RESOURCES, serverTime, useRotationForward: true);
					break;
				}
			}
			if (flag)
			{
				if (!num5)
				{
					// Snaps to the matching point on the outbound leg: 2p of the way from
					// spaceport to asteroid, e.g. p = 0.25 puts it halfway.
					ObjectTransformPos = spaceportPositionWithHeightOffset + progress * 2f * (vector - spaceportPositionWithHeightOffset);
				}
				serverTime += num2;
				EnqueueState(HARVESTER_ANIMATION_PHASE_ENUM.FLY, vector, HARVEST_STATE_ENUM.FLYING_OVER_RESOURCES, serverTime, useRotationForward: false);
			}
			else if (!num5)
			{
				// Snaps onto the return leg, e.g. p = 0.75 puts it halfway back from the asteroid
				// to the spaceport.
				ObjectTransformPos = vector + (progress - 0.5f) * 2f * (spaceportPositionWithHeightOffset - vector);
			}
			serverTime += num3;
			EnqueueState(HARVESTER_ANIMATION_PHASE_ENUM.FLY, spaceportPositionWithHeightOffset, HARVEST_STATE_ENUM.RETURNS_TO_BASE, serverTime, useRotationForward: false);
			serverTime += 4000;
			EnqueueState(HARVESTER_ANIMATION_PHASE_ENUM.DOWN, _spaceportPosition, HARVEST_STATE_ENUM.BASE, serverTime, useRotationForward: true);
		}
		DequeueState();
	}

	/// <summary>
	/// The spaceport at flight height, where flights start and end before descending.
	/// </summary>
	private Vector3 GetSpaceportPositionWithHeightOffset()
	{
		Vector3 spaceportPosition = _spaceportPosition;
		spaceportPosition.y = _offsetHeight.y;
		return spaceportPosition;
	}

	/// <summary>
	/// Asteroid point at twice the flight height, e.g. 10.4 with the default OffsetFlyUp.
	/// </summary>
	private Vector3 GetAsteroidDestination(Vector3 asteroidDirection)
	{
		Vector3 vector = asteroidDirection * OuterRadius;
		vector.y = (2f * _offsetHeight).y;
		return vector;
	}

	/// <summary>
	/// Scales TIME_MS_UP_DOWN by the fraction of the flight height still to climb, or by the
	/// current height for a descent. With a flight height of 5.2 and a current y of 2.6, both give
	/// 2000 ms.
	/// </summary>
	private long GetTimeToUpOrDown(bool up)
	{
		float num = (up ? Mathf.Clamp(_offsetHeight.y - base.transform.position.y, 0f, _offsetHeight.y) : Mathf.Clamp(base.transform.position.y, 0f, _offsetHeight.y));
		return (long)(num / _offsetHeight.y * 4000f);
	}

	/// <summary>
	/// Applies the entry effects of the current phase. BASE snaps to landing height with identity
	/// rotation, resets the sway root and turns the engines off. Moving phases turn the engines on
	/// and restart the movement algorithm from here. Outside global map mode, DOWN is forced to
	/// land at the spaceport and FLY, unless over resources, to the spaceport at flight height.
	/// </summary>
	public void ProcessCurrentState()
	{
		if (!m_isInit)
		{
			return;
		}
		switch (_currentState.Phase)
		{
		case HARVESTER_ANIMATION_PHASE_ENUM.BASE:
			ObjectTransformPos = GetPositionDown();
			base.transform.rotation = Quaternion.identity;
			DummyRoot.localEulerAngles = Vector3.zero;
			DummyRoot.localPosition = Vector3.zero;
			EngineEffect_Off();
			break;
		case HARVESTER_ANIMATION_PHASE_ENUM.UP:
		case HARVESTER_ANIMATION_PHASE_ENUM.IDLE:
			EngineEffect_On();
			SetupMovementAlgorithm();
			break;
		case HARVESTER_ANIMATION_PHASE_ENUM.DOWN:
			if (!_currentState.GlobalMap)
			{
				_currentState.Destination = _spaceportPosition;
			}
			EngineEffect_On();
			SetupMovementAlgorithm();
			break;
		case HARVESTER_ANIMATION_PHASE_ENUM.FLY:
			if (_currentState.Harvest != HARVEST_STATE_ENUM.FLYING_OVER_RESOURCES && !_currentState.GlobalMap)
			{
				_currentState.Destination = GetSpaceportPositionWithHeightOffset();
			}
			EngineEffect_On();
			SetupMovementAlgorithm();
			break;
		}
	}

	/// <summary>
	/// Normalized height from 0 on the ground to 1 at flight height, e.g. y = 0.56 gives about
	/// 0.11; it weights the wobble while climbing or descending so it fades near the ground.
	/// </summary>
	private void UpdateHarvesterAnimation()
	{
		if (!m_isInit || m_сurrentAnimState == HARVESTER_ANIMATION_STATE_ENUM.STOP)
		{
			return;
		}
		float num = 1f - Mathf.Clamp01((_offsetHeight.y - base.transform.position.y) / _offsetHeight.y);
		switch (_currentState.Phase)
		{
		case HARVESTER_ANIMATION_PHASE_ENUM.BASE:
			break;
		case HARVESTER_ANIMATION_PHASE_ENUM.IDLE:
			UpdateStabilization(1f);
			UpdateEngineEffect(_directionEngines.UpdateValue_sin_180(false));
			UpdateHarvesterLocalAnimation(updateEngines: true);
			break;
		case HARVESTER_ANIMATION_PHASE_ENUM.UP:
		case HARVESTER_ANIMATION_PHASE_ENUM.DOWN:
			UpdateStabilization(num);
			UpdateEngineEffect(_directionEngines.UpdateValue_sin_180(false));
			UpdateHarvesterLocalAnimation(updateEngines: false);
			break;
		case HARVESTER_ANIMATION_PHASE_ENUM.FLY:
			UpdateStabilization(1f);
			UpdateHarvesterLocalAnimation(updateEngines: true);
			// In the last 4000 ms before a local FLY state's arrival time, the engine value is
			// driven with false, as in the hover phases; otherwise it is driven with true.
			if (!_currentState.GlobalMap && MonoSingleton<SyncQueue>.get.serverTime >= _currentState.At - 4000)
			{
				UpdateEngineEffect(_directionEngines.UpdateValue_sin_180(false));
			}
			else
			{
				UpdateEngineEffect(_directionEngines.UpdateValue_sin_180(true));
			}
			break;
		}
		// While a step has an arrival time, or always on the global map, the model keeps moving;
		// once At is cleared the next state is dequeued and listeners hear of a dequeue or a phase
		// change.
		if (_currentState.At != 0L || _currentState.GlobalMap)
		{
			UpdateWithMovementAlgorithm();
		}
		else
		{
			StateData currentState = _currentState;
			if (DequeueState() || _currentState.Phase != currentState.Phase)
			{
				OnStateChanged(currentState);
			}
		}
	}

	/// <summary>
	/// Tilts each engine by its wobble plus, when updateEngines is set, AngleEngineInFlight scaled
	/// by the engine direction value; climbs and descents pass false, so the engines stay upright
	/// then. DummyRoot then gets the body sway rotation and offset.
	/// </summary>
	public void UpdateHarvesterLocalAnimation(bool updateEngines)
	{
		float num = (updateEngines ? (AngleEngineInFlight * _directionEngines.ValueSin) : 0f);
		Vector3 localEulerAngles = DummyEngineArray[0].localEulerAngles;
		localEulerAngles.x = AnimationControllerValue.ClampAngle(m_OffsetRandomAngleEngineX1 + num);
		localEulerAngles.z = AnimationControllerValue.ClampAngle(m_OffsetRandomAngleEngineZ1);
		DummyEngineArray[0].localEulerAngles = localEulerAngles;
		localEulerAngles = DummyEngineArray[1].localEulerAngles;
		localEulerAngles.x = AnimationControllerValue.ClampAngle(m_OffsetRandomAngleEngineX2 + num);
		localEulerAngles.z = AnimationControllerValue.ClampAngle(m_OffsetRandomAngleEngineZ2);
		DummyEngineArray[1].localEulerAngles = localEulerAngles;
		localEulerAngles = DummyEngineArray[2].localEulerAngles;
		localEulerAngles.x = AnimationControllerValue.ClampAngle(m_OffsetRandomAngleEngineX3 + num);
		localEulerAngles.z = AnimationControllerValue.ClampAngle(m_OffsetRandomAngleEngineZ3);
		DummyEngineArray[2].localEulerAngles = localEulerAngles;
		localEulerAngles = DummyEngineArray[3].localEulerAngles;
		localEulerAngles.x = AnimationControllerValue.ClampAngle(m_OffsetRandomAngleEngineX4 + num);
		localEulerAngles.z = AnimationControllerValue.ClampAngle(m_OffsetRandomAngleEngineZ4);
		DummyEngineArray[3].localEulerAngles = localEulerAngles;
		Vector3 localEulerAngles2 = default(Vector3);
		localEulerAngles2.x = AnimationControllerValue.ClampAngle(m_OffsetRandomAngleHarvesterX);
		localEulerAngles2.y = AnimationControllerValue.ClampAngle(m_OffsetRandomAngleHarvesterY);
		localEulerAngles2.z = AnimationControllerValue.ClampAngle(m_OffsetRandomAngleHarvesterZ);
		DummyRoot.localEulerAngles = localEulerAngles2;
		Vector3 localPosition = default(Vector3);
		localPosition.x = m_OffsetRandomPositionHarvesterX;
		localPosition.y = m_OffsetRandomPositionHarvesterY;
		localPosition.z = m_OffsetRandomPositionHarvesterZ;
		DummyRoot.localPosition = localPosition;
	}

	/// <summary>
	/// Only acts from the BASE harvest state. From the ground or mid climb or descent it first
	/// climbs for the remaining time, then hovers with At of 0. It does not dequeue;
	/// ResetQueueAndState clears At, so the next Update frame picks up the first step.
	/// </summary>
	public void SetIdleState()
	{
		if (_currentState.Harvest != HARVEST_STATE_ENUM.BASE)
		{
			return;
		}
		ResetQueueAndState();
		long num = MonoSingleton<SyncQueue>.get.serverTime;
		if (_currentState.Phase == HARVESTER_ANIMATION_PHASE_ENUM.DOWN || _currentState.Phase == HARVESTER_ANIMATION_PHASE_ENUM.UP || _currentState.Phase == HARVESTER_ANIMATION_PHASE_ENUM.BASE)
		{
			num += GetTimeToUpOrDown(up: true);
			EnqueueState(HARVESTER_ANIMATION_PHASE_ENUM.UP, GetPositionUp(), HARVEST_STATE_ENUM.BASE, num, useRotationForward: true);
		}
		EnqueueState(HARVESTER_ANIMATION_PHASE_ENUM.IDLE, GetPositionUp(), HARVEST_STATE_ENUM.BASE, 0L, useRotationForward: true);
	}

	/// <summary>
	/// Clears the route and marks the current step finished where the model stands, so the next
	/// dequeue starts from here.
	/// </summary>
	public void ResetQueueAndState()
	{
		_queue.Clear();
		_currentState.At = 0L;
		_currentState.Destination = base.transform.position;
		_queueProcessed = false;
	}

	/// <summary>
	/// True only with no queued steps, an arrival time already passed and the BASE phase.
	/// </summary>
	internal bool Landed()
	{
		if (_queue.Count == 0 && _currentState.At <= MonoSingleton<SyncQueue>.get.serverTime)
		{
			return _currentState.Phase == HARVESTER_ANIMATION_PHASE_ENUM.BASE;
		}
		return false;
	}

	internal void SetIdleStateIfNeeded()
	{
		if (_currentState.Harvest != HARVEST_STATE_ENUM.BASE || _currentState.Phase == HARVESTER_ANIMATION_PHASE_ENUM.IDLE)
		{
			return;
		}
		SetIdleState();
	}

	/// <summary>
	/// Global map states skip the route queue: with GlobalMap set, Update always runs the movement
	/// algorithm and ProcessCurrentState keeps the current destination.
	/// </summary>
	internal void SetGlobalMapBaseState()
	{
		_currentState.Phase = HARVESTER_ANIMATION_PHASE_ENUM.IDLE;
		_currentState.GlobalMap = true;
		ProcessCurrentState();
	}

	internal void SetGlobalMapFlyState()
	{
		_currentState.Phase = HARVESTER_ANIMATION_PHASE_ENUM.FLY;
		_currentState.GlobalMap = true;
		ProcessCurrentState();
	}

	internal void SetIdleStateGlobalMap()
	{
		_currentState.Phase = HARVESTER_ANIMATION_PHASE_ENUM.IDLE;
		_currentState.GlobalMap = true;
		ProcessCurrentState();
	}

	/// <summary>
	/// Chooses one of three shadow modes: none when shadows are disabled or not needed, real shadow
	/// casting when the scene render manager has unit shadows on, and otherwise the fake quad,
	/// which is shown and tracked through ObjectTransformPos.
	/// </summary>
	public void SetupObjectForShadowRendering()
	{
		bool flag = false;
		bool flag2 = false;
		if (!Feature.ShadowsEnabled() || !NeedShadow)
		{
			m_needUpdateShadowPlane = false;
		}
		else if (SubsystemMgrBase<SceneRenderMgr>.Initialized && SubsystemMgrBase<SceneRenderMgr>.instance.IsShadowsForUnitsEnable)
		{
			flag2 = true;
			m_needUpdateShadowPlane = false;
		}
		else
		{
			m_needUpdateShadowPlane = true;
			flag = true;
		}
		if (GeometryRender != null)
		{
			GeometryRender.shadowCastingMode = ((!flag2) ? UnityEngine.Rendering.ShadowCastingMode.Off : UnityEngine.Rendering.ShadowCastingMode.On);
		}
		if (ShadowQuadTransform != null)
		{
			ShadowQuadTransform.gameObject.SetActive(flag);
		}
	}

	/// <summary>
	/// All position writes in this class go through this setter so that the fake shadow quad can
	/// follow. Its local y is set to minus the world height, e.g. 5.2 units below the origin while
	/// flying at 5.2.
	/// </summary>
	private Vector3 ObjectTransformPos
	{
		set
		{
			base.transform.position = value;
			if (m_needUpdateShadowPlane && ShadowQuadTransform != null)
			{
				ShadowQuadTransform.localPosition = new Vector3(0f, 0f - value.y, 0f);
			}
		}
	}
}
