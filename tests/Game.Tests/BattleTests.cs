// Shop and purchases, attack and battle, replays and history, campaign missions: from the start against the server
// stand-in in the process. A list's item (the blank scroll lists make no item widgets) is clicked through the tool's
// or form's own item handler, with the item the tool or the model holds.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

[Collection("EngineHost")]
public class BattleTests
{
	static T Form<T>() where T : MonoBehaviour
	{
		return UnityEngine.Object.FindObjectsOfType<T>().FirstOrDefault(f => f.isActiveAndEnabled);
	}

	static Dictionary<string, object> Section(Dictionary<string, object> world, string a, string b)
	{
		return (Dictionary<string, object>)((Dictionary<string, object>)world[a])[b];
	}

	static int Resource(Session s, string name)
	{
		return Convert.ToInt32(Section(s.Player.World, "user", "resources").GetValueOrDefault(name, 0));
	}

	// The player with an army of five and a hero, and the map objects given.
	static void Army(Session s, params (string id, int code, int state)[] objects)
	{
		s.Player.World["army"] = new Dictionary<string, object> { { "1101", new Dictionary<string, object> { { "count", 5 } } } };
		s.Player.World["heroes"] = new Dictionary<string, object> { { "1", new Dictionary<string, object> { { "code", 46101 } } } };
		foreach (var o in objects)
		{
			((Dictionary<string, object>)s.Player.World["map"])[o.id] = new Dictionary<string, object> { { "code", o.code }, { "x", 60 }, { "y", 60 }, { "state", o.state } };
		}
		s.Player.Save();
		s.Restart();
	}

