/*
 * Form that lists accounts in a scroll list and shows a loading label while the list is being
 * refreshed. The label is hidden again when the scroll raises ScrollPopulated. The current
 * selection is kept in a static field of UIAccountSelectItemWidget. Clicking an item stores that
 * widget and refreshes the scroll with the same list. The change-account action sends the selected
 * widget's data, or null when nothing is selected.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIFormAccountSelect : UIForm
{
    public FxText title;
    public FxText loadingText;
    public FxText changeAccountButtonText;

    public UIScrollList scroll;
    public GameObject closeButton;

    public UIAction CloseEvent = new UIAction();
    public UIAction ChangeAccountEvent = new UIAction();
    private List<IScrollItemData> _data;

    protected override void Awake()
    {
        base.Awake();
        // Subscribed in Awake, so the handler is attached once for the life of the form.
        scroll.ScrollPopulated += ScrollPopilated;
    }

    private void ScrollPopilated(UIScrollList list)
    {
        loadingText.gameObject.SetActive(false);
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        title.text = GlobalConstants.FormAccountSelectConstants.TitleText;
        changeAccountButtonText.text = GlobalConstants.FormAccountSelectConstants.ChangeText;
        loadingText.text = GlobalConstants.DialogStrings.Loading;
    }

    public void RefreshScroll(List<IScrollItemData> data)
    {
        _data = data;
        // The loading label is shown before Refresh and hidden by ScrollPopilated once the scroll
        // reports it is populated.
        loadingText.gameObject.SetActive(true);
        UpdateWidgets();
    }

    private void UpdateWidgets()
    {
        scroll.Refresh(_data);
    }

    protected override void AfterFormOpened()
    {
        base.AfterFormOpened();

        scroll.gameObject.SetActive(true);
    }

    public void ShowOrHideCloseButton(bool show)
    {
        closeButton.SetActive(show);
    }

    public void OnClose()
    {
        InvokeUIAction(CloseEvent, null, false);
    }

    public void OnChangeAccount()
    {
        // The event payload is the selected widget's data, or null when no widget has been
        // selected.
        InvokeUIAction(ChangeAccountEvent,new UIEventArgsWithObj(this,(UIAccountSelectItemWidget.selectedWidget!=null)?UIAccountSelectItemWidget.selectedWidget.ScrollItemData:null), false);
    }

    public void ItemClickHandler(UIAccountSelectItemWidget item)
    {
        UIAccountSelectItemWidget.selectedWidget = item;
        // Refreshes the scroll with the stored list right after the selection changes; unlike
        // RefreshScroll, this does not show the loading label.
        UpdateWidgets();
    }
}
