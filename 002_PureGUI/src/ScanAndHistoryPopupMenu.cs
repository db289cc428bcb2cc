/*
 * Exposes the replay button's visibility as a property on the scan and history popup.
 */
using UnityEngine;

public class ScanAndHistoryPopupMenu : MonoBehaviour
{
    public PureGUI.PureWidget visitButton;
    public PureGUI.PureWidget replayButton;

    public bool ReplayVisible
    {
        get
        {
            return replayButton.Active;
        }
        set
        {
            replayButton.Active = value;
        }
    }
}
