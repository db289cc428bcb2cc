// The host's part, as the Unity player does it for the entry scene: sets the engine stand-in up,
// creates the App GameObject, runs its frames and hands the user's input to the engine as a device would.
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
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
		zalleZo.removeConsoleLoggers();   // a boot again in the same process (the tests) keeps one set
		zalleZo.addConsoleLoggers();
		// The entry scene's objects that the game finds rather than creates. The camera rig, with its two height
		// stops (GameCamera's own example), is put together first and wakes whole, as a scene's objects do.
		var rig = (GameObject)UnityEngine.Object.Instantiate(Resources.Load<GameObject>("GameCamera"));
		rig.SetActive(false);
		rig.GetComponent<GameCamera>();
		var heights = rig.GetComponent<CameraHeightControl>();
		// The same two stops for the base, the asteroid map and the squad war map.
		heights.positions = heights.AsteroidsModePositions = heights.SquadWarModePositions = new[] { new Vector3(0, 10, 0), new Vector3(0, 20, -5) };
		rig.SetActive(true);
		// Then the UI camera, the camera tagged "TopCamera" and the level root.
		UICamera.Create();
		TopCamera.Create().gameObject.tag = "TopCamera";
		UnityEngine.Object.Instantiate(Resources.Load<GameObject>("LEVEL")).name = "LEVEL";
		var app = new GameObject("App", typeof(AtlasManager)).AddComponent<App>();   // the scene's App holds the UI atlases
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
				EngineHost.Quit();
				return false;
			case "pause":
			case "resume":
				EngineHost.Pause(parts[0] == "pause");
				break;
			case "call":
				Call(arg);
				break;
			case "touch":
				Touch(arg);
				break;
			case "drag":
				Drag(arg);
				break;
			case "swipe":
				Swipe(arg);
				break;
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
				Console.WriteLine("? call TYPE.METHOD [ARG] | touch ID | touch X Y | drag ID X Y | swipe X1 Y1 X2 Y2 | tap PATH | type [TEXT] | back | pause | resume | wait SECONDS | screen | quit");
				break;
		}
		return !EngineHost.quitting;
	}

	/// <summary>
	/// Frames in real time for the given seconds.
	/// </summary>
	public static void Run(float seconds)
	{
		var clock = System.Diagnostics.Stopwatch.StartNew();
		for (int frame = 1; clock.Elapsed.TotalSeconds < seconds && !EngineHost.quitting; frame++)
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
	/// What a prefab's persistent call does: a public handler of an active component, by type and method name, with the one
	/// argument such a call carries. Where the handler takes a list item, ARG is its index in the list as the form holds it;
	/// a handler with none, on a type that stands several times (list items), takes ARG as the index of that component.
	/// </summary>
	public static void Call(string line)
	{
		string[] parts = line.Split(new[] { ' ' }, 2);
		int dot = parts[0].LastIndexOf('.');
		string typeName = dot < 0 ? "" : parts[0].Substring(0, dot), name = parts[0].Substring(dot + 1);
		string arg = parts.Length > 1 ? parts[1].Trim() : null;
		MonoBehaviour[] targets = UnityEngine.Object.FindObjectsOfType<MonoBehaviour>().Where(c => c.GetType().Name == typeName && c.isActiveAndEnabled).ToArray();
		MethodInfo method = targets.Length == 0 ? null : Handlers(targets[0].GetType(), BindingFlags.NonPublic).FirstOrDefault(m => m.Name == name);
		if (method == null)
		{
			Console.WriteLine("call: no active " + typeName + " with a handler " + name);
			return;
		}
		MonoBehaviour target = targets[0];
		object[] args = null;
		ParameterInfo[] parameters = method.GetParameters();
		try
		{
			if (parameters.Length == 0 && arg != null)
			{
				target = targets[int.Parse(arg, CultureInfo.InvariantCulture)];
			}
			else if (parameters.Length == 1)
			{
				args = new[] { Argument(target, parameters[0].ParameterType, arg) };
			}
		}
		catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException || e is OverflowException)
		{
			Console.WriteLine("call: " + typeName + " has no item " + arg + " for " + name + " (" + e.Message + ")");
			return;
		}
		Console.WriteLine("call " + target.GetType().Name + "." + name + (args == null ? "" : " " + args[0]));
		try
		{
			if (method.Invoke(target, args) is IEnumerator routine)
			{
				target.StartCoroutine(routine);
			}
		}
		catch (TargetInvocationException e)
		{
			Debug.LogException(e.InnerException, target);
		}
	}

	// The public methods a persistent call reaches (and, with nonPublic, those an item's SendMessage names): no result, at most one argument.
	private static MethodInfo[] Handlers(Type type, BindingFlags nonPublic = 0)
	{
		return type.GetMethods(BindingFlags.Instance | BindingFlags.Public | nonPublic)
			.Where(m => !m.IsSpecialName && !m.IsGenericMethodDefinition && m.GetParameters().Length <= 1 && (m.ReturnType == typeof(void) || m.ReturnType == typeof(IEnumerator))
				&& m.DeclaringType.Assembly == typeof(App).Assembly && (m.IsPublic || m.DeclaringType == type)).ToArray();
	}

	// The argument of a handler: a string, number, bool or enum from ARG, or the list item ARG indexes: the component's own
	// children of the item's type, or else the first list the component (or a part of it) holds whose items fit.
	private static object Argument(MonoBehaviour target, Type type, string arg)
	{
		if (type == typeof(string))
		{
			return arg ?? "";
		}
		if (type.IsEnum)
		{
			return Enum.Parse(type, arg, true);
		}
		if (type.IsPrimitive)
		{
			return Convert.ChangeType(arg, type, CultureInfo.InvariantCulture);
		}
		if (type == typeof(object))
		{
			// The sender that an item's SendMessage hands on: the game's component on the child named ARG (a path of names;
			// where rows share a name, the active one, not a list's pooled one; a number N where no child has that name: the
			// N-th child, items of one name).
			Transform child = target.transform;
			foreach (string name in (arg ?? "").Split('/'))
			{
				child = child == null ? null : child.Cast<Transform>().All(c => c.name != name) && int.TryParse(name, out int nth) && nth < child.childCount ? child.GetChild(nth)
					: child.Cast<Transform>().Where(c => c.name == name).OrderBy(c => !c.gameObject.activeInHierarchy).FirstOrDefault();
			}
			return child == null ? null : child.GetComponents<MonoBehaviour>().FirstOrDefault(c => c.GetType().Assembly == typeof(App).Assembly);
		}
		int index = int.Parse(arg, CultureInfo.InvariantCulture);
		if (typeof(Component).IsAssignableFrom(type))
		{
			return target.GetComponentsInChildren(type).Where(c => ((Component)c).gameObject.activeInHierarchy).ElementAt(index);
		}
		foreach (object holder in new object[] { target }.Concat(Members(target).OfType<Component>()))
		{
			foreach (object member in Members(holder))
			{
				Type item = member == null ? null : member.GetType().IsArray ? member.GetType().GetElementType() : member.GetType().GetGenericArguments().FirstOrDefault();
				if (member is IList list && item != null && !typeof(UnityEngine.Object).IsAssignableFrom(item) && type.IsAssignableFrom(item))
				{
					return list[index];
				}
			}
		}
		throw new ArgumentException("no list of " + type.Name);
	}

	private static System.Collections.Generic.IEnumerable<object> Members(object holder)
	{
		const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public;
		return holder.GetType().GetFields(flags).Select(f => f.GetValue(holder))
			.Concat(holder.GetType().GetProperties(flags).Where(p => p.GetIndexParameters().Length == 0 && p.DeclaringType.Assembly == typeof(App).Assembly).Select(p => p.GetValue(holder)));
	}

	/// <summary>
	/// A finger's touch on map object ID (or on map cell X,Y): down at its screen point through the game's camera, held a
	/// frame, lifted.
	/// </summary>
	public static void Touch(string id)
	{
		string[] cell = id.Split(' ');
		Vector3? point = cell.Length == 2 ? CellPoint(float.Parse(cell[0], CultureInfo.InvariantCulture), float.Parse(cell[1], CultureInfo.InvariantCulture)) : ObjectPoint(id);
		if (point == null)
		{
			return;
		}
		EngineHost.TouchDown(point.Value);
		Frames(2);
		EngineHost.TouchUp();
		Frames(3);
	}

	/// <summary>
	/// A finger down at screen point X1,Y1, moved in five steps to X2,Y2, lifted there (the swipe from the left edge).
	/// </summary>
	public static void Swipe(string line)
	{
		float[] p = line.Split(' ').Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray();
		EngineHost.TouchDown(new Vector2(p[0], p[1]));
		Frames(2);
		for (int step = 1; step <= 5; step++)
		{
			EngineHost.TouchMove(Vector2.Lerp(new Vector2(p[0], p[1]), new Vector2(p[2], p[3]), step / 5f));
			Frames(1);
		}
		EngineHost.TouchUp();
		Frames(3);
	}

	/// <summary>
	/// A finger down at map object ID, held as a long press (the game lifts an object to move it), moved to the screen point
	/// of cell X,Y, lifted there.
	/// </summary>
	public static void Drag(string line)
	{
		string[] parts = line.Split(' ');
		Vector3? from = ObjectPoint(parts[0]);
		if (from == null || parts.Length < 3)
		{
			return;
		}
		Vector3 to = CellPoint(int.Parse(parts[1], CultureInfo.InvariantCulture), int.Parse(parts[2], CultureInfo.InvariantCulture));
		EngineHost.TouchDown(from.Value);
		Run(0.7f);
		for (int step = 1; step <= 5; step++)
		{
			EngineHost.TouchMove(Vector3.Lerp(from.Value, to, step / 5f));
			Frames(1);
		}
		EngineHost.TouchUp();
		Frames(3);
	}

	private static void Frames(int count)
	{
		for (int i = 0; i < count; i++)
		{
			Run(FrameTime);
		}
	}

	// The map objects of the active map views, by id.
	private static System.Collections.Generic.IEnumerable<MapObject> MapObjects()
	{
		return UnityEngine.Object.FindObjectsOfType<MapView>().SelectMany(view => view.MapObjectsGeneral.Values);
	}

	private static Vector3? ObjectPoint(string id)
	{
		MapObject found = MapObjects().FirstOrDefault(o => o.ObjectId.ToString() == id);
		if (found == null)
		{
			Console.WriteLine("no map object " + id);
			return null;
		}
		return CellPoint(found.Position.x, found.Position.y);
	}

	// The screen point of a map cell's middle (or of a point between cells) on the ground, through the game's camera.
	private static Vector3 CellPoint(float x, float y)
	{
		return MonoSingleton<GameCamera>.get.viewControl.mainCamera.WorldToScreenPoint(new Vector3(x, 0f, y));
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
		foreach (MapObject obj in MapObjects())
		{
			Vector3 point = CellPoint(obj.Position.x, obj.Position.y);
			text.AppendFormat(CultureInfo.InvariantCulture, "map {0} code {1} {2} cell {3},{4} (touch {0}) at {5:0},{6:0}\n",
				obj.ObjectId, obj.Code, obj.GetType().Name, obj.Position.x, obj.Position.y, point.x, point.y);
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
		foreach (MonoBehaviour form in node.GetComponents<MonoBehaviour>())
		{
			MethodInfo[] handlers = form is UIBase ? Handlers(form.GetType()).Where(m => m.DeclaringType == form.GetType()).ToArray() : new MethodInfo[0];
			if (handlers.Length > 0)
			{
				text.Append(" (call ").Append(form.GetType().Name).Append('.').Append(string.Join(" | ", handlers.Select(m =>
					m.Name + string.Concat(m.GetParameters().Select(p => " " + p.ParameterType.Name))))).Append(')');
			}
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
