/*
 * Describes one debug-panel entry for a scroll list. It holds either a plain callback or a
 * callback plus a stored argument, along with a check-box flag and its current state.
 */
using UnityEngine;

public class DebugPanelElement : PureGUI.IScrollItemData
{
    string PureGUI.IScrollItemData.Name { get { return Title; } }
    /// <summary>
    /// Stores string hashes rather than the strings themselves: MenuLevel comes from menuLevel and
    /// Id from name, so two entries with the same title share the same Id.
    /// </summary>
    public DebugPanelElement( string name, string menuLevel, Callback subscription, bool isCheckBox = false )
    {
        IsCheckBox = isCheckBox;
        Title = name;
        Subscription = subscription;
        MenuLevel = menuLevel.GetHashCode();
        Id = Title.GetHashCode();
    }
    
    /// <summary>
    /// Works like the first constructor but takes a callback with an argument; here Subscription
    /// stays null, just as SubscriptionWithArgument stays null in the other constructor.
    /// </summary>
    public DebugPanelElement( string name, string menuLevel, CallbackObject subscriptionWithArgument, object argument, bool isCheckBox = false )
    {
        IsCheckBox = isCheckBox;
        Title = name;
        SubscriptionWithArgument = subscriptionWithArgument;
        MenuLevel = menuLevel.GetHashCode();
        Argument = argument;
        Id = Title.GetHashCode();
    }

    public void DebugString()
    {
        Debug.Log( string.Format( ".............................. DebugPanelElement::ToString()\nIsCheckBox: {0}\nCurrentCheckState: {1}\nArgument: {2}\nTitle: {3}\nCallback: [ {4} ]\nCallbackObject: [ {5} ]\nMenuLevel: {6}\nId: {7}\n", IsCheckBox, CurrentCheckState, Argument, Title, Subscription, SubscriptionWithArgument, MenuLevel, Id ) );
    }

    public bool              IsCheckBox;
    public bool              CurrentCheckState;
    public object            Argument;
    public string            Title                  = string.Empty;
    public Callback          Subscription;
    public CallbackObject    SubscriptionWithArgument;
    public int               MenuLevel              = -1;
    public int               Id                     = -1;
}
