// Stands in for SmartFoxServer's client Sfs2X: a listener of SmartFox events.
namespace Sfs2X.Core
{
	public delegate void EventListenerDelegate(BaseEvent evt);
}
