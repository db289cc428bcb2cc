/*
 * A test form that fills a PureScrollList with random items and has IMGUI buttons to regenerate
 * the items, replace every TextB, or swap every icon. Each action changes the same data list and
 * passes it to Refresh again. TestScrollItemData holds two strings and an icon, and its Name
 * always returns null.
 */
using System.Collections.Generic;
using UnityEngine;
using PureGUI;

public class TestScrollItemData : PureGUI.IScrollItemData
{
	string PureGUI.IScrollItemData.Name { get { return null; } }
	public PureGUI.PureSprite Icon;
	public string TextA;
	public string TextB;

	public TestScrollItemData()
	{
	}

	public TestScrollItemData(string textA, string textB, PureGUI.PureSprite icon)
	{
		TextA = textA;
		TextB = textB;
		Icon = icon;
	}
}
public class FormScrollTest : PureGUI.PureForm
{
	public PureGUI.PureSprite[] Icons;
	public PureGUI.PureScrollList ScrollListTest;
	public MinMax ElementsCount = new MinMax(4, 16);

	int elementsCount;

	List<IScrollItemData> data;

	void Start()
	{
		RandomInitialize();
	}

	void TestClick_PureMessage(System.Object sender)
	{
		zalleZo.Debug(this, "TestClick in point: " + Input.mousePosition);
	}

	void OnGUI()
	{
		if (GUI.Button(new Rect(10, 10, 120, 46), "Random Reset"))
		{
			RandomInitialize();
		}

		if (GUI.Button(new Rect(130, 10, 120, 46), "TextB Update"))
		{
			UpdateTextB();
		}

		if (GUI.Button(new Rect(250, 10, 120, 46), "Icons Update"))
		{
			UpdateIcons();
		}

		GUI.Label(new Rect(10, 58, 200, 24), "Elements Count = " + elementsCount);
	}

	void RandomInitialize()
	{
		data = new List<IScrollItemData>();
		// The integer Random.Range excludes max, so the default range gives 4 to 15 items.
		elementsCount = Random.Range((int)ElementsCount.min, (int)ElementsCount.max);
		// 65 plus 0–25 is an uppercase letter A–Z that tags the batch, for example "Item K_3".
		string A = System.Convert.ToChar(65+ Random.Range(0, 26)).ToString();
		for (int i = 0; i < elementsCount; i++)
		{
			// TextB is a fresh GUID, so each refresh shows new text; the icon is picked at random
			// from Icons.
			data.Add(new TestScrollItemData("Item " + A + "_" + (i + 1), System.Guid.NewGuid().ToString(), Icons[Random.Range(0, Icons.Length)]));
		}
		ScrollListTest.Refresh(data);
	}

	void UpdateTextB()
	{
		// data is null until Start has run RandomInitialize.
		if (data == null) return;
		// The foreach cast works because RandomInitialize fills the list only with
		// TestScrollItemData.
		foreach (TestScrollItemData scrollElem in data)
		{
			scrollElem.TextB = System.Guid.NewGuid().ToString();
		}
		ScrollListTest.Refresh(data);
	}

	void UpdateIcons()
	{
		if (data == null) return;
		foreach (TestScrollItemData scrollElem in data)
		{
			scrollElem.Icon = Icons[Random.Range(0, Icons.Length)];
		}
		ScrollListTest.Refresh(data);
	}
}
