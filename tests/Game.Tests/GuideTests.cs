using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

[Collection("EngineHost")]
public class GuideTests
{
	static Dictionary<string, object> Section(Dictionary<string, object> parent, string key)
	{
		if (!(parent.GetValueOrDefault(key) is Dictionary<string, object> section))
		{
			parent[key] = section = new Dictionary<string, object>();
		}
		return section;
	}

	// A value of the world the server keeps for this player.
	static int Kept(Session s, string section, string obj, string name)
	{
		return (int)Section(Section(s.Player.World, section), obj).GetValueOrDefault(name, 0);
	}

	static void Until(Session s, Func<bool> done, float seconds = 20)
	{
		for (int i = 0; i < seconds * 10 && !done(); i++)
		{
			s.Run(0.1f);
		}
		Assert.True(done());
	}

	// A list's row of that widget type holding the item, by its index as the start's call line counts them.
	static int Row<T>(Func<PureGUI.IScrollItemData, bool> item) where T : UIScrollItem
	{
		var rows = UnityEngine.Object.FindObjectsOfType<UnityEngine.MonoBehaviour>().Where(c => c is T && c.isActiveAndEnabled).Cast<T>().ToList();
		return rows.FindIndex(r => r.ScrollItemData != null && item(r.ScrollItemData));
	}

	// A battle the server keeps (battles.json), by another player against this one.
	static void KeepAttackOn(Session s)
	{
		var world = new Dictionary<string, object> { { "user", new Dictionary<string, object> { { "upgrades", new Dictionary<string, object> { { "40100", 40101 } } } } } };
		var battle = new Dictionary<string, object>
		{
			{ "id", 1 }, { "attacker_uid", "other" }, { "attacker_name", "Raider" }, { "defender_uid", s.Player.Id }, { "defender_name", "Commander" },
			{ "stars", 1 }, { "damage_percent", 40 }, { "attacker_minerals", 100 }, { "attacker_uranium", 50 }, { "replay_length", 5 },
			{ "battle_started_at", 0 },
			{ "deployed_units", new Dictionary<string, object> { { "attacker_limits", new object[0] } } }, { "battle_log", null }, { "mission", null }, { "world", world }
		};
		File.WriteAllText(Path.Combine(s.ServerData, "battles.json"), Pathfinding.Serialization.JsonFx.JsonWriter.Serialize(new[] { battle }));
	}

	// The training quest starts, finishes by the tutorial's last command; the recommended task's dialog takes its reward,
	// which the server keeps.
	[Fact]
	public void QuestFinishedByACommandGivesItsReward()
	{
		using (var s = new Session("guide-quest"))
		{
			var user = Section(s.Player.World, "user");
			user["tutor"] = new Dictionary<string, object>();
			user["execute_quest_on_start"] = new Dictionary<string, object> { { "quest_id", 8003 } };
			s.Player.Save();
			s.Restart();
			s.Run(1);
			s.Line("call UIFormTutorial.OnOk");
			Until(s, () => s.Line("call UIFormRecommendAchButton.ButtonClicked") && App.get.CityMapView.ActiveTool.ChildTool is RecommendedAchDialogsTool);
			Until(s, () => s.Line("call UIFormTutorial.OnOk") && LibModel.get.Get("quests", "9001", "reward") == 1);
			s.Line("pause");
			s.Run(2);
			s.Line("resume");
			Until(s, () => Kept(s, "quests", "9001", "reward") == 1);
			Assert.Equal(60, Kept(s, "user", "resources", "spice"));
		}
	}

