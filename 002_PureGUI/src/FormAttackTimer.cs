/*
 * Shows the battle or replay countdown. OnEnable chooses the start and end captions by whether the
 * app is in replay state. The owner calls ShowTime to set which of the three captions is visible,
 * pick the normal or retreat font style, and print the remaining time as minutes and seconds.
 */
using PureGUI;

public class FormAttackTimer : PureForm {
	public PureLORLEBEXLabelWidget CounterTimer;
	public PureLORLEBEXLabelWidget TitleStart;
	public PureLORLEBEXLabelWidget TitleEnds;
	public PureLORLEBEXLabelWidget TitleRetreatEnds;
	
	public exSpriteFontStyle NormalTImerStyle;
	public exSpriteFontStyle RetreatTimerStyle;

	public FormAttackTimer() : base() {
	}

	protected override void OnEnable() {
		base.OnEnable();
		if(MonoSingleton<App>.get.AppState == AppState.Replay) {
			TitleStart.Text = GlobalConstants.FormAttackTimerConstants.ReplayStartInText;
			TitleEnds.Text = GlobalConstants.FormAttackTimerConstants.ReplayEndInText;
		} else {
			TitleStart.Text = GlobalConstants.FormAttackTimerConstants.BattleStartInText;
			TitleEnds.Text = GlobalConstants.FormAttackTimerConstants.BattleEndInText;
		}
		TitleRetreatEnds.Text = GlobalConstants.FormAttackTimerConstants.RetreatEndInText;

	}

	public void ShowTime(float timeLeft, bool battleStarted, bool retreat) {
		CounterTimer.FontStyle = retreat ? RetreatTimerStyle : NormalTImerStyle;

		// Before the battle starts, only the start caption shows; after that, the retreat flag
		// chooses between the end and retreat-end captions.
		if (battleStarted)
		{
			if(retreat) {
				TitleStart.Active = false;
				TitleEnds.Active = false;
				TitleRetreatEnds.Active = true;
			} else {
				TitleStart.Active = false;
				TitleEnds.Active = true;
				TitleRetreatEnds.Active = false;
			}
		}
		else
		{
			TitleStart.Active = true;
			TitleRetreatEnds.Active = false;
			TitleEnds.Active = false;
		}
		// The cast binds before the division, so whole minutes come from integer division. For
		// timeLeft 125.7: 125 / 60 = 2 minutes and (int)(125.7 % 60) = 5 seconds, each followed by
		// its unit text.
		CounterTimer.Text = string.Format("{0}" + GlobalConstants.FormUtilityConstants.m + " {1}" + GlobalConstants.FormUtilityConstants.s , (int)timeLeft / 60, (int)(timeLeft % 60));
	}
}
