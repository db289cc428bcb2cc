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

	static void ClickShopItem<T>(Session s, ShopCategory category, int code) where T : ToolBase
	{
		var tool = MonoSingleton<App>.get.CityMapView.ActiveTool.FindToolInHierarchy<T>();
		var items = (Dictionary<ShopCategory, List<ShopItemDetails>>)typeof(ToolBase).GetField("shopItems", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(tool);
		// What the form's item click hands on to the tool.
		typeof(T).GetMethod("ItemClickHandler", BindingFlags.Instance | BindingFlags.NonPublic)
			.Invoke(tool, new object[] { new UIEventArgsWithObj(null, items[category].First(i => i.ItemCode == code)) });
		s.Run(3);
	}

	static void ClickSpicePack(Session s)
	{
		ClickShopItem<ShopTreasureTool>(s, ShopCategory.Supply, 95101);
	}

	// Spice buys a shield (ShopShieldTool: buy_shield) and minerals (the supply's resource item: buy_resource), each
	// through BuyForSpiceTool's prompt and its yes; the server's world has them.
	[Fact]
	public void ShieldAndMineralsAreBoughtForSpice()
	{
		using (var s = new Session("battle_shop"))
		{
			s.Line("call UIFormShopButton.ButtonClicked");
			s.Run(1);
			s.Line("call UIFormShop.OpenShopCategory Shield");
			s.Run(1);
			ClickShopItem<ShopShieldTool>(s, ShopCategory.Shield, 95301);
			s.Line("call UIFormMessageBox.YesClickHandler");
			s.Run(2);
			s.Line("call UIFormShopButton.ButtonClicked");
			s.Run(1);
			s.Line("call UIFormShop.OpenShopCategory Supply");
			s.Run(1);
			ClickShopItem<ShopTreasureTool>(s, ShopCategory.Supply, 95201);
			s.Line("call UIFormMessageBox.YesClickHandler");
			s.Run(2);
			s.Line("pause");
			s.Run(3);
			Assert.Equal(50 - 20 - 10, Resource(s, "spice"));
			Assert.Equal(1000 + 1000, Resource(s, "minerals"));
			Assert.True(s.Player.Get("user", "other", "shield") > GameServer.Now);
		}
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

	// A touch on a ground cell once the battle's map stands (a loaded machine loads it slower), then the battle to its
	// result.
	static BattleMapView Deploy(Session s, string cell)
	{
		RunUntil(s, () => UnityEngine.Object.FindObjectOfType<BattleMapView>() is BattleMapView map && map.Initialized && Form<UIFormDeployUnits>() != null);
		var view = UnityEngine.Object.FindObjectOfType<BattleMapView>();
		// Slow frames make a touch a long press, which deploys nothing: the finger touches again.
		for (int i = 0; i < 5 && !view.BattleBegan; i++)
		{
			s.Run(1);
			s.Line("touch " + cell);
		}
		RunUntil(s, () => Form<UIFormBattleResult>() != null);
		s.Run(2);
		return view;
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
			var view = Deploy(s, "-15 0");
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

	// Another kept player, a new one (world_new.json): its name is shown, its base stands on the battle map and falls; a
	// defender without fame loses none, so the battle is sent and the attacker gains the win's fame.
	[Fact]
	public void KeptPlayerWithoutFameIsBeaten()
	{
		using (var s = new Session("battle_player"))
		{
			s.Server.GetPlayer("raider", "Raider");
			Army(s);
			s.Line("call UIFormBattleButton.ButtonClicked");
			s.Run(2);
			s.Line("call UIFormCampaignAsteroidsButtons.FightClicked");
			s.Run(6);
			Assert.Equal("Raider", MonoSingleton<UserInfo>.get.visitUserName);
			Assert.Equal(5, Deploy(s, "-15 0").Stars);
			Assert.Contains("\"defender_uid\":\"raider\"", File.ReadAllText(Path.Combine(s.ServerData, "battles.json")));
			Assert.Equal(30, s.Player.Get("user", "stats", "fame"));
		}
	}

	// A battle the program played (the benchmark's replay: the hero on the bot base), kept as an attack on the player:
	// the battle log lists it (its row shows the attacker's name), and its replay plays the deploys back until the
	// buildings fall, to the battle's end.
	[Fact]
	public void KeptBattleIsListedAndItsReplayPlayedToItsEnd()
	{
		using (var s = new Session("battle_replay"))
		{
			var played = (Dictionary<string, object>)((System.Collections.IList)Pathfinding.Serialization.JsonFx.JsonReader.Deserialize<Dictionary<string, object>>(
				File.ReadAllText(Path.Combine(Session.Repo(), "Resources", "Tests", "benchmark.json")))["Replays"])[0];
			File.WriteAllText(Path.Combine(s.ServerData, "battles.json"), "[{\"id\":1,\"created_at\":1,\"replay_day\":0,\"attacker_uid\":\"bot_1\",\"attacker_name\":\"Outpost\",\"defender_uid\":\"" + s.Player.Id
				+ "\",\"defender_name\":\"Commander\",\"stars\":5,\"damage_percent\":100,\"replay_length\":11994,\"battle_started_at\":1,\"mission\":null,\"can_revenge\":false,\"deployed_units\":"
				+ Pathfinding.Serialization.JsonFx.JsonWriter.Serialize(played["deployed_units"]) + ",\"battle_log\":" + Pathfinding.Serialization.JsonFx.JsonWriter.Serialize(played["battle_log"])
				+ ",\"world\":" + Pathfinding.Serialization.JsonFx.JsonWriter.Serialize(played["opponent"]) + "}]");
			s.Line("call UIFormBattleButton.ButtonClicked");
			s.Run(2);
			s.Line("call UIFormCampaignAsteroidsButtons.BattleLogClicked");
			s.Run(3);
			SyncData.Attack attack = Assert.Single(ClassSingleton<LibModel>.get.Attacks);
			Assert.Equal("Outpost", attack.attacker_name);
			var form = Form<UIFormScanAndHistory>();
			Assert.Equal("Outpost", form.GetComponentInChildren<UIAttackHistoryItemWidget>().playerName.text);
			typeof(UIForm).GetMethod("InvokeUIAction", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
				.Invoke(form, new object[] { form.ReplayEvent, new UIEventArgsWithThreeObj(form, attack.id, attack.replay_day, attack.attacks_by_us), false });
			s.Run(6);
			Assert.Equal(AppState.Replay, MonoSingleton<App>.get.AppState);
			var view = UnityEngine.Object.FindObjectOfType<BattleMapView>();
			RunUntil(s, () => view.BattleEnded);
			Assert.True(view.BattleEnded);
			Assert.Equal(5, view.Stars);
		}
	}

	// Shields (user/other/shield, the end time): the scan finds no kept player whose shield runs (the bot base instead);
	// the attacker's own shield stops the scan with the warning (the config's check of check_shield), whose Yes scans
	// without the check and ends the shield.
	[Fact]
	public void ShieldedPlayerIsNotFoundAndTheAttackersShieldIsLostOnAScan()
	{
		using (var s = new Session("battle_shield"))
		{
			s.Server.GetPlayer("raider", "Raider").Apply("user/other/shield=" + (GameServer.Now + 3600));
			s.Player.Apply("user/other/shield=" + (GameServer.Now + 3600));
			Army(s);
			s.Line("call UIFormBattleButton.ButtonClicked");
			s.Run(2);
			s.Line("call UIFormCampaignAsteroidsButtons.FightClicked");
			s.Run(3);
			Assert.Equal(AppState.Builder, MonoSingleton<App>.get.AppState);
			Assert.NotNull(Form<UIFormMessageBox>());
			s.Line("call UIFormMessageBox.YesClickHandler");
			s.Run(6);
			Assert.Equal(AppState.Battle, MonoSingleton<App>.get.AppState);
			Assert.NotEqual("Raider", MonoSingleton<UserInfo>.get.visitUserName);
			Assert.Equal(0, s.Player.Get("user", "other", "shield"));
		}
	}

	// An asteroid's mission (its on_click command attack_mission): the mission base, the hero deployed wins the battle,
	// and the mission's stars are counted in the player's world (pve) and into the star bonus, whose reward is taken.
	[Fact]
	public void AsteroidMissionBattleIsWonAndItsStarsCounted()
	{
		using (var s = new Session("battle_mission"))
		{
			Army(s, ("20", 500101, 7));
			s.Line("call UIFormBattleButton.ButtonClicked");
			s.Run(2);
			// The asteroid map's camera sees as far as its own far clip, not the squad war map's.
			Assert.Equal(GameCamera.get.AsteroidModeFarClipDistance, GameCamera.get.viewControl.mainCamera.farClipPlane);
			s.Line("call AsteroidBubble.OptionalButtonClicked");
			s.Run(6);
			Assert.Equal(AppState.Battle, MonoSingleton<App>.get.AppState);
			Assert.Equal(1001, ClassSingleton<LibModel>.get.MissionCode);
			Assert.Equal(20, ClassSingleton<LibModel>.get.AsteroidId);
			Assert.True(Deploy(s, "-15 0").Victory);
			Assert.Equal(5, s.Player.Get("pve", "1001", "stars"));
			// Back home the stars finish the star-bonus quest (3001); its bonus, minerals, is taken on the asteroid map.
			s.Line("call UIFormBattleResult.CloseHandler");
			s.Run(5);
			s.Line("call UIFormBattleButton.ButtonClicked");
			s.Run(2);
			s.Line("call UIFormCampaignAsteroidsButtons.GetBonusButtonClicked");
			s.Run(2);
			int minerals = ClassSingleton<LibModel>.get.Get("user", "resources", "minerals");
			s.Line("call UIFormSelectReward.GetRewardItemClicked RewardScroll/ui_layout/scrollItemWidget(Clone)");
			s.Line("pause");
			s.Run(3);
			Assert.Equal(minerals + 500, Resource(s, "minerals"));
			Assert.Equal(1, s.Player.Get("quests", "3001", "status"));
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
			Assert.Equal(0, Deploy(s, "-20 0").Stars);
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
