// Stands in for SmartFoxServer's client Sfs2X: the levels of its log messages.
namespace Sfs2X.Logging
{
	public enum LogLevel
	{
		DEBUG = 100,
		INFO = 200,
		WARN = 300,
		ERROR = 400
	}
}
