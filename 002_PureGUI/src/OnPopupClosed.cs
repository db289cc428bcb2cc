/// <summary>
/// Callback that PopupInterface.OnClosed raises, given that popup as sender.
/// </summary>
public delegate void OnPopupClosed(PopupInterface sender);
