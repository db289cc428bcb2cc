/*
 * Data for one debug panel entry: a title, a checkbox flag and state, and one of two callback
 * shapes, chosen by which constructor is used. Menu level and id are stored as string hash codes,
 * so entries with the same title get the same Id.
 */
using System;
using UnityEngine;

public class UIDebugPanelItem : IScrollItemData
{
    public string Title = string.Empty;
    public int MenuLevel = -1;
    public int Id = -1;
    public bool IsCheckBox;
    public bool CurrentCheckState;
    public object Argument;
    public Action<UIDebugPanelItem> Subscription;
    public Action<UIDebugPanelItem, object> SubscriptionWithArgument;

    public UIDebugPanelItem(string name, string menuLevel, 
        Action<UIDebugPanelItem> subscription, bool isCheckBox = false, bool currentCheckState = false)
    {
        IsCheckBox = isCheckBox;
        Title = name;
        Subscription = subscription;
        // The menu level is kept only as the hash of its name; entries given the same level string
        // get equal MenuLevel values.
        MenuLevel = menuLevel.GetHashCode();
        Id = Title.GetHashCode();
        CurrentCheckState = currentCheckState;
    }

    public UIDebugPanelItem(string name, string menuLevel,
        Action<UIDebugPanelItem, object> subscriptionWithArgument, object argument,
        bool isCheckBox = false, bool currentCheckState = false)
    {
        IsCheckBox = isCheckBox;
        Title = name;
        SubscriptionWithArgument = subscriptionWithArgument;
        MenuLevel = menuLevel.GetHashCode();
        // Argument is handed back unchanged to SubscriptionWithArgument each time the entry is
        // used.
        Argument = argument;
        Id = Title.GetHashCode();
        CurrentCheckState = currentCheckState;
    }

    public string Name { get { return null; } }
}
