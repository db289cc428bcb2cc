// Squads, chat and donations, the squad war, top lists and visits, from the start against the server stand-in in the
// process; the second player is one the server keeps, whose SmartFox side is a SmartFox client of the Sfs2X stand-in.
using System.Collections.Generic;
using System.Linq;
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;
using Sfs2X.Util;
using UnityEngine;
using Xunit;

/// <summary>
/// In the EngineHost collection with the other tests that boot a Session: the client's frames, time
/// and singletons belong to the whole process.
/// </summary>
[Collection("EngineHost")]
public class SquadTests
{
	// The client's player with the squad building built (and two units to give), and a second player the server keeps.
	static Player Setup(Session s, int fame = 0)
	{
		// The edits go into the server's copy of the client's player, not the client; the save and
		// restart below are what make the client's next start read them.
		var world = s.Player.World;
		((Dictionary<string, object>)world["map"])["4"] = new Dictionary<string, object> { { "code", 45201 }, { "x", 44 }, { "y", 44 }, { "state", 2 } };
		var user = (Dictionary<string, object>)world["user"];
		// A built squad building with a donation limit, the same shape Kept gives the second
		// player, so both may create, join and donate.
		user["squad"] = new Dictionary<string, object> { { "built", 1 }, { "donate_limit", 10 } };
		((Dictionary<string, object>)user["stats"])["fame"] = fame;
		// The army is replaced by one kind, code 1101, two of it: after one is donated the chat
		// test expects 2 - 1 = 1 left.
		world["army"] = new Dictionary<string, object> { { "1101", new Dictionary<string, object> { { "count", 2 } } } };
		s.Player.Save();
		s.Restart();
		// Bravo's fame is 30, so with the client's player at 10 (the top test) Bravo ranks first.
		return Kept(s, "b0b0b0b0b0", "Bravo", 30);
	}

	// The client's player, the commander of Alpha, and Bravo in it.
	static Player InOneSquad(Session s)
	{
		// Squads are made through the server's handlers straight away, with no client screen;
		// SquadOf is read after the create, so the id Bravo joins is that of Alpha.
		Player b = Setup(s);
		s.Server.On_squad_create(s.Player, Act("name", "Alpha"), Reply());
		s.Server.On_squad_join_open(b, Act("squad_id", s.Server.SquadOf(s.Player.Id).id), Reply());
		// The restart lets the client's start load the squad it now commands.
		s.Restart();
		return b;
	}

	/// <summary>
	/// A player the server keeps by this id and name, given fame and a built squad building; unlike
	/// Setup it neither saves nor restarts.
	/// </summary>
	static Player Kept(Session s, string id, string name, int fame)
	{
		Player p = s.Server.GetPlayer(id, name);
		var user = (Dictionary<string, object>)p.World["user"];
		((Dictionary<string, object>)user["stats"])["fame"] = fame;
		user["squad"] = new Dictionary<string, object> { { "built", 1 }, { "donate_limit", 10 } };
		return p;
	}

	/// <summary>
	/// The reply each handler writes into: flags such as squadwar_opponent go under system, others
	/// (squad_create_failure, opponent) at its top.
	/// </summary>
	static Dictionary<string, object> Reply()
	{
		return new Dictionary<string, object> { { "system", new Dictionary<string, object>() } };
	}

	/// <summary>
	/// A handler's arguments with a single key.
	/// </summary>
	static Dictionary<string, object> Act(string name, object value)
	{
		return new Dictionary<string, object> { { name, value } };
	}

	// The kept player's SmartFox side: logged in with its password, in its squad's room.
	static SmartFox Sfs(Session s, Player p, List<BaseEvent> events)
	{
		// Nothing happens until Connect at the end: connection, then login, then the room join
		// follow one another through these listeners.
		var sfs = new SmartFox();
		sfs.AddEventListener(SFSEvent.CONNECTION, e => {
			var login = new SFSObject();
			// The password comes from the squad fields the server adds to a reply for this player,
			// read when the connection event arrives.
			login.PutUtfString("pass", (string)ReplyOf(s, p)["login_password"]);
			login.PutUtfString("name", p.Id);
			sfs.Send(new LoginRequest(p.Id, "0", "GalaxyControl", login));
		});
		// The room is named from the player's squad at login time, so the player must be in a
		// squad by then: SquadOf gives null for one in none, as the rules test checks.
		sfs.AddEventListener(SFSEvent.LOGIN, e => sfs.Send(new JoinRoomRequest("stage_squad_" + s.Server.SquadOf(p.Id).id)));
		foreach (string type in new[] { SFSEvent.PUBLIC_MESSAGE, SFSEvent.EXTENSION_RESPONSE, SFSEvent.ROOM_JOIN }) {
			// The test reads the list under the same lock, so each event is added under it.
			sfs.AddEventListener(type, e => { lock (events) events.Add(e); });
		}
		sfs.Connect(new ConfigData { Host = "127.0.0.1", Port = s.Server.Sfs.Port });
		return sfs;
	}

