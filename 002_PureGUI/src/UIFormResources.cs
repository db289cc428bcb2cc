/// <summary>
/// Shows the player's resource bar: minerals, uranium and gold ore counters clamped to their
/// storage limits with fill scales and limit labels, a spice (gems) counter, a builders count, and
/// groups that are shown only in Builder state. UpdateWidgets reads every value from the UserInfo
/// and App singletons and returns early until both exist. Start calls it with smoothing off so the
/// first values appear at once, and UpdateWidgets turns smoothing back on at its end so later
/// updates animate. The gems icon pulse records the spice count seen when it starts and is stopped
/// once that count changes or the form is disabled. Click handlers forward to UIAction events; the
/// info ones attach a popup dictionary built by the static Get...InfoPopupParams methods.
/// </summary>
public class UIFormResources : UIForm
{
	public UnityEngine.UI.VerticalLayoutGroup RootLayout;
	public FxText MineralsLabelMax;
	public FxText UraniumLabelMax;
	public FxText GoldOreLabelMax;
	public UISmoothTextCounter MineralsCounter;
	public UISmoothTextCounter UraniumCounter;
	public UISmoothTextCounter GoldOreCounter;
	public UISmoothTextCounter GemsCounter;
	public FxText BuildersCounter;
	public FxText CounterMineralsMax;
	public FxText CounterUraniumMax;
	public FxText CounterGoldOreMax;
	public UISmoothScale MineralsScale;
	public UISmoothScale UraniumScale;
	public UISmoothScale GoldOreScale;
	public UnityEngine.GameObject RedminsGroup;
	public UnityEngine.GameObject DronesGroup;
	public UnityEngine.UI.RawImage RedminsSaleSprite;
	public FxText RedminBonusText;
	public FxText RedminPercentsText;
	public UnityEngine.GameObject GoldOreGroup;
	public CounterSpriteAnimation GemsPulse;
	public UIForm.UIAction OnBuySpiceEvent = new UIForm.UIAction();
	public UIForm.UIAction OnMoreDronesEvent = new UIForm.UIAction();
	public UIForm.UIAction OnMineralsInfoEvent = new UIForm.UIAction();
	public UIForm.UIAction OnUraniumInfoEvent = new UIForm.UIAction();
	public UIForm.UIAction OnGoldOreInfoEvent = new UIForm.UIAction();
	public UIForm.UIAction OnGemsInfoEvent = new UIForm.UIAction();
	public UIForm.UIAction OnDronesInfoEvent = new UIForm.UIAction();
	/// <summary>
	/// Spice value recorded when the gems pulse first starts; null until then, and after that this
	/// form only reads it.
	/// </summary>
	private int? _firstGemsCountValue;

	protected override void Start()
	{
		base.Start();
		// Smoothing is off for the first fill so counters and scales jump straight to their values
		// instead of animating toward them; UpdateWidgets re-enables it at its end.
		this.SetSmoothEnable(false);
		this.UpdateWidgets();
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		// Label texts are reassigned on every enable, and RootLayout is turned back on because
		// OnDisable switches it off.
		this.MineralsLabelMax.text = GlobalConstants.GuiButtons.MaxText;
		this.UraniumLabelMax.text = GlobalConstants.GuiButtons.MaxText;
		this.GoldOreLabelMax.text = GlobalConstants.GuiButtons.MaxText;
		this.RedminBonusText.text = GlobalConstants.ShopStrings.BonusText;
		this.RootLayout.enabled = true;
	}

	/// <summary>
	/// Switches smoothing on the four counters and three scales together; BuildersCounter and the
	/// max labels are plain text and are not affected.
	/// </summary>
	private void SetSmoothEnable(bool enable)
	{
		this.MineralsCounter.EnableSmooth = enable;
		this.UraniumCounter.EnableSmooth = enable;
		this.GoldOreCounter.EnableSmooth = enable;
		this.GemsCounter.EnableSmooth = enable;
		this.MineralsScale.EnableSmooth = enable;
		this.UraniumScale.EnableSmooth = enable;
		this.GoldOreScale.EnableSmooth = enable;
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		// Stopping the pulse here keeps a hidden form from leaving the gems animation running.
		this.StopGemsIconPulse();
		this.RootLayout.enabled = false;
	}

