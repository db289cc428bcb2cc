// Stands in for SmartFoxServer's client Sfs2X: leaves a joined room.
using Newtonsoft.Json.Linq;
using Sfs2X.Entities;

namespace Sfs2X.Requests
{
	public class LeaveRoomRequest : BaseRequest
	{
		private readonly Room room;

		public LeaveRoomRequest(Room room)
		{
			this.room = room;
		}

		internal override JObject ToMessage()
		{
			return new JObject { { "t", "leaveRoom" }, { "room", room.Id } };
		}
	}
}