	/// <summary>
	/// A fresh reply filled by AddSquadFields; Sfs takes only its login_password.
	/// </summary>
	static Dictionary<string, object> ReplyOf(Session s, Player p)
	{
		var reply = Reply();
		s.Server.AddSquadFields(p, reply);
		return reply;
	}

	[Fact]
	public void TwoPlayersInOneSquad()
	{
		// Disposed at the method's end: the client quits, the server stops and the scene is
		// cleared.
		using var s = new Session("squad-join");
		Player b = Setup(s);
		s.Line("call UIFormSquadButton.SquadButtonClicked");
		s.Run(1);
		s.Line("call UIFormSearchJoinCreateSquad.CreateSheetButtonClicked");
		s.Line("call UIFormSearchJoinCreateSquad.OnNewSquadNameTriggerClicked NewSquadNameSprite");
		s.Run(1);
		s.Line("type Alpha Wing");
		s.Run(0.5f);
		s.Line("call UIFormSearchJoinCreateSquad.CreateSquadButtonClicked");
		s.Run(1);
		s.Line("call UIFormMessageBox.YesClickHandler");
		s.Run(3);
		// The server has the typed name, and the client's model holds the id of that same squad.
		GameServer.Squad squad = s.Server.SquadOf(s.Player.Id);
		Assert.Equal("Alpha Wing", squad.name);
		Assert.Equal(squad.id, LibModel.get.squadId);
		// Bravo joins on the server side while the client runs; the members list must reach the
		// client in these frames, with no restart.
		s.Server.On_squad_join_open(b, Act("squad_id", squad.id), Reply());
		s.Run(4);
		// OrderBy sorts false before true, so the client's player comes first and Bravo after,
		// whatever order the members arrive in.
		Assert.Equal(new[] { s.Player.Id, b.Id }, LibModel.get.OurSquadInfo.members.Select(m => m.uid).OrderBy(u => u != s.Player.Id).ToArray());
	}

	[Fact]
	public void ChatReachesTheOtherAndADonatedUnitArrives()
	{
		using var s = new Session("squad-chat");
		Player b = InOneSquad(s);
		s.Run(3);
		var events = new List<BaseEvent>();
		// Bravo's side is connected only once the client is in the squad's room, and two seconds
		// are given for its login and join.
		SmartFox other = Sfs(s, b, events);
		s.Run(2);
		// The client's player types a message into the squad chat and sends it; Bravo's side gets it.
		s.Line("call UIFormSquadButton.SquadButtonClicked");
		s.Run(2);
		s.Line("call UIFormSquadControl.OnIputFieldClicked MessageTextInput");
		s.Run(1);
		s.Line("type hello Bravo");
		s.Run(0.5f);
		s.Line("call UIFormSquadControl.SendButtonClicked");
		s.Run(2);
		lock (events) Assert.Contains(events, e => e.Params.Contains("message") && ((string)e.Params["message"]).Contains("hello Bravo"));
		// Bravo asks for units; the client's player gives one through its own donation queue.
		s.Server.On_send_request(b, Act("message", "need units"), Reply());
		s.Run(2);
		SyncData.ChatMessage request = SmartFoxManager.get.SquadMessages().Last(m => m.type == ChatMessageMode.DonateMessage);
		// One unit of 1101 to Bravo: the server counts it in Bravo's online dntu, and the client's
		// count goes from 2 to 1.
		DonateData.EnqueueAction(request.sender_uid, request.sender_name, 1101, 1, false, 0);
		s.Run(4);
		Assert.Equal(1, ((Dictionary<string, object>)((Dictionary<string, object>)b.World["online"])["dntu"])["1101"]);
		Assert.Equal(1, LibModel.get.Get("army", "1101", "count"));
		lock (events) Assert.Contains(events, e => (string)e.Params["cmd"] == "squad_unit_donated");
		// The client's player thanks Bravo; after a restart the chat's history comes back in the order it was written.
		s.Line("call UIFormSquadControl.OnIputFieldClicked MessageTextInput");
		s.Run(1);
		s.Line("type thanks Bravo");
		s.Run(0.5f);
		s.Line("call UIFormSquadControl.SendButtonClicked");
		s.Run(2);
		s.Restart();
		s.Run(3);
		// Bravo's request sits between the two typed messages, so the history after the restart
		// keeps the order they were written in, across senders.
		Assert.Equal(new[] { "hello Bravo", "need units", "thanks Bravo" }, SmartFoxManager.get.SquadMessages().Select(m => m.message));
		other.Disconnect();
	}

