// The start: dotnet run --project start -- --server URL [--data DIR] [--seconds N]; input lines on standard input.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;

public static class Program
{
	public static int Main(string[] args)
	{
		string server = null;
		float seconds = -1;
		string data = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "game-client");
		// Flags go in pairs, and a lone trailing flag is ignored.
		for (int i = 0; i + 1 < args.Length; i += 2)
		{
			if (args[i] == "--server") server = args[i + 1];
			else if (args[i] == "--data") data = args[i + 1];
			else if (args[i] == "--seconds") seconds = float.Parse(args[i + 1], System.Globalization.CultureInfo.InvariantCulture);
		}
		string root = Directory.GetCurrentDirectory();
		// This climbs to the first folder holding Resources, or stops at the filesystem root.
		while (!Directory.Exists(Path.Combine(root, "Resources")) && Directory.GetParent(root) != null)
		{
			root = Directory.GetParent(root).FullName;
		}
		Host.Boot(root, data, server);

		var lines = new BlockingCollection<string>();
		var reader = new Thread(() =>
		{
			string line;
			while ((line = Console.In.ReadLine()) != null) lines.Add(line);
			lines.CompleteAdding();
		}) { IsBackground = true };
		// With a time limit and console input, stdin is never read and the run lasts the full
		// time.
		if (seconds < 0 || Console.IsInputRedirected) reader.Start(); else lines.CompleteAdding();

		var clock = System.Diagnostics.Stopwatch.StartNew();
		// One frame runs on every pass, whether or not a line was taken.
		while ((seconds < 0 || clock.Elapsed.TotalSeconds < seconds) && !UnityEngine.EngineHost.quitting)
		{
			string line;
			if (lines.TryTake(out line))
			{
				if (!Host.Command(line)) break;
			}
			else if (lines.IsCompleted && seconds < 0)
			{
				break;
			}
			Host.Run(Host.FrameTime);
		}
		return 0;
	}
}
