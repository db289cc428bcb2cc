using System.Collections.Generic;
using Xunit;

// The home base's jobs from the start, against the server stand-in in the process (config_home.json's rules).
[Collection("EngineHost")]
public class HomeTests
{
	static Dictionary<string, object> Section(Session s, string name)
	{
		return (Dictionary<string, object>)s.Player.World[name];
	}

	static Dictionary<string, object> Get(Dictionary<string, object> d, string key)
	{
		return (Dictionary<string, object>)d[key];
	}

	// What the device's home button does: the queued actions go to the server.
	static void Flush(Session s)
	{
		s.Line("pause");
		s.Line("resume");
		s.Run(2);
	}

	static string Error(ActionBase action)
	{
		action.Execute(true, true, true, true);
		return action.ErrorCode(action.GetFirstError());
	}

	// A mine's buttons: upgrade (the upgrade form's button), then finish now; the server keeps the second level,
	// finished, and the next start shows it.
	[Fact]
	public void AMineIsUpgradedAndFinishedNow()
	{
		using (var s = new Session("home-mine"))
		{
			Get(Section(s, "map"), "2")["collected_at"] = (int)GameServer.Now;   // just collected: a touch selects it
			s.Restart();
			s.Run(3);
			s.Line("touch 2");
			s.Run(1);
			s.Line("call UISelectedObjectWidget.OnButtonClick 1");
			s.Run(1);
			s.Line("call UIFormInfoAndUpgrade.UpgradeButtonClicked");
			s.Run(1);
			// The selection stays, its form hidden behind the drone's work: its finish now button's handler.
			var selected = (SelectObjectTool)App.get.CityMapView.ActiveTool.ChildTool;
			selected.ActionClickedHandler(new UIEventArgsWithObj(null, "finish_now"));
			s.Run(2);
			Flush(s);
			var mine = Get(Section(s, "map"), "2");
			var resources = Get(Section(s, "user"), "resources");
			Assert.Equal(new object[] { 11102, 2, 700, 49, 1 }, new[] { mine["code"], mine["state"], resources["uranium"], resources["spice"], resources["builders"] });
			s.Restart();
			Assert.Equal(11102, App.get.CityMapView.FindObjectById(2).Code);
			Assert.True(App.get.CityMapView.FindObjectById(2).ObjStateIsNormal());
		}
	}

	// The command center's edit_base opens the layouts (SelectBaseTool); the editor's save is apply_base_edit with the
	// moved objects' cells, which the server writes into the map: the next start has the storage where it was put.
	[Fact]
	public void AnEditedLayoutIsSaved()
	{
		using (var s = new Session("home-layout"))
		{
			s.Run(3);
			s.Line("touch 1");
			s.Run(1);
			s.Line("call UISelectedObjectWidget.OnButtonClick 1");
			s.Run(1);
			Assert.IsType<SelectBaseTool>(App.get.CityMapView.ActiveTool.ChildTool.ChildTool);
			var moved = new Dictionary<int, Dictionary<string, int>> { { 3, new Dictionary<string, int> { { "x", 60 }, { "y", 30 } } } };
			new ApplyBaseEditAction(moved, SyncQueue.get.serverTimeSec).Execute(false, true, true, true);
			App.get.CityMapView.SendActions(true);
			s.Run(2);
			var storage = Get(Section(s, "map"), "3");
			Assert.Equal(new object[] { 60, 30 }, new[] { storage["x"], storage["y"] });
			s.Restart();
			Int2 cell = App.get.CityMapView.FindObjectById(3).Position;
			Assert.Equal(new[] { 60, 30 }, new[] { cell.x, cell.y });
		}
	}

	// The rules the jobs rest on: no upgrade without its cost, no finish before its time, a cancelled upgrade gives the
	// cost and the builder back and the old level, a collect gives what the mine made in its time.
	[Fact]
	public void RulesOfCostTimeAndCancel()
	{
		using (var s = new Session("home-rules"))
		{
			Get(Section(s, "user"), "resources")["uranium"] = 100;
			s.Restart();
			Assert.Equal("insufficient_resource", Error(new Upgrade2Action(11101, 2, 2)));
			Get(Section(s, "user"), "resources")["uranium"] = 1000;
			Get(Section(s, "map"), "2")["collected_at"] = (int)GameServer.Now - 3600;
			s.Restart();
			new CollectAction(11101, 2, 2).Execute(false);
			Assert.True(string.IsNullOrEmpty(new Upgrade2Action(11101, 2, 2).Execute(true, true, true, true)));
			new Upgrade2Action(11101, 2, 2).Execute(false);
			App.get.CityMapView.SendActions(true);
			Assert.Equal("too_early_to_finish", Error(new OnFinishAction(11102, 1, 2, SyncQueue.get.serverTimeSec)));
			new CancelAction(11102, 1, 2).Execute(false);
			App.get.CityMapView.SendActions(true);
			Flush(s);
			var mine = Get(Section(s, "map"), "2");
			var resources = Get(Section(s, "user"), "resources");
			Assert.Equal(new object[] { 11101, 2, 1000, 1, 1100 },
				new[] { mine["code"], mine["state"], resources["uranium"], resources["builders"], resources["minerals"] });
		}
	}
}
