/*
 * Builds a battle comparison test from battle records stored as a JSON resource, with one
 * TestAction per record, all grouped under a single TestBase. BattleSimulation drives a comparison
 * in a fixed order. It loads the record's worlds into the LibModel singleton, runs a dry battle
 * with no damage, and replays the recorded damage hit by hit into the intermediate results. It
 * then runs a normal battle with the final damage and compares both sets of numbers in a
 * BattleTestResult. BattleTestResult also keeps a static log of earned resources per object.
 * DeployedUnitTest keeps a static timeline of unit deployments sorted by time, which callers drain
 * as time advances.
 */
using Pathfinding.Serialization.JsonFx;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BattleResultsCompareTestsPack : TestsPackBase
{
	public BattleResultsCompareTestsPack(Tester tester)
		: base(tester)
	{
	}

	/// <summary>
	/// Registers the single comparison test under its name, then sets Initialized so the tester can
	/// continue once the coroutine yields.
	/// </summary>
	public override IEnumerator InitTestsRoutine()
	{
		Tests.Add("Battle Result Compare Test", TestBattles());
		Initialized = true;
		yield return null;
	}

	private TestBase TestBattles()
	{
		//Create test for battle result comparison
		var battles = ReadBattlesInfoAndGenerateTestActions();
		TestBase testSnapShot = new TestBase("Battle Result Compare Test", battles.ToArray());

		return testSnapShot;
	}


	/// <summary>
	/// Reads the battles info and generate test actions.
	/// </summary>
	/// <returns>The battles info and generate test actions.</returns>
	public List<TestAction> ReadBattlesInfoAndGenerateTestActions()
	{
		// Resources.Load returns null when the asset is missing, so ToString throws here; the text
		// is deserialized into BattlesTest with JsonFx.
		var fileContent = Resources.Load("Tests/battle/battleDefeat").ToString();
		BattlesTest battles = (BattlesTest)JsonReader.Deserialize(fileContent, 0, typeof(BattlesTest));
		List<TestAction> ret = new List<TestAction>();
		TestAction action;
		int i = 0;
		foreach (BattleTest battle in battles.Battles)
		{
			// Actions are named battle_0, battle_1, … in list order, and each one carries its
			// BattleTest record as its trailing argument.
			action = new TestAction("battle_" + i.ToString(), 0, 0, BattleAction, true, null, battle);
			ret.Add(action);
			i++;
		}
		return ret;
	}

	private TestResult BattleAction(params object[] list)
	{
		// Clears the shared static log, logs the message through zalleZo at debug or warning level
		// depending on the flag, and returns a TestResult carrying that flag.
		BattleTestResult.Log.Clear();
		string actionResultData = string.Empty;
		bool battleTestResult = false;

		if (battleTestResult)
		{
			zalleZo.Debug(this, "Battle result: \n" + actionResultData + "\n\n");
		}
		else
		{
			zalleZo.Warn(this, "Test error: \n" + actionResultData + "\n\n");
		}

		return new TestResult(true, battleTestResult);
	}

	/// <summary>
	/// Process battle and compare earned resources with test data
	/// </summary>
	/// <param name="result">Error text or Battle result</param>
	/// <param name="battleTest">Test data</param>
	/// <param name="battleTestResult">Results of comparing Earned resources with test data</param>
	private bool BattleSimulation(ref string result, BattleTest battleTest, ref bool battleTestResult)
	{
		// LibModel's opponent, world and battle_trophies must be set before either run: the dry
		// run reads resources from LibModel.world, and the replay reads buildings from
		// LibModel.opponent.
		try
		{
			battleTestResult = false;
			result = string.Empty;
			ClassSingleton<LibModel>.get.opponent = battleTest.Opponent;
			ClassSingleton<LibModel>.get.world = battleTest.Attaker;
			ClassSingleton<LibModel>.get.battle_trophies = ConverDictionaryToStringKeyIntValue(battleTest.BattleTrophies);
			Dictionary<string, object> battleResult = battleTest.BattleResult;
			// The record must hold opponent_uid, opponent_world_id, opponent_world_created_at and
			// damage_done; a missing key or unparsable value throws and ends in the catch below.
			string opponentUid = battleResult["opponent_uid"].ToString();
			int opponentWorldId = int.Parse(battleResult["opponent_world_id"].ToString());
			double opponentWorldCreatedAt = double.Parse(battleResult["opponent_world_created_at"].ToString());

			IntermediateBattleResults intermediateBattleResults = null;
			// Each step returns false with result holding its error text, which stops the
			// remaining steps.
			if (!RunBattleFirstTimeInDryModeWithEmptyDamageDoneAndGetIntermediateBattleResults(opponentUid, opponentWorldId, opponentWorldCreatedAt, ref intermediateBattleResults, ref result))
			{
				return false;
			}
			Dictionary<string, int> battleDamageDone = ConverDictionaryToStringKeyIntValue((Dictionary<string, object>)(battleResult["damage_done"]));
			if (!SimulateBattleInIntermediateMode(battleDamageDone, intermediateBattleResults, ref result))
			{
				return false;
			}
			BattleAction action = null;
			if (!RunBattleInNormalModeWithFinalDamageDone(opponentUid, opponentWorldId, opponentWorldCreatedAt, battleDamageDone, ref action, ref result))
			{
				return false;
			}

			// Intermediate values come from the dry run plus replay, and the rest from the normal
			// run; the constructor derives one equality flag per pair.
			var goodCalcBattleResults = new BattleTestResult(
				opponentUid, opponentWorldId,
				intermediateBattleResults.minerals_available, intermediateBattleResults.minerals_earned,
				intermediateBattleResults.uranium_available, intermediateBattleResults.uranium_earned,
				intermediateBattleResults.stars, intermediateBattleResults.damage_percent,
				action.MineralsAvailable, action.MineralsEarned,
				action.UraniumAvailable, action.UraniumEarned,
				action.Stars, action.DamagePercent);

			// On success result holds the JSON of the comparison, and battleTestResult is true
			// only when all six pairs match.
			result = JsonWriter.Serialize(goodCalcBattleResults);
			battleTestResult = goodCalcBattleResults.SuccessResult();
			return true;
		}
		catch (Exception e)
		{
			result = "Unknown error: " + e.ToString();
			return false;
		}
	}

	/// <summary>
	/// Runs the battle first time in dry mode.
	/// </summary>
	/// <returns><c>true</c>, if battle first time in dry mode  was run, <c>false</c> otherwise.</returns>
	/// <param name="intermediateBattleResults">Intermediate battle results</param>
	/// <param name="result">Result text</param>
	private bool RunBattleFirstTimeInDryModeWithEmptyDamageDoneAndGetIntermediateBattleResults(string opponentUid, int opponentWorldId, double opponentWorldCreatedAt,
		ref IntermediateBattleResults intermediateBattleResults, ref string result)
	{
		// The dry run starts with an empty damage dictionary and passes true as Execute's first
		// flag, where the normal run passes false.
		BattleAction action = new BattleAction(opponentUid, opponentWorldId, opponentWorldCreatedAt, new Dictionary<string, int>(), null, null, null, null, null, null, -1, null, true,
			MonoSingleton<SyncQueue>.get.serverTimeSec, null, null, true, 0L, false, null, false, 0, true, 0, 0, false, false);
		string error = action.Execute(true, false, true, true);
		// This cast chain runs before the error check, so a world without user.resources throws
		// even when Execute reported an error.
		Dictionary<string, object> user_resources = (Dictionary<string, object>)((Dictionary<string, object>)ClassSingleton<LibModel>.get.world["user"])["resources"];

		if (string.IsNullOrEmpty(error))
		{
			// A resource key that is absent counts as 0; for example, resources {minerals: "500"}
			// gives minerals 500, uranium 0 and gold_ore 0.
			int minerals_available = 0;
			int uranium_available = 0;
			int gold_ore_available = 0;

			//get resources from world
			if (user_resources.ContainsKey("minerals"))
				minerals_available = int.Parse(user_resources["minerals"].ToString());

			if (user_resources.ContainsKey("uranium"))
				uranium_available = int.Parse(user_resources["uranium"].ToString());

			if (user_resources.ContainsKey("gold_ore"))
				gold_ore_available = int.Parse(user_resources["gold_ore"].ToString());


			//Setup Intermediate Battle Results
			intermediateBattleResults = new IntermediateBattleResults(action.Parameters,
				minerals_available,
				uranium_available,
				gold_ore_available);

			intermediateBattleResults.intermediate_bt_run_parameters = action.Parameters;
		}
		else
		{
			result = error;
			return false;
		}
		return true;
	}

	/// <summary>
	/// Simulates the battle in intermediate mode.
	/// </summary>
	/// <returns><c>true</c>, if battle in intermediate mode was simulated, <c>false</c> otherwise.</returns>
	/// <param name="battleDamageDone">Battle damage done.</param>
	/// <param name="intermediateBattleResults">Intermediate battle results.</param>
	/// <param name="result">Result.</param>
	private bool SimulateBattleInIntermediateMode(
		Dictionary<string, int> battleDamageDone,
		IntermediateBattleResults intermediateBattleResults, ref string result)
	{
		// The replay needs LibModel.opponent to contain "map", whose keys are the building ids
		// used in damage_done.
		Dictionary<string, object> opponent_map = (Dictionary<string, object>)ClassSingleton<LibModel>.get.opponent["map"];
		Dictionary<string, object> opponentBuilding;
		int buildingCode = -1;
		int hitpoints;
		Dictionary<string, object> buildingConfig;

		//calculate possible amount of mineral and/or gold.
		foreach (KeyValuePair<string, int> damage_done in battleDamageDone)
		{
			// Any damaged key with no building in the opponent map stops the replay with an error
			// naming that key.
			opponentBuilding = (Dictionary<string, object>)DictionaryUtils.GetValueOrDefault(opponent_map, damage_done.Key, null);

			if (opponentBuilding == null)
			{
				result = "Not found map object by key at opponents world with. Key: " + damage_done.Key;
				return false;
			}

			buildingCode = int.Parse(opponentBuilding["code"].ToString());
			buildingConfig = LibProcessor.GetConfigItemByCode(buildingCode);
			// Max hitpoints come from the building's config item, found by its code.
			hitpoints = int.Parse(buildingConfig["Hitpoints"].ToString());

			int oldHitpoints = 0;
			// The multiplier stays 1, so each step lowers the remaining hitpoints by exactly one.
			int damageMultiplier = 1;

			// One update per damage point: with Hitpoints 100 and damage 3 the calls receive 99,
			// 98 and 97; zero damage makes no call. The key must also parse as an int.
			for (int i = 0; i < damage_done.Value; i++)
			{
				oldHitpoints += damageMultiplier;

				//Update battle results accordingly to damage ONE done to building
				intermediateBattleResults.UpdateResourcesForBuildingForDamage(int.Parse(damage_done.Key), hitpoints - oldHitpoints);
			}
		}

		return true;
	}

	/// <summary>
	/// Runs the battle in normal mode with final damage done.
	/// </summary>
	/// <returns><c>true</c>, if battle in normal mode with final damage done was run, <c>false</c> otherwise.</returns>
	/// <param name="battleDamageDone">Battle damage done.</param>
	/// <param name="result">Result.</param>
	private bool RunBattleInNormalModeWithFinalDamageDone(
		string opponentUid, int opponentWorldId, double opponentWorldCreatedAt,
		Dictionary<string, int> battleDamageDone, ref BattleAction action, ref string result)
	{
		// Runs the real battle with the recorded final damage; on success, action holds the values
		// that BattleSimulation compares.
		action = new BattleAction(opponentUid, opponentWorldId, opponentWorldCreatedAt, battleDamageDone, null, null, null, null, null, null, -1, null, false,
			MonoSingleton<SyncQueue>.get.serverTimeSec, null, null, false, 0L, false, null, false, 0, true, 0, 0, false, false);
		string error = action.Execute(false, false, true, true);
		// Queued requests are processed before the error check, so they run even when Execute
		// returned an error.
		ClassSingleton<LibProcessor>.get.ProcessRequests(false);

		if (!string.IsNullOrEmpty(error))
		{
			result = "Battle Action Error: " + error;
			return false;
		}
		return true;
	}

	/// <summary>
	/// Convers the dictionary to string key int value.
	/// </summary>
	/// <returns>The dictionary to string key int value.</returns>
	/// <param name="dic">Dic.</param>
	public static Dictionary<string, int> ConverDictionaryToStringKeyIntValue(Dictionary<string, object> dic)
	{
		// Values are parsed from their ToString text, so non-integer text throws FormatException.
		// The first null value stops the loop, which drops the entries that follow it in
		// enumeration order.
		Dictionary<string, int> ret = new Dictionary<string, int>();
		foreach (var x in dic)
		{
			if (x.Value == null)
				break;
			ret.Add(x.Key, int.Parse(x.Value.ToString()));
		}
		return ret;
	}
}

