/*
 * Limited-shot tower that, once activated, aims at the cell where the HP of deployed units is most
 * concentrated. UpdateSplashCoord scores cells around each unit and sets Target and the splash
 * cell. Attack puts back the values held before base.Attack, rescores, and moves the pooled
 * ground-burst and ray effects to the new cell. Non-burst shots lock on with the marker animation
 * and a sound; burst shots replay the burst and the ray. A Job running TargetMarkerMovingRoutine
 * glides the pooled marker toward _visualSplashCoord. Clear, and running out of ammo outside a
 * burst, return the marker, bursts and ray to ObjectsPool.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Devastator : TowerWithLimitedShots
{
	/// <summary>
	/// Last orthogonal row of Directions; rows above it are diagonals and get a third of the unit's
	/// HP.
	/// </summary>
	public const int DIAGONAL_DIRECTION_ID = 4;

	/// <summary>
	/// Row 0 is the unit's own cell, rows 1 to 4 are the orthogonal neighbours and rows 5 to 8 the
	/// diagonals; UpdateSplashCoord weights them by full HP, half and a third.
	/// </summary>
	public static sbyte[,] Directions = new sbyte[,]
	{
		{ 0, 0 },
		{ 0, -1 },
		{ 1, 0 },
		{ 0, 1 },
		{ -1, 0 },
		{ 1, -1 },
		{ 1, 1 },
		{ -1, 1 },
		{ -1, -1 }
	};

	private const float MARKER_UPDATE_INTERVAL = 1f;

	private const string MARKER_PREFAB_NAME = "devastator_target_mark";

	private const string MARKER_ACTIVATION_STATE_NAME = "devast_target_activation";

	private const string MARKER_SHOT_STATE_NAME = "devast_target_fire";

	private const string MARKER_HIDE_STATE_NAME = "devast_target_deactivation";

	private const string BURST_PREFAB_NAME = "devast_groundBurn";

	private const int FIRE_COUNT = 3;

	private const string RAY_PREFAB_NAME = "devastator_shot";

	private const string DEVASTATOR_SHOT_SOUND = "devast_shot";

	private const string DEVASTATOR_TARGETLOCK_SOUND = "devast_target_lock";

	private bool _activated;

	private GameObject _targetMarker;

	private Animator _targetMarkerAnimator;

	private Job _targetMarkerMovingJob;

	/// <summary>
	/// Time.time at which the marker routine next rescans, set one second after each update.
	/// </summary>
	private float _markerUpdateAt;

	/// <summary>
	/// Slot in _groundBurstArray that is positioned next; it cycles 0, 1, 2.
	/// </summary>
	private int _currentBurstIndex;

	/// <summary>
	/// Keeps RequestGroundBurst from requesting effects again until ClearGroundBurst resets it.
	/// </summary>
	private bool _isAlreadyRequested;

	private GameObject _ray;

	private bool m_viewControllerInited;

	private DevastatorViewController m_viewController;

	private readonly GameObject[] _groundBurstArray = new GameObject[3];

	/// <summary>
	/// Per-cell score scratch, keyed by coordinates shifted by MapOffset and cleared on every
	/// UpdateSplashCoord.
	/// </summary>
	private readonly Dictionary<Int2, int> _cellsWithUnits = new Dictionary<Int2, int>();

	/// <summary>
	/// Cell the marker moves toward, in unshifted map coordinates; rescans with onlyVisual change
	/// only this value.
	/// </summary>
	private Int2 _visualSplashCoord = default(Int2);

	public int ActivateHousingSpace
	{
		get
		{
			return (int)Properties.GetValueOrDefault("activate_housing_space", 0);
		}
	}

	public bool Activated
	{
		get
		{
			return _activated;
		}
	}

	public void ActivateTower(long time)
	{
		_activated = true;
		LastActionAt = time;
		SetState(new ActivationState(this), false);
	}

	public override bool CheckTarget()
	{
		// During a burst the current target is kept without the base check.
		if (BurstActive)
		{
			return true;
		}
		return base.CheckTarget();
	}

	public override void UpdateFillLevelBySelectTool()
	{
		UpdateFillLevel(true);
	}

	protected override void DealSplashDamage(long time, MapObjectType favouriteTarget)
	{
		base.DealSplashDamage(time, favouriteTarget);
		// Adds a one-cell-wide damage effect at the splash cell after the base splash damage.
		InstantiateDamageEffect(splashCoord.ToVector3_XZ(), 1f, _burstAttacksCounter);
	}

	protected override int GetDamageForFavouriteTarget(int dmg, MapObject target, MapObjectType favouriteTarget, string[] favouriteClasses)
	{
		// Only a ClassId listed in favouriteClasses multiplies the damage, so 100 with a modifier
		// of 3 gives 300; a null list leaves it unchanged.
		if (favouriteClasses != null)
		{
			if (Array.IndexOf(favouriteClasses, target.ClassId.ToString()) != -1)
			{
				dmg *= PreferedTargetDamageMod;
			}
		}
		return dmg;
	}

	public override void Attack(long time)
	{
		// Burst shots replay effects prepared by earlier attacks; other shots lock on and make
		// sure the three burst effects exist.
		if (BurstActive)
		{
			PlayBurst();
			PlayRayFire();
			PlayShot3DSound();
		}
		else
		{
			StartShotMarkerAnimation();
			PlayTargetLock3DSound();
			RequestGroundBurst();
		}
		// splashCoord and Target from before base.Attack are restored afterwards, and then
		// UpdateSplashCoord picks the next cell and target.
		Int2 int2 = splashCoord;
		MapObject target = Target;
		base.Attack(time);
		Target = target;
		SetNewSplashCoord(int2);
		int num = int.MinValue;
		num = UpdateSplashCoord();
		Vector3 vector3_XZ = SplashCoord.ToVector3_XZ();
		// Moves the current burst slot to the new cell and advances the slot index; the ray is
		// created if needed and placed there too.
		SetPosToActiveBurst(vector3_XZ);
		RequestRay();
		ResetRayWithPosition(vector3_XZ);
		if (!BurstActive)
		{
			StartActivateMarkerAnimation();
		}
		// Outside a burst, a destroyed tower or one out of ammunition gives back its pooled
		// effects.
		if (IsDestroyed || !AmmunitionForAttacksIsAvailable())
		{
			if (!BurstActive)
			{
				ClearTargetMarker();
				ClearGroundBurst();
				ClearRay();
			}
		}
		// A score of 0 means no deployed unit scored a cell, so burst attacks and the target are
		// reset; the no-ammo result int.MaxValue does not trigger this.
		if (num == 0)
		{
			ResetBurstAttacks();
			ResetTargetAndCoord();
		}
	}

	public override void Clear()
	{
		base.Clear();
		ClearTargetMarker();
		ClearGroundBurst();
		ClearRay();
	}

	public override void OnEnterAttackState()
	{
		base.OnEnterAttackState();
		// Picks the first splash cell and target on entry.
		UpdateSplashCoord();
	}

	public override void OnLeaveAttackState()
	{
		base.OnLeaveAttackState();
		// Only the marker job stops here; the marker object stays out of the pool until Clear or
		// the out-of-ammo path in Attack releases it.
		StartHideMarkerAnimation();
		StopTargetMarkerMoveJob();
	}

	internal override bool ShouldStayInAttackStateIfStillHasTarget()
	{
		return true;
	}

	public override int BulletCode
	{
		get
		{
			return -1;
		}
	}

	/// <summary>
	/// Scores cells around deployed non-perk targets and returns the best total, or int.MaxValue
	/// with no changes when no ammunition is left. Each unit adds its HP to its own cell, HP/2 to
	/// orthogonal neighbours and HP/3 to diagonal ones inside the deployable borders, and totals
	/// add up across units. Example: A (HP 300) at (10,10), then B (HP 120) at (11,10). Cell
	/// (10,10) reaches 300 + 60 = 360 through B's neighbour, beating 300, so the splash cell is A's
	/// cell but Target becomes B, the unit whose addition set the best total.
	/// </summary>
	protected int UpdateSplashCoord(bool onlyVisual = false)
	{
		if (!AmmunitionForAttacksIsAvailable())
		{
			return int.MaxValue;
		}
		int num = int.MinValue;
		int num2 = int.MinValue;
		int num3 = int.MaxValue;
		int num4 = int.MaxValue;
		// During a burst, a positive BurstSearchRadius limits candidate cells to a square around
		// the current splash cell; otherwise the int.MinValue and int.MaxValue bounds let every
		// cell through.
		if (BurstActive && splashCoord.Inited)
		{
			int val = (int)Properties.GetValueOrDefault("BurstSearchRadius", 0);
			if (val > 0)
			{
				num = splashCoord.x - val;
				num2 = splashCoord.y - val;
				num3 = splashCoord.x + val;
				num4 = splashCoord.y + val;
			}
		}
		_cellsWithUnits.Clear();
		MapObject mapObject = null;
		Int2 int2 = default(Int2);
		int num5 = 0;
		int lowerDeployableBorder = MapView.GetLowerDeployableBorder();
		int highDeployableBorder = MapView.GetHighDeployableBorder();
		for (int i = 0; i < Targets.Count; i++)
		{
			Unit unit = Targets[i] as Unit;
			if (unit == null || !unit.IsDeployed || unit is Perk)
			{
				continue;
			}
			int hP = unit.HP;
			int num6 = hP / 2;
			int num7 = hP / 3;
			// Falls back to the first unit's position, but nothing is applied unless some cell
			// scores above 0.
			if (!int2.Inited)
			{
				int2 = unit.Position;
			}
			for (int j = 0; j < Directions.GetLength(0); j++)
			{
				Int2 position = unit.Position;
				int num8 = position.x + Directions[j, 0];
				int num9 = position.y + Directions[j, 1];
				if (num8 < lowerDeployableBorder || num8 >= highDeployableBorder || num9 < lowerDeployableBorder || num9 >= highDeployableBorder || num8 < num || num8 > num3 || num9 < num2 || num9 > num4)
				{
					continue;
				}
				num8 -= MapView.MapOffset;
				num9 -= MapView.MapOffset;
				int num10 = 0;
				num10 = ((Directions[j, 0] == 0 && Directions[j, 1] == 0) ? hP : ((j <= DIAGONAL_DIRECTION_ID) ? num6 : num7));
				Int2 int3 = new Int2(num8, num9);
				int num11 = DictionaryUtils.GetValueOrDefault(_cellsWithUnits, int3, 0) + num10;
				_cellsWithUnits[int3] = num11;
				// The strict comparison keeps the first cell found when totals tie.
				if (num11 > num5)
				{
					num5 = num11;
					int2 = int3;
					mapObject = unit;
				}
			}
		}
		if (int2.Inited && mapObject != null)
		{
			Int2 visualSplashCoord = new Int2(int2.x + MapView.MapOffset, int2.y + MapView.MapOffset);
			_visualSplashCoord = visualSplashCoord;
			// onlyVisual moves only the marker destination and leaves Target and splashCoord
			// alone.
			if (!onlyVisual)
			{
				Target = mapObject;
				SetNewSplashCoord(visualSplashCoord);
			}
		}
		// Starts the marker routine once a valid target exists and no routine is running.
		if (!_targetMarkerMovingJob.is_running() && Target != null && Target.CanBeTarget())
		{
			_targetMarkerMovingJob = new Job(TargetMarkerMovingRoutine());
		}
		return num5;
	}

	public override void ResetAttacksInOneState()
	{
		base.ResetAttacksInOneState();
		ResetBurstAttacks();
	}

	private void ClearTargetMarker()
	{
		StopTargetMarkerMoveJob();
		if (_targetMarker == null)
		{
			return;
		}
		ObjectsPool.instance.disable_obj(_targetMarker, "devastator_target_mark", "1", ObjectPrefabType.Effect, false);
		_targetMarker = null;
		_targetMarkerAnimator = null;
	}

	private void StopTargetMarkerMoveJob()
	{
		_targetMarkerMovingJob.kill_job();
		_targetMarkerMovingJob = null;
	}

	private void RequestTargetMarker()
	{
		if (!(_targetMarker != null))
		{
			_targetMarker = ObjectsPool.instance.request_obj_instance("devastator_target_mark", "1", splashCoord.ToVector3_XZ(), Quaternion.identity, ObjectPrefabType.Effect);
			if (_targetMarker != null)
			{
				_targetMarkerAnimator = _targetMarker.GetComponent<Animator>();
			}
		}
	}

	private IEnumerator TargetMarkerMovingRoutine()
	{
		// Requests the marker at splashCoord and waits one frame before tracking starts.
		RequestTargetMarker();
		StartActivateMarkerAnimation();
		yield return null;
		_visualSplashCoord = splashCoord;
		UpdateMarkerAt();
		while (true)
		{
			// The routine ends once ClearTargetMarker has released the marker.
			if (_targetMarker == null)
			{
				yield break;
			}
			// The lerp factor grows from 0 to 1 over the second before _markerUpdateAt: with 0.75
			// s left it is 0.25, and at the deadline the marker reaches its destination.
			float progress = (1f - Mathf.Clamp(_markerUpdateAt - Time.time, 0f, 1f)) / 1f;
			_targetMarker.transform.position = Vector3.Lerp(_targetMarker.transform.position, _visualSplashCoord.ToVector3_XZ(), Mathf.Clamp(progress, 0f, 1f));
			yield return null;
			// Once per second, outside a burst, the destination is rescored without retargeting.
			if (!(Time.time < _markerUpdateAt))
			{
				if (!BurstActive)
				{
					UpdateSplashCoord(true);
				}
				yield return null;
				UpdateMarkerAt();
			}
		}
	}

	private void UpdateMarkerAt()
	{
		_markerUpdateAt = Time.time + 1f;
	}

	private void StartActivateMarkerAnimation()
	{
		if (!(_targetMarkerAnimator == null))
		{
			_targetMarkerAnimator.Play("devast_target_activation", 0, 0f);
		}
	}

	private void StartShotMarkerAnimation()
	{
		if (!(_targetMarkerAnimator == null))
		{
			_targetMarkerAnimator.CrossFade("devast_target_fire", 0.04f, 0, 0f);
		}
	}

	private void StartHideMarkerAnimation()
	{
		if (!(_targetMarkerAnimator == null))
		{
			_targetMarkerAnimator.CrossFade("devast_target_deactivation", 0.1f);
		}
	}

	private void RequestGroundBurst()
	{
		if (_isAlreadyRequested)
		{
			return;
		}
		_isAlreadyRequested = true;
		// A slot stays null when the pool returns nothing; PlayBurst and SetPosToActiveBurst skip
		// null slots.
		for (int i = 0; i < 3; i++)
		{
			GameObject gameObject = ObjectsPool.instance.request_obj_instance("devast_groundBurn", "1", Vector3.zero, Quaternion.identity, ObjectPrefabType.Effect);
			if (gameObject != null)
			{
				gameObject.SetActive(false);
				_groundBurstArray[i] = gameObject;
			}
		}
	}

	private void ClearGroundBurst()
	{
		_isAlreadyRequested = false;
		_currentBurstIndex = 0;
		for (int i = 0; i < 3; i++)
		{
			GameObject gameObject = _groundBurstArray[i];
			if (!(gameObject == null))
			{
				ObjectsPool.instance.disable_obj(gameObject, "devast_groundBurn", "1", ObjectPrefabType.Effect, false);
				_groundBurstArray[i] = null;
			}
		}
	}

	private void PlayBurst()
	{
		GameObject gameObject = _groundBurstArray[_currentBurstIndex];
		if (gameObject != null)
		{
			// Turning the effect off and on again re-enables it from an inactive state on each
			// burst shot.
			gameObject.SetActive(false);
			gameObject.SetActive(true);
		}
	}

	private void SetPosToActiveBurst(Vector3 in_pos)
	{
		GameObject gameObject = _groundBurstArray[_currentBurstIndex];
		if (gameObject != null)
		{
			gameObject.transform.position = in_pos;
		}
		// Wraps after the third slot, so positions rotate through the three effects.
		_currentBurstIndex++;
		if (_currentBurstIndex >= 3)
		{
			_currentBurstIndex = 0;
		}
	}

	private void HideAllBursts()
	{
		for (int i = 0; i < 3; i++)
		{
			GameObject gameObject = _groundBurstArray[i];
			if (!(gameObject == null))
			{
				gameObject.SetActive(false);
			}
		}
	}

	private void RequestRay()
	{
		if (!(_ray != null))
		{
			_ray = ObjectsPool.instance.request_obj_instance("devastator_shot", "1", splashCoord.ToVector3_XZ(), Quaternion.identity, ObjectPrefabType.Effect);
			if (_ray != null)
			{
				// Kept inactive until PlayRayFire enables it.
				_ray.SetActive(false);
			}
		}
	}

	private void ClearRay()
	{
		if (!(_ray == null))
		{
			ObjectsPool.instance.disable_obj(_ray, "devastator_shot", "1", ObjectPrefabType.Effect, false);
			_ray = null;
		}
	}

	private void ResetRayWithPosition(Vector3 in_position)
	{
		if (_ray != null)
		{
			_ray.transform.position = in_position;
		}
	}

	private void PlayRayFire()
	{
		if (!(_ray == null))
		{
			_ray.SetActive(false);
			_ray.SetActive(true);
		}
	}

	private void PlayShot3DSound()
	{
		// Silent when no ray has been requested yet, as on the first non-burst attack, which plays
		// the lock sound before RequestRay.
		if (_ray != null)
		{
			MasterAudioHelper.Play3DSound("devast_shot", _ray.transform);
		}
	}

	private void PlayTargetLock3DSound()
	{
		if (_ray != null)
		{
			MasterAudioHelper.Play3DSound("devast_target_lock", _ray.transform);
		}
	}

	internal override void OnSwitchAttackType()
	{
		// Updates without smoothing, unlike OnStateChanged and the select tool.
		UpdateFillLevel(false);
	}

	private void TryInitIonCannonViewController()
	{
		// Looked up once per instantiation; AfterInstantiate clears the flag.
		if (!m_viewControllerInited)
		{
			m_viewControllerInited = true;
			if (GameObject != null)
			{
				m_viewController = GameObject.GetComponent<DevastatorViewController>();
			}
		}
	}

	protected override void AfterInstantiate()
	{
		base.AfterInstantiate();
		m_viewControllerInited = false;
		UpdateFillLevel(false);
	}

	public override void OnStateChanged()
	{
		base.OnStateChanged();
		UpdateFillLevel(true);
	}

	public override void UpdateFillLevelImpl(float in_lvl, bool in_smooth)
	{
		TryInitIonCannonViewController();
		if (m_viewController != null)
		{
			// The active state needs both activation and a positive level, while the charge state
			// follows the level alone, so a tower that is not activated at 0.5 gets
			// SetState(false) and SetStateForCharge(true).
			if (Activated && in_lvl > 0f)
			{
				m_viewController.SetState(true, in_smooth);
			}
			else
			{
				m_viewController.SetState(false, in_smooth);
			}
			if (in_lvl > 0f)
			{
				m_viewController.SetStateForCharge(true);
			}
			else
			{
				m_viewController.SetStateForCharge(false);
			}
		}
	}
}
