// Stands in for SmartFoxServer's client Sfs2X: a room that this client joined.
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Sfs2X.Entities
{
	public class SFSRoom : Room
	{
		public int Id { get; private set; }

		public string Name { get; private set; }

		public string GroupId { get; private set; }

		public List<User> UserList { get; private set; }

		public SFSRoom(int id, string name, string groupId)
		{
			Id = id;
			Name = name;
			GroupId = groupId;
			UserList = new List<User>();
		}

		/// <summary>From the wire form {"id": 1, "name": "...", "groupId": "...", "users": [user, ...]}.</summary>
		internal static SFSRoom FromJson(JToken json)
		{
			SFSRoom room = new SFSRoom((int)json["id"], (string)json["name"], (string)json["groupId"] ?? "default");
			JArray users = json["users"] as JArray;
			if (users != null) {
				foreach (JToken user in users) {
					room.UserList.Add(User.FromJson(user));
				}
			}
			return room;
		}
	}
}
