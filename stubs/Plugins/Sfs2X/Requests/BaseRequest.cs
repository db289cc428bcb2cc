// Stands in for SmartFoxServer's client Sfs2X: a request that SmartFox.Send writes as one line.
using Newtonsoft.Json.Linq;

namespace Sfs2X.Requests
{
	public abstract class BaseRequest
	{
		/// <summary>The request's line on the wire: a JSON object whose "t" names the request.</summary>
		internal abstract JObject ToMessage();
	}
}
