/// <summary>
/// A popup that raises OnClosed and reports whether it is active.
/// </summary>
public interface PopupInterface
{
	event OnPopupClosed OnClosed;

	bool IsActive();
}
