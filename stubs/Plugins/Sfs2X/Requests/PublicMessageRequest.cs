// Stands in for SmartFoxServer's client Sfs2X: a chat message to everyone in a room.
using Newtonsoft.Json.Linq;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;

namespace Sfs2X.Requests
{
	public class PublicMessageRequest : BaseRequest
	{
		private readonly string message;
		private readonly SFSObject parameters;
		private readonly Room targetRoom;

		public PublicMessageRequest(string message, SFSObject parameters, Room targetRoom)
		{
			this.message = message;
			this.parameters = parameters;
			this.targetRoom = targetRoom;
		}

		internal override JObject ToMessage()
		{
			return new JObject {
				{ "t", "publicMessage" }, { "room", targetRoom.Id }, { "message", message },
				{ "params", parameters == null ? null : parameters.ToJson() }
			};
		}
	}
}
