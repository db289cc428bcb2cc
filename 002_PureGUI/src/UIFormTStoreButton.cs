/*
 * Sets the store button's label on each enable and raises TStoreButtonClickEvent when
 * OnTStoreButton is called.
 */
using UnityEngine;

public class UIFormTStoreButton : UIForm
{
    public UIAction TStoreButtonClickEvent = new UIAction();
    public FxText TStoreButtonText;

    protected override void OnEnable()
    {
        TStoreButtonText.text = GlobalConstants.FormSettingsConstants.TStoreButtonText;
    }

    public void OnTStoreButton()
    {
        InvokeUIAction(TStoreButtonClickEvent);
    }
}
