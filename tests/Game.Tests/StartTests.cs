/*
 * Boots the client against a bare TCP listener rather than a game server and checks that it
 * reaches its first sync request. The scene and plain singletons are cleared first. Frames then
 * run while a background task waits for a POST whose path starts with /v. Finally the test checks
 * the cipher, the preloader form and that no exception was logged.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

[Collection("EngineHost")]
public class StartTests
{
	static string Repo([CallerFilePath] string path = "")
	{
		return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(path), "..", ".."));
	}

	/// <summary>
	/// Accepts connections one at a time and reads only each request line; other requests are
	/// closed and skipped, so the task completes only on a matching one.
	/// </summary>
	static async Task<string> FirstSyncRequest(TcpListener listener)
	{
		while (true)
		{
			using (TcpClient client = await listener.AcceptTcpClientAsync())
			{
				string line = new StreamReader(client.GetStream()).ReadLine();
				if (line != null && line.StartsWith("POST /v"))
				{
					return line;
				}
			}
		}
	}

	[Fact]
	public void AppReachesTheFirstSyncAtTheServerGiven()
	{
		var listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		try
		{
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			// As at a device's start: no object of the tests before stands in the scene, nor a plain singleton they made
			// (the form manager, the subsystem managers).
			foreach (GameObject left in Object.FindObjectsOfType<GameObject>())
			{
				Object.DestroyImmediate(left);
			}
			typeof(UIFormManager).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
			foreach (System.Type type in typeof(App).Assembly.GetTypes())
			{
				if (type.BaseType != null && type.BaseType.IsGenericType && type.BaseType.GetGenericTypeDefinition() == typeof(SubsystemMgrBase<>))
				{
					// Only the generic base's statics are reset here: bools to false, everything
					// else to null.
					foreach (FieldInfo field in type.BaseType.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static))
					{
						field.SetValue(null, field.FieldType == typeof(bool) ? (object)false : null);
					}
				}
			}
			var exceptions = new System.Collections.Generic.List<string>();
			// Collects logged exceptions with their stacks for the final empty check.
			Application.logMessageReceived += (message, stack, type) => { if (type == LogType.Exception) exceptions.Add(message + stack); };
			Host.Boot(Repo(), Path.Combine(Path.GetTempPath(), "start-tests"), "http://127.0.0.1:" + port);
			// The loop below runs at most 600 frames and stops once the request has arrived and
			// frame passes 60; a request at frame 20 still runs frames 0 to 60.
			Task<string> request = FirstSyncRequest(listener);
			// Up to the first sync, and on through StartApp, which follows it by some frames.
			for (int frame = 0; frame < 600 && !(request.IsCompleted && frame > 60); frame++)
			{
				EngineHost.RunFrame(Host.FrameTime);
				Thread.Sleep(5);
			}
			Assert.True(ProtocolCipher.initialized);
			Assert.True(request.IsCompleted, "no sync request reached the server given");
			Assert.Contains("TopCanvas\n  UIFormPreloader(Clone)", Host.Screen());
			Assert.Empty(exceptions);
		}
		finally
		{
			// The port is freed even when an assertion fails.
			listener.Stop();
		}
	}
}