	public void UpdateWidgets()
	{
		// Changes nothing while either singleton is missing, so after Start the widgets can keep
		// their scene values with smoothing still off until a later call gets through.
		if (!MonoSingleton<App>.isInstantinated || !MonoSingleton<UserInfo>.isInstantinated)
		{
			return;
		}
		this.RedminsGroup.SetActive(MonoSingleton<App>.get.AppState == AppState.Builder);
		this.DronesGroup.SetActive(MonoSingleton<App>.get.AppState == AppState.Builder);
		bool goldOreEnabled = Feature.GoldOreGUI();
		this.GoldOreGroup.SetActive(goldOreEnabled);
		// A sale counts as active when the last response reports any non-empty sale type.
		bool saleActive = !string.IsNullOrEmpty(MonoSingleton<App>.get.LastResponse.GetSaleType());
		this.RedminsSaleSprite.gameObject.SetActive(saleActive);
		bool specialQuestStarted = LibModel.SpecialRedminQuestIsStarted();
		// The gems-area indicators follow a priority: sale sprite first, then the percent text for
		// a started special quest, then the bonus text. For example, a sale plus both quests shows
		// only the sale sprite, and no sale with only the bonus quest shows only the bonus text.
		this.RedminPercentsText.gameObject.SetActive(!saleActive && specialQuestStarted);
		bool bonusQuestStarted = LibModel.BonusRedminQuestIsStarted();
		this.RedminBonusText.gameObject.SetActive(!saleActive && !specialQuestStarted && bonusQuestStarted);
		// Counters are clamped to 0..limit, so 1200 minerals with a 1000 limit displays 1000; the
		// scales below receive the raw amount together with the same 0..limit range.
		this.MineralsCounter.CounterValue = UnityEngine.Mathf.Clamp(MonoSingleton<UserInfo>.get.minerals, 0, MonoSingleton<UserInfo>.get.mineralsLimit);
		this.UraniumCounter.CounterValue = UnityEngine.Mathf.Clamp(MonoSingleton<UserInfo>.get.uranium, 0, MonoSingleton<UserInfo>.get.uraniumLimit);
		this.GoldOreCounter.CounterValue = UnityEngine.Mathf.Clamp(MonoSingleton<UserInfo>.get.gold_ore, 0, MonoSingleton<UserInfo>.get.goldOreLimit);
		// Only bonusQuestStarted is passed on, so a started special quest on its own does not
		// enable the pulse.
		this.ControlGemsIconSalePulseAndCounterValue(saleActive, bonusQuestStarted);
		this.CounterMineralsMax.text = TextHelper.ToDigitNumber(MonoSingleton<UserInfo>.get.mineralsLimit);
		this.CounterUraniumMax.text = TextHelper.ToDigitNumber(MonoSingleton<UserInfo>.get.uraniumLimit);
		this.CounterGoldOreMax.text = TextHelper.ToDigitNumber(MonoSingleton<UserInfo>.get.goldOreLimit);
		this.MineralsScale.SetValue((float)MonoSingleton<UserInfo>.get.minerals, 0f, (float)MonoSingleton<UserInfo>.get.mineralsLimit);
		this.UraniumScale.SetValue((float)MonoSingleton<UserInfo>.get.uranium, 0f, (float)MonoSingleton<UserInfo>.get.uraniumLimit);
		this.GoldOreScale.SetValue((float)MonoSingleton<UserInfo>.get.gold_ore, 0f, (float)MonoSingleton<UserInfo>.get.goldOreLimit);
		this.BuildersCounter.text = string.Format("{0}/{1}", MonoSingleton<UserInfo>.get.builders, MonoSingleton<UserInfo>.get.buildersLimit);
		// Re-enabled only after all values are set, so the next call animates away from these
		// values.
		this.SetSmoothEnable(true);
	}

	/// <summary>
	/// The gems counter is refreshed on every call; the pulse logic runs only once the tutorial is
	/// completed and a sale or bonus is active.
	/// </summary>
	public void ControlGemsIconSalePulseAndCounterValue(bool saleMode, bool bonusMode)
	{
		this.GemsCounter.CounterValue = MonoSingleton<UserInfo>.get.spice;
		if (!ClassSingleton<LibModel>.get.TutorialCompleted())
		{
			return;
		}
		if (!saleMode && !bonusMode)
		{
			return;
		}
		// The first qualifying call starts the pulse and records the current spice. Later calls
		// stop a running pulse once spice differs from that record: started at 50, it stops when
		// spice becomes 45 or 60. Because the record is kept, this branch starts the pulse only
		// once per form instance.
		if (!this._firstGemsCountValue.HasValue)
		{
			this.GemsPulse.StartAnimation(null, null);
			this._firstGemsCountValue = new int?(MonoSingleton<UserInfo>.get.spice);
		}
		else if (this.GemsPulse.Running && (this._firstGemsCountValue.GetValueOrDefault() != MonoSingleton<UserInfo>.get.spice || !this._firstGemsCountValue.HasValue))
		{
			this.StopGemsIconPulse();
		}
	}