/// <summary>
/// Holds paired intermediate and normal-mode battle numbers with their equality flags; it is
/// serialized as the test's JSON report.
/// </summary>
public class BattleTestResult
{
	public string OpponentUid;
	public int OpponentWorldId;
	public bool MineralsAvailableEquals;
	public bool MineralsEarnedEquals;
	public bool UraniumAvailableEquals;
	public bool UraniumEarnedEquals;
	public bool StarsEquals;
	public bool DamageEquals;
	public int MineralsAvailable_Intermediate;
	public int MineralsAvailable;
	public int MineralsEarned_Intermediate;
	public int MineralsEarned;
	public int UraniumAvailable_Intermediate;
	public int UraniumAvailable;
	public int UraniumEarned_Intermediate;
	public int UraniumEarned;
	public int Stars_Intermediate;
	public int Stars;
	public int DamagePercents_Intermediate;
	public int DamagePercents;

	/// <summary>
	/// Used only by LogInfo; all numbers start at 0 and all flags at false.
	/// </summary>
	private BattleTestResult()
	{
	}

	public BattleTestResult(string OpponentUid, int OpponentWorldId,
		int MineralsAvailable_Intermediate, int MineralsEarned_Intermediate,
		int UraniumAvailable_Intermediate, int UraniumEarned_Intermediate,
		int Stars_Intermediate,
		int DamagePercents_Intermediate,
		int MineralsAvailable, int MineralsEarned,
		int UraniumAvailable, int UraniumEarned,
		int Stars,
		int DamagePercents)
	{
		this.OpponentUid = OpponentUid;
		this.OpponentWorldId = OpponentWorldId;

		this.MineralsAvailable_Intermediate = MineralsAvailable_Intermediate;
		this.MineralsEarned_Intermediate = MineralsEarned_Intermediate;
		this.UraniumAvailable_Intermediate = UraniumAvailable_Intermediate;
		this.UraniumEarned_Intermediate = UraniumEarned_Intermediate;
		this.Stars_Intermediate = Stars_Intermediate;
		this.DamagePercents_Intermediate = DamagePercents_Intermediate;
		this.MineralsAvailable = MineralsAvailable;
		this.MineralsEarned = MineralsEarned;
		this.UraniumAvailable = UraniumAvailable;
		this.UraniumEarned = UraniumEarned;
		this.Stars = Stars;
		this.DamagePercents = DamagePercents;

		// The flags are fixed at construction, so later writes to the value fields do not update
		// them.
		this.MineralsAvailableEquals = MineralsAvailable_Intermediate == MineralsAvailable;
		this.MineralsEarnedEquals = MineralsEarned_Intermediate == MineralsEarned;
		this.UraniumAvailableEquals = UraniumAvailable_Intermediate == UraniumAvailable;
		this.UraniumEarnedEquals = UraniumEarned_Intermediate == UraniumEarned;
		this.StarsEquals = Stars_Intermediate == Stars;
		this.DamageEquals = DamagePercents_Intermediate == DamagePercents;
	}

