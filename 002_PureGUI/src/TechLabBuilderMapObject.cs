/*
 * Reads the statue count, the current statue and its buff, each from the world that matches the
 * app state. While in WorkingProcessState it colours the child TechLabViewController by the
 * current statue's type, and it shows create or deploy hints. Whether any statue can be built is
 * cached in _canBuildValue. It is recomputed only after _canBuildDirty is set by OnStateChanged or
 * ResetCanBuildValue. A previewing Statue reads its buff code and value from this class.
 */
using System;
using System.Collections.Generic;

public class TechLabBuilderMapObject : BuilderMapObject
{
	/// <summary>
	/// This starts dirty so the first CanBuildStatue call computes the value.
	/// </summary>
	private bool _canBuildDirty = true;

	private bool _canBuildValue;

	public static int GetStatuesCount()
	{
		if (MonoSingleton<App>.get.AppState == AppState.Visit)
		{
			return ClassSingleton<LibModel>.get.GetFromVisitWorldNoDry("user", "resources", "statues");
		}
		if (MonoSingleton<App>.get.BattleOrReplay())
		{
			return ClassSingleton<LibModel>.get.GetFromOpponentWorldNoDry("user", "resources", "statues");
		}
		return ClassSingleton<LibModel>.get.Get("user", "resources", "statues");
	}

	public int GetMaxStatues()
	{
		return (int)DictionaryUtils.GetValueOrDefault(Properties, "MaxStatues", 0);
	}

	public StatueItemData GetCurrentStatue()
	{
		// Visit reads the visit world, battle or replay reads the opponent world, and anything
		// else reads map "statue" through Get.
		int num = ((MonoSingleton<App>.get.AppState != AppState.Visit) ? ((!MonoSingleton<App>.get.BattleOrReplay()) ? ClassSingleton<LibModel>.get.Get("map", ObjectId.ToString(), "statue") : ClassSingleton<LibModel>.get.GetFromOpponentWorldNoDry("map", ObjectId.ToString(), "statue")) : ClassSingleton<LibModel>.get.GetFromVisitWorldNoDry("map", ObjectId.ToString(), "statue"));
		StatueItemData statueDataByCode = AllStatues.GetStatueDataByCode(num);
		int buffCode = GetBuffCode();
		int buffValue = GetBuffValue();
		if (LibProcessor.GetConfigItemByCode(buffCode) != null)
		{
			statueDataByCode.BuffText = Statue.GetBuffText(buffCode, buffValue);
			statueDataByCode.ShortBuffText = Statue.GetShortBuffText(buffCode, buffValue);
			statueDataByCode.BuffCode = buffCode;
			statueDataByCode.BuffValue = buffValue;
		}
		return statueDataByCode;
	}

	public int GetBuffValue()
	{
		// The keys here are "statue_buff_value" and "statue_buff_code", not the "buff_value" and
		// "buff_type_code" keys that Statue reads.
		if (MonoSingleton<App>.isInstantinated && MonoSingleton<App>.get.BattleOrReplay())
		{
			return ClassSingleton<LibModel>.get.GetFromOpponentWorldNoDry("map", ObjectId.ToString(), "statue_buff_value");
		}
		return ClassSingleton<LibModel>.get.Get("map", ObjectId.ToString(), "statue_buff_value");
	}

	public int GetBuffCode()
	{
		if (MonoSingleton<App>.isInstantinated && MonoSingleton<App>.get.BattleOrReplay())
		{
			return ClassSingleton<LibModel>.get.GetFromOpponentWorldNoDry("map", ObjectId.ToString(), "statue_buff_code");
		}
		return ClassSingleton<LibModel>.get.Get("map", ObjectId.ToString(), "statue_buff_code");
	}

	public override void OnStateChanged()
	{
		// Any state change invalidates the cached build check.
		_canBuildDirty = true;
		base.OnStateChanged();
	}

	protected override void GameObjectChanged()
	{
		base.GameObjectChanged();
		UpdateControllerState();
	}

	public override void EnableCurrentStateEffects()
	{
		base.EnableCurrentStateEffects();
		UpdateControllerState();
	}

	private void UpdateControllerState()
	{
		// While working, the controller takes the current statue's type. If there is no statue
		// data, the controller is left unchanged. In any other state it is set to None.
		if (base.ObjState is WorkingProcessState)
		{
			StatueItemData currentStatue = GetCurrentStatue();
			if (currentStatue != null)
			{
				SetTechLabControllerState(currentStatue.Type);
			}
		}
		else
		{
			SetTechLabControllerState(StatueType.None);
		}
	}

	public override void DisableCurrentStateEffects()
	{
		base.DisableCurrentStateEffects();
		// The controller is reset to None only when in WorkingProcessState. In other states it is
		// left as it is.
		if (base.ObjState is WorkingProcessState)
		{
			SetTechLabControllerState(StatueType.None);
		}
	}

	private void SetTechLabControllerState(StatueType type)
	{
		if (!(GameObject == null))
		{
			TechLabViewController componentInChildren = GameObject.GetComponentInChildren<TechLabViewController>();
			if (componentInChildren != null)
			{
				componentInChildren.SetColorAndWorkingByCrystalType(type);
			}
		}
	}

	public override void UpdateHintBubble()
	{
		// The bubble shows only when all of these hold: the tutorial is done, the object is
		// neither building nor working, it is either in FullState or is normal with a buildable
		// statue, it is not selected, the app is in Builder mode, and the transform exists.
		// Otherwise any existing bubble is returned to the pool.
		if (ClassSingleton<LibModel>.get.TutorialCompleted() && !(base.ObjState is BuildingProcessState) && !(base.ObjState is WorkingProcessState) && ((base.ObjState is FullState) || (ObjStateIsNormal() && CanBuildStatue())) && !Selected && MonoSingleton<App>.get.AppState == AppState.Builder && base.ObjectTransform != null)
		{
			if (!RequestAndSetupHintBubble())
			{
				return;
			}
			HintBubble component = _hintBubble.GetComponent<HintBubble>();
			// FullState shows the Deploy text and every other case shows Create. Both pass
			// "create" as the second argument.
			if (base.ObjState is FullState)
			{
				component.UpdateHint(GlobalConstants.BubblesStrings.Deploy, "create");
			}
			else
			{
				component.UpdateHint(GlobalConstants.BubblesStrings.Create, "create");
			}
		}
		else if (_hintBubble != null)
		{
			ReturnHintBubbleToPool();
		}
	}

	private bool CanBuildStatue()
	{
		if (!_canBuildDirty)
		{
			return _canBuildValue;
		}
		_canBuildDirty = false;
		Dictionary<StatueType, List<StatueItemData>> allStatues = AllStatues.GetAllStatues(this);
		if (allStatues.Count > 0)
		{
			foreach (KeyValuePair<StatueType, List<StatueItemData>> item in allStatues)
			{
				// The result is true as soon as any group holds an unlocked statue. An empty
				// dictionary or all-locked statues give false, and the result is cached until
				// marked dirty again.
				if (item.Value.Find((StatueItemData s) => !s.Locked) != null)
				{
					_canBuildValue = true;
					return _canBuildValue;
				}
			}
		}
		_canBuildValue = false;
		return _canBuildValue;
	}

	public void ResetCanBuildValue()
	{
		_canBuildDirty = true;
	}
}
