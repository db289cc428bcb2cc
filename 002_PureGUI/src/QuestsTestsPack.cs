/*
 * Registers one quest scenario test that loads a fixed world snapshot into the model, then runs a
 * chain of game actions and checks the serialized changes after each one. InitTestsRoutine adds
 * the test, and Quests123Test builds it from TestActions that each call InitModel or ExecuteAction
 * and judge the returned change string with the substring comparers. ExecuteAction commits the
 * model after each successful action, so later steps see the state left by earlier ones. The order
 * of the actions array is therefore the order of the scenario.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class QuestsTestsPack : TestsPackBase
{
	public QuestsTestsPack(Tester tester):base(tester)
	{		
	}
	
	/// <summary>
	/// Each pair holds a unit id as Key, used as the map key and passed to the actions, and a unit
	/// code as Value, stored under "code".
	/// </summary>
	private KeyValuePair<int, int> _mineralExtractor = new KeyValuePair<int, int>(2, 30301);
	private KeyValuePair<int, int> _commandCenter = new KeyValuePair<int, int>(1, 40101);
	private KeyValuePair<int, int> _factory1 = new KeyValuePair<int, int>(3, 50101);
	/// <summary>
	/// _factory2 shares the code of _factory1 but uses id 4, which GetWorld does not place, so that
	/// unit exists only once the build step creates it.
	/// </summary>
	private KeyValuePair<int, int> _factory2 = new KeyValuePair<int, int>(4, 50101);

	/// <summary>
	/// Initialize test
	/// </summary>
	/// <returns></returns> 
	public override IEnumerator InitTestsRoutine()
	{
		// The key is the name the test is listed under; Initialized marks the pack ready after
		// this single registration.
		Tests.Add("Quests 1 2 3", Quests123Test());
		Initialized = true;
		yield return null;
	}
	
	private TestBase Quests123Test()
	{
		// This constructor passes sequential=false, so each Run call executes every pending, due
		// action in array order; with all start times zero they all run in the first call.
		TestBase test = new TestBase(
			"Quests 1, 2, 3",
			new TestAction[] {
				new TestAction(
					"Init model",
					0.0f,
					0.0f,
					InitModel,
					null,
					null
				),
				new TestAction(
					"Collect Resources And Expect Quest #1 completed, Quests #2-3 started ",
					0.0f,
					0.0f,
					ExecuteAction,
					new string[]{"quests/1/status=2",
						"quests/2/status=1",
						"quests/3/status=1",
						"quests/4/status=1"},
					StringIncludeAllComparer,
					new CollectAction(_mineralExtractor.Value, 2, _mineralExtractor.Key)
				),
				new TestAction(
					"Get Reward For Quest #1",
					0.0f,
					0.0f,
					ExecuteAction,
					"quests/1/reward=1",
					StringIncludeComparer,
					new GetQuestRewardAction(1)
				),
				new TestAction(
					"Build Factory And Expect Quest #3 completed",
					0.0f,
					0.0f,
					ExecuteAction,
					"quests/3/status=2",
					StringIncludeComparer,
					new BuildAction(_factory2.Value, _factory2.Key, -10, -10, _factory2.Key, 0, false, -1)
				),
				new TestAction(
					"Get Reward For Quest #3",
					0.0f,
					0.0f,
					ExecuteAction,
					"quests/3/reward=1",
					StringIncludeComparer,
					new GetQuestRewardAction(3)
				),
				new TestAction(
					"Order Mariner And Expect Quest #2 completed",
					0.0f,
					0.0f,
					ExecuteAction,
					"quests/2/status=2",
					StringIncludeComparer,
					new OrderAction(_factory1.Value, 2, _factory1.Key, 100)
				),
				new TestAction(
					"Get Reward For Quest #2",
					0.0f,
					0.0f,
					ExecuteAction,
					"quests/2/reward=1",
					StringIncludeComparer,
					new GetQuestRewardAction(2)
				)
			},
			null
		);
		return test;
	}
	
	/// <summary>
	/// Switches the app to Builder state and replaces the model world with the GetWorld snapshot.
	/// With a null actual result, no expected value and no comparer, TestAction.Result compares
	/// null with null, and the step passes.
	/// </summary>
	private TestResult InitModel(params object[] list)
	{
       	MonoSingleton<App>.get.AppState = AppState.Builder;
		ClassSingleton<LibModel>.get.world = GetWorld();
		return new TestResult(true, null);
	}
	
	/// <summary>
	/// Passes when the actual value's text contains the expected text; for example, a change string
	/// holding "quests/3/status=2" matches that expected string.
	/// </summary>
	private bool StringIncludeComparer(object actual, object expected)
	{	
		zalleZo.Debug(this, "actual:" + actual.ToString() + " expected:" + expected.ToString());
		return actual.ToString().Contains(expected.ToString());
	}

	/// <summary>
	/// The call sits before &amp;&amp; so every expected string is checked and logged even after
	/// one fails; the result is true only if all of them are found.
	/// </summary>
	private bool StringIncludeAllComparer(object actual, object expected)
	{
		bool result = true;
		string[] expectedList = (string[])expected;
		foreach (string str in expectedList)
		{
			result = StringIncludeComparer(actual, str) && result;
		}
		return result;		
	}
	
	/// <summary>
	/// list[0] is the ActionBase passed as the TestAction parameter. The action runs and the queued
	/// requests are processed. A non-empty error gives a completed result whose text is "action
	/// failed", which contains none of the expected substrings, so the step reads as failed.
	/// Otherwise the pending model changes are read as the actual result before Commit, and the
	/// test flag is cleared.
	/// </summary>
	private TestResult ExecuteAction(params object[] list)
	{
		LibProcessor.forceClientProcessorActionsForTESTS = true;
		ActionBase action = (ActionBase)list[0];
		string errorMessage = action.Execute(false, false, true, true);
		ClassSingleton<LibProcessor>.get.ProcessRequests(false);
		if (!string.IsNullOrEmpty(errorMessage))
		{
			zalleZo.Debug(this, errorMessage);
			return new TestResult(true, "action failed");
		}
		string result = ClassSingleton<LibModel>.get.GetChangesForServer();
		ClassSingleton<LibModel>.get.Commit(true, true);
		LibProcessor.forceClientProcessorActionsForTESTS = false;
		return new TestResult(true, result);
	}
	
	
	
	/// <summary>
	/// Builds the dictionary the model loads as its world: units keyed by id string under "map",
	/// resources, upgrades, limits and stats under "user", and empty "army" and "quests" maps, so
	/// the scenario starts with no quest entries.
	/// </summary>
	private Dictionary<string, object> GetWorld()
	{
		Dictionary<string, object> map = new Dictionary<string, object>();
		Dictionary<string, object> units = new Dictionary<string, object>();
		units.Add(_commandCenter.Key.ToString(), new Dictionary<string, object>{
			{"code", _commandCenter.Value},
			{"state", 2},
			{"x", 1},
			{"y", 1}
		});
		units.Add(_mineralExtractor.Key.ToString(), new Dictionary<string, object>{
			{"code", _mineralExtractor.Value},
			{"state", 2},
			{"x", 10},
			{"y", 10},
			{"collected_at", 1365962358}
		});
		units.Add(_factory1.Key.ToString(), new Dictionary<string, object>{
			{"code", _factory1.Value},
			{"state", 2},
			{"x", 15},
			{"y", 15}
		});
		
		Dictionary<string, object> user = new Dictionary<string, object>();
		user.Add("resources", new Dictionary<string, object>{
			{"minerals", 999},
			{"uranium", 1000},
			{"spice", 1},			
			{"builders", 1}
		});
		user.Add("upgrades", new Dictionary<string, object>{
			{"100", 101},
			{"200", 201},
			{"40100", 40101}
		});		
		user.Add("limits", new Dictionary<string, object>{
			{"uranium", 4000},
			{"minerals", 4000}
		});
		user.Add("stats", new Dictionary<string, object>{
			{"level", 1}
		});
		
		Dictionary<string, object> army = new Dictionary<string, object>();
		Dictionary<string, object> quests = new Dictionary<string, object>();
		
		map.Add("map", units);
		map.Add("army", army);
		map.Add("user", user);
		map.Add("quests", quests);
		
		return map;
	}
}