	/// <summary>
	/// Shared by all instances and keyed by object id; BattleAction clears it.
	/// </summary>
	static public Dictionary<int, BattleTestResult> Log = new Dictionary<int, BattleTestResult>();

	public override string ToString()
	{
		// Returns only "True" or "False", based on the earned-resource comparison, not the full
		// data.
		return this.AreEarnedResourcesEquals.ToString();
	}

	/// <summary>
	/// Finds or creates the entry for objId. normalMode picks the plain or the _Intermediate
	/// fields, and only positive amounts overwrite. Example: LogInfo(7, 40, 0, true) followed by
	/// LogInfo(7, 0, 5, true) leaves MineralsEarned 40 and UraniumEarned 5.
	/// </summary>
	static public void LogInfo(int objId, int mineralsEarned, int uraniumEarned, bool normalMode)
	{
		BattleTestResult btr;
		if (Log.ContainsKey(objId))
		{
			btr = Log[objId];
		}
		else
		{
			btr = new BattleTestResult();
			Log.Add(objId, btr);
		}

		if (normalMode)
		{
			if (mineralsEarned > 0)
				btr.MineralsEarned = mineralsEarned;
			if (uraniumEarned > 0)
				btr.UraniumEarned = uraniumEarned;
		}
		else
		{
			if (mineralsEarned > 0)
				btr.MineralsEarned_Intermediate = mineralsEarned;
			if (uraniumEarned > 0)
				btr.UraniumEarned_Intermediate = uraniumEarned;
		}
	}

