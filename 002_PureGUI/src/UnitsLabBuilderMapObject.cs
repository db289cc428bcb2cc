/*
 * Runs the units lab building on the builder map. It has a fixed build-site scale and offset,
 * never deploys a build site, and binds its view controller lazily to show work state. While under
 * construction it lists the unit classes of the config item it upgrades from, falling back to its
 * own code. Upgrade eligibility is found once by a dry-run UpgradeAction and cached until
 * ResetCanBeUpgraded. Rally points are shifted from the given position by the building's
 * footprint.
 */
using System.Collections.Generic;
using UnityEngine;

public class UnitsLabBuilderMapObject : BuilderMapObject
{
	public static readonly Vector3 UNITS_LAB_BS_LOCAL_SCALE = new Vector3(1.2f, 2.0f, 1.0f);
	protected override Vector3 GetBSLocalScale()
	{
		return GetBSLocalScaleStatic();
	}

	public static Vector3 GetBSLocalScaleStatic()
	{
		return UNITS_LAB_BS_LOCAL_SCALE;
	}
	
	public override bool ShouldSkipDeployingBuildsite()
	{
		return true;
	}

	// view controller
	private bool m_viewControllerInited;
	private UnitsLabViewController m_viewController;

	/// <summary>
	/// The lookup runs at most once per reset. If no controller is found, the flag falls back to
	/// false so the next call tries again.
	/// </summary>
	private void TryInitViewController()
	{
		if (m_viewControllerInited) return;

		m_viewControllerInited = true;
		if (null != GameObject)
		{
			m_viewController = GameObject.GetComponent<UnitsLabViewController>();
		}

		m_viewControllerInited = (null != m_viewController);
	}

	public override Vector3 DefaultBuildsiteOffset { get { return new Vector3(1f, 0f, 0f); } }

	protected override void AfterInstantiate()
	{
		base.AfterInstantiate();

		// Clearing the flag makes the next SetWorkState look the controller up again. A linked
		// factory, if present, then pushes its work state.
		m_viewControllerInited = false;

		if (null != Factory)
		{
			Factory.SetWorkStateForUnitsLabBuilderMapObject();
		}
	}

	public void SetWorkState(bool in_isWork)
	{
		TryInitViewController();
		if (null != m_viewController)
		{
			m_viewController.SetWorkState(in_isWork);
		}
	}

	protected override void ResetViewController()
	{
		m_viewControllerInited = false;
		m_viewController = null;
	}

	public string[] GetAvailableUnits()
	{
		if (ObjState is BuildingProcessState)
		{
			// While building, CanBuildClasses is read from the config of the "UpgradeFrom" code.
			// If that config is missing, the code falls through to the building's own properties.
			// A value that is not a string[] becomes null.
			object dest = DictionaryUtils.GetValueOrDefault(Properties, "UpgradeFrom", (object)Code);
			Dictionary<string, object> buildingProperties = LibProcessor.GetConfigItemByCode((int)dest);
			if (buildingProperties != null)
			{
				return DictionaryUtils.GetValueOrDefault(buildingProperties, "CanBuildClasses", null) as string[];
			}
		}
		return DictionaryUtils.GetValueOrDefault(Properties, "CanBuildClasses", null) as string[];
	}

	public FactoryBuilderMapObject Factory;

	private bool? _canBeUpgraded;

	public bool CanBeUpgraded()
	{
		if (_canBeUpgraded.HasValue)
			return _canBeUpgraded.Value;
		// All four Execute flags are true. Only the "command center upgrade level mismatch" error
		// makes the answer false; any other error still counts as upgradable.
		UpgradeAction a = new UpgradeAction(Code, State, ObjectId);
		a.Execute(true, true, true, true);
		_canBeUpgraded = true;

		if(a.ErrorCode(a.GetFirstError()) == "command center upgrade level mismatch")
			_canBeUpgraded = false;
		return _canBeUpgraded.Value;
	}
	
	public void ResetCanBeUpgraded()
	{
		_canBeUpgraded = null;
	}

	public bool IsUpgraded()
	{
		// Unlike the trap's lookup, battle and replay do not switch this to the opponent's world.
		System.Collections.Generic.Dictionary<string, object> our_world = ClassSingleton<LibModel>.get.our_world;
		if (MonoSingleton<App>.get.AppState == AppState.Visit)
		{
			our_world = ClassSingleton<LibModel>.get.visit_world;
		}

		bool isUpgraded = false;
		ClassSingleton<LibModel>.get.ExecuteOnWorld(our_world, () => 
		{
			// A "not_upgraded" value of 0 means the building is upgraded.
			isUpgraded = ClassSingleton<LibModel>.get.Get("map", ObjectId.ToString(), "not_upgraded") == 0;
		});
		return isUpgraded;
	}

	internal override string GetCodeForRendererInfo()
	{
		if(IsUpgraded())
			return Code.ToString();

		// A building that is not yet upgraded renders its UpgradeTo target when one is set
		// (non-zero), and its own code otherwise.
		int upgradeTo = (int)DictionaryUtils.GetValueOrDefault(Properties, "UpgradeTo", (object)0);

		if (upgradeTo == 0)
			return Code.ToString();

		return upgradeTo.ToString();
	}

	protected override Vector3 GetUpgradeBubblePosition()
	{
	    Vector3 pos = base.GetUpgradeBubblePosition();
		pos.x += 2;
	    return pos;
	}

	public override Int2 UpdateRallyPosition(Int2 rallyPosition, bool setWithinWalkableBorders)
	{
		// Half sizes are rounded up. For example, with Height 5 and Width 3, y drops by 2+1-2 = 1
		// and x rises by 1+1 = 2.
		rallyPosition.y -= (Height / 2 + Height % 2 - 2);
		rallyPosition.x += (Width / 2 + Width % 2);
		if (setWithinWalkableBorders)
			MapView.SetPositionWithinWalkableBorders(ref rallyPosition);
		return rallyPosition;
	}

	public override Int2 UpdateRallyPositionForDrone(Int2 rallyPosition)
	{
		// The drone rally point uses a fixed offset and is never clamped to walkable borders.
		rallyPosition.x += 2;
		rallyPosition.y -= 3;
		return rallyPosition;
	}
}
