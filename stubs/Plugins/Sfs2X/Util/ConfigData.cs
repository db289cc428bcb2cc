// Stands in for SmartFoxServer's client Sfs2X: where and how to connect.
namespace Sfs2X.Util
{
	public class ConfigData
	{
		public string Host { get; set; }

		public int Port { get; set; }

		/// <summary>Kept, not used: there is no HTTP tunnel, only the TCP connection.</summary>
		public bool UseBlueBox { get; set; }

		/// <summary>Kept, not used: there is no HTTP tunnel.</summary>
		public int HttpPort { get; set; }

		/// <summary>Kept, not used: the zone goes with each LoginRequest.</summary>
		public string Zone { get; set; }
	}
}
