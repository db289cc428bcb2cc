/*
 * Shows the battle or replay countdown: it chooses the title from the battle phase and the app
 * state, switches to the retreat font style while retreating, and writes the time left as minutes
 * and seconds.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class UIAttackTimer : UIBehaviour
{
    public FxText CounterTimer;
    public FxText Title;

    public FxFontStyle NormalTimerStyle;
    public FxFontStyle RetreatTimerStyle;

    public void ShowTime(float timeLeft, bool battleStarted, bool retreat)
    {
        CounterTimer.FxFontStyle = retreat ? RetreatTimerStyle : NormalTimerStyle;
        string titleStart, titleEnds, titleRetreatEnds;
        GetTitles(out titleStart, out titleEnds, out titleRetreatEnds);
        // Before the battle starts, the start title is shown and the retreat flag is ignored;
        // after that, the title is the retreat end title or the normal end title.
        Title.text = battleStarted ? retreat ? titleRetreatEnds : titleEnds : titleStart;
        // The time is truncated to whole seconds; for example, 125.7 is shown as 2 minutes and 5
        // seconds.
        CounterTimer.text = string.Format("{0}" + GlobalConstants.FormUtilityConstants.m + " {1}" + GlobalConstants.FormUtilityConstants.s, (int)timeLeft / 60, (int)(timeLeft % 60));
    }

    private static void GetTitles(out string titleStart, out string titleEnds, out string titleRetreatEnds)
    {
        titleStart = string.Empty;
        titleEnds = string.Empty;
        titleRetreatEnds = string.Empty;
        // Replay titles are used only for a replay that is not a streaming defence; in every other
        // case the battle titles apply. The retreat title is the same in both cases.
        if (MonoSingleton<App>.get.AppState == AppState.Replay && !ClassSingleton<LibModel>.get.IsStreamingDefence())
        {
            titleStart = GlobalConstants.FormAttackTimerConstants.ReplayStartInText;
            titleEnds = GlobalConstants.FormAttackTimerConstants.ReplayEndInText;
        }
        else
        {
            titleStart = GlobalConstants.FormAttackTimerConstants.BattleStartInText;
            titleEnds = GlobalConstants.FormAttackTimerConstants.BattleEndInText;
        }
        titleRetreatEnds = GlobalConstants.FormAttackTimerConstants.RetreatEndInText;
    }
}