	/// <summary>
	/// Also called from OnDisable, so the pulse ends whenever the form is hidden.
	/// </summary>
	public void StopGemsIconPulse()
	{
		this.GemsPulse.StopAnimation();
	}

	public void BuySpiceClicked()
	{
		base.InvokeUIAction(this.OnBuySpiceEvent, null, false);
	}

	public void MoreDronesClicked()
	{
		base.InvokeUIAction(this.OnMoreDronesEvent, null, false);
	}

	/// <summary>
	/// The info handlers pass this form together with a freshly built dictionary of popup
	/// parameters.
	/// </summary>
	private void OnIconMineralsSpriteClicked(object obj)
	{
		base.InvokeUIAction(this.OnMineralsInfoEvent, new UIEventArgsWithObj(this, UIFormResources.GetMineralsInfoPopupParams()), false);
	}

	private void OnIconUraniumSpriteClicked(object obj)
	{
		base.InvokeUIAction(this.OnUraniumInfoEvent, new UIEventArgsWithObj(this, UIFormResources.GetUraniumInfoPopupParams()), false);
	}

	private void OnIconGemsSpriteClicked(object obj)
	{
		base.InvokeUIAction(this.OnGemsInfoEvent, new UIEventArgsWithObj(this, UIFormResources.GetGemsInfoPopupParams()), false);
	}

	private void IconGoldOreClicked(object obj)
	{
		base.InvokeUIAction(this.OnGoldOreInfoEvent, new UIEventArgsWithObj(this, UIFormResources.GetGoldOreInfoPopupParams()), false);
	}

	private void IconDronSpriteClicked(object obj)
	{
		base.InvokeUIAction(this.OnGoldOreInfoEvent, new UIEventArgsWithObj(this, UIFormResources.GetDronesInfoPopupParams()), false);
	}

	/// <summary>
	/// Returns a new dictionary on every call, with the keys "title", "message_code" and
	/// "buttonText"; the four methods below build the same shape and differ only in their title and
	/// hint values.
	/// </summary>
	public static System.Collections.Generic.Dictionary<string, object> GetMineralsInfoPopupParams()
	{
		return new System.Collections.Generic.Dictionary<string, object>
		{
			{
				"title",
				GlobalConstants.GuiButtons.MineralsText
			},
			{
				"message_code",
				GlobalConstants.GuiHintsButtons.HintMinerals
			},
			{
				"buttonText",
				GlobalConstants.DialogStrings.Ok
			}
		};
	}

	public static System.Collections.Generic.Dictionary<string, object> GetUraniumInfoPopupParams()
	{
		return new System.Collections.Generic.Dictionary<string, object>
		{
			{
				"title",
				GlobalConstants.GuiButtons.UraniumText
			},
			{
				"message_code",
				GlobalConstants.GuiHintsButtons.HintUranium
			},
			{
				"buttonText",
				GlobalConstants.DialogStrings.Ok
			}
		};
	}

	public static System.Collections.Generic.Dictionary<string, object> GetGemsInfoPopupParams()
	{
		return new System.Collections.Generic.Dictionary<string, object>
		{
			{
				"title",
				GlobalConstants.GuiButtons.RedminsText
			},
			{
				"message_code",
				GlobalConstants.GuiHintsButtons.HintRedmin
			},
			{
				"buttonText",
				GlobalConstants.DialogStrings.Ok
			}
		};
	}

	public static System.Collections.Generic.Dictionary<string, object> GetGoldOreInfoPopupParams()
	{
		return new System.Collections.Generic.Dictionary<string, object>
		{
			{
				"title",
				GlobalConstants.GuiButtons.GoldOreText
			},
			{
				"message_code",
				GlobalConstants.GuiHintsButtons.HintGoldOre
			},
			{
				"buttonText",
				GlobalConstants.DialogStrings.Ok
			}
		};
	}

	public static System.Collections.Generic.Dictionary<string, object> GetDronesInfoPopupParams()
	{
		return new System.Collections.Generic.Dictionary<string, object>
		{
			{
				"title",
				GlobalConstants.GuiButtons.DronesText
			},
			{
				"message_code",
				GlobalConstants.GuiHintsButtons.HintDrons
			},
			{
				"buttonText",
				GlobalConstants.DialogStrings.Ok
			}
		};
	}
}
