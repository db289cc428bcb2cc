/*
 * Draws one action button for the selected object from a SelectedObjectData. Refresh fills in the
 * icon, texts, resource counters, progress bar and interactivity. When no main text is given, the
 * label comes from a static map of action names to localized labels, rebuilt only when the locale
 * changes. The animator alpha is applied later: Refresh and OnDisable set a flag, and LateUpdate
 * or OnEnable writes the value once. A click sends the current action name up the hierarchy.
 */
using System.Collections.Generic;
using UnityEngine;

public class UISelectedObjectWidget : UIBase
{
	/// <summary>
	/// Name of the method that OnButtonClick calls, through SendMessageUpwards, on this object and
	/// its ancestors, passing the action name.
	/// </summary>
	private const string CLICK_HANDLER_NAME = "ClickHandler";

	public CanvasGroup canvasGroup;

	public FxText mainText;

	public FxText additionalText1;

	public FxText additionalText2;

	public FxText additionalText3;

	public FxText additionalText4;

	public UnityEngine.UI.Image mainIcon;

	public GameObject energy;

	public FxText energyCounterText;

	public ResourceCollection resource1;

	public ResourceCollection resource2;

	public UnityEngine.UI.Slider slider;

	public Color progressColorYellow;

	public Color progressColorGreen;

	public UnityEngine.UI.Image sliderFillArea;

	public FxFontStyle availableStyle;

	public FxFontStyle unavailableStyle;

	public Animator animator;

	/// <summary>
	/// Locale the static map was last built for. It is null until the first build, so the first
	/// call after the locale loads always fills the map.
	/// </summary>
	private static string _currentLocale = null;

	private string _actionName;

	private SelectedObjectData _data;

	/// <summary>
	/// Set by Refresh and OnDisable and cleared once UpdateAnimatorAlpha has written the alpha, so
	/// the animator is written once per change rather than every frame.
	/// </summary>
	private bool _needUpdateAnimatorState;

	public FxFontStyle mineralsFontStyle;

	public FxFontStyle uraniumFontStyle;

	public FxFontStyle goldOreFontStyle;

	public FxFontStyle spiceFontStyle;

	/// <summary>
	/// Maps action names to localized button labels. All instances share it, and
	/// InitLocalizationMap rebuilds it.
	/// </summary>
	private static Dictionary<string, string> _localizedActionNames = new Dictionary<string, string>();

