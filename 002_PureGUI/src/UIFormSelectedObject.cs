/*
 * Shows action buttons for the selected object. Each button is a widget taken from
 * SelectedObjectPool and stored by action name. Refresh returns the current widgets to the pool,
 * takes one per data entry and then shows the panel through the animator. RefreshButton and
 * GetButton find widgets by action name.
 */
using System.Collections.Generic;
using UnityEngine;


public class UIFormSelectedObject : UIForm
{
    public GameObject itemsContainer;
    public FxText selectedObjectInfo;
    public ItemsAnimator animator;

    public UIAction ButtonClickEvent = new UIAction();
    private Dictionary<string, UISelectedObjectWidget> _currentButtons = new Dictionary<string, UISelectedObjectWidget>();

    public void Refresh(List<SelectedObjectData> buttonsData)
    {
        PutButtonsToPool();

        foreach (var button in buttonsData)
        {
            var pooledButton = SelectedObjectPool.get.Dequeue();
            // The pool can return null, in which case that entry gets no button.
            if (pooledButton != null)
            {
                pooledButton.Refresh(button);
                pooledButton.gameObject.SetActive(true);
                pooledButton.transform.SetParent(itemsContainer.transform, false);
                // A later entry with the same action name replaces the earlier one in the map.
                _currentButtons[button.actionName] = pooledButton;
            }
        }

        animator.ShowOrHide(true);
    }

    public void SetSelectedObjectInfo(string text)
    {
        selectedObjectInfo.text = text;
    }

    void PutButtonsToPool()
    {
        foreach (var item in _currentButtons)
        {
            // Without a pool instance, widgets are not returned, but the map is still cleared.
            if (SelectedObjectPool.isInstantinated)
            {
                SelectedObjectPool.get.Enqueue(item.Value);
            }
        }
        _currentButtons.Clear();
    }

    public void RefreshButton(string action, SelectedObjectData data)
    {
        var button = GetButton(action);
        if (button != null)
        {
            button.Refresh(data);
        }
    }

    public UISelectedObjectWidget GetButton(string action)
    {
        // Returns null when no button exists for the action.
        return _currentButtons.GetValueOrDefault(action);
    }

    protected override void OnDestroy()
    {
        PutButtonsToPool();
    }

    void ClickHandler(string action)
    {
        InvokeUIAction(ButtonClickEvent, new UIEventArgsWithObj(this, action), false);
    }

    public void SetupFormYPosition(float y)
    {
        rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x, y);
    }
}
