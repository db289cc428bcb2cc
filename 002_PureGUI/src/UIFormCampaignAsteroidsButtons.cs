/*
 * Runs the bottom button bar of a campaign asteroid screen. On enable it fills in the captions.
 * Home, fight, battle log and bonus clicks are forwarded as UI actions, and it also shows the scan
 * cost and a new-attacks badge. The bonus area has a visual state, and only a real change of
 * BonusVisualState switches which of the star slider, bonus button, label and next-bonus text are
 * active. Setting NewStars above zero forces the progress state. LateUpdate then launches one star
 * flight per interval, and each finished flight advances CurrentStarsBonusProgress toward
 * TotalStarsBonusProgress, which callers must set before stars fly.
 */
using UnityEngine;
using UnityEngine.UI;
public class UIFormCampaignAsteroidsButtons : UIForm
{
    public enum GetBonusState
    {
        Empty,
        GetBonusButton,
        BonusProgress,
        None
    }

    public UIForm.UIAction HomeClickedCallback = new UIForm.UIAction();

    public UIForm.UIAction BattleLogClickedCallback = new UIForm.UIAction();

    public UIForm.UIAction FightClickedCallback = new UIForm.UIAction();

    public UIForm.UIAction GetBonusButtonClickedEvent = new UIForm.UIAction();

    public UIForm.UIAction AllStarsAnimationsCompleted = new UIForm.UIAction();

    /// <summary>
    /// Starts at None, so assigning None first never sets up the bonus elements; only a different
    /// state triggers SetupRewardStateElementsActivity.
    /// </summary>
    private UIFormCampaignAsteroidsButtons.GetBonusState _bonusVisualState = UIFormCampaignAsteroidsButtons.GetBonusState.None;

    public FX_Btn HomeButton;

    public FxText HomeButtonText;

    public FX_Btn BattleLogButton;

    public FxText BattleLogButtonText;

    public GameObject BattleLogCounterNewAttacksGroup;

    public FxText BattleLogCounterNewAttacks;

    public FX_Btn FightButton;

    public FxText FightButtonText;

    public FxText HintText;

    public FxText NetGameText;

    public FxText NextBonusAvailableTimeText;

    public UIIconValueCostCounter ScanCostCounter;

    public FxFontStyle FightButtonCostUnavailableFontStyle;

    public FxFontStyle FightButtonCostAvailableFontStyle;

    public GameObject BonusGroup;

    public CampaignStarsProgressSlider BonusStarsProgressSlider;

    public FX_Btn GetBonusButton;

    public FxText GetBonusLabelText;

    public float NewStarAnimationInteval = 1f;

    public float NewStarAnimationInitDelay = 0.5f;

    private int _newStars;

    [HideInInspector]
    public int CurrentStarsBonusProgress;

    [HideInInspector]
    public int TotalStarsBonusProgress;

    /// <summary>
    /// Null until stars first need to fly. Once set it is never cleared, so a later batch of new
    /// stars launches on its first frame without the initial delay.
    /// </summary>
    private float? _lastStartAnimationTime;

    public int NewStars
    {
        get
        {
            return this._newStars;
        }
        set
        {
            this._newStars = value;
            // Only a positive count switches the state; zero or negative values leave the current
            // state as it is.
            if (this._newStars > 0)
            {
                this.BonusVisualState = UIFormCampaignAsteroidsButtons.GetBonusState.BonusProgress;
            }
        }
    }

    public UIFormCampaignAsteroidsButtons.GetBonusState BonusVisualState
    {
        get
        {
            return this._bonusVisualState;
        }
        set
        {
            // The old state is compared before storing, so assigning the same state again does not
            // rebuild element activity.
            bool flag = this._bonusVisualState != value;
            this._bonusVisualState = value;
            if (flag)
            {
                this.SetupRewardStateElementsActivity(this._bonusVisualState);
            }
        }
    }

    private void SetupRewardStateElementsActivity(UIFormCampaignAsteroidsButtons.GetBonusState value)
    {
        // The group is activated for every state; the cases below only choose which children are
        // visible.
        this.BonusGroup.SetActive(true);
        switch (value)
        {
            case UIFormCampaignAsteroidsButtons.GetBonusState.Empty:
            case UIFormCampaignAsteroidsButtons.GetBonusState.None:
            default:
                {
                    this.BonusStarsProgressSlider.gameObject.SetActive(false);
                    this.GetBonusButton.gameObject.SetActive(false);
                    this.GetBonusLabelText.gameObject.SetActive(false);
                    // For Empty, None and any other value, the next-bonus text is shown only while
                    // this time is still ahead of the server time in seconds, and it is formatted
                    // with the raw value.
                    int num = BuilderMapView.NextStarBonusAt();
                    this.NextBonusAvailableTimeText.gameObject.SetActive(num > MonoSingleton<SyncQueue>.@get.serverTimeSec);
                    this.NextBonusAvailableTimeText.text = string.Format(GlobalConstants.FormBattleButtonsConstants.NextBonusAvailableTimeText, num);
                    break;
                }
            case UIFormCampaignAsteroidsButtons.GetBonusState.GetBonusButton:
                this.BonusStarsProgressSlider.gameObject.SetActive(false);
                this.GetBonusButton.gameObject.SetActive(true);
                this.GetBonusLabelText.gameObject.SetActive(true);
                this.NextBonusAvailableTimeText.gameObject.SetActive(false);
                break;
            case UIFormCampaignAsteroidsButtons.GetBonusState.BonusProgress:
                this.BonusStarsProgressSlider.gameObject.SetActive(true);
                this.GetBonusButton.gameObject.SetActive(false);
                this.GetBonusLabelText.gameObject.SetActive(true);
                this.NextBonusAvailableTimeText.gameObject.SetActive(false);
                break;
        }
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        this.HomeButtonText.text = GlobalConstants.GuiButtons.AsteroidsHome;
        this.BattleLogButtonText.text = GlobalConstants.GuiButtons.AsteroidsBattlelog;
        this.FightButtonText.text = GlobalConstants.FormBattleButtonsConstants.BattleText;
        this.HintText.text = GlobalConstants.DialogStrings.FightOtherPlayers;
        this.NetGameText.text = string.Empty;
        this.GetBonusLabelText.text = GlobalConstants.FormBattleButtonsConstants.GetBonusLabelText;
        this.GetBonusButton.FxTextProp.text = GlobalConstants.FormBattleButtonsConstants.GetBonusButtonText;
    }