	[Fact]
	public void SquadWarReachesItsResults()
	{
		using var s = new Session("squad-war");
		Player b = Setup(s);
		s.Server.On_squad_create(s.Player, Act("name", "Alpha"), Reply());
		// Charlie's squad, Crows, is the one the war is matched against (see the enemy's name
		// checked after the loop).
		s.Server.On_squad_create(Kept(s, "c0c0c0c0c0", "Charlie", 5), Act("name", "Crows"), Reply());
		s.Restart();
		s.Line("call UIFormSquadButton.SquadWarButtonClicked");
		s.Run(1);
		s.Line("call UIFormMessageBox.YesClickHandler");
		s.Run(3);
		s.Line("call UIFormSelectWarMembers.StartWarButtonClicked");
		s.Run(2);
		GameServer.Squad squad = s.Server.SquadOf(s.Player.Id);
		// State 1 once the war is started; each tick below, with war_until set to now, moves it
		// one step: 1 to 2, to 3, to 4.
		Assert.Equal(1, squad.war_state);
		foreach (int state in new[] { 2, 3, 4 }) {
			squad.war_until = GameServer.Now;
			s.Server.TickWar(squad);
			Assert.Equal(state, squad.war_state);
			// Attacks are tried only in state 3, the only state of the three where the test looks
			// at the attack handler.
			if (state == 3) {
				var reply = Reply();
				s.Server.On_squadwar_attack(s.Player, Act("squadwar_opponent", "c0c0c0c0c0"), reply);
				// The reply carries Charlie's world object itself, not a copy.
				Assert.Same(GameServer.Players["c0c0c0c0c0"].World, reply["opponent"]);
				Assert.Equal(true, ((Dictionary<string, object>)reply["system"])["squadwar_opponent"]);
				// The war battle's stars are the enemy base's defence status.
				s.Server.On_battle(s.Player, new Dictionary<string, object> { { "squadwar", true }, { "stars", 3 }, { "at", GameServer.Now } }, Reply());
				// The battle's 3 stars show as the enemy row's defence_status.
				Assert.Equal(3, ((List<Dictionary<string, object>>)s.Server.SquadInfo(squad, true)["squad_war_enemy"])[0]["defence_status"]);
				// The war map shows the enemy's base beside ours.
				s.Restart();
				s.Line("call UIFormSquadButton.SquadWarButtonClicked");
				s.Run(3);
				Assert.Contains(Object.FindObjectsOfType<AsteroidBubbleSquadWar>(), bubble => bubble.playerName.text.Contains("Charlie"));
				// The attack's row names the battle kept for it, the replay's ident.
				Assert.Equal("1", LibModel.get.OurSquadInfo.GetAttacks()[0].ident);
			}
		}
		Assert.Equal("Crows", s.Server.Squads.squads.First(e => e.id == squad.enemy_id).name);
		s.Restart();
		s.Line("call UIFormSquadButton.SquadWarButtonClicked");
		s.Run(2);
		// After state 4 the war button opens the results tool, as the latest child of the active
		// tool.
		Assert.IsType<SquadWarResultsTool>(App.get.CityMapView.ActiveTool.GetLatestChildOrOurself());
	}

	[Fact]
	public void TopRanksByFameAndAVisitLoadsTheOtherBase()
	{
		using var s = new Session("squad-top");
		Player b = Setup(s, 10);
		s.Line("call UIFormRanksButton.ButtonClicked");
		s.Run(1);
		s.Line("call UIFormTop.TopPlayersSheetButtonClicked");
		s.Run(3);
		// Bravo at 30 fame ranks above the client's player at 10, named Commander.
		Assert.Equal(new[] { "Bravo", "Commander" }, TopHelper.get.TopPlayers.top100.Select(t => t.name).ToArray());
		s.Line("call UIFormTop.TypedItemClicked TopPlayersScroll/ui_layout/0");
		s.Run(1);
		// Row 0 is Bravo; the first item of its menu is the visit.
		s.Line("call UIFormTop.MenuItemClicked SelectedItemWidgetMenu/SelectedItemWidgetMenu0/Button");
		s.Run(4);
		Assert.Equal(AppState.Visit, App.get.AppState);
		Assert.Equal("Bravo", UserInfo.get.visitUserName);
		s.Line("call UIFormVisit.ReturnHomeButtonClicked");
		s.Run(4);
		Assert.Equal(AppState.Builder, App.get.AppState);
	}

