// Stands in for SmartFoxServer's client Sfs2X: a command for the server's extension.
using Newtonsoft.Json.Linq;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;

namespace Sfs2X.Requests
{
	public class ExtensionRequest : BaseRequest
	{
		private readonly string extCmd;
		private readonly SFSObject parameters;
		private readonly Room room;

		/// <summary>useUDP is taken and not used: every request goes over the one TCP connection.</summary>
		public ExtensionRequest(string extCmd, SFSObject parameters, Room room = null, bool useUDP = false)
		{
			this.extCmd = extCmd;
			this.parameters = parameters;
			this.room = room;
		}

		internal override JObject ToMessage()
		{
			return new JObject {
				{ "t", "extension" }, { "cmd", extCmd },
				{ "params", parameters == null ? new JObject() : parameters.ToJson() },
				{ "room", room == null ? null : (int?)room.Id }
			};
		}
	}
}
