/*
 * Walks a GameObject hierarchy depth first. It adds the Profiler runtime memory of each object and
 * each of its components into one shared byte total, passed by ref. It also writes an indented
 * line per item in MB into the StringBuilder. GetRuntimeMemorySize starts the walk and appends the
 * total.
 */
using UnityEngine;
using System.Text;

using Object = UnityEngine.Object;

public class MemoryProfiler
{
	public static float GetRuntimeMemorySize(GameObject g, StringBuilder sb)
	{
		sb.AppendLine("Start Computing Memory Size Of Form : " + g.name);

		float bytes = 0f;

		GetObjectMemory(g, sb, "          ", ref bytes);

		sb.AppendLine("Form Runtime Memory Size (MB): " + g.name + " : " + (bytes / 1024f / 1024f));

		return bytes;
	}

	public static void GetObjectMemory(GameObject g, StringBuilder sb, string spaces, ref float bytes)
	{
		Component[] com = g.GetComponents<Component>();

		float v = Profiler.GetRuntimeMemorySize(g);
		bytes += v;
		sb.AppendLine(spaces + "          gameObject : " + g.name + " : " + (v / 1024f / 1024f));

		for(int i = 0; i < com.Length; i++)
		{
			// Null entries in the component array are skipped, e.g. missing script slots.
			if (com[i] != null)
			{
				Component c = com[i];

				v = Profiler.GetRuntimeMemorySize(c);

				sb.AppendLine(spaces + "                    component : " + c.GetType().ToString() + " : " + (v / 1024f / 1024f));

				bytes += v;
			}
		}

		// The local copy grows by ten spaces, so only this object's children are indented one
		// level deeper.
		spaces += "          ";

		foreach(Transform child in g.transform)
		{
			GetObjectMemory(child.gameObject, sb, spaces, ref bytes);
		}
	}
}
