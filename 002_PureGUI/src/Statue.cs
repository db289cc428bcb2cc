/*
 * Shows a placed statue's buff. The buff code and value come from the tech lab when previewing,
 * from the opponent world in battle or replay, and from the player's own map data otherwise. It
 * builds localized long and short buff texts and puts the short text on the name bubble in place
 * of a level. A StatueViewController is looked up lazily. It is set working on state change and
 * lift down, and idle on lift up. The cached lookup is cleared on instantiate and in
 * ResetViewController, so it is found again for a new GameObject.
 */
using System.Collections.Generic;
using UnityEngine;

public class Statue : BuilderMapObject
{
	/// <summary>
	/// This is set once a lookup has been tried, even if no component was found. A missing
	/// controller is therefore not searched for again until the flag is reset.
	/// </summary>
	private bool m_viewControllerInited;

	private StatueViewController m_viewController;

	private void TryInitViewController()
	{
		if (!m_viewControllerInited)
		{
			m_viewControllerInited = true;
			if (GameObject != null)
			{
				m_viewController = GameObject.GetComponent<StatueViewController>();
			}
		}
	}

	protected override void ResetViewController()
	{
		m_viewControllerInited = false;
		m_viewController = null;
	}

	protected override void AfterInstantiate()
	{
		base.AfterInstantiate();
		m_viewControllerInited = false;
	}

	public static string GetBuffText(int buffCode, int buffValue)
	{
		// The name comes from localization keyed by the buff code with the "shop_item_" prefix.
		// The short variant uses "shop_item_short_". The name and the value then fill the counter
		// format.
		return string.Format(GlobalConstants.FormTechLabConstants.BuffDescriptionCounterText, L10N.GetLocalizedL10NInfoClassIdOrCode(string.Empty, buffCode.ToString(), "shop_item_"), buffValue);
	}

	public static string GetShortBuffText(int buffCode, int buffValue)
	{
		return string.Format(GlobalConstants.FormTechLabConstants.BuffDescriptionCounterText, L10N.GetLocalizedL10NInfoClassIdOrCode(string.Empty, buffCode.ToString(), "shop_item_short_"), buffValue);
	}

	public override MapObjectType GetObjectType()
	{
		return MapObjectType.Statue;
	}

	public override string GetStringLevel()
	{
		// Statues report an empty level string.
		return string.Empty;
	}

	public override void Clear()
	{
		// The boost is unregistered before the base clear runs.
		UnregisterBoost();
		base.Clear();
	}

	protected override void UpdateNameLevel(NameLevelBubble nameLevelBubbleScript)
	{
		if (!(nameLevelBubbleScript == null))
		{
			StatueItemData currentStatue = GetCurrentStatue();
			// The base name and level are used when there is no statue data or no short buff text.
			if (currentStatue == null || string.IsNullOrEmpty(currentStatue.ShortBuffText))
			{
				base.UpdateNameLevel(nameLevelBubbleScript);
			}
			else
			{
				nameLevelBubbleScript.UpdateNameLevel(currentStatue.ShortBuffText, 0, showLevel: false);
			}
		}
	}

	public StatueItemData GetCurrentStatue()
	{
		// Buff fields are written into the object returned by AllStatues only when the buff code
		// matches a config item. Otherwise it is returned without those fields filled.
		StatueItemData statueDataByCode = AllStatues.GetStatueDataByCode(Code);
		int buffCode = GetBuffCode();
		int buffValue = GetBuffValue();
		if (LibProcessor.GetConfigItemByCode(buffCode) != null)
		{
			statueDataByCode.BuffText = GetBuffText(buffCode, buffValue);
			statueDataByCode.ShortBuffText = GetShortBuffText(buffCode, buffValue);
			statueDataByCode.BuffCode = buffCode;
			statueDataByCode.BuffValue = buffValue;
		}
		return statueDataByCode;
	}

	public int GetBuffValue()
	{
		// A preview statue takes its value from the city map's tech lab instead of from map data.
		if (_preview && MonoSingleton<App>.isInstantinated && MonoSingleton<App>.get.CityMapView != null)
		{
			TechLabBuilderMapObject techLabBuilderMapObject = MonoSingleton<App>.get.CityMapView.TechLab as TechLabBuilderMapObject;
			if (techLabBuilderMapObject != null)
			{
				return techLabBuilderMapObject.GetBuffValue();
			}
		}
		// Battle and replay read the opponent world. Every other case reads map "buff_value"
		// through Get.
		if (MonoSingleton<App>.isInstantinated && MonoSingleton<App>.get.BattleOrReplay())
		{
			return ClassSingleton<LibModel>.get.GetFromOpponentWorldNoDry("map", ObjectId.ToString(), "buff_value");
		}
		return ClassSingleton<LibModel>.get.Get("map", ObjectId.ToString(), "buff_value");
	}

	public int GetBuffCode()
	{
		if (_preview && MonoSingleton<App>.isInstantinated && MonoSingleton<App>.get.CityMapView != null)
		{
			TechLabBuilderMapObject techLabBuilderMapObject = MonoSingleton<App>.get.CityMapView.TechLab as TechLabBuilderMapObject;
			if (techLabBuilderMapObject != null)
			{
				return techLabBuilderMapObject.GetBuffCode();
			}
		}
		if (MonoSingleton<App>.isInstantinated && MonoSingleton<App>.get.BattleOrReplay())
		{
			return ClassSingleton<LibModel>.get.GetFromOpponentWorldNoDry("map", ObjectId.ToString(), "buff_type_code");
		}
		return ClassSingleton<LibModel>.get.Get("map", ObjectId.ToString(), "buff_type_code");
	}

	public override int BoostTill
	{
		get
		{
			int boosted = 0;
			bool isVisit = false;
			Dictionary<string, object> world = ClassSingleton<LibModel>.get.world;
			// Visit selects visit_world, but the battle or replay check comes second and overrides
			// it with opponent. ExecuteOnWorld runs the "boosted" read against the chosen world.
			if (MonoSingleton<App>.get.AppState == AppState.Visit)
			{
				world = ClassSingleton<LibModel>.get.visit_world;
				isVisit = true;
			}
			if (MonoSingleton<App>.get.BattleOrReplay())
			{
				world = ClassSingleton<LibModel>.get.opponent;
			}
			ClassSingleton<LibModel>.get.ExecuteOnWorld(world, delegate
			{
				boosted = ClassSingleton<LibModel>.get.Get("map", ObjectId.ToString(), "boosted");
			});
			// In Visit, the raw boosted value is returned. Otherwise the result is the seconds
			// left, At minus server time. A boosted value of 0 or less gives 0.
			if (boosted > 0)
			{
				if (isVisit)
				{
					return boosted;
				}
				return At - MonoSingleton<SyncQueue>.get.serverTimeSec;
			}
			return 0;
		}
	}

	public override void OnStateChanged()
	{
		base.OnStateChanged();
		// With no state there is nothing to show, so the view controller is not touched.
		if (base.ObjState == null)
		{
			return;
		}
		TryInitViewController();
		if (!(m_viewController == null))
		{
			m_viewController.IsWorking = true;
		}
	}

	protected override void OnLiftUp()
	{
		base.OnLiftUp();
		TryInitViewController();
		if (!(m_viewController == null))
		{
			m_viewController.IsWorking = false;
		}
	}

	protected override void OnLiftDown()
	{
		base.OnLiftDown();
		TryInitViewController();
		if (!(m_viewController == null))
		{
			m_viewController.IsWorking = true;
		}
	}
}
