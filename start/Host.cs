// The host's part, as the Unity player does it for the entry scene: sets the engine stand-in up,
// creates the App GameObject, runs its frames and hands the user's input to the engine as a device would.
using System;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class Host
{
	public const float FrameTime = 1f / 30f;

	/// <summary>
	/// The engine's data folder and the project's Resources/, the console sinks, then App with the server address.
	/// </summary>
	public static App Boot(string repoRoot, string dataPath, string serverUrl)
	{
		EngineHost.Setup(dataPath, Path.Combine(repoRoot, "Resources"));
		zalleZo.addConsoleLoggers();
		// The entry scene's objects that the game finds rather than creates. The camera rig, with its two height
		// stops (GameCamera's own example), is put together first and wakes whole, as a scene's objects do.
		var rig = (GameObject)UnityEngine.Object.Instantiate(Resources.Load<GameObject>("GameCamera"));
		rig.SetActive(false);
		rig.GetComponent<GameCamera>();
		rig.GetComponent<CameraHeightControl>().positions = new[] { new Vector3(0, 10, 0), new Vector3(0, 20, -5) };
		rig.SetActive(true);
		// Then the UI camera, the camera tagged "TopCamera" and the level root.
		UICamera.Create();
		TopCamera.Create().gameObject.tag = "TopCamera";
		UnityEngine.Object.Instantiate(Resources.Load<GameObject>("LEVEL")).name = "LEVEL";
		var app = new GameObject("App").AddComponent<App>();
		if (serverUrl != null)
		{
			app.customServerUrl = serverUrl;
		}
		return app;
	}

	/// <summary>
	/// One line of input; false for quit. wait runs the frames itself.
	/// </summary>
	public static bool Command(string line)
	{
		string[] parts = line.Trim().Split(new[] { ' ' }, 2);
		string arg = parts.Length > 1 ? parts[1].Trim() : "";
		switch (parts[0])
		{
			case "quit":
				return false;
			case "wait":
				Run(float.Parse(arg, System.Globalization.CultureInfo.InvariantCulture));
				break;
			case "tap":
				Tap(arg);
				break;
			case "type":
				EngineHost.TypeText(arg);
				break;
			case "back":
				EngineHost.PressKey(KeyCode.Escape);
				break;
			case "screen":
				Console.Write(Screen());
				break;
			case "":
				break;
			default:
				Console.WriteLine("? tap PATH | type TEXT | back | wait SECONDS | screen | quit");
				break;
		}
		return true;
	}

	/// <summary>
	/// Frames in real time for the given seconds.
	/// </summary>
	public static void Run(float seconds)
	{
		var clock = System.Diagnostics.Stopwatch.StartNew();
		for (int frame = 1; clock.Elapsed.TotalSeconds < seconds; frame++)
		{
			EngineHost.RunFrame(FrameTime);
			int ahead = (int)(frame * FrameTime * 1000 - clock.ElapsedMilliseconds);
			if (ahead > 0)
			{
				System.Threading.Thread.Sleep(ahead);
			}
		}
	}

	/// <summary>
	/// A finger's tap on the object at that hierarchy path: down, up and click through the EventSystem.
	/// </summary>
	public static void Tap(string path)
	{
		GameObject target = GameObject.Find(path);
		if (target == null)
		{
			Console.WriteLine("tap: nothing at " + path);
			return;
		}
		var pointer = new PointerEventData(EventSystem.current);
		pointer.pointerPress = ExecuteEvents.ExecuteHierarchy(target, pointer, ExecuteEvents.pointerDownHandler) ?? target;
		ExecuteEvents.ExecuteHierarchy(pointer.pointerPress, pointer, ExecuteEvents.pointerUpHandler);
		ExecuteEvents.ExecuteHierarchy(pointer.pointerPress, pointer, ExecuteEvents.pointerClickHandler);
	}

	/// <summary>
	/// What a person would see: the active canvases as an indented tree, with texts, sprites and tappable paths.
	/// </summary>
	public static string Screen()
	{
		var text = new StringBuilder();
		foreach (Canvas canvas in UnityEngine.Object.FindObjectsOfType<Canvas>())
		{
			if (canvas.transform.parent == null || canvas.transform.parent.GetComponentInParent<Canvas>() == null)
			{
				Describe(canvas.transform, 0, text);
			}
		}
		return text.ToString();
	}

	private static void Describe(Transform node, int depth, StringBuilder text)
	{
		if (!node.gameObject.activeInHierarchy)
		{
			return;
		}
		text.Append(' ', depth * 2).Append(node.name);
		var label = node.GetComponent<Text>();
		if (label != null && !string.IsNullOrEmpty(label.text))
		{
			text.Append(" \"").Append(label.text.Replace("\n", "\\n")).Append('"');
		}
		var image = node.GetComponent<Image>();
		if (image != null && image.sprite != null)
		{
			text.Append(" [").Append(image.sprite.name).Append(']');
		}
		if (node.GetComponent<IPointerClickHandler>() != null)
		{
			text.Append(" (tap ").Append(PathOf(node)).Append(')');
		}
		text.Append('\n');
		for (int i = 0; i < node.childCount; i++)
		{
			Describe(node.GetChild(i), depth + 1, text);
		}
	}

	private static string PathOf(Transform node)
	{
		return node.parent == null ? node.name : PathOf(node.parent) + "/" + node.name;
	}
}
