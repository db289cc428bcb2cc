/*
 * A shop button shows its label and a badge counting newly available buildings, and a click raises
 * ShopHandler.
 */
using UnityEngine;

public class UIFormShopButton : UIForm
{
    public GameObject CounterNewItemsGroup;
    public FxText CounterNewItems;
    public FxText ButtonText;
    public UIAction ShopHandler = new UIAction();

    protected override void OnEnable()
	{
		base.OnEnable();
        ButtonText.text = GlobalConstants.GuiButtons.BuildText;
	}

    public void SetNumberOfAvailableShopBuildings(int number)
    {
		// A zero or negative count hides the badge, but the text is still updated.
		CounterNewItemsGroup.SetActive(number > 0);
		CounterNewItems.text = number.ToString();
    }

    public void ButtonClicked()
    {
        InvokeUIAction(ShopHandler);
    }
}
