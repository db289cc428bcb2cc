/*
 * Each frame, resizes a border sprite to the measured width and height of a text sprite, so the
 * border fits the text.
 */
using UnityEngine;
using PureGUI;

public class TextSizeTest : MonoBehaviour {
	public PureSprite Txt;
    public PureSprite Border;
    public string text = string.Empty;

    void Update()
    {
        float width = PureTextHelper.GetTextWidth(Txt.Font);
        float height = PureTextHelper.TextHeight(Txt);

        Border.Transform.Width = width;
        Border.Transform.Height = height;
        // The new size only takes effect once the transform is updated.
        Border.Transform.UpdateTransform();
    }
}
