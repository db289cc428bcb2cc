/*
 * Sets the width of a background sprite each frame to the measured width of a text sprite's font,
 * so the background follows the text.
 */
using UnityEngine;

public class GetWidthTest : MonoBehaviour {
    public PureGUI.PureSprite Text;
    public PureGUI.PureSprite Back;

    void Update() {
        Back.Transform.Width = PureGUI.PureTextHelper.GetTextWidth(Text.NormalState.SpriteFont);
    }
}
