/*
 * Shows one statue entry: its name, a locked panel with two texts, a crystal cost styled by lock
 * state, the build time when unlocked, and a 3D icon. The icon is loaded from the shop icon
 * collection into a renderer. Locked statues render at 0.25 alpha, and OnEnable reapplies the
 * alpha from the current data whenever the widget is enabled again.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIStatueWidget : UIScrollItem 
{
	public FxText ItemNameText;
    public Image Background;
    public UIIconValueCostCounter Counter;
    public UIRenderer3D IconRenderer;

    public GameObject LockedGroup;
    public FxText LockedTextBlue;
    public FxText LockedTextWhite;

    public GameObject TimerGroup;
    public FxText UpgradeTimeText;
    public FxFontStyle AvailableCrystallsCounterFontStyle;
    public FxFontStyle UnavailableCrystallsCounterFontStyle;

    protected override void OnEnable()
    {
        base.OnEnable();
        // The cast yields null for other data, and ResoreRendererAlpha returns on null.
        this.ResoreRendererAlpha(this.ScrollItemData as StatueItemData);
    }

    protected override void Refresh(IScrollItemData item)
    {
        base.Refresh(item);
        // Refresh reads itemData without a null check, so only StatueItemData is expected.
        StatueItemData itemData = item as StatueItemData;
        this.HideLast3DModel();
        this.ItemNameText.text = itemData.ItemName;
        this.SetupLockedGroup(itemData);
        this.SetupCost(itemData);
        this.SetupUpgradeTime(itemData);
        this.UpdateIcon(itemData);
    }

    private void HideLast3DModel()
    {
    }

    private void SetupUpgradeTime(StatueItemData data)
    {
        this.TimerGroup.SetActive(!data.Locked);
        if (data.Locked)
            return;
        string str = FormUtility.FormatSecondsWithoutZeros(data.BuildTime, true, false);
        // An empty formatted time is replaced by the shop's None text.
        this.UpgradeTimeText.text = !(str == string.Empty) ? str : GlobalConstants.ShopStrings.NoneText;
    }

    private void UpdateIcon(StatueItemData item)
    {
        // The loaded object is stored back on the item data.
        item.ItemObject = MonoSingleton<ShopItemIconCollection>.Get().Load(item.ItemCode.ToString(), ShopCategory.Army, "1");
        // When nothing loads, the renderer keeps its current state.
        if ((Object) item.ItemObject == (Object) null)
            return;
        this.IconRenderer.gameObject.SetActive(true);
        this.IconRenderer.SetObjectToRender(item.ItemObject);
        item.ItemObject.SetActive(true);
        this.ResoreRendererAlpha(item);
    }

    private void ResoreRendererAlpha(StatueItemData item)
    {
        if (item == null)
            return;
        // Full opacity when unlocked, 0.25 when locked.
        this.IconRenderer.SetAlpha(!item.Locked ? 1f : 0.25f);
    }

    private void SetupCost(StatueItemData data)
    {
        // Locked statues use the unavailable crystal style.
        this.Counter.SetupCost(data.Cost, !data.Locked ? this.AvailableCrystallsCounterFontStyle : this.UnavailableCrystallsCounterFontStyle, true, TextAnchor.MiddleCenter);
    }

    private void SetupLockedGroup(StatueItemData data)
    {
        this.LockedGroup.SetActive(data.Locked);
        this.LockedTextBlue.text = data.LockedTextBlue;
        this.LockedTextWhite.text = data.LockedTextWhite;
    }
}
