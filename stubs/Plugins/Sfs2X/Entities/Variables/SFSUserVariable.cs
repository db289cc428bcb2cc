// Stands in for SmartFoxServer's client Sfs2X: a named value that the server keeps for a user.
namespace Sfs2X.Entities.Variables
{
	public class SFSUserVariable : UserVariable
	{
		public string Name { get; private set; }

		public object Value { get; private set; }

		public SFSUserVariable(string name, object value)
		{
			Name = name;
			Value = value;
		}
	}
}
