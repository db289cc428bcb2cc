/*
 * Builder and visit-mode heroplace tied to a LinkedHero. It reads per-object map data
 * (dont_defend, hero_id) from the player's own world, or from the visited world in Visit state. On
 * each state change it puts the linked hero into regen, stopped or unchanged state and refreshes
 * the visual effect. The linked hero's level feeds the name bubble, and its perk config drives the
 * aura damage bonus that IsCrius heroplaces give to nearby attacker buildings.
 */
using System.Collections.Generic;
using UnityEngine;

public class HeroplaceBuilderMapObject : BuilderMapObject, IHeroplaceMapObject
{
	public const float CENTER_HEIGHT_FOR_HERO = 0.3f;
	protected bool m_viewControllerInited;
	protected HeroplaceEffectViewController m_viewController;
	public MapObject LinkedHero;

	/// <summary>
	/// Looks up the effect controller once. The flag stays set even if GameObject is null, until
	/// ResetViewController or AfterInstantiate clears it.
	/// </summary>
	public void TryInitViewController()
	{
		if (m_viewControllerInited)
			return;

		m_viewControllerInited = true;

		if (GameObject != null)
		{
			m_viewController = GameObject.GetComponent<HeroplaceEffectViewController>();
		}
	}

	public HeroplaceEffectViewController GetViewController()
	{
		TryInitViewController();

		return m_viewController;
	}

	protected override void ResetViewController()
	{
		m_viewControllerInited = false;
		m_viewController = null;
	}

	/// <summary>
	/// Returns an empty string when there is no linked hero or its level is 0 or less. Otherwise it
	/// returns a leading space plus LevelFormat filled with the level, for example level 3.
	/// </summary>
	public override string GetStringLevel()
	{
		if(LinkedHero == null)
			return string.Empty;

		var prop = LinkedHero.Properties;
		var level = (int)DictionaryUtils.GetValueOrDefault(prop, "level", 0);
		string lvl = level <= 0 ? string.Empty : string.Format(" " + GlobalConstants.ShopStrings.LevelFormat, level.ToString());
		return lvl;
	}

	protected override void UpdateNameLevel(NameLevelBubble nameLevelBubbleScript)
	{
		if (nameLevelBubbleScript == null)
			return;

		var isLevelAvalaible = false;
		var level = 0;
		if (LinkedHero != null)
		{
			level = (int)DictionaryUtils.GetValueOrDefault(LinkedHero.Properties, "level", 0);
			isLevelAvalaible = level > 0;
		}

		// The name is localised by class id or code with the "shop_item_" prefix, and falls back
		// to the "Name" property when that comes back empty. A level of 0 is passed with
		// isLevelAvalaible false.
		var name = L10N.GetLocalizedL10NInfoClassIdOrCode(ClassId.ToString(), Code.ToString(), 
			"shop_item_");
		nameLevelBubbleScript.UpdateNameLevel(string.IsNullOrEmpty(name) ? 
			DictionaryUtils.GetValueOrDefault(Properties, "Name", string.Empty).ToString() : name, level, isLevelAvalaible);
	}

	protected override void DefaultSelectedSound()
	{
		if (Selected)
		{
			MapObjPlay3DSound(
				"buildings",
				"tap_heroplace");
		}
	}

	public override void Clear()
	{
		if (m_viewController != null)
		{
			m_viewController.SetupEffectType(HeroplaceEffectViewController.HeroplaceEffectStateEnum.DISABLE);
		}

		base.Clear();
	}

	protected override void AfterInstantiate()
	{
		base.AfterInstantiate();

		// Clearing the flag makes the next TryInitViewController look the controller up again on
		// the current GameObject.
		m_viewControllerInited = false;
	}

	/// <summary>
	/// Any state other than normal counts as not defending. Otherwise it defends unless the owner's
	/// map entry has a non-zero dont_defend.
	/// </summary>
	public bool IsDefendState()
	{
		if (!RealStateIsNormal())
		{
			return false;
		}

		var owner = ClassSingleton<LibModel>.get.our_world;

		if (MonoSingleton<App>.get.AppState == AppState.Visit)
		{
			owner = ClassSingleton<LibModel>.get.visit_world;
		}

		var defendActive = true;
		ClassSingleton<LibModel>.get.ExecuteOnWorld(owner, () =>
		{
			defendActive = ClassSingleton<LibModel>.get.Get("map", ObjectId.ToString(), "dont_defend") == 0;
		});

		return defendActive;
	}

	/// <summary>
	/// Takes two steps: it reads hero_id from this heroplace's map entry, then reads that hero's
	/// code from the heroes table, both in the owner world.
	/// </summary>
	public int GetHeroCode()
	{
		var owner = ClassSingleton<LibModel>.get.our_world;

		if (MonoSingleton<App>.get.AppState == AppState.Visit)
		{
			owner = ClassSingleton<LibModel>.get.visit_world;
		}

		var heroId = 0;
		ClassSingleton<LibModel>.get.ExecuteOnWorld(owner, () =>
		{
			heroId = ClassSingleton<LibModel>.get.Get("map", ObjectId.ToString(), "hero_id");
		});

		var heroCode = 0;
		ClassSingleton<LibModel>.get.ExecuteOnWorld(owner, () =>
		{
			heroCode = ClassSingleton<LibModel>.get.Get("heroes", heroId.ToString(), "code");
		});

		return heroCode;
	}

	/// <summary>
	/// Only WorkingProcessState counts here; BrokenState does not.
	/// </summary>
	public override bool SpecialIsBuildingOrUpgrade()
	{
		var curState = GetObjStateBasedOnState();
		return curState is WorkingProcessState;
	}

