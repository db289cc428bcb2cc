/*
 * Scroll-list row for a debug panel entry that shows either a toggle or a button and forwards user
 * input to the callbacks stored in its UIDebugPanelItem. Refresh binds the data under a guard
 * flag, so a toggle change it causes is not reported as a user action.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIDebugItemWidget : UIScrollItem
{
    public Toggle toggle;
    public GameObject button;
    public FxText label;

    private UIDebugPanelItem _data;
    private bool _refresh;

    protected override void Refresh(IScrollItemData data)
    {
        base.Refresh(data);
        // Set while isOn is assigned below; an OnToggle call arriving meanwhile is swallowed
        // instead of invoking the callback.
        _refresh = true;
        _data = data as UIDebugPanelItem;
        button.SetActive(!_data.IsCheckBox);
        toggle.gameObject.SetActive(_data.IsCheckBox);
        toggle.isOn = _data.CurrentCheckState;
        label.text = _data.Title;
        _refresh = false;
    }

    public void OnToggle()
    {
        if (_refresh)
        {
            _refresh = false;
            return;
        }

        // Stores the new check state on the item before the callback runs, so the callback reads
        // the updated value.
        _data.CurrentCheckState = toggle.isOn;
        InvokeCallback();
    }

    private void InvokeCallback()
    {
        // The plain subscription wins; the argument variant runs only when no plain subscription
        // is set.
        if (_data.Subscription != null)
        {
            _data.Subscription(_data);
        }
        else if(_data.SubscriptionWithArgument != null)
        {
            _data.SubscriptionWithArgument(_data, _data.Argument);
        }
    }

    public void OnButton()
    {
        InvokeCallback();
    }
}
