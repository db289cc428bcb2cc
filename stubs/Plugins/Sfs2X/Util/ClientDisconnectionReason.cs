// Stands in for SmartFoxServer's client Sfs2X: why a connection was lost.
namespace Sfs2X.Util
{
	public static class ClientDisconnectionReason
	{
		public const string MANUAL = "manual";
		public const string BAN = "ban";
		public const string KICK = "kick";
		public const string UNKNOWN = "unknown";
	}
}
