/*
 * Displays crystal counters for the entity, shadow, spirit and impulse families, each in small,
 * middle and big sizes, plus a boost counter and a placed/maximum statue counter. SetupCounters
 * fills every label by calling the per-family update methods in turn, and each of those methods
 * can also be called alone to refresh just its own group. Only the "you have" label is localized,
 * and that happens each time the panel is enabled. Every other label shows whatever the last
 * update call wrote.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class UICrystalsInfoPanel : UIBehaviour
{
    public FxText YouHaveTextSprite;
    public FxText StatuePlacedTextSprite;
    /// <summary>
    /// Twelve crystal labels, one for each family and size pair; each is written only by its
    /// family's update method.
    /// </summary>
    public FxText EntitySmallCrystallsCounterTextSprite;
    public FxText EntityMiddleCrystallsCounterTextSprite;
    public FxText EntityBigCrystallsCounterTextSprite;
    public FxText ShadowSmallCrystallsCounterTextSprite;
    public FxText ShadowMiddleCrystallsCounterTextSprite;
    public FxText ShadowBigCrystallsCounterTextSprite;
    public FxText SpiritSmallCrystallsCounterTextSprite;
    public FxText SpiritMiddleCrystallsCounterTextSprite;
    public FxText SpiritBigCrystallsCounterTextSprite;
    public FxText ImpulseSmallCrystallsCounterTextSprite;
    public FxText ImpulseMiddleCrystallsCounterTextSprite;
    public FxText ImpulseBigCrystallsCounterTextSprite;
    public FxText BoostCounterTextSprite;

    /// <summary>
    /// Reading returns isActiveAndEnabled, which also needs the parent hierarchy to be active and
    /// the component to be enabled. Setting it to true can therefore still read back as false while
    /// a parent is inactive.
    /// </summary>
    public bool Active
    {
        get { return isActiveAndEnabled; }
        set { gameObject.SetActive(value); }
    }

    protected override void OnEnable()
    {
        // Runs on every enable, so the label picks up the localized text current at that moment.
        LocalizeLocalizableSpritesTexts();
    }

    private void LocalizeLocalizableSpritesTexts()
    {
        YouHaveTextSprite.text = GlobalConstants.FormTechLabConstants.YouHaveCounterText;
    }

    public void UpdateStatuePlacedCounters(int count, int max)
    {
        // Count and max are passed as the first and second arguments of the localized format
        // string.
        StatuePlacedTextSprite.text = string.Format(GlobalConstants.FormTechLabConstants.StatuePlacedCounterText, count, max);
    }

    public void SetupCounters(
            int entitySmallCount, int entityMiddleCount, int entityBigCount,
            int shadowSmallCount, int shadowMiddleCount, int shadowBigCount,
            int spiritSmallCount, int spiritMiddleCount, int spiritBigCount,
            int impulseSmallCount, int impulseMiddleCount, int impulseBigCount,
            int boostCount, int statuePlacedCount, int statueMaxCount
            )
    {
        // Each family is updated in turn, then boost, then the statue counter; none of these steps
        // depends on another.
        UpdateEntityCrystallsCounters(entitySmallCount, entityMiddleCount, entityBigCount);
        UpdateShadowCrystallsCounters(shadowSmallCount, shadowMiddleCount, shadowBigCount);
        UpdateSpiritCrystallsCounters(spiritSmallCount, spiritMiddleCount, spiritBigCount);
        UpdateImpulseCrystallsCounters(impulseSmallCount, impulseMiddleCount, impulseBigCount);
        UpdateBoostCounter(boostCount);
        UpdateStatuePlacedCounters(statuePlacedCount, statueMaxCount);
    }

    public void UpdateEntityCrystallsCounters(int small, int middle, int big)
    {
        // All three sizes go through the same integer-to-text conversion, and every counter in
        // this panel uses the same conversion.
        EntitySmallCrystallsCounterTextSprite.text = small.ToDigitNumber();
        EntityMiddleCrystallsCounterTextSprite.text = middle.ToDigitNumber();
        EntityBigCrystallsCounterTextSprite.text = big.ToDigitNumber();
    }

    public void UpdateShadowCrystallsCounters(int small, int middle, int big)
    {
        ShadowSmallCrystallsCounterTextSprite.text = small.ToDigitNumber();
        ShadowMiddleCrystallsCounterTextSprite.text = middle.ToDigitNumber();
        ShadowBigCrystallsCounterTextSprite.text = big.ToDigitNumber();
    }

    public void UpdateSpiritCrystallsCounters(int small, int middle, int big)
    {
        SpiritSmallCrystallsCounterTextSprite.text = small.ToDigitNumber();
        SpiritMiddleCrystallsCounterTextSprite.text = middle.ToDigitNumber();
        SpiritBigCrystallsCounterTextSprite.text = big.ToDigitNumber();
    }

    public void UpdateImpulseCrystallsCounters(int small, int middle, int big)
    {
        ImpulseSmallCrystallsCounterTextSprite.text = small.ToDigitNumber();
        ImpulseMiddleCrystallsCounterTextSprite.text = middle.ToDigitNumber();
        ImpulseBigCrystallsCounterTextSprite.text = big.ToDigitNumber();
    }

    public void UpdateBoostCounter(int count)
    {
        // The boost count is written with the same number conversion as the crystal counters.
        BoostCounterTextSprite.text = count.ToDigitNumber();
    }
}
