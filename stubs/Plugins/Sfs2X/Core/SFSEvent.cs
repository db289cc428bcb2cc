// Stands in for SmartFoxServer's client Sfs2X: the names of the events that SmartFox raises.
namespace Sfs2X.Core
{
	public static class SFSEvent
	{
		/// <summary>Params: success (bool), errorMessage (string).</summary>
		public const string CONNECTION = "connection";
		/// <summary>Never raised: there is no HTTP fallback.</summary>
		public const string CONNECTION_ATTEMPT_HTTP = "connectionAttemptHttp";
		/// <summary>Params: reason (a ClientDisconnectionReason).</summary>
		public const string CONNECTION_LOST = "connectionLost";
		/// <summary>Never raised: a lost connection is not resumed.</summary>
		public const string CONNECTION_RESUME = "connectionResume";
		/// <summary>Never raised: a lost connection is not retried.</summary>
		public const string CONNECTION_RETRY = "connectionRetry";
		/// <summary>Never raised: a socket fault ends the connection (CONNECTION_LOST).</summary>
		public const string SOCKET_ERROR = "socketError";
		/// <summary>Params: user (User), zone (string), data (SFSObject).</summary>
		public const string LOGIN = "login";
		/// <summary>Params: errorMessage (string), errorCode (short).</summary>
		public const string LOGIN_ERROR = "loginError";
		public const string LOGOUT = "logout";
		/// <summary>Params: room (SFSRoom), sender (User), message (string), data (SFSObject or null).</summary>
		public const string PUBLIC_MESSAGE = "publicMessage";
		/// <summary>Never raised: the room list is not kept.</summary>
		public const string ROOM_ADD = "roomAdd";
		/// <summary>Params: room (SFSRoom).</summary>
		public const string ROOM_JOIN = "roomJoin";
		/// <summary>Params: errorMessage (string), errorCode (short).</summary>
		public const string ROOM_JOIN_ERROR = "roomJoinError";
		/// <summary>Never raised: rooms are not created from the client.</summary>
		public const string ROOM_CREATION_ERROR = "roomCreationError";
		/// <summary>Params: user (User), room (SFSRoom).</summary>
		public const string USER_ENTER_ROOM = "userEnterRoom";
		/// <summary>Params: user (User), room (SFSRoom).</summary>
		public const string USER_EXIT_ROOM = "userExitRoom";
		/// <summary>Params: cmd (string), params (SFSObject), sourceRoom (int, when the server names a room).</summary>
		public const string EXTENSION_RESPONSE = "extensionResponse";
		/// <summary>Params: lagValue (int, half the round trip of a ping in milliseconds).</summary>
		public const string PING_PONG = "pingPong";
	}
}