	/// <summary>
	/// True while broken (regenerating) or in a working process.
	/// </summary>
	public bool IsRegenOrUpgradeState()
	{
		var curState = GetObjStateBasedOnState();
		return curState is BrokenState || curState is WorkingProcessState;
	}

	public override void OnStateChanged()
	{
		if (LinkedHero != null)
		{
			SetHeroState();
		}

		base.OnStateChanged();
	}

	/// <summary>
	/// Acts only in builder or visit mode and only when LinkedHero is a Hero. When the heroplace is
	/// broken, working or not defending, the hero regenerates at the roaming position. Otherwise a
	/// hero that is neither stopped nor roaming is stopped, and a hero already in one of those
	/// states only gets its HP bubble refreshed.
	/// </summary>
	public void SetHeroState()
	{
		if (!MonoSingleton<App>.isInstantinated || !MonoSingleton<App>.get.BuilderOrVisit())
			return;

		var hero = LinkedHero as Hero;
		if (hero == null) return;
		var curState = GetObjStateBasedOnState();
		if (curState is BrokenState || curState is WorkingProcessState || !IsDefendState())
		{
			var position = GetPositionForRoaming();
			hero.SetRegenState(Int2.CreateFromFloat(position.x, position.z));
		}
		else if(!(hero.ObjState is BuilderSceneStoppedState) && !(hero.ObjState is RoamingState))
		{
			hero.SetBuilderStoppedState();
		}
		else
		{
			hero.UpdateHitpointsBubble(true);
		}

		HeroplaceHelperMapObject.SetVisualEffect(this, curState);
	}

	public override MapObjectType GetObjectType()
	{
		return MapObjectType.Heroplace;
	}

	internal override bool IgnoreResChangedSound()
	{
		return true;
	}

	internal override bool IgnoreBrokenStateSoundOnLeave()
	{
		return true;
	}

	public override bool ShowRadius()
	{
		return IsDefendState();
	}

	/// <summary>
	/// Returns 0 when no perk config is found or the property is missing.
	/// </summary>
	private int GetPerkAuraValue(string propertyName)
	{
		var dictValue = GetPerkConfigData();
		if (dictValue == null)
		{
			return 0;
		}

		int value = (int)DictionaryUtils.GetValueOrDefault(dictValue, propertyName, 0);

		return value;
	}

	private Dictionary<string, object> GetPerkConfigData()
	{
		return LibProcessor.GetConfigHeroPerkByCode(GetHeroPerkCode());
	}

	/// <summary>
	/// Returns 0 without a linked hero or without a perk_code property.
	/// </summary>
	public int GetHeroPerkCode()
	{
		if (LinkedHero == null)
		{
			return 0;
		}

		return (int)DictionaryUtils.GetValueOrDefault(LinkedHero.Properties, "perk_code", 0);
	}

	public int DefenceModeAuraRadius
	{
		get
		{
			return GetPerkAuraValue("DefenceModeAuraRadius");
		}
	}

	public int AuraDmgIncrease
	{
		get
		{
			return GetPerkAuraValue("AuraDmgIncrease");
		}
	}

	/// <summary>
	/// A squared radius lets callers compare squared distances; radius 4 gives 16.
	/// </summary>
	public int GetAuraRadiusSqr()
	{
		return DefenceModeAuraRadius * DefenceModeAuraRadius;
	}

	/// <summary>
	/// Runs only in builder or visit mode and only when IsCrius is true. It recomputes the bonus
	/// for every general map object in the city view.
	/// </summary>
	internal void SetupAuraForBuildings()
	{
		if (!MonoSingleton<App>.isInstantinated || !MonoSingleton<App>.get.BuilderOrVisit() ||
			!IsCrius())
			return;

		var buildingsMapView = MonoSingleton<App>.get.CityMapView;
		if (buildingsMapView == null)
			return;

		var auraRadiusSqr = GetAuraRadiusSqr();
		foreach (var obj in buildingsMapView.MapObjectsGeneral.Values)
		{
			UpdateAuraDmgIncreaseForObj(obj, auraRadiusSqr);
		}
	}

	/// <summary>
	/// Resets the bonus to 0 first, so objects outside the aura, or any object while not defending,
	/// lose an earlier bonus. Bombs and IsCrius objects never get it. One coordinate of the object
	/// inside the radius is enough, and the loop stops at the first match.
	/// </summary>
	internal void UpdateAuraDmgIncreaseForObj(MapObject obj, int auraRadiusSqr)
	{
		obj.AuraDmgIncreaseApplied(0);

		if (!IsDefendState())
			return;

		var attackerObject = obj as AttackerBattleMapObject;
		if (attackerObject == null || attackerObject.GetObjectType() == MapObjectType.Bomb ||
			attackerObject.IsCrius())
			return;

		var objCoords = attackerObject.GetObjectCoords();
		var objCoordsCount = objCoords.Count;
		for (var c = 0; c < objCoordsCount; c++)
		{
			var position = Position;
			if (position.GetDistanceSquared(objCoords[c]) <= auraRadiusSqr)
			{
				attackerObject.AuraDmgIncreaseApplied(AuraDmgIncrease);
				break;
			}
		}
	}

	private Vector3 GetPositionForRoaming()
	{
		return GetFixedPosition(Position, Width, Height);
	}

	/// <summary>
	/// In regen, upgrade or defend state, the entrance is the fixed position with no shift.
	/// </summary>
	public override Int2 GetEntrancePoint()
	{
		var position = GetFixedPosition(Position, Width, Height);
		// When idle, not regenerating and not defending, the entrance moves along z. For Height 3
		// the shift is 3/2 + 3%2 - 1 = 1.
		if (!IsRegenOrUpgradeState() && !IsDefendState())
			position.z += Height / 2 + Height % 2 - 1;

		return Int2.CreateFromFloat(position.x, position.z);
	}
}
