/*
 * Shows one entry in the list of recent attacks: the attacker's level and name, a win or loss text
 * with the fame change, and how long ago the battle started by server time.
 */
using UnityEngine;
using UnityEngine.UI;

public class UILastAttackItemWidget : UIScrollItem
{
	public FxText levelText;
	public FxText playerName;
	public FxText resultText;
	public FxText timeText;
	public FxFontStyle winStyle;
	public FxFontStyle lossStyle;
	
	protected override void Refresh( IScrollItemData data )
	{
		base.Refresh(data);
		ControlBackgroundStyle();
		var attack = data as SyncData.Attack;
		// Any stars count as a loss here. The sign is left out only when fame is 0: fame -12 gives
		// "-" and 12, while fame 0 gives an empty sign and 0.
		if ( attack.stars > 0 )
		{
			resultText.FxFontStyle = lossStyle;
			resultText.text = string.Format( GlobalConstants.FormLastAttacksConstants.YouLostFormat, attack.fame != 0 ? "-" : string.Empty, Mathf.Abs(attack.fame) );
		}
		else
		{
			resultText.FxFontStyle = winStyle;
			resultText.text = string.Format( GlobalConstants.FormLastAttacksConstants.YouWonFormat, attack.fame != 0 ? "+" : string.Empty, Mathf.Abs(attack.fame) );
		}
		levelText.text = attack.attacker_level.ToString();
		playerName.text = attack.attacker_name;
		// Seconds between the current server time and the start of the battle.
		var secondsPassed = MonoSingleton<SyncQueue>.get.serverTimeSec - attack.battle_started_at;
		timeText.text = string.Format( GlobalConstants.FormLastAttacksConstants.TimeFormat, FormUtility.FormatSeconds( secondsPassed, true, true ) );
	}

	private void ControlBackgroundStyle()
	{
	}
}
