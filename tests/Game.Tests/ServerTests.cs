using System.Collections.Generic;
using Xunit;

[Collection("EngineHost")]
public class ServerTests
{
	// The start reaches the home base from the server's world, drones on it; what a sync's changes built is there at the next start.
	[Fact]
	public void StartReachesTheBaseAndTheNextStartSeesWhatWasBuilt()
	{
		using (var s = new Session("server"))
		{
			Assert.Equal(40101, App.get.CityMapView.FindObjectById(1).Code);
			Assert.NotEmpty(App.get.CityMapView.Drones);
			var build = new Dictionary<string, object>
			{
				{ "cmd", "build" }, { "object_code", 30301 }, { "object_id", 4 }, { "at", (int)GameServer.Now },
				{ "changes", "map/4/code=30301,map/4/state=2,map/4/x=30,map/4/y=30,user/buildings/30300=2" },
			};
			App.get.SendRequest(new SyncData.SystemRequest { actions = new List<Dictionary<string, object>> { build } }, ActionType.server);
			var map = (Dictionary<string, object>)s.Player.World["map"];
			for (int i = 0; i < 100 && !map.ContainsKey("4"); i++)
			{
				s.Run(0.1f);
			}
			s.Restart();
			Assert.Equal(30301, App.get.CityMapView.FindObjectById(4).Code);
		}
	}
}
