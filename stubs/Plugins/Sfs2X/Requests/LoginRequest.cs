// Stands in for SmartFoxServer's client Sfs2X: logs in to a zone.
using Newtonsoft.Json.Linq;
using Sfs2X.Entities.Data;

namespace Sfs2X.Requests
{
	public class LoginRequest : BaseRequest
	{
		private readonly string userName;
		private readonly string password;
		private readonly string zoneName;
		private readonly SFSObject parameters;

		public LoginRequest(string userName, string password, string zoneName, SFSObject parameters)
		{
			this.userName = userName;
			this.password = password;
			// A null zone is sent as null here; Sfs2X would use the zone named in the ConfigData.
			this.zoneName = zoneName;
			this.parameters = parameters;
		}

		internal override JObject ToMessage()
		{
			return new JObject {
				{ "t", "login" }, { "userName", userName }, { "password", password }, { "zoneName", zoneName },
				{ "params", parameters == null ? null : parameters.ToJson() }
			};
		}
	}
}
