// The tests' harness: the server stand-in in the test process on a free port, with a fresh copy of
// stubs/GameServer/data, and the client booted against it (Host.Boot) with its own data folder, its frames run
// until BuilderMapView is initialized. Tests that use it stand in [Collection("EngineHost")].
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;

public sealed class Session : IDisposable
{
	public readonly GameServer Server = new GameServer();
	public readonly string Url, ServerData, ClientData;

	/// <summary>The server's player of this client.</summary>
	public Player Player { get { return GameServer.Players[MonoSingleton<UserInfo>.get.uniqueIdentifier]; } }

	public static string Repo([CallerFilePath] string path = "")
	{
		return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(path), "..", ".."));
	}

	public Session(string name)
	{
		string root = Path.Combine(Path.GetTempPath(), "game-tests", name);
		if (Directory.Exists(root))
		{
			Directory.Delete(root, true);
		}
		ServerData = Path.Combine(root, "server");
		ClientData = Path.Combine(root, "client");
		Directory.CreateDirectory(ServerData);
		foreach (string file in Directory.GetFiles(Path.Combine(Repo(), "stubs", "GameServer", "data")))
		{
			File.Copy(file, Path.Combine(ServerData, Path.GetFileName(file)));
		}
		var listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		int port = ((IPEndPoint)listener.LocalEndpoint).Port;
		listener.Stop();
		Url = "http://127.0.0.1:" + port;
		Clear();
		Server.Start(port, ServerData);
		Boot();
	}

	/// <summary>Frames in real time for the given seconds.</summary>
	public void Run(float seconds)
	{
		Host.Run(seconds);
	}

	/// <summary>A start line (Host.Command).</summary>
	public bool Line(string line)
	{
		return Host.Command(line);
	}

	/// <summary>The client quits, then starts again against the same server.</summary>
	public void Restart()
	{
		Host.Command("quit");
		Clear();
		Boot();
	}

	public void Dispose()
	{
		Host.Command("quit");
		Server.Stop();
		Clear();
	}

	void Boot()
	{
		Host.Boot(Repo(), ClientData, Url);
		var clock = System.Diagnostics.Stopwatch.StartNew();
		while (!(App.get.CityMapView != null && App.get.CityMapView.Initialized))
		{
			if (clock.Elapsed.TotalSeconds > 90)
			{
				throw new TimeoutException("BuilderMapView was not initialized");
			}
			Host.Run(Host.FrameTime);
		}
	}

	/// <summary>As at a device's start: no object of the run before (but the server's), nor a plain singleton it made.</summary>
	static void Clear()
	{
		foreach (GameObject left in UnityEngine.Object.FindObjectsOfType<GameObject>())
		{
			if (left.name != "GameServer" && left.transform.parent == null)
			{
				UnityEngine.Object.DestroyImmediate(left);
			}
		}
		typeof(UIFormManager).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		typeof(ObjectsPool).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);   // its pooled objects went with the run
		typeof(SquadDataLoaderHelper).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);   // and the tools it calls back
		SharedScrollItemsPool.Clear();   // lists' rows, pooled by type from the run before
		foreach (Type type in typeof(App).Assembly.GetTypes())
		{
			Type based = type.BaseType;
			if (based != null && based.IsGenericType && based.GetGenericTypeDefinition() == typeof(SubsystemMgrBase<>))
			{
				// The subsystem's own statics too (the download manager it keeps), as in a new process.
				foreach (FieldInfo field in based.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static)
					.Concat(type.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.DeclaredOnly).Where(f => !f.IsLiteral && !f.IsInitOnly)))
				{
					field.SetValue(null, field.FieldType == typeof(bool) ? (object)false : null);
				}
			}
			if (based != null && based.IsGenericType && based.GetGenericTypeDefinition() == typeof(ClassSingleton<>))
			{
				// Its events hold the tools of the run before (LibProcessor's ShowGUI, the builder's): a new process has none.
				based.GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
			}
			if (based != null && based.IsGenericType && based.GetGenericTypeDefinition() == typeof(MonoSingleton<>))
			{
				based.GetProperty("applicationIsQuitting").SetValue(null, false);
			}
		}
	}
}
