// Stands in for the game's server: dotnet run --project stubs/GameServer -- --port N [--data DIR] (the players' worlds are kept there).
// Sets the engine stand-in up for the game's own cipher (the project's key asset), then serves until killed.
using System;
using System.IO;
using UnityEngine;

public static class Program
{
	public static int Main(string[] args)
	{
		int port = 8080;
		string data = null;
		for (int i = 0; i + 1 < args.Length; i += 2)
		{
			if (args[i] == "--port") port = int.Parse(args[i + 1]);
			else if (args[i] == "--data") data = args[i + 1];
		}
		string root = AppContext.BaseDirectory;
		while (!Directory.Exists(Path.Combine(root, "Resources")) && Directory.GetParent(root) != null)
		{
			root = Directory.GetParent(root).FullName;
		}
		string shipped = Path.Combine(root, "stubs", "GameServer", "data");
		// The data folder gets the shipped data files afresh; the players' worlds and other kept state stay.
		data = data ?? Path.Combine(Path.GetTempPath(), "game-server-data");
		Directory.CreateDirectory(data);
		foreach (string file in Directory.GetFiles(shipped)) File.Copy(file, Path.Combine(data, Path.GetFileName(file)), true);
		EngineHost.Setup(Path.Combine(Path.GetTempPath(), "game-server-engine"), Path.Combine(root, "Resources"));
		ProtocolCipher.Create();
		new GameServer().Start(port, data);
		while (true)
		{
			EngineHost.RunFrame(0.01f);
			System.Threading.Thread.Sleep(10);
		}
	}
}
