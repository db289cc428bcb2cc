// Stands in for SmartFoxServer's client Sfs2X: a user logged in to the server.
using Newtonsoft.Json.Linq;

namespace Sfs2X.Entities
{
	public class User
	{
		public int Id { get; private set; }

		public string Name { get; private set; }

		public User(int id, string name)
		{
			Id = id;
			Name = name;
		}

		/// <summary>From the wire form {"id": 1, "name": "..."}.</summary>
		internal static User FromJson(JToken json)
		{
			return new User((int)json["id"], (string)json["name"]);
		}
	}
}