	/// <summary>
	/// Returns early until Config exists and its locale has loaded, and again while the locale
	/// equals _currentLocale, so the map is cleared and refilled only when the locale changes.
	/// Several keys share one label, such as upgrade and upgrade2, or edit_base and sw_edit.
	/// </summary>
	private static void InitLocalizationMap()
	{
		if (!MonoSingleton<Config>.isInstantinated || !MonoSingleton<Config>.get.LocaleLoaded)
		{
			return;
		}
		if (_currentLocale == MonoSingleton<Config>.get.CurrentLocale)
		{
			return;
		}
		_currentLocale = MonoSingleton<Config>.get.CurrentLocale;
		_localizedActionNames.Clear();
		_localizedActionNames["accept"] = GlobalConstants.FormSelectedObjectConstants.ButtonTextAccept;
		_localizedActionNames["boost"] = GlobalConstants.FormSelectedObjectConstants.ButtonTextBurst;
		_localizedActionNames["finish_now"] = GlobalConstants.FormSelectedObjectConstants.ButtonTextFinishNow;
		_localizedActionNames["gather"] = GlobalConstants.FormSelectedObjectConstants.ButtonTextGather;
		_localizedActionNames["cancel"] = GlobalConstants.FormSelectedObjectConstants.ButtonTextCancel;
		_localizedActionNames["collect"] = GlobalConstants.FormSelectedObjectConstants.ButtonTextCollect;
		_localizedActionNames["finish_production_now"] = GlobalConstants.FormSelectedObjectConstants.ButtonTextFinishNow;
		_localizedActionNames["recharge_all"] = GlobalConstants.FormSelectedObjectConstants.ButtonTextRechargeAll;
		_localizedActionNames["recharge"] = GlobalConstants.FormSelectedObjectConstants.ButtonTextRecharge;
		_localizedActionNames["reinforce"] = GlobalConstants.FormSelectedObjectConstants.ButtonTextReinforce;
		_localizedActionNames["repair"] = GlobalConstants.FormSelectedObjectConstants.ButtonTextRepair;
		_localizedActionNames["info"] = GlobalConstants.FormSelectedObjectConstants.ButtonTextInfo;
		_localizedActionNames["move"] = GlobalConstants.FormSelectedObjectConstants.ButtonTextMove;
		_localizedActionNames["order"] = GlobalConstants.FormSelectedObjectConstants.ButtonTextOrder;
		_localizedActionNames["refuse"] = GlobalConstants.FormSelectedObjectConstants.ButtonTextRefuse;
		_localizedActionNames["rearm"] = GlobalConstants.FormSelectedObjectConstants.ButtonTextRearm;
		_localizedActionNames["rearm_all"] = GlobalConstants.FormSelectedObjectConstants.ButtonTextRearmAll;
		_localizedActionNames["squad"] = GlobalConstants.FormSelectedObjectConstants.ButtonTextSquad;
		_localizedActionNames["upgrade_unit"] = GlobalConstants.FormSelectedObjectConstants.ButtonTextResearch;
		_localizedActionNames["rotate_row"] = GlobalConstants.FormSelectedObjectConstants.ButtonTextRotateRow;
		_localizedActionNames["select_row"] = GlobalConstants.FormSelectedObjectConstants.ButtonTextSelectRow;
		_localizedActionNames["sell"] = GlobalConstants.FormSelectedObjectConstants.ButtonTextSell;
		_localizedActionNames["upgrade"] = GlobalConstants.FormSelectedObjectConstants.ButtonTextUpgrade;
		_localizedActionNames["upgrade2"] = GlobalConstants.FormSelectedObjectConstants.ButtonTextUpgrade;
		_localizedActionNames["upgrade_now"] = GlobalConstants.FormSelectedObjectConstants.ButtonTextUpgradeNow;
		_localizedActionNames["request"] = GlobalConstants.FormSelectedObjectConstants.ButtonRequest;
		_localizedActionNames["reload"] = GlobalConstants.FormSelectedObjectConstants.ButtonTextReload;
		_localizedActionNames["create"] = GlobalConstants.FormSelectedObjectConstants.ButtonTextCreate;
		_localizedActionNames["statue_reclaim"] = GlobalConstants.FormSelectedObjectConstants.ButtonTextReclaim;
		_localizedActionNames["statue_boost"] = GlobalConstants.FormSelectedObjectConstants.ButtonTextStatueBoost;
		_localizedActionNames["edit_base"] = GlobalConstants.FormSelectedObjectConstants.EditBase;
		_localizedActionNames["delete"] = GlobalConstants.FormSelectedObjectConstants.Delete;
		_localizedActionNames["rotate"] = GlobalConstants.FormSelectedObjectConstants.Rotate;
		_localizedActionNames["sw_attack"] = GlobalConstants.AsteroidBubbleSqaudWarConstants.AttackText;
		_localizedActionNames["sw_donate"] = GlobalConstants.AsteroidBubbleSqaudWarConstants.DonateText;
		_localizedActionNames["sw_edit"] = GlobalConstants.FormSelectedObjectConstants.EditBase;
		_localizedActionNames["sw_request"] = GlobalConstants.AsteroidBubbleSqaudWarConstants.RequestText;
		_localizedActionNames["sw_results"] = GlobalConstants.AsteroidBubbleSqaudWarConstants.ResultText;
		// Reuses the Scout text, upper-cased at build time, unlike the other entries.
		_localizedActionNames["sw_visit"] = GlobalConstants.SelectedItemMenuConstants.Scout.ToUpper();
		_localizedActionNames["sw_watch"] = GlobalConstants.AsteroidBubbleSqaudWarConstants.WatchText;
	}

	/// <summary>
	/// Sends whatever action name the last Refresh stored, or null before any Refresh.
	/// </summary>
	public void OnButtonClick()
	{
		base.gameObject.SendMessageUpwards(CLICK_HANDLER_NAME, _actionName);
	}

	public string ActionName
	{
		get
		{
			return _actionName;
		}
	}

