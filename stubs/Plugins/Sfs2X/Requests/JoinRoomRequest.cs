// Stands in for SmartFoxServer's client Sfs2X: joins a room by name or id.
using Newtonsoft.Json.Linq;

namespace Sfs2X.Requests
{
	public class JoinRoomRequest : BaseRequest
	{
		private readonly object id;

		public JoinRoomRequest(object id)
		{
			this.id = id;
		}

		internal override JObject ToMessage()
		{
			return new JObject { { "t", "joinRoom" }, { "room", new JValue(id) } };
		}
	}
}
