using System.Collections.Generic;
using System.Reflection;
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

	// From the shop (build button, Defences, the turret, the placed preview's accept) a turret is built: the drone goes
	// to work and on_finish comes after its time; the server keeps it built, and the next start shows it.
	[Fact]
	public void ATurretIsBuiltFromTheShop()
	{
		using (var s = new Session("home-build"))
		{
			s.Run(3);
			s.Line("call UIFormShopButton.ButtonClicked");
			s.Run(1);
			s.Line("call UIFormShop.OpenShopCategory Defences");
			s.Run(1);
			s.Line("call UIShopItem.Click 0");   // the list's item: its button's call
			s.Run(1);
			s.Line("call UISelectedObjectWidget.OnButtonClick 0");   // the placed preview's accept
			s.Run(1);
			Assert.Equal(1, Get(Section(s, "user"), "resources")["builders"]);   // nothing sent yet
			Assert.Equal(0, LibModel.get.Get("user", "resources", "builders"));   // the drone at work
			s.Run(5);
			Flush(s);
			var turret = Get(Section(s, "map"), "4");
			var resources = Get(Section(s, "user"), "resources");
			Assert.Equal(new object[] { 10101, 2, 800, 1 }, new[] { turret["code"], turret["state"], resources["minerals"], resources["builders"] });
			s.Restart();
			Assert.Equal(10101, App.get.CityMapView.FindObjectById(4).Code);
			Assert.True(App.get.CityMapView.FindObjectById(4).ObjStateIsNormal());
		}
	}

	// A building's time runs out while the base is shown: the dry check before its on_finish runs nothing, so the drone
	// comes back once (the drones counter reads 1/1) and one on_finish goes to the server.
	[Fact]
	public void AFinishedBuildingGivesItsDroneBackOnce()
	{
		using (var s = new Session("home-finish"))
		{
			Section(s, "map")["4"] = Obj("code", 10101, "x", 0, "y", 0, "state", 1, "at", (int)GameServer.Now + 3);
			Get(Section(s, "user"), "resources")["builders"] = 0;
			s.Restart();
			s.Run(5);
			Assert.Equal(1, UserInfo.get.builders);   // the drones counter's
			Flush(s);
			Assert.Equal(new object[] { 2, 1 }, new[] { Get(Section(s, "map"), "4")["state"], Get(Section(s, "user"), "resources")["builders"] });
		}
	}

	// A 2x2 building (the turret), moved: touched, its move pressed, dragged to a cell and accepted, stands in that cell (the
	// cell under a point is the nearest one; the middle of an even-sized object is half a cell back).
	[Fact]
	public void AnEvenSizedBuildingIsMovedWhereItIsPut()
	{
		using (var s = new Session("home-move"))
		{
			Section(s, "map")["4"] = Obj("code", 10101, "x", 4, "y", -16, "state", 2);
			s.Restart();
			s.Run(3);
			// A long press shows the building's selection plate; the finger lifted (after it moved the camera) takes it away.
			s.Line("drag 4 6 -16");
			Assert.Null(typeof(MainBuilderTool).GetField("_objectSelectionPlane", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(App.get.CityMapView.ActiveTool));
			s.Line("touch 4");
			s.Run(1);
			s.Line("call UIFormSelectedObject.ClickHandler move");
			s.Run(1);
			s.Line("drag 4 6 -16");
			s.Run(1);
			s.Line("call UIFormSelectedObject.ClickHandler accept");
			s.Run(1);
			Flush(s);
			var turret = Get(Section(s, "map"), "4");
			Assert.Equal(new object[] { 6, -16 }, new[] { turret["x"], turret["y"] });
		}
	}

	// The command center's edit_base opens the layouts (SelectBaseTool) once the form's show has ended; the active layout is
	// edited (BaseEditorTool): the storage, touched, is dragged to a cell and accepted; save is apply_base_edit with the moved
	// objects' cells, which the server writes into the map: the next start has the storage where it was put.
	[Fact]
	public void AnEditedLayoutIsSaved()
	{
		using (var s = new Session("home-layout"))
		{
			s.Run(3);
			s.Line("touch 1");
			s.Run(1);
			s.Line("call UISelectedObjectWidget.OnButtonClick 1");
			s.Run(2);
			s.Line("call UIFormManageBase.EditBaseClickHandler");
			s.Run(1);
			s.Line("call UIFormMessageBox.YesClickHandler");
			s.Run(2);
			Assert.IsType<BaseEditorTool>(App.get.CityMapView.ActiveTool);
			s.Line("touch 3");
			s.Run(1);
			s.Line("drag 3 10 5");
			s.Line("call UISelectedObjectWidget.OnButtonClick 0");   // accept
			s.Run(1);
			s.Line("call UIFormBaseEditor.SaveAndReturn");
			s.Run(2);
			var storage = Get(Section(s, "map"), "3");
			Assert.Equal(new object[] { 10, 5 }, new[] { storage["x"], storage["y"] });
			s.Restart();
			Int2 cell = App.get.CityMapView.FindObjectById(3).Position;
			Assert.Equal(new[] { 10, 5 }, new[] { cell.x, cell.y });
		}
	}

	// The rules the jobs rest on: no upgrade without its cost, no finish before its time, a cancelled upgrade gives the
	// cost back, finish now costs spice by the time left, a collect gives what the mine made in its time.
	[Fact]
	public void RulesOfCostTimeAndCancel()
	{
		using (var s = new Session("home-rules"))
		{
			Get(Section(s, "user"), "resources")["uranium"] = 100;
			s.Restart();
			Assert.Equal("insufficient_resource", Error(new Upgrade2Action(30301, 2, 2)));
			Get(Section(s, "user"), "resources")["uranium"] = 1000;
			Get(Section(s, "map"), "2")["collected_at"] = (int)GameServer.Now - 3600;
			s.Restart();
			new CollectAction(30301, 2, 2).Execute(false);
			Assert.True(string.IsNullOrEmpty(new Upgrade2Action(30301, 2, 2).Execute(true, true, true, true)));
			new Upgrade2Action(30301, 2, 2).Execute(false);
			App.get.CityMapView.SendActions(true);
			Assert.Equal("too_early_to_finish", Error(new OnFinishAction(30302, 1, 2, SyncQueue.get.serverTimeSec)));
			new CancelAction(30302, 1, 2).Execute(false);
			App.get.CityMapView.SendActions(true);
			Assert.Equal(1000, LibModel.get.Get("user", "resources", "uranium"));
			new Upgrade2Action(30301, 2, 2).Execute(false);
			App.get.CityMapView.SendActions(true);
			var finish = new FinishNowAction(30302, 1, 2);
			Assert.Equal("", finish.Execute(true, true, true, true));
			finish.Execute(false);
			App.get.CityMapView.SendActions(true);
			s.Run(2);
			Flush(s);
			var mine = Get(Section(s, "map"), "2");
			var resources = Get(Section(s, "user"), "resources");
			Assert.Equal(new object[] { 30302, 2, 700, 49, 1, 1100 },
				new[] { mine["code"], mine["state"], resources["uranium"], resources["spice"], resources["builders"], resources["minerals"] });
		}
	}

	static Dictionary<string, object> Obj(params object[] pairs)
	{
		var d = new Dictionary<string, object>();
		for (int i = 0; i < pairs.Length; i += 2)
		{
			d[(string)pairs[i]] = pairs[i + 1];
		}
		return d;
	}

	// A factory (with its research centre and military base) orders two units on its order screen, the second cancelled from
	// the queue, the first finished now; a laboratory starts the unit's research from its list and the upgrade form, and its
	// cancel gives it back: the server keeps the finished unit and every cost given back, and the next start has the unit.
	[Fact]
	public void AUnitIsOrderedAndFinishedAndAResearchCancelled()
	{
		using (var s = new Session("home-army"))
		{
			var map = Section(s, "map");
			map["4"] = Obj("code", 50101, "x", 0, "y", 0, "state", 2, "research_id", 5, "spaceport_id", 6);
			map["5"] = Obj("code", 51101, "x", 0, "y", 5, "state", 2, "factory_id", 4);
			map["6"] = Obj("code", 60101, "x", 5, "y", 0, "state", 2, "factory_id", 4);
			map["7"] = Obj("code", 70101, "x", -8, "y", 0, "state", 2);
			Get(Section(s, "user"), "upgrades")["100"] = 101;
			Get(Section(s, "user"), "upgrades")["50100"] = 50101;   // the factory: the lab may research its units
			Get(Section(s, "user"), "limits")["units"] = 20;
			s.Restart();
			s.Run(3);
			s.Line("touch 4");
			s.Run(1);
			s.Line("call UISelectedObjectWidget.OnButtonClick 0");   // order (the factory, 50100, has no info button)
			s.Run(2);
			s.Line("call UIOrderUnitsItemWidget.ItemClick 1");
			s.Run(1);
			s.Line("call UIOrderUnitsItemWidget.ItemClick 1");
			s.Run(1);
			s.Line("call UIOrderUnitsQueueItemWidget.RemoveClick 0");
			s.Run(1);
			s.Line("call UIFormOrderUnits.TrainingButtonClick");   // finish now, for spice
			s.Run(1);
			s.Line("call UIFormMessageBox.YesClickHandler");
			s.Run(1);
			s.Line("call UIFormOrderUnits.OnClose");
			s.Run(1);
			s.Line("touch 7");
			s.Run(1);
			s.Line("call UISelectedObjectWidget.OnButtonClick 3");   // upgrade_unit
			s.Run(2);
			s.Line("call UIFormLaboratoryResearch.LaboratoryOrderItemClicked UnitsItems/1");
			s.Run(2);
			s.Line("call UIFormInfoAndUpgrade.UpgradeButtonClicked");
			s.Run(1);
			Assert.Equal(600, LibModel.get.Get("user", "resources", "uranium"));
			Assert.Equal("too_early_to_finish", Error(new OnFinishAction(70101, 3, 7, SyncQueue.get.serverTimeSec)));
			s.Line("call UIFormInfoAndUpgrade.CancelButtonClicked");
			s.Run(1);
			Flush(s);
			var resources = Get(Section(s, "user"), "resources");
			Assert.Equal(new object[] { 1, 1, 950, 1000, 2 },
				new[] { Get(Get(s.Player.World, "army"), "101")["count"], Get(Get(s.Player.World, "factory_units"), "4")["100"],
					resources["minerals"], resources["uranium"], Get(map, "7")["state"] });
			s.Restart();
			Assert.Single(App.get.CityMapView.UnitsGeneral[101]);
		}
	}

	// The tech lab's create: a statue chosen on its screen is made for its crystals (none without them), finished now for
	// spice; the server keeps the lab holding the finished statue, and the next start has it so.
	[Fact]
	public void AStatueIsCreatedAndFinishedInTheTechLab()
	{
		using (var s = new Session("home-techlab"))
		{
			Section(s, "map")["4"] = Obj("code", 75101, "x", -8, "y", 8, "state", 2);
			var resources = Get(Section(s, "user"), "resources");
			resources["entity_fr"] = 5;
			s.Restart();
			Assert.Equal("insufficient_resource", Error(new CreateAction(75101, 2, 4, 501)));
			resources["entity_fr"] = 50;
			s.Restart();
			s.Run(3);
			s.Line("touch 4");
			s.Run(1);
			s.Line("call UISelectedObjectWidget.OnButtonClick 1");   // create
			s.Run(2);
			s.Line("call UIFormTechLab.StatueItemClicked StatueScroll/ui_layout/0");
			s.Line("call UIFormTechLab.CreateFinishButtonClicked");
			s.Run(2);
			Assert.Equal(3, LibModel.get.Get("map", "4", "state"));   // at work, not finished by the screen's timer
			s.Line("call UIFormTechLab.CreateFinishButtonClicked");   // now finish, for spice
			s.Run(1);
			s.Line("call UIFormMessageBox.YesClickHandler");
			s.Run(2);
			Flush(s);
			var lab = Get(Section(s, "map"), "4");
			Assert.Equal(new object[] { 5, 501, 40, 49 }, new[] { lab["state"], lab["statue"], resources["entity_fr"], resources["spice"] });
			s.Restart();
			Assert.IsType<FullState>(App.get.CityMapView.FindObjectById(4).ObjState);
		}
	}
}