	[Fact]
	public void TheCommanderPromotesAndKicksThroughTheMembersMenuAndLeaves()
	{
		using var s = new Session("squad-roles");
		Player b = InOneSquad(s);
		GameServer.Squad squad = s.Server.SquadOf(s.Player.Id);
		s.Line("call UIFormSquadButton.SquadButtonClicked");
		s.Run(2);
		// Bravo's row, its menu: promote to commander, promote to sergeant, kick, visit.
		s.Line("call UIFormSquadControl.TypedItemClicked SquadMembersScrollList/ui_layout/0");
		// The second item is promote to sergeant: Bravo's role becomes 1.
		s.Line("call UIFormSquadControl.MenuItemClicked ButtonsMenu/ButtonsMenu1/Button");
		s.Run(1);
		s.Line("call UIFormMessageBox.YesClickHandler");
		s.Run(3);
		Assert.Equal(1, squad.members.First(m => m.uid == b.Id).role);
		// The row stays selected after the action: a tap unselects it, the next opens its menu again.
		s.Line("call UIFormSquadControl.TypedItemClicked SquadMembersScrollList/ui_layout/0");
		s.Line("call UIFormSquadControl.TypedItemClicked SquadMembersScrollList/ui_layout/0");
		// The third item is the kick: only the client's player is left.
		s.Line("call UIFormSquadControl.MenuItemClicked ButtonsMenu/ButtonsMenu2/Button");
		s.Run(1);
		s.Line("call UIFormMessageBox.YesClickHandler");
		s.Run(3);
		Assert.Equal(new[] { s.Player.Id }, squad.members.Select(m => m.uid).ToArray());
		// Saving the squad's settings from its info (the action's check refuses them here) leaves no Connecting box waiting.
		s.Line("call UIFormSquadControl.SquadInfoPlateMenuButtonClicked SquadInfoRequestButton");
		// The first item of the plate menu opens the squad's info.
		s.Line("call UIFormSquadControl.MenuItemClicked ButtonsMenu/ButtonsMenu0/Button");
		s.Run(3);
		s.Line("call UIFormSquadInfo.SaveSquadEditChangesClicked");
		s.Run(1);
		s.Line("call UIFormMessageBox.YesClickHandler");
		s.Run(3);
		Assert.IsNotType<MessageBoxTool>(App.get.CityMapView.ActiveTool.GetLatestChildOrOurself());
		s.Line("call UIFormSquadInfo.CloseButtonClicked");
		s.Run(1);
		// The squad's plate menu: view info, commander message, leave.
		s.Line("call UIFormSquadControl.SquadInfoPlateMenuButtonClicked SquadInfoRequestButton");
		// The third item is leave; the commander, left alone, ends in no squad.
		s.Line("call UIFormSquadControl.MenuItemClicked ButtonsMenu/ButtonsMenu2/Button");
		s.Run(1);
		s.Line("call UIFormMessageBox.YesClickHandler");
		s.Run(3);
		Assert.Null(s.Server.SquadOf(s.Player.Id));
	}

	[Fact]
	public void FullOrClosedSquadsAndTakenNamesAreRefused()
	{
		using var s = new Session("squad-rules");
		Player b = Setup(s);
		Player c = Kept(s, "c0c0c0c0c0", "Charlie", 0);
		// Bravo's squad with Charlie in it is full, so the client's join leaves it in none.
		s.Server.On_squad_create(b, Act("name", "Bravo Team"), Reply());
		int id = s.Server.SquadOf(b.Id).id;
		s.Server.On_squad_join_open(c, Act("squad_id", id), Reply());
		s.Server.On_squad_join_open(s.Player, Act("squad_id", id), Reply());
		Assert.Null(s.Server.SquadOf(s.Player.Id));
		var closed = new Dictionary<string, object> { { "name", "Shut" }, { "type", 2 } };
		var reply = Reply();
		// A name differing only in case is taken: the create fails.
		s.Server.On_squad_create(s.Player, new Dictionary<string, object> { { "name", "bravo team" } }, reply);
		Assert.True((bool)reply["squad_create_failure"]);
		Player d = Kept(s, "d0d0d0d0d0", "Delta", 0);
		// Type 2 makes the squad closed: neither an open join nor a request gets in, and no
		// request is kept.
		s.Server.On_squad_create(d, closed, Reply());
		s.Server.On_squad_join_open(s.Player, Act("squad_id", s.Server.SquadOf(d.Id).id), Reply());
		s.Server.On_squad_send_request(s.Player, Act("squad_id", s.Server.SquadOf(d.Id).id), Reply());
		Assert.Null(s.Server.SquadOf(s.Player.Id));
		Assert.Empty(s.Server.SquadOf(d.Id).requests);
		// Choosing a name follows the same case-blind check: "bravo" is refused, "Echo" is taken
		// and becomes the player's name.
		Assert.Equal("false", ((Dictionary<string, object>)s.Server.Route_choose_name(s.Player, Act("name", "bravo")))["result"]);
		Assert.Equal("true", ((Dictionary<string, object>)s.Server.Route_choose_name(s.Player, Act("name", "Echo")))["result"]);
		Assert.Equal("Echo", s.Player.Name);
	}
}
