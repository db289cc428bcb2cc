// Stands in for SmartFoxServer's client Sfs2X: a set of named values sent to or from the server.
namespace Sfs2X.Entities.Data
{
	public interface ISFSObject
	{
		bool ContainsKey(string key);

		int GetInt(string key);
	}
}
