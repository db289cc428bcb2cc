/*
 * Fills one row of the recent attacks list with the attacker's level and name, the outcome with
 * its fame change, and the time since the battle began.
 */
using UnityEngine;

using PureGUI;

[AddComponentMenu("PureGUI/Widgets/LastAttackItem")]
public class LastAttackItem : PureScrollItem
{
    public PureLORLEBEXLabelWidget CounterLevel;
    public PureLORLEBEXLabelWidget PlayerName;
    public PureLORLEBEXLabelWidget ResultText;
    public PureLORLEBEXLabelWidget CounterTime;

    public exSpriteFontStyle TextResultWinStyle;    // стиль шрифта победы
    public exSpriteFontStyle TextResultLossStyle;   // стиль шрифта поражения

	public override void Refresh(IScrollItemData data)
	{
        SyncData.Attack attackData = data as SyncData.Attack;

        // Any star earned by the attacker shows as a loss. The sign is added only for non-zero
        // fame and the value is printed as its absolute, so a fame of -15 is formatted as "-" and
        // 15.
        if (attackData.stars > 0)
        {
            ResultText.FontStyle = TextResultLossStyle;
            ResultText.Text = string.Format(GlobalConstants.FormLastAttacksConstants.YouLostFormat,
                                            attackData.fame == 0 ? "" : "-",
                                            Mathf.Abs(attackData.fame));
        }
        else
        {
            ResultText.FontStyle = TextResultWinStyle;
            ResultText.Text = string.Format(GlobalConstants.FormLastAttacksConstants.YouWonFormat, 
                                            attackData.fame == 0 ? "" : "+",
                                            Mathf.Abs(attackData.fame));
        }

        CounterLevel.Text = attackData.attacker_level.ToString();
        PlayerName.Text = attackData.attacker_name;

        // Elapsed seconds: the current server time minus the battle start time.
        int timeSeconds = MonoSingleton<SyncQueue>.get.serverTimeSec - attackData.battle_started_at;
        CounterTime.Text = string.Format(GlobalConstants.FormLastAttacksConstants.TimeFormat, FormUtility.FormatSeconds(timeSeconds, true, true));
	}
}
