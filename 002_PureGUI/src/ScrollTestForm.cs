/*
 * A test form that fills a horizontal and a vertical scroll list with the same placeholder items
 * each time UpdateWidgets runs.
 */
using UnityEngine;
using System.Collections.Generic;
using PureGUI;

public class ScrollTestForm : PureForm {

    public PureScrollList ScrollH;
    public PureScrollList ScrollV;

    List<IScrollItemData> _scrollData = new List<IScrollItemData>();

    public override void UpdateWidgets()
    {
        base.UpdateWidgets();
        GenerateScrollData();
        ScrollH.Refresh(_scrollData);
        ScrollV.Refresh(_scrollData);
    }

    void GenerateScrollData()
    {
        // Appends to the existing list, so each UpdateWidgets call adds twenty more: two calls
        // give forty items.
        for (int i = 0; i < 20; i++)
        {
            TestScrollData sd = new TestScrollData();
            _scrollData.Add(sd);
        }
    }

}

public class TestScrollData : IScrollItemData
{
    string IScrollItemData.Name { get { return null; } }
    public int Data;
}
