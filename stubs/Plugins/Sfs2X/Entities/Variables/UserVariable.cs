// Stands in for SmartFoxServer's client Sfs2X: a named value that the server keeps for a user.
namespace Sfs2X.Entities.Variables
{
	public interface UserVariable
	{
		string Name { get; }

		object Value { get; }
	}
}
