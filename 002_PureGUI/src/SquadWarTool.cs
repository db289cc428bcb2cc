/*
 * Drives the squad war map screen: it builds one SquadWarAsteroid per war member on both sides,
 * keeps the main war form and the asteroids in step with LibModel squad data, and draws attack fly
 * paths between asteroids. Squad data arrives through SquadInfoLoaded, which on the first call
 * creates the asteroids and the form and on later calls only refreshes them. Two separate path
 * sets are kept: live attacks, rebuilt on a timer from member lock times, and the attacks of the
 * selected asteroid, rebuilt on each selection or data change. Touching an asteroid selects it and
 * opens a child AsteroidSelectTool, while any other raycast hit deselects it. The camera waypoint
 * is remembered in a static field when leaving squad war camera mode, so it outlives this tool.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using static GameCamera;

public class SquadWarTool : ToolBase
{
	/// <summary>
	/// Shared across instances and kept after Destroy; BeforeCameraModeChangedHandler fills it on
	/// leaving squad war camera mode and clears it when the player is returning home.
	/// </summary>
	public static Waypoint LastWaypoint;

	private const int SQUAD_WAR_PLAYER_ASTEROID_CODE = 500101;

	private const string SQUAD_WAR_ASTEROID_POSTFIX = ".sw";

	private const int ASTEROID_PREFAB_COUNT = 9;

	/// <summary>
	/// Enemy positions are mirrored and then shifted by this vector, while our positions are
	/// shifted by its negative, so the two groups sit on opposite sides of the origin.
	/// </summary>
	public static readonly Vector3 ENEMY_ASTEROID_GROUP_OFFSET = new Vector3(27.5f, 0f, 27.5f);

	/// <summary>
	/// Set at the end of the first SquadInfoLoaded; it decides whether later loads create or only
	/// refresh, and it gates SquadWarStateChangedHandler through Ready.
	/// </summary>
	private bool _squadInfoReceived;

	/// <summary>
	/// Creation guards for each side, so a repeated load never adds duplicate asteroids.
	/// </summary>
	private bool _enemyAsteroidsCreated;

	private bool _ourAsteroidsCreated;

	private Job _nextLivePathRefresh;

	private Job _showLivePathJob;

	private List<SquadWarAsteroid> _ourAsteroids = new List<SquadWarAsteroid>();

	private List<SquadWarAsteroid> _enemyAsteroids = new List<SquadWarAsteroid>();

	private List<GlobalMapFlyPath> _livePathList = new List<GlobalMapFlyPath>();

	/// <summary>
	/// Attacker uid mapped to defender uid for attacks whose lock time has not yet passed; a second
	/// attack by the same attacker overwrites the first.
	/// </summary>
	private Dictionary<string, string> _liveAttacks = new Dictionary<string, string>();

	/// <summary>
	/// Set by ReturnHomeHandler so that the coming camera mode change and Destroy clear
	/// LastWaypoint instead of saving it.
	/// </summary>
	private bool _resetWaypoint;

	private SquadWarAsteroid _selectedAsteroid;

	/// <summary>
	/// Starts true, so the first raycast hit is ignored; AsteroidTouchHandler sets it again so the
	/// next raycast hit does not undo the selection just made.
	/// </summary>
	private bool _doNotProcessNext = true;

	private Job _showPathJob;

	/// <summary>
	/// Cache of every asteroid GameObject used as path obstacles; filled once by
	/// InitAsteroidsGameObjects.
	/// </summary>
	private List<GameObject> _asteroidsGameObjects = new List<GameObject>();

	/// <summary>
	/// Paths for the selected asteroid's attacks, kept apart from _livePathList so each set can be
	/// released on its own.
	/// </summary>
	private List<GlobalMapFlyPath> _flyPathList = new List<GlobalMapFlyPath>();

	/// <summary>
	/// One path to draw: the attack record and both resolved asteroids, either of which may be null
	/// when no asteroid has the uid. Live marks an attack still in progress rather than one from
	/// the attack history.
	/// </summary>
	private struct AsteroidAttack
	{
		public SyncData.SquadWarAttack Attack;

		public SquadWarAsteroid Attacker;

		public SquadWarAsteroid Defender;

		public bool Live;

		public AsteroidAttack(SyncData.SquadWarAttack attack, SquadWarAsteroid attacker, SquadWarAsteroid defender, bool live)
		{
			this.Attack = attack;
			this.Attacker = attacker;
			this.Defender = defender;
			this.Live = live;
		}
	}

	public SquadWarTool(MapView view)
		: base(view)
	{
	}

	/// <summary>
	/// Asks for squad data; the result comes back through SquadDataLoadingComplete, which
	/// Initialize wires to SquadInfoLoaded.
	/// </summary>
	public override void SetupTool()
	{
		base.SetupTool();
		SquadDataLoaderHelper.Instance.GetSquadInfo(false);
	}

	/// <summary>
	/// Does nothing when no waypoint was saved, for example after a return home cleared it.
	/// </summary>
	public static void RestoreCameraPosition()
	{
		if (SquadWarTool.LastWaypoint != null)
		{
			Track.SetCameraToTheTargetPosition(SquadWarTool.LastWaypoint);
		}
	}

	public static void ResetLastWaypoint()
	{
		if (SquadWarTool.LastWaypoint != null)
		{
			SquadWarTool.LastWaypoint = null;
		}
	}

	/// <summary>
	/// Runs on every completed squad data load, so it has to handle both the first build and later
	/// refreshes.
	/// </summary>
	private void SquadInfoLoaded()
	{
		// Leaves the screen when there is no squad info, when the war state is not active,
		// preparing or results, or when the player is not in a squad.
		if (LibModel.get.OurSquadInfo == null || !SyncData.WarStateIsActiveOrPreparingOrResults(LibModel.get.OurSquadInfo.squad_war_state) || !LibModel.get.IsInSquad)
		{
			zalleZo.Warn(this, "LibModel.get.OurSquadInfo is null or state none or search");
			this.ReturnHomeHandler(null);
			return;
		}
		// The proxy is fetched before SetupUIForm so that a missing main form destroys the tool
		// before any asteroid is built.
		UIFormProxy formProxy = base.GetFormProxy<UIFormSquadWarMain>();
		if (formProxy == null)
		{
			zalleZo.Warn(this, "proxy of UIFormSquadWarMain is null");
			this.Destroy(false);
			return;
		}
		if (this._squadInfoReceived)
		{
			this.SquadInfoChangedHandler();
		}
		else
		{
			// First load only: both asteroid groups must exist before the form is filled and
			// before CheckLivePathes looks them up by uid.
			this.CreateOurAsteroids(LibModel.get.OurSquadInfo.squad_war);
			this.CreateEnemyAsteroids(LibModel.get.OurSquadInfo.squad_war_enemy);
			base.SetupUIForm<UIFormSquadWarMain>(new Action<UIFormProxy, UIEventArgs>(this.SetupFormSquadWarMain), null, false);
			this.RefreshMainForm();
			formProxy.ShowOrHide(true, "MainCanvas", null, null);
		}
		// Runs on both branches, so the live paths are rebuilt on every load.
		base.SaveLastSquadwarEvent();
		this.CheckLivePathes();
		this._squadInfoReceived = true;
	}

	/// <summary>
	/// Updates only asteroids that already exist, matched by uid; members with no asteroid are
	/// skipped, and no asteroid is ever added or removed here.
	/// </summary>
	private void RefreshAsteroids(List<SquadWarAsteroid> asteroidsCollection, SyncData.SquadWarMember[] asteroidsData)
	{
		if (asteroidsData == null)
		{
			return;
		}
		for (int i = 0; i < asteroidsData.Length; i++)
		{
			SquadWarAsteroid squadWarAsteroid = asteroidsCollection.Find((SquadWarAsteroid a) => a.Uid == asteroidsData[i].uid);
			if (squadWarAsteroid != null)
			{
				squadWarAsteroid.RefreshData(asteroidsData[i]);
			}
		}
	}

	public bool Ready()
	{
		return this._squadInfoReceived;
	}

	/// <summary>
	/// Builds asteroids in data order: member i takes its position from the config constant
	/// asteroid_i, so index 0 also becomes the asteroid that ShowCentralAsteroid centres on.
	/// </summary>
	private void CreateAsteroids(List<SquadWarAsteroid> asteroidsCollection, SyncData.SquadWarMember[] asteroidsData, bool in_enemy)
	{
		if (asteroidsData == null)
		{
			zalleZo.Warn(this, "squad war data is empty");
			return;
		}
		int num = 1;
		string str = "asteroid_{0}";
		for (int i = 0; i < asteroidsData.Length; i++)
		{
			string text = ConfigConstants.GetConstantValue(LibProcessor.GetConfigConstantByCode(string.Format(str, i.ToString()))) as string;
			Vector3 position = ConfigConstants.ConvertStringToVector(text);
			// Worked example with a config position of (10, 0, 5): an enemy asteroid becomes (-10,
			// 0, -5) + (27.5, 0, 27.5) = (17.5, 0, 22.5), and one of ours becomes (-17.5, 0,
			// -22.5).
			if (in_enemy)
			{
				position = new Vector3(-position.x, position.y, -position.z);
				position += SquadWarTool.ENEMY_ASTEROID_GROUP_OFFSET;
			}
			else
			{
				position -= SquadWarTool.ENEMY_ASTEROID_GROUP_OFFSET;
			}
			StringBuilder stringBuilder = new StringBuilder(12);
			// The local player's asteroid gets its own code and does not advance the counter.
			// Other members cycle through 1 to 9, so with ten other members the tenth reuses 1.sw.
			if (asteroidsData[i].uid == UserInfo.get.uniqueIdentifier)
			{
				stringBuilder.Append(500101);
			}
			else
			{
				stringBuilder.Append(num);
				num++;
				if (num > 9)
				{
					num = 1;
				}
			}
			stringBuilder.Append(".sw");
			SquadWarAsteroid squadWarAsteroid = new SquadWarAsteroid(asteroidsData[i], stringBuilder.ToString(), in_enemy, position);
			// Every asteroid reports touches to AsteroidTouchHandler; DestroyAsteroidsObjects
			// removes this handler again.
			squadWarAsteroid.AsteroidTouch += new CallbackSquadWarAsteroid(this.AsteroidTouchHandler);
			asteroidsCollection.Add(squadWarAsteroid);
		}
	}

	private void CreateEnemyAsteroids(SyncData.SquadWarMember[] enemySquadWarMembers)
	{
		if (this._enemyAsteroidsCreated)
		{
			return;
		}
		this._enemyAsteroidsCreated = true;
		this.CreateAsteroids(this._enemyAsteroids, enemySquadWarMembers, true);
	}

	private void CreateOurAsteroids(SyncData.SquadWarMember[] ourSquadWarData)
	{
		if (this._ourAsteroidsCreated)
		{
			return;
		}
		this._ourAsteroidsCreated = true;
		this.CreateAsteroids(this._ourAsteroids, ourSquadWarData, false);
	}

	/// <summary>
	/// Each subscription made here has a matching removal in UnsubscribeToEvents.
	/// </summary>
	protected override void Initialize()
	{
		BuilderMapView builderMapView = base.View as BuilderMapView;
		if (builderMapView != null)
		{
			builderMapView.OnlineUpdatedForUid += new CallbackS(this.OnlineUpdatedHandler);
			builderMapView.SquadWarStateChangedCallback += new Callback(this.SquadWarStateChangedHandler);
			builderMapView.SquadWarBattleCallback += new CallbackSWBattleData(this.SquadWarBattle);
		}
		CameraRaycastControl raycastControl = GameCamera.get.raycastControl;
		raycastControl.OnRaycastHitCallback += new CameraRaycastControl.RaycastHitDelegate(this.OnRaycastHit);
		GameCamera gameCamera = GameCamera.get;
		gameCamera.BeforeCameraModeChanged += new CallbackBeforeCameraModeChanged(this.BeforeCameraModeChangedHandler);
		SquadDataLoaderHelper squadDataLoaderHelper = SquadDataLoaderHelper.Instance;
		squadDataLoaderHelper.SquadDataLoadingComplete += new Callback(this.SquadInfoLoaded);
	}

	protected override void UnsubscribeToEvents()
	{
		BuilderMapView builderMapView = base.View as BuilderMapView;
		if (builderMapView != null)
		{
			builderMapView.OnlineUpdatedForUid -= new CallbackS(this.OnlineUpdatedHandler);
			builderMapView.SquadWarStateChangedCallback -= new Callback(this.SquadWarStateChangedHandler);
			builderMapView.SquadWarBattleCallback -= new CallbackSWBattleData(this.SquadWarBattle);
		}
		// The camera may already be gone during teardown, so its handlers are removed only when it
		// still exists.
		if (GameCamera.isInstantinated)
		{
			CameraRaycastControl raycastControl = GameCamera.get.raycastControl;
			raycastControl.OnRaycastHitCallback -= new CameraRaycastControl.RaycastHitDelegate(this.OnRaycastHit);
			GameCamera gameCamera = GameCamera.get;
			gameCamera.BeforeCameraModeChanged -= new CallbackBeforeCameraModeChanged(this.BeforeCameraModeChangedHandler);
		}
		SquadDataLoaderHelper squadDataLoaderHelper = SquadDataLoaderHelper.Instance;
		squadDataLoaderHelper.SquadDataLoadingComplete -= new Callback(this.SquadInfoLoaded);
	}

	/// <summary>
	/// A return home takes priority and clears the saved waypoint. Otherwise the waypoint is saved
	/// only when the camera leaves SquadWar mode, so that RestoreCameraPosition can return to it
	/// later.
	/// </summary>
	private void BeforeCameraModeChangedHandler(GameCamera.CameraMode oldMode, GameCamera.CameraMode newMode)
	{
		if (this._resetWaypoint)
		{
			SquadWarTool.ResetLastWaypoint();
			return;
		}
		if (oldMode == GameCamera.CameraMode.SquadWar)
		{
			SquadWarTool.RememberLastWaypoint();
		}
	}

	/// <summary>
	/// Rebuilds the live attack paths from the lock times of both sides and schedules the next
	/// rebuild for the earliest lock expiry. If no attack is live, nothing is scheduled, and the
	/// next rebuild waits for another load, battle or state change.
	/// </summary>
	private void CheckLivePathes()
	{
		if (LibModel.get.OurSquadInfo == null || LibModel.get.OurSquadInfo.squad_war == null || LibModel.get.OurSquadInfo.squad_war_enemy == null)
		{
			return;
		}
		this.ClearLivePathes();
		// int.MaxValue is the starting minimum, so any real lock time replaces it. Example: at
		// server time 100 with locks until 130 and 120, the result is 120.
		int num = this.AddLiveAttacks(2147483647, LibModel.get.OurSquadInfo.squad_war);
		num = this.AddLiveAttacks(num, LibModel.get.OurSquadInfo.squad_war_enemy);
		if (this._liveAttacks.Count > 0)
		{
			this._showLivePathJob = new Job(this.ShowPathRoutine(this.GetLiveAttacksData(), this._livePathList));
			this._nextLivePathRefresh = new Job(this.NextLivePathRefeshRoutine(num));
		}
	}

	/// <summary>
	/// Resolves each live attacker and defender uid to an asteroid in either group; a uid with no
	/// asteroid gives a null side, which ShowPathRoutine skips.
	/// </summary>
	private List<SquadWarTool.AsteroidAttack> GetLiveAttacksData()
	{
		if (this._liveAttacks == null || this._ourAsteroids == null || this._enemyAsteroids == null)
		{
			return null;
		}
		List<SquadWarAsteroid> list = new List<SquadWarAsteroid>();
		list.AddRange(this._ourAsteroids);
		list.AddRange(this._enemyAsteroids);
		List<SquadWarTool.AsteroidAttack> list2 = new List<SquadWarTool.AsteroidAttack>();
		foreach (KeyValuePair<string, string> attack in this._liveAttacks)
		{
			list2.Add(new SquadWarTool.AsteroidAttack(new SyncData.SquadWarAttack
			{
				attacker_uid = attack.Key,
				defender_uid = attack.Value
			}, list.Find((SquadWarAsteroid a) => a.Uid == attack.Key), list.Find((SquadWarAsteroid a) => a.Uid == attack.Value), true));
		}
		return list2;
	}

	/// <summary>
	/// Polls each frame until server time reaches refreshTime; if SyncQueue is gone the loop ends
	/// at once. One more frame passes before the rebuild, which then runs its own AddLiveAttacks
	/// check.
	/// </summary>
	private IEnumerator NextLivePathRefeshRoutine(int refreshTime)
	{
		while (SyncQueue.isInstantinated && SyncQueue.get.serverTimeSec < refreshTime)
		{
			yield return null;
		}
		yield return null;
		this.CheckLivePathes();
	}

	/// <summary>
	/// A member counts as under live attack while its attack_locked_till is after the current
	/// server time and it names an attacker. Returns the smaller of minRefreshTime and each such
	/// lock time.
	/// </summary>
	private int AddLiveAttacks(int minRefreshTime, SyncData.SquadWarMember[] members)
	{
		if (members == null)
		{
			return minRefreshTime;
		}
		int serverTimeSec = SyncQueue.get.serverTimeSec;
		for (int i = 0; i < members.Length; i++)
		{
			if (members[i].attack_locked_till > serverTimeSec && !string.IsNullOrEmpty(members[i].attacker_uid))
			{
				if (minRefreshTime > members[i].attack_locked_till)
				{
					minRefreshTime = members[i].attack_locked_till;
				}
				this._liveAttacks[members[i].attacker_uid] = members[i].uid;
			}
		}
		return minRefreshTime;
	}

	/// <summary>
	/// Kills both live jobs before clearing, so no running routine adds paths to a list that is
	/// being released.
	/// </summary>
	private void ClearLivePathes()
	{
		JobHelper.kill_job(this._showLivePathJob);
		JobHelper.kill_job(this._nextLivePathRefresh);
		this._liveAttacks.Clear();
		this.ReleasePathList(this._livePathList);
	}

	/// <summary>
	/// A message is shown only while the battle is still running, but the event is saved and the
	/// live paths rebuilt for every battle notice.
	/// </summary>
	private void SquadWarBattle(SmartFoxManager.OnSquadSquadWarBattleData battleData)
	{
		if (!battleData.battle_over)
		{
			ShowMessage(string.Format(GlobalConstants.DialogStrings.SquadwarBattle, new object[]
			{
				battleData.attacker_name,
				battleData.attacker_squad_name,
				battleData.defender_name,
				battleData.defender_squad_name
			}), MessageDetailsType.Normal);
		}
		this.SaveLastSquadwarEvent();
		this.CheckLivePathes();
	}

	/// <summary>
	/// Ignored until the first load. Searching or none means there is no war to show, so the player
	/// is sent home; otherwise the selection, child tool and live paths are dropped before the data
	/// is refreshed.
	/// </summary>
	protected override void SquadWarStateChangedHandler()
	{
		if (!this.Ready())
		{
			return;
		}
		if (!this._squadInfoReceived || LibModel.get.OurSquadBasicInfo == null || LibModel.get.OurSquadBasicInfo.squad_war_state == SyncData.SquadWarState.searching || LibModel.get.OurSquadBasicInfo.squad_war_state == SyncData.SquadWarState.none)
		{
			this.ReturnHomeHandler(null);
			return;
		}
		this.RemoveChildTool(false);
		this.ClearLivePathes();
		this.DeselectSelectedAsteroid();
		this.SquadInfoChangedHandler();
		base.SquadWarStateChangedHandler();
	}

	/// <summary>
	/// Any raycast hit that is not right after an asteroid touch clears the selection.
	/// </summary>
	private void OnRaycastHit(Vector3 hit)
	{
		if (this._doNotProcessNext)
		{
			this._doNotProcessNext = false;
			return;
		}
		this.DeselectSelectedAsteroid();
	}

	/// <summary>
	/// Refreshes asteroid data and the form without rebuilding asteroids, and redraws the selected
	/// asteroid's paths because its attack history may have changed.
	/// </summary>
	private void SquadInfoChangedHandler()
	{
		if (LibModel.get.OurSquadInfo == null)
		{
			zalleZo.Warn(this, "LibModel.get.OurSquadInfo is null");
			return;
		}
		this.RefreshAsteroids(this._ourAsteroids, LibModel.get.OurSquadInfo.squad_war);
		this.RefreshAsteroids(this._enemyAsteroids, LibModel.get.OurSquadInfo.squad_war_enemy);
		if (this._selectedAsteroid != null)
		{
			this.BeginShowPathJob(this.GetAttacksForAsteroid(this._selectedAsteroid));
		}
		this.RefreshMainForm();
	}

	/// <summary>
	/// The main form is only set up here and is shown by SquadInfoLoaded; the web settings buttons
	/// form is shown at once.
	/// </summary>
	public override void AddForm(string type)
	{
		if (type == typeof(UIFormSquadWarMain).Name)
		{
			UIFormProxy formProxy = UIFormManager.Instance.GetFormProxy(typeof(UIFormSquadWarMain));
			base.AddFormProxy(formProxy);
			formProxy.SetupForm(false);
		}
		else if (type == typeof(UIFormWebSettingsButtons).Name)
		{
			UIFormProxy formProxy2 = UIFormManager.Instance.GetFormProxy(typeof(UIFormWebSettingsButtons));
			base.AddFormProxy(formProxy2);
			formProxy2.SetupForm(false);
			formProxy2.ShowOrHide(true, "MainCanvas", null, null);
		}
	}

	private void SetupFormSquadWarMain(UIFormProxy proxy, UIEventArgs args)
	{
		UIFormSquadWarMain formInstance = proxy.GetFormInstance<UIFormSquadWarMain>();
		if (formInstance == null)
		{
			return;
		}
		base.Subscribe(formInstance.ReturnHomeCallback, new Action<UIEventArgs>(this.ReturnHomeHandler), true);
		base.Subscribe(formInstance.WarInfoCallback, new Action<UIEventArgs>(this.SquadWarInfoHandler), true);
		base.Subscribe(formInstance.InfoCallback, new Action<UIEventArgs>(this.FAQHandler), true);
		base.Subscribe(formInstance.EnemySquadMembersCallback, new Action<UIEventArgs>(this.ShowEnemyAsteroidsHandler), true);
		base.Subscribe(formInstance.OurSquadMembersCallback, new Action<UIEventArgs>(this.ShowOurAsteroidsHandler), true);
	}

	private void FAQHandler(UIEventArgs args)
	{
		this.DeselectSelectedAsteroid();
		SquadWarFAQTool squadWarFAQTool = new SquadWarFAQTool(base.View);
		squadWarFAQTool.SetupTool();
		base.AddChildTool(squadWarFAQTool);
	}

	private void ShowEnemyAsteroidsHandler(UIEventArgs args)
	{
		this.ShowCentralAsteroid(false);
	}

	private void ShowOurAsteroidsHandler(UIEventArgs args)
	{
		this.ShowCentralAsteroid(true);
	}

	/// <summary>
	/// Centres the camera on the first asteroid of the chosen group, which is the one at config
	/// position asteroid_0.
	/// </summary>
	private void ShowCentralAsteroid(bool our)
	{
		List<SquadWarAsteroid> list = (!our) ? this._enemyAsteroids : this._ourAsteroids;
		if (list == null || list.Count == 0)
		{
			return;
		}
		SquadWarAsteroid squadWarAsteroid = list[0];
		if (squadWarAsteroid == null || squadWarAsteroid.AsteroidObj == null)
		{
			return;
		}
		this.ShowOnMap(squadWarAsteroid);
	}

	public void FindAsteroidAndShowOnMap(SyncData.SquadWarMember squadMember)
	{
		SquadWarAsteroid asteroid = this.FindAsteroidByMember(squadMember);
		this.ShowOnMap(asteroid);
	}

	/// <summary>
	/// Our group is searched first, then the enemy group; returns null when the uid is in neither
	/// group.
	/// </summary>
	private SquadWarAsteroid FindAsteroidByMember(SyncData.SquadWarMember squadMember)
	{
		SquadWarAsteroid squadWarAsteroid = this.FindAsteroidByMemberInList(this._ourAsteroids, squadMember);
		if (squadWarAsteroid == null)
		{
			squadWarAsteroid = this.FindAsteroidByMemberInList(this._enemyAsteroids, squadMember);
		}
		return squadWarAsteroid;
	}

	private SquadWarAsteroid FindAsteroidByMemberInList(List<SquadWarAsteroid> asteroidsList, SyncData.SquadWarMember squadMember)
	{
		if (asteroidsList != null)
		{
			for (int i = 0; i < asteroidsList.Count; i++)
			{
				if (asteroidsList[i].Uid == squadMember.uid)
				{
					return asteroidsList[i];
				}
			}
		}
		return null;
	}

	private void ShowOnMap(SquadWarAsteroid asteroid)
	{
		if (asteroid == null || asteroid.AsteroidObj == null)
		{
			return;
		}
		TargetWatcher.get.SetTarget(asteroid.AsteroidObj.transform, true, false, 1.5f);
	}

	/// <summary>
	/// Fills the main form from LibModel, skipping everything when the form, squad info or enemy
	/// squad is missing. Loot counters show 0 when the local player has no member entry.
	/// </summary>
	private void RefreshMainForm()
	{
		base.SetupUIForm<UIFormSquadWarMain>(delegate(UIFormProxy p, UIEventArgs a)
		{
			UIFormSquadWarMain formInstance = p.GetFormInstance<UIFormSquadWarMain>();
			if (formInstance == null || LibModel.get.OurSquadInfo == null || LibModel.get.OurSquadInfo.enemy_squad == null)
			{
				return;
			}
			SyncData.SquadWarMember ourSquadWarMemberData = LibModel.get.GetOurSquadWarMemberData();
			formInstance.UpdateMyStarsProgress(LibModel.get.OurSquadInfo.GetOurSquadCurrentStars(), LibModel.get.OurSquadInfo.GetOurSquadMaxStars());
			formInstance.UpdateMySquadBadge(LibModel.get.OurSquadInfo.badge);
			formInstance.UpdateMySquadName(LibModel.get.OurSquadInfo.name);
			formInstance.UpdateMySquadLevel(LibModel.get.OurSquadInfo.lvl);
			formInstance.WarInfoLootMineralsCounter.CounterValue = ((ourSquadWarMemberData == null) ? 0 : ourSquadWarMemberData.mineral_total_loot);
			formInstance.WarInfoLootUraniumCounter.CounterValue = ((ourSquadWarMemberData == null) ? 0 : ourSquadWarMemberData.uranium_total_loot);
			formInstance.WarInfoLootGoldOreCounter.CounterValue = ((ourSquadWarMemberData == null) ? 0 : ourSquadWarMemberData.gold_ore_total_loot);
			// The preparation timer is active only while the cooldown end is still ahead of server
			// time and the war is active or preparing.
			bool enable = SyncQueue.get.serverTimeSec < LibModel.get.OurSquadInfo.squad_war_cooldown && SyncData.WarStateIsActiveOrPreparing(LibModel.get.OurSquadInfo.squad_war_state);
			formInstance.SetPreparationTimerActive(enable);
			formInstance.UpdatePreparationTimeCounter(string.Format("#@{0}##", LibModel.get.OurSquadInfo.squad_war_cooldown));
			formInstance.SetPreparationLabel(this.GetStateString());
			formInstance.UpdateMyWinsCounter(LibModel.get.OurSquadInfo.GetOurTotalAttacks(), LibModel.get.OurSquadInfo.GetOurMaxAttacks());
			formInstance.CheckAttackRemainingCounterAndWarInfoLootGroupActive();
			if (ourSquadWarMemberData != null)
			{
				formInstance.UpdateAttackRemaingCounter(ourSquadWarMemberData.attacks_left, ConfigConstants.squad_war_max_attacks_count);
			}
			formInstance.UpdateEnemyStarsProgress(LibModel.get.OurSquadInfo.GetEnemySquadCurrentStars(), LibModel.get.OurSquadInfo.GetEnemySquadMaxStars());
			formInstance.UpdateEnemySquadBadge(LibModel.get.OurSquadInfo.enemy_squad.badge);
			formInstance.UpdateEnemySquadName(LibModel.get.OurSquadInfo.enemy_squad.name);
			formInstance.UpdateEnemyWinsCounter(LibModel.get.OurSquadInfo.GetEnemyTotalAttacks(), LibModel.get.OurSquadInfo.GetEnemyMaxAttacks());
			formInstance.UpdateEnemySquadLevel(LibModel.get.OurSquadInfo.enemy_squad.lvl);
		}, null, false);
	}

	/// <summary>
	/// Any state other than preparing, active or results gives an empty label.
	/// </summary>
	private string GetStateString()
	{
		if (LibModel.get.OurSquadInfo.squad_war_state == SyncData.SquadWarState.preparing)
		{
			return GlobalConstants.FormSquadWarMainConstants.PreparationLabelText;
		}
		if (LibModel.get.OurSquadInfo.squad_war_state == SyncData.SquadWarState.active)
		{
			return GlobalConstants.FormSquadWarMainConstants.ActiveLabelText;
		}
		if (LibModel.get.OurSquadInfo.squad_war_state == SyncData.SquadWarState.results)
		{
			return GlobalConstants.FormSquadWarMainConstants.ResultsLabelText;
		}
		return string.Empty;
	}

	public override void AddAllForms()
	{
		this.AddForm(typeof(UIFormSquadWarMain).Name);
	}

	public override void RemoveAllForms()
	{
		base.CloseFormProxy<UIFormSquadWarMain>();
		base.CloseFormProxy<UIFormWebSettingsButtons>();
	}

	private void SquadWarInfoHandler(UIEventArgs args)
	{
		this.DeselectSelectedAsteroid();
		SquadWarInfoTool squadWarInfoTool = new SquadWarInfoTool(base.View);
		squadWarInfoTool.SetupTool();
		base.AddChildTool(squadWarInfoTool);
	}

	/// <summary>
	/// Does nothing when the App or its city view is gone; otherwise it marks the waypoint for
	/// reset before switching mode, since that switch can trigger BeforeCameraModeChangedHandler.
	/// </summary>
	private void ReturnHomeHandler(UIEventArgs args)
	{
		if (!App.isInstantinated || App.get.CityMapView == null)
		{
			return;
		}
		this._resetWaypoint = true;
		App.get.CityMapView.BackToMainBuilderMode();
	}

	/// <summary>
	/// Runs once: a second call while already destroying returns early. The selection is dropped
	/// before the asteroids are destroyed, and both path sets are released before base.Destroy.
	/// </summary>
	public override void Destroy(bool stopAllJobs = false)
	{
		if (this._isDestroying)
		{
			return;
		}
		if (this._resetWaypoint)
		{
			SquadWarTool.ResetLastWaypoint();
		}
		this.DeselectSelectedAsteroid();
		this.DestroyAsteroids();
		if (TargetWatcher.isInstantinated)
		{
			TargetWatcher.get.Stop();
		}
		this.ClearAllMessages();
		if (App.isInstantinated && App.get.CityMapView != null)
		{
			App.get.CityMapView.SetCameraToNormalMode();
		}
		this.ClearLivePathes();
		this.DestroyPath();
		base.Destroy(stopAllJobs);
	}

	private static void RememberLastWaypoint()
	{
		SquadWarTool.LastWaypoint = CameraPlayer.GetCurrentWaypoint();
		zalleZo.Warn("RememberLastWaypoint", "LastWaypoint : pos = " + SquadWarTool.LastWaypoint.Position);
	}

	/// <summary>
	/// Also removes whichever child tool is open, so the war info and FAQ tools close too, not only
	/// the asteroid select tool.
	/// </summary>
	private void DeselectSelectedAsteroid()
	{
		this.RemoveChildTool(false);
		this.DestroyPath();
		if (this._selectedAsteroid != null)
		{
			this._selectedAsteroid.Deselect();
		}
		this._selectedAsteroid = null;
	}

	private void DestroyAsteroids()
	{
		this.DestroyAsteroidsObjects(this._ourAsteroids);
		this.DestroyAsteroidsObjects(this._enemyAsteroids);
	}

	private void DestroyAsteroidsObjects(List<SquadWarAsteroid> asteroids)
	{
		for (int i = 0; i < asteroids.Count; i++)
		{
			asteroids[i].AsteroidTouch -= new CallbackSquadWarAsteroid(this.AsteroidTouchHandler);
			asteroids[i].Destroy();
		}
	}

	/// <summary>
	/// Touching the selected asteroid again deselects it. Touching another one replaces the
	/// selection, opens an AsteroidSelectTool for it and draws its attack paths.
	/// </summary>
	private void AsteroidTouchHandler(SquadWarAsteroid asteroid)
	{
		this._doNotProcessNext = true;
		if (this._selectedAsteroid != asteroid)
		{
			this.DeselectSelectedAsteroid();
			asteroid.Select();
			this._selectedAsteroid = asteroid;
			AsteroidSelectTool asteroidSelectTool = new AsteroidSelectTool(base.View, this._selectedAsteroid);
			asteroidSelectTool.SetupTool();
			base.AddChildTool(asteroidSelectTool);
			this.BeginShowPathJob(this.GetAttacksForAsteroid(this._selectedAsteroid));
		}
		else
		{
			this.DeselectSelectedAsteroid();
		}
	}

	/// <summary>
	/// Keeps only history attacks in which the asteroid is attacker or defender, and resolves both
	/// sides across both groups. Returns null when squad info or the attack list is missing.
	/// </summary>
	private List<SquadWarTool.AsteroidAttack> GetAttacksForAsteroid(SquadWarAsteroid asteroid)
	{
		if (LibModel.get.OurSquadInfo == null || this._ourAsteroids == null || this._enemyAsteroids == null)
		{
			return null;
		}
		List<SyncData.SquadWarAttack> attacks = LibModel.get.OurSquadInfo.GetAttacks();
		if (attacks == null)
		{
			return null;
		}
		List<SquadWarAsteroid> list = new List<SquadWarAsteroid>();
		list.AddRange(this._ourAsteroids);
		list.AddRange(this._enemyAsteroids);
		List<SquadWarTool.AsteroidAttack> list2 = new List<SquadWarTool.AsteroidAttack>();
		for (int i = 0; i < attacks.Count; i++)
		{
			if (asteroid.Uid == attacks[i].attacker_uid || asteroid.Uid == attacks[i].defender_uid)
			{
				list2.Add(new SquadWarTool.AsteroidAttack(attacks[i], list.Find((SquadWarAsteroid a) => a.Uid == attacks[i].attacker_uid), list.Find((SquadWarAsteroid a) => a.Uid == attacks[i].defender_uid), false));
			}
		}
		return list2;
	}

	/// <summary>
	/// Picks asteroids of the opposite group whose uid is in ids. Returns null when ids is empty or
	/// either group has not been created.
	/// </summary>
	private List<SquadWarAsteroid> GetAsteroidsObjectsForIds(SquadWarAsteroid asteroid, List<string> ids)
	{
		if (ids == null || ids.Count == 0 || !this._enemyAsteroidsCreated || !this._ourAsteroidsCreated)
		{
			return null;
		}
		List<SquadWarAsteroid> list = new List<SquadWarAsteroid>();
		List<SquadWarAsteroid> list2 = (!asteroid.IsEnemy) ? this._enemyAsteroids : this._ourAsteroids;
		for (int i = 0; i < list2.Count; i++)
		{
			if (ids.Contains(list2[i].Uid))
			{
				list.Add(list2[i]);
			}
		}
		return list;
	}

	/// <summary>
	/// Old selection paths and their job are cleared before the empty check, so an empty list still
	/// leaves nothing drawn.
	/// </summary>
	private void BeginShowPathJob(List<SquadWarTool.AsteroidAttack> attacks)
	{
		this.DestroyPath();
		JobHelper.kill_job(this._showPathJob);
		if (attacks == null || attacks.Count == 0)
		{
			return;
		}
		this._showPathJob = new Job(this.ShowPathRoutine(attacks, this._flyPathList));
	}

	/// <summary>
	/// Any missing part gives FAILED_ATTACK. A live attack whose attacker is an enemy gives
	/// SQUAD_WAR_OUR, and otherwise SQUAD_WAR_ENEMY. A finished attack gets the matching _END type
	/// only when it earned new stars, and otherwise FAILED_ATTACK.
	/// </summary>
	private GlobalMapFlyPath.FLY_PATH_TYPE GetAttackPathType(SquadWarTool.AsteroidAttack attack)
	{
		if (attack.Attack == null || attack.Attacker == null || attack.Defender == null)
		{
			return GlobalMapFlyPath.FLY_PATH_TYPE.FAILED_ATTACK;
		}
		bool isEnemy = attack.Attacker.IsEnemy;
		if (attack.Live)
		{
			return (!isEnemy) ? GlobalMapFlyPath.FLY_PATH_TYPE.SQUAD_WAR_ENEMY : GlobalMapFlyPath.FLY_PATH_TYPE.SQUAD_WAR_OUR;
		}
		bool flag = attack.Attack.GetAttackNewStars() > 0;
		if (flag)
		{
			return (!isEnemy) ? GlobalMapFlyPath.FLY_PATH_TYPE.SQUAD_WAR_ENEMY_END : GlobalMapFlyPath.FLY_PATH_TYPE.SQUAD_WAR_OUR_END;
		}
		return GlobalMapFlyPath.FLY_PATH_TYPE.FAILED_ATTACK;
	}

	/// <summary>
	/// Paths are added to the list that is passed in, so that list owns them and ReleasePathList
	/// must release them. When the map manager is not initialized, nothing is drawn.
	/// </summary>
	private IEnumerator ShowPathRoutine(List<SquadWarTool.AsteroidAttack> attacks, List<GlobalMapFlyPath> list)
	{
		if (attacks == null || !GlobalMapViewMgr.PATH_ENABLED)
		{
			yield break;
		}
		if (GlobalMapViewMgr.Initialized)
		{
			this.InitAsteroidsGameObjects();
			GlobalMapViewMgr viewMgr = GlobalMapViewMgr.instance;
			// Every asteroid is registered as an obstacle and one frame passes before paths are
			// built around them; the obstacles are cleared once all paths are built.
			viewMgr.AddObstacles(this._asteroidsGameObjects);
			yield return null;
			int layerIndex = LayerMask.NameToLayer("AsteroidsMapSquadWar");
			using (List<SquadWarTool.AsteroidAttack>.Enumerator enumerator = attacks.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					SquadWarTool.AsteroidAttack attack = enumerator.Current;
					GameObject fromAsteroidObj = (attack.Attacker != null) ? attack.Attacker.AsteroidObj : null;
					// An attack with either asteroid or its GameObject missing is skipped without
					// a path.
					if (!(fromAsteroidObj == null))
					{
						GameObject toAsteroidObj = (attack.Defender != null) ? attack.Defender.AsteroidObj : null;
						if (!(toAsteroidObj == null))
						{
							AsteroidViewController fromAsteroidController = fromAsteroidObj.GetComponent<AsteroidViewController>();
							AsteroidViewController toAsteroidController = toAsteroidObj.GetComponent<AsteroidViewController>();
							GlobalMapFlyPath newFlyPath = viewMgr.BuildPathAroundObstacle(fromAsteroidController, toAsteroidController, this.GetAttackPathType(attack), layerIndex);
							list.Add(newFlyPath);
						}
					}
				}
			}
			viewMgr.ClearObstacles();
		}
	}

	/// <summary>
	/// Filled only on the first call, from whatever asteroids exist at that time.
	/// </summary>
	private void InitAsteroidsGameObjects()
	{
		if (this._asteroidsGameObjects.Count > 0)
		{
			return;
		}
		this.AddAsteroidsGameObjects(this._ourAsteroids);
		this.AddAsteroidsGameObjects(this._enemyAsteroids);
	}

	private void AddAsteroidsGameObjects(List<SquadWarAsteroid> asteroids)
	{
		for (int i = 0; i < asteroids.Count; i++)
		{
			this._asteroidsGameObjects.Add(asteroids[i].AsteroidObj);
		}
	}

	private void DestroyPath()
	{
		JobHelper.kill_job(this._showPathJob);
		this.ReleasePathList(this._flyPathList);
	}

	/// <summary>
	/// Null entries are skipped, and the list is emptied so it can be filled again.
	/// </summary>
	private void ReleasePathList(List<GlobalMapFlyPath> list)
	{
		if (list == null)
		{
			return;
		}
		for (int i = 0; i < list.Count; i++)
		{
			if (!(list[i] == null))
			{
				list[i].Release();
			}
		}
		list.Clear();
	}

	/// <summary>
	/// Only our asteroids are searched, so online changes for enemy uids are ignored.
	/// </summary>
	private void OnlineUpdatedHandler(string uid)
	{
		SquadWarAsteroid squadWarAsteroid = this._ourAsteroids.Find((SquadWarAsteroid a) => a.Uid == uid);
		if (squadWarAsteroid == null)
		{
			return;
		}
		squadWarAsteroid.UpdateBubble();
	}
}
