/*
 * Shows a hint either as text or, when the icon hint feature is on and an icon name is given, as
 * an icon from an atlas. The last icon name is cached, so repeated calls with the same nonempty
 * name do nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public class HintBubble : MonoBehaviour
{
    public FxText Hint;
    public UnityEngine.UI.Image icon;
    public LayoutElement iconLayoutElement;

    public GameObject hintPanel;
    public GameObject iconPanel;

    string _cashed_icon_name = string.Empty;

    Vector2 commonIconSize = new Vector2(32, 32);
    Vector2 mineIconSize = new Vector2(22, 22);
    
    public void UpdateHint(string text, string icon_name = "")
    {
        // Only a nonempty name can short-circuit, so text-only calls always refresh the text. A
        // call with the same icon but new text is ignored.
        if (!string.IsNullOrEmpty(icon_name) && _cashed_icon_name == icon_name)
        {
            return;
        }

        _cashed_icon_name = icon_name;

        bool icons = Feature.IconHintBubble() && !string.IsNullOrEmpty(icon_name);
        hintPanel.SetActive(!icons);
        iconPanel.SetActive(icons);

        if(icons)
        {
            SetIcon(icon_name);
        }
        else
        {
            Hint.text = text;
        }
    }

    void SetIcon(string icon_name)
    {
        string iconSprite = GlobalConstants.SelectedObjectIcons.Get(icon_name);
        // A name with no sprite leaves the previous icon and size in place.
        if (!string.IsNullOrEmpty(iconSprite))
        {
            // "rearm" gets a 22x22 icon and every other name gets 32x32.
            Vector2 preferredSize = (icon_name == "rearm") ? mineIconSize : commonIconSize;

            iconLayoutElement.preferredWidth = preferredSize.x;
            iconLayoutElement.preferredHeight = preferredSize.y; 
            FormUtility.SetImageFromAtlas(icon, iconSprite, false, false);
        }
    }
}
