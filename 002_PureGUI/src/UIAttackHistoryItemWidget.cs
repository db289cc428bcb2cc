using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A row of the attack history list; its data is a SyncData.Attack. A defence row shows the
/// attacker and what we lost, an attack row the defender and what we took.
/// </summary>
public class UIAttackHistoryItemWidget : UIScrollItem
{
	public FxText playerName;
	public FxText squadName;
	public UIBadgeWidget squadBadge;
	public FxText fameText;
	public FxText resultText;
	public FxFontStyle winStyle;
	public FxFontStyle lossStyle;
	public FxText mineralsCounter;
	public FxText uraniumCounter;
	public FxText goldOreCounter;
	public GameObject goldOreGroup;
	public FxText timeText;
	public UIMaskableGraphicAnimator starsAnimator;
	public FX_Btn replayButton;
	public FX_Btn revengeButton;

	protected override void OnEnable()
	{
		base.OnEnable();
		replayButton.FxTextProp.text = GlobalConstants.FormScanAndHistoryConstants.ReplayButtonText;
		revengeButton.FxTextProp.text = GlobalConstants.FormScanAndHistoryConstants.RevengeButtonText;
	}

	protected override void Refresh(IScrollItemData data)
	{
		base.Refresh(data);
		var attack = data as SyncData.Attack;

		playerName.text = attack.attacks_by_us ? attack.defender_name : attack.attacker_name;
		squadName.text = attack.squad_name;
		squadName.gameObject.SetActive(attack.squad_id != 0);
		squadBadge.gameObject.SetActive(attack.squad_id != 0);
		if (attack.squad_id != 0)
		{
			squadBadge.InitWithBadge(attack.squad_badge);
			squadBadge.SetScale(ConfigConstants.badge_scroll_scale);
		}
		// The other side's fame.
		FormUtility.ControlFormatedDigitsText(fameText, (attack.attacks_by_us ? attack.defender_fame : attack.attacker_fame).ToString(), true);

		FormUtility.ControlFormatedDigitsText(mineralsCounter, (attack.attacks_by_us ? attack.attacker_minerals : attack.minerals).ToString(), true);
		FormUtility.ControlFormatedDigitsText(uraniumCounter, (attack.attacks_by_us ? attack.attacker_uranium : attack.uranium).ToString(), true);
		FormUtility.ControlFormatedDigitsText(goldOreCounter, (attack.attacks_by_us ? attack.attacker_gold_ore : attack.gold_ore).ToString(), true);
		goldOreGroup.SetActive(Feature.GoldOreGUI());

		// A defence counts as lost when the attacker earned any star; an attack counts as lost
		// when no star was earned. A sign is added only for non-zero fame.
		bool lost = attack.attacks_by_us ? attack.stars == 0 : attack.stars > 0;
		int fame = attack.attacks_by_us ? attack.fame_for_attacker : attack.fame;
		resultText.FxFontStyle = lost ? lossStyle : winStyle;
		resultText.text = string.Format(lost ? GlobalConstants.FormScanAndHistoryConstants.YouLostText : GlobalConstants.FormScanAndHistoryConstants.YouWonText,
			fame == 0 ? string.Empty : (lost ? "-" : "+"), Mathf.Abs(fame));

		starsAnimator.ShowObjectsWithoutAnimations(attack.stars);
		timeText.text = FormUtility.FormatSeconds(MonoSingleton<SyncQueue>.get.serverTimeSec - attack.battle_started_at, true, true);

		replayButton.gameObject.SetActive(attack.replay_available);
		// Revenge is offered only for battles in which we defended.
		revengeButton.gameObject.SetActive(!attack.attacks_by_us && attack.can_revenge);
	}

	public void OnReplayClicked()
	{
		SendMessageUpwards("OnReplayHandler", this);
	}

	public void OnRevengeClicked()
	{
		SendMessageUpwards("OnRevengeHandler", this);
	}

	public void OnMenuClicked()
	{
		SendMessageUpwards("OnMenuHandler", this);
	}
}
