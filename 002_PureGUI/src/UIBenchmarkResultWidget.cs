/*
 * Renders one row of benchmark results: the replay name, minimum, maximum and average FPS, memory
 * figures including at start and end, and a may-be-incorrect flag. Refresh formats each number to
 * at most two decimals and wraps every value, the name excepted, with ColorText.
 */
using UnityEngine;
using System;

public class UIBenchmarkResultWidget : UIScrollItem
{
    public FxText ReplayName;
    
    public FxText FpsMin;
    public FxText FpsMax;
    public FxText FpsAvg;

    public FxText MemMin;
    public FxText MemMax;
    public FxText MemAvg;
    public FxText MemOnStart;
    public FxText MemOnEnd;

    public FxText MayBeIncorrect;

    protected override void Refresh(IScrollItemData data)
    {
        base.Refresh(data);

        BenchmarkScrollData item = data as BenchmarkScrollData;
        if (item == null)
            return;

        ReplayName.text = item.replay_name;

        // "0.##" drops trailing zeros: 59.5 shows as "59.5", 60 as "60", 12.345 as "12.35".
        String formarString = "0.##";

        FpsMin.text = ColorText(item.fps_min.ToString(formarString));
        FpsMax.text = ColorText(item.fps_max.ToString(formarString));
        FpsAvg.text = ColorText(item.fps_avg.ToString(formarString));
        
        MemMin.text = ColorText(item.mem_min.ToString(formarString));
        MemMax.text = ColorText(item.mem_max.ToString(formarString));
        MemAvg.text = ColorText(item.mem_avg.ToString(formarString));

        MemOnStart.text = ColorText(item.mem_on_start.ToString(formarString));
        MemOnEnd.text = ColorText(item.mem_on_end.ToString(formarString));

        MayBeIncorrect.text = ColorText(item.may_be_incorrect.ToString());
    }

    string ColorText(string val)
    {
        // "59.5" becomes "#B59.5##".
        return string.Format("#B{0}##", val);
    }
}
