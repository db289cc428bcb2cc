/*
 * Debug form for load-testing sprite text with a font format table. Each add click clones
 * TestSprite ten times into Area, and each remove click destroys up to ten of the newest clones.
 * The two checkboxes decide whether clones use FormatTable and animation. The sprites list is the
 * shared state: add and remove work on its tail, the toggle handlers walk all of it, and InfoText
 * shows its count after each add or remove.
 */
using PureGUI;
using System.Collections.Generic;
using UnityEngine;

public class FormDebugFormatTable : PureForm
{
    public PureCheckBox EnableCheckBox;
    public PureCheckBox AnimateCheckBox;
    public PureWidget Area;
    public PureLORLEBEXLabelWidget InfoText;
    private const int AddCounter = 10;
    public DebugTestTableText TestSprite;
    public exFontFormatTable FormatTable;
    private const float YOffset = 24f;
    /// <summary>
    /// Clones in creation order; the list's count also sets the row of the next clone.
    /// </summary>
    private List<DebugTestTableText> sprites = new List<DebugTestTableText>();

    public FormDebugFormatTable()
    {
    }

    private void AddSpriteFonts_PureMessage(object sender)
    {
        for (int i = 0; i < 10; i++)
        {
            DebugTestTableText item = UnityEngine.Object.Instantiate(TestSprite) as DebugTestTableText;
            item.Widget.Transform.Parent = Area.Transform;
            // New clones follow the current checkbox states, so they match what EnableClicked and
            // AnimateClicked applied to the earlier ones.
            item.Sprite.NormalState.SpriteFont.fontFormatTable = (!EnableCheckBox.IsChecked) ? null : FormatTable;
            item.UseAnimation(AnimateCheckBox.IsChecked);
            // Even i goes to the left column at x 10 and odd i to mid-screen; because each batch
            // is ten, i has the same parity as sprites.Count. Y uses the count before this clone
            // is added: counts 0 and 1 give y 0, counts 2 and 3 give y 24, so twenty clones fill
            // ten rows.
            item.Widget.Transform.X = ((i % 2 != 0) ? (Screen.width / 2) : 10f);
            item.Widget.Transform.Y = Mathf.CeilToInt(sprites.Count / 2) * 24f;
            item.Widget.Transform.UpdateTransform();
            sprites.Add(item);
        }
        InfoText.Text = sprites.Count.ToString();
    }

    private void AnimateClicked_PureMessage(object sender)
    {
        bool isChecked = (sender as PureCheckBox).IsChecked;
        foreach (DebugTestTableText text in sprites)
        {
            text.UseAnimation(isChecked);
        }
    }

    private void CloseDialog_PureMessage(object sender)
    {
        Close();
    }

    private void EnableClicked_PureMessage(object sender)
    {
        bool isChecked = (sender as PureCheckBox).IsChecked;
        foreach (DebugTestTableText text in sprites)
        {
            text.Sprite.NormalState.SpriteFont.fontFormatTable = (!isChecked) ? null : FormatTable;
        }
    }

    private void RemoveSpriteFonts_PureMessage(object sender)
    {
        for (int i = 0; i < 10; i++)
        {
            if (sprites.Count == 0)
            {
                break;
            }
            // Takes from the end, so the newest clones go first; the Count check above stops the
            // loop early when fewer than ten remain.
            DebugTestTableText item = sprites[sprites.Count - 1];
            sprites.Remove(item);
            UnityEngine.Object.Destroy(item.gameObject);
        }
        InfoText.Text = sprites.Count.ToString();
    }
}
