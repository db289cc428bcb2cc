/*
 * Debug load test that keeps creating and destroying DebugResourceSprite clones under Area. The
 * buttons move targetCounter in steps of ten and add or remove one batch at once. Meanwhile the
 * UpdateSprites coroutine, started on enable, cycles forever: after two seconds it fills sprites
 * up to the target, and after two more it empties the list. InfoText shows the live count against
 * the target, such as "20 / 20".
 */
using PureGUI;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FormDebugResourceSprite : PureForm
{
    private const int AddCounter = 10;
    public DebugResourceSprite ResourceSprite;
    public PureWidget Area;
    public PureLORLEBEXLabelWidget InfoText;
    /// <summary>
    /// The count the fill phase aims for; it stays a multiple of ten and, through the guard in
    /// RemoveSprites_PureMessage, never drops below zero.
    /// </summary>
    private int targetCounter;
    private List<DebugResourceSprite> sprites = new List<DebugResourceSprite>();

    public FormDebugResourceSprite()
    {
    }

    protected override void OnEnable()
    {
        StartCoroutine("UpdateSprites");
    }

    private void AddSprites_PureMessage(object sender)
    {
        targetCounter += 10;
        AddSprites();
    }

    private void RemoveSprites_PureMessage(object sender)
    {
        if (targetCounter > 0)
        {
            targetCounter -= 10;
            RemoveSprites();
        }
    }

    private void CloseDialog_PureMessage(object sender)
    {
        Close();
    }

    private void AddSprites()
    {
        for (int i = 0; i < 10; i++)
        {
            DebugResourceSprite item = UnityEngine.Object.Instantiate(ResourceSprite) as DebugResourceSprite;
            item.Sprite.Transform.Parent = Area.Transform;
            sprites.Add(item);
        }
        InfoText.Text = sprites.Count.ToString() + " / " + targetCounter;
    }

    private void RemoveSprites()
    {
        for (int i = 0; i < 10; i++)
        {
            if (sprites.Count == 0)
            {
                break;
            }
            // Removes from the front, so the oldest clones are destroyed first; the loop stops
            // early once the list is empty.
            DebugResourceSprite item = sprites[0];
            sprites.Remove(item);
            UnityEngine.Object.Destroy(item.gameObject);
        }
        InfoText.Text = sprites.Count.ToString() + " / " + targetCounter;
    }

    private IEnumerator UpdateSprites()
    {
        while (true)
        {
            yield return StartCoroutine(PureTimer.Wait(2f));
            // With the target at 20 and an empty list, two AddSprites batches run (10, then 20);
            // the next phase then removes batches until the list is empty, whatever the target.
            while (sprites.Count < targetCounter)
            {
                AddSprites();
                InfoText.Text = sprites.Count.ToString() + " / " + targetCounter;
            }
            yield return StartCoroutine(PureTimer.Wait(2f));
            while (sprites.Count > 0)
            {
                RemoveSprites();
                InfoText.Text = sprites.Count.ToString() + " / " + targetCounter;
            }
        }
    }
}
