/*
 * Lazily creates one shared instance that builds WWWwrapper requests. TestInstanceSet can replace
 * that instance, and the virtual Send and Wait let a subclass change how requests are made and
 * awaited.
 */
using System.Collections;

public class NetworkManager
{
	private static NetworkManager _instance = null;

	public static NetworkManager Instance ()
	{
		if (_instance == null) {

			_instance = new NetworkManager ();
		}
		
		return _instance;
	}

	public static void TestInstanceSet (NetworkManager mgr)
	{
		_instance = mgr;
	}

	public virtual WWWwrapper Send (string url, byte[] postData, Hashtable headers)
	{
		var wrapper = new WWWwrapper (url, postData, headers);

		return wrapper;
	}

	public virtual WWWwrapper Send (string url)
	{
		var wrapper = new WWWwrapper (url);

		return wrapper;
	}

	public virtual WWWwrapper Wait (WWWwrapper www)
	{		

		return www;
	}
}
