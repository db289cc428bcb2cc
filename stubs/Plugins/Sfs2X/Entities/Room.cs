// Stands in for SmartFoxServer's client Sfs2X: a room on the server.
using System.Collections.Generic;

namespace Sfs2X.Entities
{
	public interface Room
	{
		int Id { get; }

		string Name { get; }

		string GroupId { get; }

		List<User> UserList { get; }
	}
}