	/// <summary>
	/// Null data leaves the widget as it was. InitLocalizationMap runs first so that the fallback
	/// label matches the current locale.
	/// </summary>
	public void Refresh(SelectedObjectData data)
	{
		InitLocalizationMap();
		if (data != null)
		{
			_data = data;
			_actionName = data.actionName;
			// The object is named from the class id and the action, so a ClassId of barracks with
			// the action upgrade gives barracks_upgrade.
			base.gameObject.name = string.Format("{0}_{1}", data.ClassId, data.actionName);
			// An explicit iconId or mainText takes priority. Otherwise the icon comes from the
			// action name and the label from the localized map, or is empty for an unknown action,
			// which hides mainText.
			string iconId = (!string.IsNullOrEmpty(data.iconId)) ? data.iconId : GlobalConstants.SelectedObjectIcons.Get(_actionName);
			string labelText = (!string.IsNullOrEmpty(data.mainText)) ? data.mainText : DictionaryUtils.GetValueOrDefault(_localizedActionNames, _actionName, string.Empty);
			SetupIcon(iconId);
			// Each resource collection is hidden when its type is none, but it still receives
			// SetResource.
			resource1.gameObject.SetActive(data.resource1 != ResourceType.none);
			resource1.SetResource(data.resource1);
			resource2.gameObject.SetActive(data.resource2 != ResourceType.none);
			resource2.SetResource(data.resource2);
			energy.SetActive(!string.IsNullOrEmpty(data.energy));
			// The energy counter always uses the available style.
			SetText(energyCounterText, data.energy, GetCounterStyle(ResourceType.none, SelectedObjectData.TextStyle.available));
			SetText(mainText, labelText, GetCounterStyle(ResourceType.none, data.mainTextStyle));
			// Each counter's color follows the resource passed with it, and the unavailable style
			// overrides that color.
			SetText(additionalText1, data.additionalText1, GetCounterStyle(data.resource1, data.additionalTextStyle1));
			SetText(additionalText2, data.additionalText2, GetCounterStyle(data.resource1, data.additionalTextStyle2));
			SetText(additionalText3, data.additionalText3, GetCounterStyle(data.resource2, data.additionalTextStyle3));
			SetText(additionalText4, data.additionalText4, GetCounterStyle(ResourceType.none, data.additionalTextStyle4));
			// The slider is shown for any progress other than exactly -1, the default in
			// SelectedObjectData.
			slider.gameObject.SetActive(data.progress != -1f);
			slider.value = data.progress;
			sliderFillArea.color = ((data.progressColor == SelectedObjectData.ProgressColor.Green) ? progressColorGreen : progressColorYellow);
			// The alpha is not written here. UpdateAnimatorAlpha applies it in LateUpdate or
			// OnEnable.
			_needUpdateAnimatorState = true;
			// Disabled data blocks input through the canvas group, and UpdateAnimatorAlpha dims
			// the button to alpha 0.5.
			canvasGroup.interactable = !data.disabled;
			SetupOverride();
		}
	}

	private void LateUpdate()
	{
		UpdateAnimatorAlpha();
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		UpdateAnimatorAlpha();
	}

	/// <summary>
	/// Writes alpha 1 for enabled data or 0.5 for disabled data, but only when a change is pending
	/// and data has been set. Otherwise the flag stays set until the next call.
	/// </summary>
	private void UpdateAnimatorAlpha()
	{
		if (_needUpdateAnimatorState && _data != null)
		{
			animator.SetFloat("alpha", (!_data.disabled) ? 1f : 0.5f);
			_needUpdateAnimatorState = false;
		}
	}

	/// <summary>
	/// Order matters. An unavailable style beats everything; then a resource of none gives
	/// availableStyle; then an assigned resource-specific style is used; otherwise availableStyle.
	/// For example, minerals with unavailable gives unavailableStyle, and minerals with available
	/// but no mineralsFontStyle gives availableStyle.
	/// </summary>
	private FxFontStyle GetCounterStyle(ResourceType resource, SelectedObjectData.TextStyle style)
	{
		if (style == SelectedObjectData.TextStyle.unavailable)
		{
			return unavailableStyle;
		}
		if (resource == ResourceType.none)
		{
			return availableStyle;
		}
		if (resource == ResourceType.minerals && mineralsFontStyle != null)
		{
			return mineralsFontStyle;
		}
		if (resource == ResourceType.uranium && uraniumFontStyle != null)
		{
			return uraniumFontStyle;
		}
		if (resource == ResourceType.gold_ore && goldOreFontStyle != null)
		{
			return goldOreFontStyle;
		}
		if (resource == ResourceType.spice && spiceFontStyle != null)
		{
			return spiceFontStyle;
		}
		return availableStyle;
	}

	/// <summary>
	/// Null or empty text hides the label's object, though the style and text are still written.
	/// </summary>
	private void SetText(FxText label, string text, FxFontStyle style)
	{
		label.gameObject.SetActive(!string.IsNullOrEmpty(text));
		label.FxFontStyle = style;
		label.text = text;
	}

	/// <summary>
	/// Re-arms the flag so the alpha is written again when the widget is next enabled.
	/// </summary>
	protected override void OnDisable()
	{
		base.OnDisable();
		_needUpdateAnimatorState = true;
	}

	/// <summary>
	/// An empty icon id leaves the current sprite unchanged.
	/// </summary>
	private void SetupIcon(string iconId)
	{
		if (!string.IsNullOrEmpty(iconId))
		{
			FormUtility.SetImageFromAtlas(mainIcon, iconId, true, false);
		}
	}

	private void SetupOverride()
	{
	}
}
