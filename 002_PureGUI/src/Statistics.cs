/*
 * Pushes status text and frame-rate and memory samples into a Text label and two Graph components,
 * and shows or hides the "graph" group.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class Statistics : UIBase
{
	public Text info;
	public Graph fpsGraph;
	public Graph memGraph;

	public void SetInfo(string text)
	{
		if (info == null || !gameObject.activeSelf)
		{
			return;
		}

		info.text = text;
	}

	public void SetFps(float fps)
	{
		fpsGraph.AddPoint(fps);
	}

	public void SetMEM(float mem)
	{
		memGraph.AddPoint(mem);
	}

	public void ShowGraphs(bool show)
	{
		// Disabling first means false leaves the group hidden and true re-enables it.
		DisableLogicalGroup("graph");

		if (show)
		{
			EnableLogicalGroup("graph");
		}
	}
}
