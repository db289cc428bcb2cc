/*
 * Shows one squad level perk row. It sets an optional header, the level and the description, then
 * either a progress slider with an experience counter or, once completed, the finished icon and
 * the Got label.
 */
using UnityEngine;
using UnityEngine.UI;

public class UISquadLevelPerkWidget : UIScrollItem
{
    public GameObject HeaderGroup;
    public FxText HeaderText;
    public FxText LevelText;
    public FxText GotText;
    public FxText AchievementText;
    public GameObject SliderGroup;
    public FxText SliderCounter;
    public Image SliderProgress;
    public Image FinishedIcon;
    public string FinishedIconId;
    public string NotFinishedIconId;

    protected override void Refresh(IScrollItemData iData)
    {
        base.Refresh(iData);

        var data = iData as SquadLevelPerkData;
        
        // Data of another type leaves the row as it was.
        if (data == null)
            return;

        // The header group is hidden when the header text is null or empty.
        HeaderGroup.SetActive(!string.IsNullOrEmpty(data.HeaderText));
        HeaderText.text = data.HeaderText;
        LevelText.text = string.Format(GlobalConstants.FormBuildingUpgradeConstants.CounterLevelText, data.Level);
        AchievementText.text = data.GetDescription();
        UpdateFinishedIcon(data.Completed);
        UpdateSlider(data.CurrentExp, data.NextExp);
        SliderGroup.SetActive(!data.Completed);
        GotText.text = GlobalConstants.DialogStrings.GotText;
        GotText.gameObject.SetActive(data.Completed);

        ControlBackSprite();
    }

    /// <summary>
    /// An unfinished perk still gets NotFinishedIconId set, even though the icon is then hidden.
    /// </summary>
    private void UpdateFinishedIcon(bool finished)
    {
        FormUtility.SetImageFromAtlas(FinishedIcon, finished ? FinishedIconId : NotFinishedIconId);
        FinishedIcon.gameObject.SetActive(finished);
    }

    /// <summary>
    /// Fill is current over max, or 0 when max is not positive; for example, 30 of 120 fills a
    /// quarter and reads 30/120.
    /// </summary>
    public void UpdateSlider(int currentValue, int maxValue)
    {
        UpdateSliderProgress(maxValue <= 0 ? 0f : (float) currentValue/maxValue);
        SliderCounter.text = string.Format("{0}/{1}", TextHelper.ToDigitNumber(currentValue), TextHelper.ToDigitNumber(maxValue));
    }

    public void UpdateSliderProgress(float value)
    {
        SliderProgress.fillAmount = value;
    }

    private void ControlBackSprite()
    {
        
    }
}
