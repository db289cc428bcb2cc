/*
 * Draws a health bar by scaling a fill image's width to the health fraction and tinting it. The
 * tint is chosen in order: a forced color, then hero colors by ownership, then a green-yellow-red
 * gradient for units, otherwise the object color. Hero bubbles also show a level counter, and an
 * optional badge widget can be shown or hidden.
 */
using UnityEngine;

public class HitpointsBubble : MonoBehaviour
{
    /// <summary>
    /// These are fraction thresholds. Above 0.5 a unit bar fades from green to yellow, from above
    /// 0.1 up to 0.5 it fades from yellow to red, and at 0.1 or below it is pure red.
    /// </summary>
    const float YELLOW_PART = 0.5f;
    const float RED_PART = 0.1f;
    const float MAX_COLOR = 1.0f;

    public UnityEngine.UI.Image	ProgressBack;
    public UnityEngine.UI.Image ProgressSprite;
    public UnityEngine.UI.Image ProgressSpriteGradient;

    public GameObject HeroLevelGroup;
    public FxText HeroLevelCounter;
    [SerializeField]
    bool _heroBubble;
    /// <summary>
    /// Holds the full width of ProgressSprite, captured on the first UpdateProgress and used as the
    /// 100% width for both sprites.
    /// </summary>
    float? _progressSpriteInitialWidth = null;
    Color color;

    public UIBadgeWidget badgeWidget;

    SyncData.Badge _badge;
    Vector2 _badgeAnchorPreset = new Vector2(0.5f,0.5f);
   
    public void UpdateProgress(float part, bool is_unit, int heroLevel=0, bool myHero = false, Color? forceColor = null)
    {
        RememberProgressInitialWidth();

        ProgressSprite.gameObject.SetActive(false);
        ProgressSpriteGradient.gameObject.SetActive(false);
        
        // A level above zero selects the gradient sprite. Both sprites are hidden first, so only
        // one is ever shown.
        UnityEngine.UI.Image curSprite = (heroLevel <= 0) ? ProgressSprite : ProgressSpriteGradient;
        curSprite.gameObject.SetActive(true);
        curSprite.color = GlobalConstants.HitpointsBubbleColors.ObjectsSpriteColor;

       
        if (_heroBubble)
        {
            // The level counter is only updated on bubbles flagged as hero bubbles in the
            // inspector.
            HeroLevelGroup.SetActive(heroLevel > 0);
            HeroLevelCounter.text = heroLevel.ToString();
        }

        if(forceColor != null)
        {
            curSprite.color = forceColor.Value;
        }
        else if (heroLevel > 0) // hero
        {
            curSprite.color = myHero ?
                GlobalConstants.HitpointsBubbleColors.MyHeroSpriteColor :
                GlobalConstants.HitpointsBubbleColors.NotMyHeroSpriteColor;
        }
        else if (is_unit)
        {
            curSprite.color = GlobalConstants.HitpointsBubbleColors.UnitsSpriteColor;
            if (part > YELLOW_PART)
            {
                float subPart = part - YELLOW_PART;
                // For part 0.75, subPart is 0.25 and red is 0.5, giving half red with full green.
                // Part 1.0 gives red 0, which is pure green.
                float subColor = (YELLOW_PART - subPart) / YELLOW_PART;

                color.r = subColor;
                color.g = MAX_COLOR;
                color.b = 0;
                color.a = MAX_COLOR;

                curSprite.color = color;
            }
            else if (part > RED_PART)
            {
                float subPart = part - RED_PART;
                // For part 0.3, subPart is 0.2 and green is 0.2 / 0.4 = 0.5, giving full red with
                // half green.
                float subColor = (subPart) / (YELLOW_PART - RED_PART);

                color.r = MAX_COLOR;
                color.g = subColor;
                color.b = 0;
                color.a = MAX_COLOR;

                curSprite.color = color;
            }
            else
            {
                curSprite.color = Color.red;
            }
        }

        // Width scales linearly with part; for example, an initial width of 100 and part 0.3 give
        // 30. Part is not clamped.
        curSprite.rectTransform.sizeDelta =
            new Vector2(_progressSpriteInitialWidth.Value * part,
                        curSprite.rectTransform.sizeDelta.y);
    }

    void RememberProgressInitialWidth()
    {
        // The ?? operator keeps the first measurement, so later size changes to the sprite do not
        // change the full width.
        _progressSpriteInitialWidth = _progressSpriteInitialWidth ?? ProgressSprite.rectTransform.sizeDelta.x;
    }

    public void AddBadgeSubwidget(SyncData.Badge in_badge)
    {
        if(badgeWidget == null)
        {
            return;
        }

        _badge = in_badge;

        // A null badge hides the widget. When no widget is assigned, the badge is not stored at
        // all.
        badgeWidget.gameObject.SetActive(_badge != null);
        if (_badge == null)
        {
            return;
        }

        badgeWidget.InitWithBadge(_badge);
    }

    public void RemoveBadgeSubwidget()
    {
        if (badgeWidget == null)
        {
            return;
        }
        badgeWidget.gameObject.SetActive(false);
    }

    /// <summary>
    /// Unlike RemoveBadgeSubwidget, this also drops the stored badge.
    /// </summary>
    internal void ResetBadge()
    {
        _badge = null;
        if (badgeWidget == null)
        {
            return;
        }
        badgeWidget.gameObject.SetActive(false);
    }
}
