using System;
using System.Collections.Generic;
using System.IO;
using PureGUI;
using UnityEngine;
using Xunit;

// The engine stand-in keeps one scene for the process, so tests that drive frames run one at a time.
[Collection("EngineHost")]
public class UiTests
{
	static UiTests()
	{
		string repo = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(SourceFile()), "..", ".."));
		EngineHost.Setup(Path.Combine(Path.GetTempPath(), "game-ui-tests"), Path.Combine(repo, "Resources"));
	}

	static string SourceFile([System.Runtime.CompilerServices.CallerFilePath] string path = "")
	{
		return path;
	}

	class Row : IScrollItemData
	{
		public string Name { get; set; }
	}

	// A list row that keeps what it was last given.
	class RowWidget : PureScrollItem
	{
		public IScrollItemData Shown;

		public override void Refresh(IScrollItemData data)
		{
			Shown = data;
		}
	}

	static T Widget<T>(string name, float width, float height, Transform parent) where T : PureWidget
	{
		GameObject go = new GameObject(name);
		if (parent != null)
			go.transform.parent = parent;
		PureTransform transform = go.AddComponent<PureTransform>();
		transform.Width = width;
		transform.Height = height;
		return go.AddComponent<T>();
	}

	static List<IScrollItemData> Rows(int count)
	{
		List<IScrollItemData> rows = new List<IScrollItemData>();
		for (int i = 0; i < count; i++)
			rows.Add(new Row { Name = "row" + i });
		return rows;
	}

	[Fact]
	public void ScrollListShowsTheItemsItIsGivenAndKeepsTheOneSelected()
	{
		PureScrollList list = Widget<PureScrollList>("List", 300, 100, null);
		list.Item = Widget<RowWidget>("Row", 100, 100, list.transform);
		int selectionChanges = 0;
		list.OnSelectedItemChanged += sender => selectionChanges++;
		List<IScrollItemData> rows = Rows(10);

		list.Refresh(rows);
		EngineHost.RunFrame(0.02f);

		// Three rows fit; one more is made for the row coming into view, each showing its data in order.
		List<PureScrollItem> shown = list.GetUsedElementItems();
		Assert.Equal(3, list.VisibleItems);
		Assert.Equal(4, shown.Count);
		for (int i = 0; i < shown.Count; i++)
		{
			Assert.Same(rows[i], ((RowWidget)shown[i]).Shown);
			Assert.Same(rows[i], shown[i].ScrollItemData);
		}
		Assert.True(shown[0].Transform.X < shown[1].Transform.X);

		// A click inside the third row selects its data.
		Assert.True(shown[2].SendClickedMessage());
		Assert.Same(rows[2], list.SelectedItem);
		Assert.Equal(1, selectionChanges);

		// Scrolling on and refreshing with a longer list keeps the selection.
		list.ScrollTo(5, true);
		Assert.Same(rows[5], ((RowWidget)list.GetUsedElementItems()[0]).Shown);
		Assert.Null(list.GetUsedElementItem(rows[2]));
		rows.Add(new Row { Name = "row10" });
		list.Refresh(rows);
		Assert.Same(rows[2], list.SelectedItem);
		Assert.Equal(1, selectionChanges);

		// Data without the selected row drops the selection.
		list.Refresh(Rows(2));
		Assert.Null(list.SelectedItem);
		Assert.Equal(2, list.GetUsedElementItems().Count);

		UnityEngine.Object.Destroy(list.gameObject);
		EngineHost.RunFrame(0.02f);
	}

	// A row of the game's own list kit, of a fixed size.
	class UIRow : UIScrollItem
	{
	}

	[Fact]
	public void UIScrollListStepsUpTowardItsFirstRow()
	{
		// A vertical list whose view holds three rows of 100, its layout anchored at the view's top left.
		GameObject go = new GameObject("UIList");
		RectTransform view = go.AddComponent<RectTransform>();
		view.sizeDelta = new Vector2(100, 300);
		UIScrollList list = go.AddComponent<UIScrollList>();
		list.scrollRect = go.GetComponent<UIManagedScrollRect>();
		list.scrollRect.horizontal = false;
		list.visibilityRect = view;
		GameObject content = new GameObject("ui_layout");
		content.transform.SetParent(go.transform, false);
		RectTransform contentRect = content.AddComponent<RectTransform>();
		contentRect.anchorMin = contentRect.anchorMax = contentRect.pivot = new Vector2(0, 1);
		list.scrollRect.content = contentRect;
		list.ui_layout = content.AddComponent<UILayout>();
		list.ui_layout.type = UILayout.LayoutType.vertical;
		list.ui_layout.padding = new RectOffset();
		GameObject row = new GameObject("UIRow");
		row.AddComponent<RectTransform>();
		list.scrollItemWidget = row.AddComponent<UIRow>();
		list.scrollItemWidget.FixedSize = true;
		List<IScrollItemData> rows = Rows(10);

		list.Refresh(rows);
		EngineHost.RunFrame(0.02f);
		list.JumpTo(3);
		EngineHost.RunFrame(0.02f);
		// Row 3 at the view's top: the layout, rows 2 to 9, stands one row up.
		Assert.Equal(3, list.GetDataIndex(list.GetAllScrollWidgets().Find(w => list.ChildRectFullVisible(w.rectTransform))));
		Assert.Equal(100f, contentRect.anchoredPosition.y, 0.01f);

		// A step up (as a new chat message at the list's top) shows the row before, not the one after.
		list.StepUp();
		for (int i = 0; i < 60; i++)
			EngineHost.RunFrame(0.05f);
		Assert.InRange(contentRect.anchoredPosition.y, -1f, 1f);

		UnityEngine.Object.Destroy(go);
		UnityEngine.Object.Destroy(row);
		EngineHost.RunFrame(0.02f);
	}

	[Fact]
	public void TextCounterCountsToItsTargetValue()
	{
		GameObject go = new GameObject("Counter");
		UISmoothTextCounter counter = go.AddComponent<UISmoothTextCounter>();
		counter.Counter = go.AddComponent<FxText>();
		counter.ToDigitNumber = false;
		counter.Mask = "{0} pts";

		// The first value is shown at once.
		counter.CounterValue = 10;
		Assert.Equal("10 pts", counter.Counter.text);

		// The next one counts up over frames and stops at the target.
		counter.CounterValue = 250;
		EngineHost.RunFrame(0.1f);
		EngineHost.RunFrame(0.1f);
		int midway = int.Parse(counter.Counter.text.Split(' ')[0]);
		Assert.InRange(midway, 11, 249);
		for (int i = 0; i < 30; i++)
			EngineHost.RunFrame(0.1f);
		Assert.Equal("250 pts", counter.Counter.text);

		UnityEngine.Object.Destroy(go);
		EngineHost.RunFrame(0.02f);
	}
}