	// A new player (the world's tutorial not done) starts in the tutorial, its messages' buttons lead through the
	// tutorial replay to its end, which the server keeps.
	[Fact]
	public void TutorialRunsFromANewPlayerToItsEnd()
	{
		using (var s = new Session("guide-tutorial"))
		{
			var user = Section(s.Player.World, "user");
			user["tutor"] = new Dictionary<string, object>();
			user["execute_quest_on_start"] = new Dictionary<string, object> { { "quest_id", 8001 } };
			user["camera"] = new Dictionary<string, object> { { "fly", 1 } };
			user["replay"] = new Dictionary<string, object> { { "send_clear_on_complete", 3 } };
			s.Player.Save();
			s.Restart();
			Assert.False(LibModel.get.TutorialCompleted());
			// The intro cutscene plays and the main forms wait for its end: its item (art) is the call line here.
			Assert.True(FlyBy.get.Playing);
			Assert.Null(UnityEngine.Object.FindObjectOfType<UIFormShopButton>());
			s.Line("call App.IntroCompleted");
			s.Run(1);
			Assert.NotNull(UnityEngine.Object.FindObjectOfType<UIFormShopButton>());
			s.Line("call UIFormTutorial.OnOk");
			s.Run(1);
			s.Line("call UIFormTutorial.OnOk");
			Until(s, () => LibModel.get.ShouldExecuteQuest() == 8003 && App.get.CityMapView != null && App.get.CityMapView.Initialized
				&& UnityEngine.Object.FindObjectOfType<UIFormTutorial>() != null, 40);
			s.Line("call UIFormTutorial.OnOk");
			Until(s, () => LibModel.get.TutorialCompleted());
			s.Line("pause");
			Until(s, () => Kept(s, "user", "tutor", "completed") == 1);
		}
	}

	// An attack on the player that the server keeps comes to the inbox with the next reply; the message's button (its row's,
	// as the list shows it) runs its command, which opens the defence history and takes the message out of the server's inbox.
	[Fact]
	public void InboxMessagesButtonRunsItsCommand()
	{
		using (var s = new Session("guide-inbox"))
		{
			KeepAttackOn(s);
			s.Restart();
			var message = LibModel.get.InboxActions.Single();
			Assert.Equal("inbox_attack_title", message.title);
			s.Line("call UIFormInboxButton.ButtonClicked");
			Assert.IsType<InboxTool>(App.get.CityMapView.ActiveTool.ChildTool);
			Until(s, () => s.Line("call UIFormInbox.InboxButtonClicked InboxMessagesScrollList/ui_layout/scrollItemWidget(Clone)/InboxButton")
				&& App.get.CityMapView.ActiveTool.ChildTool is ScanAndHistoryTool);
			Assert.Empty(LibModel.get.InboxActions);
			s.Line("pause");
			Until(s, () => !File.ReadAllText(Path.Combine(s.ServerData, "guide.json")).Contains("inbox_attack_title"));
		}
	}

	// A message with its own words for the time (alternative_timer_strings) counts down in them.
	[Fact]
	public void InboxMessageCountsDownInItsOwnWords()
	{
		using (var s = new Session("guide-inbox-time"))
		{
			s.Server.SendToInbox(s.Player.Id, new Dictionary<string, object>
			{
				{ "inbox", true }, { "inbox_params", new Dictionary<string, object>
					{
						{ "title", "Offer" }, { "text", "#@" + (GameServer.Now + 3600) + "##" }, { "alternative_timer_strings", true },
						{ "time_in_future_string", "ends in {0}" }, { "time_in_past_string", "ended {0} ago" }
					} }
			});
			s.Restart();
			s.Line("call UIFormInboxButton.ButtonClicked");
			Until(s, () => UnityEngine.Object.FindObjectsOfType<UIInboxItemWidget>().Any(w => w.MessageTextSprite.text.StartsWith("ends in")));
		}
	}