	static void ClickSpicePack(Session s)
	{
		var tool = MonoSingleton<App>.get.CityMapView.ActiveTool.FindToolInHierarchy<ShopTreasureTool>();
		var items = (Dictionary<ShopCategory, List<ShopItemDetails>>)typeof(ToolBase).GetField("shopItems", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(tool);
		// What the form's item click hands on to the tool.
		typeof(ShopTreasureTool).GetMethod("ItemClickHandler", BindingFlags.Instance | BindingFlags.NonPublic)
			.Invoke(tool, new object[] { new UIEventArgsWithObj(null, items[ShopCategory.Supply].First(i => i.ItemCode == 95101)) });
		s.Run(3);
	}

	[Fact]
	public void SpicePackPaidIsCreditedAndConsumedUnpaidAddsNothing()
	{
		var log = new List<string>();
		Application.LogCallback keep = (message, stack, type) => log.Add(message);
		Application.logMessageReceived += keep;
		using (var s = new Session("battle_spice"))
		{
			int spice = Resource(s, "spice");
			s.Line("call UIFormShopButton.ButtonClicked");
			s.Run(1);
			s.Line("call UIFormShop.OpenShopCategory Supply");
			s.Run(1);
			ClickSpicePack(s);
			Assert.Equal(spice, Resource(s, "spice"));
			Assert.NotNull(Form<UIFormMessageBox>());
			s.Line("call UIFormMessageBox.YesClickHandler");
			s.Run(2);
			Billing.SetPaid(true);
			try
			{
				ClickSpicePack(s);
			}
			finally
			{
				Billing.SetPaid(false);
			}
			Assert.Equal(spice + 500, Resource(s, "spice"));
			Assert.Contains(log, m => m.Contains("Starting to consume products. Ids: spice_pack_1"));
		}
		Application.logMessageReceived -= keep;
	}

	static void RunUntil(Session s, Func<bool> done, float seconds = 60)
	{
		for (float t = 0; t < seconds && !done(); t += 0.5f)
		{
			s.Run(0.5f);
		}
	}

	// Scan, the bot base (bases.json); the hero deployed by a touch on a ground cell walks through AI to the buildings
	// and destroys them: the result shows the stars and loot, and back home the loot is in the server's world.
	[Fact]
	public void ScanDeployAndBattleEndWithTheResultKept()
	{
		using (var s = new Session("battle_attack"))
		{
			Army(s);
			s.Line("call UIFormBattleButton.ButtonClicked");
			s.Run(2);
			s.Line("call UIFormCampaignAsteroidsButtons.FightClicked");
			s.Run(6);
			Assert.Equal(AppState.Battle, MonoSingleton<App>.get.AppState);
			Assert.Equal(950, Resource(s, "minerals"));
			s.Line("touch -15 0");
			RunUntil(s, () => Form<UIFormBattleResult>() != null);
			var view = UnityEngine.Object.FindObjectOfType<BattleMapView>();
			Assert.Equal(5, view.Stars);
			Assert.Equal(1625, view.GetMineralsEarned());
			string kept = File.ReadAllText(Path.Combine(s.ServerData, "battles.json"));
			Assert.Contains("\"attacker_uid\":\"" + s.Player.Id + "\"", kept);
			Assert.Contains("\"stars\":5", kept);
			s.Line("call UIFormBattleResult.CloseHandler");
			s.Run(5);
			Assert.Equal(AppState.Builder, MonoSingleton<App>.get.AppState);
			Assert.Equal(950 + 1625, Resource(s, "minerals"));
			Assert.Equal(950 + 1625, ClassSingleton<LibModel>.get.Get("user", "resources", "minerals"));
		}
	}

	[Fact]
	public void KeptBattleIsListedAndItsReplayPlayedToItsEnd()
	{
		using (var s = new Session("battle_replay"))
		{
			File.WriteAllText(Path.Combine(s.ServerData, "battles.json"), "[{\"id\":1,\"created_at\":1,\"replay_day\":0,\"attacker_uid\":\"bot_1\",\"attacker_name\":\"Outpost\",\"defender_uid\":\"" + s.Player.Id
				+ "\",\"defender_name\":\"Commander\",\"stars\":0,\"damage_percent\":0,\"replay_length\":3000,\"battle_started_at\":1,\"deployed_units\":{},\"battle_log\":\"\",\"mission\":null,\"can_revenge\":false,\"world\":"
				+ Pathfinding.Serialization.JsonFx.JsonWriter.Serialize(s.Player.World) + "}]");
			s.Line("call UIFormBattleButton.ButtonClicked");
			s.Run(2);
			s.Line("call UIFormCampaignAsteroidsButtons.BattleLogClicked");
			s.Run(3);
			SyncData.Attack attack = Assert.Single(ClassSingleton<LibModel>.get.Attacks);
			Assert.Equal("Outpost", attack.attacker_name);
			var form = Form<UIFormScanAndHistory>();
			typeof(UIForm).GetMethod("InvokeUIAction", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
				.Invoke(form, new object[] { form.ReplayEvent, new UIEventArgsWithThreeObj(form, attack.id, attack.replay_day, attack.attacks_by_us), false });
			s.Run(6);
			Assert.Equal(AppState.Replay, MonoSingleton<App>.get.AppState);
			s.Run(6);
			Assert.True(UnityEngine.Object.FindObjectOfType<BattleMapView>().BattleEnded);
		}
	}

	[Fact]
	public void AsteroidMissionBattleLoadsTheMissionBase()
	{
		using (var s = new Session("battle_mission"))
		{
			Army(s, ("20", 500101, 7));
			s.Line("call UIFormBattleButton.ButtonClicked");
			s.Run(2);
			s.Line("call AsteroidBubble.OptionalButtonClicked");
			s.Run(6);
			Assert.Equal(AppState.Battle, MonoSingleton<App>.get.AppState);
			Assert.Equal(1001, ClassSingleton<LibModel>.get.MissionCode);
			Assert.Equal(20, ClassSingleton<LibModel>.get.AsteroidId);
		}
	}

	// The battle's time (constant battle_time) runs out before the hero reaches a building: no stars, nothing looted.
	[Fact]
	public void BattleTimedOutEndsWithNoStars()
	{
		using (var s = new Session("battle_timeout"))
		{
			Army(s);
			ConfigConstants.battle_time = 1000;
			s.Line("call UIFormBattleButton.ButtonClicked");
			s.Run(2);
			s.Line("call UIFormCampaignAsteroidsButtons.FightClicked");
			s.Run(6);
			s.Line("touch -20 0");
			RunUntil(s, () => Form<UIFormBattleResult>() != null);
			Assert.Equal(0, UnityEngine.Object.FindObjectOfType<BattleMapView>().Stars);
			Assert.Contains("\"stars\":0", File.ReadAllText(Path.Combine(s.ServerData, "battles.json")));
			s.Line("call UIFormBattleResult.CloseHandler");
			s.Run(5);
			Assert.Equal(950, Resource(s, "minerals"));
		}
	}

	[Fact]
	public void ScanWithoutMineralsIsNotSent()
	{
		using (var s = new Session("battle_poor"))
		{
			Section(s.Player.World, "user", "resources")["minerals"] = 10;
			s.Player.Save();
			s.Restart();
			s.Line("call UIFormBattleButton.ButtonClicked");
			s.Run(2);
			s.Line("call UIFormCampaignAsteroidsButtons.FightClicked");
			s.Run(3);
			Assert.Equal(AppState.Builder, MonoSingleton<App>.get.AppState);
			Assert.Equal(10, Resource(s, "minerals"));
			Assert.False(File.Exists(Path.Combine(s.ServerData, "battles.json")));
		}
	}
}
