/*
 * Fills a crystal inventory panel with text: a fixed "you have" caption, four families of crystal
 * counters in three sizes each, a boost counter and a placed/maximum statue count. SetupCounters
 * fans one call out to the per-family update methods, and each of those can also be called alone
 * to refresh part of the panel. Every count goes through PureTextHelper.ToDigitNumber before it is
 * shown. Visibility goes through the PureWidget found on the same GameObject, which is looked up
 * on first use and then cached.
 */
using UnityEngine;
using PureGUI;

public class CrystalsInfoPanel : MonoBehaviour
{
    public PureLORLEBEXLabelWidget YouHaveTextSprite;
    public PureLORLEBEXLabelWidget StatuePlacedTextSprite;

    public PureLORLEBEXLabelWidget EntitySmallCrystallsCounterTextSprite;
    public PureLORLEBEXLabelWidget EntityMiddleCrystallsCounterTextSprite;
    public PureLORLEBEXLabelWidget EntityBigCrystallsCounterTextSprite;

    public PureLORLEBEXLabelWidget ShadowSmallCrystallsCounterTextSprite;
    public PureLORLEBEXLabelWidget ShadowMiddleCrystallsCounterTextSprite;
    public PureLORLEBEXLabelWidget ShadowBigCrystallsCounterTextSprite;

    public PureLORLEBEXLabelWidget SpiritSmallCrystallsCounterTextSprite;
    public PureLORLEBEXLabelWidget SpiritMiddleCrystallsCounterTextSprite;
    public PureLORLEBEXLabelWidget SpiritBigCrystallsCounterTextSprite;

    public PureLORLEBEXLabelWidget ImpulseSmallCrystallsCounterTextSprite;
    public PureLORLEBEXLabelWidget ImpulseMiddleCrystallsCounterTextSprite;
    public PureLORLEBEXLabelWidget ImpulseBigCrystallsCounterTextSprite;

    public PureLORLEBEXLabelWidget BoostCounterTextSprite;

    /// <summary>
    /// Cache for the Widget property; stays null until the first read.
    /// </summary>
    private PureGUI.PureWidget _widget;

    public PureGUI.PureWidget Widget
    {
        get
        {
            // Looks the component up lazily, so Widget can be read before Awake-order matters; if
            // the component is missing, the lookup repeats on each access.
            if (_widget == null)
            {
                _widget = gameObject.GetComponent<PureWidget>();
            }

            return _widget;
        }
    }

    /// <summary>
    /// Without a PureWidget component, reads report false and writes are ignored instead of
    /// throwing.
    /// </summary>
    public bool Active
    {
        get
        {
            return Widget == null ? false : Widget.Active;
        }
        set
        {
            if (Widget == null) return;
            Widget.Active = value;
        }
    }

    /// <summary>
    /// Sets the caption each time the panel is enabled, so a change to the localized constant shows
    /// up on the next activation.
    /// </summary>
    private void OnEnable()
    {
        LocalizeLocalizableSpritesTexts();
    }

    void LocalizeLocalizableSpritesTexts()
    {
        YouHaveTextSprite.Text = GlobalConstants.FormTechLabConstants.YouHaveCounterText;
    }

    /// <summary>
    /// The format string receives the count and the maximum as its arguments 0 and 1, for example 3
    /// and 5.
    /// </summary>
    public void UpdateStatuePlacedCounters(int count, int max)
    {
        StatuePlacedTextSprite.Text = string.Format(GlobalConstants.FormTechLabConstants.StatuePlacedCounterText, count, max);
    }

    /// <summary>
    /// Takes all fifteen values in one call and passes them on in fixed groups: three sizes for
    /// each of the four families, then boost, then the statue pair.
    /// </summary>
    public void SetupCounters(int entitySmallCount, int entityMiddleCount, int entityBigCount, int shadowSmallCount, int shadowMiddleCount, int shadowBigCount, int spiritSmallCount, int spiritMiddleCount, int spiritBigCount, int impulseSmallCount, int impulseMiddleCount, int impulseBigCount, int boostCount, int statuePlacedCount, int statueMaxCount)
    {
        UpdateEntityCrystallsCounters(entitySmallCount, entityMiddleCount, entityBigCount);
        UpdateShadowCrystallsCounters(shadowSmallCount, shadowMiddleCount, shadowBigCount);
        UpdateSpiritCrystallsCounters(spiritSmallCount, spiritMiddleCount, spiritBigCount);
        UpdateImpulseCrystallsCounters(impulseSmallCount, impulseMiddleCount, impulseBigCount);
        UpdateBoostCounter(boostCount);
        UpdateStatuePlacedCounters(statuePlacedCount, statueMaxCount);
    }

    /// <summary>
    /// Each of the four family methods writes small, middle and big to the matching three labels;
    /// all assigned label references must be set or the assignment throws.
    /// </summary>
    public void UpdateEntityCrystallsCounters(int small, int middle, int big)
    {
        EntitySmallCrystallsCounterTextSprite.Text = PureTextHelper.ToDigitNumber(small);
        EntityMiddleCrystallsCounterTextSprite.Text = PureTextHelper.ToDigitNumber(middle);
        EntityBigCrystallsCounterTextSprite.Text = PureTextHelper.ToDigitNumber(big);
    }

    public void UpdateShadowCrystallsCounters(int small, int middle, int big)
    {
        ShadowSmallCrystallsCounterTextSprite.Text = PureTextHelper.ToDigitNumber(small);
        ShadowMiddleCrystallsCounterTextSprite.Text = PureTextHelper.ToDigitNumber(middle);
        ShadowBigCrystallsCounterTextSprite.Text = PureTextHelper.ToDigitNumber(big);
    }

    public void UpdateSpiritCrystallsCounters(int small, int middle, int big)
    {
        SpiritSmallCrystallsCounterTextSprite.Text = PureTextHelper.ToDigitNumber(small);
        SpiritMiddleCrystallsCounterTextSprite.Text = PureTextHelper.ToDigitNumber(middle);
        SpiritBigCrystallsCounterTextSprite.Text = PureTextHelper.ToDigitNumber(big);
    }

    public void UpdateImpulseCrystallsCounters(int small, int middle, int big)
    {
        ImpulseSmallCrystallsCounterTextSprite.Text = PureTextHelper.ToDigitNumber(small);
        ImpulseMiddleCrystallsCounterTextSprite.Text = PureTextHelper.ToDigitNumber(middle);
        ImpulseBigCrystallsCounterTextSprite.Text = PureTextHelper.ToDigitNumber(big);
    }

    public void UpdateBoostCounter(int count)
    {
        BoostCounterTextSprite.Text = PureTextHelper.ToDigitNumber(count);
    }
}
