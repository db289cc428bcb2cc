/*
 * Shows one entry of a unit build queue: its icon, its unit count, an optional progress slider
 * with a countdown, and a minus button for removal. Refresh binds an OrderQueueItemDetail and
 * hands it to helpers that each cache their last applied value, so repeated refreshes only change
 * what differs. OrderQueueItemDetail is the plain data object the widget reads, and RemoveClick
 * sends it up the hierarchy.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIOrderUnitsQueueItemWidget : UIScrollItem
{
    public Slider slider;
    public Image icon;
    public FxText counter;
    public FxText timer;
    public GameObject iconContainer;
    public GameObject minusButton;
    public CanvasGroup canvasGroup;

    private OrderQueueItemDetail _itemData;
    /// <summary>
    /// This stays null until the first SetupMinusButton call, so that first call always applies the
    /// plate and button state.
    /// </summary>
    private bool? _lastReinforceValue;
    private int _lastUnitsCount = int.MinValue;
    private int _lastTimeLeft = int.MinValue;
    private int _lastUnitClass;

    private const string REMOVE_CLICK_HANDLER = "RemoveClickHandler";

    protected override void Refresh(IScrollItemData data)
    {
        base.Refresh(data);
        // The data must be an OrderQueueItemDetail, because every following step reads _itemData
        // directly.
        _itemData = data as OrderQueueItemDetail;

        SetupIcon(_itemData.classId);

        if (slider.gameObject.activeSelf != _itemData.showProgress)
        {
            slider.gameObject.SetActive(_itemData.showProgress);
        }
        // The countdown and slider are recomputed only for entries that show progress.
        if (_itemData.showProgress)
        {
            UpdateTimeForQueue(_itemData);
        }
        SetupCounterText();
        SetupMinusButton();
    }

    private void SetupMinusButton()
    {
        if (_lastReinforceValue.HasValue && _lastReinforceValue.Value == _itemData.reinforce)
        {
            return;
        }

        // Reinforcement entries are dimmed and have no minus button. All other entries are fully
        // opaque with the button shown.
        if (_itemData.reinforce)
        {
            ShadowPlate(true);
            minusButton.SetActive(false);
        }
        else
        {
            ShadowPlate(false);
            minusButton.SetActive(true);
        }

        _lastReinforceValue = _itemData.reinforce;
    }

    public void SetupCounterText()
    {
        if (_itemData.count == _lastUnitsCount)
        {
            return;
        }
        _lastUnitsCount = _itemData.count;
        counter.text = TextHelper.ToDigitNumber(_itemData.count);
    }

    public void RemoveClick()
    {
        SendMessageUpwards(REMOVE_CLICK_HANDLER, _itemData);
    }

    private void SetupIcon(int unitClass)
    {
        if (_lastUnitClass == unitClass)
        {
            return;
        }
        if (icon.SetImageFromAtlas(unitClass.ToString(), false, false))
        {
            iconContainer.SetActive(true);
        }
        else
        {
            iconContainer.SetActive(false);
        }
        _lastUnitClass = unitClass;
    }

    private void UpdateTimeForQueue(OrderQueueItemDetail data)
    {
        // The cache compares the raw difference before clamping. An overdue entry (negative value)
        // is then shown as 0 seconds.
        int timeLeft = data.at - MonoSingleton<SyncQueue>.get.serverTimeSec;
        if (_lastTimeLeft == timeLeft)
        {
            return;
        }
        _lastTimeLeft = timeLeft;
        if (timeLeft < 0)
        {
            timeLeft = 0;
        }
        int currentUnitCode = ClassSingleton<LibModel>.get.Get("user", "upgrades", data.classId.ToString());
        // A stored upgrade code of 0 falls back to classId + 1 as the config code used to read the
        // build time.
        if (currentUnitCode == 0)
        {
            currentUnitCode = data.classId + 1;
        }
        var config = LibProcessor.GetConfigUnitByCode(currentUnitCode);
        int time = Config.GetBuffedValueForItem(data.classId, "BuildTime", config, true, 0, false);
        if (data.boosted)
        {
            // This is integer division: a 61-second build with boostAmp 2 becomes 30.
            time /= data.boostAmp;
        }
        slider.maxValue = time;
        // The slider fills with elapsed time. For example, with time 60 and timeLeft 15, the value
        // is 45 out of 60.
        slider.value = time - timeLeft;
        timer.text = FormUtility.FormatSeconds(timeLeft, true, true);
    }

    private void ShadowPlate(bool shadow)
    {
        if (shadow)
        {
            canvasGroup.alpha = 0.5f;
        }
        else
        {
            canvasGroup.alpha = 1f;
        }
    }
}

public class OrderQueueItemDetail : IScrollItemData
{
    public bool reinforce;
    public int classId;
    public bool showProgress;
    public int timeLeft;
    public int at;
    public bool boosted;
    public int boostAmp;
    public int count;
    public int index;

    /// <summary>
    /// Only the three flags are cleared. Ids, times, count and index keep their previous values.
    /// </summary>
    public void Reset()
    {
        reinforce = false;
        showProgress = false;
        boosted = false;
    }

    public string Name => null;
}
