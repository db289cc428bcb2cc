using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

[Collection("EngineHost")]
public class ServicesTests : IDisposable
{
	readonly List<string> _log = new List<string>();

	public ServicesTests()
	{
		Application.logMessageReceived += Keep;
	}

	public void Dispose()
	{
		Application.logMessageReceived -= Keep;
	}

	void Keep(string message, string stack, LogType type)
	{
		lock (_log) _log.Add(message);
	}

	bool Logged(string text, int from = 0)
	{
		lock (_log) return _log.Skip(from).Any(m => m.Contains(text));
	}

	void RunUntil(Session s, Func<bool> done, float seconds = 60)
	{
		for (float t = 0; t < seconds && !done(); t += 0.1f)
		{
			s.Run(0.1f);
		}
	}

	// The text of a problem report as the mail composer got it: base64 of AES(base64(gzip(logs))), undone with the game's own cipher.
	static string ReportText(string attachment)
	{
		string packed = null;
		ProtocolCipher.get.Decrypt(Convert.FromBase64String(attachment), (Action<string>)(text => packed = text));
		return GZipHelper.get.DecompressImmediatelyToString(Convert.FromBase64String(packed));
	}

	// The debug panel's item of that title, by its index as the start's call line counts the items.
	static int DebugItem(string title)
	{
		var items = UnityEngine.Object.FindObjectsOfType<MonoBehaviour>().Where(c => c is UIDebugItemWidget && c.isActiveAndEnabled).Cast<UIDebugItemWidget>().ToList();
		return items.FindIndex(w => w.label != null && w.label.text.Contains(title));
	}

	// Settings, Support: the report of the logs goes to the device's mail composer.
	[Fact]
	public void SupportHandsTheReportWithTheLogsToTheMailComposer()
	{
		using (var s = new Session("services-report"))
		{
			int mails = DeviceSupport.Composed.Count;
			s.Line("call UIFormSettingsButton.ButtonClicked");
			s.Run(1);
			s.Line("call UIFormFriends.OnSupportClick");
			RunUntil(s, () => DeviceSupport.Composed.Count > mails);
			DeviceSupport.Mail mail = DeviceSupport.Composed.Last();
			Assert.Equal("support@studio.example", mail.To);
			Assert.Contains("[BuilderMapView] View BuilderMapView(Clone) (BuilderMapView) initialized!", ReportText(mail.Attachment));
		}
	}

	// The bundles the config's urls name come from the server once; the next start takes them from the cache.
	[Fact]
	public void ABundleIsDownloadedOnceThenTakenFromTheCache()
	{
		using (var s = new Session("services-bundles"))
		{
			string bundle = s.Url + "/bundles/gc/32515/music_ambience.unity3d";
			RunUntil(s, () => Logged("asset_received_from_www. url = " + bundle));
			Assert.True(Logged("asset_received_from_www. url = " + bundle));
			int from = _log.Count;
			s.Restart();
			RunUntil(s, () => Logged("asset_received_from_cache. url = " + bundle, from));
			Assert.True(Logged("asset_received_from_cache. url = " + bundle, from));
			Assert.False(Logged("asset_begin_download. url = " + bundle, from));
		}
	}

	// A pause registers the local pushes for what is building; the resume removes them.
	[Fact]
	public void APauseRegistersAPushForABuildingInProgress()
	{
		using (var s = new Session("services-push"))
		{
			var map = (Dictionary<string, object>)s.Player.World["map"];
			map["4"] = new Dictionary<string, object> { { "code", 30301 }, { "x", 30 }, { "y", 30 }, { "state", 1 }, { "at", (int)GameServer.Now + 600 } };
			s.Restart();
			int from = _log.Count;
			s.Line("pause");
			s.Run(0.5f);
			lock (_log) Assert.Contains(_log.Skip(from), m => m.Contains("Scheduled local notifications") && m.Contains("Construction of"));
			from = _log.Count;
			s.Line("resume");
			s.Run(0.5f);
			Assert.True(Logged("[Push] Removing all local pushes", from));
		}
	}

