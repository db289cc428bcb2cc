/*
 * Builder-mode laboratory that shows a "Research" hint bubble when some unit can be upgraded.
 * CanResearch works out that answer once and keeps it until CanResearchActual is set back to
 * false. It gathers unit classes made buildable by the three train-unit workshop upgrades. It then
 * looks at each such unit listed in the lab's upgrade classes and checks that a next level exists,
 * that its cost is affordable and that the lab level is high enough. While upgrading, the progress
 * bubble shows the unit class being researched.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;

public class LaboratoryBuilderMapObject : BuilderMapObject
{
	/// <summary>
	/// While true, CanResearch returns the cached _canResearch; setting it to false forces a
	/// recompute on the next call.
	/// </summary>
	public bool CanResearchActual = false;
	private bool _canResearch = false;

	public override void UpdateHintBubble()
	{
		// The hint appears only in Builder state, when research is possible, the lab is not
		// selected, not building or working, and has a transform. Otherwise any existing bubble
		// goes back to the pool.
		if (CanResearch() && !Selected && !((ObjState) is BuildingProcessState) && !((ObjState) is WorkingProcessState) &&
			MonoSingleton<App>.get.AppState == AppState.Builder && ObjectTransform != null)
		{
			if (!RequestAndSetupHintBubble())
				return;

			var myScript = _hintBubble.GetComponent<HintBubble>();
			myScript.UpdateHint(GlobalConstants.BubblesStrings.Research, "upgrade_unit");
		}
		else if (_hintBubble != null)
		{
			ReturnHintBubbleToPool();
		}
	}

	private bool CanResearch()
	{
		if (CanResearchActual)
			return _canResearch;

		_canResearch = false;
		int levelLaboratory = (int)DictionaryUtils.GetValueOrDefault(
			Properties, GlobalConstants.AdvancedResearchStrings.LEVEL_CONFIG_KEY, 0);

		// Each train workshop's user upgrade value is a config item code. That item's
		// CanBuildClasses lists the unit class ids, as strings, that the workshop enables.
		int train1Level = ClassSingleton<LibModel>.get.Get(
			GlobalConstants.VarDataKeys.USER_KEY, DataApi.USER_UPGRADES,
			DataFactory.WORKSHOP_TRAIN_UNIT_1_CLASS_ID.ToString());
		var train1Config = LibProcessor.GetConfigItemByCode(train1Level);
		int train2Level = ClassSingleton<LibModel>.get.Get(
			GlobalConstants.VarDataKeys.USER_KEY, DataApi.USER_UPGRADES,
			DataFactory.WORKSHOP_TRAIN_UNIT_2_CLASS_ID.ToString());
		var train2Config = LibProcessor.GetConfigItemByCode(train2Level);
		int train3Level = ClassSingleton<LibModel>.get.Get(
			GlobalConstants.VarDataKeys.USER_KEY, DataApi.USER_UPGRADES,
			DataFactory.WORKSHOP_TRAIN_UNIT_3_CLASS_ID.ToString());
		var train3Config = LibProcessor.GetConfigItemByCode(train3Level);

		// Duplicates from several workshops do no harm, because only membership is tested.
		List<string> canBuildClasses = new List<string>();

		FillCanBuildClasses(train1Config, canBuildClasses);
		FillCanBuildClasses(train2Config, canBuildClasses);
		FillCanBuildClasses(train3Config, canBuildClasses);

		if (canBuildClasses.Count > 0)
		{
			foreach (var unit in AllUnits.GetAllUnits())
			{
				if (!canBuildClasses.Contains(unit.Value.ClassId.ToString()))
					continue;

				// The lab's own list of unit keys it may upgrade. A unit missing from it is
				// skipped.
				string[] upgradeClassesThis = DictionaryUtils.GetValueOrDefault(
					Properties, GlobalConstants.AdvancedResearchStrings.UPGRADE_CLASSES_CONFIG_KEY, null) as string[];

				if (upgradeClassesThis == null || Array.IndexOf(upgradeClassesThis, unit.Key) == -1)
					continue;

				var curLevel = 
					ClassSingleton<LibModel>.get.Get(GlobalConstants.VarDataKeys.USER_KEY, 
					DataApi.USER_UPGRADES, unit.Key);

				// A unit with no recorded upgrade uses ClassId + 1 as its current level code;
				// class 1200 gives 1201.
				if (curLevel == 0)
					curLevel = unit.Value.ClassId + 1;

				var curConfigUpgrade = LibProcessor.GetConfigUnitByCode(curLevel);

				var nextLevel =
					(int)DictionaryUtils.GetValueOrDefault(curConfigUpgrade, 
					GlobalConstants.AdvancedResearchStrings.UPGRADE_TO_CONFIG_KEY, 0);
				if (nextLevel == 0)
					continue;
				var nextConfigUpgrade = LibProcessor.GetConfigUnitByCode(nextLevel);
				if (nextConfigUpgrade == null)
					continue;

				// Cost and resource are read from the current level's config, while the required
				// lab level comes from the next level's config.
				int nextCost = (int)DictionaryUtils.GetValueOrDefault(curConfigUpgrade,
					GlobalConstants.AdvancedResearchStrings.UPGRADE_COST_CONFIG_KEY, 0);
				ResourceType nextResource = ResourceType.none;
				EnumUtils.TryParse(DictionaryUtils.GetValueOrDefault(curConfigUpgrade,
					GlobalConstants.AdvancedResearchStrings.UPGRADE_RESOURCE_CONFIG_KEY, nextResource).ToString(), out nextResource);
				int laboratoryLvlReq = (int)DictionaryUtils.GetValueOrDefault(nextConfigUpgrade,
					"ResearchLevel", 0);

				// For example, a cost of 500 in a resource the user holds 600 of, with a lab at
				// level 3 and a required level of 2, counts as researchable. A resource of none or
				// a cost of 0 never does.
				if (nextResource != ResourceType.none && nextCost > 0 &&
					ClassSingleton<LibModel>.get.Get(GlobalConstants.VarDataKeys.USER_KEY,
					GlobalConstants.VarDataKeys.RESOURCES_COLLECTION, nextResource.ToString()) >= nextCost &&
					laboratoryLvlReq <= levelLaboratory)
				{
					_canResearch = true;
					break;
				}
			}
		}

		// Marks the result as fresh, so later calls skip the scan.
		CanResearchActual = true;

		return _canResearch;
	}

	private void FillCanBuildClasses(Dictionary<string, object> factoryConfig, List<string> canBuildClasses)
	{
		if (factoryConfig != null)
		{
			string[] canBuildClassesArray = DictionaryUtils.GetValueOrDefault(factoryConfig, 
				"CanBuildClasses", null) as string[];

			if (canBuildClassesArray != null)
				canBuildClasses.AddRange(canBuildClassesArray);
		}
	}

	/// <summary>
	/// Returns the "level" of the config item matching the user's upgrade code for that factory
	/// class, or 0 when no config is found.
	/// </summary>
	private int GetMaxFactoryLevel(string factoryClass)
	{
		var factoryLevel = ClassSingleton<LibModel>.get.Get("user", "upgrades", factoryClass);

		var curConfigUpgrade = LibProcessor.GetConfigItemByCode(factoryLevel);
		var maxLevel = 0;
		if (curConfigUpgrade != null)
		{
			maxLevel = (int)DictionaryUtils.GetValueOrDefault(curConfigUpgrade, "level", 0);
		}

		return maxLevel;
	}

	protected override ResourceType GetConsumingResourceInWorkingState()
	{
		return GetConsumingResourceByUnitByParamName("upgrade_class");
	}

	/// <summary>
	/// In WorkingProcessState, the icon is changed only when the upgrade_class code differs from
	/// the last one shown. The code is read only when Classes contains "laboratory". In any other
	/// state the icon is switched off and the tracker reset to -1, so the next working state sets
	/// the icon again.
	/// </summary>
	protected override void SetupIconForProgress()
	{
		ProgressBubble progressBubbleComp = _progressBubble.GetComponent<ProgressBubble>();

		if (progressBubbleComp == null)
			return;
				
		if ((ObjState) is WorkingProcessState)
		{
			var curBuildCode = -1;
			if (Array.IndexOf(Classes, "laboratory") != -1)
			{
				curBuildCode = ClassSingleton<LibModel>.get.Get("map", ObjectId.ToString(), "upgrade_class");
			}
			if (curBuildCode != -1 && _lastIconClassForProgress != curBuildCode)
			{
				progressBubbleComp.SetupIcon(curBuildCode);
			}
			_lastIconClassForProgress = curBuildCode;
		}
		else
		{
			_lastIconClassForProgress = -1;
			progressBubbleComp.SwitchOffIcon();
		}
	}
}