	// Under maintenance (the client's server address with /ping, what the debug panel's item sets), a sync with actions is
	// refused with an error, one without gets the warning popup, whose button restarts the client on its server.
	[Fact]
	public void MaintenancePopupRestartsOnTheServer()
	{
		using (var s = new Session("guide-maintenance"))
		{
			string url = App.get.serverUrl;
			typeof(DebugTool).GetMethod("ControlMainenanceMode", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
				.Invoke(new DebugTool(App.get.CityMapView), null);
			Assert.Equal(url + DebugTool.SimulateMaintenacePostFix, App.get.serverUrl);
			s.Line("call App.ForceReloadLocaleAndRestart en");
			Until(s, () => UnityEngine.Object.FindObjectOfType<UIFormPopupWarning>() != null, 40);
			Until(s, () => s.Line("call UIFormPopupWarning.BottomButtonClicked") && App.get.serverUrl == url);
			s.Run(2);
			Until(s, () => App.get.CityMapView != null && App.get.CityMapView.Initialized, 40);
		}
	}

	// Earn: the video quest's row runs check_video_ads; the ad stand-in has no ad ready, so the game says it is not available.
	[Fact]
	public void EarnRedminsVideoIsNotAvailable()
	{
		using (var s = new Session("guide-earn"))
		{
			s.Line("call UIFormEarnRedminsButton.ButtonClicked");
			Assert.IsType<EarnRedminsTool>(App.get.CityMapView.ActiveTool.ChildTool);
			Until(s, () => s.Line("call UIFormEarnRedmins.OptionalStepClicked AllQuestsScrollList/ui_layout/Watch a video/AchievementOptionalStepButton")
				&& Host.Screen().Contains(GlobalConstants.DialogStrings.VideoAdsNotAvailableText));
		}
	}

	// The settings kept across a restart; Russian chosen: the restart loads the Russian locale the server serves, and the
	// main screen's buttons read in Russian.
	[Fact]
	public void SettingsAreKeptAndTheLanguageSwitchesToRussian()
	{
		using (var s = new Session("guide-settings"))
		{
			s.Line("call UIFormSettingsButton.ButtonClicked");
			s.Run(1);
			s.Line("call UIFormFriends.OnMusicValueChanged 0.25");
			s.Line("call UIFormFriends.OnLanguageSelectClick");
			s.Run(1);
			Assert.NotNull(UnityEngine.Object.FindObjectOfType<UIFormLanguageSelect>());
			s.Line("call UILanguageSelectItemWidget.OnClick " + Row<UILanguageSelectItemWidget>(i => ((LanguageSelectItem)i).LocaleName == "ru"));
			s.Run(1);
			s.Line("call UIFormMessageBox.YesClickHandler");
			s.Run(2);
			Until(s, () => Host.Screen().Contains("ButtonText \"Задания\""), 40);
			Assert.Equal(0.25f, DarkTonic.MasterAudio.MasterAudio.PlaylistMasterVolume);
		}
	}

	// The TV lists the replays the server keeps, for the command center's level asked, with the units deployed (none:
	// the battle's limits are no unit); its row plays one, which the server brings back by the replay's link.
	[Fact]
	public void TvListsTheServersBattlesAndPlaysOne()
	{
		using (var s = new Session("guide-tv"))
		{
			KeepAttackOn(s);
			s.Restart();
			Until(s, () => TVHelper.get.attacks.ContainsKey(1));
			var attack = TVHelper.get.attacks[1].Single();
			Assert.Equal("Raider", attack.attacker_name);
			Assert.Empty(attack.attack_info);
			s.Line("call UIFormTVButton.OnButtonClick");
			Assert.IsType<TVTool>(App.get.CityMapView.ActiveTool.ChildTool);
			Until(s, () => UnityEngine.Object.FindObjectOfType<UIFormTV>() != null);
			s.Line("call UIFormTV.EnableForm");
			Until(s, () => Row<UITVItemWidget>(i => ((SyncData.TVAttack)i).ident == attack.ident) >= 0);
			s.Line("call UITVItemWidget.OnReplayClicked " + Row<UITVItemWidget>(i => ((SyncData.TVAttack)i).ident == attack.ident));
			Until(s, () => App.get.AppState == AppState.Replay);
		}
	}
}