	// Settings: ten clicks on one quality start the benchmark, which plays the replays of Resources/Tests and shows their results.
	[Fact]
	public void TheBenchmarkShowsItsResultsAfterItsReplays()
	{
		using (var s = new Session("services-benchmark"))
		{
			s.Line("call UIFormSettingsButton.ButtonClicked");
			s.Run(1);
			for (int i = 0; i < 10; i++)
			{
				s.Line("call UIFormFriends.OnAutoClick");
			}
			RunUntil(s, () => UnityEngine.Object.FindObjectsOfType<UIFormBenchmarkResults>().Any(f => f.isActiveAndEnabled));
			Assert.Contains(UnityEngine.Object.FindObjectsOfType<UIFormBenchmarkResults>(), f => f.isActiveAndEnabled);
			Assert.Equal(new[] { "final_results", "outpost" }, App.get.BenchmarkResults.Select(r => r.replay_name));
		}
		// The benchmark's replays keep the server time still for the rest of the process; the next test is a new one.
		SyncQueue.DontUpdateServerTimeTESTONLY = false;
	}

	// The debug panel from its URL flag and the swipe; its Houston; the error screen's Report restarts, and the base is back.
	[Fact]
	public void TheRestartFromTheErrorScreenBringsTheBaseBack()
	{
		using (var s = new Session("services-restart"))
		{
			string data = null;
			ProtocolCipher.get.Encrypt("{\"flags\":{\"dip\":true}}", (Action<byte[]>)(c => data = CryptoUtils.ConvertBase64ToUrlFriendly(Convert.ToBase64String(c))));
			s.Line("call URLSchemeManager.update galaxycontrol://open?data=" + data);
			s.Run(0.5f);
			s.Line("swipe 10 500 200 500");
			s.Run(1);
			s.Line("call UIDebugItemWidget.OnButton " + DebugItem("[MISC]"));
			s.Run(1);
			s.Line("call UIDebugItemWidget.OnButton " + DebugItem("Houston"));
			RunUntil(s, () => UnityEngine.Object.FindObjectsOfType<UIFormHouston>().Any(f => f.isActiveAndEnabled));
			s.Run(1);   // the shown form's events are wired on the next frames
			BuilderMapView before = App.get.CityMapView;
			int mails = DeviceSupport.Composed.Count;
			s.Line("call UIFormHouston.ButtonReportClicked");
			RunUntil(s, () => App.get.CityMapView != before && App.get.CityMapView != null && App.get.CityMapView.Initialized && DeviceSupport.Composed.Count > mails);
			Assert.True(App.get.CityMapView.Initialized);
			Assert.Equal(mails + 1, DeviceSupport.Composed.Count);
			Assert.Equal(40101, App.get.CityMapView.FindObjectById(1).Code);
		}
	}

	// The report: the logs, then the screenshot of that call only (none from an earlier call).
	[Fact]
	public void TheReportCarriesOnlyItsOwnCallsScreenshot()
	{
		using (var s = new Session("services-report-rules"))
		{
			int mails = DeviceSupport.Composed.Count;
			EmailManager.get.composeZenDeskSupportEmail(new byte[] { 1, 2, 3 });
			RunUntil(s, () => DeviceSupport.Composed.Count > mails);
			Assert.Contains("----SCREENSHOT----\nAQID\n", ReportText(DeviceSupport.Composed.Last().Attachment));
			EmailManager.get.composeZenDeskSupportEmail();
			RunUntil(s, () => DeviceSupport.Composed.Count > mails + 1);
			Assert.DoesNotContain("----SCREENSHOT----", ReportText(DeviceSupport.Composed.Last().Attachment));
		}
	}

	// The pushes at a pause: a shield with at least 30 minutes left warns of its end; a finished building has none.
	[Fact]
	public void APausesPushesFollowTheShieldAndTheBuildingsTimers()
	{
		using (var s = new Session("services-push-rules"))
		{
			var other = new Dictionary<string, object> { { "shield", (int)GameServer.Now + 7200 } };
			((Dictionary<string, object>)s.Player.World["user"])["other"] = other;
			var map = (Dictionary<string, object>)s.Player.World["map"];
			map["4"] = new Dictionary<string, object> { { "code", 30301 }, { "x", 30 }, { "y", 30 }, { "state", 2 } };
			s.Restart();
			int from = _log.Count;
			s.Line("pause");
			s.Run(0.5f);
			string pushes;
			lock (_log) pushes = _log.Skip(from).First(m => m.Contains("Scheduled local notifications"));
			Assert.Contains("category: shield", pushes);
			Assert.DoesNotContain("Construction of", pushes);
			((Dictionary<string, object>)((Dictionary<string, object>)s.Player.World["user"])["other"])["shield"] = (int)GameServer.Now + 600;
			s.Restart();
			from = _log.Count;
			s.Line("pause");
			s.Run(0.5f);
			lock (_log) Assert.DoesNotContain("category: shield", _log.Skip(from).First(m => m.Contains("Scheduled local notifications")));
		}
	}
}