	/// <summary>
	/// Compares the live earned values directly rather than the flags, so it also works for log
	/// entries made by the private constructor.
	/// </summary>
	public bool AreEarnedResourcesEquals
	{
		get
		{
			return MineralsEarned == MineralsEarned_Intermediate && UraniumEarned == UraniumEarned_Intermediate;
		}
	}

	public bool SuccessResult()
	{
		// Reads the six construction-time flags; an entry from the private constructor has every
		// flag false, so it returns false.
		if (!MineralsAvailableEquals)
			return false;
		if (!MineralsEarnedEquals)
			return false;
		if (!UraniumAvailableEquals)
			return false;
		if (!UraniumEarnedEquals)
			return false;
		if (!StarsEquals)
			return false;
		if (!DamageEquals)
			return false;

		return true;
	}
}

public class DeployedUnitTest
{
	public int ClassId;
	public int X;
	public int Y;

	public DeployedUnitTest(int classId, int x, int y)
	{
		this.ClassId = classId;
		this.X = x;
		this.Y = y;
	}

	/// <summary>
	/// Keyed by deploy time, so at most one deployment can exist per time value.
	/// </summary>
	static public SortedDictionary<long, DeployedUnitTest> DeployedUnits = new SortedDictionary<long, DeployedUnitTest>();