    private void LateUpdate()
    {
        this.ControlStarAnimation();
    }

    public void SetScanCost(CostValueType cost, bool gray = false)
    {
        this.SetupFightButton(cost, gray);
    }

    private void SetupFightButton(CostValueType cost, bool gray = false)
    {
        this.FightButton.SetGrayScale(gray);
        // The cost style follows only EnoughResources; gray separately grays the button and the
        // counter, so a gray button can still show the available style.
        FxFontStyle pStyle = (!CostValueType.EnoughResources(cost)) ? this.FightButtonCostUnavailableFontStyle : this.FightButtonCostAvailableFontStyle;
        this.ScanCostCounter.SetupCost(cost, pStyle, true, TextAnchor.MiddleCenter);
        this.ScanCostCounter.SetGrayScale(gray);
    }

    public void SetNumberOfNewAttacks(int number)
    {
        // Zero or negative counts hide the badge, but the text is still updated.
        this.BattleLogCounterNewAttacksGroup.SetActive(number > 0);
        this.BattleLogCounterNewAttacks.text = number.ToString();
    }

    public void DisableBattleLogCounter()
    {
        this.BattleLogCounterNewAttacksGroup.SetActive(false);
    }

    public void HomeClicked()
    {
        this.InvokeUIAction(this.HomeClickedCallback, null, false);
    }

    public void FightClicked()
    {
        this.InvokeUIAction(this.FightClickedCallback, null, false);
    }

    public void BattleLogClicked()
    {
        this.InvokeUIAction(this.BattleLogClickedCallback, null, false);
    }

    public void SetBattleLogButtonGray(bool gray)
    {
        this.BattleLogButton.SetGrayScale(gray);
    }

    private void GetBonusButtonClicked()
    {
        this.InvokeUIAction(this.GetBonusButtonClickedEvent, null, false);
    }

    public void SetBonusProgressCounterValue(int currentStarsCount, int maxStarsCount)
    {
        this.BonusStarsProgressSlider.SetProgressCounterValue(currentStarsCount, maxStarsCount);
    }

    public bool NeedToStartStarAnimation()
    {
        // Stars fly only in the progress or bonus-button state with stars pending, so Empty and
        // None hold them back.
        return (this.BonusVisualState == UIFormCampaignAsteroidsButtons.GetBonusState.BonusProgress || this.BonusVisualState == UIFormCampaignAsteroidsButtons.GetBonusState.GetBonusButton) && this.NewStars > 0;
    }

    public void BonusStarFlightAnimationCompleted(object sender)
    {
        // The counter is incremented and then clamped to 0..Total. For example, with Total 3 and
        // current 3 it becomes 4 and is clamped back to 3, yet the sound still plays.
        this.CurrentStarsBonusProgress++;
        this.CurrentStarsBonusProgress = Mathf.Clamp(this.CurrentStarsBonusProgress, 0, this.TotalStarsBonusProgress);
        this.SetBonusProgressCounterValue(this.CurrentStarsBonusProgress, this.TotalStarsBonusProgress);
        MapView.PlaySound2D("gui", "star");
    }

    public void TargetInAnimationCompleted(object sender)
    {
        // The action fires on every target completion that finds the counts equal, not only the
        // first.
        if (this.CurrentStarsBonusProgress == this.TotalStarsBonusProgress && this.AllStarsAnimationsCompleted != null)
        {
            this.InvokeUIAction(this.AllStarsAnimationsCompleted, null, false);
        }
    }

    private void ControlStarAnimation()
    {
        if (this.NeedToStartStarAnimation())
        {
            // The first reference time is pushed ahead by the init delay. With the defaults 0.5
            // and 1, the first star launches after about 1.5 s of real time and each later one
            // about 1 s after the previous. realtimeSinceStartup ignores Time.timeScale.
            if (!this._lastStartAnimationTime.HasValue)
            {
                this._lastStartAnimationTime = new float?(Time.realtimeSinceStartup + this.NewStarAnimationInitDelay);
            }
            if (this._lastStartAnimationTime.Value + this.NewStarAnimationInteval < Time.realtimeSinceStartup)
            {
                // This goes through the property, so while stars remain it sets BonusProgress
                // again. A form in the GetBonusButton state with 3 new stars therefore switches to
                // the progress state after the first launch.
                this.NewStars--;
                this.BonusStarsProgressSlider.StartFlightAnimation();
                this._lastStartAnimationTime = new float?(Time.realtimeSinceStartup);
            }
        }
    }
}
