// Stands in for SmartFoxServer's client Sfs2X: an event and its named values.
using System.Collections;

namespace Sfs2X.Core
{
	public class BaseEvent
	{
		public IDictionary Params { get; private set; }

		public BaseEvent(IDictionary parameters)
		{
			Params = parameters;
		}
	}
}