	static public bool SetDeployedUnits(Dictionary<string, object> BattleResult)
	{
		// Clears the timeline first, so a record without deployed_units leaves it empty and
		// returns false.
		DeployedUnits.Clear();

		if (!BattleResult.ContainsKey("deployed_units"))
			return false;

		Dictionary<string, object> unitTypes = (Dictionary<string, object>)BattleResult["deployed_units"];

		int classId = -1;
		long deployTime = -1;
		int x = -1;
		int y = -1;

		foreach (KeyValuePair<string, object> ut in unitTypes)
		{
			// The last digit of the key is replaced by 0 to form the class id: "1203" becomes
			// 1200, and "45" becomes 40.
			classId = int.Parse(System.Text.RegularExpressions.Regex.Replace(ut.Key, @"\d$", "0"));

			// Each value must be a Dictionary<string, object>[]; two deployments with the same
			// "at" value make Add throw ArgumentException.
			foreach (Dictionary<string, object> deploy in (Dictionary<string, object>[])ut.Value)
			{
				deployTime = long.Parse(deploy["at"].ToString());
				x = int.Parse(deploy["x"].ToString());
				y = int.Parse(deploy["y"].ToString());

				DeployedUnits.Add(deployTime, new DeployedUnitTest(classId, x, y));
			}
		}

		return true;
	}

	/// <summary>
	/// Walks keys in ascending order until the first key greater than time, then removes what it
	/// collected. Example: keys 100, 250 and 400 with time 250 return 100 and 250, and 400 remains.
	/// Removal waits until after the walk because changing the dictionary would invalidate the
	/// enumerator.
	/// </summary>
	static public List<KeyValuePair<long, DeployedUnitTest>> GetUnitsWithDeployTimeLessOrEqualTo(long time)
	{
		SortedDictionary<long, DeployedUnitTest>.Enumerator e = DeployedUnits.GetEnumerator();
		List<KeyValuePair<long, DeployedUnitTest>> units = new List<KeyValuePair<long, DeployedUnitTest>>();

		while (e.MoveNext())
		{
			if (e.Current.Key <= time)
			{
				units.Add(e.Current);
			}
			else
			{
				break;
			}
		}

		foreach (KeyValuePair<long, DeployedUnitTest> unit in units)
		{
			DeployedUnits.Remove(unit.Key);
		}

		return units;
	}
}
