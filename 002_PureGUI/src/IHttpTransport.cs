using System;

/// <summary>
/// A way of sending a request to the game's server; cb gets the answer and the error.
/// </summary>
public interface IHttpTransport
{
	void sendRest(HttpRequest request, Action<string, string> cb);
}
