/*
 * Shows a battle's resource panel: resources left to loot, resources earned, damage percent,
 * stars, fame gain and loss, crystal chance, and the defender's bonuses before the battle starts.
 * Callers set the HideInInspector public fields and then call UpdateWidgets. It reads all of those
 * fields, switches between the one-star and five-star damage widgets, picks normal or buff font
 * styles, and shows or hides logical groups by id. The loot animation plays at most once between
 * resets, because ResetAnimation runs on both enable and disable and clears the played flag.
 * Counter smoothing is set separately through SetEnableSmoothForCounters.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class UIFormResourcesInBattle : UIForm
{
	[HideInInspector]
	public bool PVP = true;
	[HideInInspector]
	public CrystalType Crystal = CrystalType.none;
	[HideInInspector]
	public int MineralsLeft;
	[HideInInspector]
	public int UraniumLeft;
	[HideInInspector]
	public int GoldOreLeft;
	[HideInInspector]
	public int MineralsEarned;
	[HideInInspector]
	public int UraniumEarned;
	[HideInInspector]
	public int GoldOreEarned;
	[HideInInspector]
	public int Stars;
	[HideInInspector]
	public int DamageDone;
	[HideInInspector]
	public int Fame;
	[HideInInspector]
	public int FameLoss;
	[HideInInspector]
	public bool Squadwar;
	[HideInInspector]
	public bool OneStarBattle;
	public GameObject DamageAndLootGroup;
	public string GoldOreGroupId;
	public UISmoothTextCounter MineralsText;
	public UISmoothTextCounter UraniumText;
	public UISmoothTextCounter GoldOreText;
	public UISmoothTextCounter DamageText;
	public UISmoothTextCounter OneStarDamageText;
	public UISmoothTextCounter FameText;
	public UISmoothTextCounter FameLossText;
	public UISmoothTextCounter MineralsEarnedText;
	public UISmoothTextCounter UraniumEarnedText;
	public UISmoothTextCounter GoldOreEarnedText;
	public Image MineralsEarnedIcon;
	public Image UraniumEarnedIcon;
	public Image GoldOreEarnedIcon;
	public string FameLossGroupId;
	public string FameMaxGroupId;
	public string ChanceToGetGroupId;
	public FxText ChanceToGetLabelText;
	public FxText AvailableLootText;
	public FxText LootText;
	public FxText DefeatText;
	public FxText LootReasonLabelText;
	public UIMaskableGraphicAnimator StarsAnimator;
	public UIMaskableGraphicAnimator OneStarAnimator;
	public GameObject DefenceBonusesGroup;
	public FxText DefenceBonusesText;
	public FxText DefenseBuffsText;
	public GameObject OneStarDamageGroup;
	public GameObject FiveStarsDamageGroup;
	[HideInInspector]
	public bool HasLootBuff;
	[HideInInspector]
	public bool HasCrystalBuff;
	[HideInInspector]
	public int CrystalChance;
	[HideInInspector]
	public bool HasMineralsLootBuff;
	[HideInInspector]
	public bool HasUraniumLootBuff;
	[HideInInspector]
	public bool HasGoldOreLootBuff;
	public FxFontStyle NormalCounterStyle;
	public FxFontStyle BuffCounterStyle;
	public CounterSpriteAnimation LootAnimation;
	/// <summary>
	/// True once the loot animation has been started; only ResetAnimation clears it.
	/// </summary>
	private bool _animationPlayed;

	protected override void OnEnable()
	{
		base.OnEnable();
		this.ResetAnimation();
		this.DamageText.Mask = "{0}% " + GlobalConstants.FormResourcesInBattleConstants.DamageText;
		this.OneStarDamageText.Mask = "{0}% " + GlobalConstants.FormResourcesInBattleConstants.DamageText;
		this.AvailableLootText.text = GlobalConstants.FormResourcesInBattleConstants.AvailableLootText;
		this.DefeatText.text = GlobalConstants.FormResourcesInBattleConstants.DefeatText;
		this.LootText.text = GlobalConstants.FormPlayingReplayConstants.LootGainedText;
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		this.ResetAnimation();
	}

	private void ResetAnimation()
	{
		// Guarded against an unassigned LootAnimation; the played flag is cleared either way.
		if (this.LootAnimation != null)
		{
			this.LootAnimation.StopAnimation();
			this.LootAnimation.gameObject.SetActive(false);
		}
		this._animationPlayed = false;
	}

	/// <summary>
	/// Starts only if nothing has played since the last reset and loot is available. The completion
	/// callback hides the animation object again, so it does not stay visible after it finishes.
	/// </summary>
	private void ControlLootAnimation(bool lootIsNotAvalible)
	{
		if (!this._animationPlayed && !lootIsNotAvalible)
		{
			this.LootAnimation.gameObject.SetActive(true);
			this.LootAnimation.StartAnimation(delegate(CounterSpriteAnimation sender, bool res)
			{
				this.LootAnimation.gameObject.SetActive(false);
			}, null);
			this._animationPlayed = true;
		}
	}

	/// <summary>
	/// Maps a bool onto the base form's logical group enable or disable call for the given id.
	/// </summary>
	private void ControlGroupActivity(string id, bool active)
	{
		if (active)
		{
			this.EnableLogicalGroup(id);
		}
		else
		{
			this.DisableLogicalGroup(id);
		}
	}

	public void UpdateWidgets()
	{
		bool goldOreEnabled = Feature.GoldOreGUI();
		this.OneStarDamageGroup.SetActive(this.OneStarBattle);
		this.FiveStarsDamageGroup.SetActive(!this.OneStarBattle);
		this.ControlGroupActivity(this.GoldOreGroupId, goldOreEnabled);
		// The chance group is always shown in PVP; outside PVP it is shown only when CrystalChance
		// is positive.
		this.ControlGroupActivity(this.ChanceToGetGroupId, this.PVP || this.CrystalChance > 0);
		// The buff style is chosen only when PVP and HasCrystalBuff are both true; every other
		// case uses the normal style. If the chosen style is unassigned, the label keeps its
		// previous style.
		FxFontStyle fxFontStyle = (!this.PVP) ? this.NormalCounterStyle : ((!this.HasCrystalBuff) ? this.NormalCounterStyle : this.BuffCounterStyle);
		if (fxFontStyle != null)
		{
			this.ChanceToGetLabelText.FxFontStyle = fxFontStyle;
		}
		// Each resource counter gets the buff style when either the global HasLootBuff or its own
		// per-resource flag is set.
		this.MineralsText.SetFontStyle(this.GetResourcesCountersFontStyle(this.HasMineralsLootBuff));
		this.UraniumText.SetFontStyle(this.GetResourcesCountersFontStyle(this.HasUraniumLootBuff));
		this.GoldOreText.SetFontStyle(this.GetResourcesCountersFontStyle(this.HasGoldOreLootBuff));
		this.MineralsText.CounterValue = this.MineralsLeft;
		this.UraniumText.CounterValue = this.UraniumLeft;
		this.GoldOreText.CounterValue = this.GoldOreLeft;
		this.MineralsEarnedText.CounterValue = this.MineralsEarned;
		this.UraniumEarnedText.CounterValue = this.UraniumEarned;
		this.GoldOreEarnedText.CounterValue = this.GoldOreEarned;
		// Only the counter and star animator for the current battle type are updated; the hidden
		// group's widgets keep their old values.
		UISmoothTextCounter damageCounter = (!this.OneStarBattle) ? this.DamageText : this.OneStarDamageText;
		damageCounter.CounterValue = this.DamageDone;
		// CrystalChance is clamped to 0..100 before formatting, so 130 shows as 100 and -5 as 0.
		this.ChanceToGetLabelText.text = string.Format(GlobalConstants.FormResourcesInBattleConstants.ChanceToGetText, Mathf.Clamp(this.CrystalChance, 0, 100).ToString());
		UIMaskableGraphicAnimator starsAnimator = (!this.OneStarBattle) ? this.StarsAnimator : this.OneStarAnimator;
		starsAnimator.UpdateObjects(this.Stars);
		// Both fame groups are shown only for PVP battles that are not squad wars.
		this.ControlGroupActivity(this.FameLossGroupId, this.PVP && !this.Squadwar);
		this.ControlGroupActivity(this.FameMaxGroupId, this.PVP && !this.Squadwar);
		this.FameText.CounterValue = this.Fame;
		this.FameLossText.CounterValue = this.FameLoss;
		// Zero stars means no loot: the animation is skipped, the earned icons are grayed out, and
		// the reason label is shown with the one-star or regular text.
		bool noStars = this.Stars == 0;
		this.ControlLootAnimation(noStars);
		UIExtentions.SetGrayScale(this.MineralsEarnedIcon, noStars);
		UIExtentions.SetGrayScale(this.UraniumEarnedIcon, noStars);
		UIExtentions.SetGrayScale(this.GoldOreEarnedIcon, noStars);
		this.LootReasonLabelText.gameObject.SetActive(noStars);
		this.LootReasonLabelText.text = ((!this.OneStarBattle) ? GlobalConstants.FormResourcesInBattleConstants.LootReasonLabelText : GlobalConstants.FormResourcesInBattleConstants.OneStarBattleLootReasonLabelText);
	}

	/// <summary>
	/// Returns the normal style only when neither the global buff nor the given per-resource buff
	/// is set.
	/// </summary>
	private FxFontStyle GetResourcesCountersFontStyle(bool hasCustomResourceLootBuff)
	{
		return (!this.HasLootBuff && !hasCustomResourceLootBuff) ? this.NormalCounterStyle : this.BuffCounterStyle;
	}

	public void SetEnableSmoothForCounters(bool value)
	{
		this.MineralsText.EnableSmooth = value;
		this.UraniumText.EnableSmooth = value;
		this.GoldOreText.EnableSmooth = value;
		this.DamageText.EnableSmooth = value;
		this.OneStarDamageText.EnableSmooth = value;
		this.MineralsEarnedText.EnableSmooth = value;
		this.UraniumEarnedText.EnableSmooth = value;
		this.GoldOreEarnedText.EnableSmooth = value;
		this.FameText.EnableSmooth = value;
		this.FameLossText.EnableSmooth = value;
	}

	public void RefreshDefenceBonuses(bool battleStarted)
	{
		// Bonuses are shown only before the battle starts, in PVP, and when the defence is neither
		// streaming nor campaign; the config flag and an empty buff list are checked after that.
		bool showBonuses = !battleStarted && this.PVP && !ClassSingleton<LibModel>.get.IsStreamingDefence() && !ClassSingleton<LibModel>.get.CampaignDefence;
		this.DefenceBonusesGroup.SetActive(showBonuses);
		if (!showBonuses || ConfigConstants.show_defender_buffs == 0)
		{
			return;
		}
		List<string> defendBuffs = GlobalConstants.GetDefendBuffs(ClassSingleton<LibModel>.get.opponent);
		// A null or empty buff list hides the group even when every other condition allows it.
		if (defendBuffs == null || defendBuffs.Count == 0)
		{
			this.DefenceBonusesGroup.SetActive(false);
			return;
		}
		this.DefenceBonusesText.text = GlobalConstants.FormResourcesInBattleConstants.DefenceBonusesText;
		StringBuilder stringBuilder = new StringBuilder();
		// Each buff goes on its own line, so the resulting text ends with a line break.
		using (List<string>.Enumerator enumerator = defendBuffs.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				string str = enumerator.Current;
				stringBuilder.AppendLine(str);
			}
		}
		this.DefenseBuffsText.text = stringBuilder.ToString();
	}
}
