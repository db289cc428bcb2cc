// Stands in for SmartFoxServer's client Sfs2X: sets named values that the server keeps for this user.
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Sfs2X.Entities.Variables;

namespace Sfs2X.Requests
{
	public class SetUserVariablesRequest : BaseRequest
	{
		private readonly List<UserVariable> userVariables;

		public SetUserVariablesRequest(List<UserVariable> userVariables)
		{
			this.userVariables = userVariables;
		}

		internal override JObject ToMessage()
		{
			JObject variables = new JObject();
			foreach (UserVariable variable in userVariables) {
				variables[variable.Name] = new JValue(variable.Value);
			}
			return new JObject { { "t", "setUserVariables" }, { "variables", variables } };
		}
	}
}
